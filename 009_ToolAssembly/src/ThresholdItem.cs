/*
 * A canvas item that passes an incoming scaled value through a threshold graph and sends the
 * result out through its single hook. A value arriving at socket 0 becomes the graph's input. The
 * graph's output is then pushed into the output bar, whose Updated event notifies the hook only
 * when the value differs from the last one sent. The factor spinner and the graph's boundary and
 * level edits also recompute the output. ToXML and FromXML save and restore the boundaries,
 * levels, degree and pinned state.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using CambienceEcology;
using CambienceEcology.Controls;

#endregion

namespace ToolAssembly
{
	#region Class ThresholdItem

	public class ThresholdItem : 
		EcologyItem
	{
		#region Methods

		public ThresholdItem()
			: base()
		{
			InitializeComponent();

			this.Icon = new Icon(new Icon(this.GetType(), "images.threshold.ico"), 16, 16).ToBitmap();
			// Both labels show the boundaries scaled by the graph, to two decimals.
			this.lblBoundary1.Text = this.thresholdGraph1.GetScaledValueOf(this.thresholdGraph1.GetBoundary(0)).ToString("N2");
			this.lblBoundary2.Text = this.thresholdGraph1.GetScaledValueOf(this.thresholdGraph1.GetBoundary(1)).ToString("N2");

			// The hook must be added first, because the socket on the next line reads Hooks[0];
			// each connector sits 10 pixels below the top of its bar.
			this.AddHook(new ItemHook(new ScaledValue((ItemHook)null, 0, 1, 0, 0)), this.pnlParameters.Top + this.mbOutput.Top + 10);
			this.AddSocket(new ItemSocket(), this.pnlParameters.Top + this.mbInput.Top + 10, (ItemHook)this.Hooks[0]);
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				#region cleanup

				if (components != null)
				{
					components.Dispose();
				}

				#endregion
			}

			base.Dispose(disposing);
		}
		#region InitializeComponent

		private void InitializeComponent()
		{
			this.pnlBorder = new System.Windows.Forms.Panel();
			this.thresholdGraph1 = new ToolAssembly.Controls.ThresholdGraph();
			this.nudFactor = new System.Windows.Forms.NumericUpDown();
			this.mbInput = new CambienceEcology.Controls.MagnitudeBar();
			this.mbOutput = new CambienceEcology.Controls.MagnitudeBar();
			this.pnlDetails = new System.Windows.Forms.Panel();
			this.lblBoundary2 = new System.Windows.Forms.Label();
			this.lblBoundary1 = new System.Windows.Forms.Label();
			this.pnlParameters = new System.Windows.Forms.Panel();
			this.detailHider1 = new CambienceEcology.Controls.DetailHider();
			this.panel2 = new System.Windows.Forms.Panel();
			this.pnlTitlebar.SuspendLayout();
			this.pnlMain.SuspendLayout();
			this.pnlBorder.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudFactor)).BeginInit();
			this.pnlDetails.SuspendLayout();
			this.pnlParameters.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblCaption
			// 
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size(136, 24);
			this.lblCaption.Text = "Threshold";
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
			this.pnlTitlebar.Size = new System.Drawing.Size(166, 24);
			this.toolTip.SetToolTip(this.pnlTitlebar, "Click and drag the titlebar of this item to move it in the ecology.");
			// 
			// pnlMain
			// 
			this.pnlMain.Controls.Add(this.pnlDetails);
			this.pnlMain.Controls.Add(this.detailHider1);
			this.pnlMain.Controls.Add(this.pnlParameters);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(168, 168);
			this.pnlMain.Controls.SetChildIndex(this.pnlTitlebar, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlParameters, 0);
			this.pnlMain.Controls.SetChildIndex(this.detailHider1, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlDetails, 0);
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(149, 4);
			this.btnClose.Name = "btnClose";
			this.toolTip.SetToolTip(this.btnClose, "Close Button - Click here to remove this item.");
			// 
			// btnHide
			// 
			this.btnHide.Location = new System.Drawing.Point(133, 4);
			this.btnHide.Name = "btnHide";
			this.toolTip.SetToolTip(this.btnHide, "Minimize/Restore Button - Click here to minimize or restore this item.");
			// 
			// pnlBorder
			// 
			this.pnlBorder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlBorder.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlBorder.Controls.Add(this.thresholdGraph1);
			this.pnlBorder.Location = new System.Drawing.Point(5, 8);
			this.pnlBorder.Name = "pnlBorder";
			this.pnlBorder.Size = new System.Drawing.Size(152, 58);
			this.pnlBorder.TabIndex = 21;
			// 
			// thresholdGraph1
			// 
			this.thresholdGraph1.BackColor = System.Drawing.Color.White;
			this.thresholdGraph1.Degree = 1;
			this.thresholdGraph1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.thresholdGraph1.Input = null;
			this.thresholdGraph1.Location = new System.Drawing.Point(0, 0);
			this.thresholdGraph1.Name = "thresholdGraph1";
			this.thresholdGraph1.Size = new System.Drawing.Size(150, 56);
			this.thresholdGraph1.TabIndex = 0;
			this.toolTip.SetToolTip(this.thresholdGraph1, "A graph of the transition function (black) and how the input value (blue) maps to " +
				"the output (red).");
			this.thresholdGraph1.BoundaryChanged += new ToolAssembly.Controls.ThresholdPropertyChangedHandler(this.thresholdGraph1_BoundaryChanged);
			this.thresholdGraph1.LevelChanged += new ToolAssembly.Controls.ThresholdPropertyChangedHandler(this.thresholdGraph1_LevelChanged);
			// 
			// nudFactor
			// 
			this.nudFactor.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.nudFactor.DecimalPlaces = 1;
			this.nudFactor.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nudFactor.Increment = new System.Decimal(new int[] {
																		1,
																		0,
																		0,
																		65536});
			this.nudFactor.Location = new System.Drawing.Point(63, 72);
			this.nudFactor.Maximum = new System.Decimal(new int[] {
																	  2,
																	  0,
																	  0,
																	  0});
			this.nudFactor.Minimum = new System.Decimal(new int[] {
																	  1,
																	  0,
																	  0,
																	  65536});
			this.nudFactor.Name = "nudFactor";
			this.nudFactor.Size = new System.Drawing.Size(40, 18);
			this.nudFactor.TabIndex = 23;
			this.nudFactor.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.toolTip.SetToolTip(this.nudFactor, "The exponential factor of the transition function.");
			this.nudFactor.Value = new System.Decimal(new int[] {
																	10,
																	0,
																	0,
																	65536});
			this.nudFactor.ValueChanged += new System.EventHandler(this.nudFactor_ValueChanged);
			this.nudFactor.Leave += new System.EventHandler(this.nudFactor_Leave);
			// 
			// mbInput
			// 
			this.mbInput.AllowClick = false;
			this.mbInput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mbInput.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbInput.BarForeColor = System.Drawing.Color.Blue;
			this.mbInput.Caption = "Input Value";
			this.mbInput.CenterIndicator = true;
			this.mbInput.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbInput.DecimalSnap = -1;
			this.mbInput.Default = 0;
			this.mbInput.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbInput.HilightBackBar = false;
			this.mbInput.HilightCenterIndicator = true;
			this.mbInput.HilightForeBar = true;
			this.mbInput.Location = new System.Drawing.Point(8, 8);
			this.mbInput.Maximum = 1;
			this.mbInput.Minimum = 0;
			this.mbInput.Name = "mbInput";
			this.mbInput.Origin = 0;
			this.mbInput.Size = new System.Drawing.Size(72, 24);
			this.mbInput.TabIndex = 24;
			this.toolTip.SetToolTip(this.mbInput, "The incoming value.");
			this.mbInput.Value = 0;
			// 
			// mbOutput
			// 
			this.mbOutput.AllowClick = false;
			this.mbOutput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mbOutput.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbOutput.BarForeColor = System.Drawing.Color.Red;
			this.mbOutput.Caption = "Output Value";
			this.mbOutput.CenterIndicator = true;
			this.mbOutput.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbOutput.DecimalSnap = -1;
			this.mbOutput.Default = 0;
			this.mbOutput.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbOutput.HilightBackBar = false;
			this.mbOutput.HilightCenterIndicator = true;
			this.mbOutput.HilightForeBar = true;
			this.mbOutput.Location = new System.Drawing.Point(88, 8);
			this.mbOutput.Maximum = 1;
			this.mbOutput.Minimum = 0;
			this.mbOutput.Name = "mbOutput";
			this.mbOutput.Origin = 0;
			this.mbOutput.Size = new System.Drawing.Size(72, 24);
			this.mbOutput.TabIndex = 25;
			this.toolTip.SetToolTip(this.mbOutput, "The resulting ougoing value.");
			this.mbOutput.Value = 0;
			this.mbOutput.Updated += new UpdateHandler(this.mbOutput_Updated);
			// 
			// pnlDetails
			// 
			this.pnlDetails.BackColor = System.Drawing.SystemColors.ControlLight;
			this.pnlDetails.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlDetails.Controls.Add(this.lblBoundary2);
			this.pnlDetails.Controls.Add(this.lblBoundary1);
			this.pnlDetails.Controls.Add(this.nudFactor);
			this.pnlDetails.Controls.Add(this.pnlBorder);
			this.pnlDetails.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlDetails.Location = new System.Drawing.Point(0, 70);
			this.pnlDetails.Name = "pnlDetails";
			this.pnlDetails.Size = new System.Drawing.Size(166, 96);
			this.pnlDetails.TabIndex = 40;
			// 
			// lblBoundary2
			// 
			this.lblBoundary2.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.lblBoundary2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblBoundary2.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblBoundary2.Location = new System.Drawing.Point(105, 72);
			this.lblBoundary2.Name = "lblBoundary2";
			this.lblBoundary2.Size = new System.Drawing.Size(52, 16);
			this.lblBoundary2.TabIndex = 25;
			this.lblBoundary2.Text = "0.75";
			this.lblBoundary2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblBoundary1
			// 
			this.lblBoundary1.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.lblBoundary1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblBoundary1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblBoundary1.Location = new System.Drawing.Point(5, 72);
			this.lblBoundary1.Name = "lblBoundary1";
			this.lblBoundary1.Size = new System.Drawing.Size(52, 16);
			this.lblBoundary1.TabIndex = 24;
			this.lblBoundary1.Text = "0.25";
			this.lblBoundary1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pnlParameters
			// 
			this.pnlParameters.Controls.Add(this.panel2);
			this.pnlParameters.Controls.Add(this.mbInput);
			this.pnlParameters.Controls.Add(this.mbOutput);
			this.pnlParameters.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlParameters.Location = new System.Drawing.Point(0, 24);
			this.pnlParameters.Name = "pnlParameters";
			this.pnlParameters.Size = new System.Drawing.Size(166, 40);
			this.pnlParameters.TabIndex = 41;
			// 
			// detailHider1
			// 
			this.detailHider1.Dock = System.Windows.Forms.DockStyle.Top;
			this.detailHider1.HideInterval = 1000;
			this.detailHider1.HideShowControl = this.pnlDetails;
			this.detailHider1.Location = new System.Drawing.Point(0, 64);
			this.detailHider1.Name = "detailHider1";
			this.detailHider1.ParentItem = this;
			this.detailHider1.Size = new System.Drawing.Size(166, 6);
			this.detailHider1.TabIndex = 42;
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.SystemColors.WindowText;
			this.panel2.Location = new System.Drawing.Point(85, 7);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(1, 28);
			this.panel2.TabIndex = 28;
			// 
			// ThresholdItem
			// 
			this.Caption = "Threshold";
			this.Name = "ThresholdItem";
			this.Size = new System.Drawing.Size(168, 168);
			this.pnlTitlebar.ResumeLayout(false);
			this.pnlMain.ResumeLayout(false);
			this.pnlBorder.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nudFactor)).EndInit();
			this.pnlDetails.ResumeLayout(false);
			this.pnlParameters.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
		protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
		{
			switch (index)
			{
				// Only socket 0 exists, so any other index is ignored. The input must reach the
				// graph before its Output is read.
				case 0:
					this.mbInput.ScaleData = newdata;
					this.thresholdGraph1.Input = newdata;
					this.mbOutput.ScaleData = this.thresholdGraph1.Output;
					this.mbOutput.TriggerUpdate();
					break;
			}
		}
		
		private void nudFactor_ValueChanged(object sender, System.EventArgs e)
		{
			// The spinner runs from 0.1 to 2. Values up to 1 are used as the degree as they are.
			// Values above 1 are stretched to (v - 1) * 14, so 1.5 gives a degree of 7 and 2 gives
			// 14.
			if (this.nudFactor.Value <= 1)
			{
				this.thresholdGraph1.Degree = (double)this.nudFactor.Value;
			}
			else
			{
				this.thresholdGraph1.Degree = ((double)this.nudFactor.Value - 1) * 14;
			}

			// There is no output to push until an input has arrived.
			if (this.thresholdGraph1.Output != null)
			{
				this.mbOutput.ScaleData = this.thresholdGraph1.Output;
				this.mbOutput.TriggerUpdate();
			}
		}

		public override XmlElement ToXML(XmlDocument xDoc)
		{
			XmlAttribute xAttr = null;

			XmlElement xEle = base.ToXML (xDoc);

			xAttr = xDoc.CreateAttribute("", "leftpos", "");
			xAttr.InnerText = thresholdGraph1.GetBoundary(0).ToString();
			xEle.Attributes.Append(xAttr);

			xAttr = xDoc.CreateAttribute("", "rightpos", "");
			xAttr.InnerText = thresholdGraph1.GetBoundary(1).ToString();
			xEle.Attributes.Append(xAttr);

			xAttr = xDoc.CreateAttribute("", "leftlevel", "");
			xAttr.InnerText = thresholdGraph1.GetLevel(0).ToString();
			xEle.Attributes.Append(xAttr);

			xAttr = xDoc.CreateAttribute("", "rightlevel", "");
			xAttr.InnerText = thresholdGraph1.GetLevel(1).ToString();
			xEle.Attributes.Append(xAttr);

			xAttr = xDoc.CreateAttribute("", "degree", "");
			xAttr.InnerText = thresholdGraph1.Degree.ToString();
			xEle.Attributes.Append(xAttr);

			xAttr = xDoc.CreateAttribute("", "pinned", "");
			xAttr.InnerText = detailHider1.Pinned.ToString();
			xEle.Attributes.Append(xAttr);

			return xEle;
		}
		public override void FromXML(XmlNode xNode)
		{
			base.FromXML (xNode);

			// Levels are set before boundaries. Attributes are parsed with the current culture, as
			// ToXML wrote them.
			thresholdGraph1.SetLevel(0, double.Parse(xNode.Attributes["leftlevel"].InnerText));
			thresholdGraph1.SetLevel(1, double.Parse(xNode.Attributes["rightlevel"].InnerText));
			thresholdGraph1.SetBoundary(0, double.Parse(xNode.Attributes["leftpos"].InnerText));
			thresholdGraph1.SetBoundary(1, double.Parse(xNode.Attributes["rightpos"].InnerText));
			thresholdGraph1.SetBoundary(0, double.Parse(xNode.Attributes["leftpos"].InnerText));
			double degree = double.Parse(xNode.Attributes["degree"].InnerText);
			// This undoes the spinner mapping. A degree from the minimum up to 1 is shown as it
			// is; a larger one such as 7 becomes 7 / 14 + 1 = 1.5.
			nudFactor.Value = (degree >= (double)nudFactor.Minimum && degree <= 1) ? (decimal)degree : (decimal)(degree / 14 + 1);
			// The graph takes the exact saved degree, not the value rounded by the spinner.
			thresholdGraph1.Degree = degree;

			detailHider1.Pinned = bool.Parse(xNode.Attributes["pinned"].InnerText);
		}

		private void mbOutput_Updated(object sender, ScaledValue newdata)
		{
			// Skipping unchanged values stops the same value from being sent downstream again.
			if (!newdata.IsSameAs(((ItemHook)this.Hooks[0]).LastValue))
			{
				((ItemHook)this.Hooks[0]).DoNotify(newdata);
			}
		}

		private void nudFactor_Leave(object sender, System.EventArgs e)
		{
			// Reading Value makes the control parse any text typed into it, so the typed value
			// takes effect when focus leaves.
			this.nudFactor.Value = this.nudFactor.Value;
		}

		private void thresholdGraph1_BoundaryChanged()
		{
			this.lblBoundary1.Text = this.thresholdGraph1.GetScaledValueOf(
				this.thresholdGraph1.GetBoundary(0)).ToString("N2");
			this.lblBoundary2.Text = this.thresholdGraph1.GetScaledValueOf(
				this.thresholdGraph1.GetBoundary(1)).ToString("N2");

			// With no input, Output has nothing to push, so only the labels change.
			if (this.thresholdGraph1.Input != null)
			{
				this.mbOutput.ScaleData = this.thresholdGraph1.Output;
				this.mbOutput.TriggerUpdate();
			}
		}

		private void thresholdGraph1_LevelChanged()
		{
			if (this.thresholdGraph1.Input != null)
			{
				this.mbOutput.ScaleData = this.thresholdGraph1.Output;
				this.mbOutput.TriggerUpdate();
			}
		}
		#endregion

		#region Variables

		private System.Windows.Forms.Panel pnlBorder;
		private System.Windows.Forms.NumericUpDown nudFactor;
		private CambienceEcology.Controls.MagnitudeBar mbInput;
		private CambienceEcology.Controls.MagnitudeBar mbOutput;
		private ToolAssembly.Controls.ThresholdGraph thresholdGraph1;
		
		private System.Windows.Forms.Label lblBoundary1;
		private System.Windows.Forms.Label lblBoundary2;
		private System.Windows.Forms.Panel pnlParameters;
		private CambienceEcology.Controls.DetailHider detailHider1;
		private System.Windows.Forms.Panel pnlDetails;
		private System.Windows.Forms.Panel panel2;
		
		private System.ComponentModel.IContainer components = null;
		#endregion Variables
	}

	#endregion
}
