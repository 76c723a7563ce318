/*
 * Shows spectrum bars from the latest FftEventArgs handed to updateFFTData. That handler only
 * stores the data under a lock. A 20 ms timer renders into a buffer bitmap, copies it to the
 * display bitmap and repaints. OnPaint only copies the display bitmap to the screen. Both bitmaps
 * are created at the control's size when it loads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using NAudio.Wave;

namespace MultiChannelPlay
{
    public class SpectrumBarViewer : UserControl
    {

        private long updateCounter = 0;

        public delegate void AsyncUpdateFFTData(object sender, FftEventArgs e);

        private Bitmap bmp_Display { get; set; }

        private Bitmap bmp_Buffer { get; set; }

        private FftEventArgs fftData = null;

        private System.ComponentModel.IContainer components = null;

        public SpectrumBarViewer()
        {
            this.DoubleBuffered = true;

            InitializeComponent();

            timer = new System.Windows.Forms.Timer {Interval = 20};
            timer.Tick += new EventHandler(UpdateTimerFunction);
            timer.Start();
        }
        private object thisLock = new object();

        private System.Windows.Forms.Timer timer;

        private void UpdateTimerFunction(System.Object sender, System.EventArgs e)
        {
            if (fftData == null)
            {
                return;
            }
            // paintBars takes this lock again, which the same thread may do.
            lock (thisLock)
            {
                if (bmp_Buffer != null)
                {
                    using (Graphics g = Graphics.FromImage(bmp_Buffer))
                        paintBars(g);
                    // The display bitmap is a copy, so OnPaint never draws the buffer while it is
                    // being written. The previous copy is released.
                    bmp_Display?.Dispose();
                    bmp_Display = (Bitmap)bmp_Buffer.Clone();
                    Invalidate();
                    Refresh();
                }
            }
        }

        private bool IsFinite(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }


        private void writeText(Graphics g, string text, int xpos, int ypos)
        {
            float emSize = 5;
            using (Font drawFont = new Font(FontFamily.GenericSansSerif, emSize, FontStyle.Regular))
            using (Brush black = new SolidBrush(Color.Black))
            {
                var txtsize = g.MeasureString(text, drawFont);
                var tx = xpos - (int)txtsize.Width / 2;
                var ty = ypos - (int)txtsize.Height / 2;
                g.DrawString(text, drawFont, black, tx, ty);
            }
        }

        /// <summary>
        /// Each bar is 10 pixels wide and the bar pitch is (Width - 20) / (bars - 1), e.g. width
        /// 300 with 32 bars gives 9. The height is |value| / BarHeight of the drawing height.
        /// Values that are not finite or above full scale leave the bar out but keep its label.
        /// </summary>
        private void paintBars(Graphics g)
        {
            lock (thisLock)
            {
                if (fftData == null)
                    return;
                g.Clear(Color.White);
                var diff = 10;
                var fft = fftData.FrequencyBars;

                var size = (this.Width - diff * 2) / (fft.Length - 1);
                var offset = diff / 2;
                var pen = new Pen(Color.Red, 1);
                Brush brush = new SolidBrush(Color.Blue);
                int height = this.Height - 20;
                for (int i = 0; i < fft.Length; ++i)
                {
                    var x = offset + i * size;
                    var val = ((1f / fftData.BarHeight) * Math.Abs(fft[i]));
                    var y = (float)val * height;
                    if (IsFinite(y) && val <= 1)
                    {
                        g.FillRectangle(brush, x, height - y, diff, (float)y);
                    }
                    // The label is the bound in thousands, rounded to a whole number, e.g. 1400
                    // shows as 1.
                    var xtext = Math.Round(fftData.AvgBounds[i] / 1000f, 0).ToString();
                    writeText(g, xtext, x + diff / 2, this.Height - 10);
                }
                pen.Dispose();
                brush.Dispose();
            }
        }            

        protected override void OnPaint(PaintEventArgs pe)
        {
            pe.Graphics.DrawImage(bmp_Display, Point.Empty);
        }

        /// <summary>
        /// Has the signature of an FFT event handler, so it may be called from the audio thread.
        /// Only the latest data is kept, and the timer draws it.
        /// </summary>
        public void updateFFTData(object sender, FftEventArgs e)
        {
            lock (thisLock)
            {
                updateCounter++;
                fftData = e;
            }
        }

        private void SpectrumBarViewer_Load(object sender, EventArgs e)
        {

            // Sized once at load, so a later resize does not change the drawing surface.
            bmp_Buffer = new Bitmap(Width, Height);
            bmp_Display = new Bitmap(bmp_Buffer);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                timer.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SpectrumBarViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Name = "SpectrumBarViewer";
            this.Load += new System.EventHandler(this.SpectrumBarViewer_Load);
            this.ResumeLayout(false);
        }
    }
}
