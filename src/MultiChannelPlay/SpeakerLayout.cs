/*
 * Draws a VirtualSpeakerRoom on a picture box and lets the user drag its elements with the left
 * mouse button. Each speaker is a 20-pixel square with its number, its volume below and a line to
 * its projection. The user is a square marked "U" and the centroid is a red circle, all repainted
 * by a 20 ms timer. Nothing is drawn or draggable until setVirtualSpeakerRoom supplies a room.
 * Every drag step recalculates the room's volumes and raises OnSpeakerPositionChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MathNet.Spatial.Euclidean;
using NAudio.Wave;

namespace MultiChannelPlay
{
    public class SpeakerLayout : PictureBox
    {
        private const int SPEAKER_SIZE = 20;
        private VirtualSpeakerRoom room;
        private VirtualSpeaker dragSpeaker;
        private bool dragging;
        private System.ComponentModel.IContainer components = null;
        public delegate void SpeakerPositionChanged(object sender);
        public event SpeakerPositionChanged OnSpeakerPositionChanged;

        Vector2D lastPosition = new Vector2D(0,0);
        Timer timer = new Timer();
        
        public SpeakerLayout()
        {
            // The repaint period reuses the speaker size constant, so it is 20 ms.
            timer.Interval = SPEAKER_SIZE;
            timer.Tick += new EventHandler(TimerFunction);
            timer.Enabled = true;
            InitializeComponent();
        }

        private void TimerFunction(System.Object o, System.EventArgs e)
        {
            this.Invalidate();
        }

        /// <summary>
        /// Returns the color unchanged while enabled and a grey of the channel average when
        /// disabled, e.g. blue (0,0,255) becomes (85,85,85).
        /// </summary>
        private System.Drawing.Color getColor(Color color)
        {
            if (this.Enabled)
            {
                return color;
            }
            int avr = (color.R + color.G + color.B) / 3;
            return System.Drawing.Color.FromArgb(avr, avr, avr);
        }

        /// <summary>
        /// Spreads the first half of the speakers evenly along the top and the rest along the
        /// bottom, 30 pixels above the edge. For example, width 400 and 5 speakers put 2 on top at
        /// x 133 and 266 (integer 400/3) and 3 at the bottom at 100, 200 and 300. It then moves the
        /// user to the centroid, recomputes volumes and marks the room as laid out.
        /// </summary>
        public void autoArrangeSpeakers()
        {
            if (room == null)
            {
                return;
            }
            var w = this.Width;
            var h = this.Height;
            
            var list = room.getSpeakers();
            var n = list.Count;
            const int offset = SPEAKER_SIZE; // velicina speakera
            var n1 = n / 2;
            var n2 = n - n1;

            for (int i=0; i<n1;  i++)
            {
               list[i].Position = new Vector2D((w / (n1 + 1)) * (i+1), offset);
            }
            for (int i = 0; i < n2; i++)
            {
               list[i+n1].Position = new Vector2D((w / (n2 + 1)) * (i+1), h - 30);
            }
            room.getUser().Position = room.calculateCentroid();
            room.calculateVolumesProjection();
            room.IsLayouted = true;
            Invalidate();
            Update();

        }

        private void paintSpeaker(VirtualSpeaker speaker, Graphics g)
        {
            Pen pen = new Pen(getColor(Color.Blue), 2);
            // Position is the square's top-left corner, not its center.
            g.DrawRectangle(pen, (float)speaker.Position.X, (float)speaker.Position.Y, SPEAKER_SIZE, SPEAKER_SIZE);
            using (Brush solid = new SolidBrush(getColor(Color.Gray)))
            g.FillRectangle(solid, new Rectangle((int)speaker.Position.X, (int)speaker.Position.Y, SPEAKER_SIZE, SPEAKER_SIZE));
            float emSize = 10;
            Font drawFont = new Font(FontFamily.GenericSansSerif, emSize, FontStyle.Regular);
            var txtsize = g.MeasureString(speaker.speakerNumber.ToString(), drawFont);
            // Centers the number inside the square, so text wider than 20 pixels gives a negative
            // offset.
            var tx = (SPEAKER_SIZE - (int)txtsize.Width) / 2;
            var ty = (SPEAKER_SIZE - (int)txtsize.Height) / 2;
            using (Brush solid = new SolidBrush(getColor(Color.Black)))
            g.DrawString(speaker.speakerNumber.ToString(), drawFont, solid, (int)speaker.Position.X + tx, (int)speaker.Position.Y + ty);
            Vector2D speakerPositionInRoom = room.calculateProjection(speaker);
            var centroid = room.calculateCentroid();
            var user = room.getUser().Position;
            var speakerPosition =  speaker.Position  + speakerPositionInRoom;
            var dist = centroid - speaker.Position;
            // The line runs to the position plus the projection and is skipped only when that end
            // point is at the origin.
            if (speakerPosition.Length > 0)
            {
                g.DrawLine(pen, new Point((int)speaker.Position.X, (int)speaker.Position.Y), new Point((int)speakerPosition.X, (int)speakerPosition.Y));
            }
            float emSize1 = 5;
            Font drawFont1 = new Font(FontFamily.GenericSansSerif, emSize1, FontStyle.Regular);

            using (Brush solid = new SolidBrush(getColor(Color.Black)))
            g.DrawString(speaker.volume.ToString(), drawFont1, solid, (int)speaker.Position.X + tx, (int)speaker.Position.Y + ty + SPEAKER_SIZE);
            pen.Dispose();
            drawFont.Dispose();
            drawFont1.Dispose();
        }

        /// <summary>
        /// Pushes the element back toward the visible area while drawing it. A negative coordinate
        /// jumps to 20, and overshooting the right or bottom edge steps back 20 pixels on each
        /// repaint.
        /// </summary>
        private void paintUser(VirtualSpeaker speaker, Graphics g)
        {
            if (speaker.Position.X < 0)
            {
                speaker.Position = new Vector2D(20, speaker.Position.Y);
            }
            if (speaker.Position.Y < 0)
            {
                speaker.Position = new Vector2D(speaker.Position.X, 20);
            }
            if (speaker.Position.X > this.Width - SPEAKER_SIZE)
            {
                speaker.Position = new Vector2D(speaker.Position.X - 20, speaker.Position.Y);

            }
            if (speaker.Position.Y > this.Height - SPEAKER_SIZE)
            {
                speaker.Position = new Vector2D(speaker.Position.X, speaker.Position.Y - 20);

            }
            Pen pen = new Pen(getColor(Color.Yellow), 2);
            g.DrawRectangle(pen, (float)speaker.Position.X, (float)speaker.Position.Y, SPEAKER_SIZE, SPEAKER_SIZE);
            using (Brush solid = new SolidBrush(getColor(Color.Gray)))
            g.FillRectangle(solid, new Rectangle((int)speaker.Position.X, (int)speaker.Position.Y, SPEAKER_SIZE, SPEAKER_SIZE));
            var speakerText = "U";
            float emSize = 10;
            Font drawFont = new Font(FontFamily.GenericSansSerif, emSize, FontStyle.Regular);
            var txtsize = g.MeasureString(speakerText, drawFont);
            var tx = (SPEAKER_SIZE - (int)txtsize.Width) / 2;
            var ty = (SPEAKER_SIZE - (int)txtsize.Height) / 2;
            using (Brush solid = new SolidBrush(getColor(Color.Black)))
            g.DrawString(speakerText, drawFont, solid, (int)speaker.Position.X + tx, (int)speaker.Position.Y + ty);
            pen.Dispose();
            drawFont.Dispose();
        }


        private void paintBpmLine(Graphics g)
        {
            Pen pen = new Pen(getColor(Color.Green), 2);
            var center = room.calculateCentroid();
            var bpmLine = room.getBpmLine().ScaleBy(80);
            g.DrawLine(pen, (float)(center.X - bpmLine.X), (float)(center.Y - bpmLine.Y), (float)(center.X + bpmLine.X), (float)(center.Y + bpmLine.Y));
            pen.Dispose();
        }

        private void paintCentroid(Vector2D centroid, Graphics g)
        {
            Pen pen = new Pen(getColor(Color.Red), 2);
            // The -10 offset centers the 20-pixel circle on the centroid.
            g.DrawEllipse(pen, new Rectangle((int)centroid.X-10, (int)centroid.Y -10, SPEAKER_SIZE, SPEAKER_SIZE));
            pen.Dispose();
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            
            var x = this.Width / 2;
            var y = this.Height / 2;

            var g = pe.Graphics;
            if (room != null)
            {
                // Speakers, then the user, then the centroid, so later items are drawn over
                // earlier ones.
                foreach (var speaker in room.getSpeakers())
                {
                    paintSpeaker(speaker, g);
                }
                paintUser(room.getUser(), g);
                var centroid = room.calculateCentroid();
                paintCentroid(centroid, g);
            }
            base.OnPaint(pe);
        }

        /// <summary>
        /// A null room is ignored and any previous room stays. An already laid-out room keeps its
        /// positions.
        /// </summary>
        public void setVirtualSpeakerRoom(VirtualSpeakerRoom room)
        {
            if (room == null)
            {
                return;
            }
            this.room = room;
            if (!room.IsLayouted)
                autoArrangeSpeakers();
            Invalidate();
            Update();
        }

        /// <summary>
        /// Hit-tests with a 20-pixel square at each element's position. Where elements overlap, the
        /// first in getAllElements order wins.
        /// </summary>
        private VirtualSpeaker findSpeaker(int x, int y)
        {
            if (room == null)
            {
                return null;
            }

            foreach (var speaker in room.getAllElements())
            {
                if (speaker.pointInside(x, y, SPEAKER_SIZE, SPEAKER_SIZE))
                {
                    return speaker;
                }
            }
            return null;
        }

        private void SpeakerLayout_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left)
            {
                return;
            }
            var speaker = findSpeaker(e.X, e.Y);
            if (speaker != null)
            {
                // The press point is the reference for the first move delta.
                lastPosition = new Vector2D(e.X, e.Y);
                dragging = true;
                dragSpeaker = speaker;
            }
        }

        private void SpeakerLayout_MouseUp(object sender, MouseEventArgs e)
        {
            // The volumes follow where the speaker was dropped.
            if (dragging && room != null)
                room.calculateVolumesProjection();
            dragging = false;
            // Releases the cursor clip set while dragging.
            Cursor.Clip = Rectangle.Empty;
        }

        private void SpeakerLayout_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragging && dragSpeaker != null)
            {
                // Volumes are computed before the move, so they reflect the previous position
                // until the next mouse event or the release.
                room.calculateVolumesProjection();
                // Keeps the cursor inside this control's client area for the rest of the drag.
                Cursor.Clip = this.RectangleToScreen(new System.Drawing.Rectangle(Point.Empty, this.ClientSize));
                Vector2D newPosition = new Vector2D(e.X, e.Y);
                // Elements numbered -1 follow the raw mouse delta. Others use snapped positions,
                // so each step moves a multiple of 10 pixels.
                if (dragSpeaker.speakerNumber != -1){
                    newPosition = snapToGrid(newPosition);
                    lastPosition = snapToGrid(lastPosition);
                }
                dragSpeaker.Position += (newPosition-lastPosition);

                if (dragSpeaker.speakerNumber != -1)
                {
                    // Snapping the result as well puts an element that started off the grid onto
                    // it.
                    dragSpeaker.Position = snapToGrid(dragSpeaker.Position);
                }
                lastPosition = newPosition;

                if (OnSpeakerPositionChanged != null)
                {
                    OnSpeakerPositionChanged(dragSpeaker);
                }
                               

                Invalidate();
                Update();
            }
        }

        /// <summary>
        /// Rounds each coordinate to the nearest multiple of 10 by adding 0.5 tenths and
        /// truncating. For example, 37 gives 4.2, then 4, then 40, and 34 gives 3.9, then 3, then
        /// 30. Truncation is toward zero, so this rounding holds for non-negative coordinates.
        /// </summary>
        private Vector2D snapToGrid(Vector2D x)
        {
            x = x / 10;
            x = x + new Vector2D(0.5, 0.5);
            x = new Vector2D(Math.Truncate(x.X), Math.Truncate(x.Y));
            x = x.ScaleBy(10);
            return x;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // SpeakerLayout
            // 
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SpeakerLayout_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SpeakerLayout_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SpeakerLayout_MouseUp);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
