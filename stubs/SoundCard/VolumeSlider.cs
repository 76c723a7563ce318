// Stand-in for NAudio.WinForms' VolumeSlider (that package is not served here): a horizontal bar
// that shows a volume from 0 to 1 and sets it with the mouse.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NAudio.Gui
{
    public class VolumeSlider : UserControl
    {
        private float volume = 1.0f;

        public event EventHandler VolumeChanged;

        public VolumeSlider()
        {
            DoubleBuffered = true;
        }

        public float Volume
        {
            get { return volume; }
            set
            {
                volume = Math.Max(0f, Math.Min(1f, value));
                VolumeChanged?.Invoke(this, EventArgs.Empty);
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawRectangle(Pens.Black, 0, 0, Width - 1, Height - 1);
            // This stub draws the bar and text as a linear percentage; NAudio's VolumeSlider draws
            // the level in decibels and scales its bar from a minimum dB.
            e.Graphics.FillRectangle(Brushes.LightGreen, 1, 1, (int)((Width - 2) * volume), Height - 2);
            TextRenderer.DrawText(e.Graphics, Math.Round(volume * 100) + "%", Font, ClientRectangle, ForeColor);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            SetVolumeAt(e.X);
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                SetVolumeAt(e.X);
            }
            base.OnMouseMove(e);
        }

        private void SetVolumeAt(int x)
        {
            Volume = Width > 1 ? (float)x / (Width - 1) : 0f;
        }
    }
}
