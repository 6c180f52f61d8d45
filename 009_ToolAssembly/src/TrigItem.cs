/*
 * Applies one of six trigonometric functions to a single operand Y and publishes the result
 * through the item's only hook. Y comes either from the socket, through Socket_NotifyUpdate, or
 * from the nudY spinner when nothing is connected. Each path calls DoOperation, writes the result
 * to lblX and calls DoNotify on Hooks[0]. The Operation setter highlights the chosen picture box,
 * brings that operation's formula panel to the front, swaps the icon and recomputes. DoOperation
 * reads cmbUnit each time it runs, with index 0 meaning degrees and 1 meaning radians, and
 * ToXML/FromXML save and restore both the operation and the unit.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using CambienceEcology;
using System.Xml;

namespace ToolAssembly
{
	/// <summary>
	/// The titlebar, pnlMain, toolTip, caption, icon and the hook and socket lists come from
	/// EcologyItem; this class only adds the trig controls and logic.
	/// </summary>
	public class TrigItem : EcologyItem
	{
        /// <summary>
        /// The Operation that is performed on the Hook's value
        /// </summary>
        private TrigOperation currentop = TrigOperation.Sine;
        /// <summary>
        /// The value dictated by the Socket.
        /// </summary>
        private ScaledValue Y = new ScaledValue(null, -10000, 10000, 0, 0);
        /// <summary>
        /// The resulting value
        /// </summary>
        private ScaledValue result = new ScaledValue(null, -100000, 10000, 0, 0);

        #region Designer Stuff
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown nudY;
		private System.Windows.Forms.Panel pnlVariables;
		private System.Windows.Forms.Label lblY;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label lblX;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Panel pnlSin;
		private System.Windows.Forms.Panel pnlCos;
		private System.Windows.Forms.Panel pnlASin;
		private System.Windows.Forms.Panel pnlTan;
		private System.Windows.Forms.Panel pnlACos;
		private System.Windows.Forms.Panel pnlATan;		
		private System.Windows.Forms.PictureBox pbSin;
		private System.Windows.Forms.PictureBox pbCos;		
		private System.Windows.Forms.PictureBox pbTan;
		private System.Windows.Forms.PictureBox pbASin;
		private System.Windows.Forms.PictureBox pbACos;
		private System.Windows.Forms.PictureBox pbATan;
		private System.Windows.Forms.ComboBox cmbUnit;
		/// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
	
		/// <summary>
		/// InitializeComponent must run first, because every later step reads controls it creates.
		/// The hook must also be added before the socket, since the socket is bound to Hooks[0].
		/// </summary>
		public TrigItem() : base()
		{
            InitializeComponent();

			// These resource names must match the assembly's embedded image names exactly,
			// including the namespace prefix.
			this.pbSin.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.sin_small.gif"));
			this.pbCos.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.cos_small.gif"));
			this.pbTan.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.tan_small.gif"));

			this.pbASin.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.asin_small.gif"));
			this.pbACos.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.acos_small.gif"));
			this.pbATan.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.atan_small.gif"));
			
			// The starting icon is the sine image, to match the default currentop of Sine and
			// pbSin being the only picture box the designer leaves highlighted.
			this.Icon=this.pbSin.Image;

			//Set default measure to degrees
			this.cmbUnit.SelectedIndex = 0;

			//AddHook
			this.AddHook(new ItemHook(new ScaledValue(null, -10000, 10000, 0, 0)), this.lblX.Top + ((this.lblX.Height - 15) / 2));

			//AddSocket
			this.AddSocket(new ItemSocket(), this.pnlVariables.Top + this.nudY.Top + ((this.nudY.Height - 15) / 2), (ItemHook)this.Hooks[0]);
			// The hook and socket above are placed so a 15-pixel connector is centred on lblX and
			// nudY. For example, the socket sits at 87 + 10 + (18 - 15) / 2 = 98, and the hook at
			// 160 + (16 - 15) / 2 = 160 under integer division.
			foreach(ItemSocket s in this.Sockets)
			{
				s.ConnectionChanged+=new EventHandler(s_ConnectionChanged);
			}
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
			this.label2 = new System.Windows.Forms.Label();
			this.pnlVariables = new System.Windows.Forms.Panel();
			this.cmbUnit = new System.Windows.Forms.ComboBox();
			this.label11 = new System.Windows.Forms.Label();
			this.nudY = new System.Windows.Forms.NumericUpDown();
			this.lblY = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.lblX = new System.Windows.Forms.Label();
			this.pbSin = new System.Windows.Forms.PictureBox();
			this.pbCos = new System.Windows.Forms.PictureBox();
			this.pbTan = new System.Windows.Forms.PictureBox();
			this.pbASin = new System.Windows.Forms.PictureBox();
			this.pnlASin = new System.Windows.Forms.Panel();
			this.pnlACos = new System.Windows.Forms.Panel();
			this.label5 = new System.Windows.Forms.Label();
			this.pnlATan = new System.Windows.Forms.Panel();
			this.label9 = new System.Windows.Forms.Label();
			this.pnlTan = new System.Windows.Forms.Panel();
			this.label7 = new System.Windows.Forms.Label();
			this.pbACos = new System.Windows.Forms.PictureBox();
			this.pbATan = new System.Windows.Forms.PictureBox();
			this.pnlSin = new System.Windows.Forms.Panel();
			this.label10 = new System.Windows.Forms.Label();
			this.pnlCos = new System.Windows.Forms.Panel();
			this.label15 = new System.Windows.Forms.Label();
			this.pnlTitlebar.SuspendLayout();
			this.pnlMain.SuspendLayout();
			this.pnlVariables.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudY)).BeginInit();
			this.pnlASin.SuspendLayout();
			this.pnlACos.SuspendLayout();
			this.pnlATan.SuspendLayout();
			this.pnlTan.SuspendLayout();
			this.pnlSin.SuspendLayout();
			this.pnlCos.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblCaption
			// 
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size(104, 24);
			this.lblCaption.Text = "Trigonometry";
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
			this.pnlMain.Controls.Add(this.pbATan);
			this.pnlMain.Controls.Add(this.pbACos);
			this.pnlMain.Controls.Add(this.pbASin);
			this.pnlMain.Controls.Add(this.pbTan);
			this.pnlMain.Controls.Add(this.pbCos);
			this.pnlMain.Controls.Add(this.pbSin);
			this.pnlMain.Controls.Add(this.label3);
			this.pnlMain.Controls.Add(this.lblX);
			this.pnlMain.Controls.Add(this.pnlVariables);
			this.pnlMain.Controls.Add(this.pnlSin);
			this.pnlMain.Controls.Add(this.pnlCos);
			this.pnlMain.Controls.Add(this.pnlTan);
			this.pnlMain.Controls.Add(this.pnlASin);
			this.pnlMain.Controls.Add(this.pnlACos);
			this.pnlMain.Controls.Add(this.pnlATan);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(128, 184);
			this.pnlMain.Controls.SetChildIndex(this.pnlATan, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlACos, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlASin, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlTan, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlCos, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlSin, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlTitlebar, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlVariables, 0);
			this.pnlMain.Controls.SetChildIndex(this.lblX, 0);
			this.pnlMain.Controls.SetChildIndex(this.label3, 0);
			this.pnlMain.Controls.SetChildIndex(this.pbSin, 0);
			this.pnlMain.Controls.SetChildIndex(this.pbCos, 0);
			this.pnlMain.Controls.SetChildIndex(this.pbTan, 0);
			this.pnlMain.Controls.SetChildIndex(this.pbASin, 0);
			this.pnlMain.Controls.SetChildIndex(this.pbACos, 0);
			this.pnlMain.Controls.SetChildIndex(this.pbATan, 0);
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
			// label2
			// 
			this.label2.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.Location = new System.Drawing.Point(0, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(112, 23);
			this.label2.TabIndex = 6;
			this.label2.Text = "X = aSIN(Y)";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pnlVariables
			// 
			this.pnlVariables.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.pnlVariables.BackColor = System.Drawing.SystemColors.ControlLight;
			this.pnlVariables.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlVariables.Controls.Add(this.cmbUnit);
			this.pnlVariables.Controls.Add(this.label11);
			this.pnlVariables.Controls.Add(this.nudY);
			this.pnlVariables.Controls.Add(this.lblY);
			this.pnlVariables.Location = new System.Drawing.Point(-1, 87);
			this.pnlVariables.Name = "pnlVariables";
			this.pnlVariables.Size = new System.Drawing.Size(128, 64);
			this.pnlVariables.TabIndex = 10;
			// 
			// cmbUnit
			// 
			this.cmbUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.cmbUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbUnit.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cmbUnit.Items.AddRange(new object[] {
														 "Degrees",
														 "Radians"});
			this.cmbUnit.Location = new System.Drawing.Point(8, 32);
			this.cmbUnit.Name = "cmbUnit";
			this.cmbUnit.Size = new System.Drawing.Size(112, 20);
			this.cmbUnit.TabIndex = 17;
			this.toolTip.SetToolTip(this.cmbUnit, "Indicates what unit calculations should use: Degrees or Radians.");
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(8, 10);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(40, 16);
			this.label11.TabIndex = 16;
			this.label11.Text = "Y =";
			this.label11.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// nudY
			// 
			this.nudY.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.nudY.DecimalPlaces = 2;
			this.nudY.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nudY.Location = new System.Drawing.Point(56, 10);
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
			this.nudY.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.toolTip.SetToolTip(this.nudY, "A constant value used as the Y operand.");
			this.nudY.UpDownAlign = System.Windows.Forms.LeftRightAlignment.Left;
			this.nudY.ValueChanged += new System.EventHandler(this.nud_ValueChanged);
			this.nudY.Leave += new System.EventHandler(this.nudY_Leave);
			// 
			// lblY
			// 
			this.lblY.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.lblY.BackColor = System.Drawing.SystemColors.ControlLight;
			this.lblY.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblY.Location = new System.Drawing.Point(56, 11);
			this.lblY.Name = "lblY";
			this.lblY.Size = new System.Drawing.Size(64, 16);
			this.lblY.TabIndex = 14;
			this.lblY.Text = "0.00";
			this.lblY.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.toolTip.SetToolTip(this.lblY, "The current Y operand.");
			// 
			// label3
			// 
			this.label3.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.Location = new System.Drawing.Point(8, 160);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(48, 16);
			this.label3.TabIndex = 15;
			this.label3.Text = "X = ";
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// lblX
			// 
			this.lblX.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.lblX.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblX.Location = new System.Drawing.Point(56, 160);
			this.lblX.Name = "lblX";
			this.lblX.Size = new System.Drawing.Size(64, 16);
			this.lblX.TabIndex = 16;
			this.lblX.Text = "0.00";
			this.lblX.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.toolTip.SetToolTip(this.lblX, "The result of the operation.");
			// 
			// pbSin
			// 
			this.pbSin.BackColor = System.Drawing.SystemColors.Control;
			this.pbSin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbSin.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbSin.Location = new System.Drawing.Point(8, 32);
			this.pbSin.Name = "pbSin";
			this.pbSin.Size = new System.Drawing.Size(16, 16);
			this.pbSin.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbSin.TabIndex = 17;
			this.pbSin.TabStop = false;
			this.toolTip.SetToolTip(this.pbSin, "Sine");
			this.pbSin.Click += new System.EventHandler(this.pb_Click);
			// 
			// pbCos
			// 
			this.pbCos.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.pbCos.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbCos.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbCos.Location = new System.Drawing.Point(23, 32);
			this.pbCos.Name = "pbCos";
			this.pbCos.Size = new System.Drawing.Size(16, 16);
			this.pbCos.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbCos.TabIndex = 18;
			this.pbCos.TabStop = false;
			this.toolTip.SetToolTip(this.pbCos, "Cosine");
			this.pbCos.Click += new System.EventHandler(this.pb_Click);
			// 
			// pbTan
			// 
			this.pbTan.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.pbTan.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbTan.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbTan.Location = new System.Drawing.Point(38, 32);
			this.pbTan.Name = "pbTan";
			this.pbTan.Size = new System.Drawing.Size(16, 16);
			this.pbTan.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbTan.TabIndex = 19;
			this.pbTan.TabStop = false;
			this.toolTip.SetToolTip(this.pbTan, "Tangent");
			this.pbTan.Click += new System.EventHandler(this.pb_Click);
			// 
			// pbASin
			// 
			this.pbASin.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.pbASin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbASin.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbASin.Location = new System.Drawing.Point(53, 32);
			this.pbASin.Name = "pbASin";
			this.pbASin.Size = new System.Drawing.Size(16, 16);
			this.pbASin.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbASin.TabIndex = 20;
			this.pbASin.TabStop = false;
			this.toolTip.SetToolTip(this.pbASin, "Arc Sine");
			this.pbASin.Click += new System.EventHandler(this.pb_Click);
			// 
			// pnlASin
			// 
			this.pnlASin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.pnlASin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlASin.Controls.Add(this.label2);
			this.pnlASin.Location = new System.Drawing.Point(8, 40);
			this.pnlASin.Name = "pnlASin";
			this.pnlASin.Size = new System.Drawing.Size(112, 48);
			this.pnlASin.TabIndex = 21;
			// 
			// pnlACos
			// 
			this.pnlACos.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.pnlACos.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlACos.Controls.Add(this.label5);
			this.pnlACos.Location = new System.Drawing.Point(8, 40);
			this.pnlACos.Name = "pnlACos";
			this.pnlACos.Size = new System.Drawing.Size(112, 48);
			this.pnlACos.TabIndex = 22;
			// 
			// label5
			// 
			this.label5.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label5.Location = new System.Drawing.Point(-8, 16);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(128, 23);
			this.label5.TabIndex = 6;
			this.label5.Text = "X = aCOS(Y)";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pnlATan
			// 
			this.pnlATan.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.pnlATan.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlATan.Controls.Add(this.label9);
			this.pnlATan.Location = new System.Drawing.Point(8, 40);
			this.pnlATan.Name = "pnlATan";
			this.pnlATan.Size = new System.Drawing.Size(112, 48);
			this.pnlATan.TabIndex = 23;
			// 
			// label9
			// 
			this.label9.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label9.Location = new System.Drawing.Point(-8, 16);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(128, 23);
			this.label9.TabIndex = 20;
			this.label9.Text = "X = aTAN(Y)";
			this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pnlTan
			// 
			this.pnlTan.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.pnlTan.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlTan.Controls.Add(this.label7);
			this.pnlTan.Location = new System.Drawing.Point(8, 40);
			this.pnlTan.Name = "pnlTan";
			this.pnlTan.Size = new System.Drawing.Size(112, 48);
			this.pnlTan.TabIndex = 24;
			// 
			// label7
			// 
			this.label7.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label7.Location = new System.Drawing.Point(0, 16);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(112, 23);
			this.label7.TabIndex = 6;
			this.label7.Text = "X = TAN(Y)";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pbACos
			// 
			this.pbACos.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.pbACos.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbACos.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbACos.Location = new System.Drawing.Point(68, 32);
			this.pbACos.Name = "pbACos";
			this.pbACos.Size = new System.Drawing.Size(16, 16);
			this.pbACos.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbACos.TabIndex = 25;
			this.pbACos.TabStop = false;
			this.toolTip.SetToolTip(this.pbACos, "Arc Cosine");
			this.pbACos.Click += new System.EventHandler(this.pb_Click);
			// 
			// pbATan
			// 
			this.pbATan.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.pbATan.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbATan.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbATan.Location = new System.Drawing.Point(83, 32);
			this.pbATan.Name = "pbATan";
			this.pbATan.Size = new System.Drawing.Size(16, 16);
			this.pbATan.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbATan.TabIndex = 26;
			this.pbATan.TabStop = false;
			this.toolTip.SetToolTip(this.pbATan, "Arc Tangent");
			this.pbATan.Click += new System.EventHandler(this.pb_Click);
			// 
			// pnlSin
			// 
			this.pnlSin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.pnlSin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlSin.Controls.Add(this.label10);
			this.pnlSin.Location = new System.Drawing.Point(8, 40);
			this.pnlSin.Name = "pnlSin";
			this.pnlSin.Size = new System.Drawing.Size(112, 48);
			this.pnlSin.TabIndex = 28;
			// 
			// label10
			// 
			this.label10.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label10.Location = new System.Drawing.Point(0, 16);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(112, 23);
			this.label10.TabIndex = 6;
			this.label10.Text = "X = SIN(Y)";
			this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pnlCos
			// 
			this.pnlCos.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.pnlCos.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlCos.Controls.Add(this.label15);
			this.pnlCos.Location = new System.Drawing.Point(8, 40);
			this.pnlCos.Name = "pnlCos";
			this.pnlCos.Size = new System.Drawing.Size(112, 48);
			this.pnlCos.TabIndex = 30;
			// 
			// label15
			// 
			this.label15.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.label15.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label15.Location = new System.Drawing.Point(-1, 10);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(113, 31);
			this.label15.TabIndex = 18;
			this.label15.Text = "X = COS(Y)";
			this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// TrigItem
			// 
			this.Caption = "Trigonometry";
			this.Name = "TrigItem";
			this.Size = new System.Drawing.Size(128, 184);
			this.pnlTitlebar.ResumeLayout(false);
			this.pnlMain.ResumeLayout(false);
			this.pnlVariables.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nudY)).EndInit();
			this.pnlASin.ResumeLayout(false);
			this.pnlACos.ResumeLayout(false);
			this.pnlATan.ResumeLayout(false);
			this.pnlTan.ResumeLayout(false);
			this.pnlSin.ResumeLayout(false);
			this.pnlCos.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
        #endregion

        #region Properties
		/// <summary>
		/// The operation that is used with the number from the socket
		/// </summary>
		public TrigOperation Operation
		{
			get
			{
				return currentop;
			}
			// Picking the operation that is already selected does nothing, so there is no
			// recompute and no notification.
			set
			{
				if(currentop == value)
					return;
				
				currentop = value;
				
				// The selected operation's picture box gets the light Control colour and the other
				// five are darkened.
				this.pbSin.BackColor = currentop == TrigOperation.Sine ? SystemColors.Control : SystemColors.ControlDarkDark;
				this.pbCos.BackColor = currentop == TrigOperation.Cosine ? SystemColors.Control : SystemColors.ControlDarkDark;
				this.pbTan.BackColor = currentop == TrigOperation.Tangent ? SystemColors.Control : SystemColors.ControlDarkDark;
				this.pbASin.BackColor = currentop == TrigOperation.ArcSine ? SystemColors.Control : SystemColors.ControlDarkDark;
				this.pbACos.BackColor = currentop == TrigOperation.ArcCosine ? SystemColors.Control : SystemColors.ControlDarkDark;
				this.pbATan.BackColor = currentop == TrigOperation.ArcTangent ? SystemColors.Control : SystemColors.ControlDarkDark;

				// All six formula panels sit at the same location (8, 40). Sending every
				// unselected panel to the back leaves the selected one showing on top.
				if(currentop != TrigOperation.Sine)
					this.pnlSin.SendToBack();
				if(currentop != TrigOperation.Cosine)
					this.pnlCos.SendToBack();
				if(currentop != TrigOperation.Tangent)
					this.pnlTan.SendToBack();
				if(currentop != TrigOperation.ArcSine)
					this.pnlASin.SendToBack();
				if(currentop != TrigOperation.ArcCosine)
					this.pnlACos.SendToBack();
				if(currentop != TrigOperation.ArcTangent)
					this.pnlATan.SendToBack();
				
				switch(currentop)
				{
					case TrigOperation.Sine:
						this.Icon = pbSin.Image;
						break;
					case TrigOperation.Cosine:
						this.Icon = pbCos.Image;
						break;
					case TrigOperation.Tangent:
						this.Icon = pbTan.Image;
						break;
					case TrigOperation.ArcSine:
						this.Icon = pbASin.Image;
						break;
					case TrigOperation.ArcCosine:
						this.Icon = pbACos.Image;
						break;
					case TrigOperation.ArcTangent:
						this.Icon = pbATan.Image;
						break;
				}
				// The result is recomputed with the current unit and Y and then pushed to whatever
				// is connected to the hook.
				this.result = DoOperation();
				lblX.Text = this.result.Value.ToString("N2");
				((ItemHook)this.Hooks[0]).DoNotify(this.result);
			}
		}
		#endregion

		#region Math
		/// <summary>
		/// Performs the actual math depending on the current operation
		/// </summary>
		/// <returns>The result of the operation</returns>
		private ScaledValue DoOperation()
		{
			// Every case below replaces this value with a ScaledValue whose range fits that
			// function. For example, sine and cosine use -1..1 and arc cosine uses 0..180.
			ScaledValue ret = new ScaledValue(null, -1, 1, 0, 0);
			switch(currentop)
			{
				case TrigOperation.Sine:
					ret = new ScaledValue(null, -1, 1, 0, 0);
					// In degree mode Y is converted to radians first. For example, Y = 30 gives
					// Sin(0.5236), which is 0.5.
					if(cmbUnit.SelectedIndex == 0)
						ret.Value = Math.Sin(Y.Value*(Math.PI/180));
					else
						ret.Value = Math.Sin(Y.Value);
					break;
				case TrigOperation.Cosine:
					ret = new ScaledValue(null, -1, 1, 0, 0);
					if(cmbUnit.SelectedIndex == 0)
						ret.Value = Math.Cos(Y.Value*(Math.PI/180));
					else
						ret.Value = Math.Cos(Y.Value);
					break;
				case TrigOperation.Tangent:
					ret = new ScaledValue(null, -10000, 10000, 0, 0);
					
					if(cmbUnit.SelectedIndex == 0)
					{
						// The C# % operator on doubles keeps the sign of the dividend, so Y = 450
						// gives 90 and Y = -450 gives -90. Both of these produce 0 instead of
						// calling Tan.
						if(Y.Value % 360 == 90 || Y.Value % 360 == 180 || Y.Value % 360 == -90 || Y.Value % 360 == -180)
							ret.Value = 0;
						else
							ret.Value = Math.Tan(Y.Value*(Math.PI/180));
					}
					else
					{
						if(Y.Value % (Math.PI*2) == Math.PI/2 || Y.Value % 360 == Math.PI || Y.Value % 360 == -Math.PI/2 || Y.Value % 360 == -Math.PI)
							ret.Value = 0;
						else
							ret.Value = Math.Tan(Y.Value);
					}

					break;
				case TrigOperation.ArcSine:
					ret = new ScaledValue(null, -90, 90, 0, 0);
					// Y is clamped to -1..1 before Asin, so out-of-range input does not give NaN.
					// For example, Y = 2 clamps to 1, Asin gives π/2, and 180·(π/2)/π = 90.
					if(cmbUnit.SelectedIndex == 0)
						ret.Value = 180*Math.Asin(Math.Min(Math.Max(Y.Value, -1),1))/Math.PI;
					else
						ret.Value = Math.Asin(Math.Min(Math.Max(Y.Value, -1),1));
					break;
				case TrigOperation.ArcCosine:
					ret = new ScaledValue(null, 0, 180, 0, 0);
					// The same clamping applies here. For example, Y = -5 becomes -1, Acos gives
					// π, and the result is 180 in degree mode.
					if(this.cmbUnit.SelectedIndex == 0)
						ret.Value = 180*Math.Acos(Math.Min(Math.Max(Y.Value, -1),1))/Math.PI;
					else
						ret.Value = Math.Acos(Math.Min(Math.Max(Y.Value, -1),1));
					break;
				case TrigOperation.ArcTangent:
					ret = new ScaledValue(null, -90, 90, 0, 0);
					// Atan accepts any real input, so no clamping is needed. For example, Y = 1
					// gives 45 in degree mode.
					if(this.cmbUnit.SelectedIndex == 0)
						ret.Value = 180*Math.Atan(Y.Value)/Math.PI;
					else
						ret.Value = Math.Atan(Y.Value);
					break;
			}
			
			return ret;
		}
		#endregion

		#region Override stuff
		#region NotifyUpdate
		protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
		{
			// Index 0 is the only socket this item creates.
			switch(index)
			{
				case 0:
					Y = new ScaledValue(newdata);
					// Assigning nudY.Value raises ValueChanged when the value differs.
					// nud_ValueChanged then runs first and overwrites Y.Value with the spinner's
					// value.
					this.nudY.Value = ArithmeticItem.ToNudValue(this.nudY, newdata.Value);
					this.lblY.Text = this.nudY.Value.ToString("N2");
					this.result = this.DoOperation();
					lblX.Text = this.result.Value.ToString("N2");
					break;
			}
			((ItemHook)this.Hooks[0]).DoNotify(this.result);
		}
		#endregion
		#endregion
		#region Event Handlers
		/// <summary>
		/// Updates the resulting value and lblX text if necessary
		/// </summary>
		private void nud_ValueChanged(object sender, System.EventArgs e)
		{
			this.Y.Value = (double)this.nudY.Value;
			ScaledValue sv = DoOperation();
			
			//only notify if the value has changed
			if(sv.Value != result.Value)
			{
				result = sv;
				lblX.Text = result.Value.ToString("N2");
				((ItemHook)this.Hooks[0]).DoNotify(result);
			}
		}
		/// <summary>
		/// handles hiding/showing the nud whenver the socket's connection changes
		/// </summary>
		private void s_ConnectionChanged(object sender, EventArgs e)
		{
			// Only the first socket drives Y. The spinner is hidden while a connection exists,
			// which leaves lblY underneath it visible.
			int index = this.Sockets.IndexOf(sender);
			if(index != 0)
				return;
			this.nudY.Visible = ((ItemSocket)sender).Connection == null;
			// Y is reset to a new value of 0 in the range -10000..10000. The output is recomputed
			// on the next spinner change or socket update.
			Y = new ScaledValue(null, -10000, 10000, 0, 0);
		}
		
		/// <summary>
		/// Each picture box maps to its operation, and the Operation setter does the highlighting,
		/// recomputing and notifying.
		/// </summary>
		private void pb_Click(object sender, EventArgs e)
		{
			if(sender == this.pbSin)
			{
				Operation = TrigOperation.Sine;
				return;
			}
			if(sender == this.pbCos)
			{
				Operation = TrigOperation.Cosine;
				return;
			}
			if(sender == this.pbTan)
			{
				Operation = TrigOperation.Tangent;
				return;
			}
			if(sender == this.pbASin)
			{
				Operation = TrigOperation.ArcSine;
				return;
			}
			if(sender == this.pbACos)
			{
				Operation = TrigOperation.ArcCosine;
				return;
			}
			if(sender == this.pbATan)
			{
				Operation = TrigOperation.ArcTangent;
				return;
			}
		}
	#endregion
		#region Serialization
		/// <summary>
		/// Writes current information of the item as XML.
		/// </summary>
		/// <param name="xDoc">The document of the XML.</param>
		/// <returns>An element to be appended to the XML document.</returns>
		public override XmlElement ToXML(XmlDocument xDoc)
		{
			XmlAttribute attr = null;
			
			// The operation is stored by its enum name and the unit as the combo box index (0 for
			// degrees, 1 for radians).
			XmlElement ret = base.ToXML(xDoc);
			
			attr = xDoc.CreateAttribute("","operation","");
			attr.InnerText = this.Operation.ToString();
			ret.Attributes.Append(attr);

			attr = xDoc.CreateAttribute("","units","");
			attr.InnerText = this.cmbUnit.SelectedIndex.ToString();
			ret.Attributes.Append(attr);
			
			return ret;
		}
		
		/// <summary>
		/// Initializes the item with information saved earlier.
		/// </summary>
		/// <param name="xNode">The node that contains information for this item.</param>
		public override void FromXML(XmlNode xNode)
		{
			base.FromXML (xNode);

			// Both the operation and units attributes must be present. Parsing ignores case, so
			// the name written by ToXML round-trips.
			this.Operation = (TrigOperation)Enum.Parse(typeof(TrigOperation), xNode.Attributes["operation"].InnerText, true);
			this.cmbUnit.SelectedIndex = int.Parse(xNode.Attributes["units"].InnerText);
			// The unit is set after the operation, so the setter's recompute may have used the old
			// unit. This line recomputes with the loaded unit and notifies, even when the
			// operation did not change.
			this.result = DoOperation();
			lblX.Text = this.result.Value.ToString("N2");
			((ItemHook)this.Hooks[0]).DoNotify(this.result);
		}
		#endregion

		private void nudY_Leave(object sender, System.EventArgs e)
		{
			// Reading NumericUpDown.Value commits any text the user typed but has not yet
			// validated. Writing it back therefore applies a pending edit when focus leaves, which
			// raises ValueChanged if the value differs.
			nudY.Value = nudY.Value;
		}
	}
}
