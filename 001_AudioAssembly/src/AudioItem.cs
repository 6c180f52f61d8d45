/*
 * Wraps one loaded sound, held as an AudioController from SoundEngine, in an ecology item with
 * play, stop, loop and mute picture buttons, a fade-speed list and two sliders for position and
 * volume. The private Audio setter is where every load and unload passes: it wires
 * FinishedPlaying, enables or disables the controls and calls UpdateState, which syncs button
 * images and the position timer. Loop and mute state live only in which image a picture box shows,
 * so the code compares against the cached image instances. Sockets feed play, position and volume
 * in from other items, and hooks report playing state and position out. ToXML and FromXML save and
 * restore the same seven attributes, and each instance sits in AudioPlug.Items from construction
 * until Dispose.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using CambienceEcology;
using CambienceEcology.Controls;
using GameSound;
using System.IO;
using SystemUtilities;

namespace AudioAssembly
{
	#region media player
	public class AudioItem : EcologyItem, IAudioItem, IMutableItem
	{
		#region variables

		#region statics

		/// <summary>
		/// One dialog instance shared by every AudioItem; used only by txtSongFile_MouseDown.
		/// </summary>
		private static OpenFileDialog ofdOpenMedia = new OpenFileDialog();

		#endregion

		#region audio

		/// <summary>
		/// Null whenever no sound is loaded; the Audio setter keeps the controls disabled in that
		/// state.
		/// </summary>
		private AudioController audio = null;
		/// <summary>
		/// These exact instances are compared by reference to read play, loop and mute state, so
		/// the picture boxes must only ever be given these objects.
		/// </summary>
		private System.Drawing.Image iPlay = null, iPause = null, iLoop = null, iOneshot = null, iUnmute = null, iMute = null;
		/// <summary>
		/// Latch for one-shot socket input: set when a rising value starts playback and cleared
		/// when the value returns to its minimum, so a held high input plays the sound once.
		/// </summary>
		private bool trigger = false;

		private MagnitudeBar mbVolume;
		private MagnitudeBar mbPosition;
		/// <summary>
		/// SynchronizingObject is set to this control, so Elapsed runs on the UI thread and may
		/// touch the sliders directly.
		/// </summary>
		private System.Timers.Timer tmrUpdatePos;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TextBox txtSongFile;
		private System.Windows.Forms.PictureBox pbPlay;
		private System.Windows.Forms.PictureBox pbStop;
		private System.Windows.Forms.PictureBox pbLoop;
		private System.Windows.Forms.PictureBox pbMute;
		private System.Windows.Forms.ComboBox cmbFade;
		private System.ComponentModel.IContainer components = null;
		#endregion
		#endregion

		#region constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public AudioItem()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this.Icon = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream( "AudioAssembly.images.note_small.gif" ) );

			#region locals
			iPlay = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream( "AudioAssembly.images.play.gif" ) );
			iPause = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream( "AudioAssembly.images.pause.gif" ) );
			iLoop = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream( "AudioAssembly.images.loop.gif" ) );
			iOneshot = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream( "AudioAssembly.images.oneshot.gif" ) );
			iUnmute = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream( "AudioAssembly.images.sound_small.gif" ) );
			iMute = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream( "AudioAssembly.images.mute_small.gif" ) );

			pbStop.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream( "AudioAssembly.images.stop.gif" ) );
			pbPlay.Image = iPlay;
			pbLoop.Image = iLoop;

			pbMute.Image = iUnmute;

			// Index 1 is "Faster"; the list entries must match SoundAlterSpeed member names
			// because FadeSpeed parses the selected text.
			cmbFade.SelectedIndex = 1;
			#endregion

			#region setup hooks and sockets

			#region hooks

			// Hook 0 carries the playing state as 0 or 1 and hook 1 the play position;
			// btnPlay_Click, btnStop_Click and tmrUpdatePos_Elapsed address them by these indices.
			AddHook( new ItemHook( new ScaledValue(null,0,1,0,0) ), panel1.Top + pbPlay.Top );
			AddHook( new ItemHook( new ScaledValue(null,0,1,0,0) ), mbPosition.Top + 10 );

			#endregion

			#region sockets

			// Socket order is play/pause, position, volume, matching the indices
			// Socket_NotifyUpdate casts to EcologyAudioSockets; the volume socket is paired with
			// no hook.
			AddSocket( new ItemSocket(), panel1.Top + pbPlay.Top, (ItemHook) Hooks[0] );
			AddSocket( new ItemSocket(), mbPosition.Top + 10, (ItemHook) Hooks[1] );
			AddSocket( new ItemSocket(), mbVolume.Top + 10, null );
			#endregion

			#endregion

			// Overrides the designer's -10000 so the slider's floor equals the -5000 level used
			// for muting.
			this.mbVolume.Minimum = -5000;

			this.Closed+=new EventHandler(AudioItem_Closed);
			// The shared registry is changed only under its SyncRoot; Dispose removes the item
			// under the same lock.
			lock (AudioPlug.Items.SyncRoot)
			{
				AudioPlug.Items.Add( this );
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Unregisters first, then recycles the controller and assigns null so the setter
			// disables the controls before the base class disposes them.
			lock (AudioPlug.Items.SyncRoot)
			{
				AudioPlug.Items.Remove( this );
			}
			if(audio != null)
			{
				audio.Recycle();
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
			this.lblCaption.Text = "Audio";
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
			this.pnlMain.Controls.Add(this.mbPosition);
			this.pnlMain.Controls.Add(this.mbVolume);
			this.pnlMain.Controls.Add(this.panel1);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(176, 144);
			this.pnlMain.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
			this.pnlMain.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
			this.pnlMain.Controls.SetChildIndex(this.panel1, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlTitlebar, 0);
			this.pnlMain.Controls.SetChildIndex(this.mbVolume, 0);
			this.pnlMain.Controls.SetChildIndex(this.mbPosition, 0);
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
			this.mbVolume.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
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
			this.mbVolume.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
			this.mbVolume.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
			this.mbVolume.Updated += new CambienceEcology.UpdateHandler(this.mbVolume_Updated);
			// 
			// mbPosition
			// 
			this.mbPosition.AllowClick = true;
			this.mbPosition.AllowDrop = true;
			this.mbPosition.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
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
			this.mbPosition.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
			this.mbPosition.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
			this.mbPosition.Updated += new CambienceEcology.UpdateHandler(this.mbPosition_Updated);
			// 
			// tmrUpdatePos
			// 
			this.tmrUpdatePos.SynchronizingObject = this;
			this.tmrUpdatePos.Elapsed += new System.Timers.ElapsedEventHandler(this.tmrUpdatePos_Elapsed);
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
			this.panel1.TabIndex = 13;
			this.panel1.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
			this.panel1.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
			// 
			// cmbFade
			// 
			this.cmbFade.AllowDrop = true;
			this.cmbFade.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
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
			this.cmbFade.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
			this.cmbFade.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
			// 
			// pbMute
			// 
			this.pbMute.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.pbMute.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbMute.Location = new System.Drawing.Point(126, 32);
			this.pbMute.Name = "pbMute";
			this.pbMute.Size = new System.Drawing.Size(18, 18);
			this.pbMute.TabIndex = 22;
			this.pbMute.TabStop = false;
			this.toolTip.SetToolTip(this.pbMute, "Mute Button - Click here to toggle muting the sound.");
			this.pbMute.Click += new System.EventHandler(this.pbMute_Click);
			this.pbMute.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
			this.pbMute.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
			// 
			// pbLoop
			// 
			this.pbLoop.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.pbLoop.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbLoop.Location = new System.Drawing.Point(150, 32);
			this.pbLoop.Name = "pbLoop";
			this.pbLoop.Size = new System.Drawing.Size(18, 18);
			this.pbLoop.TabIndex = 21;
			this.pbLoop.TabStop = false;
			this.toolTip.SetToolTip(this.pbLoop, "Loop Button - Click here to toggle loop/one-shot playback.");
			this.pbLoop.Click += new System.EventHandler(this.pbLoop_Click);
			this.pbLoop.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
			this.pbLoop.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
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
			this.pbStop.Click += new System.EventHandler(this.btnStop_Click);
			this.pbStop.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
			this.pbStop.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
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
			this.pbPlay.Click += new System.EventHandler(this.btnPlay_Click);
			this.pbPlay.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragEnter);
			this.pbPlay.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtSongFile_DragDrop);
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
			// AudioItem
			// 
			this.Caption = "Audio";
			this.Name = "AudioItem";
			this.Size = new System.Drawing.Size(176, 144);
			this.pnlTitlebar.ResumeLayout(false);
			this.pnlMain.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.tmrUpdatePos)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		#region properties

		/// <summary>
		/// The filename of the currently loaded sound.
		/// </summary>
		public string AudioFile
		{
			get
			{
				// An empty string, not null, means nothing is loaded.
				if( this.Audio == null ) return "";
				return Audio.File.FullName;
			}
			set
			{
				// The old controller is recycled before loading, so a failed load leaves the item
				// empty rather than keeping the previous sound.
				if( this.Audio != null )
				{
					Audio.Recycle();
					this.Audio = null;
				}
				try
				{
					Audio = SoundEngine.Instance.GetAudio( value );
					// The new controller takes its loop mode from the loop button image.
					Audio.Loop = (pbLoop.Image == iLoop);
				}
				catch(Exception)
				{
					this.Audio = null;
					MessageBox.Show( this, "Cambience was unable to open " + value + "\nThe file was not a valid audio format, or was corrupt.", "Error Loading Audio", MessageBoxButtons.OK, MessageBoxIcon.Error );
				}
			}
		}

		/// <summary>
		/// The currently loaded sound.
		/// </summary>
		private AudioController Audio
		{
			get
			{
				return audio;
			}
			set
			{
				// The setter neither stops nor recycles the old controller; every caller does that
				// before assigning.
				if( audio != null )
				{
					this.txtSongFile.Text = "(click to load a file)";
					audio = null;
				}
				audio = value;
				if( audio != null )
				{
					this.txtSongFile.Text = audio.File.Name;
					// Each new controller gets its own FinishedPlaying subscription so one-shot
					// endings refresh the buttons.
					audio.FinishedPlaying+=new EventHandler(audio_FinishedPlaying);
					this.pbPlay.Enabled = true;
					this.pbStop.Enabled = true;
					this.pbLoop.Enabled = true;
					this.mbPosition.Enabled = true;
					this.mbVolume.Enabled = true;
				}
				else
				{
					this.pbPlay.Enabled = false;
					this.pbStop.Enabled = false;
					this.pbLoop.Enabled = false;
					this.mbPosition.Enabled = false;
					this.mbVolume.Enabled = false;
				}
				UpdateState();
			}
		}

		/// <summary>
		/// Whether the sound should be playing back at full volume or 0 volume.
		/// </summary>
		public bool Mute
		{
			get
			{
				return pbMute.Image == iMute;
			}
			set
			{
				// Returning on no change keeps repeated sets from issuing redundant fades.
				if( this.Mute == value ) return;

				if( value )
				{
					pbMute.Image = iMute;
					// Muting drops instantly to -5000, the slider's minimum, whatever the fade
					// setting.
					if( audio != null ) audio.FadeTo( -5000, SoundAlterSpeed.Instant );
				}
				else
				{
					pbMute.Image = iUnmute;
					// Unmuting restores the slider's current value instantly, including changes
					// made while muted that mbVolume_Updated ignored.
					if( audio != null ) audio.FadeTo( (int)mbVolume.Value, SoundAlterSpeed.Instant );
				}
			}
		}

		/// <summary>
		/// The fade speed of the audio controller.
		/// </summary>
		public SoundAlterSpeed FadeSpeed
		{
			get
			{
				// Parsing ignores case, so "Slowest" yields SoundAlterSpeed.Slowest; the result
				// depends on the combo having a selected item.
				return (SoundAlterSpeed) Enum.Parse( typeof(SoundAlterSpeed), cmbFade.SelectedItem.ToString(), true );
			}
			set
			{
				cmbFade.SelectedItem = value.ToString();
			}
		}
		#endregion

		#region functions

		/// <summary>
		/// Update the sound buttons based on current playback state.
		/// </summary>
		private void UpdateState()
		{
			if( Audio == null )
			{
				pbPlay.Image = iPlay;
				pbLoop.Image = iLoop;
			}
			else
			{
				// Paused or stopped shows the play icon and halts the position timer; only active
				// playback shows pause and runs the timer.
				if( Audio.IsPaused() || !Audio.IsPlaying() )
				{
					pbPlay.Image = iPlay;
					tmrUpdatePos.Enabled = false;
				}
				else if( Audio.IsPlaying() )
				{
					pbPlay.Image = iPause;
					tmrUpdatePos.Enabled = true;
				}
				pbLoop.Image = Audio.Loop ? iLoop : iOneshot;
				// Rebuilds the position scale from 0 to Duration - 1 around the current position,
				// keeping the existing Source; a duration of 1000 gives the range 0 to 999.
				mbPosition.ScaleData = new ScaledValue( mbPosition.ScaleData.Source, 0, Audio.Duration - 1, 0, Audio.PlayPosition );
			}
		}

		/// <summary>
		/// Ask the user to pick a file, replace the sound with the new one.
		/// </summary>
		private bool ReplaceSound( FileInfo oldfile )
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "Audio Files (*.wav, *.mid, *.mp3)|*.wav;*.mid;*.mp3";
			// With no sound loaded there is no old file, and the dialog opens as it is.
			if( oldfile != null )
			{
				ofd.Title = "Replace file \"" + oldfile.Name + "\"...";
				ofd.InitialDirectory = oldfile.DirectoryName;
			}

			// Cancelling returns false without touching the current sound; FromXML treats that
			// false as a failed load.
			return ofd.ShowDialog( this ) == DialogResult.OK
				&& ReplaceSound( ofd.FileName );
		}

		/// <summary>
		/// Replace the currently loaded sound with a new one, and have it match state.
		/// </summary>
		private bool ReplaceSound( string newfile )
		{
			// If GetAudio throws, the current sound is untouched because it is only stopped
			// further down; callers catch the exception.
			AudioController tmpsound = SoundEngine.Instance.GetAudio( newfile );
				
			// Loop mode carries over from the current controller, or from the button image when
			// nothing is loaded.
			tmpsound.Loop = ( this.Audio != null ) ? this.Audio.Loop : ( pbLoop.Image == iLoop );

			// When the old sound is playing, the new one starts silent at -5000 and fades up to
			// the slider volume at the chosen fade speed, so the swap is not abrupt. Otherwise it
			// is loaded at the slider volume and left stopped. While muted it keeps to -5000.
			if( this.Audio != null && this.Audio.IsPlaying() )
			{
				tmpsound.Volume = -5000;
				tmpsound.Play();
				tmpsound.FadeTo( this.Mute ? -5000 : (int)mbVolume.Value, FadeSpeed );
			}
			else tmpsound.Volume = this.Mute ? -5000 : (int) mbVolume.Value;

			// The old sound is stopped only after the new one is started, so a fading-in
			// replacement overlaps the switch.
			if( this.Audio != null )
			{
				this.Audio.Stop();
				this.Audio.Recycle();
			}

			this.Audio = tmpsound;

			// Reaching this line always means success; failures surface as exceptions.
			return true;
		}

		/// <summary>
		/// Load a new file when user clicks the name textbox.
		/// </summary>
		private void txtSongFile_MouseDown(object sender, MouseEventArgs e)
		{
			if( ofdOpenMedia.ShowDialog() == DialogResult.OK )
				AudioFile = ofdOpenMedia.FileName;
		}

		/// <summary>
		/// Play/pause the sound when the play button is clicked.
		/// </summary>
		private void btnPlay_Click(object sender, System.EventArgs e)
		{
			// Cycles paused to unpaused, playing to paused, and stopped to playing; the button is
			// disabled while Audio is null.
			if( Audio.IsPaused() ) Audio.Unpause();
			else if( Audio.IsPlaying() ) Audio.Pause();
			else Audio.Play();
			UpdateState();
			// Reads the icon after UpdateState, so hook 0 gets 1 only when playback is now active.
			if( pbPlay.Image == iPause )
				((ItemHook)Hooks[0]).DoNotify( new ScaledValue(null,0,1,0,1) );
			else ((ItemHook)Hooks[0]).DoNotify( new ScaledValue(null,0,1,0,0) );
		}

		/// <summary>
		/// Stop the sound.
		/// </summary>
		private void btnStop_Click(object sender, System.EventArgs e)
		{
			// Stopping always reports 0 on hook 0.
			Audio.Stop();
			UpdateState();
			((ItemHook)Hooks[0]).DoNotify( new ScaledValue(null,0,1,0,0) );
		}

		/// <summary>
		/// Sound has finished, update the state.
		/// </summary>
		private void audio_FinishedPlaying(object sender, System.EventArgs e)
		{
			// A looping sound keeps playing, so only a one-shot needs the buttons and timer
			// refreshed.
			if( !Audio.Loop ) UpdateState();
		}

		/// <summary>
		/// Update the sound play position indicator.
		/// </summary>
		private void tmrUpdatePos_Elapsed(object sender, ElapsedEventArgs e)
		{
			// The timer turns itself off once the sound is gone.
			if( Audio == null )
			{
				tmrUpdatePos.Enabled = false;
				return;
			}
			// The slider follows the sound, then hook 1 receives a copy of its scale data.
			this.mbPosition.Value = Audio.PlayPosition;

			((ItemHook)Hooks[1]).DoNotify( new ScaledValue(this.mbPosition.ScaleData) );
		}

		/// <summary>
		/// Update the sound play position.
		/// </summary>
		private void mbPosition_Updated(object sender, ScaledValue newdata)
		{
			// Dragging the position slider seeks the sound.
			if( Audio != null )
				Audio.PlayPosition = newdata.Value;
		}

		/// <summary>
		/// Update the sound volume.
		/// </summary>
		private void mbVolume_Updated(object sender, ScaledValue newdata)
		{
			// While muted, slider moves are kept on the slider but not applied; unmuting applies
			// them.
			if( this.Mute ) return;

			if( Audio != null )
				Audio.FadeTo( (int)newdata.Value, FadeSpeed );
		}

		/// <summary>
		/// Toggle loop mode.
		/// </summary>
		private void pbLoop_Click(object sender, System.EventArgs e)
		{
			// The image is the source of loop state, so it is toggled first and then copied to the
			// controller.
			pbLoop.Image = (pbLoop.Image == iLoop) ? iOneshot : iLoop;
			Audio.Loop = (pbLoop.Image == iLoop);
		}

		/// <summary>
		/// Stop playback when the sound item is removed.
		/// </summary>
		private void AudioItem_Closed(object sender, EventArgs e)
		{
			// Closing stops the timer and playback; the controller itself is recycled later in
			// Dispose.
			this.tmrUpdatePos.Stop();
			if( audio != null && audio.IsPlaying() )
				audio.Stop();
		}

		private void pbMute_Click(object sender, EventArgs e)
		{
			this.Mute = !this.Mute;
		}

		/// <summary>
		/// Load a new source file.
		/// </summary>
		private void txtSongFile_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				// Passing the current file lets the dialog open in its folder; load errors are
				// logged and shown, and cancelling does nothing.
				ReplaceSound( this.Audio != null ? this.Audio.File : null );
			}
			catch(Exception err)
			{
				EventLogger.Log( err.Message );
				MessageBox.Show( this, "An error occurred while loading the replacement sound.\n\nPlease ensure the sound is a supported file type.", "Replacement Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}

		/// <summary>
		/// Convert this item into an XML node.
		/// </summary>
		public override XmlElement ToXML( XmlDocument xDoc )
		{
			XmlAttribute tmpatt = null;
			// Writes audiofile, loop, playing, mute, position, volume and transition, the names
			// FromXML reads back; volume is the slider value even while muted.
			XmlElement tmpnode = base.ToXML(xDoc);
			
			// Paths are escaped through EcologyManager and left empty when nothing is loaded.
			tmpatt = xDoc.CreateAttribute("","audiofile","");
			if( this.Audio != null )
				tmpatt.InnerText = CambienceEcology.EcologyManager.EscapePath( this.Audio.File.FullName );
			else tmpatt.InnerText = "";
			tmpnode.Attributes.Append( tmpatt );

			tmpatt = xDoc.CreateAttribute("","loop","");
			// bool.ToString writes "True" or "False", which bool.Parse reads back.
			tmpatt.InnerText = (this.pbLoop.Image == iLoop).ToString();
			tmpnode.Attributes.Append( tmpatt );

			tmpatt = xDoc.CreateAttribute("","playing","");
			if( this.Audio != null ) tmpatt.InnerText = Audio.IsPlaying().ToString();
			else tmpatt.InnerText = false.ToString();
			tmpnode.Attributes.Append( tmpatt );

			tmpatt = xDoc.CreateAttribute("","mute","");
			tmpatt.InnerText = this.Mute.ToString();
			tmpnode.Attributes.Append( tmpatt );

			tmpatt = xDoc.CreateAttribute("","position","");
			tmpatt.InnerText = this.mbPosition.Value.ToString();
			tmpnode.Attributes.Append( tmpatt );

			tmpatt = xDoc.CreateAttribute("","volume","");
			tmpatt.InnerText = this.mbVolume.Value.ToString();
			tmpnode.Attributes.Append( tmpatt );

			tmpatt = xDoc.CreateAttribute("","transition","");
			// Saved as the enum name so FromXML can find it with IndexOf in the combo list.
			tmpatt.InnerText = this.FadeSpeed.ToString();
			tmpnode.Attributes.Append( tmpatt );

			return tmpnode;
		}

		/// <summary>
		/// Parse this item's data from the given XML node.
		/// </summary>
		public override void FromXML( XmlNode xNode )
		{
			// Order matters: load the file, then restore loop, mute, position, volume and fade,
			// and start playback last with those settings in place.
			base.FromXML (xNode);
			try
			{
				FileInfo file = new FileInfo( CambienceEcology.EcologyManager.UnescapePath(xNode.Attributes["audiofile"].InnerText) );
				// A missing file asks the user for a replacement; cancelling throws so the catch
				// below clears Audio and reports the error.
				if( file.Exists )
					this.Audio = SoundEngine.Instance.GetAudio( file.FullName );
				else
				{
					if( !ReplaceSound( file ) ) throw new Exception( "No replacement file was specified." );
				}
			}
			catch(Exception)
			{
				this.Audio = null;
				MessageBox.Show( this, "Cambience was unable to open " + xNode.Attributes["audiofile"].InnerText + "\nThe file was not a valid audio format, or was corrupt.", "Error Loading Audio", MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
			// The loop image is restored even when no sound loaded, so a later load inherits it.
			pbLoop.Image = bool.Parse( xNode.Attributes["loop"].InnerText ) ? iLoop : iOneshot;
			if( Audio != null ) Audio.Loop = (pbLoop.Image == iLoop);
			// Mute is restored before the volume, so mbVolume_Updated, which ignores changes while
			// muted, cannot lift a muted sound.
			this.Mute = bool.Parse( xNode.Attributes["mute"].InnerText );
			mbPosition.Value = double.Parse( xNode.Attributes["position"].InnerText );
			mbPosition.TriggerUpdate();
			mbVolume.Value = double.Parse( xNode.Attributes["volume"].InnerText );
			mbVolume.TriggerUpdate();
			// IndexOf gives -1 when the saved name is not in the list, which clears the selection.
			cmbFade.SelectedIndex = cmbFade.Items.IndexOf(xNode.Attributes["transition"].InnerText);

			// Reusing btnPlay_Click also notifies hook 0 that playback started.
			if( Audio != null && bool.Parse( xNode.Attributes["playing"].InnerText ) )
				btnPlay_Click(null,new EventArgs());
		}

		protected override void Socket_NotifyUpdate( ItemSocket sender, int index, ScaledValue newdata )
		{
			switch( (EcologyAudioSockets) index )
			{
				case EcologyAudioSockets.PlayPause:
					if( Audio == null ) break;
					
					// Looping sounds follow the input level: at its minimum the sound pauses, and
					// above it a paused sound resumes.
					if( Audio.Loop )
					{
						// looping, so we want to pause/unpause based on transition from 0 to 1.
						if( newdata.Value == newdata.Minimum && !this.Audio.IsPaused() )
						{
							Audio.Pause();
						}
						else if( newdata.Value > newdata.Minimum && Audio.IsPaused() )
						{
							Audio.Unpause();
						}
						
						UpdateState();
					}
					else
					{
						// not looping, so transition just plays once.
						if( newdata.Value > newdata.Minimum && !trigger && !this.Audio.IsPlaying() )
						{
							// With one-shot input, 0 to 1 plays, staying at 1 does nothing, 1 to 0
							// clears the latch, and the next rise plays again if the sound has
							// ended.
							trigger = true;
							Audio.Play();
							UpdateState();
						}
						else if( newdata.Value == newdata.Minimum ) trigger = false;
					}
					((ItemHook)this.Hooks[(int)EcologyAudioHooks.PlayingState]).DoNotify( new ScaledValue(null,0,1,0,Audio.IsPlaying()?1:0) );

					break;

				case EcologyAudioSockets.PlayPosition:

					// The incoming value is rescaled from its own range to the slider's
					// Minimum..Maximum before being set.
					mbPosition.Value = newdata.Rescale( mbPosition.Minimum, mbPosition.Maximum );
					mbPosition.TriggerUpdate();

					((ItemHook)this.Hooks[(int)EcologyAudioHooks.PlayPosition]).DoNotify( new ScaledValue(mbPosition.ScaleData) );

					break;

				case EcologyAudioSockets.Volume:

					// Volume input is rescaled onto the slider's -5000..0 range and reported to no
					// hook.
					mbVolume.Value = newdata.Rescale( mbVolume.Minimum, mbVolume.Maximum );
					mbVolume.TriggerUpdate();

					break;
			}
		}
		#endregion

		#region events for drag-drop

		private void txtSongFile_DragEnter(object sender, DragEventArgs e)
		{
			// Accepts another IAudioItem or exactly one file with a listed extension; anything
			// else gets DragDropEffects.None.
			if( e.Data.GetDataPresent("EcologyItem") )
			{
				IEcologyItem ieq = (IEcologyItem) e.Data.GetData( "EcologyItem" );
				if( ieq is IAudioItem )
				{
					e.Effect = e.AllowedEffect;
					return;
				}
			}
			else if( e.Data.GetDataPresent("FileDrop") )
			{
				if( ((string[])e.Data.GetData("FileDrop")).Length == 1 )
				{
					FileInfo file = new FileInfo( ((string[])e.Data.GetData("FileDrop"))[0] );
					// Wrapping the extension as "*.ext;" stops partial matches: ".MP3" becomes
					// "*.mp3;" and is found, while ".mi" becomes "*.mi;" and is not.
					if( "*.mp3;*.mid;*.midi;*.rmi;*.wav;".IndexOf( "*" + file.Extension.ToLower() + ";" ) >= 0 )
					{
						e.Effect = e.AllowedEffect;
						return;
					}
				}
			}
			e.Effect = DragDropEffects.None;
		}

		/// <summary>
		/// Load a value when an accepted draggable is dropped here.
		/// </summary>
		private void txtSongFile_DragDrop(object sender, DragEventArgs e)
		{
			try
			{
				if( e.Data.GetDataPresent("EcologyItem") )
				{
					// Dropping another audio item copies its file path; ReplaceSound keeps this
					// item's playing state and loop mode.
					ReplaceSound( ((IAudioItem)e.Data.GetData( "EcologyItem" )).AudioFile );
				}
				else if( e.Data.GetDataPresent("FileDrop") )
				{
					// Only the first path is used; DragEnter already limited drops to a single
					// file.
					ReplaceSound( ((string[])e.Data.GetData("FileDrop"))[0] );
				}
			}
			catch(Exception err)
			{
				EventLogger.Log( err.Message );
				MessageBox.Show( this, "An error occurred while loading the replacement sound.\n\nPlease ensure the sound is a supported file type.", "Replacement Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}
		#endregion
	}
	#endregion
}
