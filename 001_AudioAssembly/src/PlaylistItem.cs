/*
 * Plays a text playlist inside an ecology item. Each nonblank line of the file becomes a track,
 * the tracks are arranged in file order or shuffled order in a separate player window's list, and
 * one AudioController at a time is loaded for the entry at playindex. The item's own controls and
 * the player window share handlers and mirror each other's images. The images on the play, mute
 * and order buttons also serve as the stored playing, mute and random state. A timer on the form's
 * thread moves the position bars during playback and advances after the controller reports the
 * track finished. Five sockets and hooks link position, volume, play/pause, next and previous to
 * other items, and ToXML/FromXML save and restore the settings.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using System.Threading;
using System.Management;
using GameSound;
using Toub.Sound.Midi;
using CambienceEcology;
using SystemUtilities;

namespace AudioAssembly
{
	/// <summary>
	/// Every track change goes through AudioTrack, which recycles the previous controller before
	/// loading the next, so this item holds at most one AudioController at a time.
	/// </summary>
	public class PlaylistItem : CambienceEcology.EcologyItem, IAudioItem, IMutableItem
	{
		/// <summary>
		/// One dialog shared by every PlaylistItem; txtSongFile_MouseDown uses it, while
		/// ReplaceSound creates its own.
		/// </summary>
		static OpenFileDialog ofdOpenMedia = new OpenFileDialog();

		private CambienceEcology.Controls.MagnitudeBar mbVolume;
		private CambienceEcology.Controls.MagnitudeBar mbPosition;

		private System.Timers.Timer tmrUpdatePos;

		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TextBox txtSongFile;
		private System.Windows.Forms.PictureBox pbPlay;
		private System.Windows.Forms.PictureBox pbStop;
		private System.Windows.Forms.PictureBox pbMute;
		private System.Windows.Forms.ComboBox cmbFade;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.PictureBox pbNext;
		private System.Windows.Forms.PictureBox pbPrevious;
		private System.Windows.Forms.CheckBox cbPlayer;
		private System.Windows.Forms.PictureBox pbOrder;
		
		private FileInfo fiPlaylist = null;
		/// <summary>
		/// Tracks in the order their lines appear in the playlist file; BuildOrder copies from
		/// here, so toggling Random never loses the file order.
		/// </summary>
		private ArrayList alFiles = new ArrayList();
		/// <summary>
		/// Tracks in playback order, either a copy of alFiles or a shuffle of it; the player
		/// window's list view is filled from this list.
		/// </summary>
		private ArrayList alPlayOrder = new ArrayList();
		/// <summary>
		/// Index into the player window's list view, not into alFiles; after a reshuffle the same
		/// index names a different file.
		/// </summary>
		private int playindex = 0;

		/// <summary>
		/// Set by the controller's FinishedPlaying event and consumed by the position timer, which
		/// then moves to the next track.
		/// </summary>
		private bool finishedtrack = false;
		
		private AudioController audio = null;
		private frmPlaylist player = null;

		/// <summary>
		/// These image references double as state: pbPlay showing iPause means playing, pbMute
		/// showing iMute means muted, and pbOrder showing iRandom means random order.
		/// </summary>
		private Image iPlay = null;
		private Image iPause = null;
		private Image iOneshot = null;
		private Image iUnmute = null;
		private Image iMute = null;
		private Image iOrdered = null;
		private Image iRandom = null;

		/// <summary>
		/// Edge-detection latches for the play, next and previous sockets: each fires once when its
		/// input rises above the minimum and rearms only when the input falls back to the minimum.
		/// </summary>
		private bool playtrigger = false;
		private bool nexttrigger = false;
		private bool prevtrigger = false;

		///<summary>Required designer variable.</summary>
		private System.ComponentModel.IContainer components = null;

    #region Constructors
		/// <summary>
		/// Initializes a new instance of the PlaylistItem Ecology Item.
		/// </summary>
		public PlaylistItem() : base()
		{
			InitializeComponent();

			// The player window is created once per item and placed in the bottom-right corner of
			// the primary screen's working area; its buttons and list are wired to the same
			// handlers as this item's own controls.
			player = new frmPlaylist();
			Rectangle workingarea = Screen.PrimaryScreen.WorkingArea;
			player.Location = new Point(workingarea.Right - player.Width, workingarea.Bottom - player.Height);
			player.VisibleChanged+=new EventHandler(player_VisibleChanged);
			player.pbPlay.Click+=new EventHandler(btnPlay_Click);
			player.pbStop.Click+=new EventHandler(btnStop_Click);
			player.pbNext.Click+=new EventHandler(btnNext_Click);
			player.pbPrevious.Click+=new EventHandler(btnPrev_Click);
			player.pbOrder.Click+=new EventHandler(pbOrder_Click);
			player.pbMute.Click+=new EventHandler(pbMute_Click);
			player.mbPosition.Updated+=new UpdateHandler(player_mbPosition_Updated);
			player.lvList.ItemActivate+=new EventHandler(lvList_ItemActivate);
			player.mtMaxVolume.ThresholdChanged+=new EventHandler(mtMaxVolume_ThresholdChanged);
			
			// Images come from embedded resources; the player window's buttons are given the same
			// Image objects as this item's buttons, so both show the same icons.
			this.Icon = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.playlist_small.gif"));
			player.WindowIcon = this.Icon;
			this.iPlay = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.play.gif"));
			this.iPause = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.pause.gif"));
			this.iOneshot = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.oneshot.gif"));
			this.iUnmute = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.sound_small.gif"));
			this.iMute = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.mute_small.gif"));
			this.iOrdered = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.ordered.gif"));
			this.iRandom = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.random.gif"));
			this.pbStop.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.stop.gif"));
			player.pbStop.Image = this.pbStop.Image;
			this.pbNext.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.next.gif"));
			player.pbNext.Image = this.pbNext.Image;
			this.pbPrevious.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.previous.gif"));
			player.pbPrevious.Image = this.pbPrevious.Image;
			this.pbPlay.Image = iPlay;
			player.pbPlay.Image = this.pbPlay.Image;
			this.pbMute.Image = iUnmute;
			player.pbMute.Image = this.pbMute.Image;
			this.pbOrder.Image = this.iOrdered;
			player.pbOrder.Image = this.pbOrder.Image;

			// Index 1 selects "Faster" as the initial fade speed.
			this.cmbFade.SelectedIndex=1;

			player.mtMaxVolume.ScaleData = new ScaledValue(null, -4900, 0, 0, 0);
			
			// Hook order is position, volume, next, previous, play/pause; the DoNotify calls
			// further down rely on these indexes (Hooks[2] next, Hooks[3] previous, Hooks[4]
			// play/pause).
			this.AddHook(new ItemHook(mbPosition.ScaleData), mbPosition.Top + 10);
			this.AddHook(new ItemHook(mbVolume.ScaleData), mbVolume.Top + 10);
			this.AddHook(new ItemHook(new ScaledValue(null, 0, 1, 0, 0)), pbNext.Top);
			this.AddHook(new ItemHook(new ScaledValue(null, 0, 1, 0, 0)), pbPrevious.Top);
			this.AddHook(new ItemHook(new ScaledValue(null, 0, 1, 0, 0)), panel1.Top + pbPlay.Top);

			// Sockets are added as position, volume, play/pause, next, previous, the order named
			// by the case labels in Socket_NotifyUpdate; each is paired with its matching hook, so
			// the play/pause socket goes with Hooks[4].
			this.AddSocket(new ItemSocket(), mbPosition.Top + 10, (ItemHook)Hooks[0]);
			this.AddSocket(new ItemSocket(), mbVolume.Top + 10, (ItemHook)Hooks[1]);
			this.AddSocket(new ItemSocket(), panel1.Top + pbPlay.Top, (ItemHook)Hooks[4]);
			this.AddSocket(new ItemSocket(), pbNext.Top, (ItemHook)Hooks[2]);
			this.AddSocket(new ItemSocket(), pbPrevious.Top, (ItemHook)Hooks[3]);

			// The volume bar's range becomes -5000..0, the same range the track-loading code
			// rescales into and the level the Mute setter fades to.
			mbVolume.Minimum = -5000;
			// Gives the max-volume control a scale built from the volume bar's data, after that
			// bar's minimum has changed.
			player.mtMaxVolume.ScaleData = new ScaledValue(mbVolume.ScaleData);

			this.Closed+=new EventHandler(AudioItem_Closed);
			// The shared item list is changed under its SyncRoot lock; Dispose removes the item
			// under the same lock.
			lock(AudioPlug.Items.SyncRoot)
			{
				AudioPlug.Items.Add(this);
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The player window belongs to this item and is closed and disposed with it.
			player.Close();
			player.Dispose();
			lock(AudioPlug.Items.SyncRoot)
			{
				AudioPlug.Items.Remove(this);
			}

			// The current controller is recycled, then detached through the Audio setter so its
			// FinishedPlaying handler is removed.
			if(audio != null)
			{
				audio.Recycle();
				this.Audio = null;
			}

			if(disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}
    #endregion

    #region Windows Autogenerated Code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.mbVolume = new CambienceEcology.Controls.MagnitudeBar();
			this.mbPosition = new CambienceEcology.Controls.MagnitudeBar();
			this.tmrUpdatePos = new System.Timers.Timer();
			this.panel1 = new System.Windows.Forms.Panel();
			this.pbOrder = new System.Windows.Forms.PictureBox();
			this.cmbFade = new System.Windows.Forms.ComboBox();
			this.pbMute = new System.Windows.Forms.PictureBox();
			this.pbStop = new System.Windows.Forms.PictureBox();
			this.pbPlay = new System.Windows.Forms.PictureBox();
			this.txtSongFile = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.pbNext = new System.Windows.Forms.PictureBox();
			this.pbPrevious = new System.Windows.Forms.PictureBox();
			this.cbPlayer = new System.Windows.Forms.CheckBox();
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
			this.lblCaption.Text = "Playlist";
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
			this.pnlMain.Controls.Add(this.cbPlayer);
			this.pnlMain.Controls.Add(this.pbPrevious);
			this.pnlMain.Controls.Add(this.pbNext);
			this.pnlMain.Controls.Add(this.label2);
			this.pnlMain.Controls.Add(this.label1);
			this.pnlMain.Controls.Add(this.mbPosition);
			this.pnlMain.Controls.Add(this.mbVolume);
			this.pnlMain.Controls.Add(this.panel1);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(176, 240);
			this.pnlMain.DragEnter += new DragEventHandler(txtSongFile_DragEnter);
			this.pnlMain.DragDrop += new DragEventHandler(txtSongFile_DragDrop);
			this.pnlMain.Controls.SetChildIndex(this.panel1, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlTitlebar, 0);
			this.pnlMain.Controls.SetChildIndex(this.mbVolume, 0);
			this.pnlMain.Controls.SetChildIndex(this.mbPosition, 0);
			this.pnlMain.Controls.SetChildIndex(this.label1, 0);
			this.pnlMain.Controls.SetChildIndex(this.label2, 0);
			this.pnlMain.Controls.SetChildIndex(this.pbNext, 0);
			this.pnlMain.Controls.SetChildIndex(this.pbPrevious, 0);
			this.pnlMain.Controls.SetChildIndex(this.cbPlayer, 0);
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
			this.mbVolume.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.mbVolume.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbVolume.BarForeColor = System.Drawing.Color.Lime;
			this.mbVolume.Caption = "Volume";
			this.mbVolume.CenterIndicator = false;
			this.mbVolume.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbVolume.DecimalSnap = 0;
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
			this.mbVolume.DragDrop += new DragEventHandler(txtSongFile_DragDrop);
			this.mbVolume.DragEnter += new DragEventHandler(txtSongFile_DragEnter);
			this.mbVolume.Updated += new UpdateHandler(this.mbVolume_Updated);
			// 
			// mbPosition
			// 
			this.mbPosition.AllowClick = true;
			this.mbPosition.AllowDrop = true;
			this.mbPosition.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.mbPosition.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbPosition.BarForeColor = System.Drawing.Color.Aqua;
			this.mbPosition.Caption = "Play Position";
			this.mbPosition.CenterIndicator = true;
			this.mbPosition.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbPosition.DecimalSnap = -1;
			this.mbPosition.Default = 0;
			this.mbPosition.Enabled = false;
			this.mbPosition.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbPosition.HilightBackBar = false;
			this.mbPosition.HilightCenterIndicator = true;
			this.mbPosition.HilightForeBar = true;
			this.mbPosition.Location = new System.Drawing.Point(7, 88);
			this.mbPosition.Maximum = 1;
			this.mbPosition.Minimum = 0;
			this.mbPosition.Name = "mbPosition";
			this.mbPosition.Origin = 0;
			this.mbPosition.Size = new System.Drawing.Size(161, 24);
			this.mbPosition.TabIndex = 11;
			this.toolTip.SetToolTip(this.mbPosition, "The current playback position in the sound file.");
			this.mbPosition.Value = 0;
			this.mbPosition.DragDrop += new DragEventHandler(txtSongFile_DragDrop);
			this.mbPosition.DragEnter += new DragEventHandler(txtSongFile_DragEnter);
			this.mbPosition.Updated += new UpdateHandler(this.mbPosition_Updated);
			// 
			// tmrUpdatePos
			// 
			this.tmrUpdatePos.SynchronizingObject = this;
			this.tmrUpdatePos.Elapsed += new System.Timers.ElapsedEventHandler(this.tmrUpdatePos_Elapsed);
			// 
			// panel1
			// 
			this.panel1.AllowDrop = true;
			this.panel1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.panel1.BackColor = System.Drawing.SystemColors.ControlLight;
			this.panel1.Controls.Add(this.pbOrder);
			this.panel1.Controls.Add(this.cmbFade);
			this.panel1.Controls.Add(this.pbMute);
			this.panel1.Controls.Add(this.pbStop);
			this.panel1.Controls.Add(this.pbPlay);
			this.panel1.Controls.Add(this.txtSongFile);
			this.panel1.Location = new System.Drawing.Point(0, 24);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(176, 56);
			this.panel1.TabIndex = 13;
			this.panel1.DragEnter += new DragEventHandler(txtSongFile_DragEnter);
			this.panel1.DragDrop += new DragEventHandler(txtSongFile_DragDrop);
			// 
			// pbOrder
			// 
			this.pbOrder.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.pbOrder.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbOrder.Location = new System.Drawing.Point(126, 32);
			this.pbOrder.Name = "pbOrder";
			this.pbOrder.Size = new System.Drawing.Size(18, 18);
			this.pbOrder.TabIndex = 30;
			this.pbOrder.TabStop = false;
			this.toolTip.SetToolTip(this.pbOrder, "Order Button - Click here to toggle between Ordered and Random playback modes.");
			this.pbOrder.Click+=new EventHandler(pbOrder_Click);
			// 
			// cmbFade
			// 
			this.cmbFade.AllowDrop = true;
			this.cmbFade.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.cmbFade.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbFade.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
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
			this.cmbFade.TabIndex = 29;
			this.toolTip.SetToolTip(this.cmbFade, "Fade Speed - Affects fade-in and fade-out when playback is started or stopped.");
			this.cmbFade.DragDrop += new DragEventHandler(txtSongFile_DragDrop);
			this.cmbFade.DragEnter += new DragEventHandler(txtSongFile_DragEnter);
			// 
			// pbMute
			// 
			this.pbMute.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.pbMute.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbMute.Location = new System.Drawing.Point(150, 32);
			this.pbMute.Name = "pbMute";
			this.pbMute.Size = new System.Drawing.Size(18, 18);
			this.pbMute.TabIndex = 22;
			this.pbMute.TabStop = false;
			this.toolTip.SetToolTip(this.pbMute, "Mute Button - Click here to toggle muting the sound.");
			this.pbMute.Click+=new EventHandler(pbMute_Click);
			// 
			// pbStop
			// 
			this.pbStop.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbStop.Location = new System.Drawing.Point(32, 32);
			this.pbStop.Name = "pbStop";
			this.pbStop.Size = new System.Drawing.Size(18, 18);
			this.pbStop.TabIndex = 20;
			this.pbStop.TabStop = false;
			this.toolTip.SetToolTip(this.pbStop, "Stop Button - Click to stop playback.");
			this.pbStop.Click += new EventHandler(btnStop_Click);
			// 
			// pbPlay
			// 
			this.pbPlay.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbPlay.Location = new System.Drawing.Point(8, 32);
			this.pbPlay.Name = "pbPlay";
			this.pbPlay.Size = new System.Drawing.Size(18, 18);
			this.pbPlay.TabIndex = 19;
			this.pbPlay.TabStop = false;
			this.toolTip.SetToolTip(this.pbPlay, "Play/Pause Button - Click to begin/pause playback.");
			this.pbPlay.Click += new EventHandler(btnPlay_Click);
			// 
			// txtSongFile
			// 
			this.txtSongFile.AllowDrop = true;
			this.txtSongFile.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.txtSongFile.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtSongFile.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.txtSongFile.Location = new System.Drawing.Point(8, 8);
			this.txtSongFile.Name = "txtSongFile";
			this.txtSongFile.ReadOnly = true;
			this.txtSongFile.Size = new System.Drawing.Size(160, 20);
			this.txtSongFile.TabIndex = 18;
			this.txtSongFile.Text = "(no file)";
			this.toolTip.SetToolTip(this.txtSongFile, "Name of the sound file.  Double click to replace with a different file.");
			this.txtSongFile.DragDrop += new DragEventHandler(txtSongFile_DragDrop);
			this.txtSongFile.DragEnter += new DragEventHandler(txtSongFile_DragEnter);
			this.txtSongFile.DoubleClick+=new EventHandler(txtSongFile_DoubleClick);
			// 
			// label1
			// 
			this.label1.AllowDrop = true;
			this.label1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label1.Location = new System.Drawing.Point(8, 144);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(160, 24);
			this.label1.TabIndex = 14;
			this.label1.Text = "Next Track";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label1.DragEnter += new DragEventHandler(txtSongFile_DragEnter);
			this.label1.DragDrop += new DragEventHandler(txtSongFile_DragDrop);
			// 
			// label2
			// 
			this.label2.AllowDrop = true;
			this.label2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.label2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label2.Location = new System.Drawing.Point(8, 176);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(160, 24);
			this.label2.TabIndex = 16;
			this.label2.Text = "Previous Track";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label2.DragEnter += new DragEventHandler(txtSongFile_DragEnter);
			this.label2.DragDrop += new DragEventHandler(txtSongFile_DragDrop);
			// 
			// pbNext
			// 
			this.pbNext.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbNext.Location = new System.Drawing.Point(146, 147);
			this.pbNext.Name = "pbNext";
			this.pbNext.Size = new System.Drawing.Size(18, 18);
			this.pbNext.TabIndex = 21;
			this.pbNext.TabStop = false;
			this.toolTip.SetToolTip(this.pbNext, "Next Button - Click to advance to the next track.");
			this.pbNext.Click += new EventHandler(btnNext_Click);
			// 
			// pbPrevious
			// 
			this.pbPrevious.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbPrevious.Location = new System.Drawing.Point(146, 179);
			this.pbPrevious.Name = "pbPrevious";
			this.pbPrevious.Size = new System.Drawing.Size(18, 18);
			this.pbPrevious.TabIndex = 22;
			this.pbPrevious.TabStop = false;
			this.toolTip.SetToolTip(this.pbPrevious, "Previous Button - Click to return to the previous track.");
			this.pbPrevious.Click += new EventHandler(btnPrev_Click);
			// 
			// cbPlayer
			// 
			this.cbPlayer.AllowDrop = true;
			this.cbPlayer.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.cbPlayer.Appearance = System.Windows.Forms.Appearance.Button;
			this.cbPlayer.Location = new System.Drawing.Point(8, 208);
			this.cbPlayer.Name = "cbPlayer";
			this.cbPlayer.Size = new System.Drawing.Size(160, 24);
			this.cbPlayer.TabIndex = 23;
			this.cbPlayer.Text = "Player Window";
			this.cbPlayer.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.toolTip.SetToolTip(this.cbPlayer, "Player Window - Click here to toggle the external player on and off.");
			this.cbPlayer.DragEnter += new DragEventHandler(txtSongFile_DragEnter);
			this.cbPlayer.DragDrop += new DragEventHandler(txtSongFile_DragDrop);
			this.cbPlayer.CheckedChanged+=new EventHandler(rbPlayer_CheckedChanged);
			// 
			// PlaylistItem
			// 
			this.Caption = "Playlist";
			this.Name = "PlaylistItem";
			this.Size = new System.Drawing.Size(176, 240);
			this.pnlTitlebar.ResumeLayout(false);
			this.pnlMain.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.tmrUpdatePos)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
    #endregion

		/// <summary>
		/// Gets or sets the filename of the media playlist to be played by this audio object.
		/// </summary>
		public string AudioFile
		{
			get
			{
				// fiPlaylist is set only by the setter below, so this returns the last assigned
				// playlist path.
				return fiPlaylist.FullName;
			}
			set
			{
				// Every assignment starts from the first position with emptied lists; null also
				// unloads the current track.
				playindex = 0;
                alFiles.Clear();
				player.lvList.Items.Clear();

				if(value == null)
				{
					this.AudioTrack = null;
					return;
				}

				// A path to a missing file disables the play, stop, position and volume controls
				// in the else branch below.
				fiPlaylist = new FileInfo(value);
				if(fiPlaylist != null && fiPlaylist.Exists)
				{
					StreamReader baseReader = fiPlaylist.OpenText();
					string headertest = baseReader.ReadToEnd();
					// One path per line. Trim removes a trailing '\r' from CRLF files and
					// surrounding spaces. Blank lines are skipped. A relative path is taken from
					// the playlist's folder.
					foreach(string record in headertest.Split('\n'))
					{
						if(record.Trim() == "")
							continue;

						FileInfo fi = new FileInfo(Path.Combine(fiPlaylist.DirectoryName, record.Trim()));
						alFiles.Add(fi);
					}
					baseReader.Close();

					txtSongFile.Text = fiPlaylist.Name;
					
					// If the file has no nonblank lines, the list stays empty and no track is
					// loaded, but the controls are still enabled.
					if(alFiles.Count > 0)
					{
						BuildOrder();
						
						// BuildOrder has already loaded this entry through PlayIndex; this loads
						// it again from the list view's Tag, so the file comes from play order. A
						// failure here is not caught in this setter but passes to the caller.
						this.AudioTrack = ((FileInfo)player.lvList.Items[playindex].Tag).FullName;
						Audio.Volume = Mute ? -5000 : mbVolume.ScaleData.Rescale(-5000, 0);
						UpdateState();
					}
					
					pbPlay.Enabled = true;
					pbStop.Enabled = true;
					mbPosition.Enabled = true;
					mbVolume.Enabled = true;
				}
				else
				{
					pbPlay.Enabled = false;
					pbStop.Enabled = false;
					mbPosition.Enabled = false;
					mbVolume.Enabled = false;
				}
			}
		}

		private string AudioTrack
		{
			get
			{
				if(Audio == null)
					return "";

				return Audio.File.FullName;
			}
			set
			{
				// The old controller is recycled before the new one is requested.
				if(Audio != null)
				{
					Audio.Recycle();
					this.Audio = null;
				}
				// null only drops the track.
				if(value == null)
					return;
			
				try
				{
					// On success the entry is drawn in the normal text colour; on failure it is
					// greyed, the controller is left null, and the exception is rethrown so
					// PlayIndex, NextTrack and PreviousTrack can catch it and skip.
					this.Audio = SoundEngine.Instance.GetAudio(value);
					player.lvList.Items[playindex].ForeColor = SystemColors.WindowText;
				}
				catch(Exception e)
				{
					this.Audio = null;
					player.lvList.Items[playindex].ForeColor = SystemColors.InactiveCaptionText;
					throw e;
				}
			}
		}

		public int PlayIndex
		{
			get
			{
				return playindex;
			}
			// The value wraps modulo the track count. Tracks that fail to load are skipped by
			// moving forward one index at a time until one loads or each has been tried.
			set
			{
				if(alFiles.Count == 0)
					return;
				// Clears the playing icon on the entry being left before playindex changes.
				player.lvList.Items[playindex].ImageIndex = 0;
				// Example: with 5 tracks, setting 7 selects index 2.
				playindex = value%alFiles.Count;
				int tries = 0;
				do
				{
					try
					{
						this.AudioTrack = ((FileInfo)player.lvList.Items[playindex].Tag).FullName;
						// The volume slider's scaled value is mapped onto -5000..0 before it is
						// applied to the new controller; while muted it gets -5000.
						Audio.Volume = Mute ? -5000 : mbVolume.ScaleData.Rescale(-5000, 0);
					}
					catch																	// If we fail to load this file, then go to the next...
					{
						playindex = (playindex+1)%alFiles.Count;
					}
				}while(Audio == null && ++tries < alFiles.Count);								// We didn't find anything we could use in the list.

				// The pause image means the previous track was playing, so the new one starts at
				// once; a stopped or paused playlist stays that way.
				if(pbPlay.Image == iPause)
				{
					Audio.Play();
				}
				
				this.UpdateState();
			}
		}

		private AudioController Audio
		{
			get
			{
				return audio;
			}
			set
			{
				// Unsubscribing first means a replaced controller can no longer set finishedtrack.
				if(audio!=null)
				{
					audio.FinishedPlaying-=new EventHandler(audio_FinishedPlaying);
					audio = null;
				}
				audio = value;
                if(audio!=null)
				{
					// Shows the loaded file name in the player window and subscribes to its
					// end-of-track event.
					player.txtNowPlaying.Text = audio.File.Name;
					audio.FinishedPlaying+=new EventHandler(audio_FinishedPlaying);
				}
			}
		}

		#region Public Properties

		public bool Mute
		{
			set
			{
				// Returning on an unchanged value avoids fading the controller again.
				if(Mute == value)
					return;
					
				if(value == true)
				{
					pbMute.Image = iMute;
					// Muting fades instantly to -5000, the bottom of the volume range; unmuting
					// fades instantly back to the volume bar's current value.
					if(this.audio != null) this.audio.FadeTo(-5000, SoundAlterSpeed.Instant);
				}
				else
				{
					pbMute.Image = iUnmute;
					if(this.audio != null) this.audio.FadeTo((int)mbVolume.Value, SoundAlterSpeed.Instant);
				}
			}
			get
			{
				// Mute state exists only as the image pbMute shows; the player window's button is
				// mirrored by pbMute_Click, not here.
				return (pbMute.Image == iMute);
			}
		}

		public bool Random
		{
			set
			{
				if(Random == value)
					return;
					
				if(value == true)
				{
					pbOrder.Image = iRandom;
				}
				else
				{
					pbOrder.Image = iOrdered;
				}
				// Setting Random only changes the icons; the order is rebuilt when BuildOrder
				// runs, as in pbOrder_Click or when a playlist loads.
				player.pbOrder.Image = this.pbOrder.Image;

			}
			get
			{
				return (pbOrder.Image == iRandom);
			}
		}

		public SoundAlterSpeed FadeSpeed
		{
			get
			{
				// Each combo entry must match a SoundAlterSpeed member name, compared
				// case-insensitively; Enum.Parse throws for any that does not.
				return (SoundAlterSpeed)Enum.Parse(typeof(SoundAlterSpeed), cmbFade.SelectedItem.ToString(), true);
			}
			set
			{
				// Selects the entry whose text equals the enum name.
				cmbFade.SelectedItem = value.ToString();
			}
		}

		#endregion

		/// <summary>
		/// Updates the state of the form controls to represent the state of the audio object.  This method
		/// is especially useful when items are not launched playing.
		/// </summary>
		private void UpdateState()
		{
			// The active list entry is selected and scrolled into view before the audio state is
			// checked, so this needs a non-empty list.
			ListViewItem lviActive = player.lvList.Items[playindex];
			player.lvList.SelectedItems.Clear();
			lviActive.Selected = true;
			player.lvList.EnsureVisible(playindex);

			// With no controller, the position bar and the player window's play image are left as
			// they are.
			if(Audio == null)
			{
				pbPlay.Image = iPlay;
				lviActive.ImageIndex = 0;
				return;
			}
			else if(Audio.IsPaused() || !Audio.IsPlaying())
			{
				// A paused or stopped controller shows the play image and stops the position
				// timer.
				pbPlay.Image = iPlay;
				tmrUpdatePos.Enabled = false;
				lviActive.ImageIndex = 0;
			}
			else if(Audio.IsPlaying())
			{
				// Only during playback does the button show iPause, which other methods read as
				// the playing flag, and the timer runs.
				pbPlay.Image = iPause;
				tmrUpdatePos.Enabled = true;
				lviActive.ImageIndex = 1;
			}

			// The position bar spans 0..Duration-1 with the current position as its value; the
			// same scale object is then given to the player window's bar.
			mbPosition.ScaleData = new ScaledValue(mbPosition.ScaleData.Source, 0, Audio.Duration-1, 0, Audio.PlayPosition);
			player.pbPlay.Image = this.pbPlay.Image;
			player.mbPosition.ScaleData = this.mbPosition.ScaleData;
		}

		private bool ReplaceSound( FileInfo oldfile )
		{
			// This local dialog shadows the static field and offers only .m3u and .pls files.
			OpenFileDialog ofdOpenMedia = new OpenFileDialog();
			ofdOpenMedia.Filter = "Playlist Files (*.m3u, *.pls)|*.m3u;*.pls";
			// Before any playlist there is no old file, and the dialog opens as it is.
			if(oldfile != null)
			{
				ofdOpenMedia.Title = "Replace file \"" + oldfile.Name + "\"...";
				ofdOpenMedia.InitialDirectory = oldfile.DirectoryName;
			}
			// Assigning AudioFile can throw while loading; the exception passes to the caller.
			if(ofdOpenMedia.ShowDialog(this) == DialogResult.OK)
			{
				this.AudioFile = ofdOpenMedia.FileName;
				return true;
			}
			return false;
		}


		public void NextTrack()
		{
			if(alFiles.Count == 0)
				return;
			player.lvList.Items[playindex].ImageIndex = 0;
			// tries counts failed loads, so the search stops after every entry has been tried
			// once.
			int tries = 0;
			do
			{
				// Unlike PlayIndex, the index always advances before the first load. Example: with
				// 3 tracks at index 2, the next is 0; if it fails, 1 is tried, then 2.
				playindex = (playindex+1)%alFiles.Count;
				try
				{
					this.AudioTrack = ((FileInfo)player.lvList.Items[playindex].Tag).FullName;
					Audio.Volume = Mute ? -5000 : mbVolume.ScaleData.Rescale(-5000, 0);
				}
				catch																	// If we fail to load this file, then go to the next...
				{
				}
			}while(Audio == null && ++tries < alFiles.Count);								// We didn't find anything we could use in the list.

			// Playback continues into the new track only if the pause image shows the previous one
			// was playing.
			if(pbPlay.Image == iPause)
			{
				Audio.Play();
			}

			// After the controls update, Hooks[2] is sent a value of 1 on a 0..1 scale to report
			// the track change.
			this.UpdateState();
			((ItemHook)Hooks[2]).DoNotify(new ScaledValue((ItemHook)Hooks[2], 0, 1, 0, 1));
		}

		public void PreviousTrack()
		{
			if(alFiles.Count == 0)
				return;
			player.lvList.Items[playindex].ImageIndex = 0;
			int tries = 0;
			do
			{
				// The C# remainder keeps the sign, so -1 % n would be -1; raising index 0 to Count
				// first gives (Count-1) % Count. Example: with 4 tracks, index 0 becomes 3.
				if(playindex == 0)
					playindex = alFiles.Count;
				playindex = (playindex-1)%alFiles.Count;
				try
				{
					this.AudioTrack = ((FileInfo)player.lvList.Items[playindex].Tag).FullName;
					Audio.Volume = Mute ? -5000 : mbVolume.ScaleData.Rescale(-5000, 0);
				}
				catch																	// If we fail to load this file, then go to the next...
				{
				}
			}while(Audio == null && ++tries < alFiles.Count);								// We didn't find anything we could use in the list.

			if(pbPlay.Image == iPause)
			{
				Audio.Play();
			}

			// Hooks[3] reports the step back in the same way NextTrack reports through Hooks[2].
			this.UpdateState();
			((ItemHook)Hooks[3]).DoNotify(new ScaledValue((ItemHook)Hooks[3], 0, 1, 0, 1));
		}

		private void BuildOrder()
		{
			// The list view is rebuilt from scratch, so per-entry colours and icons set earlier
			// are lost.
			ArrayList tmp = new ArrayList();

			this.alPlayOrder.Clear();
			this.player.lvList.Items.Clear();
			tmp.AddRange(this.alFiles);

			if(this.Random)
			{
				// Shuffles by moving a randomly drawn remaining entry into alPlayOrder until none
				// are left, seeded from the current second.
				Random rnd = new Random(DateTime.Now.Second);
				while(tmp.Count > 0)
				{
					int index = rnd.Next(0, tmp.Count);
					alPlayOrder.Add(tmp[index]);
					tmp.RemoveAt(index);
				}
			}
			else
			{
				alPlayOrder.AddRange(tmp);
			}
			
			foreach(FileInfo fi in alPlayOrder)
			{
				ListViewItem lvi = new ListViewItem(fi.Name, 0);
				// Entries whose files do not exist are greyed; each Tag holds the FileInfo that
				// the track-loading code reads.
				lvi.ForeColor = fi.Exists?SystemColors.WindowText:SystemColors.InactiveCaptionText;
				lvi.Tag = fi;
				this.player.lvList.Items.Add(lvi);
			}
			// Reloads the track at the unchanged index against the new order, and keeps playing if
			// the pause image was shown.
			this.PlayIndex = playindex;
		}

		#region Control Events

		private void txtSongFile_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Shows the shared static dialog and loads the chosen file as the playlist.
			if(ofdOpenMedia.ShowDialog() == DialogResult.OK)
			{
				this.AudioFile = ofdOpenMedia.FileName;
			}
		}

		private void btnPlay_Click(object sender, System.EventArgs e)
		{
			if(Audio == null)
				return;
			// Cycles the controller: a paused one resumes, a playing one pauses, and a stopped one
			// starts.
			if(Audio.IsPaused())
			{
				Audio.Unpause();
			}
			else if(Audio.IsPlaying())
			{
				Audio.Pause();
			}
			else
			{
				Audio.Play();
			}
			UpdateState();
			// The play/pause hook reports 1 if playback is now running and 0 otherwise, based on
			// the image UpdateState just set.
			if(pbPlay.Image == iPause)
				((ItemHook)Hooks[4]).DoNotify(new ScaledValue(null, 0, 1, 0, 1));
			else
				((ItemHook)Hooks[4]).DoNotify(new ScaledValue(null, 0, 1, 0, 0));
		}

		private void btnStop_Click(object sender, System.EventArgs e)
		{
			if(Audio == null)
				return;
			Audio.Stop();
			// Stopping always reports 0 on the play/pause hook.
			UpdateState();
			((ItemHook)Hooks[4]).DoNotify(new ScaledValue(null, 0, 1, 0, 0));
		}

		private void audio_FinishedPlaying(object sender, EventArgs e)
		{
			// Only sets a flag; the timer handler performs the track change.
			finishedtrack = true;
		}

		private void tmrUpdatePos_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// The timer runs on this form's thread because its SynchronizingObject is this item;
			// with no Interval set, System.Timers uses its 100 ms default.
			if(Audio == null)
			{
				tmrUpdatePos.Enabled = false;
				return;
			}

			mbPosition.Value = Audio.PlayPosition;
			player.mbPosition.Value = Audio.PlayPosition;
			
			// Advancing needs both the finished flag and a controller that has stopped playing;
			// the flag is cleared first so it does not trigger again.
			if(finishedtrack && !Audio.IsPlaying())
			{
				finishedtrack = false;
				this.NextTrack();
			}
		}

		private void mbPosition_Updated(object sender, ScaledValue newdata)
		{
			// Dragging either position bar seeks the controller to the new value.
			if(Audio != null)
				Audio.PlayPosition = newdata.Value;
		}

		private void player_mbPosition_Updated(object sender, ScaledValue newdata)
		{
			if(Audio != null)
				Audio.PlayPosition = newdata.Value;
			// The player window's bar also copies its scale into this item's bar so the two stay
			// in step.
			mbPosition.ScaleData = new ScaledValue(newdata);
		}

		private void mbVolume_Updated(object sender, ScaledValue newdata)
		{
			// While muted, volume changes are ignored here; the Mute setter restores
			// mbVolume.Value on unmute, so the latest setting still applies then.
			if(this.Mute)
				return;
		
			if(Audio != null)
				Audio.FadeTo((int)newdata.Value, FadeSpeed);
		}

		private void AudioItem_Closed(object sender, EventArgs e)
		{
			// Stops the timer before stopping audio, so no further ticks touch the controller.
			tmrUpdatePos.Stop();

			if(audio != null && audio.IsPlaying())
				audio.Stop();
		}

		private void pbMute_Click(object sender, EventArgs e)
		{
			this.Mute = !this.Mute;
			// The player window's mute button shows the same image after each toggle.
			player.pbMute.Image = this.pbMute.Image;
		}

		private void txtSongFile_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				ReplaceSound(fiPlaylist);
			}
			catch(Exception ex)
			{
				// A failed load is logged and reported in a message box instead of propagating.
				EventLogger.Log(ex.Message);
				MessageBox.Show(this, "An error occurred while loading the replacement sound.\n\nPlease ensure the sound is a supported file type.",
					"Replacement Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void btnNext_Click(object sender, System.EventArgs e)
		{
			this.NextTrack();
		}

		private void btnPrev_Click(object sender, System.EventArgs e)
		{
			this.PreviousTrack();		
		}
		#endregion

		#region Player Form Events

			private void player_VisibleChanged(object sender, EventArgs e)
			{
				// The equality checks here and in the next handler stop them triggering each
				// other: showing the player raises VisibleChanged, which finds the checkbox
				// already matching and returns.
				if(player.Visible == cbPlayer.Checked)
					return;
					
				cbPlayer.Checked = player.Visible;
			}

		    private void rbPlayer_CheckedChanged(object sender, EventArgs e)
			{
				if(player.Visible == cbPlayer.Checked)
					return;
				
				if(cbPlayer.Checked)
					player.Show();
				else
					player.Hide();
			}


			private void pbOrder_Click(object sender, System.EventArgs e)
			{
				// Toggling the order rebuilds the list at once; the track index is kept, so a
				// different file may be loaded.
				this.Random = !this.Random;
				this.player.pbOrder.Image = this.pbOrder.Image;
				BuildOrder();
			}

			private void lvList_ItemActivate(object sender, System.EventArgs e)
			{
				// The first selected index is the activated entry; assigning PlayIndex loads it
				// and keeps playing if the playlist was playing.
				this.PlayIndex = player.lvList.SelectedIndices[0];
			}

			private void mtMaxVolume_ThresholdChanged(object sender, System.EventArgs e)
			{
				// The volume bar takes the max-volume control's scale, applies it through
				// TriggerUpdate and passes it on through the volume hook.
				this.mbVolume.ScaleData = new ScaledValue(player.mtMaxVolume.ScaleData);
				this.mbVolume.TriggerUpdate();
				((ItemHook)Hooks[1]).DoNotify(mbVolume.ScaleData);
			}

		#endregion

		#region Persistance, Sockets and Hooks

		/// <summary>
		/// Saves the current state of this item out to an XML Element.
		/// </summary>
		public override XmlElement ToXML( XmlDocument xDoc )
		{
			XmlAttribute xAttr = null;
			XmlElement xEle = base.ToXML(xDoc);

			xAttr = xDoc.CreateAttribute("", "listfile", "");
			// The playlist path is saved only while a track controller is loaded; otherwise the
			// attribute is empty.
			if(Audio != null)
				xAttr.InnerText = EcologyManager.EscapePath(fiPlaylist.FullName);
			else
				xAttr.InnerText = "";
			xEle.Attributes.Append(xAttr);
			
			xAttr = xDoc.CreateAttribute("", "random", "");
			if(pbOrder.Image == this.iRandom)
				xAttr.InnerText = true.ToString();
			else
				xAttr.InnerText = false.ToString();
			xEle.Attributes.Append(xAttr);

			xAttr = xDoc.CreateAttribute("", "mute", "");
			xAttr.InnerText = Mute.ToString();
			xEle.Attributes.Append(xAttr);

			xAttr = xDoc.CreateAttribute("", "volume", "");
			xAttr.InnerText = mbVolume.Value.ToString();
			xEle.Attributes.Append(xAttr);

			xAttr = xDoc.CreateAttribute("", "maxvolume", "");
			xAttr.InnerText = player.mtMaxVolume.Threshold.ToString();
			xEle.Attributes.Append(xAttr);
						
			xAttr = xDoc.CreateAttribute("", "playing", "");
			// Saves whether playback was running, read from the pause image.
			xAttr.InnerText = (pbPlay.Image == iPause).ToString();
			xEle.Attributes.Append(xAttr);

			xAttr = xDoc.CreateAttribute("", "playervisible", "");
			xAttr.InnerText = player.Visible.ToString();
			xEle.Attributes.Append(xAttr);

			xAttr = xDoc.CreateAttribute("", "playerminimized", "");
			xAttr.InnerText = (player.WindowState == FormWindowState.Minimized).ToString();
			xEle.Attributes.Append(xAttr);

			xAttr = xDoc.CreateAttribute("", "transition", "");
			xAttr.InnerText = this.FadeSpeed.ToString();
			xEle.Attributes.Append(xAttr);
			
			return xEle;
		}


		/// <summary>
		/// Sets the state of this item to the values loaded from the specified XML Element.
		/// </summary>
		public override void FromXML( XmlNode xNode )
		{
			base.FromXML(xNode);

            // Random is restored before the playlist, so loading builds the order in the saved
            // mode.
            this.Random = bool.Parse(xNode.Attributes["random"].InnerText);

			try
			{
				FileInfo fi = new FileInfo(EcologyManager.UnescapePath(xNode.Attributes["listfile"].InnerText));
				// A missing playlist prompts for a replacement; cancelling throws, and the catch
				// clears the playlist and reports the error.
				if(fi.Exists)
					this.AudioFile = fi.FullName;
				else if(!ReplaceSound(fi))
					throw new Exception("No replacement file was specified.");
			}
			catch(Exception)
			{
				this.AudioFile = null;
				MessageBox.Show(this, "Cambience was unable to open "+xNode.Attributes["listfile"].InnerText+"\nThe file was not a valid playlist format, or was corrupt.", "Error Loading Playlist", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// Mute is applied after the track loads, so the setter can fade the new controller.
			this.Mute = bool.Parse(xNode.Attributes["mute"].InnerText);

			player.mtMaxVolume.Threshold = double.Parse(xNode.Attributes["maxvolume"].InnerText);

			// Restores the saved volume and calls TriggerUpdate to apply it.
			mbVolume.Value = double.Parse(xNode.Attributes["volume"].InnerText);
			mbVolume.TriggerUpdate();
			
			if(bool.Parse(xNode.Attributes["playerminimized"].InnerText))
				player.WindowState = FormWindowState.Minimized;
			else
				player.WindowState = FormWindowState.Normal;

			player.Visible = bool.Parse(xNode.Attributes["playervisible"].InnerText);
           				
			// The fade speed is chosen by matching the saved name against the combo entries.
			cmbFade.SelectedIndex = cmbFade.Items.IndexOf(xNode.Attributes["transition"].InnerText);
			
			// Playback restarts only if it was running when saved and a track is loaded;
			// btnPlay_Click starts the stopped controller.
			if(Audio != null && bool.Parse(xNode.Attributes["playing"].InnerText))
				this.btnPlay_Click(null, new System.EventArgs());
		}

		/// <summary>
		/// Method that is called whenever any of the sockets call the NotifyUpdate.  This can be from any
		/// clause income, or the modulator socket.
		/// </summary>
		/// <param name="sender">The socket that originated the notification.</param>
		/// <param name="index">The index property of the socket.</param>
		/// <param name="newdata">The ScaledValue object the socket is reporting to.</param>
		protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
		{
			// Socket indexes: 0 position, 1 volume, 2 play/pause, 3 next, 4 previous, as added in
			// the constructor.
			switch(index)
			{
				case 0:		// Play Position
					// The input is rescaled into the bar's own range, applied through
					// TriggerUpdate, and forwarded unchanged to the position hook.
					mbPosition.Value = newdata.Rescale(mbPosition.Minimum, mbPosition.Maximum);
					mbPosition.TriggerUpdate();
					((ItemHook)Hooks[index]).DoNotify(newdata);
					break;
				case 1:		// Volume
					// The top of the range is Maximum plus the max-volume threshold: with Minimum
					// -5000, Maximum 0 and a threshold of -1000, the input maps into -5000..-1000.
					mbVolume.Value = newdata.Rescale(mbVolume.Minimum, mbVolume.Maximum + player.mtMaxVolume.Threshold);
					mbVolume.TriggerUpdate();
					((ItemHook)Hooks[index]).DoNotify(newdata);
					break;
				case 2:		// Play/Pause
					if(Audio == null)
						break;
					// Looping audio follows the input level, pausing at the minimum and resuming
					// above it. Other audio starts once on a rising input, and playtrigger rearms
					// when the input returns to the minimum. Every input is then forwarded to
					// Hooks[4].
					if(Audio.Loop)
					{
						if(newdata.Value == newdata.Minimum && !Audio.IsPaused())
						{
							Audio.Pause();
						}
						else if(newdata.Value > newdata.Minimum && Audio.IsPaused())
						{
							Audio.Unpause();
						}
						this.UpdateState();
					}
					else if(newdata.Value > newdata.Minimum && !playtrigger && !Audio.IsPlaying())
					{
						playtrigger = true;
						Audio.Play();
						this.UpdateState();
					}
					else if(newdata.Value == newdata.Minimum)
					{
						playtrigger = false;
					}
					((ItemHook)Hooks[4]).DoNotify(newdata);
					break;
				case 3:		// Next Track
					// Edge-triggered: an input sequence of 0, 1, 1, 0, 1 advances twice, since
					// nexttrigger stays set until the input returns to the minimum.
					if(newdata.Value > newdata.Minimum && !nexttrigger)
					{
						nexttrigger = true;
						this.NextTrack();
					}
					else if(newdata.Value == newdata.Minimum)
					{
						nexttrigger = false;
					}
					break;
				// Previous track uses the same edge trigger with its own latch.
				case 4:		// Previous Track
					if(newdata.Value > newdata.Minimum && !prevtrigger)
					{
						prevtrigger = true;
						this.PreviousTrack();
					}
					else if(newdata.Value == newdata.Minimum)
					{
						prevtrigger = false;
					}
					break;
			}
		}

		#endregion

		private void txtSongFile_DragEnter(object sender, DragEventArgs e)
		{
			if(e.Data.GetDataPresent("EcologyItem"))
			{
				IEcologyItem item = (IEcologyItem)e.Data.GetData("EcologyItem");
				if(item is IAudioItem)
				{
					IAudioItem aitem = (IAudioItem)item;
					FileInfo fi = new FileInfo(aitem.AudioFile);
					// Builds "*" + extension + ";" and looks it up in the list, so ".M3U" becomes
					// "*.m3u;" and matches, while a file with no extension gives "*;" and does
					// not.
					if("*.m3u;*.pls;".IndexOf("*"+fi.Extension.ToLower()+";") >= 0)
					{
						e.Effect = e.AllowedEffect;
						return;
					}
				}
			}
			else if(e.Data.GetDataPresent("FileDrop") && ((string[])e.Data.GetData("FileDrop")).Length == 1)
			{
				// Only a drop of exactly one file is accepted, as checked on the line above.
				FileInfo fi = new FileInfo(((string[])e.Data.GetData("FileDrop"))[0]);
				if("*.m3u;*.pls;".IndexOf("*"+fi.Extension.ToLower()+";") >= 0)
				{
					e.Effect = e.AllowedEffect;
					return;
				}
			}
			
			// Any other drag is refused.
			e.Effect = DragDropEffects.None;
		}

		private void txtSongFile_DragDrop(object sender, DragEventArgs e)
		{
			try
			{
				// An ecology item drop loads that item's AudioFile; a file drop loads the first
				// path. Loading errors are logged and shown.
				if(e.Data.GetDataPresent("EcologyItem"))
					this.AudioFile = ((IAudioItem)e.Data.GetData("EcologyItem")).AudioFile;
				else if(e.Data.GetDataPresent("FileDrop"))
					this.AudioFile = ((string[])e.Data.GetData("FileDrop"))[0];
			}
			catch(Exception ex)
			{
				EventLogger.Log(ex.Message);
				MessageBox.Show(this, "An error occurred while loading the replacement playlist.\n\nPlease ensure the file is a supported playlist format.",
					"Replacement Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
	}
}
