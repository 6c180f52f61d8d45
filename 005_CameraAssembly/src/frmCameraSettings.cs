using System;
using System.Drawing;
using System.Windows.Forms;

using SystemUtilities;

namespace CameraAssembly
{
	/// <summary>
	/// The camera settings dialog. OK applies the values to the server and saves them as the
	/// settings the server reads at start; closing only hides it, since the dialog is reused.
	/// </summary>
	internal class frmCameraSettings : Form
	{
		private static string[] flips = { "RotateNoneFlipNone", "RotateNoneFlipX", "RotateNoneFlipY", "RotateNoneFlipXY" };

		private LocalCameraControl parent;
		private CambienceServer server = null;

		private CheckBox cbMotion;
		private CheckBox cbTransmit;
		private NumericUpDown nudFrameRate;
		private NumericUpDown nudInterval;
		private NumericUpDown nudBlend;
		private NumericUpDown nudThreshold;
		private NumericUpDown nudChange;
		private NumericUpDown nudGranularity;
		private ComboBox cmbFlip;
		private Label lblScheme;
		private Button btnOK;
		private Button btnCancel;
		private int rowtop = 8;

		public frmCameraSettings(LocalCameraControl parent)
		{
			this.parent = parent;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.cbMotion = new CheckBox();
			this.cbTransmit = new CheckBox();
			this.nudFrameRate = NewNumber("nudFrameRate", 1, 24, 0);
			this.nudInterval = NewNumber("nudInterval", 1, 100, 0);
			this.nudBlend = NewNumber("nudBlend", 0.01m, 1, 2);
			this.nudThreshold = NewNumber("nudThreshold", 1, 1530, 0);
			this.nudChange = NewNumber("nudChange", 0.01m, 100, 2);
			this.nudGranularity = NewNumber("nudGranularity", 1, 16, 0);
			this.cmbFlip = new ComboBox();
			this.lblScheme = new Label();
			this.btnOK = new Button();
			this.btnCancel = new Button();

			this.cbMotion.Text = "Motion detection";
			this.cbTransmit.Text = "Transmit picture";
			this.cmbFlip.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbFlip.Items.AddRange(flips);
			AddRow(null, this.cbMotion);
			AddRow(null, this.cbTransmit);
			AddRow("Frame rate (fps)", this.nudFrameRate);
			AddRow("Transmit every Nth frame", this.nudInterval);
			AddRow("Blend ratio", this.nudBlend);
			AddRow("Motion threshold", this.nudThreshold);
			AddRow("Change threshold (%)", this.nudChange);
			AddRow("Granularity", this.nudGranularity);
			AddRow("Flip", this.cmbFlip);
			AddRow(null, this.lblScheme);

			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			this.btnOK.Location = new Point(104, rowtop + 8);
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Location = new Point(184, rowtop + 8);
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);

			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(272, rowtop + 40);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "Camera Settings";
		}

		private static NumericUpDown NewNumber(string name, decimal min, decimal max, int decimals)
		{
			NumericUpDown nud = new NumericUpDown();
			nud.Name = name;
			nud.Minimum = min;
			nud.Maximum = max;
			nud.DecimalPlaces = decimals;
			nud.Increment = (decimals == 0) ? 1 : 0.05m;
			return nud;
		}

		private void AddRow(string caption, Control ctl)
		{
			if(caption != null)
			{
				Label lbl = new Label();
				lbl.Text = caption;
				lbl.Location = new Point(8, rowtop + 3);
				lbl.Size = new Size(144, 16);
				this.Controls.Add(lbl);
			}
			ctl.Location = new Point(caption == null ? 8 : 160, rowtop);
			ctl.Size = new Size(caption == null ? 256 : 104, 20);
			this.Controls.Add(ctl);
			rowtop += 26;
		}

		public CambienceServer Server
		{
			set
			{
				server = value;
				UpdateFromParentCam();
			}
		}

		/// <summary>
		/// Shows the server's current values and the scheme file the parent control loaded.
		/// </summary>
		public void UpdateFromParentCam()
		{
			lblScheme.Text = "Regions: " + ((parent.loadedcamerascheme == null) ? "(not saved)" : parent.loadedcamerascheme.Name);
			btnOK.Enabled = (server != null);
			if(server == null) return;
			cbMotion.Checked = server.DoMotionDetection;
			cbTransmit.Checked = server.DoTransmit;
			nudFrameRate.Value = (decimal)server.FrameRate;
			nudInterval.Value = server.FrameTransmitInterval;
			nudBlend.Value = (decimal)server.BlendRatio;
			nudThreshold.Value = server.NoiseThreshold;
			nudChange.Value = (decimal)server.ChangeThreshold;
			nudGranularity.Value = server.Granularity;
			// By value: the flips share theirs with other names (RotateNoneFlipX is Rotate180FlipY).
			cmbFlip.SelectedIndex = 0;
			for(int i = 1; i < flips.Length; i++)
				if((RotateFlipType)Enum.Parse(typeof(RotateFlipType), flips[i]) == server.Flippage) cmbFlip.SelectedIndex = i;
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			server.DoMotionDetection = cbMotion.Checked;
			server.DoTransmit = cbTransmit.Checked;
			server.FrameRate = (float)nudFrameRate.Value;
			server.FrameTransmitInterval = (int)nudInterval.Value;
			server.BlendRatio = (float)nudBlend.Value;
			server.NoiseThreshold = (int)nudThreshold.Value;
			server.ChangeThreshold = (float)nudChange.Value;
			server.Granularity = (int)nudGranularity.Value;
			server.Flippage = (RotateFlipType)Enum.Parse(typeof(RotateFlipType), (string)cmbFlip.SelectedItem);

			Settings.SetSetting("motiondetection", server.DoMotionDetection.ToString());
			Settings.SetSetting("transmit", server.DoTransmit.ToString());
			Settings.SetSetting("framerate", ((int)server.FrameRate).ToString());
			Settings.SetSetting("transmitinterval", server.FrameTransmitInterval.ToString());
			Settings.SetSetting("blendratio", server.BlendRatio.ToString());
			Settings.SetSetting("pixelthresh", server.NoiseThreshold.ToString());
			Settings.SetSetting("updatethreshold", server.ChangeThreshold.ToString());
			Settings.SetSetting("granularity", server.Granularity.ToString());
			Settings.SetSetting("flippage", (string)cmbFlip.SelectedItem);
			Settings.Save();
			Hide();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			UpdateFromParentCam();
			Hide();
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
