/*
 * Implements an ecology item that folds a stream of inputs into one output: each value arriving on
 * the single socket is combined with the values buffered before it, using the chosen arithmetic
 * operation. The result is shown in lblX and pushed through the single hook. Y holds the newest
 * input and alAdjacent the earlier ones; DoOperation starts from Y and applies each buffered value
 * in arrival order. Socket_NotifyUpdate trims the buffer to the nudQueue size, computes, then
 * appends the input, so a value is buffered only after it has been used. Changing Operation, by
 * clicking an operation image or through FromXML, recomputes and notifies at once.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

using CambienceEcology;

namespace ToolAssembly
{
	/// <summary>
	/// Keeps a buffer of recent input values and combines them using an arithmetic operation.
	/// </summary>
	public class AccumulatorItem : EcologyItem
	{
		private System.Windows.Forms.Panel pnlVariables;
		private System.Windows.Forms.Label lblY;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label lblX;
		private System.Windows.Forms.PictureBox pbAdd;
		private System.Windows.Forms.PictureBox pbSubtract;
		private System.Windows.Forms.PictureBox pbMultiply;
		private System.Windows.Forms.PictureBox pbDivide;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label17;
		/// <summary>
		/// Buffer size; its minimum of 1 means each result uses at least one earlier value once the
		/// buffer has filled.
		/// </summary>
		private System.Windows.Forms.NumericUpDown nudQueue;
		/// <summary>
		/// Hidden; holds the latest input as a decimal, and lblY displays it.
		/// </summary>
		private System.Windows.Forms.NumericUpDown nudY;

		/// <summary>
		/// Newest input; reset to zero whenever the socket's connection changes.
		/// </summary>
		private ScaledValue Y = new ScaledValue(null, -10000, 10000, 0, 0);
		private ScaledValue Z = new ScaledValue(null, -10000, 10000, 0, 0);
		/// <summary>
		/// Last computed output, kept so nud_ValueChanged can tell whether a new output differs.
		/// </summary>
		private ScaledValue result = new ScaledValue(null, -10000, 10000, 0, 0);
		private ArithmeticOperation currentop = ArithmeticOperation.Add;
		/// <summary>
		/// Earlier inputs, oldest first, locked whenever read or changed. Until the next update
		/// trims it, it may hold one more value than the nudQueue size.
		/// </summary>
		private ArrayList alAdjacent = new ArrayList();

		// A design-time requirement
		private System.ComponentModel.IContainer components = null;

		public AccumulatorItem() 
		{
			InitializeComponent();

			// Load the operation images
			pbAdd.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.add_small.gif"));
			pbSubtract.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.difference_small.gif"));
			pbMultiply.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.multiply_small.gif"));
			pbDivide.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.divide_small.gif"));
			Icon = pbAdd.Image;

			// Set up the hooks, sockets		
			AddHook(new ItemHook(new ScaledValue(null, -10000, 10000, 0, 0)), lblX.Top + (lblX.Height - 15)/2);
			// The socket lines up with lblY inside pnlVariables: 40 + 16 + (16 - 15) / 2 = 56,
			// using integer division. It is given the output hook Hooks[0].
			AddSocket(new ItemSocket(), pnlVariables.Top + lblY.Top + (lblY.Height - 15)/2, (ItemHook)Hooks[0]);

			foreach (ItemSocket s in Sockets)
			{
				// There is only one socket, index 0.
				s.ConnectionChanged += new EventHandler(s_ConnectionChanged);
			}
		}

		/// <summary>
		/// Recursively get rid of any allocated resources.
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

		private void InitializeComponent()
		{
			this.pnlVariables = new System.Windows.Forms.Panel();
			this.nudQueue = new System.Windows.Forms.NumericUpDown();
			this.label17 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.nudY = new System.Windows.Forms.NumericUpDown();
			this.lblY = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.lblX = new System.Windows.Forms.Label();
			this.pbAdd = new System.Windows.Forms.PictureBox();
			this.pbSubtract = new System.Windows.Forms.PictureBox();
			this.pbMultiply = new System.Windows.Forms.PictureBox();
			this.pbDivide = new System.Windows.Forms.PictureBox();
			this.pnlTitlebar.SuspendLayout();
			this.pnlMain.SuspendLayout();
			this.pnlVariables.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudQueue)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudY)).BeginInit();
			this.SuspendLayout();
			// 
			// lblCaption
			// 
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size(104, 24);
			this.lblCaption.Text = "Accumulator";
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
			this.pnlMain.Controls.Add(this.pbDivide);
			this.pnlMain.Controls.Add(this.pbMultiply);
			this.pnlMain.Controls.Add(this.pbSubtract);
			this.pnlMain.Controls.Add(this.pbAdd);
			this.pnlMain.Controls.Add(this.label3);
			this.pnlMain.Controls.Add(this.lblX);
			this.pnlMain.Controls.Add(this.pnlVariables);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(128, 144);
			this.pnlMain.Controls.SetChildIndex(this.pnlVariables, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlTitlebar, 0);
			this.pnlMain.Controls.SetChildIndex(this.lblX, 0);
			this.pnlMain.Controls.SetChildIndex(this.label3, 0);
			this.pnlMain.Controls.SetChildIndex(this.pbAdd, 0);
			this.pnlMain.Controls.SetChildIndex(this.pbSubtract, 0);
			this.pnlMain.Controls.SetChildIndex(this.pbMultiply, 0);
			this.pnlMain.Controls.SetChildIndex(this.pbDivide, 0);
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
			this.pnlVariables.Controls.Add(this.nudQueue);
			this.pnlVariables.Controls.Add(this.label17);
			this.pnlVariables.Controls.Add(this.label11);
			this.pnlVariables.Controls.Add(this.lblY);
			this.pnlVariables.Controls.Add(this.nudY);
			this.pnlVariables.Location = new System.Drawing.Point(-1, 40);
			this.pnlVariables.Name = "pnlVariables";
			this.pnlVariables.Size = new System.Drawing.Size(128, 72);
			this.pnlVariables.TabIndex = 10;
			// 
			// nudQueue
			// 
			this.nudQueue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.nudQueue.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nudQueue.Location = new System.Drawing.Point(72, 46);
			this.nudQueue.Minimum = new System.Decimal(new int[] {
																	 1,
																	 0,
																	 0,
																	 0});
			this.nudQueue.Name = "nudQueue";
			this.nudQueue.Size = new System.Drawing.Size(48, 18);
			this.nudQueue.TabIndex = 19;
			this.nudQueue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.nudQueue, "Memory capacity - number of values that will be stored and used in the calculation.");
			this.nudQueue.UpDownAlign = System.Windows.Forms.LeftRightAlignment.Left;
			this.nudQueue.Value = new System.Decimal(new int[] {
																   1,
																   0,
																   0,
																   0});
			this.nudQueue.Leave += new System.EventHandler(this.nudQueue_Leave);
			// 
			// label17
			// 
			this.label17.Location = new System.Drawing.Point(8, 48);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(80, 16);
			this.label17.TabIndex = 18;
			this.label17.Text = "Buffer size:";
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(8, 16);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(40, 16);
			this.label11.TabIndex = 16;
			this.label11.Text = "Input";
			this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// nudY
			// 
			this.nudY.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.nudY.DecimalPlaces = 2;
			this.nudY.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nudY.Location = new System.Drawing.Point(56, 16);
			this.nudY.Maximum = new System.Decimal(new int[] {
																 10000,
																 0,
																 0,
																 0});
			this.nudY.Minimum = new System.Decimal(new int[] {
																 10000,
																 0,
																 0,
																 -2147483648});
			this.nudY.Name = "nudY";
			this.nudY.Size = new System.Drawing.Size(64, 18);
			this.nudY.TabIndex = 10;
			this.nudY.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nudY.UpDownAlign = System.Windows.Forms.LeftRightAlignment.Left;
			this.nudY.Visible = false;
			this.nudY.ValueChanged += new System.EventHandler(this.nud_ValueChanged);
			this.nudY.Leave += new System.EventHandler(this.nudY_Leave);
			// 
			// lblY
			// 
			this.lblY.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblY.BackColor = System.Drawing.SystemColors.ControlLight;
			this.lblY.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblY.Location = new System.Drawing.Point(56, 16);
			this.lblY.Name = "lblY";
			this.lblY.Size = new System.Drawing.Size(64, 16);
			this.lblY.TabIndex = 14;
			this.lblY.Text = "0.00";
			this.lblY.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolTip.SetToolTip(this.lblY, "The most recent value being used in the calculation and then added to the buffer.");
			// 
			// label3
			// 
			this.label3.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.Location = new System.Drawing.Point(8, 120);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(48, 16);
			this.label3.TabIndex = 15;
			this.label3.Text = "Output";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblX
			// 
			this.lblX.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.lblX.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblX.Location = new System.Drawing.Point(56, 120);
			this.lblX.Name = "lblX";
			this.lblX.Size = new System.Drawing.Size(64, 16);
			this.lblX.TabIndex = 16;
			this.lblX.Text = "0.00";
			this.lblX.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolTip.SetToolTip(this.lblX, "The result of the current operation.");
			// 
			// pbAdd
			// 
			this.pbAdd.BackColor = System.Drawing.SystemColors.Control;
			this.pbAdd.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbAdd.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbAdd.Location = new System.Drawing.Point(8, 32);
			this.pbAdd.Name = "pbAdd";
			this.pbAdd.Size = new System.Drawing.Size(16, 16);
			this.pbAdd.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pbAdd.TabIndex = 17;
			this.pbAdd.TabStop = false;
			this.toolTip.SetToolTip(this.pbAdd, "Addition");
			this.pbAdd.Click += new System.EventHandler(this.pb_Click);
			// 
			// pbSubtract
			// 
			this.pbSubtract.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.pbSubtract.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbSubtract.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbSubtract.Location = new System.Drawing.Point(23, 32);
			this.pbSubtract.Name = "pbSubtract";
			this.pbSubtract.Size = new System.Drawing.Size(16, 16);
			this.pbSubtract.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pbSubtract.TabIndex = 18;
			this.pbSubtract.TabStop = false;
			this.toolTip.SetToolTip(this.pbSubtract, "Subtraction");
			this.pbSubtract.Click += new System.EventHandler(this.pb_Click);
			// 
			// pbMultiply
			// 
			this.pbMultiply.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.pbMultiply.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbMultiply.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbMultiply.Location = new System.Drawing.Point(38, 32);
			this.pbMultiply.Name = "pbMultiply";
			this.pbMultiply.Size = new System.Drawing.Size(16, 16);
			this.pbMultiply.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pbMultiply.TabIndex = 19;
			this.pbMultiply.TabStop = false;
			this.toolTip.SetToolTip(this.pbMultiply, "Multiplication");
			this.pbMultiply.Click += new System.EventHandler(this.pb_Click);
			// 
			// pbDivide
			// 
			this.pbDivide.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.pbDivide.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbDivide.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbDivide.Location = new System.Drawing.Point(53, 32);
			this.pbDivide.Name = "pbDivide";
			this.pbDivide.Size = new System.Drawing.Size(16, 16);
			this.pbDivide.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pbDivide.TabIndex = 20;
			this.pbDivide.TabStop = false;
			this.toolTip.SetToolTip(this.pbDivide, "Division");
			this.pbDivide.Click += new System.EventHandler(this.pb_Click);
			// 
			// AccumulatorItem
			// 
			this.Caption = "Accumulator";
			this.Name = "AccumulatorItem";
			this.Size = new System.Drawing.Size(128, 144);
			this.pnlTitlebar.ResumeLayout(false);
			this.pnlMain.ResumeLayout(false);
			this.pnlVariables.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nudQueue)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudY)).EndInit();
			this.ResumeLayout(false);

		}

		public ArithmeticOperation Operation
		{
			get
			{
				return currentop;
			}
			set
			{
				if (currentop == value)
				{
					return;
				}

				currentop = value;

				// Highlight the selected operation
				pbAdd.BackColor = (currentop == ArithmeticOperation.Add) ? SystemColors.Control : SystemColors.ControlDarkDark;
				pbSubtract.BackColor = (currentop == ArithmeticOperation.Subtract) ? SystemColors.Control : SystemColors.ControlDarkDark;
				pbMultiply.BackColor = (currentop == ArithmeticOperation.Multiply) ? SystemColors.Control : SystemColors.ControlDarkDark;
				pbDivide.BackColor = (currentop == ArithmeticOperation.Divide) ? SystemColors.Control : SystemColors.ControlDarkDark;

				switch (currentop)
				{
					case ArithmeticOperation.Add:
						Icon = pbAdd.Image;
						break;
					case ArithmeticOperation.Subtract:
						Icon = pbSubtract.Image;
						break;
					case ArithmeticOperation.Multiply:
						Icon = pbMultiply.Image;
						break;
					case ArithmeticOperation.Divide:
						Icon = pbDivide.Image;
						break;
				}

				// Changing the operation recomputes with the values buffered before the newest
				// input and passes the new result on straight away, so connected items do not
				// wait for the next input.
				lock (alAdjacent)
				{
					object newest = null;
					// After an update Y equals the last buffered value, so that value is taken out
					// while computing, to avoid using the newest input twice. It is then put back,
					// leaving the buffer unchanged.
					if (alAdjacent.Count > 0)
					{
						newest = alAdjacent[alAdjacent.Count - 1];
						alAdjacent.RemoveAt(alAdjacent.Count - 1);
					}
					result = DoOperation();
					if (newest != null)
					{
						alAdjacent.Add(newest);
					}
				}
				lblX.Text = result.Value.ToString("N2");
				((ItemHook)Hooks[0]).DoNotify(result);
			}
		}

		private ScaledValue DoOperation()
		{
			// Starts from a copy of Y and applies each buffered value in turn; for Subtract with Y
			// = 10 and buffer [3, 2], the output is 10 - 3 - 2 = 5.
			ScaledValue output = new ScaledValue(Y);

			lock (alAdjacent)
			{
				switch (currentop)
				{
					case ArithmeticOperation.Add:
						foreach (ScaledValue sv in alAdjacent)
						{
							output += sv;
						}
						break;
					case ArithmeticOperation.Subtract:
						foreach (ScaledValue sv in alAdjacent)
						{
							output -= sv;
						}
						break;
					case ArithmeticOperation.Multiply:
						foreach (ScaledValue sv in alAdjacent)
						{
							output *= sv;
						}
						break;
					case ArithmeticOperation.Divide:
						foreach (ScaledValue sv in alAdjacent)
						{
							output /= sv;
						}
						break;
					// Exponent, Root and Logarithm have no image to click, so only FromXML or a
					// direct set of Operation selects them.
					case ArithmeticOperation.Exponent:
						foreach (ScaledValue sv in alAdjacent)
						{
							output.Value = Math.Pow(output.Value, sv.Value);
						}
						break;
					case ArithmeticOperation.Root:
						foreach (ScaledValue sv in alAdjacent)
						{
							// A zero root index sets the output to its maximum, and break leaves
							// the foreach, so the remaining buffered values are skipped.
							if (sv.Value == 0)
							{
								output.Value = output.Maximum;
								break;
							}
							output.Value = Math.Pow(output.Value, 1.0 / sv.Value);
						}
						break;
					case ArithmeticOperation.Logarithm:
						foreach (ScaledValue sv in alAdjacent)
						{
							if (nudY.Value == 0)
							{
								output.Value = output.Origin;
								break;
							}
							output.Value = Math.Log(output.Value, sv.Value);
						}
						break;
				}
			}

			return output;
		}

		protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
		{
			switch (index)
			{
				case 0:
					// With buffer size 2 and buffer [a, b], input c keeps the buffer, yields c op
					// a op b, and leaves [a, b, c]. Input d then trims it to [b, c] and yields d
					// op b op c.
					Y = new ScaledValue(newdata);
					// Older values are dropped first, so the buffer keeps the nudQueue.Value values
					// that the result below combines with the newest input.
					while (alAdjacent.Count > (int)nudQueue.Value)
					{
						alAdjacent.RemoveAt(0);
					}
					// The value is clamped to nudY's -10000..10000 limits, as in ArithmeticItem.
					nudY.Value = ArithmeticItem.ToNudValue(nudY, newdata.Value);
					lblY.Text = nudY.Value.ToString("N2");

					// Setting nudY.Value above raises ValueChanged when the value differs, so
					// nud_ValueChanged has already run on this same state before the input is
					// buffered.
					result = DoOperation();
					lblX.Text = result.Value.ToString("N2");

					// Add the new value to the buffer; the next update drops off older ones
					alAdjacent.Add(new ScaledValue(newdata));
					break;
			}

			((ItemHook)Hooks[0]).DoNotify(result);
		}

		/// <summary>
		/// Notifies only when the recomputed output differs from result, so an unchanged value
		/// sends nothing.
		/// </summary>
		private void nud_ValueChanged(object sender, System.EventArgs e)
		{
			ScaledValue output = DoOperation();
			if (output.Value != result.Value)
			{
				result = output;
				lblX.Text = result.Value.ToString("N2");
				((ItemHook)Hooks[0]).DoNotify(result);
			}
		}

		private void s_ConnectionChanged(object sender, System.EventArgs e)
		{
			// Only Y is reset; the buffer and the shown output stay as they are until the next
			// input or operation change.
			int index = Sockets.IndexOf(sender);
			if (index == 0)
			{
				Y = new ScaledValue(null, -10000, 10000, 0, 0);
			}
		}

		private void pb_Click(object sender, System.EventArgs e)
		{
			// Only the four basic operations can be chosen here, and the setter ignores a click on
			// the one already selected.
			if (sender == pbAdd)
			{
				Operation = ArithmeticOperation.Add;
			}
			else if (sender == pbSubtract)
			{
				Operation = ArithmeticOperation.Subtract;
			}
			else if (sender == pbMultiply)
			{
				Operation = ArithmeticOperation.Multiply;
			}
			else if (sender == pbDivide)
			{
				Operation = ArithmeticOperation.Divide;
			}
		}

		// Persistence
		public override XmlElement ToXML(XmlDocument xDoc)
		{
			// Call the superclass's method to create the standard element
			// and then append our values.
			XmlAttribute xA = null;

			XmlElement xItem = base.ToXML(xDoc);

			xA = xDoc.CreateAttribute("","operation","");
			xA.InnerText = Operation.ToString();
			xItem.Attributes.Append(xA);

			// Written with N0 so FromXML can read it back with decimal.Parse into nudQueue.
			xA = xDoc.CreateAttribute("","depth","");
			xA.InnerText = nudQueue.Value.ToString("N0");
			xItem.Attributes.Append(xA);

			return xItem;
		}

		public override void FromXML(XmlNode xNode)
		{
			base.FromXML(xNode);

			// Enum.Parse ignores case. Setting Operation here recomputes and notifies, unless the
			// saved operation equals the current one. If an attribute is absent, the indexer
			// returns null and reading InnerText throws.
			this.Operation = (ArithmeticOperation)Enum.Parse(typeof(ArithmeticOperation), xNode.Attributes["operation"].InnerText, true);
			this.nudQueue.Value = decimal.Parse(xNode.Attributes["depth"].InnerText);
		}

		private void nudY_Leave(object sender, System.EventArgs e)
		{
			// Reading Value makes NumericUpDown parse any typed text, so this assignment commits
			// an edit when focus leaves.
			nudY.Value = nudY.Value;
		}

		private void nudQueue_Leave(object sender, System.EventArgs e)
		{
			// Commits a typed buffer size the same way when focus leaves.
			nudQueue.Value = nudQueue.Value;
		}
	}
}
