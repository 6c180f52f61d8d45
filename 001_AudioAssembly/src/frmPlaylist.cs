using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CambienceEcology.Controls;

namespace AudioAssembly
{
	/// <summary>
	/// The external player window of a PlaylistItem: the list, the track now playing and the
	/// transport. The item wires the controls; closing the window only hides it.
	/// </summary>
	public class frmPlaylist : System.Windows.Forms.Form
	{
		internal System.Windows.Forms.TextBox txtNowPlaying;
		internal MagnitudeBar mbPosition;
		internal System.Windows.Forms.PictureBox pbPrevious;
		internal System.Windows.Forms.PictureBox pbPlay;
		internal System.Windows.Forms.PictureBox pbStop;
		internal System.Windows.Forms.PictureBox pbNext;
		internal System.Windows.Forms.PictureBox pbOrder;
		internal System.Windows.Forms.PictureBox pbMute;
		internal MiniTrackbar mtMaxVolume;
		internal System.Windows.Forms.ListView lvList;
		private System.Windows.Forms.ColumnHeader chFile;
		private System.Windows.Forms.ImageList imlList;
		private System.Windows.Forms.ToolTip toolTip;
		private System.ComponentModel.IContainer components;

		public frmPlaylist()
		{
			InitializeComponent();

			// List icons: 0 idle, 1 playing.
			imlList.Images.Add(Image.FromStream(GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.note_small.gif")));
			imlList.Images.Add(Image.FromStream(GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.play.gif")));
		}

		/// <summary>
		/// The title bar icon, taken from the item's image.
		/// </summary>
		public Image WindowIcon
		{
			set { this.Icon = Icon.FromHandle(new Bitmap(value).GetHicon()); }
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// The item owns the window: closing hides it, and the item disposes it.
			e.Cancel = true;
			Hide();
			base.OnClosing(e);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.txtNowPlaying = new System.Windows.Forms.TextBox();
			this.mbPosition = new CambienceEcology.Controls.MagnitudeBar();
			this.pbPrevious = new System.Windows.Forms.PictureBox();
			this.pbPlay = new System.Windows.Forms.PictureBox();
			this.pbStop = new System.Windows.Forms.PictureBox();
			this.pbNext = new System.Windows.Forms.PictureBox();
			this.pbOrder = new System.Windows.Forms.PictureBox();
			this.pbMute = new System.Windows.Forms.PictureBox();
			this.mtMaxVolume = new CambienceEcology.Controls.MiniTrackbar();
			this.lvList = new System.Windows.Forms.ListView();
			this.chFile = new System.Windows.Forms.ColumnHeader();
			this.imlList = new System.Windows.Forms.ImageList(this.components);
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// txtNowPlaying
			// 
			this.txtNowPlaying.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.txtNowPlaying.BackColor = System.Drawing.SystemColors.Control;
			this.txtNowPlaying.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtNowPlaying.Location = new System.Drawing.Point(8, 8);
			this.txtNowPlaying.Name = "txtNowPlaying";
			this.txtNowPlaying.ReadOnly = true;
			this.txtNowPlaying.Size = new System.Drawing.Size(224, 13);
			this.txtNowPlaying.TabIndex = 0;
			this.txtNowPlaying.Text = "(nothing playing)";
			this.toolTip.SetToolTip(this.txtNowPlaying, "The track now playing.");
			// 
			// mbPosition
			// 
			this.mbPosition.AllowClick = true;
			this.mbPosition.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.mbPosition.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbPosition.BarForeColor = System.Drawing.Color.Aqua;
			this.mbPosition.Caption = "Play Position";
			this.mbPosition.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbPosition.Location = new System.Drawing.Point(8, 24);
			this.mbPosition.Maximum = 1;
			this.mbPosition.Minimum = 0;
			this.mbPosition.Name = "mbPosition";
			this.mbPosition.Size = new System.Drawing.Size(224, 24);
			this.mbPosition.TabIndex = 1;
			this.toolTip.SetToolTip(this.mbPosition, "The current playback position in the track.");
			// 
			// pbPrevious
			// 
			this.pbPrevious.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbPrevious.Location = new System.Drawing.Point(8, 56);
			this.pbPrevious.Name = "pbPrevious";
			this.pbPrevious.Size = new System.Drawing.Size(18, 18);
			this.pbPrevious.TabStop = false;
			this.toolTip.SetToolTip(this.pbPrevious, "Previous Button - Click here to go back one track.");
			// 
			// pbPlay
			// 
			this.pbPlay.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbPlay.Location = new System.Drawing.Point(32, 56);
			this.pbPlay.Name = "pbPlay";
			this.pbPlay.Size = new System.Drawing.Size(18, 18);
			this.pbPlay.TabStop = false;
			this.toolTip.SetToolTip(this.pbPlay, "Play/Pause Button - Click here to play or pause the track.");
			// 
			// pbStop
			// 
			this.pbStop.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbStop.Location = new System.Drawing.Point(56, 56);
			this.pbStop.Name = "pbStop";
			this.pbStop.Size = new System.Drawing.Size(18, 18);
			this.pbStop.TabStop = false;
			this.toolTip.SetToolTip(this.pbStop, "Stop Button - Click here to stop playback.");
			// 
			// pbNext
			// 
			this.pbNext.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbNext.Location = new System.Drawing.Point(80, 56);
			this.pbNext.Name = "pbNext";
			this.pbNext.Size = new System.Drawing.Size(18, 18);
			this.pbNext.TabStop = false;
			this.toolTip.SetToolTip(this.pbNext, "Next Button - Click here to skip to the next track.");
			// 
			// pbOrder
			// 
			this.pbOrder.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbOrder.Location = new System.Drawing.Point(112, 56);
			this.pbOrder.Name = "pbOrder";
			this.pbOrder.Size = new System.Drawing.Size(18, 18);
			this.pbOrder.TabStop = false;
			this.toolTip.SetToolTip(this.pbOrder, "Order Button - Click here to toggle between Ordered and Random playback modes.");
			// 
			// pbMute
			// 
			this.pbMute.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbMute.Location = new System.Drawing.Point(136, 56);
			this.pbMute.Name = "pbMute";
			this.pbMute.Size = new System.Drawing.Size(18, 18);
			this.pbMute.TabStop = false;
			this.toolTip.SetToolTip(this.pbMute, "Mute Button - Click here to toggle muting on and off.");
			// 
			// mtMaxVolume
			// 
			this.mtMaxVolume.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.mtMaxVolume.Location = new System.Drawing.Point(8, 80);
			this.mtMaxVolume.Name = "mtMaxVolume";
			this.mtMaxVolume.Size = new System.Drawing.Size(224, 8);
			this.mtMaxVolume.TabIndex = 2;
			this.toolTip.SetToolTip(this.mtMaxVolume, "Maximum Volume - the highest volume a link can set.");
			// 
			// lvList
			// 
			this.lvList.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.lvList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.chFile });
			this.lvList.FullRowSelect = true;
			this.lvList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lvList.HideSelection = false;
			this.lvList.Location = new System.Drawing.Point(8, 96);
			this.lvList.MultiSelect = false;
			this.lvList.Name = "lvList";
			this.lvList.Size = new System.Drawing.Size(224, 168);
			this.lvList.SmallImageList = this.imlList;
			this.lvList.TabIndex = 3;
			this.lvList.View = System.Windows.Forms.View.Details;
			this.toolTip.SetToolTip(this.lvList, "The playlist - double click a track to play it.");
			// 
			// chFile
			// 
			this.chFile.Text = "File";
			this.chFile.Width = 200;
			// 
			// imlList
			// 
			this.imlList.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
			this.imlList.ImageSize = new System.Drawing.Size(16, 16);
			this.imlList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// frmPlaylist
			// 
			this.ClientSize = new System.Drawing.Size(240, 272);
			this.Controls.Add(this.lvList);
			this.Controls.Add(this.mtMaxVolume);
			this.Controls.Add(this.pbMute);
			this.Controls.Add(this.pbOrder);
			this.Controls.Add(this.pbNext);
			this.Controls.Add(this.pbStop);
			this.Controls.Add(this.pbPlay);
			this.Controls.Add(this.pbPrevious);
			this.Controls.Add(this.mbPosition);
			this.Controls.Add(this.txtNowPlaying);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "frmPlaylist";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Playlist Player";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
