using System;
using System.Drawing;
using System.Windows.Forms;
using SystemUtilities;

namespace Cambience
{
	/// <summary>
	/// The Connect dialog: user name, location and the host of the shared dictionary. The known
	/// hosts are the comma list in the setting "urls".
	/// </summary>
	public class frmOpenSD : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label lblLocation;
		private System.Windows.Forms.TextBox txtLocation;
		private System.Windows.Forms.Label lblHost;
		private System.Windows.Forms.ComboBox cbHost;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		public frmOpenSD()
		{
			InitializeComponent();

			/* FILL IN THE KNOWN HOSTS */

			foreach (string url in Settings.GetTokenArrayList("urls", ",")) {
				cbHost.Items.Add(url);
			}
			if (cbHost.Items.Count > 0) {
				cbHost.SelectedIndex = 0;
			}
		}

		public string UserName {
			get { return txtName.Text; }
			set { txtName.Text = value; }
		}

		public string UserLocation {
			get { return txtLocation.Text; }
			set { txtLocation.Text = value; }
		}

		/// <summary>
		/// The host to connect to, or "" for none.
		/// </summary>
		public string OpenURL {
			get { return cbHost.Text.Trim(); }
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
			this.lblName = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.lblLocation = new System.Windows.Forms.Label();
			this.txtLocation = new System.Windows.Forms.TextBox();
			this.lblHost = new System.Windows.Forms.Label();
			this.cbHost = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point(12, 15);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(72, 16);
			this.lblName.TabIndex = 0;
			this.lblName.Text = "User name:";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(88, 12);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(192, 20);
			this.txtName.TabIndex = 1;
			// 
			// lblLocation
			// 
			this.lblLocation.Location = new System.Drawing.Point(12, 43);
			this.lblLocation.Name = "lblLocation";
			this.lblLocation.Size = new System.Drawing.Size(72, 16);
			this.lblLocation.TabIndex = 2;
			this.lblLocation.Text = "Location:";
			// 
			// txtLocation
			// 
			this.txtLocation.Location = new System.Drawing.Point(88, 40);
			this.txtLocation.Name = "txtLocation";
			this.txtLocation.Size = new System.Drawing.Size(192, 20);
			this.txtLocation.TabIndex = 3;
			// 
			// lblHost
			// 
			this.lblHost.Location = new System.Drawing.Point(12, 71);
			this.lblHost.Name = "lblHost";
			this.lblHost.Size = new System.Drawing.Size(72, 16);
			this.lblHost.TabIndex = 4;
			this.lblHost.Text = "Host:";
			// 
			// cbHost
			// 
			this.cbHost.Location = new System.Drawing.Point(88, 68);
			this.cbHost.Name = "cbHost";
			this.cbHost.Size = new System.Drawing.Size(192, 21);
			this.cbHost.TabIndex = 5;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(124, 100);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "Connect";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(205, 100);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			// 
			// frmOpenSD
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(292, 134);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.cbHost);
			this.Controls.Add(this.lblHost);
			this.Controls.Add(this.txtLocation);
			this.Controls.Add(this.lblLocation);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.lblName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmOpenSD";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Connect";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
