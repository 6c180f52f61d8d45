/*
 * A statistic node for the ecology that takes up to four inputs on sockets, shows each on a
 * MagnitudeBar, and sends the maximum, minimum or average of the connected inputs out through one
 * hook. Socket_NotifyUpdate stores the incoming value in lastval, updates the matching bar,
 * recomputes with DoOperation and notifies the hook. Changing Operation, whether by a picture-box
 * click or by FromXML, recomputes in the range of lastval and notifies again. Only inputs whose
 * socket has a connection take part, and s_ConnectionChanged disables the bars of unconnected
 * sockets. The chosen operation is saved as the "operation" XML attribute.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

using CambienceEcology;
using CambienceEcology.Controls;


namespace ToolAssembly
{
	public class AverageItem : EcologyItem
	{
		private StatisticOperation currentop;
		private MagnitudeBar[] inputs;
		/// <summary>
		/// Copy of the most recent incoming value. Its Minimum and Maximum set the range the output
		/// is computed in when Operation changes without new input.
		/// </summary>
		private ScaledValue lastval = new ScaledValue(null, 0, 1, 0, 0);

		private PictureBox pbAverage;
		private PictureBox pbMin;
		private PictureBox pbMax;
		private Panel pnlVariables;
		private MagnitudeBar mbValue4;
		private MagnitudeBar mbValue3;
		private MagnitudeBar mbValue2;
		private MagnitudeBar mbValue1;
		private MagnitudeBar mbOutput;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public AverageItem()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The order must match the AddSocket calls below, because DoOperation pairs inputs[i]
			// with Sockets[i].
			inputs = new MagnitudeBar[] {mbValue1, mbValue2, mbValue3, mbValue4};

      pbMax.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.max_small.gif"));
      pbMin.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.min_small.gif"));
      pbAverage.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.average_small.gif"));
			Icon = pbMax.Image;

			// Each connector is centred on its bar, assuming it is 15 pixels tall. Sockets add
			// pnlVariables.Top because the value bars sit inside that panel. For example, mbValue1
			// gets 40 + 16 + (24 - 15)/2 = 60.
			AddHook(new ItemHook(this.mbOutput.ScaleData),                 this.mbOutput.Top  + (this.mbOutput.Height  - 15)/2);
			AddSocket(new ItemSocket(),      this.pnlVariables.Top + this.mbValue1.Top + (this.mbValue1.Height - 15)/2, (ItemHook)this.Hooks[0]);
			AddSocket(new ItemSocket(), this.pnlVariables.Top + this.mbValue2.Top + (this.mbValue2.Height - 15)/2, (ItemHook)this.Hooks[0]);
			AddSocket(new ItemSocket(), this.pnlVariables.Top + this.mbValue3.Top + (this.mbValue3.Height - 15)/2, (ItemHook)this.Hooks[0]);
			AddSocket(new ItemSocket(), this.pnlVariables.Top + this.mbValue4.Top + (this.mbValue4.Height - 15)/2, (ItemHook)this.Hooks[0]);
			foreach(ItemSocket s in Sockets)
			{
				s.ConnectionChanged += new EventHandler(s_ConnectionChanged);
			}

			// The setter returns early if the value is unchanged. So if currentop already equals
			// Maximum, nothing is recomputed or notified here.
			this.Operation = StatisticOperation.Maximum;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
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
			this.mbOutput = new CambienceEcology.Controls.MagnitudeBar();
			this.pbAverage = new System.Windows.Forms.PictureBox();
			this.pbMin = new System.Windows.Forms.PictureBox();
			this.pbMax = new System.Windows.Forms.PictureBox();
			this.pnlVariables = new System.Windows.Forms.Panel();
			this.mbValue4 = new CambienceEcology.Controls.MagnitudeBar();
			this.mbValue3 = new CambienceEcology.Controls.MagnitudeBar();
			this.mbValue2 = new CambienceEcology.Controls.MagnitudeBar();
			this.mbValue1 = new CambienceEcology.Controls.MagnitudeBar();
			this.pnlTitlebar.SuspendLayout();
			this.pnlMain.SuspendLayout();
			this.pnlVariables.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblCaption
			// 
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size(104, 24);
			this.lblCaption.Text = "Statistic";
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
			this.pnlTitlebar.Size = new System.Drawing.Size(126, 24);
			this.toolTip.SetToolTip(this.pnlTitlebar, "Click and drag the titlebar of this item to move it in the ecology.");
			//
			// pnlMain
			//
			this.pnlMain.Controls.Add(this.pbAverage);
			this.pnlMain.Controls.Add(this.pbMin);
			this.pnlMain.Controls.Add(this.pbMax);
			this.pnlMain.Controls.Add(this.pnlVariables);
			this.pnlMain.Controls.Add(this.mbOutput);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(128, 200);
			this.pnlMain.Controls.SetChildIndex(this.mbOutput, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlVariables, 0);
			this.pnlMain.Controls.SetChildIndex(this.pbMax, 0);
			this.pnlMain.Controls.SetChildIndex(this.pbMin, 0);
			this.pnlMain.Controls.SetChildIndex(this.pbAverage, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlTitlebar, 0);
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(109, 4);
			this.btnClose.Name = "btnClose";
			this.toolTip.SetToolTip(this.btnClose, "Close Button - Click here to remove this item.");
			// 
			// btnHide
			// 
			this.btnHide.Location = new System.Drawing.Point(93, 4);
			this.btnHide.Name = "btnHide";
			this.toolTip.SetToolTip(this.btnHide, "Minimize/Restore Button - Click here to minimize or restore this item.");
			// 
			// mbOutput
			// 
			this.mbOutput.AllowClick = false;
			this.mbOutput.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.mbOutput.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbOutput.BarForeColor = System.Drawing.Color.Magenta;
			this.mbOutput.Caption = "Output";
			this.mbOutput.CenterIndicator = true;
			this.mbOutput.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbOutput.DecimalSnap = -1;
			this.mbOutput.Default = 0;
			this.mbOutput.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbOutput.HilightBackBar = false;
			this.mbOutput.HilightCenterIndicator = true;
			this.mbOutput.HilightForeBar = true;
			this.mbOutput.Location = new System.Drawing.Point(8, 168);
			this.mbOutput.Maximum = 1;
			this.mbOutput.Minimum = 0;
			this.mbOutput.Name = "mbOutput";
			this.mbOutput.Origin = 0;
			this.mbOutput.Size = new System.Drawing.Size(112, 24);
			this.mbOutput.TabIndex = 7;
			this.toolTip.SetToolTip(this.mbOutput, "The result of the operation.");
			this.mbOutput.Value = 0;
			// 
			// pbAverage
			// 
			this.pbAverage.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.pbAverage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbAverage.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbAverage.Location = new System.Drawing.Point(38, 32);
			this.pbAverage.Name = "pbAverage";
			this.pbAverage.Size = new System.Drawing.Size(16, 16);
			this.pbAverage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbAverage.TabIndex = 28;
			this.pbAverage.TabStop = false;
			this.toolTip.SetToolTip(this.pbAverage, "Average");
			this.pbAverage.Click += new System.EventHandler(this.pb_Click);
			// 
			// pbMin
			// 
			this.pbMin.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.pbMin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbMin.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbMin.Location = new System.Drawing.Point(23, 32);
			this.pbMin.Name = "pbMin";
			this.pbMin.Size = new System.Drawing.Size(16, 16);
			this.pbMin.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbMin.TabIndex = 27;
			this.pbMin.TabStop = false;
			this.toolTip.SetToolTip(this.pbMin, "Minimum");
			this.pbMin.Click += new System.EventHandler(this.pb_Click);
			// 
			// pbMax
			// 
			this.pbMax.BackColor = System.Drawing.SystemColors.Control;
			this.pbMax.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbMax.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbMax.Location = new System.Drawing.Point(8, 32);
			this.pbMax.Name = "pbMax";
			this.pbMax.Size = new System.Drawing.Size(16, 16);
			this.pbMax.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbMax.TabIndex = 26;
			this.pbMax.TabStop = false;
			this.toolTip.SetToolTip(this.pbMax, "Maximum");
			this.pbMax.Click += new System.EventHandler(this.pb_Click);
			// 
			// pnlVariables
			// 
			this.pnlVariables.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom 
				| System.Windows.Forms.AnchorStyles.Left 
				| System.Windows.Forms.AnchorStyles.Right;
			this.pnlVariables.BackColor = System.Drawing.SystemColors.ControlLight;
			this.pnlVariables.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlVariables.Controls.Add(this.mbValue4);
			this.pnlVariables.Controls.Add(this.mbValue3);
			this.pnlVariables.Controls.Add(this.mbValue2);
			this.pnlVariables.Controls.Add(this.mbValue1);
			this.pnlVariables.Location = new System.Drawing.Point(-1, 40);
			this.pnlVariables.Name = "pnlVariables";
			this.pnlVariables.Size = new System.Drawing.Size(128, 120);
			this.pnlVariables.TabIndex = 25;
			// 
			// mbValue4
			// 
			this.mbValue4.AllowClick = false;
			this.mbValue4.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.mbValue4.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbValue4.BarForeColor = System.Drawing.Color.Purple;
			this.mbValue4.Caption = "Value 4";
			this.mbValue4.CenterIndicator = true;
			this.mbValue4.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbValue4.DecimalSnap = -1;
			this.mbValue4.Default = 0;
			this.mbValue4.Enabled = false;
			this.mbValue4.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbValue4.HilightBackBar = false;
			this.mbValue4.HilightCenterIndicator = true;
			this.mbValue4.HilightForeBar = true;
			this.mbValue4.Location = new System.Drawing.Point(7, 88);
			this.mbValue4.Maximum = 1;
			this.mbValue4.Minimum = 0;
			this.mbValue4.Name = "mbValue4";
			this.mbValue4.Origin = 0;
			this.mbValue4.Size = new System.Drawing.Size(112, 24);
			this.mbValue4.TabIndex = 10;
			this.toolTip.SetToolTip(this.mbValue4, "An operand.");
			this.mbValue4.Value = 0;
			// 
			// mbValue3
			// 
			this.mbValue3.AllowClick = false;
			this.mbValue3.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.mbValue3.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbValue3.BarForeColor = System.Drawing.Color.Purple;
			this.mbValue3.Caption = "Value 3";
			this.mbValue3.CenterIndicator = true;
			this.mbValue3.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbValue3.DecimalSnap = -1;
			this.mbValue3.Default = 0;
			this.mbValue3.Enabled = false;
			this.mbValue3.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbValue3.HilightBackBar = false;
			this.mbValue3.HilightCenterIndicator = true;
			this.mbValue3.HilightForeBar = true;
			this.mbValue3.Location = new System.Drawing.Point(7, 64);
			this.mbValue3.Maximum = 1;
			this.mbValue3.Minimum = 0;
			this.mbValue3.Name = "mbValue3";
			this.mbValue3.Origin = 0;
			this.mbValue3.Size = new System.Drawing.Size(112, 24);
			this.mbValue3.TabIndex = 9;
			this.toolTip.SetToolTip(this.mbValue3, "An operand.");
			this.mbValue3.Value = 0;
			// 
			// mbValue2
			// 
			this.mbValue2.AllowClick = false;
			this.mbValue2.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.mbValue2.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbValue2.BarForeColor = System.Drawing.Color.Purple;
			this.mbValue2.Caption = "Value 2";
			this.mbValue2.CenterIndicator = true;
			this.mbValue2.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbValue2.DecimalSnap = -1;
			this.mbValue2.Default = 0;
			this.mbValue2.Enabled = false;
			this.mbValue2.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbValue2.HilightBackBar = false;
			this.mbValue2.HilightCenterIndicator = true;
			this.mbValue2.HilightForeBar = true;
			this.mbValue2.Location = new System.Drawing.Point(7, 40);
			this.mbValue2.Maximum = 1;
			this.mbValue2.Minimum = 0;
			this.mbValue2.Name = "mbValue2";
			this.mbValue2.Origin = 0;
			this.mbValue2.Size = new System.Drawing.Size(112, 24);
			this.mbValue2.TabIndex = 8;
			this.toolTip.SetToolTip(this.mbValue2, "An operand.");
			this.mbValue2.Value = 0;
			// 
			// mbValue1
			// 
			this.mbValue1.AllowClick = false;
			this.mbValue1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.mbValue1.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbValue1.BarForeColor = System.Drawing.Color.Purple;
			this.mbValue1.Caption = "Value 1";
			this.mbValue1.CenterIndicator = true;
			this.mbValue1.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbValue1.DecimalSnap = -1;
			this.mbValue1.Default = 0;
			this.mbValue1.Enabled = false;
			this.mbValue1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbValue1.HilightBackBar = false;
			this.mbValue1.HilightCenterIndicator = true;
			this.mbValue1.HilightForeBar = true;
			this.mbValue1.Location = new System.Drawing.Point(7, 16);
			this.mbValue1.Maximum = 1;
			this.mbValue1.Minimum = 0;
			this.mbValue1.Name = "mbValue1";
			this.mbValue1.Origin = 0;
			this.mbValue1.Size = new System.Drawing.Size(112, 24);
			this.mbValue1.TabIndex = 7;
			this.toolTip.SetToolTip(this.mbValue1, "An operand.");
			this.mbValue1.Value = 0;
			// 
			// AverageItem
			// 
			this.Caption = "Statistic";
			this.Name = "AverageItem";
			this.Size = new System.Drawing.Size(128, 200);
			this.pnlTitlebar.ResumeLayout(false);
			this.pnlMain.ResumeLayout(false);
			this.pnlVariables.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion


		public StatisticOperation Operation
		{
			get {return currentop;}
			set
			{
				// This check skips the redraw and the downstream notification when the same
				// operation is picked again.
				if(currentop == value)return;

				currentop = value;

				pbMax.BackColor = currentop==StatisticOperation.Maximum?SystemColors.Control:SystemColors.ControlDarkDark;
				pbMin.BackColor = currentop==StatisticOperation.Minimum?SystemColors.Control:SystemColors.ControlDarkDark;
				pbAverage.BackColor = currentop==StatisticOperation.Average?SystemColors.Control:SystemColors.ControlDarkDark;
				switch(currentop)
				{
					case StatisticOperation.Maximum:
						Icon = pbMax.Image;
						break;
					case StatisticOperation.Minimum:
						Icon = pbMin.Image;
						break;
					case StatisticOperation.Average:
						Icon = pbAverage.Image;
						break;
				}

				// The result is recomputed in lastval's range and pushed to whatever is connected
				// to the output hook.
				mbOutput.ScaleData = DoOperation(lastval);
				((ItemHook)Hooks[0]).DoNotify(mbOutput.ScaleData);
			}
		}


		/// <summary>
		/// The result copies newval, so it keeps newval's range. Each connected input is rescaled
		/// into [newval.Minimum, newval.Maximum] before it is compared or summed. With no connected
		/// inputs, Minimum returns the range maximum, Maximum returns the range minimum, and
		/// Average keeps newval's own Value. Example: connected inputs of 0.2 and 0.6 in a 0..1
		/// range give 0.2, 0.6 and 0.4.
		/// </summary>
		private ScaledValue DoOperation(ScaledValue newval)
		{
			int nops = 0;
			double datum = 0;
			ScaledValue ret = new ScaledValue(newval);
			
			switch(currentop)
			{
				case StatisticOperation.Minimum:
					// Starting at the top of the range lets any connected input lower it.
					ret.Value = ret.Maximum;
					for(int i=0; i<inputs.Length; i++)
					{
						if(((ItemSocket)Sockets[i]).Connection == null)continue;
						datum = inputs[i].ScaleData.Rescale(newval.Minimum, newval.Maximum);
						if(datum < ret.Value)
						{
							ret.Value = datum;
						}
					}
					break;
				case StatisticOperation.Maximum:
					// Starting at the bottom of the range lets any connected input raise it.
					ret.Value = ret.Minimum;
					for(int i=0; i<inputs.Length; i++)
					{
						if(((ItemSocket)Sockets[i]).Connection == null)continue;
						datum = inputs[i].ScaleData.Rescale(newval.Minimum, newval.Maximum);
						if(datum > ret.Value)
						{
							ret.Value = datum;
						}
					}
					break;
				case StatisticOperation.Average:
					for(int i=0; i<inputs.Length; i++)
					{
						if(((ItemSocket)Sockets[i]).Connection == null)continue;
						datum += inputs[i].ScaleData.Rescale(newval.Minimum, newval.Maximum);
						nops++;
					}
					// This guard avoids dividing by zero when nothing is connected.
					if(nops > 0)
					{
						ret.Value = datum/nops;
					}
					break;
			}
			return ret;
		}

		public override XmlElement ToXML(XmlDocument xDoc)
		{
			XmlAttribute xA = null;
			XmlElement xMain = base.ToXML (xDoc);

			xA = xDoc.CreateAttribute("", "operation", "");
			xA.InnerText = this.Operation.ToString();
			xMain.Attributes.Append(xA);

			return xMain;
		}

		public override void FromXML(XmlNode xNode)
		{
			base.FromXML (xNode);

			// The parse ignores case. If the attribute is missing, the indexer yields null and
			// reading InnerText throws.
			this.Operation = (StatisticOperation)Enum.Parse(typeof(StatisticOperation), 
				xNode.Attributes["operation"].InnerText, true);
		}

		#region Hooks and Sockets
		protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
		{
			// The bar for this socket is updated before DoOperation runs, so the new value is
			// already part of the result.
			lastval = new ScaledValue(newdata);
			switch(index)
			{
				case 0:
					mbValue1.ScaleData = new ScaledValue(newdata);
					mbOutput.ScaleData = DoOperation(newdata);
					((ItemHook)Hooks[0]).DoNotify(mbOutput.ScaleData);
					break;
				case 1:
					mbValue2.ScaleData = new ScaledValue(newdata);
					mbOutput.ScaleData = DoOperation(newdata);
					((ItemHook)Hooks[0]).DoNotify(mbOutput.ScaleData);
					break;
				case 2:
					mbValue3.ScaleData = new ScaledValue(newdata);
					mbOutput.ScaleData = DoOperation(newdata);
					((ItemHook)Hooks[0]).DoNotify(mbOutput.ScaleData);
					break;
				case 3:
					mbValue4.ScaleData = new ScaledValue(newdata);
					mbOutput.ScaleData = DoOperation(newdata);
					((ItemHook)Hooks[0]).DoNotify(mbOutput.ScaleData);
					break;
			}
		}
		private void s_ConnectionChanged(object sender, EventArgs e)
		{
			// The sender's position in Sockets picks the bar to enable while that socket has a
			// connection.
			switch(Sockets.IndexOf(sender))
			{
				case 0:
					mbValue1.Enabled = !(((ItemSocket)sender).Connection == null);
					break;
				case 1:
					mbValue2.Enabled = !(((ItemSocket)sender).Connection == null);
					break;
				case 2:
					mbValue3.Enabled = !(((ItemSocket)sender).Connection == null);
					break;
				case 3:
					mbValue4.Enabled = !(((ItemSocket)sender).Connection == null);
					break;
				case 4:
					mbOutput.Enabled = !(((ItemSocket)sender).Connection == null);
					break;
			}
		}
		#endregion

		#region Component events

		/// <summary>
		/// The Operation setter handles the highlighting, the icon, recomputing and notification.
		/// </summary>
		private void pb_Click(object sender, EventArgs e)
		{
			if(sender == pbMax)
			{
				Operation = StatisticOperation.Maximum;
			}
			else if(sender == pbMin)
			{
				Operation = StatisticOperation.Minimum;
			}
			else if(sender == pbAverage)
			{
				Operation = StatisticOperation.Average;
			}
		}
		#endregion
	}
}
