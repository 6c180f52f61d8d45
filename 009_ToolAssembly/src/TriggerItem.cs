/*
 * Implements a one-input gate item: a value arriving on its socket is compared against a slider
 * threshold, and the result, optionally inverted, is sent out as a 0 or 1. The socket's data goes
 * into the operand bar. Hook 0 passes that data through unchanged, and hook 1 carries the gate
 * result. The operator buttons and the threshold slider both lead to ReEvaluate. The threshold and
 * operator are saved to and restored from XML attributes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using CambienceEcology;
using CambienceEcology.Controls;

namespace ToolAssembly
{
	/// <summary>
	/// Threshold operator for use as a conditional triggering item.
	/// </summary>
	public class TriggerItem : EcologyItem
	{
		private LogicGateOperator op = LogicGateOperator.IDENTITY;
		/// <summary>
		/// Last comparison result. Assign it through the Threshold property so the indicator panels
		/// stay in step with it.
		/// </summary>
		private bool thresh = false;

		private System.Windows.Forms.PictureBox pbNot;
		private System.Windows.Forms.Panel pnlIn;
		private System.Windows.Forms.Panel pnlOut;
		private System.Windows.Forms.PictureBox pbThru;

		private System.ComponentModel.IContainer components = null;
		private CambienceEcology.Controls.MagnitudeBar mbOperand;
		private CambienceEcology.Controls.MiniTrackbar tbThresh;

		public TriggerItem()
		{
			InitializeComponent();

			this.Icon = new Icon(new Icon(this.GetType(), "images.trigger.ico"), 16, 16).ToBitmap();
			this.pbThru.Image = new Icon(new Icon(this.GetType(), "images.gate_thru.ico"), 24, 24).ToBitmap();
			this.pbNot.Image = new Icon(new Icon(this.GetType(), "images.gate_not.ico"), 24, 24).ToBitmap();
			
			// Hook 0 is the pass-through output. The offset centres a 15-pixel hook on the bar: 32
			// + (24 - 15) / 2 = 36 with integer division.
			AddHook(new ItemHook(mbOperand.ScaleData), mbOperand.Top + (mbOperand.Height - 15)/2);
			// Hook 1 is the gate output, with an initial value of 0.
			AddHook(new ItemHook(new ScaledValue(null, 0f, 1f, 0f, 0f)), pbThru.Top + (pbThru.Height - 15)/2);

			// The only input socket, at index 0, is paired with hook 0.
			AddSocket(new ItemSocket(), mbOperand.Top + (mbOperand.Height - 15)/2, (ItemHook)Hooks[0]);
		}

		#region Vurarb stuff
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

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tbThresh = new CambienceEcology.Controls.MiniTrackbar();
			this.mbOperand = new CambienceEcology.Controls.MagnitudeBar();
			this.pbNot = new System.Windows.Forms.PictureBox();
			this.pnlIn = new System.Windows.Forms.Panel();
			this.pnlOut = new System.Windows.Forms.Panel();
			this.pbThru = new System.Windows.Forms.PictureBox();
			this.pnlTitlebar.SuspendLayout();
			this.pnlMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblCaption
			// 
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Text = "1-Gate";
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
			this.pnlMain.Controls.Add(this.pbThru);
			this.pnlMain.Controls.Add(this.pbNot);
			this.pnlMain.Controls.Add(this.tbThresh);
			this.pnlMain.Controls.Add(this.mbOperand);
			this.pnlMain.Controls.Add(this.pnlIn);
			this.pnlMain.Controls.Add(this.pnlOut);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(152, 96);
			this.pnlMain.Controls.SetChildIndex(this.pnlOut, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlIn, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlTitlebar, 0);
			this.pnlMain.Controls.SetChildIndex(this.mbOperand, 0);
			this.pnlMain.Controls.SetChildIndex(this.tbThresh, 0);
			this.pnlMain.Controls.SetChildIndex(this.pbNot, 0);
			this.pnlMain.Controls.SetChildIndex(this.pbThru, 0);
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
			// tbThresh
			// 
			this.tbThresh.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.tbThresh.DecimalSnap = 2;
			this.tbThresh.Location = new System.Drawing.Point(3, 54);
			this.tbThresh.Name = "tbThresh";
			this.tbThresh.Size = new System.Drawing.Size(144, 8);
			this.tbThresh.TabIndex = 7;
			this.tbThresh.Threshold = 0.1;
			this.toolTip.SetToolTip(this.tbThresh, "The threshold that must be exceeded to trigger this operand.");
			this.tbThresh.ThresholdChanged += new System.EventHandler(this.tbThresh_ThresholdChanged);
			// 
			// mbOperand
			// 
			this.mbOperand.AllowClick = false;
			this.mbOperand.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.mbOperand.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbOperand.BarForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(192)));
			this.mbOperand.Caption = "Operand";
			this.mbOperand.CenterIndicator = true;
			this.mbOperand.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbOperand.DecimalSnap = -1;
			this.mbOperand.Default = 0;
			this.mbOperand.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbOperand.HilightBackBar = false;
			this.mbOperand.HilightCenterIndicator = true;
			this.mbOperand.HilightForeBar = true;
			this.mbOperand.Location = new System.Drawing.Point(3, 32);
			this.mbOperand.Maximum = 1;
			this.mbOperand.Minimum = 0;
			this.mbOperand.Name = "mbOperand";
			this.mbOperand.Origin = 0;
			this.mbOperand.Size = new System.Drawing.Size(144, 24);
			this.mbOperand.TabIndex = 8;
			this.toolTip.SetToolTip(this.mbOperand, "The single input operand.");
			this.mbOperand.Value = 0;
			// 
			// pbNot
			// 
			this.pbNot.BackColor = System.Drawing.SystemColors.ControlDark;
			this.pbNot.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbNot.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbNot.Location = new System.Drawing.Point(76, 64);
			this.pbNot.Name = "pbNot";
			this.pbNot.Size = new System.Drawing.Size(24, 24);
			this.pbNot.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pbNot.TabIndex = 9;
			this.pbNot.TabStop = false;
			this.toolTip.SetToolTip(this.pbNot, "NOT operation");
			this.pbNot.Click += new System.EventHandler(this.pbNot_Click);
			// 
			// pnlIn
			// 
			this.pnlIn.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlIn.Location = new System.Drawing.Point(8, 72);
			this.pnlIn.Name = "pnlIn";
			this.pnlIn.Size = new System.Drawing.Size(48, 8);
			this.pnlIn.TabIndex = 10;
			// 
			// pnlOut
			// 
			this.pnlOut.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlOut.Location = new System.Drawing.Point(96, 72);
			this.pnlOut.Name = "pnlOut";
			this.pnlOut.Size = new System.Drawing.Size(48, 8);
			this.pnlOut.TabIndex = 11;
			// 
			// pbThru
			// 
			this.pbThru.BackColor = System.Drawing.SystemColors.Control;
			this.pbThru.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbThru.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbThru.Location = new System.Drawing.Point(53, 64);
			this.pbThru.Name = "pbThru";
			this.pbThru.Size = new System.Drawing.Size(24, 24);
			this.pbThru.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pbThru.TabIndex = 12;
			this.pbThru.TabStop = false;
			this.toolTip.SetToolTip(this.pbThru, "IDENTITY operation");
			this.pbThru.Click += new System.EventHandler(this.pbThru_Click);
			// 
			// TriggerItem
			// 
			this.Caption = "1-Gate";
			this.Name = "TriggerItem";
			this.Size = new System.Drawing.Size(152, 96);
			this.pnlTitlebar.ResumeLayout(false);
			this.pnlMain.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		private void pbThru_Click(object sender, System.EventArgs e)
		{
			this.Operator = LogicGateOperator.IDENTITY;
			ReEvaluate();
		}

		private void pbNot_Click(object sender, System.EventArgs e)
		{
			this.Operator = LogicGateOperator.NOT;
			ReEvaluate();
		}

		/// <summary>
		/// IDENTITY returns the stored comparison, NOT returns its inverse, and any other operator
		/// gives false.
		/// </summary>
		public bool EvaluateGate() 
		{
			switch(Operator)
			{
				case LogicGateOperator.IDENTITY:
					return thresh;
				case LogicGateOperator.NOT:
					return !thresh;
				default:
					return false;
			}
		}

		/// <summary>
		/// Recomputes the comparison and sends a 1 on hook 1 only when the comparison changed and
		/// the gate is now true. A change that leaves the gate false sends nothing.
		/// </summary>
		public void ReEvaluate()
		{
			bool  t = Threshold;
			// Equality counts as reaching the threshold, because the test is threshold <= value.
			Threshold = tbThresh.ScaleData.Rescale(mbOperand.Minimum, mbOperand.Maximum) <= mbOperand.Value;

			if ((EvaluateGate() == true)&&(t != Threshold))
				((ItemHook)Hooks[1]).DoNotify(new ScaledValue(null, 0f, 1f, 0f, 1f));
		}

		public LogicGateOperator Operator
		{
			get { return op; }
			// The selected operator's button gets the lighter Control colour and the other gets
			// ControlDark.
			set 
			{ 
				op = value; 

				if (op ==  LogicGateOperator.IDENTITY)
					this.pbThru.BackColor = System.Drawing.SystemColors.Control;
				else
					this.pbThru.BackColor = System.Drawing.SystemColors.ControlDark;

				if (op ==  LogicGateOperator.NOT)
					this.pbNot.BackColor = System.Drawing.SystemColors.Control;
				else
					this.pbNot.BackColor = System.Drawing.SystemColors.ControlDark;
			}
		}

		private bool Threshold
		{
			get { return thresh; }
			set 
			{
				// The field must be assigned before the colours are set, because EvaluateGate
				// reads it.
				thresh = value;

				if (thresh == true)
					this.pnlIn.BackColor = System.Drawing.Color.Red;
				else
					this.pnlIn.BackColor = System.Drawing.SystemColors.Control;

				if (EvaluateGate() == true)
					this.pnlOut.BackColor = System.Drawing.Color.Blue;
				else
					this.pnlOut.BackColor = System.Drawing.SystemColors.Control;
			}
		}


		/// <summary>
		/// Every update on socket 0 forwards the data on hook 0 and always sends hook 1 a 0 or 1,
		/// keeping the sender's Source.
		/// </summary>
		protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
		{
			switch(index)
			{
				case 0:
					mbOperand.ScaleData = newdata;

					Threshold = tbThresh.ScaleData.Rescale(mbOperand.Minimum, mbOperand.Maximum) <= mbOperand.Value;
					((ItemHook)Hooks[0]).DoNotify(newdata);
					if (EvaluateGate() == true)
					{
						((ItemHook)Hooks[1]).DoNotify(new ScaledValue(newdata.Source, 0f, 1f, 0f, 1f));
					}
					else
						((ItemHook)Hooks[1]).DoNotify(new ScaledValue(newdata.Source, 0f, 1f, 0f, 0f));
					break;
			}
		}

		private void tbThresh_ThresholdChanged(object sender, System.EventArgs e)
		{
			ReEvaluate();
		}

		public override XmlElement ToXML(XmlDocument xDoc)
		{
			XmlAttribute xAttr = null;
			XmlElement xElt = base.ToXML (xDoc);

			xAttr = xDoc.CreateAttribute("","thresh","");
			xAttr.InnerText = tbThresh.Threshold.ToString();
			xElt.Attributes.Append(xAttr);

			xAttr = xDoc.CreateAttribute("","operator","");
			xAttr.InnerText = this.Operator.ToString();
			xElt.Attributes.Append(xAttr);

			return xElt;
		}

		public override void FromXML(XmlNode xNode)
		{
			base.FromXML (xNode);

			// Parsing uses the current culture, matching ToString in ToXML. A missing attribute
			// would throw here.
			tbThresh.Threshold = Double.Parse(xNode.Attributes["thresh"].InnerText);
			this.Operator = (LogicGateOperator) Enum.Parse(typeof(LogicGateOperator), 
				xNode.Attributes["operator"].InnerText, true);
			// Runs after both settings are restored, so the indicators and outputs reflect the
			// loaded state.
			ReEvaluate();
		}
	}
}
