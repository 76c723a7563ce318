/*
 * Shows the renderer's channel map, a Dictionary<int, List<int>>, in a grid and lets the user
 * edit, reset, save and load it. OnConnect takes the renderer from the COM pointer, subscribes to
 * its update event and sizes the grid. OnActivate and every repaint copy the provider's map into
 * the grid, and grid edits go back to the provider through GridChanged. Reset and load change the
 * provider's map and then write it to the registry with the current channel counts. OnActivate,
 * OnPaint and the load handler use the asioRenderer field without a null check, so OnConnect must
 * run before them.
 */
using System;
using System.Collections.Generic;

using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using DirectShow.BaseClasses;
using Sonic;
using System.IO;
using NAudio.Wave;
using NAudio.Wave.Asio;

namespace MultiChannelAsioRenderer.GUI
{
    [ComVisible(true), Guid("B5DFADBD-91BF-4D6F-A747-DABE613D84A2")]
    public partial class ChannelMappingForm : BasePropertyPage
    {
        private MultiChannelAsioRenderer asioRenderer = null;

        public ChannelMappingForm()
        {
            InitializeComponent();
            // The grid exists only once InitializeComponent has run, so the handler is attached
            // after it.
            clickableGrid1.GridChanged += new ClickableGrid.OnChanged(GridChanged);
        }

        ~ChannelMappingForm()
        {
        }

        public void GridChanged(object sender, EventArgs e)
        {
            // Before the page is connected, or while there is no provider, edits change only the
            // grid.
            if (asioRenderer != null && asioRenderer.DSPProvider != null)
            {
                asioRenderer.DSPProvider.ChannelMapping = clickableGrid1.getChannelMap();
                // Every grid edit is written through to the provider and saved immediately, with
                // the current input and output channel counts, once both formats are known.
                if (asioRenderer.InputWaveFormat != null && asioRenderer.OutputWaveFormat != null)
                asioRenderer.SaveDependantToRegistry(asioRenderer.InputWaveFormat.Channels, asioRenderer.OutputWaveFormat.Channels);
            }
        }
        public void updateData(object sender, MultiChannelASioRendererEventArgs e)
        {
            // The renderer may raise its event on another thread. Invoke blocks that thread until
            // the grid has been updated. The IsDisposed check stops the call from being marshalled
            // to a form that has already been closed.
            if (this.InvokeRequired)
            {
                if (IsDisposed) return;
                this.Invoke(new MethodInvoker(() => updateData(sender, e)));
                return;
            }
            // Sender and e are ignored and every value is read from the renderer, which is why
            // OnConnect can pass nulls.
            if (asioRenderer != null && asioRenderer.DSPProvider != null)
            {
                clickableGrid1.OutputChannelCount = asioRenderer.OutputChannelCount;
                // A missing input format or null names leave the grid's previous values in place.
                if (asioRenderer.InputWaveFormat != null)
                {
                    clickableGrid1.InputChannelCount = asioRenderer.InputWaveFormat.Channels;
                }
                if (asioRenderer.ChannelNames != null)
                {
                    clickableGrid1.ChannelNames = asioRenderer.ChannelNames;
                }
                // The repaint this triggers runs OnPaint, which reloads the map into the resized
                // grid.
                this.Invalidate();
            }
        }

        public override HRESULT OnActivate()
        {
            if (asioRenderer.DSPProvider != null)
            {
                clickableGrid1.setChannelMap(asioRenderer.DSPProvider.ChannelMapping);
            }
            Invalidate();
            return base.OnActivate();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // Reloading on each paint keeps the grid in step with the provider after a reset, a
            // load or a change made elsewhere.
            if (asioRenderer.DSPProvider != null)
            {
                clickableGrid1.setChannelMap(asioRenderer.DSPProvider.ChannelMapping);
            }
            base.OnPaint(e);
        }

        public override HRESULT OnConnect(IntPtr pUnknown)
        {
            // The cast succeeds only when the connected object is this renderer class; otherwise
            // it throws InvalidCastException.
            asioRenderer = (MultiChannelAsioRenderer)Marshal.GetObjectForIUnknown(pUnknown);
            asioRenderer.updateAsioData += updateData;

            updateData(null, null);

            return COMHelper.NOERROR;
        }

        
        private void buttonResetDefault_Click(object sender, EventArgs e)
        {

            if (asioRenderer == null || asioRenderer.DSPProvider == null) return;

            // The order matters: reset the provider, persist the map, then refresh the grid's
            // sizes. The repaint that follows pulls in the new map.
            asioRenderer.DSPProvider.setDefaultChannelMapping();
            asioRenderer.SaveDependantToRegistry(asioRenderer.InputWaveFormat.Channels, asioRenderer.OutputWaveFormat.Channels);
            updateData(this, new MultiChannelASioRendererEventArgs(asioRenderer));

           
        }

        private void buttonSaveMapping_Click(object sender, EventArgs e)
        {
            if (asioRenderer == null || asioRenderer.DSPProvider == null) return;
            SaveFileDialog save = new SaveFileDialog();
            save.Filter = "Channel mappings|*.cmp";

            if (save.ShowDialog() == DialogResult.OK)
            {
                // FileMode.Create overwrites an existing file. What gets saved is the map the grid
                // currently shows.
                using (Stream fileStream = File.Open(save.FileName, FileMode.Create))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(fileStream, clickableGrid1.getChannelMap());
                }
            }
        }

        private void buttonLoadMapping_Click(object sender, EventArgs e)
        {
            if (asioRenderer.DSPProvider == null) return;

            Dictionary<int, List<int>> newMapping;
            OpenFileDialog save = new OpenFileDialog();
            save.Filter = "Channel mappings|*.cmp";

            // If the dialog is cancelled, the mapping and the registry are left untouched.
            if (save.ShowDialog() == DialogResult.OK)
            {
                using (Stream fileStream = File.Open(save.FileName, FileMode.Open))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    // If the file holds any type outside the binder's list, Deserialize throws.
                    // The provider's map is assigned only afterwards, so it is not changed.
                    formatter.Binder = new ChannelMapBinder();
                    newMapping = (Dictionary<int, List<int>>)formatter.Deserialize(fileStream);
                }
                this.asioRenderer.DSPProvider.ChannelMapping = newMapping;
                updateData(this, new MultiChannelASioRendererEventArgs(asioRenderer));
                asioRenderer.SaveDependantToRegistry(asioRenderer.InputWaveFormat.Channels, asioRenderer.OutputWaveFormat.Channels);
            }

        }

        /// <summary>
        /// Restricts deserialization of mapping files to the types a channel map consists of.
        /// </summary>
        private sealed class ChannelMapBinder : SerializationBinder
        {
            /// <summary>
            /// These are the types a serialized Dictionary&lt;int, List&lt;int&gt;&gt; refers to:
            /// its comparer, its entries stored as a KeyValuePair array, and each List's internal
            /// int array.
            /// </summary>
            private static readonly Type[] allowedTypes = new Type[]
            {
                typeof(Dictionary<int, List<int>>),
                typeof(List<int>),
                typeof(KeyValuePair<int, List<int>>),
                typeof(KeyValuePair<int, List<int>>[]),
                typeof(int[]),
                EqualityComparer<int>.Default.GetType()
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError false, an unresolvable name gives null and is rejected.
                // Array.IndexOf compares whole types, so only these exact types are accepted and
                // subclasses are not.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || Array.IndexOf(allowedTypes, type) < 0)
                {
                    throw new SerializationException("Unexpected type in channel mapping file: " + typeName);
                }
                return type;
            }
        }
    }
}
