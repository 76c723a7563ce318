/*
 * Tests each property page by setting it up the way the property frame would. The graph's input
 * pin is connected, the page gets the filter's IUnknown, and it is shown and activated. Each test
 * then finds controls by name, drives them, and checks the filter or the shared
 * AudioAdapter.Instance. Effects that arrive through the message loop are waited for with Pump,
 * which also proves an absence by polling the full five seconds. Settings the tests change on the
 * shared adapter are put back in a finally block.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DirectShow.BaseClasses;
using MultichannelAsioRenderer;
using MultichannelAsioRenderer.GUI;
using NAudio.Gui;
using NAudio.Wave;
using Xunit;

namespace Tests
{
    // Each property page, connected to a playing filter as the property frame connects it, changes the filter.
    public class PropertyPageTests
    {
        /// <summary>
        /// A page only has a filter to talk to once the pin is connected (0 is S_OK) and OnConnect
        /// has run; OnActivate follows Show, and DoEvents runs the messages these calls queued
        /// before the test reads any control.
        /// </summary>
        private static T Open<T>(TestGraph graph) where T : BasePropertyPage, new()
        {
            Assert.Equal(0, graph.Connect(new WaveFormat(48000, 16, 2)));
            var page = new T();
            IntPtr unknown = Marshal.GetIUnknownForObject(graph.Filter);
            page.OnConnect(unknown);
            // Balances the reference that GetIUnknownForObject added; the page was handed the
            // pointer in OnConnect just before.
            Marshal.Release(unknown);
            page.Show();
            page.OnActivate();
            Application.DoEvents();
            return page;
        }

        /// <summary>
        /// Searches child controls at every depth; Single throws when the name matches no control
        /// or several, so a renamed or duplicated control fails the test here.
        /// </summary>
        private static T Find<T>(Control page, string name) where T : Control
        {
            return (T)page.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Polls every 10 ms while pumping messages, for at most five seconds.
        /// </summary>
        private static bool Pump(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // The condition is checked once more after the loop, so one that became true at the
            // deadline still counts; false means it never held in five seconds.
            return condition();
        }

        [Fact]
        public void TheDriverPageListsTheCardAndSetsResamplingAndGain()
        {
            using (var graph = new TestGraph())
            using (var page = Open<DriverForm>(graph))
            {
                Assert.Contains(Find<ComboBox>(page, "comboBox1").Items.Cast<AudioOutputDevice>(), d => d.DeviceNameType == TestSetup.Driver);
                Assert.Equal(TestSetup.OutputChannels.ToString(), Find<Label>(page, "labelChannels").Text);
                // AudioAdapter.Instance is one object for every test, so the finally block puts
                // the check box back to unchecked and the gain to 1 even when an assert fails.
                try
                {
                    Find<CheckBox>(page, "hqResamplingMode").Checked = true;
                    Find<NumericUpDown>(page, "maxAgc").Value = 0.5m;
                    // Read right after setting the controls with no pumping, so the page must
                    // apply both values from the controls' change events.
                    Assert.True(AudioAdapter.Instance.HqResamplingMode);
                    Assert.Equal(0.5f, AudioAdapter.Instance.MaxGainValue);
                }
                finally
                {
                    Find<CheckBox>(page, "hqResamplingMode").Checked = false;
                    Find<NumericUpDown>(page, "maxAgc").Value = 1m;
                }
            }
        }

        [Fact]
        public void TheVolumePageSetsOutputAndMasterVolumes()
        {
            using (var graph = new TestGraph())
            using (var page = Open<VolumeForm>(graph))
            {
                // One slider per output besides the master, in output order, so sliders[1] drives
                // output 1.
                VolumeSlider[] sliders = page.Controls.OfType<VolumeSlider>().Where(s => s.Name != "masterVolume").ToArray();
                Assert.Equal(TestSetup.OutputChannels, sliders.Length);
                sliders[1].Volume = 0.5f;
                Find<VolumeSlider>(page, "masterVolume").Volume = 0.8f;
                // The output volume is polled with a 0.01 tolerance, while the master volume is
                // read once and compared exactly.
                Assert.True(Pump(() =>
                {
                    float volume;
                    graph.Filter.getOutputVolume(1, out volume);
                    return Math.Abs(volume - 0.5f) < 0.01f;
                }));
                Assert.Equal(0.8f, graph.Filter.MasterVolume);
            }
        }

        [Fact]
        public void AGridEditOnTheChannelPageChangesTheRouting()
        {
            using (var graph = new TestGraph())
            using (var page = Open<ChannelMappingForm>(graph))
            {
                bool[,] mapping;
                graph.Filter.getChannelMapping(out mapping);
                Assert.False(mapping[2, 0]);
                ChannelGrid grid = Find<ChannelGrid>(page, "channelGrid");
                // Grid columns are inputs, titled with the channel name and a 1-based number; rows
                // are outputs, so cell (0, 2) is input 0 to output 2.
                Assert.Equal("FRONT_LEFT (1)", grid.Columns[0].HeaderText);
                // One click on a box, as the mouse gives it, with no other click after it.
                System.Drawing.Rectangle box = grid.GetCellDisplayRectangle(0, 2, false);
                var click = new MouseEventArgs(MouseButtons.Left, 1, box.X + box.Width / 2, box.Y + box.Height / 2, 0);
                foreach (string handler in new[] { "OnMouseDown", "OnMouseUp", "OnMouseClick" })
                {
                    // Calls the protected Control handlers by reflection, in the order a real
                    // click raises them, aimed at the centre of the box.
                    typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { click });
                }
                graph.Filter.getChannelMapping(out mapping);
                // The click adds output 2 to input 0 and leaves the existing routes of input 0 to
                // output 0 and input 1 to output 1 in place.
                Assert.True(mapping[2, 0] && mapping[0, 0] && mapping[1, 1]);
            }
        }

        [Fact]
        public void TheSpeakerPageCreatesARoomWithASpeakerPerMappedOutput()
        {
            using (var graph = new TestGraph())
            using (var page = Open<VirtualSpeakerForm>(graph))
            {
                // With outputs 0 and 1 already mapped, adding output 3 gives three mapped outputs,
                // hence the three speakers counted below.
                graph.Filter.ConnectInputToOutput(0, 3);
                var before = graph.Filter.SpeakerRoom;
                Find<Button>(page, "buttonCre").PerformClick();
                Assert.NotSame(before, graph.Filter.SpeakerRoom);
                Assert.Equal(3, graph.Filter.SpeakerRoom.getSpeakers().Count);
                // A speaker moved (dragged, stored or loaded) stays where it is when the page refreshes.
                graph.Filter.SpeakerRoom.getSpeakers()[0].Position = new Vector2D(33, 44);
                // Called directly with null sender and arguments.
                page.updateData(null, null);
                Assert.Equal(33, graph.Filter.SpeakerRoom.getSpeakers()[0].Position.X);
                Find<CheckBox>(page, "checkBoxSpatialMode").Checked = true;
                Assert.Equal(NAudio.Wave.VirtualSpeakerRoom.VolumeProjectionMode.SpatialMode, graph.Filter.SpeakerRoom.volumeProjectionMode);
                Assert.True(graph.Filter.SpeakerRoom.getVolumeProcessor().Enabled);
                // A room in user mode (a loaded preset) stays enabled when the page refreshes.
                graph.Filter.SpeakerRoom.volumeProjectionMode = NAudio.Wave.VirtualSpeakerRoom.VolumeProjectionMode.UserMode;
                page.updateData(null, null);
                Assert.True(graph.Filter.SpeakerRoom.getVolumeProcessor().Enabled);
            }
        }

        [Fact]
        public void TheSpectrumPageReceivesTheFilterSpectrum()
        {
            using (var graph = new TestGraph())
            using (var page = Open<FFTPropertyPage>(graph))
            {
                Control viewer = Find<Control>(page, "spectrumBarViewer1");
                // The viewer's private fftData field is read by reflection; non-null means a
                // spectrum arrived.
                FieldInfo data = viewer.GetType().GetField("fftData", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.True(Pump(() => data.GetValue(viewer) != null));
                // A page the frame has let go receives no more spectra.
                page.OnDisconnect();
                // Cleared so that any spectrum arriving after OnDisconnect would show; Pump must
                // then run its full five seconds without one.
                data.SetValue(viewer, null);
                Assert.False(Pump(() => data.GetValue(viewer) != null));
            }
        }

        [Fact]
        public void TheLicenceAndAboutPagesShowTheirState()
        {
            using (var graph = new TestGraph())
            using (var license = Open<LicenseForm>(graph))
            using (var about = new AboutForm())
            {
                // The label must show exactly the licence manager's current message.
                Assert.Equal(AudioAdapter.Instance._LICENSEMANAGER.LicenseMessage, Find<Label>(license, "licenseTextLabel").Text);
                Assert.True(Find<Button>(license, "offlineActivationButton").Enabled);
                Assert.Contains(AssemblyInfo.AssemblyFileVersion, Find<RichTextBox>(about, "richTextBox1").Text);
            }
        }
    }
}
