/*
 * A signal-processing ecology item that keeps a first-in-first-out buffer of recent input values
 * and passes the smallest of them through a threshold graph. Values arriving on socket 0 are
 * optionally scaled by the time-adjustment value from socket 1, then buffered and reduced to that
 * minimum. The result is rescaled to the incoming range, shown on the output bar, and forwarded
 * through the single hook when it changes. Each input restarts a decay timer; while no input
 * arrives, every tick feeds the range minimum through the same path. The threshold settings and
 * spinner values are saved to and restored from XML attributes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using CambienceEcology;
using CambienceEcology.Controls;
using ToolAssembly.Controls;

namespace ToolAssembly
{
	public class ReducerItem : CambienceEcology.EcologyItem
	{
		private System.Windows.Forms.Panel pnlBorder;
		private System.Windows.Forms.NumericUpDown nudFactor;
		private CambienceEcology.Controls.MagnitudeBar mbInput;
		private CambienceEcology.Controls.MagnitudeBar mbOutput;
		private ToolAssembly.Controls.ThresholdGraph thresholdGraph1;
		private System.Windows.Forms.Label lblBoundary1;
		private System.Windows.Forms.Label lblBoundary2;
		private System.Windows.Forms.NumericUpDown nudQueue;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.NumericUpDown nudTime;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown nudFade;
		private System.Windows.Forms.Timer tmrDecay;
		private CambienceEcology.Controls.DetailHider detailHider1;
		private System.Windows.Forms.Panel pnlDetails;
		private CambienceEcology.Controls.MagnitudeBar mbTime;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel pnlParameters;
		private System.Windows.Forms.Label label3;

        /// <summary>
        /// FIFO of recent ScaledValues, oldest at index 0; written by DoOperation, which both input
        /// handling and the decay tick call, and read by the tick for the latest range.
        /// </summary>
        private ArrayList alAdjacent = new ArrayList();

        /// <summary>
        /// Owns the decay timer created in InitializeComponent, so disposing it also disposes the
        /// timer.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ReducerItem()
        {
            InitializeComponent();
            // Loads the embedded icon at 16x16 and keeps it as a bitmap for the titlebar.
            this.Icon = new Icon(new Icon(this.GetType(), "images.threshold.ico"), 16, 16).ToBitmap();
            // The default graph maps low inputs to level 1 and high inputs to level 0, with
            // boundaries at 0.5 and 0.95 of the axis.
            thresholdGraph1.SetLevel(0, 1);
            thresholdGraph1.SetLevel(1, 0);
            thresholdGraph1.SetBoundary(0, .5);
            thresholdGraph1.SetBoundary(1, .95);
            // The labels show the boundaries in the graph's scaled units with two decimals; they
            // replace the designer's placeholder text.
            lblBoundary1.Text = thresholdGraph1.GetScaledValueOf(thresholdGraph1.GetBoundary(0)).ToString("N2");
            lblBoundary2.Text = thresholdGraph1.GetScaledValueOf(thresholdGraph1.GetBoundary(1)).ToString("N2");
            // Registers one output hook and two sockets, each aligned vertically with its bar:
            // socket 0 carries input, socket 1 carries time adjustment, and both are tied to hook
            // 0.
            base.AddHook(new ItemHook(new ScaledValue(null, 0, 1, 0, 0)), pnlParameters.Top + mbOutput.Top + 10);
            base.AddSocket(new ItemSocket(), pnlParameters.Top + mbInput.Top + 10, (ItemHook) base.Hooks[0]);
            base.AddSocket(new ItemSocket(), pnlParameters.Top + mbTime.Top + 10, (ItemHook) base.Hooks[0]);
        }

		protected override void Dispose(bool disposing)
		{
			// Stops the timer first so that no Tick reaches a disposed item.
			tmrDecay.Stop();
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.pnlBorder = new System.Windows.Forms.Panel();
			this.thresholdGraph1 = new ToolAssembly.Controls.ThresholdGraph();
			this.nudFactor = new System.Windows.Forms.NumericUpDown();
			this.mbInput = new CambienceEcology.Controls.MagnitudeBar();
			this.mbOutput = new CambienceEcology.Controls.MagnitudeBar();
			this.lblBoundary2 = new System.Windows.Forms.Label();
			this.lblBoundary1 = new System.Windows.Forms.Label();
			this.pnlDetails = new System.Windows.Forms.Panel();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.nudFade = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.nudTime = new System.Windows.Forms.NumericUpDown();
			this.nudQueue = new System.Windows.Forms.NumericUpDown();
			this.label17 = new System.Windows.Forms.Label();
			this.tmrDecay = new System.Windows.Forms.Timer(this.components);
			this.pnlParameters = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.mbTime = new CambienceEcology.Controls.MagnitudeBar();
			this.detailHider1 = new CambienceEcology.Controls.DetailHider();
			this.pnlTitlebar.SuspendLayout();
			this.pnlMain.SuspendLayout();
			this.pnlBorder.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudFactor)).BeginInit();
			this.pnlDetails.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudFade)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudQueue)).BeginInit();
			this.pnlParameters.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblCaption
			// 
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size(136, 24);
			this.lblCaption.Text = "Reducer";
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
			this.pnlMain.Size = new System.Drawing.Size(168, 264);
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
			this.pnlBorder.Location = new System.Drawing.Point(8, 104);
			this.pnlBorder.Name = "pnlBorder";
			this.pnlBorder.Size = new System.Drawing.Size(92, 56);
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
			this.thresholdGraph1.Size = new System.Drawing.Size(90, 54);
			this.thresholdGraph1.TabIndex = 0;
			this.toolTip.SetToolTip(this.thresholdGraph1, "A graph of the transition function (black) and how the input value (blue) maps to the" +
				" output (red).");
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
			this.nudFactor.Location = new System.Drawing.Point(110, 123);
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
			this.nudFactor.Size = new System.Drawing.Size(48, 18);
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
			this.mbInput.Size = new System.Drawing.Size(80, 24);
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
			this.mbOutput.Location = new System.Drawing.Point(96, 20);
			this.mbOutput.Maximum = 1;
			this.mbOutput.Minimum = 0;
			this.mbOutput.Name = "mbOutput";
			this.mbOutput.Origin = 0;
			this.mbOutput.Size = new System.Drawing.Size(64, 24);
			this.mbOutput.TabIndex = 25;
			this.toolTip.SetToolTip(this.mbOutput, "The resulting ougoing value.");
			this.mbOutput.Value = 0;
			this.mbOutput.Updated += new CambienceEcology.UpdateHandler(this.mbOutput_Updated);
			// 
			// lblBoundary2
			// 
			this.lblBoundary2.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.lblBoundary2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblBoundary2.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblBoundary2.Location = new System.Drawing.Point(110, 144);
			this.lblBoundary2.Name = "lblBoundary2";
			this.lblBoundary2.Size = new System.Drawing.Size(48, 16);
			this.lblBoundary2.TabIndex = 25;
			this.lblBoundary2.Text = "0.75";
			this.lblBoundary2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblBoundary1
			// 
			this.lblBoundary1.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.lblBoundary1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblBoundary1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblBoundary1.Location = new System.Drawing.Point(110, 104);
			this.lblBoundary1.Name = "lblBoundary1";
			this.lblBoundary1.Size = new System.Drawing.Size(48, 16);
			this.lblBoundary1.TabIndex = 24;
			this.lblBoundary1.Text = "0.25";
			this.lblBoundary1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pnlDetails
			// 
			this.pnlDetails.BackColor = System.Drawing.SystemColors.ControlLight;
			this.pnlDetails.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlDetails.Controls.Add(this.label3);
			this.pnlDetails.Controls.Add(this.label2);
			this.pnlDetails.Controls.Add(this.nudFade);
			this.pnlDetails.Controls.Add(this.label1);
			this.pnlDetails.Controls.Add(this.nudTime);
			this.pnlDetails.Controls.Add(this.nudQueue);
			this.pnlDetails.Controls.Add(this.label17);
			this.pnlDetails.Controls.Add(this.lblBoundary2);
			this.pnlDetails.Controls.Add(this.nudFactor);
			this.pnlDetails.Controls.Add(this.pnlBorder);
			this.pnlDetails.Controls.Add(this.lblBoundary1);
			this.pnlDetails.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlDetails.Location = new System.Drawing.Point(0, 94);
			this.pnlDetails.Name = "pnlDetails";
			this.pnlDetails.Size = new System.Drawing.Size(166, 170);
			this.pnlDetails.TabIndex = 41;
			this.pnlDetails.Visible = false;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 88);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(144, 16);
			this.label3.TabIndex = 31;
			this.label3.Text = "Thresholding:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(96, 16);
			this.label2.TabIndex = 30;
			this.label2.Text = "Time Multiple:";
			// 
			// nudFade
			// 
			this.nudFade.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.nudFade.DecimalPlaces = 1;
			this.nudFade.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nudFade.Increment = new System.Decimal(new int[] {
																	  1,
																	  0,
																	  0,
																	  65536});
			this.nudFade.Location = new System.Drawing.Point(112, 56);
			this.nudFade.Maximum = new System.Decimal(new int[] {
																	5,
																	0,
																	0,
																	0});
			this.nudFade.Minimum = new System.Decimal(new int[] {
																	1,
																	0,
																	0,
																	65536});
			this.nudFade.Name = "nudFade";
			this.nudFade.Size = new System.Drawing.Size(44, 18);
			this.nudFade.TabIndex = 29;
			this.nudFade.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.nudFade, "Inactive duration before an origin value is automatically introduced.");
			this.nudFade.UpDownAlign = System.Windows.Forms.LeftRightAlignment.Left;
			this.nudFade.Value = new System.Decimal(new int[] {
																  5,
																  0,
																  0,
																  65536});
			this.nudFade.ValueChanged += new System.EventHandler(this.nudFade_ValueChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 56);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 16);
			this.label1.TabIndex = 28;
			this.label1.Text = "Decay Rate: (sec)";
			// 
			// nudTime
			// 
			this.nudTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.nudTime.DecimalPlaces = 1;
			this.nudTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nudTime.Increment = new System.Decimal(new int[] {
																	  1,
																	  0,
																	  0,
																	  65536});
			this.nudTime.Location = new System.Drawing.Point(112, 8);
			this.nudTime.Minimum = new System.Decimal(new int[] {
																	1,
																	0,
																	0,
																	65536});
			this.nudTime.Name = "nudTime";
			this.nudTime.Size = new System.Drawing.Size(44, 18);
			this.nudTime.TabIndex = 26;
			this.nudTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.nudTime, "The maximum value of the time adjustment.");
			this.nudTime.UpDownAlign = System.Windows.Forms.LeftRightAlignment.Left;
			this.nudTime.Value = new System.Decimal(new int[] {
																  1,
																  0,
																  0,
																  0});
			// 
			// nudQueue
			// 
			this.nudQueue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.nudQueue.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nudQueue.Location = new System.Drawing.Point(112, 32);
			this.nudQueue.Minimum = new System.Decimal(new int[] {
																	 1,
																	 0,
																	 0,
																	 0});
			this.nudQueue.Name = "nudQueue";
			this.nudQueue.Size = new System.Drawing.Size(44, 18);
			this.nudQueue.TabIndex = 21;
			this.nudQueue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.nudQueue, "Number of signal values stored and used in the calculation.");
			this.nudQueue.UpDownAlign = System.Windows.Forms.LeftRightAlignment.Left;
			this.nudQueue.Value = new System.Decimal(new int[] {
																   10,
																   0,
																   0,
																   0});
			// 
			// label17
			// 
			this.label17.Location = new System.Drawing.Point(8, 32);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(96, 16);
			this.label17.TabIndex = 20;
			this.label17.Text = "Buffer Memory:";
			// 
			// tmrDecay
			// 
			this.tmrDecay.Interval = 500;
			this.tmrDecay.Tick += new System.EventHandler(this.tmrDecay_Tick);
			// 
			// pnlParameters
			// 
			this.pnlParameters.Controls.Add(this.panel2);
			this.pnlParameters.Controls.Add(this.mbTime);
			this.pnlParameters.Controls.Add(this.mbInput);
			this.pnlParameters.Controls.Add(this.mbOutput);
			this.pnlParameters.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlParameters.Location = new System.Drawing.Point(0, 24);
			this.pnlParameters.Name = "pnlParameters";
			this.pnlParameters.Size = new System.Drawing.Size(166, 64);
			this.pnlParameters.TabIndex = 42;
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.SystemColors.WindowText;
			this.panel2.Location = new System.Drawing.Point(94, 8);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(1, 50);
			this.panel2.TabIndex = 27;
			// 
			// mbTime
			// 
			this.mbTime.AllowClick = false;
			this.mbTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.mbTime.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbTime.BarForeColor = System.Drawing.Color.Black;
			this.mbTime.Caption = "Time Adjustment";
			this.mbTime.CenterIndicator = true;
			this.mbTime.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbTime.DecimalSnap = -1;
			this.mbTime.Default = 0;
			this.mbTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbTime.HilightBackBar = false;
			this.mbTime.HilightCenterIndicator = true;
			this.mbTime.HilightForeBar = true;
			this.mbTime.Location = new System.Drawing.Point(8, 32);
			this.mbTime.Maximum = 1;
			this.mbTime.Minimum = 0;
			this.mbTime.Name = "mbTime";
			this.mbTime.Origin = 0;
			this.mbTime.Size = new System.Drawing.Size(80, 24);
			this.mbTime.TabIndex = 26;
			this.toolTip.SetToolTip(this.mbTime, "The incoming value.");
			this.mbTime.Value = 0;
			// 
			// detailHider1
			// 
			this.detailHider1.Dock = System.Windows.Forms.DockStyle.Top;
			this.detailHider1.HideInterval = 1000;
			this.detailHider1.HideShowControl = this.pnlDetails;
			this.detailHider1.Location = new System.Drawing.Point(0, 88);
			this.detailHider1.Name = "detailHider1";
			this.detailHider1.ParentItem = this;
			this.detailHider1.Size = new System.Drawing.Size(166, 6);
			this.detailHider1.TabIndex = 43;
			// 
			// ReducerItem
			// 
			this.Caption = "Reducer";
			this.Name = "ReducerItem";
			this.Size = new System.Drawing.Size(168, 264);
			this.pnlTitlebar.ResumeLayout(false);
			this.pnlMain.ResumeLayout(false);
			this.pnlBorder.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nudFactor)).EndInit();
			this.pnlDetails.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nudFade)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudQueue)).EndInit();
			this.pnlParameters.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

        /*
         * This item's intake and time adjustment are passed through a first-in-first-out buffer
         * with a predetermined size. This buffer is used in the calculation as the intake value. 
         */
        private ScaledValue DoOperation(ScaledValue newval)
        {
            ScaledValue sv = new ScaledValue(newval);

            // The time factor applies only while socket 1 is connected; for example, a time bar at
            // 0.5 with a multiple of 1.0 gives 1.5, so an input of 0.4 becomes 0.6.
            if (((ItemSocket) Sockets[1]).Connection != null)
            {
                sv.Value *= (mbTime.Value + 1) * (double) nudTime.Value;
            }

            lock (alAdjacent)
            {
                alAdjacent.Add(sv);
                // Drops the oldest entries until the buffer fits the Buffer Memory size; shrinking
                // that size trims several entries on the next call.
                while (alAdjacent.Count > nudQueue.Value)
                {
                    alAdjacent.RemoveAt(0);
                }
            }
            
            lock (alAdjacent)
            {
                // Ends with the smallest buffered value; on ties, the later entry wins. For
                // example, buffer [0.6, 0.3, 0.8] plus a new 0.5 yields 0.3.
                foreach (ScaledValue val in alAdjacent)
                {
                    if (val.Value <= sv.Value)
                        sv = val;
                }
            }

            // Returns a copy so that callers never hold the instance stored in the buffer.
            return new ScaledValue(sv);
        }

        protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
        {
            switch (index)
            {
                case 0 :
                    mbInput.ScaleData = newdata;
                    this.thresholdGraph1.Input = DoOperation(newdata);
                    // The graph's output is rescaled into the incoming value's own minimum and
                    // maximum, so the output shares the input's range and origin.
                    this.mbOutput.ScaleData = new ScaledValue(
                        null, newdata.Minimum, newdata.Maximum,
                        newdata.Origin,
                        thresholdGraph1.Output.Rescale(
                            newdata.Minimum,
                            newdata.Maximum));
                    this.mbOutput.TriggerUpdate();
					// Restarting the timer resets the countdown, so decay ticks begin only after a
					// full decay interval with no input, and repeat every interval until input
					// resumes.
					this.tmrDecay.Stop();
					this.tmrDecay.Start();
                    break;
                case 1 :
                    mbTime.ScaleData = newdata;
                    break;
            }
        }

        private void nudFactor_ValueChanged(object sender, System.EventArgs e)
        {
            // Spinner values up to 1 are used directly as the degree; above 1 they map linearly to
            // (v − 1) × 14, so 1.5 gives 7 and 2.0 gives 14. FromXML inverts this mapping.
            if ((double) nudFactor.Value <= 1)
                thresholdGraph1.Degree = (double) nudFactor.Value;
            else
                thresholdGraph1.Degree = ((double) nudFactor.Value - 1) * 14;
            // Refreshes the output only once the graph has produced an output.
            if (this.thresholdGraph1.Output != null)
            {
                this.mbOutput.ScaleData = thresholdGraph1.Output;
                this.mbOutput.TriggerUpdate();
            }
        }

        public override XmlElement ToXML(XmlDocument xDoc)
		{
			XmlAttribute xAttr = null;
            XmlElement xBase = base.ToXML(xDoc);

            xAttr = xDoc.CreateAttribute("", "timemultiple", "");
            xAttr.InnerText = nudTime.Value.ToString();
            xBase.Attributes.Append(xAttr);

            xAttr = xDoc.CreateAttribute("", "buffersize", "");
            xAttr.InnerText = nudQueue.Value.ToString();
            xBase.Attributes.Append(xAttr);

            xAttr = xDoc.CreateAttribute("", "decayrate", "");
            xAttr.InnerText = nudFade.Value.ToString();
            xBase.Attributes.Append(xAttr);

            xAttr = xDoc.CreateAttribute("", "leftpos", "");
            // Boundaries and levels are stored in the graph's raw units, not the scaled values
            // shown in the labels.
            xAttr.InnerText = thresholdGraph1.GetBoundary(0).ToString();
            xBase.Attributes.Append(xAttr);

            xAttr = xDoc.CreateAttribute("", "rightpos", "");
            xAttr.InnerText = thresholdGraph1.GetBoundary(1).ToString();
            xBase.Attributes.Append(xAttr);

            xAttr = xDoc.CreateAttribute("", "leftlevel", "");
            xAttr.InnerText = thresholdGraph1.GetLevel(0).ToString();
            xBase.Attributes.Append(xAttr);

            xAttr = xDoc.CreateAttribute("", "rightlevel", "");
            xAttr.InnerText = thresholdGraph1.GetLevel(1).ToString();
            xBase.Attributes.Append(xAttr);

            xAttr = xDoc.CreateAttribute("", "degree", "");
            // Saves the graph's degree, not the spinner value, so a spinner value of 1.5 is stored
            // as 7.
            xAttr.InnerText = thresholdGraph1.Degree.ToString();
            xBase.Attributes.Append(xAttr);

            xAttr = xDoc.CreateAttribute("", "pinned", "");
            xAttr.InnerText = detailHider1.Pinned.ToString();
            xBase.Attributes.Append(xAttr);

            return xBase;
        }

        public override void FromXML(XmlNode xNode)
        {
            base.FromXML(xNode);

            // Each attribute must be present and parseable; a missing attribute makes the indexer
            // return null, which throws here.
            thresholdGraph1.SetLevel(0, double.Parse(xNode.Attributes["leftlevel"].InnerText));
            thresholdGraph1.SetLevel(1, double.Parse(xNode.Attributes["rightlevel"].InnerText));
            thresholdGraph1.SetBoundary(0, double.Parse(xNode.Attributes["leftpos"].InnerText));
            thresholdGraph1.SetBoundary(1, double.Parse(xNode.Attributes["rightpos"].InnerText));
            thresholdGraph1.SetBoundary(0, double.Parse(xNode.Attributes["leftpos"].InnerText));
            double degree = double.Parse(xNode.Attributes["degree"].InnerText);
            // Degrees within the spinner's direct range (0.1 to 1) are shown as they are; any
            // other degree is converted back by degree / 14 + 1, so 7 becomes 1.5.
            if (degree <= 1 && degree >= (double) nudFactor.Minimum)
                nudFactor.Value = (decimal) degree;
            else
                nudFactor.Value = (decimal) (degree / 14 + 1);
            // Setting the spinner has already set the degree through ValueChanged; this assigns
            // the exact stored degree afterwards.
            thresholdGraph1.Degree = degree;
            nudTime.Value = decimal.Parse(xNode.Attributes["timemultiple"].InnerText);
            nudQueue.Value = decimal.Parse(xNode.Attributes["buffersize"].InnerText);
            nudFade.Value = decimal.Parse(xNode.Attributes["decayrate"].InnerText);
            detailHider1.Pinned = bool.Parse(xNode.Attributes["pinned"].InnerText);
        }

        #region Event Handling
        private void mbOutput_Updated(object sender, ScaledValue newdata)
        {
            // Forwards only changed values, so repeated identical outputs, such as those from
            // successive decay ticks, are not sent downstream.
            if (!newdata.IsSameAs(((ItemHook) Hooks[0]).LastValue))
                ((ItemHook) Hooks[0]).DoNotify(newdata);
        }

		private void nudFactor_Leave(object sender, System.EventArgs e)
		{
			// Reading Value commits any text typed into the box, so ValueChanged runs before focus
			// moves on.
			nudFactor.Value = nudFactor.Value;
		}

		private void thresholdGraph1_BoundaryChanged()
		{
            lblBoundary1.Text = thresholdGraph1.GetScaledValueOf(thresholdGraph1.GetBoundary(0)).ToString("N2");
            lblBoundary2.Text = thresholdGraph1.GetScaledValueOf(thresholdGraph1.GetBoundary(1)).ToString("N2");
            // Output depends on an input having been set, so before the first input only the
            // labels update.
            if (this.thresholdGraph1.Input != null)
            {
                this.mbOutput.ScaleData = thresholdGraph1.Output;
                this.mbOutput.TriggerUpdate();
            }
		}

		private void thresholdGraph1_LevelChanged()
		{
			if (this.thresholdGraph1.Input != null)
			{
                this.mbOutput.ScaleData = thresholdGraph1.Output;
                this.mbOutput.TriggerUpdate();
            }
		}

		private void nudFade_ValueChanged(object sender, System.EventArgs e)
		{
			// Converts seconds to milliseconds; the default of 0.5 gives 500 ms, and the maximum
			// of 5.0 gives 5000 ms.
			this.tmrDecay.Interval = (int) (1000 * (double) nudFade.Value);
		}

		private void tmrDecay_Tick(object sender, System.EventArgs e)
		{
			ScaledValue sv;
			if (this.alAdjacent.Count > 0)
			{
				// Takes the range of the newest buffered value and sets the value to that range's
				// minimum, so decay uses the current signal's scale.
				sv = new ScaledValue((ScaledValue) alAdjacent[alAdjacent.Count-1]);
				sv.Value = sv.Minimum;
			} 
			else 
				sv = new ScaledValue(null,0,1,0,0);

            // The decay value enters the buffer like any input, so it also becomes the buffered
            // minimum and pulls the output toward the bottom of the range.
            this.thresholdGraph1.Input = DoOperation(sv);
            this.mbOutput.ScaleData = new ScaledValue(
				null, sv.Minimum, sv.Maximum,
				sv.Origin,
				thresholdGraph1.Output.Rescale(
				sv.Minimum,
				sv.Maximum));
			this.mbOutput.TriggerUpdate();
		}
		#endregion
    }
}
