/*
 * Wraps a single wave file, loaded as a 3D sound controller from the shared sound engine, in an
 * ecology item with buttons, magnitude bars and six sockets for play, seek, volume, left/right and
 * front/back distance, and frequency. Loading or clearing a sound goes through the private Audio
 * property, which resizes the bars, enables or disables the controls and calls UpdateState to
 * resync the icons and the position timer. Bar changes reach the controller through the *_Updated
 * handlers. Socket input sets a bar's value and calls TriggerUpdate, so it takes the same path.
 * Two hooks publish the play state and the position. ToXML and FromXML save and restore the
 * settings as attributes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Timers;
using System.IO;
using System.Threading;

using GameSound;
using CambienceEcology;
using SystemUtilities;

namespace AudioAssembly
{
	/// <summary>
	/// Each instance adds itself to AudioPlug.Items in the constructor and removes itself in
	/// Dispose, both under a lock on that list.
	/// </summary>
	public class Wave3DItem : EcologyItem, IAudioItem, IMutableItem
	{
		/// <summary>
		/// Open file dialog for choosing sound files.
		/// </summary>
		static OpenFileDialog ofdOpenMedia = new System.Windows.Forms.OpenFileDialog();
		/// <summary>
		/// Null while no sound is loaded; code outside the constructor and Dispose changes it
		/// through the Audio property so the controls stay in step.
		/// </summary>
		private SpacialSoundController audio=null;
		/// <summary>
		/// These images also hold state: the loop flag is pbLoop.Image==iLoop, mute is
		/// pbMute.Image==iMute, and the pause icon means playing, all compared by reference, so
		/// only these exact instances may be assigned.
		/// </summary>
		private Image iPlay=null, iPause=null, iLoop=null, iOneshot=null,
					  iUnmute=null, iMute=null;
		private CambienceEcology.Controls.MagnitudeBar mbVolume;
		/// <summary>
		/// Edge latch for one-shot socket playback: set when a pulse starts the sound and cleared
		/// only when the input returns to its minimum, so a held-high input starts playback once.
		/// </summary>
		private bool trigger = false;
		/// <summary>
		/// SynchronizingObject is this control, so Elapsed runs on the UI thread; UpdateState
		/// enables it only while playing.
		/// </summary>
		private System.Timers.Timer tmrUpdatePos;
		private CambienceEcology.Controls.MagnitudeBar mbPosition;
		private System.Windows.Forms.Panel panel1;
		private CambienceEcology.Controls.MagnitudeBar mbPan;
		private CambienceEcology.Controls.MagnitudeBar mbFreq;
		private CambienceEcology.Controls.MagnitudeBar mbFade;
		private System.Windows.Forms.PictureBox pbLoop;
		private System.Windows.Forms.PictureBox pbStop;
		private System.Windows.Forms.PictureBox pbPlay;
		private System.Windows.Forms.TextBox txtSongFile;
		private System.Windows.Forms.PictureBox pbMute;
		private System.Windows.Forms.ComboBox cmbFade;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public Wave3DItem()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			Icon = Image.FromStream(GetType().Assembly.GetManifestResourceStream(GetType(),"images.sound_small.gif"));
			iPlay = Image.FromStream(GetType().Assembly.GetManifestResourceStream(GetType(),"images.play.gif"));
			iPause= Image.FromStream(GetType().Assembly.GetManifestResourceStream(GetType(),"images.pause.gif"));
			iLoop = Image.FromStream(GetType().Assembly.GetManifestResourceStream(GetType(),"images.loop.gif"));
			iOneshot = Image.FromStream(GetType().Assembly.GetManifestResourceStream(GetType(),"images.oneshot.gif"));
			iUnmute = Image.FromStream(GetType().Assembly.GetManifestResourceStream(GetType(),"images.sound_small.gif"));
			iMute = Image.FromStream(GetType().Assembly.GetManifestResourceStream(GetType(),"images.mute_small.gif"));

			pbStop.Image = Image.FromStream(GetType().Assembly.GetManifestResourceStream(GetType(),"images.stop.gif"));
			pbPlay.Image = this.iPlay;
			pbLoop.Image = iLoop;
			pbMute.Image=iUnmute;

			// Index 1 is "Faster"; FadeSpeed parses the selected text, so a selection must exist
			// before any fade is requested.
			cmbFade.SelectedIndex=1;

			// Add hook for playback state
			AddHook(new ItemHook(new ScaledValue(null, 0, 1, 0, 0)),
				panel1.Top+pbPlay.Top);

			// Add hooks for input
			AddHook(new ItemHook(mbPosition.ScaleData),
				mbPosition.Top + 10);

			// Socket order fixes the index in Socket_NotifyUpdate: 0 play, 1 seek, 2 volume, 3
			// pan, 4 fade, 5 frequency; the first two are paired with hooks 0 and 1.
			AddSocket(new ItemSocket(), panel1.Top+pbPlay.Top, (ItemHook)Hooks[0]);
			AddSocket(new ItemSocket(), mbPosition.Top + 10, (ItemHook)Hooks[1]);
			AddSocket(new ItemSocket(), mbVolume.Top + 10, null);
			AddSocket(new ItemSocket(), mbPan.Top + 10, null);
			AddSocket(new ItemSocket(), mbFade.Top + 10, null);
			AddSocket(new ItemSocket(), mbFreq.Top + 10, null);
		
			// Raises the designer minimum of -10000 to -5000, the same level used for muting and
			// for fade-in starts.
			mbVolume.Minimum = -5000;

			// Add close event handler
			Closed+=new EventHandler(WaveItem_Closed);

			// Add to audio list
			lock(AudioPlug.Items)
				AudioPlug.Items.Add(this);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Remove from audio list
			lock(AudioPlug.Items)
				AudioPlug.Items.Remove(this);

			// Need to recycle audio object
			if(audio!=null)
			{
				// The controller is recycled first; assigning null through the property then
				// resets the file text, disables the controls and runs UpdateState.
				audio.Recycle();
				Audio=null;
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
			this.mbFade = new CambienceEcology.Controls.MagnitudeBar();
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
			this.lblCaption.Text = "Wave3D";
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
			this.pnlMain.Controls.AddRange(new System.Windows.Forms.Control[] {
																				  this.mbFreq,
																				  this.mbFade,
																				  this.mbPan,
																				  this.mbPosition,
																				  this.mbVolume,
																				  this.panel1});
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(176, 216);
			this.pnlMain.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
			this.pnlMain.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
			this.pnlMain.Controls.SetChildIndex(this.panel1, 0);
			this.pnlMain.Controls.SetChildIndex(this.mbVolume, 0);
			this.pnlMain.Controls.SetChildIndex(this.mbPosition, 0);
			this.pnlMain.Controls.SetChildIndex(this.mbPan, 0);
			this.pnlMain.Controls.SetChildIndex(this.mbFade, 0);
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
			this.mbVolume.Updated += new CambienceEcology.UpdateHandler(this.mbVolume_Updated);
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
			this.mbPosition.Updated += new CambienceEcology.UpdateHandler(this.mbPosition_Updated);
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
			this.mbPan.Caption = "Left/Right Distance";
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
			this.mbPan.Maximum = 128;
			this.mbPan.Minimum = -128;
			this.mbPan.Name = "mbPan";
			this.mbPan.Origin = -128;
			this.mbPan.Size = new System.Drawing.Size(160, 24);
			this.mbPan.TabIndex = 13;
			this.toolTip.SetToolTip(this.mbPan, "The left/right distance from the listener in 3D space.  Right click to return to center.");
			this.mbPan.Value = 0;
			this.mbPan.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
			this.mbPan.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
			this.mbPan.Updated += new CambienceEcology.UpdateHandler(this.mbPan_Updated);
			// 
			// mbFade
			// 
			this.mbFade.AllowClick = true;
			this.mbFade.AllowDrop = true;
			this.mbFade.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.mbFade.BarBackColor = System.Drawing.Color.Yellow;
			this.mbFade.BarForeColor = System.Drawing.Color.Magenta;
			this.mbFade.Caption = "Back/Front Distance";
			this.mbFade.CenterIndicator = true;
			this.mbFade.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbFade.DecimalSnap = -1;
			this.mbFade.Default = 32;
			this.mbFade.Enabled = false;
			this.mbFade.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbFade.HilightBackBar = true;
			this.mbFade.HilightCenterIndicator = true;
			this.mbFade.HilightForeBar = true;
			this.mbFade.Location = new System.Drawing.Point(8, 160);
			this.mbFade.Maximum = 128;
			this.mbFade.Minimum = -128;
			this.mbFade.Name = "mbFade";
			this.mbFade.Origin = -128;
			this.mbFade.Size = new System.Drawing.Size(160, 24);
			this.mbFade.TabIndex = 14;
			this.toolTip.SetToolTip(this.mbFade, "The front/back distance from the listener in 3D space.  Right click to return to default.");
			this.mbFade.Value = 32;
			this.mbFade.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
			this.mbFade.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
			this.mbFade.Updated += new CambienceEcology.UpdateHandler(this.mbFade_Updated);
			// 
			// mbFreq
			// 
			this.mbFreq.AllowClick = true;
			this.mbFreq.AllowDrop = true;
			this.mbFreq.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.mbFreq.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbFreq.BarForeColor = System.Drawing.Color.FromArgb(255, 128, 0);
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
			this.mbFreq.Location = new System.Drawing.Point(8, 184);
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
			this.mbFreq.Updated += new CambienceEcology.UpdateHandler(this.mbFreq_Updated);
			// 
			// panel1
			// 
			this.panel1.AllowDrop = true;
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.BackColor = System.Drawing.SystemColors.ControlLight;
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.cmbFade,
																				 this.pbMute,
																				 this.pbLoop,
																				 this.pbStop,
																				 this.pbPlay,
																				 this.txtSongFile});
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
			this.cmbFade.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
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
			this.cmbFade.TabIndex = 27;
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
			this.pbMute.TabIndex = 26;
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
			// Wave3DItem
			// 
			this.Caption = "Wave3D";
			this.Name = "Wave3DItem";
			this.Size = new System.Drawing.Size(176, 216);
			this.pnlTitlebar.ResumeLayout(false);
			this.pnlMain.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.tmrUpdatePos)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Gets or sets the current file playing in the wave item.
		/// </summary>
		public string AudioFile
		{
			get
			{
				// An empty string means no sound is loaded; FromXML-style callers get FullName,
				// not the short name shown in the text box.
				if(Audio==null)
					return "";
				else
					return Audio.File.FullName;
			}
			set
			{
				// The old controller is recycled before loading, so a failed load leaves the item
				// empty rather than keeping the previous sound.
				if(Audio!=null)
				{
					Audio.Recycle();
					Audio=null;
				}

				try
				{
					Audio = (SpacialSoundController)SoundEngine.Instance.Get3DSound(value);
					// A new controller takes its loop flag from the loop icon.
					Audio.Loop=(pbLoop.Image==iLoop);
				}
				catch(Exception)
				{
					Audio=null;
					// Load errors are shown to the user and swallowed; the setter never rethrows.
					MessageBox.Show(this,"Cambience was unable to open "+value+"\nThe file was not a valid audio format, or was corrupt.","Error Loading Audio",MessageBoxButtons.OK, MessageBoxIcon.Error);
				}

			}
		}

		/// <summary>
		/// Gets or sets the audio file controlled by this item.
		/// </summary>
		private SpacialSoundController Audio
		{
			get{return audio;}
			set
			{
				// Replacing clears the file text first; the new controller's name is written below
				// if one is given.
				if(audio!=null)
				{
					this.txtSongFile.Text="(no file)";

					// Detach
					audio=null;
				}

				audio = value;

				if(audio!=null)
				{
					// Only the file name is shown; the full path stays on audio.File.
					this.txtSongFile.Text = audio.File.Name;

					// Scale and resize position bar to song's length
					mbPosition.SetBar(
						audio.Duration-1,
						0,
						0,
						0,
						audio.PlayPosition);

					// Limit frequency change
					mbFreq.SetBar(
						audio.Frequency*2,
						audio.Frequency/2,
						0,
						audio.Frequency,
						audio.Frequency);

					// Attach events
					audio.FinishedPlaying+=new EventHandler(audio_FinishedPlaying);

					// Enable controls
					pbPlay.Enabled=true;
					pbStop.Enabled=true;
					pbLoop.Enabled=true;
					mbPosition.Enabled=true;
					mbVolume.Enabled=true;
					// Distance bars are enabled only for mono sounds, and the current bar values
					// are pushed at once so the 3D position matches what the bars show.
					if(audio.IsMono)
					{
						mbPan.Enabled=true;
						mbFade.Enabled=true;
						audio.Set3DPosition((float)mbPan.Value,0,(float)mbFade.Value);
					}
					mbFreq.Enabled=true;
				}
				else
				{
					// Disable controls
					pbPlay.Enabled=false;
					pbStop.Enabled=false;
					pbLoop.Enabled=false;
					mbPosition.Enabled=false;
					mbVolume.Enabled=false;
					mbPan.Enabled=false;
					mbFade.Enabled=false;
					mbFreq.Enabled=false;
				}

				// Runs for both load and clear, resetting icons and the timer to the new
				// controller's state.
				UpdateState();
			}
		}

		/// <summary>
		/// Gets or sets if this audio item is muted.
		/// </summary>
		public bool Mute
		{
			get
			{
				return pbMute.Image==iMute;
			}
			set
			{
				// Early return avoids a redundant fade when the state does not change.
				if(Mute==value)
					return;

				if(value)
				{
					pbMute.Image=iMute;
					// Muting fades instantly to -5000, the volume bar's minimum; unmuting restores
					// the bar value, which may have changed while muted.
					if(Audio!=null) Audio.FadeTo(-5000,SoundAlterSpeed.Instant);
				}
				else
				{
					pbMute.Image=iUnmute;
					if(Audio!=null) Audio.FadeTo((int)mbVolume.Value,SoundAlterSpeed.Instant);
				}
			}
		}

		/// <summary>
		/// Gets or sets the speed at which to transition to new volume.
		/// </summary>
		public SoundAlterSpeed FadeSpeed
		{
			// Parses the selected entry case-insensitively, e.g. "Faster" becomes
			// SoundAlterSpeed.Faster; the setter works only for names that appear in the seven
			// combo entries.
			get{return (SoundAlterSpeed)Enum.Parse(typeof(SoundAlterSpeed),this.cmbFade.SelectedItem.ToString(), true);}
			set{this.cmbFade.SelectedItem = value.ToString();}
		} 

		/// <summary>
		/// Updates button states and timer with audio's status.
		/// </summary>
		private void UpdateState()
		{
			// With no sound the icons return to their defaults and the timer is left as it is.
			if(Audio==null)
			{
				// Disable stuff
				pbPlay.Image=iPlay;
				pbLoop.Image=iLoop;
				return;
			}
			else if(Audio.IsPaused() || !Audio.IsPlaying())
			{
				pbPlay.Image=iPlay;

				// Disable timer
				tmrUpdatePos.Enabled=false;
			}
			else if(Audio.IsPlaying())
			{
				pbPlay.Image=iPause;

				// Enable timer
				tmrUpdatePos.Enabled=true;
			}

			// Resyncs the loop icon from the controller, so the icon and the Loop flag cannot
			// drift apart.
			pbLoop.Image=Audio.Loop?iLoop:iOneshot;

			// ScaleData is rebuilt with the current duration and position but keeps the existing
			// Source, so hooks wired to it still see the same source. The last position is
			// Duration-1, as in the Audio setter.
			mbPosition.ScaleData = new ScaledValue(
				mbPosition.ScaleData.Source,
				0,
				Audio.Duration-1,
				0,
				Audio.PlayPosition);
		}

		/// <summary>
		/// Prompts the user to replace the specified file, and then uses the
		/// new file if one is selected.
		/// </summary>
		/// <param name="oldfile">The file to replace.</param>
		private bool ReplaceSound(FileInfo oldfile)
		{
			// A fresh dialog per call, limited to .wav files; the shared static dialog is used
			// only by txtSongFile_MouseDown.
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "Wave Files (*.wav)|*.wav";
			// With no sound loaded there is no old file, and the dialog opens as it is.
			if(oldfile!=null)
			{
				ofd.Title = "Replace file \"" + oldfile.Name + "\"...";
				ofd.InitialDirectory=oldfile.DirectoryName;
			}

			// Cancelling returns false, which FromXML turns into an exception and an error
			// message.
			if(ofd.ShowDialog(this)==DialogResult.OK)
				return ReplaceSound(ofd.FileName);
			
			return false;
		}

		/// <summary>
		/// Replaces the current sound data with the specified path.
		/// </summary>
		/// <param name="newfile">The path of the file to replace the audio with.</param>
		public bool ReplaceSound(string newfile)
		{
			// Load new song
			SpacialSoundController newaudio = (SpacialSoundController)SoundEngine.Instance.Get3DSound(newfile);
			// The loop flag is carried over from the current controller, or from the icon when
			// nothing is loaded.
			newaudio.Loop = Audio!=null ? Audio.Loop : (pbLoop.Image==iLoop);

			// Replicate status
			if(Audio!=null && Audio.IsPlaying())
			{
				// The replacement starts at -5000 and fades up to the slider volume, or stays
				// there while muted, so swapping files during playback fades in instead of jumping.
				newaudio.Volume = -5000;
				newaudio.Play();
				newaudio.FadeTo(Mute ? -5000 : (int)mbVolume.Value,FadeSpeed);
			}
			else
			{
				// When not playing, the volume is set directly with no fade, honouring mute.
				newaudio.Volume = Mute ? -5000 : (int)mbVolume.Value;
			}

			// Stop and remove
			if(Audio!=null)
			{
				// The old sound is stopped and recycled only after the new one has loaded, so a
				// failing Get3DSound call throws before anything changes.
				Audio.Stop();
				Audio.Recycle();
			}

			// Assigning through the property rescales the bars, enables the controls and attaches
			// FinishedPlaying.
			Audio = newaudio;
			return true;
		}
	
		private void txtSongFile_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Uses the shared static dialog; the AudioFile setter reports its own load errors.
			if(ofdOpenMedia.ShowDialog()==DialogResult.OK)
			{
				AudioFile=ofdOpenMedia.FileName;
			}
		}

		private void cbLoop_CheckedChanged(object sender, System.EventArgs e)
		{
			Audio.Loop=(pbLoop.Image==iLoop);
		}

		/// <summary>
		/// Three-way toggle: paused resumes, playing pauses, stopped starts; the button is enabled
		/// only while a sound is loaded.
		/// </summary>
		private void btnPlay_Click(object sender, System.EventArgs e)
		{
			// Determine what to do based on own playback state
			if(Audio.IsPaused())
				Audio.Unpause();
			else if(Audio.IsPlaying())
				Audio.Pause();
			else
				Audio.Play();

			// Icons must be refreshed before the pulse, because the hook value is read from the
			// play icon: pause icon means playing, so 1, otherwise 0.
			UpdateState();

			// Send play pulse
			if(pbPlay.Image==iPause)
				((ItemHook)Hooks[0]).DoNotify(new ScaledValue(null, 0, 1, 0, 1));
			else
				((ItemHook)Hooks[0]).DoNotify(new ScaledValue(null, 0, 1, 0, 0));
		}

		private void btnStop_Click(object sender, System.EventArgs e)
		{
			// Stop sends 0 on hook 0; UpdateState also switches the timer off.
			Audio.Stop();
			pbPlay.Enabled=true;

			UpdateState();

			// Send play pulse
			((ItemHook)Hooks[0]).DoNotify(new ScaledValue(null, 0, 1, 0, 0));
		}

		private void audio_FinishedPlaying(object sender, EventArgs e)
		{
			// Looping sounds need no refresh; a finished one-shot returns the play icon and stops
			// polling.
			if(!Audio.Loop)
			{
				UpdateState();
			}
		}

		private void tmrUpdatePos_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Shouldn't be enabled anyway, but just in case...
			if(Audio==null)
			{
				tmrUpdatePos.Enabled=false;
				return;
			}

			// Update position
			mbPosition.Value=Audio.PlayPosition;

			// Send out a rescaled version of the position
			((ItemHook)Hooks[1]).DoNotify(
				new ScaledValue(null, 0, mbPosition.Maximum/100000, 0, mbPosition.Value/100000d));
		}

		private void pbLoop_Click(object sender, System.EventArgs e)
		{
			// Flips the icon first, then pushes the flag, so the icon is the source of truth here.
			if(pbLoop.Image==iLoop)
				pbLoop.Image=iOneshot;
			else
				pbLoop.Image=iLoop;

			Audio.Loop=(pbLoop.Image==iLoop);
		}

		private void mbPosition_Updated(object sender, ScaledValue newdata)
		{
			// Out-of-range seeks raise ArgumentException from the controller; they are logged with
			// the attempted value and the duration instead of being thrown.
			try
			{
				// Move play position
				if(Audio!=null)
					Audio.PlayPosition = (int)newdata.Value;
			}
			catch(ArgumentException ex)
			{
				// Can't set play position?         
				EventLogger.Log(ex.Message+": tried "+(int)newdata.Value+" in "+Audio.Duration);
			}
		}

		private void mbVolume_Updated(object sender, ScaledValue newdata)
		{
			// While muted, the volume change stays only on the bar; the Mute setter applies it
			// when unmuted.
			if(Mute)
				return;

			if(Audio!=null)
				Audio.FadeTo((int)newdata.Value,(SoundAlterSpeed)FadeSpeed);
		}

		private void mbPan_Updated(object sender, ScaledValue newdata)
		{
			// Moves with y fixed at 0 and the front/back bar's current value, gliding at the fade
			// speed.
			if(Audio!=null)
			Audio.MoveTo(
				(float)newdata.Value,
				0,
				(float)mbFade.Value,
				FadeSpeed);
		}

		private void mbFade_Updated(object sender, ScaledValue newdata)
		{
			// Mirrors mbPan_Updated, keeping the current left/right value.
			if(Audio!=null)
			Audio.MoveTo(
				(float)mbPan.Value,
				0,
				(float)newdata.Value,
				FadeSpeed);
		}

		private void mbFreq_Updated(object sender, ScaledValue newdata)
		{
			// Bend playback frequency
			if(Audio!=null)
				Audio.BendTo((int)newdata.Value, FadeSpeed);
		}

		/// <summary>
		/// Only stops playback and polling; the controller is recycled later in Dispose.
		/// </summary>
		private void WaveItem_Closed(object sender, EventArgs e)
		{
			tmrUpdatePos.Stop();

			if(audio!=null && audio.IsPlaying())
				audio.Stop();
		}

		private void pbMute_Click(object sender, System.EventArgs e)
		{
			Mute = !Mute;
		}

		/// <summary>
		/// Opens the dialog in the current file's folder when one is loaded; load errors are logged
		/// and shown as a warning.
		/// </summary>
		private void txtSongFile_DoubleClick(object sender, System.EventArgs e)
		{
			try
			{
				ReplaceSound(Audio!=null ? Audio.File : null);
			}
			catch(Exception ex)
			{
				EventLogger.Log(ex.Message);
				MessageBox.Show(this, "An error occurred while loading the replacement sound.\n\nPlease ensure the sound is single-channel, as Wave3D items cannot play stereo wave files.", "Replacement Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Saves this item to XML.
		/// </summary>
		/// <returns>The XmlElement that the attributes should be written to.</returns>
		public override System.Xml.XmlElement ToXML(XmlDocument xDoc)
		{
			XmlAttribute xAttr=null;

			// Create Item element in XML
			XmlElement x = base.ToXML(xDoc);

			// AudioFile
			xAttr = xDoc.CreateAttribute("", "audiofile", "");
			// The path is escaped by EcologyManager and undone with UnescapePath in FromXML;
			// attribute names here must match the ones FromXML reads.
			if(Audio!=null)
				xAttr.InnerText = EcologyManager.EscapePath(Audio.File.FullName);
			else
				xAttr.InnerText = "";
			x.Attributes.Append(xAttr);

			// Loop
			xAttr = xDoc.CreateAttribute("", "loop", "");
			xAttr.InnerText = (pbLoop.Image==iLoop).ToString();
			x.Attributes.Append(xAttr);

			// Playing
			xAttr = xDoc.CreateAttribute("", "playing", "");
			if(Audio!=null)
				xAttr.InnerText = Audio.IsPlaying().ToString();
			else
				xAttr.InnerText = false.ToString();
			x.Attributes.Append(xAttr);

			// Mute
			xAttr = xDoc.CreateAttribute("", "mute", "");
			xAttr.InnerText = Mute.ToString();
			x.Attributes.Append(xAttr);

			// Position
			xAttr = xDoc.CreateAttribute("", "position", "");
			// Position is saved from the bar, not from the controller, so it reflects the last
			// timer tick or seek.
			xAttr.InnerText = mbPosition.Value.ToString();
			x.Attributes.Append(xAttr);

			// Volume
			xAttr = xDoc.CreateAttribute("", "volume", "");
			xAttr.InnerText = mbVolume.Value.ToString();
			x.Attributes.Append(xAttr);

			// Pan
			xAttr = xDoc.CreateAttribute("", "pan", "");
			xAttr.InnerText = mbPan.Value.ToString();
			x.Attributes.Append(xAttr);

			// Fade
			xAttr = xDoc.CreateAttribute("", "fade", "");
			xAttr.InnerText = mbFade.Value.ToString();
			x.Attributes.Append(xAttr);

			// Frequency
			xAttr = xDoc.CreateAttribute("", "frequency", "");
			xAttr.InnerText = mbFreq.Value.ToString();
			x.Attributes.Append(xAttr);

			// Transition speed
			xAttr = xDoc.CreateAttribute("", "transition", "");
			// Saved as the enum name; FromXML finds it again by IndexOf on the combo entries.
			xAttr.InnerText = FadeSpeed.ToString();
			x.Attributes.Append(xAttr);

			return x;
		}

		/// <summary>
		/// Restores an item's state from an XML element.  Note that the position must still
		/// be set manually.
		/// </summary>
		public override void FromXML(XmlNode xNode)
		{
			// A missing file prompts for a replacement; cancelling throws, and the catch clears
			// the item and reports the error.
			base.FromXML(xNode);

			// Load audio file
			try
			{
				FileInfo f = new FileInfo(EcologyManager.UnescapePath(xNode.Attributes["audiofile"].InnerText));
				if(f.Exists)
					Audio = (SpacialSoundController)SoundEngine.Instance.Get3DSound(f.FullName);
				else
				{
					// Get a replacement
					if(!ReplaceSound(f))
						throw new Exception("No replacement file was specified.");
				}
			}
			catch(Exception)
			{
				Audio=null;
				MessageBox.Show(this,"Cambience was unable to open "+xNode.Attributes["audiofile"].InnerText+"\nThe file was not a valid audio format, or was corrupt.",
					"Error Loading Audio",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// Set state
			pbLoop.Image=bool.Parse(xNode.Attributes["loop"].InnerText)?iLoop:iOneshot;
			if(Audio!=null)
				Audio.Loop=(pbLoop.Image==iLoop);

			// Mute is restored before volume, so the volume TriggerUpdate below reaches
			// mbVolume_Updated, which returns early and keeps a muted item silent.
			Mute=bool.Parse(xNode.Attributes["mute"].InnerText);
			mbPosition.Value=double.Parse(xNode.Attributes["position"].InnerText);
			// Each TriggerUpdate pushes the restored bar value through its *_Updated handler to
			// the controller.
			mbPosition.TriggerUpdate();
			mbVolume.Value=double.Parse(xNode.Attributes["volume"].InnerText);
			mbVolume.TriggerUpdate();
			mbPan.Value=double.Parse(xNode.Attributes["pan"].InnerText);
			mbPan.TriggerUpdate();
			mbFade.Value=double.Parse(xNode.Attributes["fade"].InnerText);
			mbFade.TriggerUpdate();
			mbFreq.Value=double.Parse(xNode.Attributes["frequency"].InnerText);
			mbFreq.TriggerUpdate();
			// A transition name not among the entries yields index -1.
			this.cmbFade.SelectedIndex=cmbFade.Items.IndexOf(xNode.Attributes["transition"].InnerText);

			// Start playback
			if(Audio!=null && bool.Parse(xNode.Attributes["playing"].InnerText))
				btnPlay_Click(null, new EventArgs());
		}

		protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
		{
			// Handle plays
			switch(index)
			{
				case 0: // Play pauses
					if(Audio==null) break;
					// Looping sounds follow the input level: the minimum pauses and anything above
					// resumes, though resume acts only on a paused sound.
					if(Audio.Loop)
					{
						// Check for playback alteration request
						if(newdata.Value==newdata.Minimum && !Audio.IsPaused()) // No playback
							Audio.Pause();
						else if(newdata.Value>newdata.Minimum && Audio.IsPaused()) // Playback
							Audio.Unpause();

						UpdateState();
					}
					else
					{
						// Send a play pulse
						if(newdata.Value>newdata.Minimum && !trigger && !Audio.IsPlaying())
						{
							trigger=true;
							Audio.Play();
							UpdateState();

						}
						else if(newdata.Value==newdata.Minimum)
						{
							trigger=false;
						}
					}

					// Send out playback status
					((ItemHook)Hooks[0]).DoNotify(
						new ScaledValue(null, 0, 1, 0, Audio.IsPlaying()?1:0));
					break;
				// Maps the socket value into the position bar's range and seeks through
				// mbPosition_Updated, then echoes the position on hook 1 in the same units as the
				// timer.
				case 1: // Seek
					mbPosition.Value=
						newdata.Rescale(mbPosition.Minimum, mbPosition.Maximum);
					mbPosition.TriggerUpdate();

					((ItemHook)Hooks[1]).DoNotify(
						new ScaledValue(null, 0, mbPosition.Maximum/100000, 0, mbPosition.Value/100000d));
					break;
				// The incoming value is mapped onto -5000 to 0.
				case 2: // Volume
					mbVolume.Value=
						newdata.Rescale(mbVolume.Minimum, mbVolume.Maximum);
					mbVolume.TriggerUpdate();
					break;
				// The incoming value is mapped onto -128 to 128.
				case 3: // Pan
					mbPan.Value=
						newdata.Rescale(mbPan.Minimum, mbPan.Maximum);
					mbPan.TriggerUpdate();
					break;
				case 4: // Fade
					mbFade.Value=
						newdata.Rescale(mbFade.Minimum, mbFade.Maximum);
					mbFade.TriggerUpdate();
					break;
				case 5: // Freq
					mbFreq.Value=
						newdata.Rescale(mbFreq.Minimum, mbFreq.Maximum);
					mbFreq.TriggerUpdate();
					break;
			}
		}

		private void txtSongFile_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Accepts another audio item only if its file is a wave file.
			if(e.Data.GetDataPresent("EcologyItem"))
			{
				// Get the source item
				IEcologyItem ei = (IEcologyItem)e.Data.GetData("EcologyItem");

				// If it's audio...
				if(ei is IAudioItem)
				{
					// Get the audio file and check the extension
					IAudioItem ai = (IAudioItem)ei;
					FileInfo f = new FileInfo(ai.AudioFile);

					// Extension test: ".WAV" becomes "*.wav;", found at 0; ".wave" gives "*.wave;"
					// and a file with no extension gives "*;", neither found.
					if("*.wav;".IndexOf("*"+f.Extension.ToLower()+";")>=0)
					{
						e.Effect=e.AllowedEffect;
						return;
					}
				}
			}
			else if(e.Data.GetDataPresent("FileDrop"))
			{
				// Multi-file drops are refused.
				string[] s = (string[])e.Data.GetData("FileDrop");
				
				// Only one file at a time
				if(s.Length==1)
				{
					FileInfo f = new FileInfo(s[0]);

					// Check this single file drop
					if("*.wav;".IndexOf("*"+f.Extension.ToLower()+";")>=0)
					{
						e.Effect=e.AllowedEffect;
						return;
					}
				}
			}

			// File type not supported
			e.Effect=DragDropEffects.None;
		}

		/// <summary>
		/// Relies on DragEnter having filtered the data; for file drops only the first path is
		/// used.
		/// </summary>
		private void txtSongFile_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			try
			{
				// Load the audiofile
				if(e.Data.GetDataPresent("EcologyItem"))
				{
					ReplaceSound(((IAudioItem)e.Data.GetData("EcologyItem")).AudioFile);
				}
				else if(e.Data.GetDataPresent("FileDrop"))
				{
					ReplaceSound(((string[])e.Data.GetData("FileDrop"))[0]);
				}
			}
			catch(Exception ex)
			{
				EventLogger.Log(ex.Message);
				// Replacement errors are logged and shown as a warning; the current sound stays
				// loaded because ReplaceSound changes nothing until the new file loads.
				MessageBox.Show(this, "An error occurred while loading the replacement sound.\n\nPlease ensure the sound is single-channel, as Wave3D items cannot play stereo wave files.", "Replacement Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
	}
}
