namespace MultichannelAsioRenderer.GUI
{
    using NAudio.Wave;
    using System.Windows.Forms;

    /// <summary>
    /// GUI element to show the positions of speakers in the configured virtual speaker topology.
    /// In addition, the speakers can be moved around arbitrarily with the mouse.
    /// </summary>
    public partial class SpeakerLayout
    {
        /// <summary>
        /// Called when a speaker has been moved with the mouse.
        /// </summary>
        /// <param name="sender">The object the new position belongs to.</param>
        public delegate void SpeakerPositionChanged(object sender);

        /// <summary>
        /// Event to register against to be notified when a speaker has been moved
        /// </summary>
        public event SpeakerPositionChanged OnSpeakerPositionChanged;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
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
