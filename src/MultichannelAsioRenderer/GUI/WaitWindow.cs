using System;
using System.Drawing;
using System.Windows.Forms;

namespace MultichannelAsioRenderer.GUI
{
    /// <summary>
    /// Shown while the licence page waits for the licence server. Close only hides it, so the page
    /// can show the same window again; it paints itself when shown, as the calls it covers block the
    /// message loop.
    /// </summary>
    public class WaitWindow : Form
    {
        public WaitWindow()
        {
            Text = "Please wait";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            ClientSize = new Size(280, 60);
            Controls.Add(new Label
            {
                Text = "Contacting the license server...",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            });
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                Refresh();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
