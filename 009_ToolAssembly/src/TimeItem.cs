/*
 * Reads the clock once a second, places the current moment within a chosen cycle (year, month,
 * week, day, hour or minute) as the CycleGraph input, and sends the graph's output through the
 * item's one hook. The timer tick refreshes the date label, the boundary labels and the graph
 * input. Boundary, level and degree edits push the graph output into mbOutput and call
 * TriggerUpdate, and mbOutput_Updated passes any changed value on to the hook. ToXML and FromXML
 * store the settings as attributes. Dispose and the Closed event both stop the timer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using CambienceEcology;
using CambienceEcology.Controls;

using ToolAssembly.Controls;

#pragma warning disable IDE1006, CA1822, CA1861, CA2213
namespace ToolAssembly
{
    ///<summary>
    ///An item that outputs the time of the day.
    ///</summary>
    public class TimeItem : EcologyItem
    {
        private Panel pnlBorder;
        private MagnitudeBar mbOutput;
        private CycleGraph cycleGraph1;
        /// <summary>
        /// SynchronizingObject is set to this, so Elapsed runs on the control's thread every 1000
        /// ms and can touch labels directly.
        /// </summary>
        private System.Timers.Timer tmrUpdate;
        private Label label1;
        private ComboBox cmbUnit;
        private Label lblNow;
        private NumericUpDown nudDegree;
        private Label lblBoundary1;
        private Label lblBoundary2;
        private Label lblBoundary3;
        private Label lblBoundary4;
        private Panel pnlDetails;
        private Panel pnlParameters;
        private DetailHider detailHider1;
        private Panel panel2;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public TimeItem()
        {
            InitializeComponent();
            Icon = Image.FromStream( GetType().Assembly.GetManifestResourceStream( "ToolAssembly.images.time_small.gif" ) );
            AddHook( new ItemHook( new ScaledValue( null, 0, 1.0, 0, 0 ) ), pnlParameters.Top + mbOutput.Top + 10 );
            Closed += TimeItem_Closed;
            // Index 3 is "Day (d)". Moving from the initial -1 raises SelectedIndexChanged, which
            // fills the input, output and labels before the first tick.
            cmbUnit.SelectedIndex = 3;
            tmrUpdate.Start();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Stopping first means no more ticks are raised while the base class tears the control
            // down.
            tmrUpdate.Stop();
            if ( disposing && components != null )
            {
                components.Dispose();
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
            pnlBorder = new Panel();
            cycleGraph1 = new ToolAssembly.Controls.CycleGraph();
            mbOutput = new CambienceEcology.Controls.MagnitudeBar();
            tmrUpdate = new System.Timers.Timer();
            pnlDetails = new System.Windows.Forms.Panel();
            label1 = new System.Windows.Forms.Label();
            cmbUnit = new System.Windows.Forms.ComboBox();
            nudDegree = new System.Windows.Forms.NumericUpDown();
            lblBoundary2 = new System.Windows.Forms.Label();
            lblBoundary4 = new System.Windows.Forms.Label();
            lblBoundary3 = new System.Windows.Forms.Label();
            lblBoundary1 = new System.Windows.Forms.Label();
            lblNow = new System.Windows.Forms.Label();
            pnlParameters = new System.Windows.Forms.Panel();
            panel2 = new System.Windows.Forms.Panel();
            detailHider1 = new CambienceEcology.Controls.DetailHider();
            pnlTitlebar.SuspendLayout();
            pnlMain.SuspendLayout();
            pnlBorder.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)tmrUpdate).BeginInit();
            pnlDetails.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)nudDegree).BeginInit();
            pnlParameters.SuspendLayout();
            SuspendLayout();
            // 
            // lblCaption
            // 
            lblCaption.Name = "lblCaption";
            lblCaption.Size = new System.Drawing.Size( 168, 24 );
            lblCaption.Text = "Time Cycle";
            toolTip.SetToolTip( lblCaption, "Click and drag the titlebar of this item to move it in the ecology." );
            // 
            // pbIcon
            // 
            pbIcon.Name = "pbIcon";
            toolTip.SetToolTip( pbIcon, "Click and drag the titlebar of this item to move it in the ecology." );
            // 
            // pnlTitlebar
            // 
            pnlTitlebar.Name = "pnlTitlebar";
            pnlTitlebar.Size = new System.Drawing.Size( 198, 24 );
            toolTip.SetToolTip( pnlTitlebar, "Click and drag the titlebar of this item to move it in the ecology." );
            // 
            // pnlMain
            // 
            pnlMain.Controls.Add( pnlDetails );
            pnlMain.Controls.Add( detailHider1 );
            pnlMain.Controls.Add( pnlParameters );
            pnlMain.Name = "pnlMain";
            pnlMain.Size = new System.Drawing.Size( 200, 216 );
            pnlMain.Controls.SetChildIndex( pnlTitlebar, 0 );
            pnlMain.Controls.SetChildIndex( pnlParameters, 0 );
            pnlMain.Controls.SetChildIndex( detailHider1, 0 );
            pnlMain.Controls.SetChildIndex( pnlDetails, 0 );
            // 
            // btnClose
            // 
            btnClose.Location = new System.Drawing.Point( 181, 4 );
            btnClose.Name = "btnClose";
            toolTip.SetToolTip( btnClose, "Close Button - Click here to remove this item." );
            // 
            // btnHide
            // 
            btnHide.Location = new System.Drawing.Point( 165, 4 );
            btnHide.Name = "btnHide";
            toolTip.SetToolTip( btnHide, "Minimize/Restore Button - Click here to minimize or restore this item." );
            // 
            // pnlBorder
            // 
            pnlBorder.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right) );
            pnlBorder.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            pnlBorder.Controls.Add( cycleGraph1 );
            pnlBorder.Location = new System.Drawing.Point( 8, 32 );
            pnlBorder.Name = "pnlBorder";
            pnlBorder.Size = new System.Drawing.Size( 180, 56 );
            pnlBorder.TabIndex = 21;
            // 
            // cycleGraph1
            // 
            cycleGraph1.BackColor = System.Drawing.Color.White;
            cycleGraph1.Dock = System.Windows.Forms.DockStyle.Fill;
            cycleGraph1.Location = new System.Drawing.Point( 0, 0 );
            cycleGraph1.Name = "cycleGraph1";
            cycleGraph1.Size = new System.Drawing.Size( 178, 54 );
            cycleGraph1.TabIndex = 0;
            toolTip.SetToolTip( cycleGraph1, "A graph representing the current position in the cycle, and the resulting value according to the function." );
            cycleGraph1.BoundaryChanged += cycleGraph1_BoundaryChanged;
            cycleGraph1.LevelChanged += cycleGraph1_LevelChanged;
            // 
            // mbOutput
            // 
            mbOutput.AllowClick = false;
            mbOutput.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right) );
            mbOutput.BarBackColor = System.Drawing.SystemColors.ControlDark;
            mbOutput.BarForeColor = System.Drawing.Color.Black;
            mbOutput.Caption = "Output Value";
            mbOutput.CenterIndicator = true;
            mbOutput.CenterIndicatorColor = System.Drawing.Color.Black;
            mbOutput.DecimalSnap = -1;
            mbOutput.Default = 0D;
            mbOutput.Font = new System.Drawing.Font( "Microsoft Sans Serif", 6.75F );
            mbOutput.HilightBackBar = false;
            mbOutput.HilightCenterIndicator = true;
            mbOutput.HilightForeBar = true;
            mbOutput.Location = new System.Drawing.Point( 8, 32 );
            mbOutput.Maximum = 1D;
            mbOutput.Minimum = 0D;
            mbOutput.Name = "mbOutput";
            mbOutput.Origin = 0D;
            mbOutput.Size = new System.Drawing.Size( 182, 24 );
            mbOutput.TabIndex = 25;
            toolTip.SetToolTip( mbOutput, "The resulting outgoing value." );
            mbOutput.Value = 0D;
            mbOutput.Updated += mbOutput_Updated;
            // 
            // tmrUpdate
            // 
            tmrUpdate.Interval = 1000D;
            tmrUpdate.SynchronizingObject = this;
            tmrUpdate.Elapsed += tmrUpdate_Elapsed;
            // 
            // pnlDetails
            // 
            pnlDetails.BackColor = System.Drawing.SystemColors.ControlLight;
            pnlDetails.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            pnlDetails.Controls.Add( label1 );
            pnlDetails.Controls.Add( cmbUnit );
            pnlDetails.Controls.Add( nudDegree );
            pnlDetails.Controls.Add( lblBoundary2 );
            pnlDetails.Controls.Add( lblBoundary4 );
            pnlDetails.Controls.Add( lblBoundary3 );
            pnlDetails.Controls.Add( pnlBorder );
            pnlDetails.Controls.Add( lblBoundary1 );
            pnlDetails.Dock = System.Windows.Forms.DockStyle.Top;
            pnlDetails.Location = new System.Drawing.Point( 0, 94 );
            pnlDetails.Name = "pnlDetails";
            pnlDetails.Size = new System.Drawing.Size( 198, 120 );
            pnlDetails.TabIndex = 39;
            // 
            // label1
            // 
            label1.Font = new System.Drawing.Font( "Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0 );
            label1.Location = new System.Drawing.Point( 7, 6 );
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size( 32, 16 );
            label1.TabIndex = 43;
            label1.Text = "Cycle:";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cmbUnit
            // 
            cmbUnit.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right) );
            cmbUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cmbUnit.Font = new System.Drawing.Font( "Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0 );
            cmbUnit.Items.AddRange( new object[] {
            "Year (y)",
            "Month (m)",
            "Week (w)",
            "Day (d)",
            "Hour (h)",
            "Minute (min)"} );
            cmbUnit.Location = new System.Drawing.Point( 47, 5 );
            cmbUnit.Name = "cmbUnit";
            cmbUnit.Size = new System.Drawing.Size( 85, 20 );
            cmbUnit.TabIndex = 42;
            toolTip.SetToolTip( cmbUnit, "The desired timespan of the cycle." );
            cmbUnit.SelectedIndexChanged += cmbUnit_SelectedIndexChanged;
            // 
            // nudDegree
            // 
            nudDegree.Anchor = (System.Windows.Forms.AnchorStyles)( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right );
            nudDegree.DecimalPlaces = 1;
            nudDegree.Font = new System.Drawing.Font( "Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0 );
            nudDegree.Increment = new decimal( new int[] {
            1,
            0,
            0,
            65536} );
            nudDegree.Location = new System.Drawing.Point( 140, 5 );
            nudDegree.Maximum = new decimal( new int[] {
            2,
            0,
            0,
            0} );
            nudDegree.Minimum = new decimal( new int[] {
            1,
            0,
            0,
            65536} );
            nudDegree.Name = "nudDegree";
            nudDegree.Size = new System.Drawing.Size( 48, 18 );
            nudDegree.TabIndex = 41;
            nudDegree.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            toolTip.SetToolTip( nudDegree, "The exponential factor of the transition functions." );
            nudDegree.Value = new decimal( new int[] {
            1,
            0,
            0,
            0} );
            nudDegree.ValueChanged += nudDegree_ValueChanged;
            nudDegree.Leave += nudDegree_Leave;
            // 
            // lblBoundary2
            // 
            lblBoundary2.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right) );
            lblBoundary2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            lblBoundary2.Font = new System.Drawing.Font( "Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0 );
            lblBoundary2.Location = new System.Drawing.Point( 53, 96 );
            lblBoundary2.Name = "lblBoundary2";
            lblBoundary2.Size = new System.Drawing.Size( 44, 16 );
            lblBoundary2.TabIndex = 52;
            lblBoundary2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            toolTip.SetToolTip( lblBoundary2, "The value in the cycle of the inner left boundary." );
            // 
            // lblBoundary4
            // 
            lblBoundary4.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right) );
            lblBoundary4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            lblBoundary4.Font = new System.Drawing.Font( "Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0 );
            lblBoundary4.Location = new System.Drawing.Point( 145, 96 );
            lblBoundary4.Name = "lblBoundary4";
            lblBoundary4.Size = new System.Drawing.Size( 43, 16 );
            lblBoundary4.TabIndex = 50;
            lblBoundary4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            toolTip.SetToolTip( lblBoundary4, "The value in the cycle of the outer right boundary." );
            // 
            // lblBoundary3
            // 
            lblBoundary3.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right) );
            lblBoundary3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            lblBoundary3.Font = new System.Drawing.Font( "Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0 );
            lblBoundary3.Location = new System.Drawing.Point( 99, 96 );
            lblBoundary3.Name = "lblBoundary3";
            lblBoundary3.Size = new System.Drawing.Size( 44, 16 );
            lblBoundary3.TabIndex = 51;
            lblBoundary3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            toolTip.SetToolTip( lblBoundary3, "The value in the cycle of the inner right boundary." );
            // 
            // lblBoundary1
            // 
            lblBoundary1.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right) );
            lblBoundary1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            lblBoundary1.Font = new System.Drawing.Font( "Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0 );
            lblBoundary1.Location = new System.Drawing.Point( 8, 96 );
            lblBoundary1.Name = "lblBoundary1";
            lblBoundary1.Size = new System.Drawing.Size( 43, 16 );
            lblBoundary1.TabIndex = 53;
            lblBoundary1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            toolTip.SetToolTip( lblBoundary1, "The value in the cycle of the outer left boundary." );
            // 
            // lblNow
            // 
            lblNow.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right) );
            lblNow.Font = new System.Drawing.Font( "Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0 );
            lblNow.Location = new System.Drawing.Point( 8, 8 );
            lblNow.Name = "lblNow";
            lblNow.Size = new System.Drawing.Size( 182, 16 );
            lblNow.TabIndex = 40;
            lblNow.Text = "(now)";
            lblNow.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            toolTip.SetToolTip( lblNow, "The current date and time." );
            // 
            // pnlParameters
            // 
            pnlParameters.Controls.Add( panel2 );
            pnlParameters.Controls.Add( lblNow );
            pnlParameters.Controls.Add( mbOutput );
            pnlParameters.Dock = System.Windows.Forms.DockStyle.Top;
            pnlParameters.Location = new System.Drawing.Point( 0, 24 );
            pnlParameters.Name = "pnlParameters";
            pnlParameters.Size = new System.Drawing.Size( 198, 64 );
            pnlParameters.TabIndex = 54;
            // 
            // panel2
            // 
            panel2.BackColor = System.Drawing.SystemColors.WindowText;
            panel2.Location = new System.Drawing.Point( 8, 32 );
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size( 184, 1 );
            panel2.TabIndex = 41;
            // 
            // detailHider1
            // 
            detailHider1.Dock = System.Windows.Forms.DockStyle.Top;
            detailHider1.HideInterval = 1000;
            detailHider1.HideShowControl = pnlDetails;
            detailHider1.Location = new System.Drawing.Point( 0, 88 );
            detailHider1.Name = "detailHider1";
            detailHider1.ParentItem = this;
            detailHider1.Size = new System.Drawing.Size( 198, 6 );
            detailHider1.TabIndex = 55;
            // 
            // TimeItem
            // 
            Caption = "Time Cycle";
            Name = "TimeItem";
            Size = new System.Drawing.Size( 200, 216 );
            pnlTitlebar.ResumeLayout( false );
            pnlMain.ResumeLayout( false );
            pnlBorder.ResumeLayout( false );
            ((System.ComponentModel.ISupportInitialize)tmrUpdate).EndInit();
            pnlDetails.ResumeLayout( false );
            ((System.ComponentModel.ISupportInitialize)nudDegree).EndInit();
            pnlParameters.ResumeLayout( false );
            ResumeLayout( false );

        }
        #endregion

        /// <summary>
        /// Gets the XML serialized form of the item, including type and dimension data.
        /// </summary>
        /// <returns></returns>
        public override XmlElement ToXML( XmlDocument xDoc )
        {
            XmlAttribute xAttrib = null;
            // The base element carries the type and dimension data, and the cycle settings are
            // appended to it as attributes.
            XmlElement xElement = base.ToXML( xDoc );

            //pos1
            xAttrib = xDoc.CreateAttribute( "", "pos1", "" );
            // ToString uses the current culture, as do the Parse calls in FromXML, so a saved file
            // reads back under the same culture.
            xAttrib.InnerText = cycleGraph1.GetBoundary( 0 ).ToString();
            xElement.Attributes.Append( xAttrib );

            //pos2
            xAttrib = xDoc.CreateAttribute( "", "pos2", "" );
            xAttrib.InnerText = cycleGraph1.GetBoundary( 1 ).ToString();
            xElement.Attributes.Append( xAttrib );

            //pos3
            xAttrib = xDoc.CreateAttribute( "", "pos3", "" );
            xAttrib.InnerText = cycleGraph1.GetBoundary( 2 ).ToString();
            xElement.Attributes.Append( xAttrib );

            //pos4
            xAttrib = xDoc.CreateAttribute( "", "pos4", "" );
            xAttrib.InnerText = cycleGraph1.GetBoundary( 3 ).ToString();
            xElement.Attributes.Append( xAttrib );

            //level1
            xAttrib = xDoc.CreateAttribute( "", "level1", "" );
            xAttrib.InnerText = cycleGraph1.GetLevel( 0 ).ToString();
            xElement.Attributes.Append( xAttrib );

            //level2
            xAttrib = xDoc.CreateAttribute( "", "level2", "" );
            xAttrib.InnerText = cycleGraph1.GetLevel( 1 ).ToString();
            xElement.Attributes.Append( xAttrib );

            //degree
            xAttrib = xDoc.CreateAttribute( "", "degree", "" );
            xAttrib.InnerText = nudDegree.Value.ToString();
            xElement.Attributes.Append( xAttrib );

            //unit
            xAttrib = xDoc.CreateAttribute( "", "unit", "" );
            // Stores the list index, not the text, so the order of cmbUnit's items fixes what each
            // saved number means.
            xAttrib.InnerText = cmbUnit.SelectedIndex.ToString();
            xElement.Attributes.Append( xAttrib );

            //pinned
            xAttrib = xDoc.CreateAttribute( "", "pinned", "" );
            xAttrib.InnerText = detailHider1.Pinned.ToString();
            xElement.Attributes.Append( xAttrib );

            return xElement;
        }

        /// <summary>
        /// Replaces the contents of the item with those in an XML blob.
        /// </summary>
        /// <param name="xNode"></param>
        public override void FromXML( XmlNode xNode )
        {
            base.FromXML( xNode );

            // Any missing attribute gives a null from Attributes[...] and throws, and malformed
            // text makes Parse throw, leaving the item partly restored.
            cmbUnit.SelectedIndex = int.Parse( xNode.Attributes["unit"].InnerText );
            cycleGraph1.SetLevel( 0, double.Parse( xNode.Attributes["level1"].InnerText ) );
            cycleGraph1.SetLevel( 1, double.Parse( xNode.Attributes["level2"].InnerText ) );
            // Up then down again, so each boundary is set once its neighbours no longer clamp it.
            cycleGraph1.SetBoundary( 0, double.Parse( xNode.Attributes["pos1"].InnerText ) );
            cycleGraph1.SetBoundary( 1, double.Parse( xNode.Attributes["pos2"].InnerText ) );
            cycleGraph1.SetBoundary( 2, double.Parse( xNode.Attributes["pos3"].InnerText ) );
            cycleGraph1.SetBoundary( 3, double.Parse( xNode.Attributes["pos4"].InnerText ) );
            cycleGraph1.SetBoundary( 2, double.Parse( xNode.Attributes["pos3"].InnerText ) );
            cycleGraph1.SetBoundary( 1, double.Parse( xNode.Attributes["pos2"].InnerText ) );
            cycleGraph1.SetBoundary( 0, double.Parse( xNode.Attributes["pos1"].InnerText ) );
            // The decimal text goes through double and back to decimal. A value outside 0.1 to 2
            // makes the NumericUpDown setter throw, and a changed value raises ValueChanged, which
            // resets both graph degrees.
            nudDegree.Value = (decimal)( double.Parse( xNode.Attributes["degree"].InnerText ) );
            detailHider1.Pinned = bool.Parse( xNode.Attributes["pinned"].InnerText );
        }

        /// <summary>
        /// Updates the current location of the curser on the cycle graph.
        /// </summary>
        public void UpdateTime()
        {
            // Each case sets the cycle's range and the current position in one unit. An index
            // outside 0 to 5 leaves the previous input in place.
            switch ( cmbUnit.SelectedIndex )
            {
                case 0: //in years
                    int numdays = 0;
                    for ( int mon = 1 ; mon <= 12 ; mon++ )
                        numdays += DateTime.DaysInMonth( DateTime.Today.Year, mon );
                    // Counts in hours at day resolution. For example, on 1 February in a 365-day
                    // year DayOfYear is 32, so the position is 744 on a range of 0 to 8759.
                    cycleGraph1.Input = new ScaledValue( null, 0, 24 * numdays - 1, 0, ( DateTime.Today.DayOfYear - 1 ) * 24 );
                    break;
                case 1: //in months
                    // Counts days from the 1st, so the 15th of a 30-day month gives position 14 on
                    // 0 to 29.
                    cycleGraph1.Input = new ScaledValue( null, 0, DateTime.DaysInMonth( DateTime.Today.Year, DateTime.Today.Month ) - 1, 0, DateTime.Today.Day - 1 );
                    break;
                case 2: //in weeks
                    // DayOfWeek runs from Sunday = 0 to Saturday = 6, and the axis from Sunday = 1.
                    cycleGraph1.Input = new ScaledValue( null, 1, 7.9, 0, (int)DateTime.Today.DayOfWeek + 1 );
                    break;
                case 3: //in days
                    // Counts seconds since midnight, so 13:30:15 gives 48615 on 0 to 86399.
                    cycleGraph1.Input = new ScaledValue( null, 0, 24 * 60 * 60 - 1, 0, DateTime.Now.Hour * 60 * 60 + DateTime.Now.Minute * 60 + DateTime.Now.Second );
                    break;
                case 4:
                    // Counts seconds past the hour, on a range of 0 to 3599.
                    cycleGraph1.Input = new ScaledValue( null, 0, 60 * 60 - 1, 0, DateTime.Now.Minute * 60 + DateTime.Now.Second );
                    break;
                case 5:
                    cycleGraph1.Input = new ScaledValue( null, 0, 60 - 1, 0, DateTime.Now.Second );
                    break;
            }
            // The hook is notified only when the value differs from the last one sent, so
            // identical values every second are not repeated downstream.
            mbOutput.ScaleData = cycleGraph1.Output;
            if ( !Hooks[0].LastValue.IsSameAs( mbOutput.ScaleData ) ) Hooks[0].DoNotify( mbOutput.ScaleData );
        }

        /// <summary>
        /// Updates text shown in the boundry labels.
        /// </summary>
        public void UpdateUnit()
        {
            // Each case turns the four boundaries into the same units UpdateTime uses, then
            // formats them for the labels.
            switch ( cmbUnit.SelectedIndex )
            {
                case 0:
                    DateTime day = DateTime.Today;
                    DateTime jan1 = new DateTime( day.Year, 1, 1 );
                    // Hours divided by 24 in integer division give whole days after 1 January, so
                    // 744 shows as "Feb 01".
                    lblBoundary1.Text = jan1.AddDays( (int)cycleGraph1.GetScaleValueOf( cycleGraph1.GetBoundary( 0 ) ) / 24 ).ToString( "MMM dd" );
                    lblBoundary2.Text = jan1.AddDays( (int)cycleGraph1.GetScaleValueOf( cycleGraph1.GetBoundary( 1 ) ) / 24 ).ToString( "MMM dd" );
                    lblBoundary3.Text = jan1.AddDays( (int)cycleGraph1.GetScaleValueOf( cycleGraph1.GetBoundary( 2 ) ) / 24 ).ToString( "MMM dd" );
                    lblBoundary4.Text = jan1.AddDays( (int)cycleGraph1.GetScaleValueOf( cycleGraph1.GetBoundary( 3 ) ) / 24 ).ToString( "MMM dd" );
                    break;
                case 1:
                    DateTime month = new DateTime( DateTime.Today.Year, DateTime.Today.Month, 1 );
                    lblBoundary1.Text = month.AddDays( (int)cycleGraph1.GetScaleValueOf( cycleGraph1.GetBoundary( 0 ) ) ).ToString( "ddd dd" );
                    lblBoundary2.Text = month.AddDays( (int)cycleGraph1.GetScaleValueOf( cycleGraph1.GetBoundary( 1 ) ) ).ToString( "ddd dd" );
                    lblBoundary3.Text = month.AddDays( (int)cycleGraph1.GetScaleValueOf( cycleGraph1.GetBoundary( 2 ) ) ).ToString( "ddd dd" );
                    lblBoundary4.Text = month.AddDays( (int)cycleGraph1.GetScaleValueOf( cycleGraph1.GetBoundary( 3 ) ) ).ToString( "ddd dd" );
                    break;
                case 2:
                    // Goes back DayOfWeek + 1 days to the Saturday before this week's Sunday.
                    // Adding the axis value then lands on the right day: on a Wednesday, today
                    // minus 4 plus 1 is Sunday.
                    DateTime week = DateTime.Today.AddDays( -1 * ( (int)DateTime.Today.DayOfWeek + 1 ) );
                    lblBoundary1.Text = week.AddDays( (int)cycleGraph1.GetScaleValueOf( cycleGraph1.GetBoundary( 0 ) ) ).ToString( "ddd" );
                    lblBoundary2.Text = week.AddDays( (int)cycleGraph1.GetScaleValueOf( cycleGraph1.GetBoundary( 1 ) ) ).ToString( "ddd" );
                    lblBoundary3.Text = week.AddDays( (int)cycleGraph1.GetScaleValueOf( cycleGraph1.GetBoundary( 2 ) ) ).ToString( "ddd" );
                    lblBoundary4.Text = week.AddDays( (int)cycleGraph1.GetScaleValueOf( cycleGraph1.GetBoundary( 3 ) ) ).ToString( "ddd" );
                    break;
                case 3:
                    double[] hbounds = new double[4];
                    for ( int i = 0 ; i < hbounds.Length ; i++ ) hbounds[i] = cycleGraph1.GetScaleValueOf( cycleGraph1.GetBoundary( i ) );
                    // Hours are not wrapped, so 48615 becomes "13:30" and 86399 becomes "23:59".
                    lblBoundary1.Text = SecondsToTime( hbounds[0], "{h}:{mm}" );
                    lblBoundary2.Text = SecondsToTime( hbounds[1], "{h}:{mm}" );
                    lblBoundary3.Text = SecondsToTime( hbounds[2], "{h}:{mm}" );
                    lblBoundary4.Text = SecondsToTime( hbounds[3], "{h}:{mm}" );
                    break;
                case 4:
                    double[] mbounds = new double[4];
                    for ( int i = 0 ; i < mbounds.Length ; i++ ) mbounds[i] = cycleGraph1.GetScaleValueOf( cycleGraph1.GetBoundary( i ) );
                    // For example, 125 seconds becomes "2m 05s".
                    lblBoundary1.Text = SecondsToTime( mbounds[0], "{m}m {ss}s" );
                    lblBoundary2.Text = SecondsToTime( mbounds[1], "{m}m {ss}s" );
                    lblBoundary3.Text = SecondsToTime( mbounds[2], "{m}m {ss}s" );
                    lblBoundary4.Text = SecondsToTime( mbounds[3], "{m}m {ss}s" );
                    break;
                case 5:
                    double[] sbounds = new double[4];
                    for ( int i = 0 ; i < sbounds.Length ; i++ ) sbounds[i] = cycleGraph1.GetScaleValueOf( cycleGraph1.GetBoundary( i ) );
                    // N0 rounds to whole seconds and may insert group separators.
                    lblBoundary1.Text = sbounds[0].ToString( "N0" ) + "s";
                    lblBoundary2.Text = sbounds[1].ToString( "N0" ) + "s";
                    lblBoundary3.Text = sbounds[2].ToString( "N0" ) + "s";
                    lblBoundary4.Text = sbounds[3].ToString( "N0" ) + "s";
                    break;
            }
        }

        /// <summary>
        /// Takes a total number of seconds and formats it as hours, minutes and seconds.
        /// </summary>
        /// <param name="secs">The time in seconds</param>
        /// <param name="format">The pattern, e.g. "{h}:{mm}"</param>
        /// <returns></returns>
        private string SecondsToTime( double secs, string format )
        {
            // Each part is truncated toward zero, so 3725.9 gives 1 hour, 2 minutes and 5 seconds.
            // Hours never wrap at 24.
            int hours = (int)( secs / 3600 );
            int minutes = (int)( ( secs - hours * 3600 ) / 60 );
            int seconds = (int)( secs - hours * 3600 - minutes * 60 );
            // "{m}" cannot match inside "{mm}", so replacing the short tokens first leaves the
            // padded tokens intact.
            format = format.Replace( "{h}", hours.ToString() );
            format = format.Replace( "{m}", minutes.ToString() );
            format = format.Replace( "{s}", seconds.ToString() );
            format = format.Replace( "{mm}", minutes.ToString().PadLeft( 2, '0' ) );
            format = format.Replace( "{ss}", seconds.ToString().PadLeft( 2, '0' ) );

            return format;
        }

        /// <summary>
        /// Outputs updated magnitude data.
        /// </summary>
        /// <param name="newdata">one dimension, with given magnitude</param>
        private void mbOutput_Updated( object sender, ScaledValue newdata )
        {
            // Shares the rule in UpdateTime: the hook hears only values that differ from its last
            // one.
            if ( !newdata.IsSameAs( Hooks[0].LastValue ) ) Hooks[0].DoNotify( newdata );
        }

        /// <summary>
        /// Reacts to the change of scale, and recalculates the current time
        /// </summary>
        private void cmbUnit_SelectedIndexChanged( object sender, EventArgs e )
        {
            // A new unit changes both the input range and the label format, so both methods run
            // here.
            UpdateTime();
            UpdateUnit();
        }

        private void tmrUpdate_Elapsed( object sender, System.Timers.ElapsedEventArgs e )
        {
            // "T" is the culture's long time pattern. Labels are rebuilt on every tick because the
            // year, month and week labels are anchored to today's date, which changes at midnight.
            lblNow.Text = DateTime.Now.ToString( "ddd, MMM dd, yyyy" ) + " at " + DateTime.Now.ToString( "T" );
            UpdateUnit();
            UpdateTime();
        }

        /// <summary>
        /// Recalculates the output value with the new boundaries.
        /// </summary>
        private void cycleGraph1_BoundaryChanged()
        {
            // Labels change only with boundaries, so they are refreshed here but not in
            // cycle1_LevelChanged.
            UpdateUnit();
            mbOutput.ScaleData = cycleGraph1.Output;
            mbOutput.TriggerUpdate();
        }

        private void nudDegree_ValueChanged( object sender, EventArgs e )
        {
            // Up to 1 the degree passes through unchanged. Above 1 it is stretched as (v - 1) *
            // 14, so 1.5 gives 7 and 2 gives 14. Both transitions always get the same degree.
            if ( (double)nudDegree.Value <= 1.0 )
            {
                cycleGraph1.SetDegree( 0, (double)nudDegree.Value );
                cycleGraph1.SetDegree( 1, (double)nudDegree.Value );
            }
            else
            {
                cycleGraph1.SetDegree( 0, ( (double)nudDegree.Value - 1.0 ) * 14.0 );
                cycleGraph1.SetDegree( 1, ( (double)nudDegree.Value - 1.0 ) * 14.0 );
            }
            // Skips the bar while the graph has no output to show.
            if ( cycleGraph1.Output != null )
            {
                mbOutput.ScaleData = cycleGraph1.Output;
                mbOutput.TriggerUpdate();
            }
        }

        private void nudDegree_Leave( object sender, EventArgs e )
        {
            // Reading Value makes NumericUpDown parse any typed text, so leaving the box applies
            // an edit even without Enter and raises ValueChanged if the value changed.
            nudDegree.Value = nudDegree.Value;
        }

        private void cycleGraph1_LevelChanged()
        {
            // The boundaries stay the same, so only the output is pushed and the labels are left
            // alone.
            mbOutput.ScaleData = cycleGraph1.Output;
            mbOutput.TriggerUpdate();
        }

        private void TimeItem_Closed( object sender, EventArgs e )
        {
            // Halts ticking as soon as the item is closed, ahead of disposal.
            tmrUpdate.Stop();
        }

    }
}
