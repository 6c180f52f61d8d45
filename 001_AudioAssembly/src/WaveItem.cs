/*
 * A sound player item for the ecology editor. It wraps one FlatSoundController from SoundEngine
 * and keeps its loop, mute and play state in the images shown on picture boxes. Volume, pan,
 * frequency and position changes flow from MagnitudeBar Updated events into the controller.
 * Sockets push outside values into those bars or start and stop playback, and two hooks publish
 * the play state and position. Every change of sound goes through the Audio setter, which enables
 * the controls and calls UpdateState. ToXML and FromXML save and restore the file path and control
 * values as named attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Xml;
using GameSound;
using SysTimer = System.Timers;

using CambienceEcology;
using CambienceEcology.Controls;
using SystemUtilities;

namespace AudioAssembly
{
    /// <summary>
    /// Mute, loop and play state are read back by comparing a picture box's Image against the
    /// fields below. Those images therefore double as the item's state flags.
    /// </summary>
    public class WaveItem : EcologyItem, IAudioItem, IMutableItem
    {
        #region Declarations
        // The FlatSoundController that will manage the audio for this item, and the individual images for each state of the item.
        private FlatSoundController audio = null;
        /// <summary>
        /// The comparisons use reference equality, so state is only recognised while the boxes hold
        /// these exact instances; loading a fresh Image from the same resource would not match.
        /// </summary>
        private Image iPlay = null, iPause = null, iLoop = null, iOneshot = null, iUnmute = null, iMute = null;

        /// <summary>
        /// Static, so every WaveItem shares this one dialog instance.
        /// </summary>
        private static OpenFileDialog ofdOpenMedia = new OpenFileDialog();

        // Trigger - True when the start hook enters "true" mode.  Used to change the sound state only at the moment when the hook goes true.
        private bool trigger = false;

        private System.ComponentModel.IContainer components = null;
        private MagnitudeBar mbVolume;
        private MagnitudeBar mbPosition;
        /// <summary>
        /// Runs on the UI thread because its SynchronizingObject is this control. UpdateState
        /// switches it on only while the sound is playing.
        /// </summary>
        private SysTimer.Timer tmrUpdatePos;
        private MagnitudeBar mbPan;
        private MagnitudeBar mbFreq;
        private System.Windows.Forms.Panel panel1;
        private TextBox txtSongFile;
        private PictureBox pbLoop;
        private PictureBox pbStop;
        private PictureBox pbPlay;
        private PictureBox pbMute;
        private ComboBox cmbFade;
        #endregion

        #region Constructors/Destructors
        public WaveItem()
        {
            InitializeComponent();

            // Set up its images
            Icon = Image.FromStream(GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.sound_small.gif"));
            this.iPlay = Image.FromStream(GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.play.gif"));
            this.iPause = Image.FromStream(GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.pause.gif"));
            this.iLoop = Image.FromStream(GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.loop.gif"));
            this.iOneshot = Image.FromStream(GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.oneshot.gif"));
            // Loaded from the same resource as Icon, but as a separate instance, so the mute test
            // compares against this object alone.
            this.iUnmute = Image.FromStream(GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.sound_small.gif"));
            this.iMute = Image.FromStream(GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.mute_small.gif"));
            pbStop.Image = Image.FromStream(GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.stop.gif"));
        
            // Set up default images
            pbPlay.Image = this.iPlay;
            pbLoop.Image = this.iLoop;
            pbMute.Image = this.iUnmute;

            // Set default fading speed
            cmbFade.SelectedIndex = 1;
            
            // Set up hooks
            AddHook(new ItemHook(new ScaledValue(null, 0, 1, 0, 0)), panel1.Top + pbPlay.Top);
            // The position hook starts from the bar's ScaleData. Later position values are pushed
            // to it by the timer and by socket 1.
            AddHook(new ItemHook(mbPosition.ScaleData), mbPosition.Top + 10);

            // Set up sockets
            AddSocket(new ItemSocket(), panel1.Top + pbPlay.Top, (ItemHook)Hooks[0]);
            // These sockets are added in the same order as the cases in Socket_NotifyUpdate: play
            // trigger, position, volume, pan, frequency. Only the first two are paired with a
            // hook.
            AddSocket(new ItemSocket(), mbPosition.Top + 10, (ItemHook)Hooks[1]);
            AddSocket(new ItemSocket(), mbVolume.Top + 10, null);
            AddSocket(new ItemSocket(), mbPan.Top + 10, null);
            AddSocket(new ItemSocket(), mbFreq.Top + 10, null);

            // Replaces the designer's -10000 floor, so the volume bar bottoms out at -5000, the
            // level Mute fades to. Rescaled socket input then maps onto -5000..0.
            mbVolume.Minimum = -5000;

            // Closing stops the timer and any playback before Dispose releases the controller.
            this.Closed += new EventHandler(WaveItem_Closed);

            // AudioPlug.Items is shared by all items; Dispose takes the same lock to remove this
            // one.
            lock (AudioPlug.Items)
            {
                AudioPlug.Items.Add(this);                
            } // lock
        }
 
        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            lock (AudioPlug.Items)
            {
                // Removed from the shared list before the controller is released.
                AudioPlug.Items.Remove(this);                
            } // lock
            
            if (this.Audio != null)
            {
                try
                {
                    // A failing Recycle is only logged, so disposal still reaches the component
                    // and base cleanup.
                    this.Audio.Recycle();
                }
                catch (Exception ex)
                {
                    EventLogger.Log(ex.Message);
                }
                // Goes through the Audio setter, which resets the file text, disables the controls
                // and refreshes state.
                this.Audio = null;
            }
            if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.mbVolume = new CambienceEcology.Controls.MagnitudeBar();
            this.mbPosition = new CambienceEcology.Controls.MagnitudeBar();
            this.tmrUpdatePos = new System.Timers.Timer();
            this.mbPan = new CambienceEcology.Controls.MagnitudeBar();
            this.mbFreq = new CambienceEcology.Controls.MagnitudeBar();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cmbFade = new System.Windows.Forms.ComboBox();
            this.pbMute = new System.Windows.Forms.PictureBox();
            this.pbLoop = new System.Windows.Forms.PictureBox();
            this.pbStop = new System.Windows.Forms.PictureBox();
            this.pbPlay = new System.Windows.Forms.PictureBox();
            this.txtSongFile = new System.Windows.Forms.TextBox();
            this.pnlTitlebar.SuspendLayout();
            this.pnlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tmrUpdatePos)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblCaption
            // 
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(152, 24);
            this.lblCaption.Text = "Wave";
            this.toolTip.SetToolTip(this.lblCaption, "Click and drag the titlebar of this item to move it in the ecology.");
            // 
            // pbIcon
            // 
            this.pbIcon.Name = "pbIcon";
            this.toolTip.SetToolTip(this.pbIcon, "Click and drag the titlebar of this item to move it in the ecology.");
            // 
            // pnlTitlebar
            // 
            this.pnlTitlebar.Name = "pnlTitlebar";
            this.pnlTitlebar.Size = new System.Drawing.Size(174, 24);
            this.toolTip.SetToolTip(this.pnlTitlebar, "Click and drag the titlebar of this item to move it in the ecology.");
            // 
            // pnlMain
            // 
            this.pnlMain.AllowDrop = true;
            this.pnlMain.Controls.Add(this.mbFreq);
            this.pnlMain.Controls.Add(this.mbPan);
            this.pnlMain.Controls.Add(this.mbPosition);
            this.pnlMain.Controls.Add(this.mbVolume);
            this.pnlMain.Controls.Add(this.panel1);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(176, 192);
            this.pnlMain.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
            this.pnlMain.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
            this.pnlMain.Controls.SetChildIndex(this.panel1, 0);
            this.pnlMain.Controls.SetChildIndex(this.mbVolume, 0);
            this.pnlMain.Controls.SetChildIndex(this.mbPosition, 0);
            this.pnlMain.Controls.SetChildIndex(this.mbPan, 0);
            this.pnlMain.Controls.SetChildIndex(this.mbFreq, 0);
            this.pnlMain.Controls.SetChildIndex(this.pnlTitlebar, 0);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(157, 4);
            this.btnClose.Name = "btnClose";
            this.toolTip.SetToolTip(this.btnClose, "Close Button - Click here to remove this item.");
            // 
            // btnHide
            // 
            this.btnHide.Location = new System.Drawing.Point(141, 4);
            this.btnHide.Name = "btnHide";
            this.toolTip.SetToolTip(this.btnHide, "Minimize Button - Click here to minimize this item.");
            // 
            // mbVolume
            // 
            this.mbVolume.AllowClick = true;
            this.mbVolume.AllowDrop = true;
            this.mbVolume.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mbVolume.BarBackColor = System.Drawing.SystemColors.ControlDark;
            this.mbVolume.BarForeColor = System.Drawing.Color.Lime;
            this.mbVolume.Caption = "Volume";
            this.mbVolume.CenterIndicator = false;
            this.mbVolume.CenterIndicatorColor = System.Drawing.Color.Black;
            this.mbVolume.DecimalSnap = -1;
            this.mbVolume.Default = 0;
            this.mbVolume.Enabled = false;
            this.mbVolume.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.mbVolume.HilightBackBar = false;
            this.mbVolume.HilightCenterIndicator = true;
            this.mbVolume.HilightForeBar = true;
            this.mbVolume.Location = new System.Drawing.Point(8, 112);
            this.mbVolume.Maximum = 0;
            this.mbVolume.Minimum = -10000;
            this.mbVolume.Name = "mbVolume";
            this.mbVolume.Origin = -10000;
            this.mbVolume.Size = new System.Drawing.Size(160, 24);
            this.mbVolume.TabIndex = 4;
            this.toolTip.SetToolTip(this.mbVolume, "The volume of sound playback.");
            this.mbVolume.Value = 0;
            this.mbVolume.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
            this.mbVolume.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
            this.mbVolume.Updated += mbVolume_Updated;
            // 
            // mbPosition
            // 
            this.mbPosition.AllowClick = true;
            this.mbPosition.AllowDrop = true;
            this.mbPosition.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mbPosition.BarBackColor = System.Drawing.SystemColors.ControlDark;
            this.mbPosition.BarForeColor = System.Drawing.Color.Aqua;
            this.mbPosition.Caption = "Play Position";
            this.mbPosition.CenterIndicator = true;
            this.mbPosition.CenterIndicatorColor = System.Drawing.Color.Black;
            this.mbPosition.DecimalSnap = 0;
            this.mbPosition.Default = 0;
            this.mbPosition.Enabled = false;
            this.mbPosition.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.mbPosition.HilightBackBar = false;
            this.mbPosition.HilightCenterIndicator = true;
            this.mbPosition.HilightForeBar = true;
            this.mbPosition.Location = new System.Drawing.Point(8, 88);
            this.mbPosition.Maximum = 1;
            this.mbPosition.Minimum = 0;
            this.mbPosition.Name = "mbPosition";
            this.mbPosition.Origin = 0;
            this.mbPosition.Size = new System.Drawing.Size(160, 24);
            this.mbPosition.TabIndex = 11;
            this.toolTip.SetToolTip(this.mbPosition, "The current playback position in the sound file.");
            this.mbPosition.Value = 0;
            this.mbPosition.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
            this.mbPosition.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
            this.mbPosition.Updated += mbPosition_Updated;
            // 
            // tmrUpdatePos
            // 
            this.tmrUpdatePos.SynchronizingObject = this;
            this.tmrUpdatePos.Elapsed += new System.Timers.ElapsedEventHandler(this.tmrUpdatePos_Elapsed);
            // 
            // mbPan
            // 
            this.mbPan.AllowClick = true;
            this.mbPan.AllowDrop = true;
            this.mbPan.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mbPan.BarBackColor = System.Drawing.Color.Red;
            this.mbPan.BarForeColor = System.Drawing.Color.Blue;
            this.mbPan.Caption = "Left/Right Pan";
            this.mbPan.CenterIndicator = true;
            this.mbPan.CenterIndicatorColor = System.Drawing.Color.Black;
            this.mbPan.DecimalSnap = 0;
            this.mbPan.Default = 0;
            this.mbPan.Enabled = false;
            this.mbPan.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.mbPan.HilightBackBar = true;
            this.mbPan.HilightCenterIndicator = true;
            this.mbPan.HilightForeBar = true;
            this.mbPan.Location = new System.Drawing.Point(8, 136);
            this.mbPan.Maximum = 10000;
            this.mbPan.Minimum = -10000;
            this.mbPan.Name = "mbPan";
            this.mbPan.Origin = -10000;
            this.mbPan.Size = new System.Drawing.Size(160, 24);
            this.mbPan.TabIndex = 13;
            this.toolTip.SetToolTip(this.mbPan, "The Left/Right pan of the sound.  Works with MONO sounds only.");
            this.mbPan.Value = 0;
            this.mbPan.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
            this.mbPan.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
            this.mbPan.Updated += mbPan_Updated;
            // 
            // mbFreq
            // 
            this.mbFreq.AllowClick = true;
            this.mbFreq.AllowDrop = true;
            this.mbFreq.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mbFreq.BarBackColor = System.Drawing.SystemColors.ControlDark;
            this.mbFreq.BarForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
            this.mbFreq.Caption = "Playback Frequency";
            this.mbFreq.CenterIndicator = false;
            this.mbFreq.CenterIndicatorColor = System.Drawing.Color.Black;
            this.mbFreq.DecimalSnap = -1;
            this.mbFreq.Default = 0;
            this.mbFreq.Enabled = false;
            this.mbFreq.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.mbFreq.HilightBackBar = false;
            this.mbFreq.HilightCenterIndicator = true;
            this.mbFreq.HilightForeBar = true;
            this.mbFreq.Location = new System.Drawing.Point(8, 160);
            this.mbFreq.Maximum = 1;
            this.mbFreq.Minimum = 0;
            this.mbFreq.Name = "mbFreq";
            this.mbFreq.Origin = 0;
            this.mbFreq.Size = new System.Drawing.Size(160, 24);
            this.mbFreq.TabIndex = 15;
            this.toolTip.SetToolTip(this.mbFreq, "The playback frequency of the sound.  Right click to reset to default.");
            this.mbFreq.Value = 0;
            this.mbFreq.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
            this.mbFreq.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
            this.mbFreq.Updated += mbFreq_Updated;
            // 
            // panel1
            // 
            this.panel1.AllowDrop = true;
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panel1.Controls.Add(this.cmbFade);
            this.panel1.Controls.Add(this.pbMute);
            this.panel1.Controls.Add(this.pbLoop);
            this.panel1.Controls.Add(this.pbStop);
            this.panel1.Controls.Add(this.pbPlay);
            this.panel1.Controls.Add(this.txtSongFile);
            this.panel1.Location = new System.Drawing.Point(0, 24);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(176, 56);
            this.panel1.TabIndex = 16;
            this.panel1.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
            this.panel1.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
            // 
            // cmbFade
            // 
            this.cmbFade.AllowDrop = true;
            this.cmbFade.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbFade.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFade.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbFade.Items.AddRange(new object[] {
            "Instant",
            "Faster",
            "Fast",
            "Default",
            "Slow",
            "Slower",
            "Slowest"});
            this.cmbFade.Location = new System.Drawing.Point(56, 32);
            this.cmbFade.Name = "cmbFade";
            this.cmbFade.Size = new System.Drawing.Size(64, 20);
            this.cmbFade.TabIndex = 28;
            this.toolTip.SetToolTip(this.cmbFade, "Fade Speed - Affects fade-in and fade-out when playback is started or stopped.");
            this.cmbFade.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
            this.cmbFade.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
            // 
            // pbMute
            // 
            this.pbMute.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pbMute.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbMute.Location = new System.Drawing.Point(126, 32);
            this.pbMute.Name = "pbMute";
            this.pbMute.Size = new System.Drawing.Size(18, 18);
            this.pbMute.TabIndex = 25;
            this.pbMute.TabStop = false;
            this.toolTip.SetToolTip(this.pbMute, "Mute Button - Click here to toggle muting the sound.");
            this.pbMute.Click += new System.EventHandler(this.pbMute_Click);
            // 
            // pbLoop
            // 
            this.pbLoop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pbLoop.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbLoop.Location = new System.Drawing.Point(150, 32);
            this.pbLoop.Name = "pbLoop";
            this.pbLoop.Size = new System.Drawing.Size(18, 18);
            this.pbLoop.TabIndex = 24;
            this.pbLoop.TabStop = false;
            this.toolTip.SetToolTip(this.pbLoop, "Loop Button - Click here to toggle loop/one-shot playback.");
            this.pbLoop.Click += new System.EventHandler(this.pbLoop_Click);
            // 
            // pbStop
            // 
            this.pbStop.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbStop.Location = new System.Drawing.Point(32, 32);
            this.pbStop.Name = "pbStop";
            this.pbStop.Size = new System.Drawing.Size(18, 18);
            this.pbStop.TabIndex = 23;
            this.pbStop.TabStop = false;
            this.toolTip.SetToolTip(this.pbStop, "Stop Button - Click to stop playback.");
            this.pbStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // pbPlay
            // 
            this.pbPlay.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbPlay.Location = new System.Drawing.Point(8, 32);
            this.pbPlay.Name = "pbPlay";
            this.pbPlay.Size = new System.Drawing.Size(18, 18);
            this.pbPlay.TabIndex = 22;
            this.pbPlay.TabStop = false;
            this.toolTip.SetToolTip(this.pbPlay, "Play/Pause Button - Click to begin/pause playback.");
            this.pbPlay.Click += new System.EventHandler(this.btnPlay_Click);
            // 
            // txtSongFile
            // 
            this.txtSongFile.AllowDrop = true;
            this.txtSongFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSongFile.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSongFile.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.txtSongFile.Location = new System.Drawing.Point(8, 8);
            this.txtSongFile.Name = "txtSongFile";
            this.txtSongFile.ReadOnly = true;
            this.txtSongFile.Size = new System.Drawing.Size(160, 20);
            this.txtSongFile.TabIndex = 18;
            this.txtSongFile.Text = "(no file)";
            this.toolTip.SetToolTip(this.txtSongFile, "Name of the sound file.  Double click to replace with a different file.");
            this.txtSongFile.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
            this.txtSongFile.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
            this.txtSongFile.DoubleClick += new System.EventHandler(this.txtSongFile_DoubleClick);
            // 
            // WaveItem
            // 
            this.Caption = "Wave";
            this.Name = "WaveItem";
            this.Size = new System.Drawing.Size(176, 192);
            this.pnlTitlebar.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tmrUpdatePos)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		#region Properties
        public String AudioFile
        {
            get
            {
                // An empty string means no sound is loaded.
                if (this.Audio == null) return "";
                return this.Audio.File.FullName;
            }
            set
            {
                if (this.Audio != null)
                {
                    // The old controller is recycled before the new file loads.
                    this.Audio.Recycle();
                    this.Audio = null;
                }
                try
                {
                    Audio = SoundEngine.Instance.GetSound(value);
                    // Looping follows the loop button image, so the user's choice survives a file
                    // change. Volume is not applied here, unlike in ReplaceSound.
                    Audio.Loop = (pbLoop.Image == iLoop);
                }
                catch (Exception)
                {
                    // On a bad file the item is left empty, with its controls disabled by the
                    // Audio setter, and the user is told.
                    Audio = null;
                    MessageBox.Show(this, "Cambience was unable to open " + value + "\nThe file was not a valid audio format, or was corrupt.", "Error Loading Audio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Returns the FlatSoundController that is managing this item's audio.
        /// </summary>
        private FlatSoundController Audio
        {
            get {return audio;}
            set 
            {
                // The text is reset to "(no file)" first; a non-null value overwrites it again
                // below.
                if (audio != null)
                {
                    this.txtSongFile.Text = "(no file)";
                    audio = null;					
                }
                audio = value;
                if (audio != null)
                {
                    this.txtSongFile.Text = audio.File.Name;
                    this.mbPosition.SetBar(audio.Duration - 1, 0, 0, 0, audio.PlayPosition);
                    // The frequency bar is rebuilt around the file's own rate, from half to double
                    // it. For example, 22050 gives bounds 11025 and 44100, with 22050 as the
                    // current value.
                    this.mbFreq.SetBar(audio.Frequency * 2, audio.Frequency / 2, 0, audio.Frequency, audio.Frequency);
                    // Lets one-shot playback refresh the play button when the sound ends.
                    this.audio.FinishedPlaying += new EventHandler(audio_FinishedPlaying);
                    pbPlay.Enabled = true;
                    pbStop.Enabled = true;
                    pbLoop.Enabled = true;
                    mbPosition.Enabled = true;
                    mbVolume.Enabled = true;
                    // Pan stays disabled for stereo files; only mono sounds can be panned.
                    if (audio.IsMono) mbPan.Enabled = true;
                    mbFreq.Enabled = true;
                }
                else
                {
                    pbPlay.Enabled = false;
                    pbStop.Enabled = false;
                    pbLoop.Enabled = false;
                    mbPosition.Enabled = false;
                    mbVolume.Enabled = false;
                    mbPan.Enabled = false;
                    mbFreq.Enabled = false;
                }
                // Runs for both branches so images and the timer match the new controller, or its
                // absence.
                this.UpdateState();
            }
        }
        public bool Mute
        {
            get
            {
                // Mute state is simply whether the mute image is showing.
                return (this.pbMute.Image == this.iMute);
            }
            set
            {
                // Acts only on a real change, so setting the same value twice starts no second
                // fade.
                if (this.Mute != value)
                {
                    if (value)
                    {
                        pbMute.Image = iMute;
                        // Fades down to the same -5000 floor as the volume bar, at Default speed
                        // rather than the chosen fade speed.
                        if (this.audio != null) this.audio.FadeTo(-5000, SoundAlterSpeed.Default);
                    }
                    else
                    {
                        this.pbMute.Image = this.iUnmute;
                        // Unmuting fades back to whatever the volume bar holds. The bar keeps
                        // moving while muted even though the audio does not follow it.
                        if (this.audio != null) this.audio.FadeTo((int)this.mbVolume.Value, SoundAlterSpeed.Default);
                    }
                }
            }
        }
        public SoundAlterSpeed FadeSpeed
        {
            get
            {
                // The combo text is parsed case-insensitively, so every entry in cmbFade must name
                // a SoundAlterSpeed member or Enum.Parse throws.
                return (SoundAlterSpeed)Enum.Parse(typeof(SoundAlterSpeed), this.cmbFade.SelectedItem.ToString(), true);
            }
            set
            {
                // Selects the entry whose text equals the enum name, the reverse of the getter.
                this.cmbFade.SelectedItem = value.ToString();
            }
        }
		#endregion

		#region Methods
        /// <summary>
        /// Brings the play and loop images, the position timer and the position scale in line with
        /// the controller. It is called after every change of playback.
        /// </summary>
        private void UpdateState()
		{
			if (Audio == null)
			{ // No file assigned
				// With no sound both buttons fall back to their default images, so a later load
				// starts in loop mode.
				pbPlay.Image = iPlay;
                this.pbLoop.Image = iLoop;
			}
			else 
			{ // We have a file assigned
                // Set up play/pause button
				if ((Audio.IsPaused()) || (!Audio.IsPlaying()))
				{ // We're paused or stopped
					// Paused and stopped look the same on the button: both show Play.
					pbPlay.Image = iPlay;
                    tmrUpdatePos.Enabled = false;		// No point in updating the position bar if the sound isn't moving.
				}
				else if (Audio.IsPlaying())
				{ // We're playing
					pbPlay.Image = iPause;
                    tmrUpdatePos.Enabled = true;		// Update the position bar when the media is playing.
				}

                // Set up loop/playonce button
                pbLoop.Image = Audio.Loop ? iLoop : iOneshot;

                // The position hook's scale is rebuilt on every state refresh so its range follows
                // the current file's duration. The existing Source is kept so any link through it
                // survives. The last position is Duration - 1, as in the Audio setter.
                this.mbPosition.ScaleData = new ScaledValue(this.mbPosition.ScaleData.Source, 0, Audio.Duration - 1, 0, Audio.PlayPosition);
			}
		}
        /// <summary>
        /// Asks for a wave file to stand in for oldfile, which may be null. Returns true only if
        /// the user accepts a file and it loads.
        /// </summary>
        private bool ReplaceSound(FileInfo oldfile)
        {
            // A fresh dialog is built here, unlike the static one, so the title and folder apply
            // only to this call.
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Wave Files (*.wav)|*.wav";
            // With no sound loaded there is no old file, and the dialog opens as it is.
            if (oldfile != null)
            {
                ofd.Title = "Replace file \"" + oldfile.Name + "\"...";
                ofd.InitialDirectory = oldfile.DirectoryName;
            }
            // A load error in the string overload is not caught here; it propagates to the caller.
            if ((ofd.ShowDialog(this) == DialogResult.OK) && (ReplaceSound(ofd.FileName)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Loads newfile and hands it to the Audio setter, carrying over loop mode and volume. A
        /// load failure throws before the current sound is touched.
        /// </summary>
        private bool ReplaceSound(String newfile)
        {
            FlatSoundController newAudio = SoundEngine.Instance.GetSound(newfile);
            // Loop mode comes from the current sound if there is one, otherwise from the loop
            // button image.
            newAudio.Loop = (Audio != null) ? Audio.Loop : (pbLoop.Image == iLoop);
            // Stop the current audio, but only after we've loaded the new file, 
            // in case they reload the same file (stopping it would make the load fail!)
            if ((Audio != null) && Audio.IsPlaying())
            {
                // When the old sound is playing, the new one starts at -5000, the same level Mute
                // uses, and fades up to the volume bar, or stays there while muted. This way the
                // swap is heard as a fade-in and not a jump.
                newAudio.Volume = -5000;
                newAudio.Play();
                newAudio.FadeTo(Mute ? -5000 : (int)this.mbVolume.Value, FadeSpeed);
            }
            else
            {
                // When nothing is playing, the new sound is simply set to the current level, or to
                // the mute floor if muted.
                newAudio.Volume = Mute ? -5000 : (int)this.mbVolume.Value;
            }
            if (Audio != null) 
            {
                // The old sound is stopped and recycled only after the new one is ready, so both
                // may briefly sound during the fade-in.
                Audio.Stop();
                Audio.Recycle();
            }
            Audio = newAudio;
            // Any failure surfaces as an exception, so a return here is always true.
            return true;
        }
		private void txtSongFile_MouseDown(object sender, MouseEventArgs e)
		{
			if (ofdOpenMedia.ShowDialog() == DialogResult.OK)
			{
                AudioFile = ofdOpenMedia.FileName;
			}
		}
		private void cbLoop_CheckedChanged(object sender, EventArgs e)
		{
			Audio.Loop = (pbLoop.Image == iLoop);
		}
		/// <summary>
		/// Cycles paused to playing, playing to paused, and stopped to playing.
		/// </summary>
		private void btnPlay_Click(object sender, EventArgs e)
		{
            // Update the media.
            if (Audio.IsPaused()) Audio.Unpause();
            else if (Audio.IsPlaying()) Audio.Pause();
			else Audio.Play();

			// The hook value is read from the refreshed image, so it matches the state after this
			// click: 1 while playing, 0 otherwise.
			UpdateState();
            if (pbPlay.Image == iPause)
            {
                ((ItemHook)Hooks[0]).DoNotify(new ScaledValue(null, 0, 1, 0, 1));
            }
            else
            {
                ((ItemHook)Hooks[0]).DoNotify(new ScaledValue(null, 0, 1, 0, 0));
            }
		}
		/// <summary>
		/// Stopping always reports 0 on the play hook.
		/// </summary>
		private void btnStop_Click(object sender, EventArgs e)
		{
			this.Audio.Stop();
            this.pbPlay.Enabled = true;
			UpdateState();
            ((ItemHook)Hooks[0]).DoNotify(new ScaledValue(null, 0, 1, 0, 0));
		}
        private void audio_FinishedPlaying(object sender, EventArgs e)
        {
            // A looping sound keeps running, so only a one-shot end needs a refresh.
            if (!Audio.Loop) UpdateState();
        }
		private void tmrUpdatePos_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
            // The sound may have been cleared while the timer ran; the timer then turns itself
            // off.
            if (Audio == null)
            {
                tmrUpdatePos.Enabled = false;
                return;
            }
            // Both bar maximum and value are divided by 100000 below, so the hook carries the same
            // ratio as the bar. For example, a value of 300000 on a maximum of 600000 is sent as 3
            // of 6.
            mbPosition.Value = Audio.PlayPosition;
            ((ItemHook)Hooks[1]).DoNotify(new ScaledValue(null, 0, mbPosition.Maximum / 100000, 0, mbPosition.Value / 100000));
        }
		private void pbLoop_Click(object sender, EventArgs e)
		{
            // The image is flipped first and then becomes the source for the controller's Loop
            // flag.
            this.pbLoop.Image = (pbLoop.Image == iLoop) ? iOneshot : iLoop;
            Audio.Loop = (pbLoop.Image == iLoop);
        }
        private void mbPosition_Updated(object sender, ScaledValue newdata)
        {
            // The bar's value is truncated to a whole position.
            if (Audio != null) Audio.PlayPosition = (int)newdata.Value;
        }
        private void mbVolume_Updated(object sender, ScaledValue newdata)
        {
            // Skipping while muted keeps the audio at the floor; unmuting later fades to the bar's
            // latest value.
            if (Mute) return;     // We're muted; don't change the actual volume.
            if (Audio != null)
            {
                this.Audio.FadeTo((int)newdata.Value, this.FadeSpeed);
            }
        }
        private void mbPan_Updated(object sender, ScaledValue newdata)
        {
            // Pan and frequency changes glide at the chosen fade speed rather than jumping.
            if (Audio != null) this.Audio.ShiftTo((int)newdata.Value, this.FadeSpeed);
        }
        private void mbFreq_Updated(object sender, ScaledValue newdata)
        {
            if (Audio != null) Audio.BendTo((int)newdata.Value, this.FadeSpeed);
        }
        private void WaveItem_Closed(object sender, EventArgs e)
        {
            // The timer is stopped first so no tick reads the sound during shutdown.
            this.tmrUpdatePos.Stop();
            if ((this.audio != null) && (this.audio.IsPlaying()))
            {
                this.audio.Stop();
            }
        }
        private void pbMute_Click(object sender, EventArgs e)
        {
            this.Mute = !this.Mute;
        }
        private void txtSongFile_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                // Passing null when nothing is loaded opens the dialog with no title or start
                // folder.
                ReplaceSound(this.audio != null ? this.audio.File : null);
            }
            catch (Exception ex)
            {
                // A load failure is logged and reported, and the current sound is kept.
                EventLogger.Log(ex.Message);
                MessageBox.Show(this, "An error occurred while loading the replacement sound.\n\nPlease ensure the sound is a valid wave file.", "Replacement Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }        
        }
		#endregion

        #region Serializable Methods
        /// <summary>
        /// Create a new XmlElement that contains the current state of the object.
        /// </summary>
        /// <param name="xDoc">Parent XmlDocument object</param>
        public override XmlElement ToXML(XmlDocument xDoc)
        {
            XmlAttribute attrib = null;

            // The base element carries the common item state; the attributes below are added to
            // it.
            XmlElement xContent = base.ToXML(xDoc);

            // "Audio File" attribute
            attrib = xDoc.CreateAttribute("", "audiofile", "");
            if (Audio != null)
            {
                // The path is escaped by EcologyManager; FromXML undoes this with UnescapePath.
                attrib.InnerText = (EcologyManager.EscapePath(this.Audio.File.FullName));
            }
            else
            {
                attrib.InnerText = "";
            }
            xContent.Attributes.Append(attrib);

            // "Loop" attribute
            attrib = xDoc.CreateAttribute("", "loop", "");
            // Loop is saved from the button image, so it is kept even when no file is loaded.
            attrib.InnerText = (pbLoop.Image == iLoop).ToString();
            xContent.Attributes.Append(attrib);

            // "Playing" attribute
            attrib = xDoc.CreateAttribute("", "playing", "");
            // With no sound, "playing" is written as False.
            if (Audio != null) attrib.InnerText = Audio.IsPlaying().ToString();
            else attrib.InnerText = false.ToString();
            xContent.Attributes.Append(attrib);

            // "Mute" attribute
            attrib = xDoc.CreateAttribute("", "mute", "");
            attrib.InnerText = this.Mute.ToString();
            xContent.Attributes.Append(attrib);

            // "Position" attribute
            attrib = xDoc.CreateAttribute("", "position", "");
            // Position, volume, pan and frequency are saved from the bars, not the controller, and
            // are restored to the bars in FromXML.
            attrib.InnerText = this.mbPosition.Value.ToString();
            xContent.Attributes.Append(attrib);

            // "Volume" attribute
            attrib = xDoc.CreateAttribute("", "volume", "");
            attrib.InnerText = this.mbVolume.Value.ToString();
            xContent.Attributes.Append(attrib);

            // "Pan" attribute
            attrib = xDoc.CreateAttribute("", "pan", "");
            attrib.InnerText = this.mbPan.Value.ToString();
            xContent.Attributes.Append(attrib);

            // "Frequency" attribute
            attrib = xDoc.CreateAttribute("", "frequency", "");
            attrib.InnerText = this.mbFreq.Value.ToString();
            xContent.Attributes.Append(attrib);

            // "Transition" attribute
            attrib = xDoc.CreateAttribute("", "transition", "");
            // Saved as the enum name, which FromXML matches against the combo entries.
            attrib.InnerText = this.FadeSpeed.ToString();
            xContent.Attributes.Append(attrib);

            return xContent;
        }
        /// <summary>
        /// Retrieve the state of the object from an XmlNode.
        /// </summary>
        /// <param name="xNode">XmlNode that contains object state data. 
        /// Preserve the structure of the node as created in ToXML.</param>
        public override void FromXML(XmlNode xNode)
        {
            // Any failure to load the sound, a missing audiofile attribute included, lands in the
            // catch below and leaves the item empty.
            base.FromXML(xNode);

            #region Audio Loading
            try
            {
                FileInfo file = new FileInfo(EcologyManager.UnescapePath(xNode.Attributes["audiofile"].InnerText));
                // A saved path that no longer exists prompts for a replacement; cancelling throws
                // into the same error path.
                if (file.Exists)
                {
                    // Loop is not set here; it is applied once the loop attribute has been read.
                    Audio = SoundEngine.Instance.GetSound(file.FullName);
                }
                else if (!ReplaceSound(file))
                {
                    throw new Exception("No replacement file was specified.");
                }
            }
            catch (Exception)
            {
                Audio = null;
                MessageBox.Show(this, "Cambience was unable to open " + xNode.Attributes["audiofile"].InnerText + "\nThe file was not a valid audio format, or was corrupt.", "Error Loading Audio", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            #endregion

            // Load settings
            this.pbLoop.Image = (bool.Parse(xNode.Attributes["loop"].InnerText)) ? (this.iLoop) : this.iOneshot;
            // The parses that follow run outside the try, so a missing or malformed attribute
            // propagates to the caller.
            if (Audio != null) Audio.Loop = (pbLoop.Image == iLoop);
            // Mute is restored before volume so that, when muted, mbVolume_Updated skips the fade
            // and the sound stays at the floor.
            this.Mute = bool.Parse(xNode.Attributes["mute"].InnerText);
            this.mbPosition.Value = double.Parse(xNode.Attributes["position"].InnerText);
            // TriggerUpdate raises the bar's Updated handler, pushing each restored value into the
            // controller.
            this.mbPosition.TriggerUpdate();
            this.mbVolume.Value = double.Parse(xNode.Attributes["volume"].InnerText);
            this.mbVolume.TriggerUpdate();
            this.mbPan.Value = double.Parse(xNode.Attributes["pan"].InnerText);
            this.mbPan.TriggerUpdate();
            this.mbFreq.Value = double.Parse(xNode.Attributes["frequency"].InnerText);
            this.mbFreq.TriggerUpdate();
            // The saved name is looked up among the combo entries to pick the fade speed.
            this.cmbFade.SelectedIndex = this.cmbFade.Items.IndexOf(xNode.Attributes["transition"].InnerText);

            // Resumes playback through the Play click path, so the play hook also reports 1.
            if (Audio != null && bool.Parse(xNode.Attributes["playing"].InnerText)) btnPlay_Click(null, new EventArgs());
        }
        #endregion

        #region Socket Methods
        protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
        {
            switch (index)
            {
                // Case 0 maps the input to playback. One-shot mode reacts to edges; loop mode
                // reacts to levels.
                case 0:
                    if (Audio == null) break;
                    if (!Audio.Loop)
                    { // We're set into playonce mode.
                        // Playback starts only when the input rises above its minimum while not
                        // armed and not already playing. For example, 0 then 1 starts it; holding
                        // 1 after the sound ends does not restart it; 0 then 1 again does.
                        if ((!trigger) && ((!Audio.IsPlaying())) && (newdata.Value > newdata.Minimum))
                        { // Start the sound playing
                            trigger = true;
                            Audio.Play();
                            UpdateState();
                        }
                        else if (newdata.Value == newdata.Minimum) trigger = false;
                    }
                    else
                    { // We're set into loop mode.
                        // In loop mode the input only pauses and unpauses; a stopped sound is not
                        // started from here.
                        if ((newdata.Value == newdata.Minimum) && (!Audio.IsPaused()))
                        { // Time to stop
                            Audio.Pause();
                        }
                        else if ((newdata.Value > newdata.Minimum) && (Audio.IsPaused()))
                        { // Time to start
                            Audio.Unpause();
                        }
                        UpdateState();
                    }
                    ((ItemHook)Hooks[0]).DoNotify(new ScaledValue(null, 0, 1, 0, (Audio.IsPlaying() ? 1 : 0)));
                    // After either mode, hook 0 reports the resulting state, 1 if playing and 0 if
                    // not.
                    break;
                case 1:
                    // The socket value is rescaled onto the bar's range and then fed back through
                    // the bar and the position hook.
                    this.mbPosition.Value = newdata.Rescale(mbPosition.Minimum, mbPosition.Maximum);
                    this.mbPosition.TriggerUpdate();
                    ((ItemHook)Hooks[1]).DoNotify(new ScaledValue(null, 0, mbPosition.Maximum / 100000, 0, mbPosition.Value / 100000));
                    break;
                case 2:
                    // For example, an input halfway along its range becomes -2500 on the -5000..0
                    // volume bar.
                    this.mbVolume.Value = newdata.Rescale(mbVolume.Minimum, mbVolume.Maximum);
                    this.mbVolume.TriggerUpdate();
                    break;
                case 3:
                    this.mbPan.Value = newdata.Rescale(mbPan.Minimum, mbPan.Maximum);
                    this.mbPan.TriggerUpdate();
                    break;
                case 4:
                    this.mbFreq.Value = newdata.Rescale(mbFreq.Minimum, mbFreq.Maximum);
                    this.mbFreq.TriggerUpdate();
                    break;
            }
        }
        #endregion

        // Handle drag/drop of sound files, in editing mode
        private void txtSongFile_DragEnter(object sender, DragEventArgs e)
        {
            // Check if they are clicking on an Item that implements IAudioItem
            if (e.Data.GetDataPresent("EcologyItem"))
            {
                // Get the EcologyItem
                IEcologyItem item = (IEcologyItem) e.Data.GetData("EcologyItem");
                // And if it's an IAudioItem, accept it
                if (item is IAudioItem)
                {
                    // Another item's file is accepted only if it is a wave file.
                    IAudioItem audioitem = (IAudioItem) item;
                    FileInfo file = new FileInfo(audioitem.AudioFile);
                    // The extension is lowercased and wrapped as "*ext;" and looked up in the
                    // list. ".WAV" becomes "*.wav;" and is found; ".mp3" or no extension is not.
                    if ("*.wav;".IndexOf("*" + file.Extension.ToLower() + ";") >= 0)
                    { // This is a supported file
                        e.Effect = e.AllowedEffect;
                        return;
                    }
                }
            }
            else if (e.Data.GetDataPresent("FileDrop"))
            {
                // A drop of several files is refused outright.
                if (((String[]) e.Data.GetData("FileDrop")).Length == 1)
                { // You're only allowed to drop one file at a time
                    FileInfo file = new FileInfo(((String[])e.Data.GetData("FileDrop"))[0]);
                    if ("*.wav;".IndexOf("*" + file.Extension.ToLower() + ";") >= 0)
                    { // This is a supported file
                        e.Effect = e.AllowedEffect;
                        return;
                    }
                }
            }
            // Anything not accepted above shows the no-drop cursor.
            e.Effect = DragDropEffects.None;
        }
        private void txtSongFile_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent("EcologyItem"))
                {
                    // Only IAudioItem sources pass DragEnter, which is what this cast relies on.
                    IAudioItem item = (IAudioItem) e.Data.GetData("EcologyItem");
                    ReplaceSound(item.AudioFile);
                }
                else if (e.Data.GetDataPresent("FileDrop"))
                {
                    // Only the first path is used; DragEnter admits single-file drops only.
                    ReplaceSound(((String[]) e.Data.GetData("FileDrop"))[0]);
                }
            }
            catch (Exception ex)
            {
                // A failed replacement keeps the current sound, logs the error and tells the user.
                EventLogger.Log(ex.Message);
                MessageBox.Show(this, "An error occurred while loading the replacement sound.\n\nPlease ensure the sound is a valid wave file.", "Replacement Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
