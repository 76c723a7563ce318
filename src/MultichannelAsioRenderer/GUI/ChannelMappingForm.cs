/*
 * Property page that edits the renderer's mapping from input channels to output channels through a
 * ChannelGrid. OnConnect resolves the renderer and subscribes updateData to its updateData event,
 * which copies channel counts, channel names and the current mapping into the grid. Edits in the
 * grid travel back through GridChanged into the DSP provider's ChannelMapping and the registry.
 * The buttons save or load the map as a .cmp file through BinaryFormatter, with a binder that
 * limits which types can be read. Other buttons save or reset registry defaults keyed by the input
 * and output channel counts. OnDisconnect removes the event subscription.
 */
using DirectShow.BaseClasses;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace MultichannelAsioRenderer.GUI
{
    [ComVisible(true), Guid("4C8FCC80-DFDE-4E60-9708-2E20E2F62061")]
    public partial class ChannelMappingForm : DirectShow.BaseClasses.BasePropertyPage, IUpdateData
    {
        /// <summary>
        /// Stays null until OnConnect runs, which is why most handlers check it before use.
        /// </summary>
        private MultichannelAsioRenderer audioRenderer;

        public ChannelMappingForm()
            : base()
        {
            InitializeComponent();
            // Every edit in the grid is pushed straight to the renderer, with no separate apply
            // step.
            this.channelGrid.GridChanged += new ChannelGrid.OnChanged(GridChanged);
        }

        public void GridChanged(object sender, EventArgs e)
        {
            if (audioRenderer != null && audioRenderer.DSPProvider != null)
            {
                // The whole map is read back from the grid and replaces the provider's mapping,
                // rather than changing one entry.
                audioRenderer.DSPProvider.ChannelMapping = this.channelGrid.getChannelMap();
                // Stored only once both formats are known, since the key holds their channel counts.
                if (this.audioRenderer.InputWaveFormat != null && this.audioRenderer.OutputWaveFormat != null)
                this.audioRenderer.Data.SaveDependantToRegistry(this.audioRenderer.InputWaveFormat.Channels, this.audioRenderer.OutputWaveFormat.Channels);
            }
        }

        /// <summary>
        /// The renderer can raise this event from a thread other than the UI thread, so the call
        /// re-enters itself through Invoke. The IsDisposed check drops updates that arrive after
        /// the page has closed. OnConnect calls it with null arguments, which is fine because the
        /// body never reads them.
        /// </summary>
        public void updateData(object sender, MultichannelAsioRendererEventArgs e)
        {
            if (this.InvokeRequired)
            {
                if (this.IsDisposed) return;
                this.Invoke(new MethodInvoker(delegate { updateData(sender, e); }));
                return;
            }
            if (audioRenderer != null && audioRenderer.DSPProvider != null)
            {
                this.channelGrid.OutputChannelCount = audioRenderer.OutputChannelCount;
                if (audioRenderer.InputWaveFormat != null)
                {
                    this.channelGrid.InputChannelCount = audioRenderer.InputWaveFormat.Channels;
                }
                if (audioRenderer.Data.ChannelNames != null)
                {
                    // ToList gives the grid its own copy of the names array.
                    this.channelGrid.ChannelNames = audioRenderer.Data.ChannelNames.ToList();
                }
                // Invalidate causes OnPaint to run, and OnPaint reloads the mapping into the grid
                // once more.
                this.Invalidate();
                if (audioRenderer.DSPProvider != null && audioRenderer.DSPProvider.ChannelMapping != null)
                {
                    // The copy constructor makes a new dictionary, but the List<int> values inside
                    // it are the same instances the provider holds.
                    this.channelGrid.setChannelMap(new ConcurrentDictionary<int, List<int>>(audioRenderer.DSPProvider.ChannelMapping));
                }
                if (audioRenderer.InputWaveFormat != null && audioRenderer.OutputWaveFormat != null)
                {
                    // The label shows which counts the default is stored under. For example, 6
                    // input and 8 output channels read "Save Default (6/8)".
                    buttonSaveDefault.Text = "Save Default (" + audioRenderer.InputWaveFormat.Channels.ToString() + "/" + audioRenderer.OutputWaveFormat.Channels.ToString() + ")";
                }
            }
        }

        public override Sonic.HRESULT OnActivate()
        {
            // The grid is refreshed every time the page is shown, because the mapping may have
            // changed while another page was open.
            updateData(this, new MultichannelAsioRendererEventArgs(this.audioRenderer));
            return base.OnActivate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The mapping is read on every repaint, so the grid follows changes made outside this
            // page.
            if (audioRenderer.DSPProvider != null)
            {
                this.channelGrid.setChannelMap(audioRenderer.DSPProvider.ChannelMapping);
            }

            base.OnPaint(e);
        }


        public override Sonic.HRESULT OnConnect(IntPtr pUnknown)
        {
            this.audioRenderer = (MultichannelAsioRenderer)Marshal.GetObjectForIUnknown(pUnknown);
            // Filling the grid once right after subscribing shows the current state without
            // waiting for the first event.
            this.audioRenderer.updateData += new EventHandler<MultichannelAsioRendererEventArgs>(updateData);
            updateData(null, null);
            return Sonic.COMHelper.NOERROR;
        }

        public override Sonic.HRESULT OnDisconnect()
        {
            // The frame lets the page go: the renderer no longer calls it.
            if (this.audioRenderer != null)
            {
                // A new delegate instance still removes the handler, because delegates compare
                // equal when their target and method match.
                this.audioRenderer.updateData -= new EventHandler<MultichannelAsioRendererEventArgs>(updateData);
            }
            return base.OnDisconnect();
        }

        private void buttonResetDefault_Click(object sender, EventArgs e)
        {
            if (audioRenderer == null || audioRenderer.DSPProvider == null) { return; }
            // The mapping is reset first, then saved under the current channel counts, and only
            // then shown, so the registry and the grid agree.
            this.audioRenderer.DSPProvider.setDefaultChannelMapping();
            this.audioRenderer.Data.SaveDependantToRegistry(this.audioRenderer.InputWaveFormat.Channels, this.audioRenderer.OutputWaveFormat.Channels);
            updateData(this, new MultichannelAsioRendererEventArgs(this.audioRenderer));
        }

        private void buttonSaveMapping_Click(object sender, EventArgs e)
        {
            if (this.audioRenderer == null || this.audioRenderer.DSPProvider == null) { return; }
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Channel mappings|*.cmp";
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // FileMode.Create overwrites any existing file of the same name. What is written
                // is the grid's map, not the provider's.
                using (var file = System.IO.File.Open(sfd.FileName, System.IO.FileMode.Create))
                {
                    var formatter = new BinaryFormatter();
                    formatter.Serialize(file, this.channelGrid.getChannelMap());
                }
            }
        }

        private void buttonLoadMapping_Click(object sender, EventArgs e)
        {
            if (this.audioRenderer.DSPProvider == null) { return; }
            ConcurrentDictionary<int, List<int>> cd;
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Channel mappings|*.cmp";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                using (var file = System.IO.File.Open(ofd.FileName, System.IO.FileMode.Open))
                {
                    var formatter = new BinaryFormatter();
                    // The binder is set before Deserialize, so any type outside the allowed set
                    // makes BindToType throw, and the catch below handles it.
                    formatter.Binder = new ChannelMapBinder();
                    try
                    {
                        cd = (ConcurrentDictionary<int, List<int>>)formatter.Deserialize(file);
                    }
                    catch (Exception)
                    {
                        // A file that holds no mapping leaves the current mapping as it is.
                        return;
                    }
                }
                // The loaded map replaces the provider's mapping before the grid is refreshed and
                // the mapping is saved for the current channel counts.
                this.audioRenderer.DSPProvider.ChannelMapping = cd;
                updateData(this, new MultichannelAsioRendererEventArgs(this.audioRenderer));
                this.audioRenderer.Data.SaveDependantToRegistry(this.audioRenderer.InputWaveFormat.Channels, this.audioRenderer.OutputWaveFormat.Channels);
            }
        }

        private void buttonSaveDefault_Click(object sender, EventArgs e)
        {
            if (this.audioRenderer == null) { return; }
            if (this.audioRenderer.Data == null) { return; }
            if (audioRenderer.InputWaveFormat == null || audioRenderer.OutputWaveFormat == null) { return; }
            // The default is keyed by the current input and output channel counts, so each
            // combination of counts keeps its own default.
            this.audioRenderer.Data.SaveChannelMappingToRegistry(this.audioRenderer.InputWaveFormat.Channels, this.audioRenderer.OutputWaveFormat.Channels);
        }

        /// <summary>
        /// Restricts deserialization of mapping files to the types a channel map consists of.
        /// </summary>
        private sealed class ChannelMapBinder : SerializationBinder
        {
            /// <summary>
            /// These are open generic definitions. A constructed type passes only if every one of
            /// its type arguments also passes.
            /// </summary>
            private static readonly Type[] allowedGenericTypes =
            {
                typeof(ConcurrentDictionary<,>),
                typeof(List<>),
                typeof(KeyValuePair<,>)
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = null;
                // Only type names resolved from the core library are accepted. Other assembly
                // names, and names that the core library does not contain, leave type null and are
                // rejected.
                if (assemblyName != null && assemblyName.StartsWith("mscorlib", StringComparison.Ordinal))
                {
                    type = typeof(object).Assembly.GetType(typeName, false);
                }
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Unexpected type in channel mapping file: " + typeName);
                }
                return type;
            }

            /// <summary>
            /// The check recurses through the type. For example, ConcurrentDictionary&lt;int,
            /// List&lt;int&gt;&gt; passes because its definition is listed and int and
            /// List&lt;int&gt; both pass. KeyValuePair&lt;int, List&lt;int&gt;&gt;[] passes through
            /// its element type. A plain type passes only if it is int.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    Type definition = type.GetGenericTypeDefinition();
                    // GenericEqualityComparer`1 is matched by its full name instead of a typeof
                    // entry.
                    if (!allowedGenericTypes.Contains(definition)
                        && definition.FullName != "System.Collections.Generic.GenericEqualityComparer`1")
                    {
                        return false;
                    }
                    return type.GetGenericArguments().All(IsAllowed);
                }
                return type == typeof(int);
            }
        }
    }
}
