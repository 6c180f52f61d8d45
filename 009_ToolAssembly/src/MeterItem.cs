/*
 * A Windows Forms ecology item that shows a scaled value on a magnitude bar and lets the user edit
 * its minimum, maximum and value in three numeric fields. Data arrives through one socket and is
 * passed on through one hook after changes from the socket, the meter, the fields or loaded XML.
 * UpdateState is the shared path that brings the fields, labels and meter into line, and the
 * updating flag keeps the change events it raises from re-entering it. Connecting the socket hides
 * the fields and stops clicks on the meter.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using CambienceEcology;

namespace ToolAssembly
{
	/// <summary>
	/// UI for visualization tool.
	/// </summary>
	public class MeterItem : CambienceEcology.EcologyItem
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private CambienceEcology.Controls.MagnitudeBar mbMeter;
		private System.Windows.Forms.NumericUpDown nudMinimum;
		private System.Windows.Forms.NumericUpDown nudMaximum;
		private System.Windows.Forms.NumericUpDown nudValue;
		private System.Windows.Forms.Panel pnlValue;
		private System.Windows.Forms.Label lblMinimum;
		private System.Windows.Forms.Label lblMaximum;
		private System.Windows.Forms.Label lblValue;

		/// <summary>
		/// True while UpdateState runs; UpdateState and nud_ValueChanged return at once while it is
		/// set, so the field changes UpdateState makes do not recurse or send extra notifications.
		/// </summary>
		private bool updating = false;

		// ====================
		//  Auto-generated Code
		// ====================
		private System.ComponentModel.IContainer components = null;

		public MeterItem() : base()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();

			//
			// Set icon for this control.
			//
			this.Icon = new Icon(new Icon(this.GetType(), "images.meter.ico"), 16, 16).ToBitmap();

			//
			// Add the socket and hook
			//
			this.AddHook(new ItemHook(new ScaledValue(null, 0, 1, 0, 0)), (pnlValue.Top + (pnlValue.Height - 15) / 2));
			// The socket sits at the hook's height, centred on pnlValue for a 15-pixel connector,
			// and is bound to hook 0; with pnlValue at top 56 and height 48 this gives 56 + (33 /
			// 2) = 72.
			this.AddSocket(new ItemSocket(), (pnlValue.Top + (pnlValue.Height - 15) / 2), (ItemHook) this.Hooks[0]);

			//
			// Handle socket events
			//
			foreach(ItemSocket scanning in this.Sockets) {
				// Lets s_ConnectionChanged switch the manual controls on or off when a connection
				// is made or removed.
				scanning.ConnectionChanged += new EventHandler(s_ConnectionChanged);
			}

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing) {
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
			this.lblMinimum = new System.Windows.Forms.Label();
			this.lblMaximum = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.pnlValue = new System.Windows.Forms.Panel();
			this.nudValue = new System.Windows.Forms.NumericUpDown();
			this.lblValue = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.mbMeter = new CambienceEcology.Controls.MagnitudeBar();
			this.nudMinimum = new System.Windows.Forms.NumericUpDown();
			this.nudMaximum = new System.Windows.Forms.NumericUpDown();
			this.pnlTitlebar.SuspendLayout();
			this.pnlMain.SuspendLayout();
			this.pnlValue.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudValue)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudMinimum)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudMaximum)).BeginInit();
			this.SuspendLayout();
			// 
			// lblCaption
			// 
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Text = "Meter";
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
			this.toolTip.SetToolTip(this.pnlTitlebar, "Click and drag the titlebar of this item to move it in the ecology.");
			// 
			// pnlMain
			// 
			this.pnlMain.Controls.Add(this.nudMinimum);
			this.pnlMain.Controls.Add(this.pnlValue);
			this.pnlMain.Controls.Add(this.lblMinimum);
			this.pnlMain.Controls.Add(this.label1);
			this.pnlMain.Controls.Add(this.nudMaximum);
			this.pnlMain.Controls.Add(this.label2);
			this.pnlMain.Controls.Add(this.lblMaximum);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(152, 136);
			this.pnlMain.Controls.SetChildIndex(this.lblMaximum, 0);
			this.pnlMain.Controls.SetChildIndex(this.label2, 0);
			this.pnlMain.Controls.SetChildIndex(this.nudMaximum, 0);
			this.pnlMain.Controls.SetChildIndex(this.label1, 0);
			this.pnlMain.Controls.SetChildIndex(this.lblMinimum, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlValue, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlTitlebar, 0);
			this.pnlMain.Controls.SetChildIndex(this.nudMinimum, 0);
			// 
			// btnClose
			// 
			this.btnClose.Name = "btnClose";
			this.toolTip.SetToolTip(this.btnClose, "Close Button - Click here to remove this item.");
			// 
			// btnHide
			// 
			this.btnHide.Name = "btnHide";
			this.toolTip.SetToolTip(this.btnHide, "Minimize/Restore Button - Click here to minimize or restore this item.");
			// 
			// lblMinimum
			// 
			this.lblMinimum.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lblMinimum.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblMinimum.ForeColor = System.Drawing.Color.Blue;
			this.lblMinimum.Location = new System.Drawing.Point(72, 32);
			this.lblMinimum.Name = "lblMinimum";
			this.lblMinimum.Size = new System.Drawing.Size(64, 16);
			this.lblMinimum.TabIndex = 3;
			this.lblMinimum.Text = "0.00";
			this.lblMinimum.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolTip.SetToolTip(this.lblMinimum, "The current minimum value.");
			// 
			// lblMaximum
			// 
			this.lblMaximum.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lblMaximum.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblMaximum.ForeColor = System.Drawing.Color.Red;
			this.lblMaximum.Location = new System.Drawing.Point(72, 112);
			this.lblMaximum.Name = "lblMaximum";
			this.lblMaximum.Size = new System.Drawing.Size(64, 16);
			this.lblMaximum.TabIndex = 4;
			this.lblMaximum.Text = "1.00";
			this.lblMaximum.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolTip.SetToolTip(this.lblMaximum, "The current maximum value.");
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 7;
			this.label1.Text = "Minimum =";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 112);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.TabIndex = 8;
			this.label2.Text = "Maximum =";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pnlValue
			// 
			this.pnlValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlValue.BackColor = System.Drawing.SystemColors.ControlLight;
			this.pnlValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlValue.Controls.Add(this.nudValue);
			this.pnlValue.Controls.Add(this.lblValue);
			this.pnlValue.Controls.Add(this.label3);
			this.pnlValue.Controls.Add(this.mbMeter);
			this.pnlValue.Location = new System.Drawing.Point(-1, 56);
			this.pnlValue.Name = "pnlValue";
			this.pnlValue.Size = new System.Drawing.Size(152, 48);
			this.pnlValue.TabIndex = 9;
			// 
			// nudValue
			// 
			this.nudValue.DecimalPlaces = 2;
			this.nudValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nudValue.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(192)));
			this.nudValue.Location = new System.Drawing.Point(64, 6);
			this.nudValue.Maximum = new System.Decimal(new int[] {
																									 10000,
																									 0,
																									 0,
																									 0});
			this.nudValue.Minimum = new System.Decimal(new int[] {
																									 10000,
																									 0,
																									 0,
																									 -2147483648});
			this.nudValue.Name = "nudValue";
			this.nudValue.Size = new System.Drawing.Size(72, 20);
			this.nudValue.TabIndex = 13;
			this.nudValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.nudValue, "A constant used as the value for signal output.");
			this.nudValue.UpDownAlign = System.Windows.Forms.LeftRightAlignment.Left;
			this.nudValue.ValueChanged += new System.EventHandler(this.nud_ValueChanged);
			this.nudValue.Leave += new System.EventHandler(this.nudValue_Leave);
			// 
			// lblValue
			// 
			this.lblValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lblValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblValue.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(192)));
			this.lblValue.Location = new System.Drawing.Point(71, 8);
			this.lblValue.Name = "lblValue";
			this.lblValue.Size = new System.Drawing.Size(64, 16);
			this.lblValue.TabIndex = 10;
			this.lblValue.Text = "0.00";
			this.lblValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolTip.SetToolTip(this.lblValue, "The current value.");
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(7, 8);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 16);
			this.label3.TabIndex = 12;
			this.label3.Text = "Value =";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// mbMeter
			// 
			this.mbMeter.AllowClick = true;
			this.mbMeter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.mbMeter.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbMeter.BarForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(192)));
			this.mbMeter.Caption = "";
			this.mbMeter.CenterIndicator = true;
			this.mbMeter.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbMeter.DecimalSnap = -1;
			this.mbMeter.Default = 0;
			this.mbMeter.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbMeter.HilightBackBar = false;
			this.mbMeter.HilightCenterIndicator = true;
			this.mbMeter.HilightForeBar = true;
			this.mbMeter.Location = new System.Drawing.Point(7, 16);
			this.mbMeter.Maximum = 1;
			this.mbMeter.Minimum = 0;
			this.mbMeter.Name = "mbMeter";
			this.mbMeter.Origin = 0;
			this.mbMeter.Size = new System.Drawing.Size(136, 24);
			this.mbMeter.TabIndex = 11;
			this.toolTip.SetToolTip(this.mbMeter, "The current value meter.  Click to alter the value.");
			this.mbMeter.Value = 0;
			this.mbMeter.ValueChanged += new System.EventHandler(this.mbMeter_ValueChanged);
			// 
			// nudMinimum
			// 
			this.nudMinimum.DecimalPlaces = 2;
			this.nudMinimum.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nudMinimum.ForeColor = System.Drawing.Color.Blue;
			this.nudMinimum.Location = new System.Drawing.Point(64, 30);
			this.nudMinimum.Maximum = new System.Decimal(new int[] {
																															 0,
																															 0,
																															 0,
																															 0});
			this.nudMinimum.Minimum = new System.Decimal(new int[] {
																															 10000,
																															 0,
																															 0,
																															 -2147483648});
			this.nudMinimum.Name = "nudMinimum";
			this.nudMinimum.Size = new System.Drawing.Size(72, 20);
			this.nudMinimum.TabIndex = 10;
			this.nudMinimum.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.nudMinimum, "A constant used as the minimum for signal output.");
			this.nudMinimum.UpDownAlign = System.Windows.Forms.LeftRightAlignment.Left;
			this.nudMinimum.ValueChanged += new System.EventHandler(this.nud_ValueChanged);
			this.nudMinimum.Leave += new System.EventHandler(this.nudMinimum_Leave);
			// 
			// nudMaximum
			// 
			this.nudMaximum.DecimalPlaces = 2;
			this.nudMaximum.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nudMaximum.ForeColor = System.Drawing.Color.Red;
			this.nudMaximum.Location = new System.Drawing.Point(64, 110);
			this.nudMaximum.Maximum = new System.Decimal(new int[] {
																															 10000,
																															 0,
																															 0,
																															 0});
			this.nudMaximum.Minimum = new System.Decimal(new int[] {
																															 1,
																															 0,
																															 0,
																															 0});
			this.nudMaximum.Name = "nudMaximum";
			this.nudMaximum.Size = new System.Drawing.Size(72, 20);
			this.nudMaximum.TabIndex = 11;
			this.nudMaximum.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.nudMaximum, "A constant used as the maximum for signal output.");
			this.nudMaximum.UpDownAlign = System.Windows.Forms.LeftRightAlignment.Left;
			this.nudMaximum.Value = new System.Decimal(new int[] {
																															 1,
																															 0,
																															 0,
																															 0});
			this.nudMaximum.ValueChanged += new System.EventHandler(this.nud_ValueChanged);
			this.nudMaximum.Leave += new System.EventHandler(this.nudMaximum_Leave);
			// 
			// MeterItem
			// 
			this.Caption = "Meter";
			this.Name = "MeterItem";
			this.Size = new System.Drawing.Size(152, 136);
			this.pnlTitlebar.ResumeLayout(false);
			this.pnlMain.ResumeLayout(false);
			this.pnlValue.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nudValue)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudMinimum)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudMaximum)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Adds the meter's min, max and value as attributes to the base element; FromXML reads the
		/// same three names back.
		/// </summary>
		public override System.Xml.XmlElement ToXML(XmlDocument xDoc) {
			XmlAttribute	xAttr = null;
			XmlElement		xThis;

			xThis = base.ToXML(xDoc);

			xAttr = xDoc.CreateAttribute("", "min", "");
			xAttr.InnerText = mbMeter.Minimum.ToString();
			xThis.Attributes.Append(xAttr);

			xAttr = xDoc.CreateAttribute("", "max", "");
			xAttr.InnerText = mbMeter.Maximum.ToString();
			xThis.Attributes.Append(xAttr);

			xAttr = xDoc.CreateAttribute("", "value", "");
			xAttr.InnerText = mbMeter.Value.ToString();
			xThis.Attributes.Append(xAttr);

			return xThis;
		}

		public override void FromXML(XmlNode xNode) { 
			base.FromXML(xNode);

			//
			// Set the initial values, if all required attributes are present.
			//
			if(xNode.Attributes["min"] != null &&
				xNode.Attributes["max"] != null &&
				xNode.Attributes["value"] != null) {
				mbMeter.ScaleData = new ScaledValue(
					null, 
					double.Parse(xNode.Attributes["min"].InnerText),
					double.Parse(xNode.Attributes["max"].InnerText),
					double.Parse(xNode.Attributes["min"].InnerText),
					double.Parse(xNode.Attributes["value"].InnerText)
					);
			}
			// Runs even when an attribute is missing, in which case the meter keeps its current
			// data and only the fields and labels are resynced.
			UpdateState(mbMeter.Minimum, mbMeter.Maximum, mbMeter.Value);

			//
			// Update the ecology
			//
			((ItemHook) this.Hooks[0]).DoNotify(mbMeter.ScaleData);
		}

		private void UpdateState(double newmin, double newmax, double newval) {
			if(updating) {
				return;
			}

			updating = true;

			//
			// Update nuds AND their ranges.
			//
			nudMinimum.SuspendLayout();
			nudMaximum.SuspendLayout();
			// Each field is first moved to a bound before its other bound changes, so its value
			// stays inside the new range; the two values then end at least 1 apart, e.g. min 3 and
			// max 3.5 give fields of 3 and 4.
			nudMinimum.Value	  = nudMinimum.Minimum;
			nudMinimum.Maximum	  = (decimal) System.Math.Max(newmax - 1, newmin);
			nudMaximum.Value	  = nudMaximum.Maximum;
			nudMaximum.Minimum	  = (decimal) newmin + 1;
			nudMinimum.Value	  = System.Math.Min((decimal) newmin, nudMaximum.Value - 1);
			nudMaximum.Value	  = System.Math.Max((decimal) newmax, nudMinimum.Value + 1);
			nudMinimum.ResumeLayout();
			nudMaximum.ResumeLayout();

			nudValue.Minimum	 = nudMinimum.Value;
			nudValue.Maximum	 = nudMaximum.Value;
			// Clamps the value into the field range, e.g. 7 with a range of 2 to 5 becomes 5; the
			// meter is then built from these clamped field values.
			nudValue.Value		 = System.Math.Max(nudValue.Minimum, System.Math.Min(nudValue.Maximum, (decimal) newval));

			//
			// Update the labels.
			//
			lblValue.Text	  = newval.ToString("N2");
			// These labels and lblValue show the requested numbers to two decimals, even when the
			// fields were clamped.
			lblMaximum.Text	  = newmax.ToString("N2");	
			lblMinimum.Text	  = newmin.ToString("N2");	

			//
			// Update the meter.
			//
			mbMeter.ScaleData = new ScaledValue(null, (double) nudMinimum.Value, (double) nudMaximum.Value, 0, (double) nudValue.Value);

			updating = false;
		}

		protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata) { 
			int q = index;
			switch(q) {
				//
				// Socket0
				//
				case 0:
					// The incoming data is forwarded to the hook unchanged, though UpdateState
					// rebuilds the meter from the clamped fields.
					mbMeter.ScaleData = newdata;
					UpdateState(newdata.Minimum, newdata.Maximum, newdata.Value);
					((ItemHook) this.Hooks[0]).DoNotify(newdata);
					break;
			}
		}
		private void mbMeter_ValueChanged(object sender, System.EventArgs e) {
			UpdateState(mbMeter.Minimum, mbMeter.Maximum, mbMeter.Value);
			((ItemHook) this.Hooks[0]).DoNotify(mbMeter.ScaleData);
		}
		private void s_ConnectionChanged(object sender, EventArgs e) {
			int q = this.Sockets.IndexOf(sender);
			//
			// Was it?
			//
			switch(q) {
				case 0:
					// Only socket 0 exists, so a live connection hides all manual input and the
					// meter becomes display-only.
					nudValue.Visible	= (((ItemSocket) sender).Connection == null);
					nudMinimum.Visible	= nudValue.Visible;
					nudMaximum.Visible	= nudValue.Visible;
					mbMeter.AllowClick  = nudValue.Visible;
					break;
			}
		}

		private void nud_ValueChanged(object sender, System.EventArgs e) {
			if(updating) {
				return;
			}

			ScaledValue newData = new ScaledValue(null, (double) nudMinimum.Value, (double) nudMaximum.Value, 0, (double) nudValue.Value);
			// Applies and notifies only when the fields differ from the meter, which avoids
			// repeating a notification for an unchanged value.
			if(!mbMeter.ScaleData.IsSameAs(newData)) {
				UpdateState(newData.Minimum, newData.Maximum, newData.Value);
				((ItemHook) this.Hooks[0]).DoNotify(mbMeter.ScaleData);
			}
		}
		/// <summary>
		/// Reading Value makes the control parse typed text, so leaving the field commits the edit
		/// and raises ValueChanged if it changed.
		/// </summary>
		private void nudMinimum_Leave(object sender, System.EventArgs e) {
			nudMinimum.Value = nudMinimum.Value;
		}
		private void nudValue_Leave(object sender, System.EventArgs e) {
			nudValue.Value = nudValue.Value;
		}
		private void nudMaximum_Leave(object sender, System.EventArgs e) {
			nudMaximum.Value = nudMaximum.Value;
		}
  }
}
