/*
 * Computes an output X from two operands, Y and Z, using whichever of seven operation buttons is
 * selected, and pushes the result out through a single hook. Each operand can be typed into a
 * numeric box or fed through one of two input sockets; Socket_NotifyUpdate copies incoming values
 * into the boxes. DoOperation is where every result is computed. It always reads the two boxes,
 * copies range and origin from the operand chosen by the radio buttons, and clamps the result to
 * that range. The Operation setter, box changes, socket updates, radio changes and FromXML all
 * recompute and notify through DoOperation, while ToXML and FromXML save and restore the
 * operation, the chosen operand and both box values.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

using CambienceAssembly;
using CambienceEcology;

namespace ToolAssembly
{
	/// <summary>
	/// Item For performing basic algorithms
	/// </summary>
	public class ArithmeticItem : EcologyItem
	{
		/// <summary>
		/// Operand last received on socket 0; DoOperation takes its range and origin, not its
		/// value, when rbY is checked.
		/// </summary>
		private ScaledValue Y = new ScaledValue(null, -10000, 10000, 0, 0);
		private ScaledValue Z = new ScaledValue(null, -10000, 10000, 0, 0);
		/// <summary>
		/// Last computed output; nud_ValueChanged compares against it so an unchanged result is not
		/// sent again.
		/// </summary>
		private ScaledValue result = new ScaledValue(null, -10000, 10000, 0, 0);
		/// <summary>
		/// Starts as Subtract so that the constructor's assignment of Add differs and runs the
		/// whole setter instead of hitting its early return.
		/// </summary>
		private ArithmeticOperation currentop = ArithmeticOperation.Subtract;


		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown nudY;
		private System.Windows.Forms.Panel pnlVariables;
		private System.Windows.Forms.Label lblY;
		private System.Windows.Forms.NumericUpDown nudZ;
		private System.Windows.Forms.Label lblZ;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label lblX;
		private System.Windows.Forms.PictureBox pbAdd;
		private System.Windows.Forms.PictureBox pbSubtract;
		private System.Windows.Forms.PictureBox pbMultiply;
		private System.Windows.Forms.PictureBox pbDivide;
		private System.Windows.Forms.Panel pnlAdd;
		private System.Windows.Forms.Panel pnlSubtract;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Panel pnlDivide;
		private System.Windows.Forms.Panel pnlMultiply;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.RadioButton rbY;
		private System.Windows.Forms.RadioButton rbZ;
		private System.Windows.Forms.PictureBox pbExponent;
		private System.Windows.Forms.PictureBox pbRoot;
		private System.Windows.Forms.Panel pnlExponent;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Panel pnlRoot;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.PictureBox pbLogarithm;
		private System.Windows.Forms.Panel pnlLogarithm;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label15;
    private Label lblRoot;






		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public ArithmeticItem()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Replaces the designer's placeholder text with the radical sign.
			lblRoot.Text = "√";

			// Manifest resource names must match the embedded files exactly, or no image stream is
			// found.
			pbAdd.Image = Image.FromStream(GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.add_small.gif"));
			pbSubtract.Image = Image.FromStream(GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.difference_small.gif"));
			pbMultiply.Image = Image.FromStream(GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.multiply_small.gif"));
			pbDivide.Image = Image.FromStream(GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.divide_small.gif"));
			pbExponent.Image = Image.FromStream(GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.exponent_small.gif"));
			pbRoot.Image = Image.FromStream(GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.root_small.gif"));
			pbLogarithm.Image = Image.FromStream(GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.logarithm_small.gif"));


			// Temporary icon; the Operation setter replaces it with the selected operation's
			// image.
			Icon = pbAdd.Image;








			// Create the output port


			AddHook(new ItemHook(new ScaledValue(null, -10000, 10000, 0, 0)), lblX.Top + (lblX.Height - 15) / 2);







			// Both sockets feed hook 0, and the offsets centre a 15-pixel connector on each box.
			// Socket index 0 means Y and index 1 means Z, an order that Socket_NotifyUpdate and
			// s_ConnectionChanged rely on.
			AddSocket(new ItemSocket(), pnlVariables.Top + nudY.Top + (nudY.Height - 15) / 2, (ItemHook)Hooks[0]);
			AddSocket(new ItemSocket(), pnlVariables.Top + nudZ.Top + (nudZ.Height - 15) / 2, (ItemHook)Hooks[0]);

			// Subscribed only after both sockets exist, so that IndexOf in the handler finds them.
			foreach (ItemSocket s in Sockets)
				s.ConnectionChanged += new EventHandler(s_ConnectionChanged);

			// Must follow AddHook, because the setter notifies Hooks[0].
			Operation = ArithmeticOperation.Add;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose (disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this.label2 = new Label();
      this.pnlVariables = new Panel();
      this.rbZ = new RadioButton();
      this.rbY = new RadioButton();
      this.nudY = new NumericUpDown();
      this.nudZ = new NumericUpDown();
      this.lblY = new Label();
      this.lblZ = new Label();
      this.label3 = new Label();
      this.lblX = new Label();
      this.pbAdd = new PictureBox();
      this.pbSubtract = new PictureBox();
      this.pbMultiply = new PictureBox();
      this.pbDivide = new PictureBox();
      this.pnlAdd = new Panel();
      this.pnlSubtract = new Panel();
      this.label5 = new Label();
      this.pnlDivide = new Panel();
      this.panel1 = new Panel();
      this.label6 = new Label();
      this.label8 = new Label();
      this.label9 = new Label();
      this.pnlMultiply = new Panel();
      this.label7 = new Label();
      this.pbExponent = new PictureBox();
      this.pbRoot = new PictureBox();
      this.pnlExponent = new Panel();
      this.label1 = new Label();
      this.label4 = new Label();
      this.pnlRoot = new Panel();
      this.label13 = new Label();
      this.panel2 = new Panel();
      this.label12 = new Label();
      this.label10 = new Label();
      this.lblRoot = new Label();
      this.pbLogarithm = new PictureBox();
      this.pnlLogarithm = new Panel();
      this.label14 = new Label();
      this.label15 = new Label();
      this.pnlTitlebar.SuspendLayout();
      this.pnlMain.SuspendLayout();
      this.pnlVariables.SuspendLayout();
      this.nudY.BeginInit();
      this.nudZ.BeginInit();
      this.pnlAdd.SuspendLayout();
      this.pnlSubtract.SuspendLayout();
      this.pnlDivide.SuspendLayout();
      this.pnlMultiply.SuspendLayout();
      this.pnlExponent.SuspendLayout();
      this.pnlRoot.SuspendLayout();
      this.pnlLogarithm.SuspendLayout();
      this.SuspendLayout();
      // 
      // lblCaption
      // 
      this.lblCaption.Name = "lblCaption";
      this.lblCaption.Size = new Size(0x68, 0x18);
      this.lblCaption.Text = "Arithmetic";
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
      this.pnlTitlebar.Size = new Size(0x7e, 0x18);
      this.toolTip.SetToolTip(this.pnlTitlebar, "Click and drag the titlebar of this item to move it in the ecology.");
      // 
      // pnlMain
      // 
      this.pnlMain.Controls.Add(this.pbLogarithm);
      this.pnlMain.Controls.Add(this.pbRoot);
      this.pnlMain.Controls.Add(this.pbExponent);
      this.pnlMain.Controls.Add(this.pbDivide);
      this.pnlMain.Controls.Add(this.pbMultiply);
      this.pnlMain.Controls.Add(this.pbSubtract);
      this.pnlMain.Controls.Add(this.pbAdd);
      this.pnlMain.Controls.Add(this.label3);
      this.pnlMain.Controls.Add(this.lblX);
      this.pnlMain.Controls.Add(this.pnlVariables);
      this.pnlMain.Controls.Add(this.pnlRoot);
      this.pnlMain.Controls.Add(this.pnlLogarithm);
      this.pnlMain.Controls.Add(this.pnlMultiply);
      this.pnlMain.Controls.Add(this.pnlAdd);
      this.pnlMain.Controls.Add(this.pnlSubtract);
      this.pnlMain.Controls.Add(this.pnlDivide);
      this.pnlMain.Controls.Add(this.pnlExponent);
      this.pnlMain.Name = "pnlMain";
      this.pnlMain.Size = new Size(0x80, 0xb8);
      this.pnlMain.Controls.SetChildIndex(this.pnlExponent, 0);
      this.pnlMain.Controls.SetChildIndex(this.pnlDivide, 0);
      this.pnlMain.Controls.SetChildIndex(this.pnlSubtract, 0);
      this.pnlMain.Controls.SetChildIndex(this.pnlAdd, 0);
      this.pnlMain.Controls.SetChildIndex(this.pnlMultiply, 0);
      this.pnlMain.Controls.SetChildIndex(this.pnlLogarithm, 0);
      this.pnlMain.Controls.SetChildIndex(this.pnlRoot, 0);
      this.pnlMain.Controls.SetChildIndex(this.pnlTitlebar, 0);
      this.pnlMain.Controls.SetChildIndex(this.pnlVariables, 0);
      this.pnlMain.Controls.SetChildIndex(this.lblX, 0);
      this.pnlMain.Controls.SetChildIndex(this.label3, 0);
      this.pnlMain.Controls.SetChildIndex(this.pbAdd, 0);
      this.pnlMain.Controls.SetChildIndex(this.pbSubtract, 0);
      this.pnlMain.Controls.SetChildIndex(this.pbMultiply, 0);
      this.pnlMain.Controls.SetChildIndex(this.pbDivide, 0);
      this.pnlMain.Controls.SetChildIndex(this.pbExponent, 0);
      this.pnlMain.Controls.SetChildIndex(this.pbRoot, 0);
      this.pnlMain.Controls.SetChildIndex(this.pbLogarithm, 0);
      // 
      // btnClose
      // 
      this.btnClose.Location = new Point(0x6d, 0x4);
      this.btnClose.Name = "btnClose";
      this.toolTip.SetToolTip(this.btnClose, "Close Button - Click here to remove this item.");
      // 
      // btnHide
      // 
      this.btnHide.Location = new Point(0x5d, 0x4);
      this.btnHide.Name = "btnHide";
      this.toolTip.SetToolTip(this.btnHide, "Minimize/Restore Button - Click here to minimize or restore this item.");
      // 
      // label2
      // 
      this.label2.Anchor = AnchorStyles.Bottom;
      this.label2.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
      this.label2.Location = new Point(0x4, 0x10);
      this.label2.Name = "label2";
      this.label2.Size = new Size(0x68, 0x17);
      this.label2.TabIndex = 6;
      this.label2.Text = "X = Y + Z";
      this.label2.TextAlign = ContentAlignment.MiddleCenter;
      // 
      // pnlVariables
      // 
      this.pnlVariables.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
      this.pnlVariables.BackColor = SystemColors.ControlLight;
      this.pnlVariables.BorderStyle = BorderStyle.FixedSingle;
      this.pnlVariables.Controls.Add(this.rbZ);
      this.pnlVariables.Controls.Add(this.rbY);
      this.pnlVariables.Controls.Add(this.nudY);
      this.pnlVariables.Controls.Add(this.nudZ);
      this.pnlVariables.Controls.Add(this.lblY);
      this.pnlVariables.Controls.Add(this.lblZ);
      this.pnlVariables.Location = new Point(-1, 0x57);
      this.pnlVariables.Name = "pnlVariables";
      this.pnlVariables.Size = new Size(0x80, 0x40);
      this.pnlVariables.TabIndex = 10;
      //
      // rbZ
      // 
      this.rbZ.Location = new Point(0x8, 0x20);
      this.rbZ.Name = "rbZ";
      this.rbZ.Size = new Size(0x30, 0x18);
      this.rbZ.TabIndex = 0x11;
      this.rbZ.Text = "Z =";
      this.toolTip.SetToolTip(this.rbZ, "Select this to have the result utilize the range and origin from the Z operand.");
      // 
      // rbY
      // 
      this.rbY.Checked = true;
      this.rbY.Location = new Point(0x8, 0x8);
      this.rbY.Name = "rbY";
      this.rbY.Size = new Size(0x30, 0x18);
      this.rbY.TabIndex = 0x10;
      this.rbY.TabStop = true;
      this.rbY.Text = "Y =";
      this.toolTip.SetToolTip(this.rbY, "Select this to have the result utilize the range and origin from the Y operand.");
      this.rbY.CheckedChanged += new EventHandler(this.rbY_CheckedChanged);
      // 
      // nudY
      // 
      this.nudY.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
      this.nudY.DecimalPlaces = 2;
      this.nudY.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
      this.nudY.Location = new Point(0x38, 0xa);
      this.nudY.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
      this.nudY.Minimum = new decimal(new int[] { 10000, 0, 0, -2147483648 });
      this.nudY.Name = "nudY";
      this.nudY.Size = new Size(0x40, 0x12);
      this.nudY.TabIndex = 10;
      this.nudY.TextAlign = HorizontalAlignment.Right;
      this.toolTip.SetToolTip(this.nudY, "Constant value for the Y operand.");
      this.nudY.UpDownAlign = LeftRightAlignment.Left;
      this.nudY.ValueChanged += new EventHandler(this.nud_ValueChanged);
      this.nudY.Leave += new EventHandler(this.nudY_Leave);
      // 
      // nudZ
      // 
      this.nudZ.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
      this.nudZ.DecimalPlaces = 2;
      this.nudZ.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
      this.nudZ.Location = new Point(0x38, 0x22);
      this.nudZ.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
      this.nudZ.Minimum = new decimal(new int[] { 10000, 0, 0, -2147483648 });
      this.nudZ.Name = "nudZ";
      this.nudZ.Size = new Size(0x40, 0x12);
      this.nudZ.TabIndex = 0xc;
      this.nudZ.TextAlign = HorizontalAlignment.Right;
      this.toolTip.SetToolTip(this.nudZ, "Constant value for the Z operand.");
      this.nudZ.UpDownAlign = LeftRightAlignment.Left;
      this.nudZ.ValueChanged += new EventHandler(this.nud_ValueChanged);
      this.nudZ.Leave += new EventHandler(this.nudZ_Leave);
      // 
      // lblY
      // 
      this.lblY.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
      this.lblY.BackColor = SystemColors.ControlLight;
      this.lblY.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
      this.lblY.Location = new Point(0x38, 0xb);
      this.lblY.Name = "lblY";
      this.lblY.Size = new Size(0x40, 0x10);
      this.lblY.TabIndex = 14;
      this.lblY.Text = "0.00";
      this.lblY.TextAlign = ContentAlignment.MiddleRight;
      this.toolTip.SetToolTip(this.lblY, "The current Y value.");
      // 
      // lblZ
      // 
      this.lblZ.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
      this.lblZ.BackColor = SystemColors.ControlLight;
      this.lblZ.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
      this.lblZ.Location = new Point(0x38, 0x23);
      this.lblZ.Name = "lblZ";
      this.lblZ.Size = new Size(0x40, 0x10);
      this.lblZ.TabIndex = 15;
      this.lblZ.Text = "0.00";
      this.lblZ.TextAlign = ContentAlignment.MiddleRight;
      this.toolTip.SetToolTip(this.lblZ, "The current Z value.");
      // 
      // label3
      // 
      this.label3.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
      this.label3.Location = new Point(0x8, 160);
      this.label3.Name = "label3";
      this.label3.Size = new Size(0x30, 0x10);
      this.label3.TabIndex = 15;
      this.label3.Text = "X = ";
      this.label3.TextAlign = ContentAlignment.MiddleLeft;
      // 
      // lblX
      // 
      this.lblX.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
      this.lblX.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
      this.lblX.Location = new Point(0x38, 160);
      this.lblX.Name = "lblX";
      this.lblX.Size = new Size(0x40, 0x10);
      this.lblX.TabIndex = 0x10;
      this.lblX.Text = "0.00";
      this.lblX.TextAlign = ContentAlignment.MiddleRight;
      this.toolTip.SetToolTip(this.lblX, "The result of the operation.");
      // 
      // pbAdd
      // 
      this.pbAdd.BackColor = SystemColors.Control;
      this.pbAdd.BorderStyle = BorderStyle.FixedSingle;
      this.pbAdd.Cursor = Cursors.Hand;
      this.pbAdd.Location = new Point(0x8, 0x20);
      this.pbAdd.Name = "pbAdd";
      this.pbAdd.Size = new Size(0x10, 0x10);
      this.pbAdd.SizeMode = PictureBoxSizeMode.CenterImage;
      this.pbAdd.TabIndex = 0x11;
      this.pbAdd.TabStop = false;
      this.toolTip.SetToolTip(this.pbAdd, "Addition");
      this.pbAdd.Click += new EventHandler(this.pb_Click);
      // 
      // pbSubtract
      // 
      this.pbSubtract.BackColor = SystemColors.ControlDarkDark;
      this.pbSubtract.BorderStyle = BorderStyle.FixedSingle;
      this.pbSubtract.Cursor = Cursors.Hand;
      this.pbSubtract.Location = new Point(0x17, 0x20);
      this.pbSubtract.Name = "pbSubtract";
      this.pbSubtract.Size = new Size(0x10, 0x10);
      this.pbSubtract.SizeMode = PictureBoxSizeMode.CenterImage;
      this.pbSubtract.TabIndex = 0x12;
      this.pbSubtract.TabStop = false;
      this.toolTip.SetToolTip(this.pbSubtract, "Subtraction");
      this.pbSubtract.Click += new EventHandler(this.pb_Click);
      // 
      // pbMultiply
      // 
      this.pbMultiply.BackColor = SystemColors.ControlDarkDark;
      this.pbMultiply.BorderStyle = BorderStyle.FixedSingle;
      this.pbMultiply.Cursor = Cursors.Hand;
      this.pbMultiply.Location = new Point(0x26, 0x20);
      this.pbMultiply.Name = "pbMultiply";
      this.pbMultiply.Size = new Size(0x10, 0x10);
      this.pbMultiply.SizeMode = PictureBoxSizeMode.CenterImage;
      this.pbMultiply.TabIndex = 0x13;
      this.pbMultiply.TabStop = false;
      this.toolTip.SetToolTip(this.pbMultiply, "Multiplication");
      this.pbMultiply.Click += new EventHandler(this.pb_Click);
      // 
      // pbDivide
      // 
      this.pbDivide.BackColor = SystemColors.ControlDarkDark;
      this.pbDivide.BorderStyle = BorderStyle.FixedSingle;
      this.pbDivide.Cursor = Cursors.Hand;
      this.pbDivide.Location = new Point(0x35, 0x20);
      this.pbDivide.Name = "pbDivide";
      this.pbDivide.Size = new Size(0x10, 0x10);
      this.pbDivide.SizeMode = PictureBoxSizeMode.CenterImage;
      this.pbDivide.TabIndex = 20;
      this.pbDivide.TabStop = false;
      this.toolTip.SetToolTip(this.pbDivide, "Division");
      this.pbDivide.Click += new EventHandler(this.pb_Click);
      // 
      // pnlAdd
      // 
      this.pnlAdd.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
      this.pnlAdd.BorderStyle = BorderStyle.FixedSingle;
      this.pnlAdd.Controls.Add(this.label2);
      this.pnlAdd.Location = new Point(0x8, 0x28);
      this.pnlAdd.Name = "pnlAdd";
      this.pnlAdd.Size = new Size(0x70, 0x30);
      this.pnlAdd.TabIndex = 0x15;
      // 
      // pnlSubtract
      // 
      this.pnlSubtract.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
      this.pnlSubtract.BorderStyle = BorderStyle.FixedSingle;
      this.pnlSubtract.Controls.Add(this.label5);
      this.pnlSubtract.Location = new Point(0x8, 0x28);
      this.pnlSubtract.Name = "pnlSubtract";
      this.pnlSubtract.Size = new Size(0x70, 0x30);
      this.pnlSubtract.TabIndex = 0x16;
      // 
      // label5
      // 
      this.label5.Anchor = AnchorStyles.Bottom;
      this.label5.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
      this.label5.Location = new Point(0x4, 0x10);
      this.label5.Name = "label5";
      this.label5.Size = new Size(0x68, 0x17);
      this.label5.TabIndex = 6;
      this.label5.Text = "X = Y - Z";
      this.label5.TextAlign = ContentAlignment.MiddleCenter;
      // 
      // pnlDivide
      // 
      this.pnlDivide.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
      this.pnlDivide.BorderStyle = BorderStyle.FixedSingle;
      this.pnlDivide.Controls.Add(this.panel1);
      this.pnlDivide.Controls.Add(this.label6);
      this.pnlDivide.Controls.Add(this.label8);
      this.pnlDivide.Controls.Add(this.label9);
      this.pnlDivide.Location = new Point(0x8, 0x28);
      this.pnlDivide.Name = "pnlDivide";
      this.pnlDivide.Size = new Size(0x70, 0x30);
      this.pnlDivide.TabIndex = 0x17;
      // 
      // panel1
      // 
      this.panel1.Anchor = AnchorStyles.Top;
      this.panel1.BackColor = SystemColors.WindowText;
      this.panel1.Location = new Point(0x30, 0x16);
      this.panel1.Name = "panel1";
      this.panel1.Size = new Size(0x38, 0x1);
      this.panel1.TabIndex = 0x17;
      // 
      // label6
      // 
      this.label6.Anchor = AnchorStyles.Top;
      this.label6.Location = new Point(0x3b, 0x16);
      this.label6.Name = "label6";
      this.label6.Size = new Size(0x20, 0x10);
      this.label6.TabIndex = 0x16;
      this.label6.Text = "Z";
      this.label6.TextAlign = ContentAlignment.BottomCenter;
      // 
      // label8
      // 
      this.label8.Anchor = AnchorStyles.Top;
      this.label8.Location = new Point(0x3b, 0x9);
      this.label8.Name = "label8";
      this.label8.Size = new Size(0x20, 0x10);
      this.label8.TabIndex = 0x15;
      this.label8.Text = "Y";
      this.label8.TextAlign = ContentAlignment.TopCenter;
      // 
      // label9
      // 
      this.label9.Anchor = AnchorStyles.Top;
      this.label9.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
      this.label9.Location = new Point(0x7, 0xd);
      this.label9.Name = "label9";
      this.label9.Size = new Size(0x29, 0x17);
      this.label9.TabIndex = 20;
      this.label9.Text = "X =";
      this.label9.TextAlign = ContentAlignment.MiddleCenter;
      // 
      // pnlMultiply
      // 
      this.pnlMultiply.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
      this.pnlMultiply.BorderStyle = BorderStyle.FixedSingle;
      this.pnlMultiply.Controls.Add(this.label7);
      this.pnlMultiply.Location = new Point(0x8, 0x28);
      this.pnlMultiply.Name = "pnlMultiply";
      this.pnlMultiply.Size = new Size(0x70, 0x30);
      this.pnlMultiply.TabIndex = 0x18;
      // 
      // label7
      // 
      this.label7.Anchor = AnchorStyles.Bottom;
      this.label7.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
      this.label7.Location = new Point(0x4, 0x10);
      this.label7.Name = "label7";
      this.label7.Size = new Size(0x68, 0x17);
      this.label7.TabIndex = 6;
      this.label7.Text = "X = Y x Z";
      this.label7.TextAlign = ContentAlignment.MiddleCenter;
      // 
      // pbExponent
      // 
      this.pbExponent.BackColor = SystemColors.ControlDarkDark;
      this.pbExponent.BorderStyle = BorderStyle.FixedSingle;
      this.pbExponent.Cursor = Cursors.Hand;
      this.pbExponent.Location = new Point(0x44, 0x20);
      this.pbExponent.Name = "pbExponent";
      this.pbExponent.Size = new Size(0x10, 0x10);
      this.pbExponent.SizeMode = PictureBoxSizeMode.CenterImage;
      this.pbExponent.TabIndex = 0x19;
      this.pbExponent.TabStop = false;
      this.toolTip.SetToolTip(this.pbExponent, "Exponent");
      this.pbExponent.Click += new EventHandler(this.pb_Click);
      // 
      // pbRoot
      // 
      this.pbRoot.BackColor = SystemColors.ControlDarkDark;
      this.pbRoot.BorderStyle = BorderStyle.FixedSingle;
      this.pbRoot.Cursor = Cursors.Hand;
      this.pbRoot.Location = new Point(0x53, 0x20);
      this.pbRoot.Name = "pbRoot";
      this.pbRoot.Size = new Size(0x10, 0x10);
      this.pbRoot.SizeMode = PictureBoxSizeMode.CenterImage;
      this.pbRoot.TabIndex = 0x1a;
      this.pbRoot.TabStop = false;
      this.toolTip.SetToolTip(this.pbRoot, "Root");
      this.pbRoot.Click += new EventHandler(this.pb_Click);
      // 
      // pnlExponent
      // 
      this.pnlExponent.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
      this.pnlExponent.BorderStyle = BorderStyle.FixedSingle;
      this.pnlExponent.Controls.Add(this.label1);
      this.pnlExponent.Controls.Add(this.label4);
      this.pnlExponent.Location = new Point(0x8, 0x28);
      this.pnlExponent.Name = "pnlExponent";
      this.pnlExponent.Size = new Size(0x70, 0x30);
      this.pnlExponent.TabIndex = 0x1b;
      // 
      // label1
      // 
      this.label1.Location = new Point(0x4b, 0xb);
      this.label1.Name = "label1";
      this.label1.Size = new Size(0x18, 0x10);
      this.label1.TabIndex = 0x13;
      this.label1.Text = "Z";
      this.label1.TextAlign = ContentAlignment.MiddleLeft;
      // 
      // label4
      // 
      this.label4.Anchor = AnchorStyles.Top;
      this.label4.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
      this.label4.Location = new Point(0xc, 0xd);
      this.label4.Name = "label4";
      this.label4.Size = new Size(0x49, 0x17);
      this.label4.TabIndex = 0x12;
      this.label4.Text = "X = Y";
      this.label4.TextAlign = ContentAlignment.MiddleCenter;
      // 
      // pnlRoot
      // 
      this.pnlRoot.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
      this.pnlRoot.BorderStyle = BorderStyle.FixedSingle;
      this.pnlRoot.Controls.Add(this.label13);
      this.pnlRoot.Controls.Add(this.panel2);
      this.pnlRoot.Controls.Add(this.label12);
      this.pnlRoot.Controls.Add(this.label10);
      this.pnlRoot.Controls.Add(this.lblRoot);
      this.pnlRoot.Location = new Point(0x8, 0x28);
      this.pnlRoot.Name = "pnlRoot";
      this.pnlRoot.Size = new Size(0x70, 0x30);
      this.pnlRoot.TabIndex = 0x1c;
      // 
      // label13
      // 
      this.label13.Anchor = AnchorStyles.Bottom;
      this.label13.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
      this.label13.Location = new Point(0x41, 0x10);
      this.label13.Name = "label13";
      this.label13.Size = new Size(0x1f, 0x17);
      this.label13.TabIndex = 10;
      this.label13.Text = "Y";
      this.label13.TextAlign = ContentAlignment.MiddleCenter;
      // 
      // panel2
      // 
      this.panel2.BackColor = SystemColors.WindowText;
      this.panel2.Location = new Point(0x3b, 0xd);
      this.panel2.Name = "panel2";
      this.panel2.Size = new Size(0x28, 0x1);
      this.panel2.TabIndex = 9;
      // 
      // label12
      // 
      this.label12.Location = new Point(0x2a, 0x8);
      this.label12.Name = "label12";
      this.label12.Size = new Size(0x10, 0x10);
      this.label12.TabIndex = 8;
      this.label12.Text = "Z";
      // 
      // label10
      // 
      this.label10.Anchor = AnchorStyles.Bottom;
      this.label10.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
      this.label10.Location = new Point(0x6, 0x10);
      this.label10.Name = "label10";
      this.label10.Size = new Size(0x2c, 0x17);
      this.label10.TabIndex = 6;
      this.label10.Text = "X =";
      this.label10.TextAlign = ContentAlignment.MiddleCenter;
      // 
      // lblRoot
      // 
      this.lblRoot.Font = new Font("Times New Roman", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
      this.lblRoot.Location = new Point(0x2a, 0xd);
      this.lblRoot.Name = "lblRoot";
      this.lblRoot.Size = new Size(0x18, 0x17);
      this.lblRoot.TabIndex = 7;
      this.lblRoot.Text = "v";
      // 
      // pbLogarithm
      // 
      this.pbLogarithm.BackColor = SystemColors.ControlDarkDark;
      this.pbLogarithm.BorderStyle = BorderStyle.FixedSingle;
      this.pbLogarithm.Cursor = Cursors.Hand;
      this.pbLogarithm.Location = new Point(0x62, 0x20);
      this.pbLogarithm.Name = "pbLogarithm";
      this.pbLogarithm.Size = new Size(0x10, 0x10);
      this.pbLogarithm.SizeMode = PictureBoxSizeMode.CenterImage;
      this.pbLogarithm.TabIndex = 0x1d;
      this.pbLogarithm.TabStop = false;
      this.toolTip.SetToolTip(this.pbLogarithm, "Logarithm");
      this.pbLogarithm.Click += new EventHandler(this.pb_Click);
      // 
      // pnlLogarithm
      // 
      this.pnlLogarithm.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
      this.pnlLogarithm.BorderStyle = BorderStyle.FixedSingle;
      this.pnlLogarithm.Controls.Add(this.label14);
      this.pnlLogarithm.Controls.Add(this.label15);
      this.pnlLogarithm.Location = new Point(0x8, 0x28);
      this.pnlLogarithm.Name = "pnlLogarithm";
      this.pnlLogarithm.Size = new Size(0x70, 0x30);
      this.pnlLogarithm.TabIndex = 30;
      // 
      // label14
      // 
      this.label14.Location = new Point(0x4c, 0x19);
      this.label14.Name = "label14";
      this.label14.Size = new Size(13, 0x10);
      this.label14.TabIndex = 0x13;
      this.label14.Text = "Z";
      this.label14.TextAlign = ContentAlignment.MiddleCenter;
      // 
      // label15
      // 
      this.label15.Anchor = AnchorStyles.Top;
      this.label15.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
      this.label15.Location = new Point(-1, 6);
      this.label15.Name = "label15";
      this.label15.Size = new Size(0x6c, 0x1f);
      this.label15.TabIndex = 0x12;
      this.label15.Text = "X = Log  Y";
      this.label15.TextAlign = ContentAlignment.MiddleCenter;
      // 
      // ArithmeticItem
      // 
      this.Caption = "Arithmetic";
      this.Name = "ArithmeticItem";
      this.Size = new Size(0x80, 0xb8);
      this.pnlTitlebar.ResumeLayout(false);
      this.pnlMain.ResumeLayout(false);
      this.pnlVariables.ResumeLayout(false);
      this.nudY.EndInit();
      this.nudZ.EndInit();
      this.pnlAdd.ResumeLayout(false);
      this.pnlSubtract.ResumeLayout(false);
      this.pnlDivide.ResumeLayout(false);
      this.pnlMultiply.ResumeLayout(false);
      this.pnlExponent.ResumeLayout(false);
      this.pnlRoot.ResumeLayout(false);
      this.pnlLogarithm.ResumeLayout(false);
      this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Gets/Sets the current arithmetic operation
		/// </summary>
		public ArithmeticOperation Operation
		{
			get { return currentop; }
			set
			{
				// Early return, so clicking the current button sends nothing.
				if (currentop == value)
					return;

				currentop = value;

				pbAdd.BackColor = currentop == ArithmeticOperation.Add ? SystemColors.Control : SystemColors.ControlDarkDark;
				pbSubtract.BackColor = currentop == ArithmeticOperation.Subtract ? SystemColors.Control : SystemColors.ControlDarkDark;
				pbMultiply.BackColor = currentop == ArithmeticOperation.Multiply ? SystemColors.Control : SystemColors.ControlDarkDark;
				pbDivide.BackColor = currentop == ArithmeticOperation.Divide ? SystemColors.Control : SystemColors.ControlDarkDark;
				pbExponent.BackColor = currentop == ArithmeticOperation.Exponent ? SystemColors.Control : SystemColors.ControlDarkDark;
				pbRoot.BackColor = currentop == ArithmeticOperation.Root ? SystemColors.Control : SystemColors.ControlDarkDark;
				pbLogarithm.BackColor = currentop == ArithmeticOperation.Logarithm ? SystemColors.Control : SystemColors.ControlDarkDark;

				// All seven formula panels share the same location and size, so sending every
				// inactive one back leaves only the selected formula in front.
				if (currentop != ArithmeticOperation.Add)
					pnlAdd.SendToBack();

				if (currentop != ArithmeticOperation.Subtract)
					pnlSubtract.SendToBack();

				if (currentop != ArithmeticOperation.Multiply)
					pnlMultiply.SendToBack();

				if (currentop != ArithmeticOperation.Divide)
					pnlDivide.SendToBack();

				if (currentop != ArithmeticOperation.Exponent)
					pnlExponent.SendToBack();

				if (currentop != ArithmeticOperation.Root)
					pnlRoot.SendToBack();

				if (currentop != ArithmeticOperation.Logarithm)
					pnlLogarithm.SendToBack();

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
					case ArithmeticOperation.Exponent:
						Icon = pbExponent.Image;
						break;
					case ArithmeticOperation.Root:
						Icon = pbRoot.Image;
						break;
					case ArithmeticOperation.Logarithm:
						Icon = pbLogarithm.Image;
						break;
				}

				// A new operation changes the result, so it is recomputed and pushed to the hook.
				result = DoOperation();
				lblX.Text = result.Value.ToString("N2");

				((ItemHook)Hooks[0]).DoNotify(result);
			}
		}

		private ScaledValue DoOperation()
		{
			ScaledValue ret;

			// Copying the chosen operand gives the result that operand's Maximum, Minimum and
			// Origin. The value itself is always overwritten below from the boxes.
			if (rbY.Checked)
				ret = new ScaledValue(Y);
			else
				ret = new ScaledValue(Z);

			switch (currentop)
			{
				case ArithmeticOperation.Add:
					// For example, with Y = 7.5 and Z = -2 the result is 5.5. With a Maximum of
					// 10000, Multiply with 200 and 100 gives 20000, which is clamped to 10000.
					ret.Value = Math.Min(ret.Maximum, Math.Max(ret.Minimum, (double)nudY.Value + (double)nudZ.Value));
					break;
				case ArithmeticOperation.Subtract:
					ret.Value = Math.Min(ret.Maximum, Math.Max(ret.Minimum, (double)nudY.Value - (double)nudZ.Value));
					break;
				case ArithmeticOperation.Multiply:
					ret.Value = Math.Min(ret.Maximum, Math.Max(ret.Minimum, (double)nudY.Value * (double)nudZ.Value));
					break;
				case ArithmeticOperation.Divide:
					// Division by zero gives Maximum whatever the sign of Y.
					if (nudZ.Value == 0)
						ret.Value = ret.Maximum;
					else
						ret.Value = Math.Min(ret.Maximum, Math.Max(ret.Minimum, (double)nudY.Value / (double)nudZ.Value));
					break;
				case ArithmeticOperation.Exponent:
					ret.Value = Math.Min(ret.Maximum, Math.Max(ret.Minimum, Math.Pow((double)nudY.Value, (double)nudZ.Value)));
					break;
				case ArithmeticOperation.Root:
					// A zeroth root gives Maximum; otherwise Y is raised to 1/Z, so Y = 27 and Z =
					// 3 gives 3.
					if (nudZ.Value == 0)
						ret.Value = ret.Maximum;
					else
						ret.Value = Math.Min(ret.Maximum, Math.Max(ret.Minimum, Math.Pow((double)nudY.Value, 1.0 / (double)nudZ.Value)));
					break;
				case ArithmeticOperation.Logarithm:
					// Y == 0 gives the origin. A negative Y, or a base Z of 0, 1 or below 0, gives
					// NaN or infinity from Math.Log; NaN also falls back to the origin.
					if (nudY.Value == 0)
						ret.Value = ret.Origin;
					else
					{
						// Uses Z as the base, so Y = 8 and Z = 2 gives 3.
						double log = Math.Log((double)nudY.Value, (double)nudZ.Value);
						ret.Value = double.IsNaN(log) ? ret.Origin : Math.Min(ret.Maximum, Math.Max(ret.Minimum, log));
					}
					break;
			}

			return ret;
		}

		protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
		{
			// index is the socket's position, so 0 is Y and 1 is Z.
			switch (index)
			{
				case 0:
					Y = new ScaledValue(newdata);
					// The value is clamped to the control's -10000..10000 limits, and NaN keeps the
					// control's current value. Assigning it also raises nud_ValueChanged, which can
					// already notify once before the unconditional notify below.
					nudY.Value = ToNudValue(nudY, newdata.Value);
					lblY.Text = nudY.Value.ToString("N2");
					// Recomputed explicitly because the box assignment above raises no
					// ValueChanged when the clamped value is unchanged.
					result = DoOperation();
					lblX.Text = result.Value.ToString("N2");
					break;
				case 1:
					Z = new ScaledValue(newdata);
					nudZ.Value = ToNudValue(nudZ, newdata.Value);
					lblZ.Text = nudZ.Value.ToString("N2");
					result = DoOperation();
					lblX.Text = result.Value.ToString("N2");
					break;
			}

			((ItemHook)Hooks[0]).DoNotify(result);
		}

		/// <summary>
		/// Clamps before the decimal cast, so infinities and huge doubles never reach it. For
		/// example, 25000 becomes 10000 and negative infinity becomes -10000.
		/// </summary>
		internal static decimal ToNudValue(NumericUpDown nud, double value)
		{
			if (double.IsNaN(value))
				return nud.Value;
			return (decimal)Math.Min((double)nud.Maximum, Math.Max((double)nud.Minimum, value));
		}

		/// <summary>
		/// Copies both box values into the operand fields and notifies only on a changed result.
		/// For example, under Multiply with Z = 0, editing Y keeps X at 0 and sends nothing.
		/// </summary>
		private void nud_ValueChanged(object sender, EventArgs e)
		{
			Y.Value = (double)nudY.Value;
			Z.Value = (double)nudZ.Value;
			ScaledValue newres = DoOperation();

			if (newres.Value != result.Value)
			{
				result = newres;
				lblX.Text = result.Value.ToString("N2");
				((ItemHook)Hooks[0]).DoNotify(result);
			}
		}

		/// <summary>
		/// While a socket is connected its box is hidden, revealing the label at the same spot.
		/// Connecting or disconnecting resets that operand to the default range and origin, but the
		/// box keeps its last value.
		/// </summary>
		private void s_ConnectionChanged(object sender, EventArgs e)
		{
			switch (Sockets.IndexOf(sender))
			{
				case 0:
					nudY.Visible = ((ItemSocket)sender).Connection == null;
					Y = new ScaledValue(null, -10000, 10000, 0, 0);
					break;
				case 1:
					nudZ.Visible = ((ItemSocket)sender).Connection == null;
					Z = new ScaledValue(null, -10000, 10000, 0, 0);
					break;
			}
		}

		/// <summary>
		/// One handler for all seven buttons; it identifies the clicked button by reference.
		/// </summary>
		private void pb_Click(object sender, EventArgs e)
		{
			if (sender == pbAdd)
				Operation = ArithmeticOperation.Add;
			else if (sender == pbSubtract)
				Operation = ArithmeticOperation.Subtract;
			else if (sender == pbMultiply)
				Operation = ArithmeticOperation.Multiply;
			else if (sender == pbDivide)
				Operation = ArithmeticOperation.Divide;
			else if (sender == pbExponent)
				Operation = ArithmeticOperation.Exponent;
			else if (sender == pbRoot)
				Operation = ArithmeticOperation.Root;
			else if (sender == pbLogarithm)
				Operation = ArithmeticOperation.Logarithm;
		}

		/// <summary>
		/// Only rbY is wired, but toggling the radio pair changes rbY either way. The result is
		/// recomputed because its range and origin source has changed.
		/// </summary>
		private void rbY_CheckedChanged(object sender, EventArgs e)
		{
			result = DoOperation();
			lblX.Text = result.Value.ToString("N2");
			((ItemHook)Hooks[0]).DoNotify(result);
		}

		public override XmlElement ToXML(XmlDocument xDoc)
		{
			XmlAttribute attr = null;
			XmlElement xE = base.ToXML(xDoc);

			attr = xDoc.CreateAttribute("", "operation", "");
			attr.InnerText = Operation.ToString();
			xE.Attributes.Append(attr);

			attr = xDoc.CreateAttribute("", "y-dominant", "");
			attr.InnerText = rbY.Checked.ToString();
			xE.Attributes.Append(attr);

			attr = xDoc.CreateAttribute("", "y-factor", "");
			// "N2" uses the current culture, including group separators. FromXML's decimal.Parse
			// also uses the current culture, so a file reloads as saved only under a culture with
			// the same separators.
			attr.InnerText = nudY.Value.ToString("N2");
			xE.Attributes.Append(attr);

			attr = xDoc.CreateAttribute("", "z-factor", "");
			attr.InnerText = nudZ.Value.ToString("N2");
			xE.Attributes.Append(attr);

			return xE;
		}

		public override void FromXML(XmlNode xNode)
		{
			base.FromXML(xNode);

			// All four attributes must exist, because a missing one makes its indexer return null.
			// The operation name is matched case-insensitively.
			Operation = (ArithmeticOperation)Enum.Parse(typeof(ArithmeticOperation), xNode.Attributes["operation"].InnerText, true);

			// Setting rbY can raise rbY_CheckedChanged, which notifies with the box values as they
			// are before they are restored below.
			rbY.Checked = bool.Parse(xNode.Attributes["y-dominant"].InnerText);
			rbZ.Checked = !rbY.Checked;

			// Each assignment can raise nud_ValueChanged. A value outside -10000..10000 makes the
			// control throw.
			nudY.Value = decimal.Parse(xNode.Attributes["y-factor"].InnerText);
			lblY.Text = nudY.Value.ToString("N2");
			nudZ.Value = decimal.Parse(xNode.Attributes["z-factor"].InnerText);
			lblZ.Text = nudZ.Value.ToString("N2");

			// Recomputed after every field is restored, so the final notify reflects the loaded
			// state.
			ScaledValue val = DoOperation();
			lblX.Text = val.Value.ToString("N2");

			((ItemHook)Hooks[0]).DoNotify(DoOperation());
		}

		private void nudY_Leave(object sender, EventArgs e)
		{
			// Reading Value commits any text typed into the box, so a typed number reaches
			// nud_ValueChanged when focus leaves.
			nudY.Value = nudY.Value;
		}

		private void nudZ_Leave(object sender, EventArgs e)
		{
			nudZ.Value = nudZ.Value;
		}
	}
}
