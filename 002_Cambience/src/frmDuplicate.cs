using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cambience
{
	/// <summary>
	/// Notice shown when Cambience is already running. It closes itself (OK or after a few
	/// seconds), so Main can return.
	/// </summary>
	public class frmDuplicate : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Timer tmrClose;
		private System.ComponentModel.IContainer components = null;

		public frmDuplicate()
		{
			InitializeComponent();
			tmrClose.Enabled = true;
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
			this.lblMessage = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.tmrClose = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Location = new System.Drawing.Point(12, 12);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(268, 40);
			this.lblMessage.TabIndex = 0;
			this.lblMessage.Text = "Cambience is already running.\nUse the Cambience icon in the system tray to open it.";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(205, 60);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// tmrClose
			// 
			this.tmrClose.Interval = 5000;
			this.tmrClose.Tick += new System.EventHandler(this.btnOK_Click);
			// 
			// frmDuplicate
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 94);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.lblMessage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmDuplicate";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Cambience";
			this.ResumeLayout(false);
		}
		#endregion

		private void btnOK_Click(object sender, EventArgs e)
		{
			tmrClose.Enabled = false;
			Close();
		}
	}
}
