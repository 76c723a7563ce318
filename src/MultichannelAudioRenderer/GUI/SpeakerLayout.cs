/*
 * Draws a VirtualSpeakerRoom as a 2D plan and lets the user rearrange it with the mouse. Speakers
 * appear as numbered gray squares with their volume beneath and a line to a projected point; the
 * user is a yellow U square, and the room's centroid is a red circle. A Windows Forms timer
 * invalidates the control every 20 ms, and OnPaint reads the room each time. Left-button drags
 * move an element by deltas, snap speakers to a 10-pixel grid, recalculate volumes and raise
 * OnSpeakerPositionChanged. Nothing draws until setVirtualSpeakerRoom supplies a room.
 */
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Threading;
using System.Windows.Forms;

namespace MultichannelAudioRenderer.GUI
{
    public class SpeakerLayout : PictureBox, IDisposable
    {
        /// <summary>
        /// This is the side of each square and of its hit box in pixels; the constructor also uses
        /// it as the timer interval, 20 ms.
        /// </summary>
        const int SPEAKER_SIZE = 20;
        public delegate void SpeakerPositionChanged(object sender);
        /// <summary>
        /// Raised on every drag step, even one that leaves the position unchanged, with the dragged
        /// element as sender.
        /// </summary>
        public event SpeakerPositionChanged OnSpeakerPositionChanged;

        VirtualSpeakerRoom room = null;

        VirtualSpeaker dragSpeaker = null;
        /// <summary>
        /// Mouse point of the previous drag step, so moves apply as deltas and the element keeps
        /// its offset from the cursor instead of jumping to it.
        /// </summary>
        Vector2D lastPosition = new Vector2D(0, 0);
        bool dragging = false;

        private System.ComponentModel.IContainer components;

        // Timer for updating controls
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        public SpeakerLayout()
        {
            // Set timer
            timer.Interval = SPEAKER_SIZE;

            // Add an Tick-EventHandler.
            timer.Tick +=
                 new EventHandler(TimerFunction);
            timer.Enabled = true;

            InitializeComponent();
        }

        /// <summary>
        /// Stops the timer before releasing it so no further Tick invalidates a disposed control;
        /// base.Dispose() then reaches Dispose(bool), whose null check skips the timer work done
        /// here.
        /// </summary>
        public void Dispose()
        {
            if (this.components != null)
                this.components.Dispose();
            if (timer != null)
            {
                timer.Enabled = false;
                this.timer.Dispose();
                this.timer = null;
            }

            this.room = null;

            // the control's own handle and resources
            base.Dispose();
        }

        private void TimerFunction(Object o, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// A disabled control draws in gray using the channel mean: Color.Blue (0,0,255) becomes
        /// (85,85,85) and Color.Yellow (255,255,0) becomes (170,170,170).
        /// </summary>
        private Color getColor(Color color)
        {
            if (Enabled)
            {
                return color;
            }
            else
            {
                int grayscale = (color.R + color.G + color.B) / 3;
                return Color.FromArgb(grayscale, grayscale, grayscale);
            }
        }

        /// <summary>
        /// Places the speakers in two rows spaced by integer w/(n+1). The top row gets the floor of
        /// half the speakers at y = 20, and the bottom row gets the rest at y = Height - 30. In a
        /// 400 x 300 control, 5 speakers give two on top at x = 133 and 266 and three below at x =
        /// 100, 200 and 300, y = 270.
        /// </summary>
        public void autoArrangeSpeakers()
        {
            if (room == null)
                return;
            int speakerSize = SPEAKER_SIZE;
            // Calculate reasonable speaker layout
            int w = Width;
            int h = Height;
            int speakerCount = room.getSpeakers().Count;
            int marginY_top = speakerSize;
            int marginY_bottom = h - marginY_top - 10;
            int speakersPerRow = speakerCount / 2;
            int speakersPerRow2 = speakerCount - speakersPerRow;
            List<VirtualSpeaker> speakers = room.getSpeakers();
            for (int i = 0; i < speakersPerRow; i++)
            {
                speakers[i].Position = new Vector2D((w / (speakersPerRow + 1)) * (i + 1), marginY_top);
            }

            for (int i = 0; i < speakersPerRow2; i++)
            {
                speakers[i + speakersPerRow].Position = new Vector2D((w / (speakersPerRow2 + 1)) * (i + 1), marginY_bottom);
            }

            // The user is moved only after both rows are placed; IsLayouted then stops
            // setVirtualSpeakerRoom from rearranging this room again.
            room.getUser().Position = room.calculateCentroid();
            
            room.calculateVolumesProjection();
            room.IsLayouted = true;
            
            Invalidate();
            Update();
            return;
        }

        /// <summary>
        /// Labels are centred by offset (20 - text size) / 2, for example 3 pixels for text 14
        /// pixels wide; text wider than 20 gives a negative offset and overhangs. The volume text
        /// reuses these offsets 20 pixels lower.
        /// </summary>
        private void paintSpeaker(VirtualSpeaker speaker, Graphics g)
        {
            Pen pen = new Pen(getColor(Color.Blue), 2);
            g.DrawRectangle(pen, (float)speaker.Position.X, (float)speaker.Position.Y, SPEAKER_SIZE, SPEAKER_SIZE);
            using (Brush solid = new SolidBrush(getColor(Color.Gray)))
            g.FillRectangle(solid, new Rectangle((int)speaker.Position.X, (int)speaker.Position.Y, SPEAKER_SIZE, SPEAKER_SIZE));
            
            // Paint speaker number in the middle of the rectangle
            float fontSize = 10;
            Font font = new Font(FontFamily.GenericSansSerif, fontSize, FontStyle.Regular);
            SizeF textSize = g.MeasureString(speaker.speakerNumber.ToString(), font);
            int offsetX = (SPEAKER_SIZE - (int)textSize.Width) / 2;
            int offsetY = (SPEAKER_SIZE - (int)textSize.Height) / 2;
            using (Brush solid = new SolidBrush(getColor(Color.Black)))
            g.DrawString(speaker.speakerNumber.ToString(), font, solid,
                new PointF((int)speaker.Position.X + offsetX, (int)speaker.Position.Y + offsetY));

            // The projection is an offset from the speaker, so adding Position gives the line's
            // absolute end point, drawn from the square's top-left corner.
            Vector2D projection = room.calculateProjection(speaker);

            Vector2D centroid = room.calculateCentroid();
            Vector2D userpos = room.getUser().Position;
            Vector2D nearest = speaker.Position + projection;
            Vector2D vec = centroid - speaker.Position;
            // Draw line from each speaker to nearest position
            {
                if (nearest.Length() > 0)
                {
                    g.DrawLine(pen, new Point((int)speaker.Position.X, (int)speaker.Position.Y),
                                    new Point((int)nearest.X, (int)nearest.Y));
                }
            }

            // Paint volume number below speaker
            fontSize = 5;
            Font fontBelow = new Font(FontFamily.GenericSansSerif, fontSize, FontStyle.Regular);            
            using (Brush solid = new SolidBrush(getColor(Color.Black)))
            g.DrawString(speaker.volume.ToString(), fontBelow, solid,
                new PointF((int)speaker.Position.X + offsetX, (int)speaker.Position.Y + offsetY + SPEAKER_SIZE));
            pen.Dispose();
            font.Dispose();
            fontBelow.Dispose();
        }

        // Paint user with yellow color
        private void paintUser(VirtualSpeaker speaker, Graphics g)
        {
            // Limit position to stay inside of container
            if (speaker.Position.X < 0)
            {
                // These checks run on every paint and change the user's stored Position. An
                // overshoot to the right or bottom moves back 20 pixels per paint: in a control
                // 300 wide, X = 330 becomes 310, then 290, then 270, and stops there.
                speaker.Position = new Vector2D(SPEAKER_SIZE, speaker.Position.Y);
            }
            if (speaker.Position.Y < 0)
            {
                speaker.Position = new Vector2D(speaker.Position.X, SPEAKER_SIZE);
            }

            if (speaker.Position.X > Width - SPEAKER_SIZE)
            {
                speaker.Position = new Vector2D(speaker.Position.X - SPEAKER_SIZE, speaker.Position.Y);
            }
            if (speaker.Position.Y > Height - SPEAKER_SIZE)
            {
                speaker.Position = new Vector2D(speaker.Position.X, speaker.Position.Y - SPEAKER_SIZE);
            }

            Pen pen = new Pen(getColor(Color.Yellow), 2);
            g.DrawRectangle(pen, (float)speaker.Position.X, (float)speaker.Position.Y, SPEAKER_SIZE, SPEAKER_SIZE);
            using (Brush solid = new SolidBrush(getColor(Color.Gray)))
            g.FillRectangle(solid, new Rectangle((int)speaker.Position.X, (int)speaker.Position.Y, SPEAKER_SIZE, SPEAKER_SIZE));
            
            // Paint user letter in the middle of the rectangle
            float fontSize = 10;
            Font font = new Font(FontFamily.GenericSansSerif, fontSize, FontStyle.Regular);
            SizeF textSize = g.MeasureString("U", font);
            int offsetX = (SPEAKER_SIZE - (int)textSize.Width) / 2;
            int offsetY = (SPEAKER_SIZE - (int)textSize.Height) / 2;
            using (Brush solid = new SolidBrush(getColor(Color.Black)))
            g.DrawString("U", font, solid,
                new PointF((int)speaker.Position.X + offsetX, (int)speaker.Position.Y + offsetY));
            pen.Dispose();
            font.Dispose();
        }

        /// <summary>
        /// Draws a green segment centred on the centroid, reaching 80 times getBpmLine() to each
        /// side.
        /// </summary>
        private void paintBpmLine(Graphics g)
        {
            Pen pen = new Pen(getColor(Color.Green), 2);
            Vector2D centroid = room.calculateCentroid();
            Vector2D bpmLine = room.getBpmLine() * 80;

            g.DrawLine(pen, (float)(centroid.X - bpmLine.X), (float)(centroid.Y - bpmLine.Y), (float)(centroid.X + bpmLine.X), (float)(centroid.Y + bpmLine.Y));
            pen.Dispose();
        }

        /// <summary>
        /// The offset of 10 is half of SPEAKER_SIZE, so the 20-pixel circle is centred on the
        /// centroid.
        /// </summary>
        private void paintCentroid(Vector2D centroid, Graphics g)
        {
            Pen pen = new Pen(getColor(Color.Red), 2);
            g.DrawEllipse(pen, new Rectangle((int)centroid.X - 10, (int)centroid.Y - 10, SPEAKER_SIZE, SPEAKER_SIZE));
            pen.Dispose();
        }



        /// <summary>
        /// Speakers are drawn first, then the user and the centroid on top; base.OnPaint runs last,
        /// so Paint event handlers draw over everything.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            int width = Width;
            int height = Height;

            Graphics g = pe.Graphics;

            // Paint round virtual speaker positions
            if (room != null)
            {
                foreach (var item in room.getSpeakers())
                {
                    paintSpeaker(item, g);
                }

                paintUser(room.getUser(), g);

                Vector2D centroid = room.calculateCentroid();
                paintCentroid(centroid, g);
            }

            base.OnPaint(pe);
        }

        /// <summary>
        /// A null room is ignored and the current room stays; a room that is already laid out keeps
        /// its positions.
        /// </summary>
        public void setVirtualSpeakerRoom(VirtualSpeakerRoom room)
        {
            if (room == null)
                return;
            this.room = room;
            if (!room.IsLayouted)
                this.autoArrangeSpeakers();
            Invalidate();
            Update();
        }

        /// <summary>
        /// Returns the first element of getAllElements whose 20 x 20 box contains the point, so
        /// where squares overlap the earlier element wins.
        /// </summary>
        private VirtualSpeaker findSpeaker(int x, int y)
        {
            if (room == null)
                return null;
            foreach (VirtualSpeaker item in room.getAllElements())
            {
                if (item.pointInside(x, y, SPEAKER_SIZE, SPEAKER_SIZE))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Only a left-button press on an element starts a drag; any other press leaves the drag
        /// state unchanged.
        /// </summary>
        private void SpeakerLayout_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            VirtualSpeaker speaker = findSpeaker(e.X, e.Y);
            if (speaker != null)
            {
                lastPosition = new Vector2D(e.X, e.Y);
                dragging = true;
                dragSpeaker = speaker;
            }
        }

        /// <summary>
        /// Rounds each coordinate to the nearest multiple of 10: (23,47) becomes (2.3,4.7), then
        /// (2.8,5.2), truncates to (2,5) and returns (20,50). Truncation goes toward zero, so -23
        /// gives -10.
        /// </summary>
        private Vector2D snapToGrid(Vector2D x)
        {
            x /= 10;
            x += new Vector2D(0.5, 0.5);
            x = new Vector2D(Math.Truncate(x.X), Math.Truncate(x.Y));
            x *= 10;
            return x;
        }

        private void SpeakerLayout_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragging && dragSpeaker != null)
            {
                // Volumes are recalculated before this step's move, so they reflect the previous
                // position; MouseUp recalculates once more at the drop point.
                room.calculateVolumesProjection();
                // Limit cursor inside of control
                Cursor.Clip = RectangleToScreen(new Rectangle(System.Drawing.Point.Empty, ClientSize));
                Vector2D pos = new Vector2D(e.X, e.Y);
                // Elements with speakerNumber -1 move freely. For all others both points are
                // snapped, so the delta is a multiple of 10: a move from (23,47) to (36,47)
                // becomes (20,50) to (40,50), a step of (20,0). The result is snapped again in
                // case the start position was off the grid.
                if (dragSpeaker.speakerNumber != -1)
                {
                    pos = snapToGrid(pos);
                    lastPosition = snapToGrid(lastPosition);
                }
                dragSpeaker.Position += (pos - lastPosition);
                if (dragSpeaker.speakerNumber != -1)
                    dragSpeaker.Position = snapToGrid(dragSpeaker.Position);
                lastPosition = pos;

                if (OnSpeakerPositionChanged != null)
                {
                    OnSpeakerPositionChanged(dragSpeaker);
                }
                Invalidate();
                Update();
            }
        }

        /// <summary>
        /// dragSpeaker stays set, but clearing dragging is enough to stop MouseMove; setting
        /// Cursor.Clip to Rectangle.Empty releases the confinement set during the drag.
        /// </summary>
        private void SpeakerLayout_MouseUp(object sender, MouseEventArgs e)
        {
            // The volumes follow where the speaker was dropped.
            if (dragging && room != null)
                room.calculateVolumesProjection();
            // Remove clipping
            dragging = false;
            Cursor.Clip = Rectangle.Empty;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The standard disposal path stops the timer too.
            if (disposing && timer != null)
            {
                timer.Enabled = false;
                timer.Dispose();
                timer = null;
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SpeakerLayout_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SpeakerLayout_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SpeakerLayout_MouseUp);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

    }
}
