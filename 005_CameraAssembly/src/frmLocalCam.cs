using System;
using System.Drawing;
using System.Windows.Forms;

namespace CameraAssembly
{
	/// <summary>
	/// The pop-out window of the local camera: shows the frame it is given, scaled to the window.
	/// Closing only hides it, since the same window is shown again.
	/// </summary>
	internal class frmLocalCam : Form
	{
		private PictureBox pbView;

		public frmLocalCam()
		{
			pbView = new PictureBox();
			pbView.Dock = DockStyle.Fill;
			pbView.SizeMode = PictureBoxSizeMode.StretchImage;
			Controls.Add(pbView);
			ClientSize = new Size(320, 240);
			ShowInTaskbar = false;
			Text = "Local Camera";
		}

		public Image Image
		{
			set { pbView.Image = value; }
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if(e.CloseReason != CloseReason.UserClosing) return;
			e.Cancel = true;
			Hide();
		}
	}
}
