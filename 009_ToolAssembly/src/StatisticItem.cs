/*
 * Acts as a dataflow node that keeps a sliding buffer of recent input values and outputs their
 * maximum, minimum or average. Input arrives through the single socket in Socket_NotifyUpdate.
 * That method shows the value, computes the result from the buffer together with the new value,
 * then appends the value and trims the buffer to the size in nudQueue. The result is shown in
 * mbOutput and pushed out through the single hook, and changing Operation recomputes and pushes it
 * at once. ToXML and FromXML save and restore the operation and the buffer size.
 */
using System;
using System.Xml;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using CambienceAssembly;
using CambienceEcology;
using CambienceEcology.Controls;

namespace ToolAssembly
{
	/// <summary>
	/// Summary description for StatisticItem.
	/// </summary>
	public class StatisticItem : EcologyItem
	{
        private Panel pnlVariables;
        private Label label17;
        private System.Windows.Forms.NumericUpDown nudQueue;
        private MagnitudeBar mbInput;
        private PictureBox pbAverage;
        private PictureBox pbMin;
        private PictureBox pbMax;
        /// <summary>
        /// Buffer of earlier inputs, oldest at index 0; it is locked on itself whenever it is read
        /// or changed.
        /// </summary>
        private ArrayList alAdjacent = new ArrayList();
        private MagnitudeBar mbOutput;
        private StatisticOperation currentop;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        public StatisticItem() : base()
		{
			// This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // The images must be loaded before Operation is set below, because the setter copies
            // the chosen image into Icon.
            pbMax.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.max_small.gif"));
            pbMin.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.min_small.gif"));
            pbAverage.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.average_small.gif"));

            //setup hooks
            AddHook(new ItemHook(new ScaledValue((ItemHook)null, -10000, 10000, 0, 0)), mbOutput.Top + (mbOutput.Height - 15) / 2);
            //setup sockets
            AddSocket(new ItemSocket(), pnlVariables.Top + mbInput.Top + (mbInput.Height - 15) / 2, (ItemHook)this.Hooks[0]);
            // Set last, after the hook exists, since the setter pushes its result through
            // Hooks[0].
            Operation = StatisticOperation.Maximum;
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
            this.pnlVariables = new System.Windows.Forms.Panel();
            this.mbInput = new CambienceEcology.Controls.MagnitudeBar();
            this.nudQueue = new System.Windows.Forms.NumericUpDown();
            this.label17 = new System.Windows.Forms.Label();
            this.mbOutput = new CambienceEcology.Controls.MagnitudeBar();
            this.pbAverage = new System.Windows.Forms.PictureBox();
            this.pbMin = new System.Windows.Forms.PictureBox();
            this.pbMax = new System.Windows.Forms.PictureBox();
            this.pnlTitlebar.SuspendLayout();
            this.pnlMain.SuspendLayout();
            this.pnlVariables.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudQueue)).BeginInit();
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
            this.pnlMain.Controls.Add(this.mbOutput);
            this.pnlMain.Controls.Add(this.pnlVariables);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(128, 160);
            this.pnlMain.Controls.SetChildIndex(this.pnlTitlebar, 0);
            this.pnlMain.Controls.SetChildIndex(this.pnlVariables, 0);
            this.pnlMain.Controls.SetChildIndex(this.mbOutput, 0);
            this.pnlMain.Controls.SetChildIndex(this.pbMax, 0);
            this.pnlMain.Controls.SetChildIndex(this.pbMin, 0);
            this.pnlMain.Controls.SetChildIndex(this.pbAverage, 0);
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
            // pnlVariables
            // 
            this.pnlVariables.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlVariables.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pnlVariables.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlVariables.Controls.Add(this.mbInput);
            this.pnlVariables.Controls.Add(this.nudQueue);
            this.pnlVariables.Controls.Add(this.label17);
            this.pnlVariables.Location = new System.Drawing.Point(-1, 40);
            this.pnlVariables.Name = "pnlVariables";
            this.pnlVariables.Size = new System.Drawing.Size(128, 80);
            this.pnlVariables.TabIndex = 10;
            // 
            // mbInput
            // 
            this.mbInput.AllowClick = false;
            this.mbInput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mbInput.BarBackColor = System.Drawing.SystemColors.ControlDark;
            this.mbInput.BarForeColor = System.Drawing.Color.Navy;
            this.mbInput.Caption = "Input";
            this.mbInput.CenterIndicator = false;
            this.mbInput.CenterIndicatorColor = System.Drawing.Color.Black;
            this.mbInput.DecimalSnap = -1;
            this.mbInput.Default = 0;
            this.mbInput.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.mbInput.HilightBackBar = false;
            this.mbInput.HilightCenterIndicator = true;
            this.mbInput.HilightForeBar = true;
            this.mbInput.Location = new System.Drawing.Point(7, 16);
            this.mbInput.Maximum = 1;
            this.mbInput.Minimum = 0;
            this.mbInput.Name = "mbInput";
            this.mbInput.Origin = 0;
            this.mbInput.Size = new System.Drawing.Size(112, 24);
            this.mbInput.TabIndex = 23;
            this.toolTip.SetToolTip(this.mbInput, "Newest input value being added to the buffer.");
            this.mbInput.Value = 0;
            // 
            // nudQueue
            // 
            this.nudQueue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.nudQueue.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.nudQueue.Location = new System.Drawing.Point(72, 51);
            this.nudQueue.Minimum = new decimal(new int[] {
                                                              1,
                                                              0,
                                                              0,
                                                              0});
            this.nudQueue.Name = "nudQueue";
            this.nudQueue.Size = new System.Drawing.Size(48, 18);
            this.nudQueue.TabIndex = 19;
            this.nudQueue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.toolTip.SetToolTip(this.nudQueue, "Memory capacity - how many signal values are stored and used in the calculation.");
            this.nudQueue.UpDownAlign = System.Windows.Forms.LeftRightAlignment.Left;
            this.nudQueue.Value = new decimal(new int[] {
                                                            1,
                                                            0,
                                                            0,
                                                            0});
            this.nudQueue.Leave += new EventHandler(nudQueue_Leave);
            // 
            // label17
            // 
            this.label17.Location = new System.Drawing.Point(8, 51);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(80, 16);
            this.label17.TabIndex = 18;
            this.label17.Text = "Buffer size:";
            // 
            // mbOutput
            // 
            this.mbOutput.AllowClick = false;
            this.mbOutput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mbOutput.BarBackColor = System.Drawing.SystemColors.ControlDark;
            this.mbOutput.BarForeColor = System.Drawing.Color.Navy;
            this.mbOutput.Caption = "Output";
            this.mbOutput.CenterIndicator = false;
            this.mbOutput.CenterIndicatorColor = System.Drawing.Color.Black;
            this.mbOutput.DecimalSnap = -1;
            this.mbOutput.Default = 0;
            this.mbOutput.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.mbOutput.HilightBackBar = false;
            this.mbOutput.HilightCenterIndicator = true;
            this.mbOutput.HilightForeBar = true;
            this.mbOutput.Location = new System.Drawing.Point(8, 128);
            this.mbOutput.Maximum = 1;
            this.mbOutput.Minimum = 0;
            this.mbOutput.Name = "mbOutput";
            this.mbOutput.Origin = 0;
            this.mbOutput.Size = new System.Drawing.Size(112, 24);
            this.mbOutput.TabIndex = 21;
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
            this.pbAverage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pbAverage.TabIndex = 24;
            this.pbAverage.TabStop = false;
            this.toolTip.SetToolTip(this.pbAverage, "Average - finds the average of all signals stored in the buffer.");
            this.pbAverage.Click += new EventHandler(pb_Click);
            // 
            // pbMin
            // 
            this.pbMin.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.pbMin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbMin.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pbMin.Location = new System.Drawing.Point(23, 32);
            this.pbMin.Name = "pbMin";
            this.pbMin.Size = new System.Drawing.Size(16, 16);
            this.pbMin.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pbMin.TabIndex = 23;
            this.pbMin.TabStop = false;
            this.toolTip.SetToolTip(this.pbMin, "Minimum - selects the smallest value of all those stored in the buffer.");
            this.pbMin.Click += new EventHandler(pb_Click);
            // 
            // pbMax
            // 
            this.pbMax.BackColor = System.Drawing.SystemColors.Control;
            this.pbMax.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbMax.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pbMax.Location = new System.Drawing.Point(8, 32);
            this.pbMax.Name = "pbMax";
            this.pbMax.Size = new System.Drawing.Size(16, 16);
            this.pbMax.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pbMax.TabIndex = 22;
            this.pbMax.TabStop = false;
            this.toolTip.SetToolTip(this.pbMax, "Maximum - selects the largest of all values stored in the buffer.");
            this.pbMax.Click += new EventHandler(pb_Click);
            // 
            // StatisticItem
            // 
            this.Caption = "Statistic";
            this.Name = "StatisticItem";
            this.Size = new System.Drawing.Size(128, 160);
            this.pnlTitlebar.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.pnlVariables.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nudQueue)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

        public StatisticOperation Operation
        {
            get { return currentop; }
            set
            {
                // Setting the same operation returns early. currentop starts as Minimum, so the
                // constructor's Maximum runs the whole setter and shows its icon.
                if (currentop == value) return;
                currentop = value;

                // The selected operation's button gets the lighter Control color, and the other
                // buttons stay dark.
                pbMax.BackColor = (currentop == StatisticOperation.Maximum ? SystemColors.Control : SystemColors.ControlDarkDark);
                pbMin.BackColor = (currentop == StatisticOperation.Minimum ? SystemColors.Control : SystemColors.ControlDarkDark);
                pbAverage.BackColor = (currentop == StatisticOperation.Average ? SystemColors.Control : SystemColors.ControlDarkDark);

                switch (currentop)
                {
                    case StatisticOperation.Maximum: Icon = pbMax.Image; break;
                    case StatisticOperation.Minimum: Icon = pbMin.Image; break;
                    case StatisticOperation.Average: Icon = pbAverage.Image; break;
                }

                // Recompute with the new rule and push the result downstream, so connected items
                // see the change without waiting for the next input.
                this.mbOutput.ScaleData = DoOperation();
                ((ItemHook)this.Hooks[0]).DoNotify(this.mbOutput.ScaleData);
            }
        }

        private ScaledValue DoOperation()
        {
            // With nothing buffered, as on the first input after creation, the output is a zero
            // value on a 0 to 1 scale, not the input itself.
            if (alAdjacent.Count == 0) return new ScaledValue((ItemHook)null, 0, 1, 0, 0);
            ScaledValue currentv = mbInput.ScaleData;
            double totalv;
            
            lock(alAdjacent)
            {
                switch (currentop)
                {
                    case StatisticOperation.Minimum:
                        // Using <= and >= means the later buffered entry wins on ties. Example: a
                        // buffer of 0.2 and 0.5 with input 0.8 gives a minimum of 0.2 and a
                        // maximum of 0.8.
                        foreach (ScaledValue sd in alAdjacent) if (sd.Value <= currentv.Value) currentv = sd;
                        break;
                    case StatisticOperation.Maximum:
                        foreach (ScaledValue sd in alAdjacent) if (sd.Value >= currentv.Value) currentv = sd;
                        break;
                    case StatisticOperation.Average:
                        totalv = currentv.Value;
                        foreach (ScaledValue sd in alAdjacent) totalv += sd.Value;
                        // The input counts as one more sample, so the same example gives (0.8 +
                        // 0.2 + 0.5) / 3 = 0.5.
                        currentv.Value = totalv / (alAdjacent.Count + 1);
                        break;
                }
            }
            return new ScaledValue(currentv);
        }

        protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
        {
            switch (index)
            {
                case 0:
                    mbInput.ScaleData = new ScaledValue(newdata);
                    // The result is computed before the new value is buffered, so it covers the
                    // input plus up to the buffer size of earlier values.
                    mbOutput.ScaleData = DoOperation(); 
                    lock (alAdjacent)
                    {
                        // Trim from the front after adding, so with a size of 3 a fourth entry
                        // drops the oldest. Lowering the size takes effect only on the next input.
                        alAdjacent.Add(new ScaledValue(newdata));
                        while (alAdjacent.Count > (int)nudQueue.Value) alAdjacent.RemoveAt(0);
                    }
                    break;
                default:
                    break;
            }
            ((ItemHook)this.Hooks[0]).DoNotify(mbOutput.ScaleData);
        }

        public override System.Xml.XmlElement ToXML(XmlDocument xDoc)
        {
            XmlAttribute xAtt = null;
            XmlElement xElem = base.ToXML(xDoc);

            xAtt = xDoc.CreateAttribute("", "operation", ""); 
            xAtt.InnerText = this.Operation.ToString();
            xElem.Attributes.Append(xAtt);

            xAtt = xDoc.CreateAttribute("", "depth", "");
            // N0 writes a whole number and may add the culture's group separator, which
            // decimal.Parse in FromXML accepts.
            xAtt.InnerText = nudQueue.Value.ToString("N0");
            xElem.Attributes.Append(xAtt);

            return xElem;
        }

        public override void FromXML(System.Xml.XmlNode xNode)
        {
            base.FromXML(xNode);
            // The name is matched ignoring case, and the setter also recomputes and notifies the
            // hook. The depth is applied afterwards and does not trim the buffer.
            this.Operation = (StatisticOperation)Enum.Parse(typeof(StatisticOperation), xNode.Attributes["operation"].InnerText, true);
            this.nudQueue.Value = decimal.Parse(xNode.Attributes["depth"].InnerText);
        }

        private void pb_Click(object sender, EventArgs e)
        {
            if (sender == pbMax) this.Operation = StatisticOperation.Maximum;
            else if (sender == pbMin) this.Operation = StatisticOperation.Minimum;
            else if (sender == pbAverage) this.Operation = StatisticOperation.Average;
        }

        private void nudQueue_Leave(object sender, EventArgs e)
        {
            // Reading Value commits any text typed into the box, so leaving it applies a new
            // buffer size even without pressing Enter.
            nudQueue.Value = nudQueue.Value;
        }
    }
}
