using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Cambience
{
	/// <summary>
	/// The Dictionary Inspector window: lists the shared dictionary's keys. frmMain keeps one
	/// instance and shows it again, so closing it only hides it.
	/// </summary>
	public class frmMonitor : System.Windows.Forms.Form
	{
		public GroupLab.Networking.DictionaryInspector dictionaryInspector1;
		private System.ComponentModel.Container components = null;

		public frmMonitor()
		{
			InitializeComponent();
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
			this.dictionaryInspector1 = new GroupLab.Networking.DictionaryInspector();
			this.SuspendLayout();
			// 
			// dictionaryInspector1
			// 
			this.dictionaryInspector1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dictionaryInspector1.Location = new System.Drawing.Point(0, 0);
			this.dictionaryInspector1.Name = "dictionaryInspector1";
			this.dictionaryInspector1.Size = new System.Drawing.Size(492, 366);
			this.dictionaryInspector1.TabIndex = 0;
			// 
			// frmMonitor
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(492, 366);
			this.Controls.Add(this.dictionaryInspector1);
			this.Name = "frmMonitor";
			this.Text = "Dictionary Inspector";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMonitor_Closing);
			this.ResumeLayout(false);
		}
		#endregion

		private void frmMonitor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			/* KEEP THIS INSTANCE FOR THE NEXT SHOW */

			e.Cancel = true;
			Hide();
		}
	}
}
