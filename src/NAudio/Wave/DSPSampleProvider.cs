/*
 * Mixes any number of float sample providers into one interleaved output stream. setInputs wraps
 * inputs in resamplers to the output rate, sums their channel counts into one global input channel
 * numbering, and builds a gain tracker per input and output channel. The mapping, keyed by output
 * channel and listing global input channels, decides the routing. Read snapshots the inputs and
 * the mapping, then pulls one block from each input and de-interleaves every mapped channel. It
 * runs the registered SampleProcessors on each such channel and writes or sums the result into the
 * output, clamped to [-1, 1]. Afterwards it computes a spectrum of the mix for fftCalculated
 * handlers and, unless IsOutputRenderer is set, triggers rate matching and records how long the
 * read took.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using NAudio.Wave;
using NAudio.Utils;
using NAudio.Wave.SampleProviders;
using Utilities;
using AudioAdapter = MultichannelAsioRenderer.AudioAdapter;

namespace NAudio.Wave
{
    /// <summary>
    /// Automatic gain for one channel: each sample is scaled by the current gain, then the gain
    /// moves toward the level that would bring the scaled magnitude to the reference of 1, capped
    /// at maxGain.
    /// </summary>
    class MixingParams
    {
        private float agc = 1.0f;

        private float reference = 1.0f;

        /*
            Change this value to adjust drop / rise speed
            Lower values are better for FLAC / MP3 compressed material
            faster values > 0.0004 result in pumping / higher noise floor
        */

        private float rate = 0.0001f;

        private float maxGain = 1.0f;

        public MixingParams(float maxGain = 1.0f)
        {
            this.MaxGainValue = maxGain;
        }

        public float MaxGainValue
        {
            set
            {
                // Values outside 0..1 fall back to 1, so the cap never exceeds unity.
                maxGain = (value >= 0.0f && value <= 1.0f) ? value : 1.0f;
            }

            get
            {
                return maxGain;
            }
        }

        /// <summary>
        /// The returned sample uses the gain from before this sample's update. With agc 1 and rate
        /// 0.0001, input 1.5 returns 1.5 and lowers agc to 0.99995. Input 0.5 returns 0.5; it would
        /// raise agc by 0.00005, but the cap pulls it back to maxGain. There is no lower bound, so
        /// sustained loud input keeps lowering the gain.
        /// </summary>
        public float GetOutput(float input)
        {
            float iAGC = input * agc;

            agc += (reference - Math.Abs(iAGC)) * rate;

            if (agc > maxGain)
                agc = maxGain;

            return iAGC;
        }
    }

    public class DSPSampleProvider : IDSPSampleProvider
    {
        /// <summary>
        /// Clock time spent in the last Read; it is updated only when IsOutputRenderer is false.
        /// </summary>
        public long ReadTime { get { return readTime; } }
        public bool IsOutputRenderer { get; set; } = false;
        ~DSPSampleProvider()
        {
        }

        public override IRendererData Data
        {
            get { return this.rendererData; }
        }

        private bool canStream = true;

        public bool CanStream
        {
            set
            {
                canStream = value;
            }
            get
            {
                return canStream;
            }
        }

        /// <summary>
        /// Exposes readLock, which serializes replacing the mapping and inputs, routing edits and
        /// rate changes; Read itself does not take it.
        /// </summary>
        public object Lock
        {
            get
            {
                return readLock;
            }
        }

        public List<IDSPSampleProvider> Inputs
        {
            get
            {
                return this.inputs;
            }
        }

        /// <summary>
        /// Read copies the mapping at the start of each call, so a mapping set here takes effect
        /// from the next block.
        /// </summary>
        public ConcurrentDictionary<int, List<int>> ChannelMapping
        {
            get
            {
                return this.mapping;
            }
            set
            {
                lock (readLock)
                {
                    mapping = value;
                }
            }
        }

        public WaveFormat InputWaveFormat
        {
            get
            {
                return this.inputWaveFormat;
            }
        }

        public WaveFormat OutputWaveFormat
        {
            get
            {
                return this.outputWaveFormat;
            }
        }

        private Object readLock = new Object();

        private List<SampleProcessor> processors = new List<SampleProcessor>();

        /// <summary>
        /// Output channels already written during the current Read; a later input routed to one of
        /// them is summed into it instead of overwriting.
        /// </summary>
        private List<int> channelsProcessed = new List<int>();

        /// <summary>
        /// Advanced once per Read call, not per sample, and by SampleTimerFuntion; every
        /// SampleProcessor receives it.
        /// </summary>
        private long sampleCounter = 0;

        public delegate void AsyncUpdateFFTData(Object sender, FftEventArgs e);

        public event EventHandler<FftEventArgs> fftCalculated;

        /// <summary>
        /// Set to true once any input with renderer data is read; nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool isRunning;

        private List<IDSPSampleProvider> inputs = null;

        private WaveFormat inputWaveFormat;
        private WaveFormat outputWaveFormat;

        private int outputChannelCount;
        private int inputChannelCount;

        private ConcurrentDictionary<int, List<int>> mapping;

        private MasterVolumeProcessor masterVolumeProcessor = null;

        private IRendererData rendererData;

        /// <summary>
        /// mixOutParams is indexed by output channel and mixInParams by global input channel;
        /// setInputs rebuilds both, so gain state restarts on every input change.
        /// </summary>
        private MixingParams[] mixOutParams = null;
        private MixingParams[] mixInParams = null;

        private long readTime = 0;

        /// <summary>
        /// Scratch buffers kept between reads and grown by BufferHelpers.Ensure when a larger block
        /// is requested.
        /// </summary>
        private float[] inputBuffer;
        private float[] tempBuffer;

        /// <summary>
        /// The mapping starts null. Until setDefaultChannelMapping or ChannelMapping provides one,
        /// copying it in Read throws, and Read logs and returns 0.
        /// </summary>
        public DSPSampleProvider(IEnumerable<IDSPSampleProvider> inputList, WaveFormat outputWaveFormat, IRendererData data, bool hqResampling)
        {
            this.rendererData = data;

            this.setInputs(inputList, outputWaveFormat, "DSPSampleProvider contructor:", hqResampling);
        }

        /// <summary>
        /// Finds a current input that already serves needle: a resampler over the same source, a
        /// resampler wrapping needle itself, or needle itself. The first resampler match ends the
        /// search. It yields null when needle's own rate differs from the output rate, so the
        /// caller builds a new resampler.
        /// </summary>
        private IDSPSampleProvider ExistsRenderer(IDSPSampleProvider needle, List<IDSPSampleProvider> haystack, WaveFormat outputFormat)
        {
            if (haystack == null)
                return null;

            foreach (IDSPSampleProvider i in haystack)
            {
                if (needle is WdlResamplingSampleProvider && i is WdlResamplingSampleProvider
                    && ((WdlResamplingSampleProvider)needle).Source == ((WdlResamplingSampleProvider)i).Source)
                {
                    if (needle.WaveFormat.SampleRate != outputFormat.SampleRate)
                        return null;
                    else
                        return i;
                }
                else if (i is WdlResamplingSampleProvider && needle == ((WdlResamplingSampleProvider)i).Source)
                    if (needle.WaveFormat.SampleRate != outputFormat.SampleRate)
                        return null;
                    else
                        return i;
                else if (needle == i)
                    return i;
            }
            return null;
        }

        /// <summary>
        /// Builds the replacement list without changing inputs, apart from setting
        /// outputChannelCount. It drops null entries and throws ArgumentException for any non-float
        /// entry. The resulting format takes the first entry's sample rate and the sum of all
        /// channel counts: a stereo and a mono input at 44100 Hz give a 3-channel format.
        /// </summary>
        public IEnumerable<IDSPSampleProvider> createInputList(IEnumerable<IDSPSampleProvider> inputList, WaveFormat outputWaveFormat, out WaveFormat inputWaveFormat, out int inputChannelCount, bool hqResampling = false)
        {
            List<IDSPSampleProvider> il = new List<IDSPSampleProvider>(inputList);

            this.outputChannelCount = outputWaveFormat.Channels;
            inputWaveFormat = null; // invalidate
            inputChannelCount = 0; // invalidate

            /*
             * Remove null entries
             */

            for (int n = il.Count - 1; n >= 0; n--)
            {
                if (il[n] == null)
                    il.Remove(il[n]);
            }

            foreach (IDSPSampleProvider s in il)
            {
                // AsStandardWaveFormat lets an extensible float format pass this check.
                if (s.WaveFormat.AsStandardWaveFormat().Encoding != WaveFormatEncoding.IeeeFloat)
                    throw new ArgumentException("Only 32 bit float is supported");

                /*
                 * Use the first samplerate
                 */

                if (inputWaveFormat == null)
                    inputWaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(s.WaveFormat.SampleRate, s.WaveFormat.Channels);

                /*
                 * Input channels is sum of all channel counts of all renderers
                 */

                inputChannelCount += s.WaveFormat.Channels;
            }

            // With no usable inputs the reported input format is 44100 Hz with zero channels.
            if (inputWaveFormat == null)
                inputWaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(44100, 0);
            else
                inputWaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(inputWaveFormat.SampleRate, inputChannelCount);

            if (inputWaveFormat != null)
            {
                for (int n = 0; n < il.Count(); n++)
                {
                    // An entry without a match among the current inputs is wrapped in a new
                    // resampler to the output rate. A matching resampler is reused and retuned to
                    // that rate, and a match that is not a resampler is kept as is.
                    IDSPSampleProvider ssp = this.ExistsRenderer(il[n], inputs, outputWaveFormat);
                    if (ssp == null)
                        il[n] = new WdlResamplingSampleProvider(il[n], outputWaveFormat.SampleRate, true, 0, hqResampling);
                    else
                    {
                        if (ssp is WdlResamplingSampleProvider)
                        {
                            ((WdlResamplingSampleProvider)ssp).SetOutputSampleRate(outputWaveFormat.SampleRate);
                            ((WdlResamplingSampleProvider)ssp).SetMode(true, 2, hqResampling);
                        }
                        il[n] = ssp;
                    }
                }
            }
            return il;
        }

        /// <summary>
        /// Ignored for an index outside the input list or for an input that is not a resampler.
        /// </summary>
        public void setSampleRate(double sampleRate, int inputIndex)
        {
            lock (readLock)
            {
                if (inputIndex < 0 || inputIndex >= inputs.Count())
                    return;

                if (!(inputs[inputIndex] is WdlResamplingSampleProvider))
                    return;

                ((WdlResamplingSampleProvider)inputs[inputIndex]).SetOutputSampleRate(sampleRate);
            }
        }

        public void setNewOutputSampleRate(double sampleRate)
        {
            lock (readLock)
            {
                foreach (IDSPSampleProvider s in inputs)
                {
                    if (s is WdlResamplingSampleProvider)
                    {
                        ((WdlResamplingSampleProvider)s).SetNewOutputSampleRate(sampleRate);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces inputs, both formats, the channel counts and all gain trackers, but keeps the
        /// mapping; global input channel numbers in it then refer to the new input order. Returns
        /// without change when inputList is null.
        /// </summary>
        public void setInputs(IEnumerable<IDSPSampleProvider> inputList, WaveFormat outputWaveFormat, string reason, bool hqResampling = false)
        {
            if (inputList == null)
                return;

            WaveFormat inWaveFormat;
            int inChannelCount;
            IEnumerable<IDSPSampleProvider> newInputs = this.createInputList(inputList, outputWaveFormat, out inWaveFormat, out inChannelCount, hqResampling);

            this.outputWaveFormat = outputWaveFormat;

            outputChannelCount = outputWaveFormat.Channels;
            this.inputWaveFormat = inWaveFormat;
            this.inputChannelCount = inChannelCount;

            inputs = newInputs.ToList();

            // Each tracker takes the adapter's current MaxGainValue, which MixingParams limits to
            // 0..1.
            mixOutParams = new MixingParams[outputChannelCount];
            mixInParams = new MixingParams[inChannelCount];

            for (int n = 0; n < outputChannelCount; n++)
            {
                mixOutParams[n] = new MixingParams(AudioAdapter.Instance.MaxGainValue);
            }

            for (int n = 0; n < inChannelCount; n++)
            {
                mixInParams[n] = new MixingParams(AudioAdapter.Instance.MaxGainValue);
            }
        }

        /// <summary>
        /// Rebuilds from the remaining inputs under readLock, so each one passes through
        /// createInputList again and is matched against itself in ExistsRenderer. The rebuild runs
        /// even when input was not in the list.
        /// </summary>
        public void RemoveInput(IDSPSampleProvider input)
        {
            if (input == null)
                return;

            if (inputs == null) return;


            lock (readLock)
                {
                    if (inputs.Contains(input))
                         inputs.Remove(input);
                    this.setInputs(this.inputs, this.outputWaveFormat, "RemoveInput");
                }
           
        }

        /// <summary>
        /// Routes global input channel n to output channel n: three input channels give 0→0, 1→1,
        /// 2→2. Keys above the output channel count are never visited by Read, and output channels
        /// beyond the input count stay silent.
        /// </summary>
        public void setDefaultChannelMapping()
        {
            lock (readLock)
            {
                ConcurrentDictionary<int, List<int>> m = new ConcurrentDictionary<int, List<int>>();

                for (int n = 0; n < inputChannelCount; n++)
                {
                    m.TryAdd(n, new List<int>() { n });
                }

                mapping = m;
            }
        }

        /// <summary>
        /// With an empty mapping Read clears the output and reports the full count.
        /// </summary>
        public void clearChannelMapping()
        {
            lock (readLock)
            {
                mapping.Clear();
            }
        }

        public void setMasterVolumeProcessor(MasterVolumeProcessor p)
        {
            this.masterVolumeProcessor = p;
        }

         /// <summary>
         /// Advances sampleCounter and sets it back to 0 when it reaches Int64.MaxValue.
         /// </summary>
         private void SampleTimerFuntion(Object source)
        {
           this.sampleCounter++;

          if (this.sampleCounter >= Int64.MaxValue)
                this.sampleCounter = 0;
        }

        /// <summary>
        /// Locks the list itself, the same lock Read holds while running the processors, so a
        /// processor is never added or removed mid-pass.
        /// </summary>
        public void addSampleProcessor(SampleProcessor p)
        {
            lock(this.processors)
                processors.Add(p);
        }

        public void removeSampleProcessor(SampleProcessor p)
        {
            lock(this.processors)
               processors.Remove(p);
        }
        
        public void clearBuffer()
        {
            lock (readLock)
            {
                if (inputBuffer != null)
                    Array.Clear(inputBuffer, 0, inputBuffer.Length);

                if (tempBuffer != null)
                    Array.Clear(tempBuffer, 0, tempBuffer.Length);
            }
        }

        /// <summary>
        /// Linear rescale from one range to another: 5 in 0..10 mapped to 0..100 gives 50.
        /// </summary>
        double ScaleValue(double value, double valuemin, double valuemax, double scalemin, double scalemax)
        {
            double vp = (value - valuemin) / (valuemax - valuemin) * (scalemax - scalemin);
            return scalemin + vp;
        }

        double Clamp(double value, double min, double max)
        {
            if (value > max)
                return max;
            else if (value < min)
                return min;
            return value;
        }

        private int callCount = 0;

        public override int Read(float[] buffer, int offset, int count)
        {
            callCount++;

            // Clock time at entry; the difference to the clock time at the end gives readTime.
            long devTime1 = AudioAdapter.Instance.ClockTime;
           

            long devTime2 = 0;

            if ((Data != null) && (Data.Renderer != null))
            {
                Data.Renderer.StreamTime(out devTime2);
            }
            int cnt = 0;

            // Snapshot of the input list; the mapping is copied next for the same reason, so
            // replacing either during this call does not change the block being mixed.
            List<IDSPSampleProvider> localInputs = inputs == null ? null : new List<IDSPSampleProvider>(inputs);

            Dictionary<int, List<int>> localMapping=null;

            try
            {
               localMapping = new Dictionary<int, List<int>>(mapping);
            }
            catch(Exception)
            {
                AudioAdapter.Instance._LOGSRV.SendString("DSPSampleProvider: Exception mapping!");
                // Any failure while copying the mapping, including a null mapping, skips the whole
                // block and reports 0 samples.
                return 0;
            }



            // Advanced before the checks below, so it counts calls that produce no output too.
            this.sampleCounter++;
            if (localInputs == null)
            {
                AudioAdapter.Instance._LOGSRV.SendString("DSPSampleProvider: inputs is null!");
                return 0; // reload is in progress, input maybe null
            }




            // Every provider starts from a cleared range, so an output with no input routed to it is silent.
            Array.Clear(buffer, offset, count);

            // No routes at all: the output stays silent but the full count is reported.
            if (localMapping.Count() == 0)
            {
                Array.Clear(buffer, offset, count);
                return count;
            }

            // Frames per channel in this call: count 1024 with 2 output channels gives 512, and
            // each input is asked for 512 frames times its own channel count.
            int bufferCount = count / outputChannelCount;

            channelsProcessed.Clear();

            tempBuffer = BufferHelpers.Ensure(tempBuffer, bufferCount);
            int inputOffsetChannel = 0;

            for (int inputs = 0; inputs < localInputs.Count(); inputs++)
            {
                IDSPSampleProvider input = localInputs[inputs];

                if (input != null && input.Data != null)
                {
                    this.isRunning = true;
                    int inputChannels = input.WaveFormat.Channels;

                    inputBuffer = BufferHelpers.Ensure(inputBuffer, bufferCount * inputChannels);
                    int readCount = input.Read(inputBuffer, 0, bufferCount * inputChannels);
                    // The result is the largest frame count any input delivered, expressed in
                    // output samples: a mono input returning 300 of 512 frames with stereo output
                    // gives 600. If no input delivers, 0 is returned although the range was
                    // cleared.
                    cnt = Math.Max(readCount / inputChannels * outputChannelCount, cnt);

                    // inputOffsetChannel is the global index used by the mapping. Inputs skipped
                    // for a missing Data advance it by their channel count (below).
                    for (int inputChannel = 0; inputChannel < inputChannels; inputChannel++)
                    {
                        for (int outputChannel = 0; outputChannel < outputChannelCount; outputChannel++)
                        {
                            // An input channel is extracted once for every output that lists its
                            // global index, so one input channel can feed several outputs.
                            if (localMapping.ContainsKey(outputChannel) && localMapping[outputChannel].Contains(inputOffsetChannel))
                            {
                                /*
                                 * Prepare input buffer; frames the input did not deliver stay silent
                                 */
                                Array.Clear(tempBuffer, 0, bufferCount);

                                // A mono block is already one channel and is copied byte-wise, 4
                                // bytes per float.
                                if (inputChannels == 1)
                                    Buffer.BlockCopy(inputBuffer, 0, tempBuffer, 0, readCount * 4);
                                else
                                {
                                    int n = inputChannel;
                                    int b = 0;
                                    // Takes every inputChannels-th sample starting at this
                                    // channel: for stereo channel 1, indices 1, 3, 5, … go to
                                    // tempBuffer 0, 1, 2.
                                    while (n < readCount)
                                    {
                                        tempBuffer[b] = inputBuffer[n];

                                        n += inputChannels;
                                        b++;
                                    }
                                }

                                // Processors modify tempBuffer in place before mixing and receive
                                // the output channel. With several inputs routed to one output,
                                // they run once per input for that channel.
                                if (!this.IsOutputRenderer)
                                    lock (this.processors)
                                    foreach (SampleProcessor s in this.processors)
                                    {
                                        s.processBuffer(tempBuffer, 0, bufferCount, outputChannel, this.sampleCounter, this.outputWaveFormat.SampleRate);
                                    }

                                /*
                                 * Mix / Write data to output buffer
                                 */

                                int targetChannel = outputChannel;
                                float[] floatBuffer = tempBuffer;

                                int p = offset + targetChannel;

                                // A later input on an output already written is added to it. With
                                // automatic gain control, the existing value passes through the
                                // output channel's tracker and the new one through the input
                                // channel's tracker before summing. The sum is clamped, so 0.7 +
                                // 0.6 becomes 1.
                                if (channelsProcessed.Contains(outputChannel))
                                {
                                    for (int i = 0; i < bufferCount; i++)
                                    {
                                        float val = buffer[p];
                                        float cmp = floatBuffer[i];

                                        float val2 = 0;
                                        if (AudioAdapter.Instance.AutomaticGainControl)
                                            val2 = mixOutParams[outputChannel].GetOutput(val) + mixInParams[inputOffsetChannel].GetOutput(cmp);
                                        else
                                            val2 = val + cmp;

                                        val2 = val2 > 1 ? 1 : val2 < -1 ? -1 : val2;
                                        buffer[p] = val2;
                                        p += outputChannelCount;
                                    }
                                }
                                else
                                {
                                    // The first input reaching this output overwrites the cleared
                                    // samples, again clamped to [-1, 1].
                                    for (int i = 0; i < bufferCount; i++)
                                    {
                                        float val = 0;
                                        if (AudioAdapter.Instance.AutomaticGainControl)
                                            val = mixOutParams[outputChannel].GetOutput(floatBuffer[i]);
                                        else
                                            val = floatBuffer[i];

                                        val = val > 1 ? 1 : val < -1 ? -1 : val;
                                        buffer[p] = val;
                                        p += outputChannelCount;
                                    }
                                }

                                this.channelsProcessed.Add(outputChannel);
                            }
                        }

                        // Advances once per input channel whether or not it is mapped, keeping
                        // global numbering aligned with setInputs' channel sum.
                        inputOffsetChannel++;

                    }
                }
                else if (input != null)
                    inputOffsetChannel += input.WaveFormat.Channels;
            }

            // Runs on the full output range, including outputs that no input reached.
            CalculateFFT(buffer, offset, count, this.WaveFormat.SampleRate);

            if (!this.IsOutputRenderer)
            {
                if ((this.Data != null) && (this.Data.Renderer != null))
                {
                    long st = 0;

                    this.Data.Renderer.StreamTime(out st);
                    // Rate matching uses a fresh stream time taken after mixing, not the one read
                    // at entry.
                    this.Data.Renderer.RateMatch(st);
                }

                // Read duration in clock units, folded into the adapter's AvgReadTime by averaging
                // with the previous value, so each older read counts half as much as the next one.
                readTime = AudioAdapter.Instance.ClockTime - devTime1;
                AudioAdapter.Instance.AvgReadTime = (AudioAdapter.Instance.AvgReadTime + readTime) / 2;
            }
            return cnt;
        }

        public override WaveFormat WaveFormat
        {
            get
            {
                return outputWaveFormat;
            }
            set
            {
                this.outputWaveFormat = value;
            }
        }
        /// <param name="inputChannel">Channel number in input stream</param>
        /// <param name="outputChannel">Channel number in output stream</param>
        /// <returns>Error code</returns>
        public RendererError ConnectInputToOutput(int inputChannel, int outputChannel, ConcurrentDictionary<int, List<int>> mapping)
        {
            // inputChannel is a global input index and is checked against this provider's counts
            // even when mapping is another dictionary. A list is created when the key is missing
            // or null. Pairs are not checked for duplicates; Read still mixes a pair once, since
            // it only tests Contains.
            lock (readLock)
            {
                if (inputChannel < 0 || inputChannel >= this.InputChannelCount)
                    return RendererError.InvalidInputChannel;

                if (outputChannel < 0 || outputChannel >= this.OutputChannelCount)
                    return RendererError.InvalidOutputChannel;

                if (!mapping.ContainsKey(outputChannel))
                    mapping.TryAdd(outputChannel, new List<int>());

                if(mapping[outputChannel]==null)
                {
                  mapping[outputChannel]=new List<int>();
                }

                mapping[outputChannel].Add(inputChannel);

                return RendererError.NoError;
            }
        }

        /// <summary>
        /// Works on the provider's own mapping, which Read copies on its next call.
        /// </summary>
        public RendererError ConnectInputToOutput(int inputChannel, int outputChannel)
        {
            return ConnectInputToOutput(inputChannel, outputChannel, this.mapping);
        }

        /// <param name="inputChannel">Channel number in input stream</param>
        /// <param name="outputChannel">Channel number in output stream</param>
        /// <returns>Error code</returns>
        public RendererError DisconnectInputFromOutput(int inputChannel, int outputChannel, ConcurrentDictionary<int, List<int>> mapping)
        {
            // Removing the last input of an output also removes its key, so getMappedChannelCount
            // stops counting it. List.Remove drops one occurrence only, and an unconnected pair
            // still yields NoError.
            lock (readLock)
            {
                if (inputChannel < 0 || inputChannel >= this.InputChannelCount)
                    return RendererError.InvalidInputChannel;

                if (outputChannel < 0 || outputChannel >= this.OutputChannelCount)
                    return RendererError.InvalidOutputChannel;

                // remove mapping if exists
                if (mapping.ContainsKey(outputChannel) && mapping[outputChannel].Contains(inputChannel))
                {
                    mapping[outputChannel].Remove(inputChannel);

                    if (mapping[outputChannel].Count == 0)
                    {
                        List<int> list;
                        mapping.TryRemove(outputChannel, out list);
                    }
                }

                return RendererError.NoError;
            }
        }

        public RendererError DisconnectInputFromOutput(int inputChannel, int outputChannel)
        {
            return DisconnectInputFromOutput(inputChannel, outputChannel, mapping);
        }

        /// <summary>
        /// Counts output channels below OutputChannelCount that have at least one input listed.
        /// </summary>
        public int getMappedChannelCount()
        {
            lock (readLock)
            {
                int cnt = 0;

                for (int n = 0; n < this.OutputChannelCount; n++)
                {
                    
                    if (mapping.ContainsKey(n) && mapping[n].Count > 0)
                        cnt++;
                }

                return cnt;
            }
        }

        public int InputChannelCount { get { return inputChannelCount; } }

        public int OutputChannelCount { get { return outputChannelCount; } }

        /// <summary>
        /// Folds each frame into one value by repeatedly averaging the running value with the next
        /// channel, so later channels weigh more: stereo frame (a, b) gives (a/2 + b)/2 = a/4 +
        /// b/2.
        /// </summary>
        private float[] mixAllChannels(float[] buffer, int offset, int count)
        {
            float[] mbuffer = new float[count / outputChannelCount];

            Array.Clear(mbuffer, 0, mbuffer.Length);

            int n = 0;
            int b = 0;
            while (n < count)
            {
                for (int c = 0; c < outputChannelCount; c++)
                {
                    mbuffer[b] = (mbuffer[b] + buffer[offset + n + c]) / 2;
                }
                n += outputChannelCount;
                b++;
            }

            return mbuffer;
        }

        private NAudio.Dsp.Complex[] fftBuffer;
        /// <summary>
        /// Windows the mono mix with a Hamming window and runs a forward in-place FFT of order log2
        /// of the frame count: 512 frames give order 9. An exception from the transform is caught,
        /// and handlers are still called.
        /// </summary>
        private void CalculateFFT(float[] buffer, int offset, int count, long sampleRate)
        {
            float[] mixBuffer = mixAllChannels(buffer, offset, count);

            // Reallocated only when the frame count changes between reads.
            if ((fftBuffer == null) || (fftBuffer.Length != mixBuffer.Length))
                fftBuffer = new NAudio.Dsp.Complex[mixBuffer.Length];

            int n = 0;

            while (n < fftBuffer.Length)
            {
                fftBuffer[n].X = (float)(mixBuffer[n] * NAudio.Dsp.FastFourierTransform.HammingWindow(n, fftBuffer.Length));
                fftBuffer[n].Y = 0;

                n++;
            }

            try
            {
                NAudio.Dsp.FastFourierTransform.FFT(true, (int)Math.Log(fftBuffer.Length, 2.0), fftBuffer);
            }
            catch(Exception)
            {

            }

            if (fftCalculated != null)
            {
                // Handlers run through the delegate's BeginInvoke with a clone of the spectrum, so
                // the next read overwriting fftBuffer does not change what they receive.
                AsyncUpdateFFTData task = fftCalculated.Invoke;
                task.BeginInvoke(this, new FftEventArgs((NAudio.Dsp.Complex[])fftBuffer.Clone(), sampleRate), null, null);
            }
        }
    }
}
