/*
 * Property page that shows the about text for the renderer filter. The constructor builds that
 * text from the process bitness, the assembly file version and a debug-build flag. OnConnect keeps
 * the renderer object the property frame passes in. Any click in the text box, not only on a link,
 * opens the same web page.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using DirectShow.BaseClasses;

namespace MultichannelAsioRenderer.GUI
{
    [ComVisible(true), Guid("D3BC17D5-493E-4833-BE6C-7F3EC984B945")]
    public partial class AboutForm : BasePropertyPage
    {
        public static string VERSION_STRING = AssemblyInfo.AssemblyFileVersion;
        private MultichannelAsioRenderer audioRenderer;

        public AboutForm() : base()
        {
            InitializeComponent();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so the label names the
            // bitness the filter is actually running as, not how the machine is built.
            if (IntPtr.Size == 8)
            {
                richTextBox1.Text = "JALLENIA Multichannel ASIO Renderer Filter (x64) Version " + VERSION_STRING;
            }
            else
            {
                richTextBox1.Text = "JALLENIA Multichannel ASIO Renderer Filter (x32) Version " + VERSION_STRING;
            }
            // The debug suffix is added after the version, so a debug build reads as the version
            // followed by " Debug Version".
            if (Utilities.UtilityFunctions.IsDebug())
            {
                richTextBox1.Text += " Debug Version";
            }
            richTextBox1.Text += "\n© Copyright 2015-2020 Example Author, JALLENIA Systems\n" +
                "\n" +
                "This Directshow-Audio-Renderer Filter enables ASIO output for multi-channel soundcards,\n" +
                "providing n:n channel mapping. Best used in connection with AC3-Filter for Audio- and Video material.\n" +
                "\n" +
                "Contact: info@vendor.example\n" +
                "WWW:\thttps://www.vendor.example";
        }

        public override Sonic.HRESULT OnConnect(IntPtr pUnknown)
        {
            // GetObjectForIUnknown returns the managed object behind the COM pointer, and the cast
            // throws if that object is not this renderer type.
            this.audioRenderer = (MultichannelAsioRenderer)Marshal.GetObjectForIUnknown(pUnknown);
            return Sonic.COMHelper.NOERROR;
        }

        private void richTextBox1_Click(object sender, EventArgs e)
        {
            // Click fires for any click in the box, so the page opens even when no link was hit.
            System.Diagnostics.Process.Start("http://blog.vendor.example");
        }

        private void richTextBox1_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://blog.vendor.example");
        }
    }
}
