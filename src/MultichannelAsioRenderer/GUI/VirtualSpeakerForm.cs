/*
 * A property page that edits the renderer's virtual speaker room. On connect it gets the renderer
 * from the COM pointer, subscribes to its updateData event and fills the layout and check boxes
 * from SpeakerRoom. The buttons create a room, auto-arrange speakers, and load or save .spk
 * presets. The two check boxes drive the volume processor's Enabled flag and the room's projection
 * mode, and the layout control's Enabled state follows the Enable box. After an edit, the page
 * calls Data.SaveDependantToRegistry with the input and output channel counts.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using DirectShow.BaseClasses;
using Sonic;
using System.Reflection;
using NAudio.Wave;

namespace MultichannelAsioRenderer.GUI
{
    [Guid("CFEC950F-7F24-40D1-A5F5-6C557BD21E84")]
    [ComVisible(true)]
    public partial class VirtualSpeakerForm : BasePropertyPage, IUpdateData
    {
        /// <summary>
        /// Set in OnConnect from the pointer the frame passes. The handlers below reach the speaker
        /// room, the wave formats and Data through it.
        /// </summary>
        private MultichannelAsioRenderer asioRenderer = null;

        public VirtualSpeakerForm()
        {
            InitializeComponent();
            // The layout starts disabled. It is switched on through checkBoxEnable, which
            // updateData sets from the volume processor.
            speakerLayout1.Enabled = false;
            // Each position change reported by the layout goes to OnSpeakerPositionChanged, which
            // calls SaveDependantToRegistry with the current channel counts.
            speakerLayout1.OnSpeakerPositionChanged += OnSpeakerPositionChanged;
            // Paired with DisposeTimer, which Dispose calls.
            speakerLayout1.SetTimer();
        }

        ~VirtualSpeakerForm()
        {
        }

        public void OnSpeakerPositionChanged(object sender)
        {
            this.asioRenderer.Data.SaveDependantToRegistry(this.asioRenderer.InputWaveFormat.Channels, this.asioRenderer.OutputWaveFormat.Channels);
        }

        public void updateData(object sender, MultichannelAsioRendererEventArgs e)
        {
            // The renderer may raise updateData off the UI thread. The call is reposted with
            // BeginInvoke, which returns at once. It is skipped once the form is disposed, because
            // BeginInvoke needs a live window handle.
            if (this.InvokeRequired)
            {
                if (this.IsDisposed)
                {
                    return;
                }
                this.BeginInvoke(new MethodInvoker(delegate
                {
                    updateData(sender, e);
                }));
                return;
            } 
            // Assigning Checked raises CheckedChanged whenever the value changes, so the two
            // handlers below run and bring the layout's Enabled state into line. Enable is set
            // before spatial mode. A room in SpatialMode whose processor is off therefore ends
            // with the processor and the Enable box switched on.
            if (this.asioRenderer.SpeakerRoom != null)
            {
                this.speakerLayout1.setVirtualSpeakerRoom(this.asioRenderer.SpeakerRoom);
                this.checkBoxEnable.Checked = this.asioRenderer.SpeakerRoom.getVolumeProcessor().Enabled;
                this.checkBoxSpatialMode.Checked = (this.asioRenderer.SpeakerRoom.volumeProjectionMode == VirtualSpeakerRoom.VolumeProjectionMode.SpatialMode);
            }
            this.Invalidate();
        }

        public override Sonic.HRESULT OnConnect(IntPtr pUnknown)
        {
            // The cast succeeds only if the object behind the pointer is a
            // MultichannelAsioRenderer. Otherwise it throws InvalidCastException.
            this.asioRenderer = (MultichannelAsioRenderer)Marshal.GetObjectForIUnknown(pUnknown);
            asioRenderer.updateData += new EventHandler<MultichannelAsioRendererEventArgs>(updateData);
            // Fills the controls once at connect. The handler ignores both arguments, so nulls are
            // accepted.
            updateData(null,null);
            return COMHelper.NOERROR;
        }

        public override Sonic.HRESULT OnDisconnect()
        {
            // The frame lets the page go: the renderer no longer calls it.
            if (this.asioRenderer != null)
            {
                this.asioRenderer.updateData -= new EventHandler<MultichannelAsioRendererEventArgs>(updateData);
            }
            return base.OnDisconnect();
        }

        private void buttonCre_Click(object sender, EventArgs e)
        {
            // createNewSpeakerRoom gives the renderer a new room. The layout is pointed at
            // SpeakerRoom again before it arranges speakers, so the arrangement lands in the new
            // room.
            this.asioRenderer.Data.createNewSpeakerRoom();
            this.speakerLayout1.setVirtualSpeakerRoom(this.asioRenderer.SpeakerRoom);
            this.speakerLayout1.autoArrangeSpeakers();
            this.asioRenderer.Data.SaveDependantToRegistry(this.asioRenderer.InputWaveFormat.Channels, this.asioRenderer.OutputWaveFormat.Channels);
        }

        private void buttonAutoArrange_Click(object sender, EventArgs e)
        {
             this.speakerLayout1.autoArrangeSpeakers();
            this.asioRenderer.Data.SaveDependantToRegistry(this.asioRenderer.InputWaveFormat.Channels, this.asioRenderer.OutputWaveFormat.Channels);
            
        }

        private void buttonLoadPreset_Click(object sender, EventArgs e)
        {
            // Loading and saving need an existing room. With none, the click does nothing.
            if (this.asioRenderer.SpeakerRoom == null)
            {
                return;
            }
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Speaker files|*.spk";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                this.asioRenderer.SpeakerRoom.loadFromFile(dlg.FileName);
                // Refreshes the layout and check boxes from the loaded room before the state is
                // saved.
                updateData(null, null);
                this.asioRenderer.Data.SaveDependantToRegistry(this.asioRenderer.InputWaveFormat.Channels, this.asioRenderer.OutputWaveFormat.Channels);
            }
        }

        private void buttonSavePreset_Click(object sender, EventArgs e)
        {
            if (this.asioRenderer.SpeakerRoom == null)
            {
                return;
            }
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Speaker files|*.spk";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                this.asioRenderer.SpeakerRoom.saveToFile(dlg.FileName);
                updateData(null, null);             
            }
        }

        private void checkBoxEnable_CheckedChanged(object sender, EventArgs e)
        {
            // With no room, everything is forced off. Setting Checked here can re-enter this
            // handler or the other one, which takes this same branch and returns.
            if (this.asioRenderer.SpeakerRoom == null)
            {
                this.speakerLayout1.Enabled = false;
                this.checkBoxEnable.Checked = false;
                this.checkBoxSpatialMode.Checked = false;
                return;
            }
            // The processor flag and the layout follow the box together. With no processor,
            // neither changes.
            if (this.asioRenderer.SpeakerRoom.getVolumeProcessor() != null)
            {
                this.asioRenderer.SpeakerRoom.getVolumeProcessor().Enabled = this.checkBoxEnable.Checked;
                this.speakerLayout1.Enabled = this.checkBoxEnable.Checked;
            }
        }
        private void checkBoxSpatialMode_CheckedChanged(object sender, EventArgs e)
        {
            if (this.asioRenderer.SpeakerRoom == null)
            {
                this.speakerLayout1.Enabled = false;
                this.checkBoxEnable.Checked = false;
                this.checkBoxSpatialMode.Checked = false;
                return;
            }
            if (this.asioRenderer.SpeakerRoom.getVolumeProcessor() != null)
            {
                // Checking spatial mode turns the processor and the Enable box on; unchecking
                // selects UserMode and leaves the enable state as it is.
                this.asioRenderer.SpeakerRoom.getVolumeProcessor().Enabled |= this.checkBoxSpatialMode.Checked;
                this.checkBoxEnable.Checked |= this.checkBoxSpatialMode.Checked;
                if (this.checkBoxSpatialMode.Checked)
                {
                    this.asioRenderer.SpeakerRoom.volumeProjectionMode = VirtualSpeakerRoom.VolumeProjectionMode.SpatialMode;
                }
                else
                {
                    this.asioRenderer.SpeakerRoom.volumeProjectionMode = VirtualSpeakerRoom.VolumeProjectionMode.UserMode;
                }

                // The Enable box may have just been turned on above, so the layout follows its
                // final state.
                this.speakerLayout1.Enabled = this.checkBoxEnable.Checked;
            }
        }
    }
}
