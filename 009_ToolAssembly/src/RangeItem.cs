/*
 * A Windows Forms ecology item that holds a value between a minimum and a maximum. It shows them
 * in three numeric boxes and a clickable MagnitudeBar meter, and takes them from three sockets.
 * Socket updates, meter clicks, box edits and XML loading each go through UpdateValue,
 * UpdateMinimum, UpdateMaximum or UpdateState. Those methods rebuild mbMeter.ScaleData, which then
 * acts as the stored state. The single hook then publishes that data with DoNotify, and ToXML
 * reads the same data back.
 */
using System;
using System.Drawing;
using System.Xml;
using System.ComponentModel;
using System.Windows.Forms;

using CambienceEcology;
using CambienceEcology.Controls;

namespace ToolAssembly
{
	/// <summary>
	/// Control used to set a value between two values
	/// </summary>
	public class RangeItem : EcologyItem 
	{
		/// <summary>
		/// Taken by all four Update methods; a C# lock is re-entrant on one thread, so an update
		/// that raises nud_ValueChanged and reaches UpdateState does not block itself.
		/// </summary>
		object updatelock = new object();
		/// <summary>
		/// Set while UpdateState writes the boxes, so the ValueChanged events it raises do nothing.
		/// </summary>
		bool updating = false;
		private Label label1;
		private Label label2;
		private Label label3;
		private MagnitudeBar mbMeter;
		private NumericUpDown nudMinimum;
		private NumericUpDown nudMaximum;
		private System.Windows.Forms.NumericUpDown nudValue;
		private System.Windows.Forms.Panel pnlValue;
		private System.Windows.Forms.Label lblMinimum;
		private System.Windows.Forms.Label lblMaximum;
		private System.Windows.Forms.Label lblValue;
		private System.ComponentModel.IContainer components = null;
		public RangeItem()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			this.Icon = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.range_small.gif"));
			// Each connector is placed with a 15-pixel height centred on its row; for pnlValue at
			// Top 56 with Height 48 that gives 56 + 33/2 = 72.
			base.AddHook(new ItemHook(new ScaledValue(null,0,1,0,0)), pnlValue.Top + (pnlValue.Height-15)/2);
			// Socket order sets the index that Socket_NotifyUpdate and s_ConnectionChanged switch
			// on: 0 feeds the value, 1 the minimum and 2 the maximum.
			base.AddSocket(new ItemSocket(), pnlValue.Top + (pnlValue.Height-15)/2, ((ItemHook)base.Hooks[0]));
			base.AddSocket(new ItemSocket(), lblMinimum.Top + (lblMinimum.Height-15)/2, ((ItemHook)base.Hooks[0]));
			base.AddSocket(new ItemSocket(), lblMaximum.Top + (lblMaximum.Height-15)/2, ((ItemHook)base.Hooks[0]));
			foreach(ItemSocket s in base.Sockets)
			{
				// Lets a connection hide the matching box.
				s.ConnectionChanged += new EventHandler(s_ConnectionChanged);
			}
		}

		protected override void Dispose(bool disposing)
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

		#region Designer Code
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
			this.lblCaption.Text = "Range";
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
			this.lblMinimum.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.lblMinimum.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblMinimum.ForeColor = System.Drawing.Color.Blue;
			this.lblMinimum.Location = new System.Drawing.Point(72, 32);
			this.lblMinimum.Name = "lblMinimum";
			this.lblMinimum.Size = new System.Drawing.Size(64, 16);
			this.lblMinimum.TabIndex = 3;
			this.lblMinimum.Text = "0.00";
			this.lblMinimum.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			this.toolTip.SetToolTip(this.lblMinimum, "The current minimum value.");
			// 
			// lblMaximum
			// 
			this.lblMaximum.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.lblMaximum.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblMaximum.ForeColor = System.Drawing.Color.Red;
			this.lblMaximum.Location = new System.Drawing.Point(72, 112);
			this.lblMaximum.Name = "lblMaximum";
			this.lblMaximum.Size = new System.Drawing.Size(64, 16);
			this.lblMaximum.TabIndex = 4;
			this.lblMaximum.Text = "1.00";
			this.lblMaximum.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			this.toolTip.SetToolTip(this.lblMaximum, "The current maximum value.");
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 7;
			this.label1.Text = "Minimum =";
			this.label1.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 112);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.TabIndex = 8;
			this.label2.Text = "Maximum =";
			this.label2.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// pnlValue
			// 
			this.pnlValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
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
			this.nudValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.toolTip.SetToolTip(this.nudValue, "A constant used as the value for signal output.");
			this.nudValue.UpDownAlign = System.Windows.Forms.LeftRightAlignment.Left;
			this.nudValue.ValueChanged += new System.EventHandler(this.nud_ValueChanged);
			this.nudValue.Leave += new System.EventHandler(this.nudValue_Leave);
			// 
			// lblValue
			// 
			this.lblValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.lblValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblValue.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(192)));
			this.lblValue.Location = new System.Drawing.Point(71, 8);
			this.lblValue.Name = "lblValue";
			this.lblValue.Size = new System.Drawing.Size(64, 16);
			this.lblValue.TabIndex = 10;
			this.lblValue.Text = "0.00";
			this.lblValue.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			this.toolTip.SetToolTip(this.lblValue, "The current value.");
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(7, 8);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 16);
			this.label3.TabIndex = 12;
			this.label3.Text = "Value =";
			this.label3.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// mbMeter
			// 
			this.mbMeter.AllowClick = true;
			this.mbMeter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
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
																	   10000,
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
			this.nudMinimum.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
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
																	   10000,
																	   0,
																	   0,
																	   -2147483648});
			this.nudMaximum.Name = "nudMaximum";
			this.nudMaximum.Size = new System.Drawing.Size(72, 20);
			this.nudMaximum.TabIndex = 11;
			this.nudMaximum.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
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
			// RangeItem
			// 
			this.Caption = "Range";
			this.Name = "RangeItem";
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
		#region XML Functions
		/// <summary>
		/// Writes min, max and value from the meter's data, since every update path stores its
		/// result there.
		/// </summary>
		public override System.Xml.XmlElement ToXML(XmlDocument xDoc)
		{
			XmlAttribute a = null;
			XmlElement e = base.ToXML (xDoc);
			a = xDoc.CreateAttribute("","min",""); a.InnerText = mbMeter.Minimum.ToString(); e.Attributes.Append(a);
			a = xDoc.CreateAttribute("","max",""); a.InnerText = mbMeter.Maximum.ToString(); e.Attributes.Append(a);
			a = xDoc.CreateAttribute("","value",""); a.InnerText = mbMeter.Value.ToString(); e.Attributes.Append(a);
			return e;
		}

		public override void FromXML(XmlNode xNode)
		{
			base.FromXML (xNode);
			// Data is replaced only when all three attributes are present; otherwise the current
			// range is kept, and Double.Parse throws on text it cannot read.
			if(xNode.Attributes["min"] != null && xNode.Attributes["max"] != null && xNode.Attributes["value"] != null)
				mbMeter.ScaleData = new ScaledValue(null, Double.Parse(xNode.Attributes["min"].InnerText), Double.Parse(xNode.Attributes["max"].InnerText), Double.Parse(xNode.Attributes["min"].InnerText), Double.Parse(xNode.Attributes["value"].InnerText));
			// Pushes the meter's range into the boxes and labels before the data is sent to
			// connected items.
			UpdateState(mbMeter.Minimum, mbMeter.Maximum, mbMeter.Value);
			((ItemHook)base.Hooks[0]).DoNotify(mbMeter.ScaleData);
		}
		#endregion
		/// <summary>
		/// Function used to change the selected value.
		/// </summary>
		private void UpdateValue(double newval)
		{
			lock(updatelock)
			{
				// Clamps into the box range, so with minimum 0 and maximum 1 a request of 1.7
				// becomes 1.00.
				nudValue.Value = Math.Min(nudMaximum.Value, Math.Max(nudMinimum.Value, (decimal)newval));
				lblValue.Text = nudValue.Value.ToString("N2");
				mbMeter.ScaleData = new ScaledValue(null, (double)nudMinimum.Value, (double)nudMaximum.Value, 0, (double)nudValue.Value);
			}
		}

		/// <summary>
		/// Function used to change the selected minimum.
		/// </summary>
		private void UpdateMinimum(double newmin)
		{
			lock(updatelock)
			{
				// Keeps the minimum at least 1 below the maximum: with maximum 1, a request of 0.5
				// gives 0.
				nudMinimum.Value = Math.Min(nudMaximum.Value-1, (decimal)newmin);
				// The value box's limits are reset before its value is clamped, so the value never
				// sits outside them.
				nudValue.Minimum = nudMinimum.Value;
				nudValue.Maximum = nudMaximum.Value;
				nudValue.Value = Math.Min(nudMaximum.Value, Math.Max(nudMinimum.Value, nudValue.Value));
				lblValue.Text = nudValue.Value.ToString("N2");
				lblMaximum.Text = nudMaximum.Value.ToString("N2");
				lblMinimum.Text = nudMinimum.Value.ToString("N2");
				mbMeter.ScaleData = new ScaledValue(null, (double)nudMinimum.Value, (double)nudMaximum.Value, 0, (double)nudValue.Value);
			}
		}

		/// <summary>
		/// Function used to change the selected maximum.
		/// </summary>
		private void UpdateMaximum(double newmax)
		{
			lock(updatelock)
			{
				// Keeps the maximum at least 1 above the minimum: with minimum 0, a request of 0.3
				// gives 1.
				nudMaximum.Value = Math.Max(nudMinimum.Value+1, (decimal)newmax);
				nudValue.Maximum = nudMaximum.Value;
				nudValue.Minimum = nudMinimum.Value;
				nudValue.Value = Math.Min(nudMaximum.Value, Math.Max(nudMinimum.Value, nudValue.Value));
				lblValue.Text = nudValue.Value.ToString("N2");
				lblMaximum.Text = nudMaximum.Value.ToString("N2");
				lblMinimum.Text = nudMinimum.Value.ToString("N2");
				mbMeter.ScaleData = new ScaledValue(null, (double)nudMinimum.Value, (double)nudMaximum.Value, 0, (double)nudValue.Value);
			}
		}

		private void UpdateState(double newmin, double newmax, double newval)
		{
			lock(updatelock)
			{
				updating = true;
				// NumericUpDown throws when Value falls outside its Minimum and Maximum, so each
				// value is first parked at the far end of its range, the limits are set from the
				// new bounds, and then the new values. This keeps the minimum at least 1 below the
				// maximum, whether the new range lies above or below the old one.
				nudMinimum.Value = nudMinimum.Minimum;
				// With newmin 2 and newmax 5, the minimum box may go up to 4 and the maximum box
				// down to 3.
				nudMinimum.Maximum = (decimal)newmax-1;
				nudMaximum.Value = nudMaximum.Maximum;
				nudMaximum.Minimum = (decimal)newmin+1;
				nudMinimum.Value = (decimal)newmin;
				nudMaximum.Value = (decimal)newmax;
				nudValue.Minimum = nudMinimum.Value;
				nudValue.Maximum = nudMaximum.Value;
				nudValue.Value = Math.Max(nudValue.Minimum, Math.Min(nudValue.Maximum, (decimal)newval));
				// The labels format the arguments as given, not the clamped box values.
				lblValue.Text = newval.ToString("N2");
				lblMaximum.Text = newmax.ToString("N2");
				lblMinimum.Text = newmin.ToString("N2");
				mbMeter.ScaleData = new ScaledValue(null, (double)nudMinimum.Value, (double)nudMaximum.Value, 0, (double)nudValue.Value);
				updating = false;
			}
		}
		protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
		{
			// Each case reads only the field that matches its socket, then publishes the meter's
			// data through the hook.
			switch(index)
			{
				case 0:
					mbMeter.ScaleData.Source = newdata.Source;
					UpdateValue(newdata.Value);
					((ItemHook)base.Hooks[0]).DoNotify(mbMeter.ScaleData);
				break;
				case 1:
					UpdateMinimum(newdata.Minimum);
					((ItemHook)base.Hooks[0]).DoNotify(mbMeter.ScaleData);
				break;
				case 2:
					UpdateMaximum(newdata.Maximum);
					((ItemHook)base.Hooks[0]).DoNotify(mbMeter.ScaleData);
				break;
			}
		}

		private void mbMeter_ValueChanged(object sender, EventArgs e)
		{
			// UpdateState sets updating, so the box changes it makes return early in
			// nud_ValueChanged and do not trigger a second notification.
			UpdateState(mbMeter.Minimum, mbMeter.Maximum, mbMeter.Value);
			((ItemHook)base.Hooks[0]).DoNotify(mbMeter.ScaleData);
		}

		private void s_ConnectionChanged(object sender, EventArgs e)
		{
			// A box is hidden while its socket is connected; for the value socket, meter clicking
			// is also turned off.
			switch(base.Sockets.IndexOf(sender))
			{
				case 0:
					nudValue.Visible = ((ItemSocket)sender).Connection == null;
					mbMeter.AllowClick = nudValue.Visible;
				break;
				case 1:
					nudMinimum.Visible = ((ItemSocket)sender).Connection == null;
				break;
				case 2:
					nudMaximum.Visible = ((ItemSocket)sender).Connection == null;
				break;

			}
		}

		private void nud_ValueChanged(object sender, EventArgs e)
		{
			if(updating)
				return;
			// Builds a candidate from all three boxes, so an edit to any one of them is handled
			// the same way.
			ScaledValue s = new ScaledValue(null, (double)nudMinimum.Value, (double)nudMaximum.Value, 0, (double)nudValue.Value);
			// UpdateState changes the boxes again, which raises this handler again; the flag above
			// and the comparison with the meter stop those repeat updates and notifications.
			if(!mbMeter.ScaleData.IsSameAs(s))
			{
				UpdateState(s.Minimum, s.Maximum, s.Value);
				((ItemHook)base.Hooks[0]).DoNotify(mbMeter.ScaleData);
			}
		}

		private void nudMinimum_Leave(object sender, EventArgs e)
		{
			// Reading NumericUpDown.Value commits text typed but not yet accepted, so leaving the
			// box applies that text and raises ValueChanged.
			nudMinimum.Value = nudMinimum.Value;
		}

		private void nudValue_Leave(object sender, EventArgs e)
		{
			// Same as nudMinimum_Leave, for the value box.
			nudValue.Value = nudValue.Value;
		}

		private void nudMaximum_Leave(object sender, EventArgs e)
		{
			nudMaximum.Value = nudMaximum.Value;
		}
	}
}
