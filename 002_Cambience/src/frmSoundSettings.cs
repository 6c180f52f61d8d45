using System;
using System.Drawing;
using System.Windows.Forms;
using GameSound;
using SystemUtilities;

namespace Cambience
{
	/// <summary>
	/// Sound settings: the output device and the speaker layout. OK applies them to the sound
	/// engine and saves them as "audiodevice" and "speakerconfig", which frmMain reads at start.
	/// </summary>
	public class frmSoundSettings : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblDevice;
		private System.Windows.Forms.ComboBox cbDevice;
		private System.Windows.Forms.Label lblSpeakers;
		private System.Windows.Forms.ComboBox cbSpeakers;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		public frmSoundSettings()
		{
			InitializeComponent();

			/* LIST THE DEVICES AND LAYOUTS, SELECTING THE CURRENT ONES */

			for (int i = 0; i < SoundEngine.Devices.Count; i++) {
				cbDevice.Items.Add(SoundEngine.Devices[i].Description);
				if (SoundEngine.Devices[i].DriverGuid == SoundEngine.Instance.Driver) {
					cbDevice.SelectedIndex = i;
				}
			}
			cbSpeakers.Items.AddRange(Enum.GetNames(typeof(SpeakerConfig)));
			cbSpeakers.SelectedItem = SoundEngine.Instance.SpeakerConfiguration.ToString();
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
			this.lblDevice = new System.Windows.Forms.Label();
			this.cbDevice = new System.Windows.Forms.ComboBox();
			this.lblSpeakers = new System.Windows.Forms.Label();
			this.cbSpeakers = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblDevice
			// 
			this.lblDevice.Location = new System.Drawing.Point(12, 15);
			this.lblDevice.Name = "lblDevice";
			this.lblDevice.Size = new System.Drawing.Size(80, 16);
			this.lblDevice.TabIndex = 0;
			this.lblDevice.Text = "Sound device:";
			// 
			// cbDevice
			// 
			this.cbDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbDevice.Location = new System.Drawing.Point(96, 12);
			this.cbDevice.Name = "cbDevice";
			this.cbDevice.Size = new System.Drawing.Size(184, 21);
			this.cbDevice.TabIndex = 1;
			// 
			// lblSpeakers
			// 
			this.lblSpeakers.Location = new System.Drawing.Point(12, 43);
			this.lblSpeakers.Name = "lblSpeakers";
			this.lblSpeakers.Size = new System.Drawing.Size(80, 16);
			this.lblSpeakers.TabIndex = 2;
			this.lblSpeakers.Text = "Speakers:";
			// 
			// cbSpeakers
			// 
			this.cbSpeakers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSpeakers.Location = new System.Drawing.Point(96, 40);
			this.cbSpeakers.Name = "cbSpeakers";
			this.cbSpeakers.Size = new System.Drawing.Size(184, 21);
			this.cbSpeakers.TabIndex = 3;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(124, 72);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(205, 72);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// frmSoundSettings
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(292, 106);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.cbSpeakers);
			this.Controls.Add(this.lblSpeakers);
			this.Controls.Add(this.cbDevice);
			this.Controls.Add(this.lblDevice);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmSoundSettings";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Sound Settings";
			this.ResumeLayout(false);
		}
		#endregion

		private void btnOK_Click(object sender, EventArgs e)
		{
			/* APPLY THE CHOICE, THEN SAVE IT FOR THE NEXT START */

			if (cbDevice.SelectedIndex >= 0) {
				Guid driver = SoundEngine.Devices[cbDevice.SelectedIndex].DriverGuid;
				SoundEngine.Instance.SwapDevice(driver);
				Settings.SetSetting("audiodevice", driver.ToString());
			}
			if (cbSpeakers.SelectedIndex >= 0) {
				SoundEngine.Instance.SpeakerConfiguration = (SpeakerConfig) Enum.Parse(typeof(SpeakerConfig), cbSpeakers.Text);
				Settings.SetSetting("speakerconfig", cbSpeakers.Text);
			}
			Settings.Save();
		}
	}
}
