/*
 * Holds the per-renderer audio settings and the processing chain built from them: channel routing,
 * master, left, right and per-channel volumes, equalizer bands, a virtual speaker room and stream
 * timestamps. Values set before Initialize are cached in fields and replayed into the processors
 * once Initialize has built the DSPSampleProvider, its two VolumeProcessors and the
 * VirtualSpeakerRoom. Initialize also pulls saved blobs from the current user's registry through
 * LoadDependentFromRegistry, and the save methods write the same key names back. The shared
 * AudioAdapter.Instance supplies the output format, the driver name, the persistence switch and
 * the log.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using DirectShow;
using DirectShow.BaseClasses;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Microsoft.Win32;
using System.IO;
using Utilities;

namespace MultichannelAsioRenderer
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("F4AEB7F9-1C4B-40AD-8B48-D444BAE2F226")]
    [ComVisible(true)]
    public class RendererData: IRendererData, IEquatable<RendererData>
    {
        /// <summary>
        /// Written first by SerializeChannelMapping and checked first by DeSerializeChannelMapping,
        /// so a blob in any other layout is rejected.
        /// </summary>
        private const int ChannelMappingFormatMarker = 0x434D4150;

        private MultichannelAsioRenderer renderer;
        private List<SPEAKER> channelNames;
        private IDSPSampleProvider[] inputs;
        private DSPSampleProvider dspSampleProvider;
        private VolumeProcessor volumeProcessor;
        private VolumeProcessor volumeProcessorSpeakerRoom;
        private VirtualSpeakerRoom virtualSpeakerRoom;
        private WaveFormat inputWaveFormat;
        /// <summary>
        /// Serialized blobs loaded from the registry, held until Initialize applies them to the
        /// processors it has just built.
        /// </summary>
        private byte[] _channelMappingData;
        private byte[] _volumesData;
        private byte[] _virtualSpeakerRoomData;
        private double _masterVolumeData = 1;
        private int instanceNumber;
        private string fileName;
        /// <summary>
        /// Output channel index mapped to the input channel indices mixed into it.
        /// </summary>
        private ConcurrentDictionary<int, List<int>> channelMapping;

        /// <summary>
        /// Stream time from the most recent successful SynchronizeTimeStamp; lastRendererTimeStamp
        /// keeps the value it replaced.
        /// </summary>
        private long rendererTimeStamp;
        private long lastRendererTimeStamp;

        private Equalizer equalizer;

        public long RendererTimeStamp
        {
            get { return rendererTimeStamp; }
        }

        public long LastRendererTimeStamp
        {
            get { return lastRendererTimeStamp; }
        }

        public long TimeStampDuration
        {
            // Span between the last two successful syncs, or the full stream time after only one
            // sync, since both fields start at 0.
            get { return rendererTimeStamp - lastRendererTimeStamp; }
        }

        public long DirectshowSampleSize
        {
            get;
            set;
        }

        public long DirectshowSampleDuration
        {
            // Divides the size by samples per 100-nanosecond tick. Example: size 4800 at 48000 Hz
            // gives 4800 / 0.0048 = 1,000,000 ticks (0.1 s), if the size counts sample frames.
            // Needs InputWaveFormat once the size is nonzero.
            get 
            {
                if (DirectshowSampleSize == 0)
                    return 0;
                return (long)((DirectshowSampleSize / ((double)inputWaveFormat.SampleRate / 10000000)));
            }
        }

        public bool SynchronizeTimeStamp()
        {
            // Without a renderer or on a nonzero StreamTime result, both timestamps stay unchanged
            // and false is returned.
            if (renderer == null)
                return false;
            long l = 0;
            if (renderer.StreamTime(out l) != 0)
                return false;
            lastRendererTimeStamp = rendererTimeStamp;
            rendererTimeStamp = l;
            return true;
        }

        /// <summary>
        /// Last known matrix dimensions, so the getter can still size its result from the values
        /// given to the setter when no formats are known yet.
        /// </summary>
        int cmOutputChannels = 0;
        int cmInputChannels = 0;
        public bool[,] ChannelMapping
        {
            get 
            {
                // When both formats are known, they take priority over the dimensions remembered
                // from the setter.
                if (InputWaveFormat != null && AudioAdapter.Instance.OutputWaveFormat != null)
                {
                    cmOutputChannels = AudioAdapter.Instance.OutputWaveFormat.Channels;
                    cmInputChannels = InputWaveFormat.Channels;
                }
                if (cmOutputChannels == 0 && cmInputChannels == 0)
                    return null;

                // The provider's live mapping replaces the cached one, so the matrix reflects what
                // is actually routed.
                if (DSPProvider != null)
                    channelMapping = DSPProvider.ChannelMapping;

                int o = cmOutputChannels;
                int i = cmInputChannels;

                // Rows are output channels and columns are input channels. Example: 2 outputs, 6
                // inputs and mapping {0:[0,2], 1:[1,2]} give true at [0,0], [0,2], [1,1] and
                // [1,2].
                bool[,] b = new bool[o, i];
                for (int oo = 0; oo < o; oo++)
                {
                    for (int ii = 0; ii < i; ii++)
                    {
                        b[oo, ii] = channelMapping != null && channelMapping.ContainsKey(oo) && channelMapping[oo].Contains(ii);
                    }
                }

                return b;
            }
            set
            {
                // Builds a fresh dictionary and swaps it in whole, rather than editing the one the
                // provider may be reading.
                ConcurrentDictionary<int, List<int>> newMapping = new ConcurrentDictionary<int, List<int>>();
                newMapping.Clear();
                cmOutputChannels = value.GetLength(0);
                cmInputChannels = value.GetLength(1);
                for (int cmO = 0; cmO < value.GetLength(0); cmO++)
                {
                    for (int cmI = 0; cmI < value.GetLength(1); cmI++)
                    {
                        // Only output channels with at least one true cell get an entry; an
                        // all-false row leaves that output unmapped.
                        if (value[cmO, cmI])
                        {
                            if (!newMapping.ContainsKey(cmO))
                                newMapping.TryAdd(cmO, new List<int>());
                            if (newMapping[cmO] == null)
                                newMapping[cmO] = new List<int>();
                            newMapping[cmO].Add(cmI);
                        }
                    }
                }
                channelMapping = newMapping;
                // Before Initialize only the cached mapping is set. Initialize later hands it to
                // the new provider unless a saved registry mapping replaces it.
                if (dspSampleProvider != null)
                    dspSampleProvider.ChannelMapping = newMapping;
            }
        }

        private float masterVolume = 1.0f;
        public float MasterVolume
        {
            get 
            {
                // The processor is the authority once it exists; reading refreshes the cache so a
                // later Initialize replays the current value.
                if (Volumes != null)
                    masterVolume = Volumes.MasterVolume;
                return masterVolume;
            }
            set
            {
                // Cached so Initialize can apply it. If InputWaveFormat is set by then, the
                // registry master volume loaded there overrides it.
                masterVolume = value;
                if (Volumes != null)
                {
                    Volumes.setMasterVolume(value,false);
                    AudioAdapter.Instance._LOGSRV.SendString("Setting Mastervolume to " + value.ToString() + "(" + InstanceNumber.ToString() + ")");
                }
            }
        }

        private float leftVolume = 1.0f;
        public float LeftVolume
        {
            get
            {
                if (Volumes != null)
                    leftVolume = Volumes.LeftVolume;
                return leftVolume;
            }
            set
            {
                leftVolume = value;
                if (Volumes != null)
                {
                    Volumes.setLeftVolume(value,false);
                }
            }
        }

        private float rightVolume = 1.0f;
        public float RightVolume
        {
            get
            {
                if (Volumes != null)
                    rightVolume = Volumes.RightVolume;
                return rightVolume;
            }
            set
            {
                rightVolume = value;
                if(Volumes != null)
                {
                    Volumes.setRightVolume(value,false);
                }
            }
        }

        /// <summary>
        /// Per-channel gains cached before and after Initialize. Initialize replays every entry, or
        /// fills 1.0 for each output channel when the cache is empty.
        /// </summary>
        Dictionary<int, float> channelVolumes = new Dictionary<int, float>();
        public void setChannelVolume(int channel, float volume)
        {
            // Remove then Add replaces an existing entry without throwing on a duplicate key.
            if (channelVolumes.ContainsKey(channel))
            {
                channelVolumes.Remove(channel);
            }
            channelVolumes.Add(channel, volume);
            if (Volumes != null)
            {
                Volumes.setVolume(channel, volume,false);
            }
        }

        public float getChannelVolume(int channel)
        {
            // Refreshes the cache from the live processor so the value survives a later rebuild.
            if (Volumes != null)
            {
                if (channelVolumes.ContainsKey(channel))
                {
                    channelVolumes.Remove(channel);
                }
                channelVolumes.Add(channel, Volumes.getVolume(channel));
            }
            if (channelVolumes.ContainsKey(channel))
                return channelVolumes[channel];
            // Channels never set and with no processor default to unity gain.
            return 1.0f;
        }

        public override string ToString()
        {
            // -1 in the dump marks a missing provider or input list, so it is distinct from a real
            // count of zero.
            int inCount = (dspSampleProvider != null)
                ? ((dspSampleProvider.Inputs != null) ? dspSampleProvider.Inputs.Count : -1)
                : -1;
            
            int inChannelCount = (dspSampleProvider != null)
                ? dspSampleProvider.InputChannelCount
                : -1;
            
            int inputCount = (inputs != null) ? inputs.Length : -1;
            
            string inFormat = (dspSampleProvider != null && dspSampleProvider.InputWaveFormat != null)
                ? dspSampleProvider.InputWaveFormat.ToString()
                : "null";

            // Only the provider is null-checked here; OutputWaveFormat is assumed set whenever the
            // provider exists.
            string outFormat = (dspSampleProvider != null)
                ? dspSampleProvider.OutputWaveFormat.ToString()
                : "null";

            string sInFormat = (inputWaveFormat != null)
                ? inputWaveFormat.ToString()
                : "null";

            string s = "";
            s += "***************************************************************\n";
            s += "This is renderer : " + instanceNumber.ToString() + "\n";
            s += "Filename         : " + fileName + "\n";
            s += "DSPProvider Inputs count     : " + inCount.ToString() + "\n";
            s += "DSPProvider Inputchannelcount: " + inChannelCount.ToString() + "\n";
            s += "Rendererdata inputs count    : " + inputCount.ToString() + "\n";
            s += "DSPProvider InputFormat      : " + inFormat + "\n";
            s += "DSPProvider OutputWaveFormat : " + outFormat + "\n";
            s += "Rendererdata InputFormat     : " + sInFormat + "\n";
            s += "Channel mapping (Output=>Input):\n";

            if (dspSampleProvider != null)
            {
                s += printChannelMapping(dspSampleProvider.ChannelMapping);
            }

            s += "***************************************************************\n";

            return s;
        }

        private string printChannelMapping(ConcurrentDictionary<int, List<int>> mapping)
        {
            string s = "";
            // One line per output channel, listing the input indices routed into it.
            foreach (KeyValuePair<int, List<int>> d in mapping)
            {
                s += "Output Channel " + d.Key.ToString() + ": ";
                foreach (int j in d.Value)
                {
                    s += j.ToString() + " ";
                }
                s += "\n";
            }
            return s;
        }

        private EqualizerBand[] bands;

        /// <summary>
        /// Default eight-band layout from 100 Hz to 9600 Hz with a shared bandwidth of 0.8. The
        /// lowest three bands use gain 1.1 and the rest 1.0.
        /// </summary>
        private void CreateBands()
        {
            this.bands = new EqualizerBand[]{
																new EqualizerBand()
																{
																	Bandwidth = 0.8f,
																	Frequency=100,
																	Gain = 1.1f
																},
																 new EqualizerBand()
																{
																	Bandwidth = 0.8f,
																	Frequency=200,
																	Gain = 1.1f
																},
																 new EqualizerBand()
																{
																	Bandwidth = 0.8f,
																	Frequency=400,
																	Gain = 1.1f
																},
																 new EqualizerBand()
																{
																	Bandwidth = 0.8f,
																	Frequency=800,
																	Gain = 1.0f
																},
																 new EqualizerBand()
																{
																	Bandwidth = 0.8f,
																	Frequency=1200,
																	Gain = 1.0f
																},
																new EqualizerBand()
																{
																	Bandwidth = 0.8f,
																	Frequency=2400,
																	Gain = 1.0f
																},
																new EqualizerBand()
																{
																	Bandwidth = 0.8f,
																	Frequency=4800,
																	Gain = 1.0f
																},
																new EqualizerBand()
																{
																	Bandwidth = 0.8f,
																	Frequency=9600,
																	Gain = 1.0f
																},
														};
        }

        /// <summary>
        /// Factory used in place of the constructors. A null renderer produces an instance named
        /// "SINGLETON" with instance number -1. channelNames is initialised here, and ChannelNames
        /// relies on it being non-null.
        /// </summary>
        public static IRendererData Create(MultichannelAsioRenderer renderer)
        {
            RendererData output = new RendererData(renderer);
            output.channelNames = new List<SPEAKER>();
            if (renderer == null)
            {
                output.fileName = "SINGLETON";
                output.instanceNumber = -1;
            }

            return output;
        }

        public Utilities.EqualizerBand[] Bands
        {
            get { return bands; }
            // Requires InputWaveFormat to have been set first; the equalizer is rebuilt on the new
            // bands.
            set
            {
                bands = value;
                equalizer = new Equalizer(bands, inputWaveFormat);
            }
        }

        public Utilities.Equalizer EQ
        {
            get { return equalizer;}
        }

        /// <summary>
        /// Leaves channelNames null, so ChannelNames throws until setChannelNames is called.
        /// </summary>
        public RendererData()
        {
            renderer = null;
        }

        public RendererData(MultichannelAsioRenderer renderer)
        {
            this.renderer = renderer;
        }

        public MultichannelAsioRenderer Renderer
        {
            get
            {
                return renderer;
            }
        }

        public int InstanceNumber
        {
            get { return instanceNumber; }
        }

        public SPEAKER[] ChannelNames
        {
            get { return channelNames.ToArray(); }
        }

        public DSPSampleProvider DSPProvider
        {
            get { return dspSampleProvider; }
            set { dspSampleProvider = value; }
        }

        public VolumeProcessor Volumes
        {
            get { return volumeProcessor; }
        }

        public VirtualSpeakerRoom SpeakerRoom
        {
            get { return virtualSpeakerRoom; }
        }

        public WaveFormat InputWaveFormat
        {
            get { return inputWaveFormat; }
            // Each call resets the bands to the defaults from CreateBands, discarding bands
            // assigned through Bands, and rebuilds the equalizer for this format.
            set
            {
                inputWaveFormat = value;
                CreateBands();
                equalizer = new Equalizer(bands,value);
            }
        }

        public BufferedSampleProvider[] Inputs
        {
            // Returns null unless the array's runtime type is BufferedSampleProvider[]; an
            // IDSPSampleProvider[] holding buffered items does not qualify.
            get { return inputs as BufferedSampleProvider[]; }
        }

        public IDSPSampleProvider[] InputsRenderers
        {
            get { return inputs; }
        }

        public int BufferLength
        {
            get 
            {
                if (inputs == null)
                    return 0;
                if (inputs.Length == 0)
                    return 0;

                // Only the first input is consulted; 0 is returned when there are no inputs or it
                // is not buffered.
                BufferedSampleProvider bsp = inputs[0] as BufferedSampleProvider;
                if (bsp == null)
                    return 0;
                return bsp.BufferLength;
            }
        }

        public void setInstanceNumber(int n)
        {
            instanceNumber = n;
        }

        /// <summary>
        /// Layout: marker, entry count (-1 for a null mapping), then for each entry its key, its
        /// list length and that many channel indices, all as 32-bit little-endian integers.
        /// Example: {0:[0,2]} gives marker, 1, 0, 2, 0, 2.
        /// </summary>
        public byte[] SerializeChannelMapping(ConcurrentDictionary<int, List<int>> mapping)
        {
            byte[] data;
            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                writer.Write(ChannelMappingFormatMarker);
                if (mapping == null)
                {
                    writer.Write(-1);
                }
                else
                {
                    // Snapshot of the concurrent dictionary, so the count written matches the
                    // entries written even if the mapping changes meanwhile.
                    KeyValuePair<int, List<int>>[] entries = mapping.ToArray();
                    writer.Write(entries.Length);
                    foreach (KeyValuePair<int, List<int>> entry in entries)
                    {
                        writer.Write(entry.Key);
                        // A null list is written as an empty one.
                        int count = (entry.Value != null) ? entry.Value.Count : 0;
                        writer.Write(count);
                        for (int j = 0; j < count; j++)
                            writer.Write(entry.Value[j]);
                    }
                }
                writer.Flush();
                data = ms.ToArray();
            }
            return data;
        }

        public ConcurrentDictionary<int, List<int>> DeSerializeChannelMapping(byte[] data)
        {
            ConcurrentDictionary<int, List<int>> mapping = null;
            if (data == null)
                return null;
            try
            {
                using (var ms = new MemoryStream(data))
                using (var reader = new BinaryReader(ms))
                {
                    // A wrong marker, or the -1 written for a null mapping, yields null, and the
                    // caller then falls back to the default mapping.
                    if (reader.ReadInt32() != ChannelMappingFormatMarker)
                        return null;
                    int entryCount = reader.ReadInt32();
                    if (entryCount < 0)
                        return null;
                    mapping = new ConcurrentDictionary<int, List<int>>();
                    for (int e = 0; e < entryCount; e++)
                    {
                        int key = reader.ReadInt32();
                        int count = reader.ReadInt32();
                        List<int> channels = new List<int>();
                        // A negative count reads nothing and leaves an empty list.
                        for (int j = 0; j < count; j++)
                            channels.Add(reader.ReadInt32());
                        // The indexer means a repeated key keeps the last list read.
                        mapping[key] = channels;
                    }
                }
            }
            catch (IOException)
            {
                return null;
            }
            return mapping;
        }

        byte[] data = null;
        public RendererError Initialize(IDSPSampleProvider[] inputs)
        {
            // Serialises rebuilding against other callers locking this instance.
            lock (this)
            {
                if (inputs == null)
                    return RendererError.NoSampleProvider;

                FilterState oldState = FilterState.Stopped;

                RendererError res;
                // The driver is chosen only when no output format is known yet. Its failure is
                // returned before any field of this instance is changed.
                if (AudioAdapter.Instance.OutputWaveFormat == null)
                {
                    res = AudioAdapter.Instance.SelectDriver();
                    if (res != RendererError.NoError)
                    {
                        return res;
                    }
                }


                this.inputs = inputs;

                if (renderer != null)
                {
                    fileName = Uri.UnescapeDataString(BaseFilter.FindFileName(renderer));
                    AudioAdapter.Instance._LOGSRV.SendString("Found filter filename: " + fileName);
                }

                dspSampleProvider = new DSPSampleProvider(inputs, AudioAdapter.Instance.OutputWaveFormat, this, AudioAdapter.Instance.HqResamplingMode);

                // Main volume stage. It is added to the provider before the speaker-room stage,
                // which gets its own processor so the room's gains stay apart from the user
                // volumes.
                volumeProcessor = new VolumeProcessor(dspSampleProvider, AudioAdapter.Instance.OutputWaveFormat.Channels);
                dspSampleProvider.addSampleProcessor(volumeProcessor);
                volumeProcessor.Enabled = true;

                volumeProcessorSpeakerRoom = new VolumeProcessor(dspSampleProvider, AudioAdapter.Instance.OutputWaveFormat.Channels);

                // Cached values set before Initialize are replayed here; the later steps below may
                // replace them.
                volumeProcessor.setMasterVolume(masterVolume, true);
                if (channelVolumes.Count == 0)
                {
                    for (int c = 0; c < AudioAdapter.Instance.OutputWaveFormat.Channels; c++)
                    {
                        channelVolumes.Add(c, 1.0f);
                    }
                }
                foreach (int ch in channelVolumes.Keys)
                {
                    volumeProcessor.setVolume(ch, channelVolumes[ch], true);
                }
                volumeProcessor.setLeftVolume(leftVolume,true);
                volumeProcessor.setRightVolume(rightVolume,true);

                dspSampleProvider.addSampleProcessor(volumeProcessorSpeakerRoom);

                // Registry values depend on the input and output channel counts, so they can only
                // be loaded once the input format is known. Loading fills the _*Data fields used
                // just below and the speaker-room enabled flag.
                if (InputWaveFormat != null)
                {
                    LoadDependentFromRegistry(InputWaveFormat.Channels, AudioAdapter.Instance.OutputWaveFormat.Channels);
                    volumeProcessor.setMasterVolume((float)_masterVolumeData, true);
                }

                if (_volumesData != null)
                {
                    // A saved volume blob replaces the per-channel, left and right values just
                    // replayed from the cache.
                    volumeProcessor.DeSerialize(_volumesData);
                }

                if (_channelMappingData != null)
                {
                    // A saved mapping takes precedence over one assigned through ChannelMapping.
                    // If the blob cannot be read, the result is null and the default mapping is
                    // used.
                    channelMapping = DeSerializeChannelMapping(_channelMappingData);
                }

                if (channelMapping != null)
                {
                    dspSampleProvider.ChannelMapping = channelMapping;
                }
                else
                {
                    dspSampleProvider.setDefaultChannelMapping();
                }

                // Must follow the mapping step, because the room is sized by the provider's mapped
                // channel count.
                res = createNewSpeakerRoom();
                if (res != RendererError.NoError)
                    return res;

                if (_virtualSpeakerRoomData != null)
                {
                    virtualSpeakerRoom.DeSerialize(_virtualSpeakerRoomData);
                    // Reattaches the speaker-room volume processor after the saved room state is
                    // loaded.
                    virtualSpeakerRoom.setVolumeProcessor(ref volumeProcessorSpeakerRoom);
                }

                if (oldState == FilterState.Running)
                    renderer.StartStreaming();
                return RendererError.NoError;
            }
        }

        public bool Equals(RendererData other)
        {
            // No == operator is declared here, so this compares references: two instances are
            // equal only when they are the same object.
            return this == other;
        }

        public RendererError createNewSpeakerRoom()
        {
            if (dspSampleProvider == null)
                return RendererError.NoSampleProvider;
            if (volumeProcessorSpeakerRoom == null)
                return RendererError.NoVolumeProcessor;
            // Replacing the room disposes the previous one first, so rebuilding does not leave two
            // rooms attached.
            if (virtualSpeakerRoom != null)
                virtualSpeakerRoom.Dispose();

            virtualSpeakerRoom = new VirtualSpeakerRoom(dspSampleProvider, dspSampleProvider.getMappedChannelCount());
            virtualSpeakerRoom.setVolumeProcessor(ref volumeProcessorSpeakerRoom);
            return RendererError.NoError;
        }

        public void setChannelNames(IntPtr formatPtr)
        {
            channelNames = new List<SPEAKER>();
            // The fixed header is read first to learn the encoding before the extensible layout is
            // assumed.
            WaveFormat t = WaveFormat.MarshalFromPtr(formatPtr);
            if (t.Encoding == WaveFormatEncoding.Extensible)
            {
                WaveFormatExtensible f = (WaveFormatExtensible)WaveFormat.MarshalFromPtr(formatPtr);
                foreach (SPEAKER s in Enum.GetValues(typeof(SPEAKER)))
                {
                    // Offset 20 of a WAVEFORMATEXTENSIBLE is dwChannelMask. Each SPEAKER value
                    // whose bits are all set in the mask is added, in the order Enum.GetValues
                    // returns them.
                    if (((uint)Marshal.ReadInt32(formatPtr, 20) & ((uint)s)) == ((uint)s))
                        channelNames.Add(s);
                }
            }
            else
            {
                // Without a channel mask, speakers are assigned in enum order, one per channel.
                // Channels beyond the enum's size get their index cast as the speaker value.
                Array a = Enum.GetValues(typeof(SPEAKER));
                for (int c = 0; c < t.Channels; ++c)
                {
                    if (c < a.Length)
                        channelNames.Add((SPEAKER)a.GetValue(c));
                    else
                        channelNames.Add((SPEAKER)(UInt32)c);
                }
            }
        }

        public void ClearInputs()
        {
            foreach (BufferedSampleProvider bsp in Inputs)
            {
                bsp.ClearBuffer();
            }
        }

        /// <summary>
        /// Values are stored as strings under the current user's key for this renderer, which
        /// CreateSubKey opens or creates.
        /// </summary>
        public static void SaveRegKey(string keyName, object value)
        {
            if (value == null)
                return;

            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\MultichannelAsioRenderer");
            rk.SetValue(keyName, value.ToString());
            rk.Close();
            rk.Dispose();
        }

        /// <summary>
        /// The value is passed through unconverted, so byte arrays are stored as binary. A bool is
        /// stored as its text, which the load side parses through ToString.
        /// </summary>
        public static void SaveBinRegKey(string keyName, object value)
        {
            if (value == null)
                return;

            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\MultichannelAsioRenderer");
            rk.SetValue(keyName, value);
            rk.Close();
            rk.Dispose();
        }

        /// <summary>
        /// Opens the key with CreateSubKey, so a missing key is created and the default is
        /// returned.
        /// </summary>
        public static object LoadRegKey(string keyName, object defaultValue)
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\MultichannelAsioRenderer");
            object o = rk.GetValue(keyName);
            rk.Close();
            rk.Dispose();
            if (o == null)
                return defaultValue;
            return o;
        }

        public static void DeleteRegTree(string keyName = "")
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\MultichannelAsioRenderer");
            rk.DeleteSubKeyTree(keyName);
            rk.Close();
            rk.Dispose();
        }

        private bool TryGetFileName()
        {
            // Asks the filter graph for the source file name, which is used as the prefix of the
            // per-file registry keys.
            if (renderer != null)
            {
                fileName = Uri.UnescapeDataString(BaseFilter.FindFileName(renderer));
                AudioAdapter.Instance._LOGSRV.SendString("Found filter filename: " + fileName);
            }
            return (!String.IsNullOrEmpty(fileName));
        }

        /// <summary>
        /// Key names combine the file name, driver name and channel counts. Example: file "a.mkv",
        /// driver "X", 6 in and 2 out read "a.mkv_ChannelMapping_X_6_2". An empty file name leaves
        /// the keys without a file prefix.
        /// </summary>
        public void LoadDependentFromRegistry(int nInputChannels, int nOutputChannels)
        {
            if (!AudioAdapter.Instance.RegistryPersistence)
                return;

            if (String.IsNullOrEmpty(fileName))
                TryGetFileName();

            string driverName = AudioAdapter.Instance.DriverName;
            // The stored text is parsed, and the default 1 parses to unity gain.
            _masterVolumeData = double.Parse(LoadRegKey(fileName + "_MasterVolume", 1).ToString());
            _channelMappingData = (byte[])LoadRegKey(fileName + "_ChannelMapping_"+driverName+"_" + nInputChannels.ToString() + "_" + nOutputChannels.ToString(), null);
            // Falls back to the mapping saved for this driver and channel-count pair regardless of
            // file, as written by SaveChannelMappingToRegistry.
            if (_channelMappingData == null)
            {
                _channelMappingData = (byte[])LoadRegKey("ChannelMapping_"+driverName+"_" + nInputChannels.ToString() + "_" + nOutputChannels.ToString(), null);
            }
            _volumesData = (byte[])LoadRegKey(fileName + "_Volumes_"+driverName, null);
            _virtualSpeakerRoomData = (byte[])LoadRegKey(fileName + "_SpeakerRoom_"+driverName, null);
            // Applied only when the speaker-room processor already exists. When called from
            // Initialize it does, since that processor is built before the load.
            if (volumeProcessorSpeakerRoom != null)
                volumeProcessorSpeakerRoom.Enabled = bool.Parse(LoadRegKey(fileName + "_SpeakerroomEnabled_"+driverName, false).ToString());
        }

        public void SaveChannelMappingToRegistry(int nInputChannels, int nOutputChannels)
        {
            if (!AudioAdapter.Instance.RegistryPersistence)
                return;

            // Saving is skipped when no file name can be found, even though the key written below
            // does not include it.
            if (String.IsNullOrEmpty(fileName))
                if (!TryGetFileName())
                    return;

            string driverName = AudioAdapter.Instance.DriverName;
            // Written under the driver-wide key, so any file with the same channel counts on this
            // driver picks it up when it has no per-file mapping.
            if (dspSampleProvider != null)
                SaveBinRegKey("ChannelMapping_"+driverName+"_" + nInputChannels.ToString() + "_" + nOutputChannels.ToString(), SerializeChannelMapping(dspSampleProvider.ChannelMapping));
        }

        public void SaveDependantToRegistry(int nInputChannels, int nOutputChannels)
        {
            if (!AudioAdapter.Instance.RegistryPersistence)
                return;

            if (String.IsNullOrEmpty(fileName))
                if (!TryGetFileName())
                    return;

            // Each value goes under the same name LoadDependentFromRegistry reads, so the next
            // Initialize for this file restores it.
            string driverName = AudioAdapter.Instance.DriverName;
            // Read through the property, so the live processor's value is saved when it exists.
            SaveRegKey(fileName + "_MasterVolume", MasterVolume);
            if (dspSampleProvider != null)
                SaveBinRegKey(fileName + "_ChannelMapping_"+driverName+"_" + nInputChannels.ToString() + "_" + nOutputChannels.ToString(), SerializeChannelMapping(dspSampleProvider.ChannelMapping));
            if (volumeProcessor != null)
                SaveBinRegKey(fileName + "_Volumes_"+driverName, volumeProcessor.Serialize());
            if (virtualSpeakerRoom != null)
                SaveBinRegKey(fileName + "_SpeakerRoom_"+driverName, virtualSpeakerRoom.Serialize());
            if(volumeProcessorSpeakerRoom != null)
                SaveBinRegKey(fileName + "_SpeakerroomEnabled_"+driverName, volumeProcessorSpeakerRoom.Enabled);
        }

        public void Dispose()
        {
            // Dropping the renderer makes SynchronizeTimeStamp return false afterwards. Disposing
            // the room and clearing inputs releases what Initialize attached.
            renderer = null;
            if (virtualSpeakerRoom != null)
            {
                virtualSpeakerRoom.Dispose();
                virtualSpeakerRoom = null;
            }
            inputs = null;
        }

        ~RendererData()
        {
            // Also reached from the finalizer, so cleanup happens even when Dispose is never
            // called explicitly.
            Dispose();
        }
    }
}
