namespace MultichannelAsioRenderer.GUI
{
    using NAudio.Wave;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// GUI element to show the positions of speakers in the configured virtual speaker topology.
    /// In addition, the speakers can be moved around arbitrarily with the mouse.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public partial class SpeakerLayout : PictureBox, IDisposable
    {
        /// <value>The room we are displaying</value>
        private VirtualSpeakerRoom room;

        /// <value>When dragging a speaker around, this holds the last position in the drag operation</value>
        private Vector2D lastPosition = new Vector2D(0.0, 0.0);

        /// <value>The speaker to drag with the mouse</value>
        private VirtualSpeaker dragSpeaker;

        /// <value>Whether or not the currently active mouse operation is a speaker drag.</value>
        private bool dragging;

        // Timer for rendering
        private static System.Windows.Forms.Timer timer;

        /// <summary>
        /// The side length of the square representing a speaker in the GUI.
        /// </summary>
        private const int SPEAKER_SIZE = 20;

        /// <summary>
        /// Constuctor.
        /// </summary>
        public SpeakerLayout()
        {
            // needed for VS designer
            //
            InitializeComponent();
        }

        /// <summary>
        /// Sets the timer.
        /// </summary>
        public void SetTimer()
        {
            // Stop and destroy any existing timer
            DisposeTimer();

            // Create a timer with a 20 millisecond interval.
            timer = new System.Windows.Forms.Timer();
            // The interval reuses SPEAKER_SIZE as milliseconds, so changing the square size also
            // changes the redraw rate. At 20 it repaints about 50 times a second. The timer is
            // static, so all instances share it and SetTimer on one replaces another's.
            timer.Interval = SPEAKER_SIZE;

            // Hook up the Tick event for the timer. 
            timer.Tick += new System.EventHandler(TimerFunction);

            // Have the timer fire repeated events
            timer.Enabled = true;
        }

        /// <summary>
        /// Disposes the timer object.
        /// </summary>
        public void DisposeTimer()
        {
            // Safe to call repeatedly, and nulling the field lets both SetTimer and Dispose call
            // this.
            if (timer != null)
            {
                // Stop and destroy any existing timer
                timer.Enabled = false;
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// Releases the components, the timer and the room reference.
        /// </summary>
        public void Dispose()
        {
            // After this the room is null, so OnPaint draws no elements and findSpeaker returns
            // null.
            if (components != null)
            {
                components.Dispose();
            }

            // release timer
            DisposeTimer();

            // release reference to room
            room = null;

            // the control's own handle and resources
            base.Dispose();
        }

        /// <summary>
        /// Callback for the timer, redraws the GUI.
        /// </summary>
        private void TimerFunction(object o, EventArgs e)
        {
            // schedule repaint
            Invalidate();
        }

        /// <summary>
        /// Converts color to "disabled" version of that color if this
        /// control is disabled. If enabled, color will be returned unchanged.
        /// </summary>
        /// <param name="color">Color to convert to enabled/disabled</param>
        /// <returns>Converted color</returns>
        private Color getColor(Color color)
        {
            if (Enabled)
            {
                return color;
            }

            // Disabled controls should be painted with gray colors
            int newColor = (color.R + color.G + color.B) / 3;
            // Averages the channels and drops alpha, so Blue (0,0,255) becomes opaque gray
            // (85,85,85).
            return Color.FromArgb(newColor, newColor, newColor);
        }

        /// <summary>
        /// Function to auto-arrange the speaker cubes in a horizontal line.
        /// </summary>
        public void autoArrangeSpeakers()
        {
            // abort if  no configuration or not initialized yet
            if (room == null)
                return;

            int width = Width;
            int height = Height;

            // get speaker list
            System.Collections.Generic.List<VirtualSpeaker> spks = room.getSpeakers();

            // count total speakers
            int numSpeakers = spks.Count;

            // calculate vertical positions
            int top = SPEAKER_SIZE;
            // The bottom row sits SPEAKER_SIZE plus 10 pixels above the lower edge, so height 200
            // gives y 170.
            int bottom = (height - SPEAKER_SIZE) - 10;

            // calculate how many speakers are in upper and lower halves
            int upper = numSpeakers / 2;
            // With an odd count the extra speaker goes to the lower row, so 5 speakers give 2
            // above and 3 below. Zero speakers leave both loops empty.
            int lower = numSpeakers - upper;

            // arrange the upper halves     
            for (int i = 0; i < upper; ++i)
            {
                // Integer division happens before the multiply, so width 500 with 2 speakers gives
                // step 166 and x positions 166 and 332.
                spks[i].Position = new Vector2D(width / (upper + 1) * (i + 1), top);
            }

            // arrange the lower halves
            for (int i = 0; i < lower; ++i)
            {
                // Lower-row speakers follow the upper ones in list order.
                spks[i + upper].Position = new Vector2D(width / (lower + 1) * (i + 1), bottom);
            }

            // reset user position
            room.getUser().Position = room.calculateCentroid();

            // reset the volumes
            room.calculateVolumesProjection();

            // speaker layout successful
            room.IsLayouted = true;

            // Redraw GUI
            Invalidate();
            // Update paints immediately instead of waiting for the next pass of the message loop.
            Update();
        }

        /// <summary>
        /// Paints a single speaker element in the GUI.
        /// </summary>
        /// <param name="speaker">Speaker graphic element to paint.</param>
        private void paintSpeaker(VirtualSpeaker speaker, Graphics g)
        {
            // Pen and Brush for text and borders
            System.Drawing.Pen pen = new System.Drawing.Pen(getColor(System.Drawing.Color.Blue), 2);

            // paint a basic square background
            g.DrawRectangle(pen, (float)speaker.Position.X, (float)speaker.Position.Y, SPEAKER_SIZE, SPEAKER_SIZE);

            // paint square gray
            using (Brush gray = new SolidBrush(getColor(System.Drawing.Color.Gray)))
                g.FillRectangle(gray, new Rectangle((int)speaker.Position.X, (int)speaker.Position.Y, SPEAKER_SIZE, SPEAKER_SIZE));

            // Create font and text color and size and style
            float fontSize = 10;
            Font drawFont =
                new Font(FontFamily.GenericSansSerif, fontSize, FontStyle.Regular);

            // Measure dimensions of text so it is centered horizontally and vertically
            SizeF textSize = g.MeasureString(speaker.speakerNumber.ToString(), drawFont);
            // Centres the label in the square, so a width of 14 gives offset 3. A label wider than
            // SPEAKER_SIZE gives a negative offset and overhangs both sides.
            int offsetX = (SPEAKER_SIZE - (int)textSize.Width) / 2;
            int offsetY = (SPEAKER_SIZE - (int)textSize.Height) / 2;

            // paint speaker number into the square in the middle
            using (Brush black = new SolidBrush(getColor(System.Drawing.Color.Black)))
            g.DrawString(speaker.speakerNumber.ToString(),
                drawFont, black,
                (int)speaker.Position.X + offsetX,
                (int)speaker.Position.Y + offsetY);

            // calculate projection vector
            Vector2D projection = room.calculateProjection(speaker);

            // calculate centroid position
            Vector2D centroid = room.calculateCentroid();

            // calculate vector from speaker to user
            Vector2D userVector = room.getUser().Position;

            // absolute position of projection
            Vector2D absPosition = speaker.Position + projection;

            // vector from speaker to centroid
            Vector2D speakerVector = centroid - speaker.Position;

            // draw vector from speaker to projection
            if (absPosition.Length() > 0)
            {
                // Position is the square's top-left corner, so the line starts there and not at
                // the centre.
                g.DrawLine(pen, new Point((int)speaker.Position.X, (int)speaker.Position.Y), new Point((int)absPosition.X, (int)absPosition.Y));
            }

            // additionally paint 
            float fontSize2 = 5;
            // The gain text is drawn one SPEAKER_SIZE below the label, so it sits under the
            // square.
            Font drawFont2 = new Font(FontFamily.GenericSansSerif, fontSize2, FontStyle.Regular);

            // paint gains into the speakers
            using (Brush black = new SolidBrush(getColor(System.Drawing.Color.Black)))
            g.DrawString(speaker.volume.ToString(),
                drawFont2, black,
                (int)speaker.Position.X + offsetX,
                (int)speaker.Position.Y + offsetY + SPEAKER_SIZE);

            // The pen and fonts are made on every paint, so they are released here.
            pen.Dispose();
            drawFont.Dispose();
            drawFont2.Dispose();
        }

        /// <summary>
        /// Paints the user GUI element.
        /// </summary>
        /// <param name="speaker">Represents the user.</param>
        private void paintUser(VirtualSpeaker speaker, Graphics g)
        {
            // clip into panel
            if (speaker.Position.X < 0)
                speaker.Position = new Vector2D(SPEAKER_SIZE, speaker.Position.Y);

            // Like the X check above, these clamps write back to the stored Position, so painting
            // moves the element in the room.
            if (speaker.Position.Y < 0)
                speaker.Position = new Vector2D(speaker.Position.X, SPEAKER_SIZE);

            // An element past the right or bottom edge moves back SPEAKER_SIZE on each paint, so
            // with the timer running it walks inside. For width 300, x 310 becomes 290 and then
            // 270.
            if (speaker.Position.X > Width - SPEAKER_SIZE)
                speaker.Position = new Vector2D(speaker.Position.X - SPEAKER_SIZE, speaker.Position.Y);

            if (speaker.Position.Y > Height - SPEAKER_SIZE)
                speaker.Position = new Vector2D(speaker.Position.X, speaker.Position.Y - SPEAKER_SIZE);

            // Pen and Brush for text and borders
            System.Drawing.Pen pen = new System.Drawing.Pen(getColor(System.Drawing.Color.Yellow), 2);

            // paint a basic square background
            g.DrawRectangle(pen, (float)speaker.Position.X, (float)speaker.Position.Y, SPEAKER_SIZE, SPEAKER_SIZE);

            // paint the center square gray
            using (Brush gray = new SolidBrush(getColor(System.Drawing.Color.Gray)))
                g.FillRectangle(gray, new Rectangle((int)speaker.Position.X, (int)speaker.Position.Y, SPEAKER_SIZE, SPEAKER_SIZE));

            // Create font and text color and size and style
            float fontSize = 10;
            Font drawFont =
                new Font(FontFamily.GenericSansSerif, fontSize, FontStyle.Regular);

            // Measure dimensions of text so it is centered horizontally and vertically
            SizeF textSize = g.MeasureString("U", drawFont);
            int offsetX = (SPEAKER_SIZE - (int)textSize.Width) / 2;
            int offsetY = (SPEAKER_SIZE - (int)textSize.Height) / 2;

            // paint the "U" in the middle
            using (Brush black = new SolidBrush(getColor(System.Drawing.Color.Black)))
            g.DrawString("U",
                drawFont, black,
                (int)speaker.Position.X + offsetX,
                (int)speaker.Position.Y + offsetY);
            pen.Dispose();
            drawFont.Dispose();
        }

        /// <summary>
        /// Paints a vector to indicate the position and distance to the current BPM point.
        /// </summary>
        private void paintBpmLine(Graphics g)
        {
            // Pen and Brush for text and borders
            System.Drawing.Pen pen = new System.Drawing.Pen(getColor(System.Drawing.Color.Green), 2);

            Vector2D centroid = room.calculateCentroid();
            // The direction is scaled to 80 pixels each way from the centroid, so a unit vector
            // gives a 160-pixel line.
            Vector2D bpmVector = room.getBpmLine() * 80.0;

            g.DrawLine(pen,
                (float)(centroid.X - bpmVector.X),
                (float)(centroid.Y - bpmVector.Y),
                (float)(centroid.X + bpmVector.X),
                (float)(centroid.Y + bpmVector.Y));
            pen.Dispose();
        }

        /// <summary>
        /// Paints a circle to indicate the position of the virtual speaker centroid.
        /// </summary>
        /// <param name="centroid">The cemtriod position.</param>
        private void paintCentroid(Vector2D centroid, Graphics g)
        {
            // Pen and Brush for text and borders
            System.Drawing.Pen pen = new System.Drawing.Pen(getColor(System.Drawing.Color.Red), 2);

            // The 10-pixel offset is half of SPEAKER_SIZE and centres the circle on the centroid,
            // so keep the two in step.
            g.DrawEllipse(pen, new Rectangle((int)centroid.X - 10, (int)centroid.Y - 10, SPEAKER_SIZE, SPEAKER_SIZE));
            pen.Dispose();
        }

        /// <summary>
        /// Draw order sets the stacking: speakers first, then the user, then the centroid on top.
        /// base.OnPaint runs last, so Paint event handlers draw over all of it.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            // Get width and height of control.
            int width = Width;
            int height = Height;

            // get drawing surface
            Graphics g = pe.Graphics;

            // check if room is defined
            if (room != null)
            {
                // now go through all speakers
                foreach (VirtualSpeaker speaker in room.getSpeakers())
                {
                    paintSpeaker(speaker, g);
                }

                // and paint the user
                paintUser(room.getUser(), g);

                // show centroid
                Vector2D centroid = room.calculateCentroid();
                paintCentroid(centroid, g);
            }

            // run base class paint routine
            base.OnPaint(pe);
        }

        /// <summary>
        /// Registeres a VirtualSpeakerRoom and thus makes this class aware of the actual layout that is configured of the real
        /// speakers.
        /// </summary>
        /// <param name="room">The configured topology.</param>
        public void setVirtualSpeakerRoom(VirtualSpeakerRoom room)
        {
            // sanity check
            if (room == null)
                return;

            // A null room is ignored and the previous room kept, so this method cannot clear it.
            // Only a room that has no layout yet is arranged, so dragged, stored and loaded
            // positions are kept.
            this.room = room;

            // auto-arrange speakers
            if (!room.IsLayouted)
                autoArrangeSpeakers();

            Invalidate();
            Update();
        }

        /// <summary>
        /// Tries to locate the speaker the user clicked on, in case of overlap it returns the topmost speaker.
        /// </summary>
        /// <param name="x">X-axis mouse click position.</param>
        /// <param name="y">Y-axis mouse click position.</param>
        /// <returns>Returns the topmost speaker that was clicked at, if none, it returns null.</returns>
        private VirtualSpeaker findSpeaker(int x, int y)
        {
            // abort if no room is present
            if (room == null)
                return null;

            // check if point is inside
            foreach (VirtualSpeaker spk in room.getAllElements())
            {
                // The first element in getAllElements order whose SPEAKER_SIZE square holds the
                // point wins, so that order decides which of overlapping elements is picked.
                if (spk.pointInside(x, y, SPEAKER_SIZE, SPEAKER_SIZE))
                    return spk;
            }

            // otherwise return here
            return null;
        }

        /// <summary>
        /// This method is invoked when the user presses the mouse down button
        /// over the GUI.
        /// </summary>
        /// <param name="sender">The object that invoked the method.</param>
        /// <param name="e">Contains event arguments for repainting etc.</param>
        private void SpeakerLayout_MouseDown(object sender, MouseEventArgs e)
        {
            // if any button other than the left one is pressed drop out
            if (e.Button != MouseButtons.Left)
            {
                // Other buttons neither start nor end a drag here.
                return;
            }

            VirtualSpeaker speaker = findSpeaker(e.X, e.Y);

            if (speaker != null)
            {
                // The press point is kept unsnapped, and MouseMove snaps it before use for
                // grid-bound elements.
                lastPosition = new Vector2D(e.X, e.Y);
                dragging = true;
                dragSpeaker = speaker;
            }
        }

        /// <summary>
        /// Converts from screen coordinates to grid coordinates.
        /// </summary>
        /// <param name="x">Screen coordinates.</param>
        /// <returns>The new grid coordinates rounded to the nearest grid point.</returns>
        private Vector2D snapToGrid(Vector2D x)
        {
            // divide
            x /= 10.0;

            // offset
            x += new Vector2D(0.5, 0.5);

            // find nearest integer coordinate
            x = new Vector2D(Math.Truncate(x.X), Math.Truncate(x.Y));

            // return grid coordinates
            x *= 10.0;
            // Rounds to the nearest multiple of 10 for non-negative values: (23, 37) becomes (2.8,
            // 4.2), truncates to (2, 4) and returns (20, 40). Truncate rounds toward zero, so -6
            // maps to 0 rather than -10.
            return x;
        }

        /// <summary>
        /// Called by the framework when the user is dragging a speaker in the GUI.
        /// Moves the speaker according to the mouse movement.
        /// </summary>
        /// <param name="sender">The control the eventhandler was attached to.</param>
        /// <param name="e">The arguments to the event, allow retrieval of mouse position.</param>
        private void SpeakerLayout_MouseMove(object sender, MouseEventArgs e)
        {
            // MouseDown sets dragging and dragSpeaker together, and only after findSpeaker found
            // an element, which requires a room.
            if (dragging && (dragSpeaker != null))
            {
                // reset volume of all speakers for next calculation
                room.calculateVolumesProjection(); // need this also if we move the dragSpeaker instead of user

                // confine movement to the control
                Cursor.Clip = RectangleToScreen(new Rectangle(Point.Empty, ClientSize)); 

                // convert mouse position to Vector2D type
                Vector2D currentPos = new Vector2D(e.X, e.Y);

                // confine movement to the grid (only for speakers, not for user)
                if (dragSpeaker.speakerNumber != -1)
                {
                    // Snapping both ends makes the delta a multiple of 10, so grid-bound elements
                    // move in whole grid steps. Elements with speakerNumber -1 move freely and
                    // raise no event.
                    currentPos = snapToGrid(currentPos);
                    lastPosition = snapToGrid(lastPosition);
                }

                // compute position of speaker relative to where we started dragging it
                dragSpeaker.Position += (currentPos - lastPosition);

                // only for speakers
                if (dragSpeaker.speakerNumber != -1)
                    dragSpeaker.Position = snapToGrid(dragSpeaker.Position);

                // store last position
                lastPosition = currentPos;

                // invoke on speaker position changed event
                if ((dragSpeaker.speakerNumber != -1) && (OnSpeakerPositionChanged != null))
                {
                    // Raised on every mouse move during a drag rather than once on release, and
                    // before the repaint.
                    OnSpeakerPositionChanged(dragSpeaker);
                }

                // redraw window
                Invalidate();
                Update();
            }
        }

        /// <summary>
        /// Called by the framework when the mouse button is released to stop dragging the speaker
        /// in the arrangement view.
        /// </summary>
        /// <param name="sender">The control the eventhandler was attached to.</param>
        /// <param name="e">The arguments to the event, allow retrieval of mouse position.</param>
        private void SpeakerLayout_MouseUp(object sender, MouseEventArgs e)
        {   
            // The volumes follow where the speaker was dropped.
            if (dragging && room != null)
                room.calculateVolumesProjection();
            // Any button release ends the drag. dragSpeaker keeps its last value but is ignored
            // while dragging is false.
            dragging = false;

            // allow mouse movement over the whole screen again
            Cursor.Clip = Rectangle.Empty; 
        }
    }
}
