using System;
using System.Drawing;
using System.Windows.Forms;

namespace CameraAssembly
{
	/// <summary>
	/// The floating window of a CameraItem. Locked pins it: no border, always on top, and its
	/// opacity is then driven by the item; unlocking makes it opaque again. Closing only hides it.
	/// </summary>
	internal class frmCameraWindow : Form
	{
		private PictureBox pbView;
		private bool locked = false;

		public event EventHandler LockedChanged;

		public frmCameraWindow()
		{
			pbView = new PictureBox();
			pbView.Dock = DockStyle.Fill;
			pbView.SizeMode = PictureBoxSizeMode.StretchImage;
			Controls.Add(pbView);
			StartPosition = FormStartPosition.Manual;
			ClientSize = new Size(320, 240);
			ShowInTaskbar = false;
		}

		public Image Image
		{
			set { pbView.Image = value; }
		}

		public string Caption
		{
			set { Text = value; }
		}

		public bool Locked
		{
			get { return locked; }
			set
			{
				if(locked == value) return;
				locked = value;
				FormBorderStyle = locked ? FormBorderStyle.None : FormBorderStyle.Sizable;
				TopMost = locked;
				if(!locked) Opacity = 1;
				if(LockedChanged != null) LockedChanged(this, EventArgs.Empty);
			}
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
