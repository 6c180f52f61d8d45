#region Using directives
using System;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using CambienceEcology;
using CambienceEcology.Controls;
#endregion

namespace ToolAssembly
{
    /// <summary>
    /// ScaleItem takes a ScaledValue and scales it between a provided maximum and minimum.  The provided 
    /// maximum and minimum can be constants or supplied by an ItemSocket.
    /// </summary>
    public class ScaleItem : EcologyItem
    {
        /// <summary>
        /// Serializes changes to the up-downs, labels and meter data made from socket notifications
        /// and UI events.
        /// </summary>
        private object updatelock = new object();
        /// <summary>
        /// Set while UpdateState writes the up-downs, so the ValueChanged events it raises do
        /// nothing.
        /// </summary>
        private bool updating = false;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private CambienceEcology.Controls.MagnitudeBar mbMeter;
        private System.Windows.Forms.NumericUpDown nudMinimum;
        private System.Windows.Forms.NumericUpDown nudMaximum;
        private System.Windows.Forms.Panel pnlValue;
        private System.Windows.Forms.Label lblMinimum;
        private System.Windows.Forms.Label lblMaximum;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Contained components are disposed only on an explicit Dispose, not from the
            // finalizer path.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Generated portion of ScaleItem Class

        private System.ComponentModel.IContainer components = null;

        public ScaleItem()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // The resource name must match the embedded image's namespace and path, or the stream
            // is not found.
            this.Icon = System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.range_small.gif")); 

            // Add a hook for output data.
            this.AddHook(new ItemHook(new ScaledValue(null,0,1,0,0)),pnlValue.Top+(pnlValue.Height-15)/2);
            // Add a pair of sockets
            this.AddSocket(new ItemSocket(),pnlValue.Top+(pnlValue.Height-15)/2,(ItemHook)this.Hooks[0]);
            // Sockets must stay in this order. Socket_NotifyUpdate and s_ConnectionChanged pick
            // their behavior by index. Each socket is placed level with the label it feeds.
            this.AddSocket(new ItemSocket(),lblMinimum.Top+(lblMinimum.Height-15)/2,(ItemHook)this.Hooks[0]);
            this.AddSocket(new ItemSocket(),lblMaximum.Top+(lblMaximum.Height-15)/2,(ItemHook)this.Hooks[0]);

            // Add socket events
            foreach(ItemSocket s in this.Sockets)
                s.ConnectionChanged += new EventHandler(s_ConnectionChanged);
        }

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
            this.mbMeter = new CambienceEcology.Controls.MagnitudeBar();
            this.nudMinimum = new System.Windows.Forms.NumericUpDown();
            this.nudMaximum = new System.Windows.Forms.NumericUpDown();
            this.pnlTitlebar.SuspendLayout();
            this.pnlMain.SuspendLayout();
            this.pnlValue.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinimum)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMaximum)).BeginInit();
            this.SuspendLayout();
            // 
            // lblCaption
            // 
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Text = "Scale";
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
            this.pnlMain.Size = new System.Drawing.Size(152, 128);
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
            this.lblMinimum.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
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
            this.lblMaximum.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.lblMaximum.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblMaximum.ForeColor = System.Drawing.Color.Red;
            this.lblMaximum.Location = new System.Drawing.Point(72, 104);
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
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.label2.Location = new System.Drawing.Point(8, 104);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(64, 16);
            this.label2.TabIndex = 8;
            this.label2.Text = "Maximum =";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlValue
            // 
            this.pnlValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlValue.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pnlValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlValue.Controls.Add(this.mbMeter);
            this.pnlValue.Location = new System.Drawing.Point(-1, 56);
            this.pnlValue.Name = "pnlValue";
            this.pnlValue.Size = new System.Drawing.Size(152, 40);
            this.pnlValue.TabIndex = 9;
            // 
            // mbMeter
            // 
            this.mbMeter.AllowClick = false;
            this.mbMeter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.mbMeter.BarBackColor = System.Drawing.SystemColors.ControlDark;
            this.mbMeter.BarForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(192)));
            this.mbMeter.Caption = "Value";
            this.mbMeter.CenterIndicator = true;
            this.mbMeter.CenterIndicatorColor = System.Drawing.Color.Black;
            this.mbMeter.DecimalSnap = -1;
            this.mbMeter.Default = 0;
            this.mbMeter.Enabled = false;
            this.mbMeter.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.mbMeter.HilightBackBar = false;
            this.mbMeter.HilightCenterIndicator = true;
            this.mbMeter.HilightForeBar = true;
            this.mbMeter.Location = new System.Drawing.Point(7, 8);
            this.mbMeter.Maximum = 1;
            this.mbMeter.Minimum = 0;
            this.mbMeter.Name = "mbMeter";
            this.mbMeter.Origin = 0;
            this.mbMeter.Size = new System.Drawing.Size(136, 24);
            this.mbMeter.TabIndex = 11;
            this.toolTip.SetToolTip(this.mbMeter, "The current value meter, scaled by the maximum and minimum values.");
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
            this.nudMinimum.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.toolTip.SetToolTip(this.nudMinimum, "A constant used as the minimum for signal output.");
            this.nudMinimum.UpDownAlign = System.Windows.Forms.LeftRightAlignment.Left;
            this.nudMinimum.ValueChanged += new System.EventHandler(this.nud_ValueChanged);
            this.nudMinimum.Leave += new System.EventHandler(this.nudMinimum_Leave);
            // 
            // nudMaximum
            // 
            this.nudMaximum.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.nudMaximum.DecimalPlaces = 2;
            this.nudMaximum.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.nudMaximum.ForeColor = System.Drawing.Color.Red;
            this.nudMaximum.Location = new System.Drawing.Point(64, 102);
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
            // ScaleItem
            // 
            this.Caption = "Scale";
            this.Name = "ScaleItem";
            this.Size = new System.Drawing.Size(152, 128);
            this.pnlTitlebar.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.pnlValue.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nudMinimum)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMaximum)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// The ToXML method, interating the xml persistence for this item.
        /// </summary>
        public override System.Xml.XmlElement ToXML( System.Xml.XmlDocument xDoc )
        {
            // Create the attribute.
            XmlAttribute xAttr = null;

            // Add a root element for the group.
            XmlElement rootElement = base.ToXML(xDoc);

            // Append persistence information, maximum and minimum properties.
            xAttr = xDoc.CreateAttribute("", "min", "");
            // The bounds are taken from the meter, which UpdateState fills from the up-downs. They
            // are written with the current culture and read back by FromXML with Double.Parse
            // under the current culture.
            xAttr.InnerText = mbMeter.Minimum.ToString();
            rootElement.Attributes.Append(xAttr);

            xAttr = xDoc.CreateAttribute("", "max", "");
            xAttr.InnerText = mbMeter.Maximum.ToString();
            rootElement.Attributes.Append(xAttr);

            // Return the xml.
            return rootElement;
        }

        /// <summary>
        /// The corresbonding FromXML method, restoring previously stored position and size infromation.
        /// </summary>
        public override void FromXML(XmlNode xNode)
        {
            // First restore base position and size.
            base.FromXML(xNode);

            // Restore maximum and minimum values if persisted.
            if(xNode.Attributes["min"]!=null && xNode.Attributes["max"]!=null) 
                mbMeter.ScaleData = new ScaledValue(null,System.Double.Parse(xNode.Attributes["min"].InnerText),System.Double.Parse(xNode.Attributes["max"].InnerText),System.Double.Parse(xNode.Attributes["min"].InnerText),System.Double.Parse(xNode.Attributes["min"].InnerText));

            // Force an update of the whole item so all meter readouts and output are correct.
            UpdateState(mbMeter.Minimum,mbMeter.Maximum,mbMeter.ScaleData);
            ((ItemHook)this.Hooks[0]).DoNotify(mbMeter.ScaleData);
        }
        #region Private Methods
        /// <summary>
        /// UpdateValue updates the appropriate visual indicators for the item.
        /// </summary>
        private void UpdateValue(ScaledValue newdata)
        {
            // ScaleData is replaced as a whole, built from the up-down bounds, rather than changed
            // in place.
            lock(updatelock) 
            {
                // Be sure to rescale the new incoming data to fit within the specified range.  
                mbMeter.ScaleData = new ScaledValue(null,(double)nudMinimum.Value,(double)nudMaximum.Value,0,newdata.Rescale((double)nudMinimum.Value,(double)nudMaximum.Value));
            }
        }
        /// <summary>
        /// UpdateMinimum updates the minimum value of the item.
        /// </summary>
        private void UpdateMinimum(double newmin)
        {
            // The minimum is clamped to at least 1 below the current maximum. With a maximum of
            // 1.00, a requested 0.50 becomes 0.00. Both labels are refreshed because either bound
            // may be shown changed.
            lock(updatelock) 
            {
                // Figure out the new minimum value to use and update the associated visual elements
                nudMinimum.Value = Math.Min(nudMaximum.Value-1,(decimal)newmin);
                lblMaximum.Text = nudMaximum.Value.ToString("N2");
                lblMinimum.Text = nudMinimum.Value.ToString("N2");

                // Re-scale and notify correctly
                mbMeter.ScaleData = new ScaledValue(null,(double)nudMinimum.Value,(double)nudMaximum.Value,0,mbMeter.ScaleData.Rescale((double)nudMinimum.Value,(double)nudMaximum.Value));
            }
        }
        /// <summary>
        /// UpdateMaximum updates the maximum value of the item.
        /// </summary>
        private void UpdateMaximum(double newmax)
        {
            // The maximum is clamped to at least 1 above the current minimum. With a minimum of
            // 0.00, a requested 0.50 becomes 1.00.
            lock(updatelock) 
            {
                // Figure out the new maximum value to use and update the associated visual elements
                nudMaximum.Value = Math.Max(nudMinimum.Value+1,(decimal)newmax);
                lblMaximum.Text = nudMaximum.Value.ToString("N2");
                lblMinimum.Text = nudMinimum.Value.ToString("N2");

                // Re-scale and notify correctly
                mbMeter.ScaleData = new ScaledValue(null,(double)nudMinimum.Value,(double)nudMaximum.Value,0,mbMeter.ScaleData.Rescale((double)nudMinimum.Value,(double)nudMaximum.Value));
            }
        }
        /// <summary>
        /// UpdateState updates a new state for the item, maximum, minimum, and value.
        /// </summary>
        private void UpdateState(double newmin, double newmax, ScaledValue newdata)
        {
            lock(updatelock) 
            {
                updating = true;
                // Each value is first parked at the far end of its range, so the limits can be
                // set from the new bounds without clamping, whether the new range lies above or
                // below the old one. The limits keep a gap of at least 1 between the bounds where the
                // new bounds allow it. For example, with a maximum of 1.00 the minimum cannot go
                // above 0.00.
                nudMinimum.Value = nudMinimum.Minimum;
                nudMinimum.Maximum = (decimal)Math.Max(newmax-1, newmin);
                nudMaximum.Value = nudMaximum.Maximum;
                nudMaximum.Minimum = (decimal)Math.Min(newmin+1, newmax);
                // Store the new values
                nudMinimum.Value=(decimal)newmin;
                nudMaximum.Value=(decimal)newmax;

                // Update text values
                lblMaximum.Text = newmax.ToString("N2");
                lblMinimum.Text = newmin.ToString("N2");

                // Re-scale and notify everyone
                mbMeter.ScaleData = new ScaledValue(newdata.Source,(double)nudMinimum.Value,(double)nudMaximum.Value,0,newdata.Rescale((double)nudMinimum.Value,(double)nudMaximum.Value));                
                updating = false;
            }
        }
        #endregion

        #region Overriden Methods
        /// <summary>
        /// Socket_NotifyUpdate is triggered by an update from our socket collection.
        /// </summary>
        /// <param name="sender">The ItemSocket being notified.</param>
        /// <param name="index">The index of the ItemSocket being notified, different codeblock for each socket.</param>
        /// <param name="newdata">A ScaledValue object containing the update information.</param>
        protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
        {
            // The index follows the AddSocket order in the constructor: 0 is data, 1 is minimum, 2
            // is maximum.
            switch(index)
            {
                case 0: // Data
                    // Hold onto the origin value from the value being scaled.
                    mbMeter.ScaleData.Source = newdata.Source;
                    // Scale it as needed.
                    UpdateState(mbMeter.Minimum,mbMeter.Maximum,newdata);
                    // And notify down, notice the notification of the scaled, not the original, value.
                    ((ItemHook)this.Hooks[0]).DoNotify(mbMeter.ScaleData);
                    break;
                // Only the Minimum of the incoming value is used as the new lower bound.
                case 1: // Minimum Value
                    // Update the scale using the new minimum and send it out.
                    UpdateState(newdata.Minimum,mbMeter.Maximum,mbMeter.ScaleData);
                    ((ItemHook)this.Hooks[0]).DoNotify(mbMeter.ScaleData);
                    break;
                // Only the Maximum of the incoming value is used as the new upper bound.
                case 2: // Maximum Value
                    // Update the scale using the new maximum and send it out.
                    UpdateState(mbMeter.Minimum,newdata.Maximum,mbMeter.ScaleData);
                    ((ItemHook)this.Hooks[0]).DoNotify(mbMeter.ScaleData);
                    break;
            }
        }
        

        #endregion

        #region Event Handling
        private void mbMeter_ValueChanged(object sender, System.EventArgs e)
        {
            // On a meter change, update the scale and send it
            UpdateState(mbMeter.Minimum,mbMeter.Maximum,mbMeter.ScaleData);
            ((ItemHook)this.Hooks[0]).DoNotify(mbMeter.ScaleData);
        }
        private void s_ConnectionChanged(object sender, EventArgs e)
        {
            // If the minimum socket has been attached, turn off the minimum ud otherwise turn it back on, same for the maximum
            switch(this.Sockets.IndexOf(sender))
            {
                case 0:
                    // The meter is enabled only while a data source is connected.
                    mbMeter.Enabled = ((ItemSocket)sender).Connection != null;
                    break;
                case 1:
                    // While a socket supplies the minimum, the constant up-down is hidden.
                    nudMinimum.Visible = ((ItemSocket)sender).Connection == null;
                    break;
                case 2:
                    // While a socket supplies the maximum, the constant up-down is hidden.
                    nudMaximum.Visible = ((ItemSocket)sender).Connection == null;
                    break;
            }
        }
        /// <summary>
        /// UpdateState writes both up-downs, which raises this handler again; the updating flag
        /// stops that re-entry, and the IsSameAs check skips edits that change nothing.
        /// </summary>
        private void nud_ValueChanged(object sender, EventArgs e)
        {
            if(updating)
                return;
            // Scale the held scaled value with the new maximum and minimum values.
            ScaledValue  sNew = new ScaledValue(null,(double)nudMinimum.Value,(double)nudMaximum.Value,0,mbMeter.Value);
            // If the newly scaled value differs from what we currently hold then
            if(!mbMeter.ScaleData.IsSameAs(sNew)) 
            {
                // Update the state using the new scale value and notify.
                UpdateState(sNew.Minimum,sNew.Maximum,sNew);
                ((ItemHook)this.Hooks[0]).DoNotify(mbMeter.ScaleData);
            }
        }

        #endregion

        private void nudMinimum_Leave(object sender, System.EventArgs e)
        {
            // Reading Value commits any text still being typed in the box, so a typed bound takes
            // effect when focus leaves.
            nudMinimum.Value = nudMinimum.Value;
        }

        private void nudMaximum_Leave(object sender, System.EventArgs e)
        {
            // Same as for the minimum: reading Value commits typed text before focus moves on.
            nudMaximum.Value = nudMaximum.Value;
        }


    }
}
