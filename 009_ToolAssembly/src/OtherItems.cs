/*
 * Two ecology items that each take a value on socket 0 and pass it on through their single hook.
 * BufferItem delays values: it queues each one and releases the oldest once the queue holds more
 * than the depth set in its spin box. With depth 3, the first value leaves only when the fourth
 * arrives. HistoryItem shows each value on a graph control and forwards it at once. Both
 * constructors add the hook before the socket, because the socket call reads Hooks[0].
 */
namespace ToolAssembly
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using CambienceEcology;
    using ToolAssembly.Controls;

    public class BufferItem : EcologyItem
    {
        private Label label1;
        private NumericUpDown nudDepth;
        private IContainer components = null;
        /// <summary>
        /// FIFO of values waiting to leave; bufferdepth is kept in step with the spin box, whose
        /// range is 1 to 25.
        /// </summary>
        private Queue qData = new Queue();
        private int bufferdepth = 1;

        public BufferItem()
        {
            this.InitializeComponent();
            base.Icon = Image.FromStream(base.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.buffer_small.gif"));
            base.AddHook(new ItemHook(new ScaledValue(null, 0.0, 1.0, 0.0, 0.0)), this.nudDepth.Top + ((this.nudDepth.Height - 15) / 2));
            base.AddSocket(new ItemSocket(), this.nudDepth.Top + ((this.nudDepth.Height - 15) / 2), (ItemHook) base.Hooks[0]);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.nudDepth = new NumericUpDown();
            this.label1 = new Label();
            this.pnlTitlebar.SuspendLayout();
            this.pnlMain.SuspendLayout();
            this.nudDepth.BeginInit();
            base.SuspendLayout();
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new Size(80, 0x18);
            this.lblCaption.Text = "Buffer";
            this.toolTip.SetToolTip(this.lblCaption, "Click and drag the titlebar of this item to move it in the ecology.");
            this.pbIcon.Name = "pbIcon";
            this.toolTip.SetToolTip(this.pbIcon, "Click and drag the titlebar of this item to move it in the ecology.");
            this.pnlTitlebar.Name = "pnlTitlebar";
            this.pnlTitlebar.Size = new Size(0x66, 0x18);
            this.toolTip.SetToolTip(this.pnlTitlebar, "Click and drag the titlebar of this item to move it in the ecology.");
            this.pnlMain.Controls.Add(this.label1);
            this.pnlMain.Controls.Add(this.nudDepth);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new Size(0x68, 0x40);
            this.pnlMain.Controls.SetChildIndex(this.nudDepth, 0);
            this.pnlMain.Controls.SetChildIndex(this.label1, 0);
            this.pnlMain.Controls.SetChildIndex(this.pnlTitlebar, 0);
            this.btnClose.Location = new Point(0x55, 4);
            this.btnClose.Name = "btnClose";
            this.toolTip.SetToolTip(this.btnClose, "Close Button - Click here to remove this item.");
            this.btnHide.Location = new Point(0x45, 4);
            this.btnHide.Name = "btnHide";
            this.toolTip.SetToolTip(this.btnHide, "Minimize/Restore Button - Click here to minimize or restore this item.");
            this.nudDepth.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.nudDepth.Location = new Point(0x30, 0x20);
            int[] bits = new int[] { 0x19, 0, 0, 0 };
            this.nudDepth.Maximum = new decimal(bits);
            int[] numArray2 = new int[] { 1, 0, 0, 0 };
            this.nudDepth.Minimum = new decimal(numArray2);
            this.nudDepth.Name = "nudDepth";
            this.nudDepth.Size = new Size(0x30, 20);
            this.nudDepth.TabIndex = 4;
            this.nudDepth.TextAlign = HorizontalAlignment.Right;
            this.toolTip.SetToolTip(this.nudDepth, "Memory capacity - how many values are buffered before they leave the item.");
            int[] numArray3 = new int[] { 1, 0, 0, 0 };
            this.nudDepth.Value = new decimal(numArray3);
            this.nudDepth.ValueChanged += new EventHandler(this.nudDepth_ValueChanged);
            this.nudDepth.Leave += new EventHandler(this.nudDepth_Leave);
            this.label1.Location = new Point(8, 0x23);
            this.label1.Name = "label1";
            this.label1.Size = new Size(40, 0x10);
            this.label1.TabIndex = 5;
            this.label1.Text = "Depth:";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;
            base.Caption = "Buffer";
            base.Name = "BufferItem";
            base.Size = new Size(0x68, 0x40);
            this.pnlTitlebar.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.nudDepth.EndInit();
            base.ResumeLayout(false);
        }

        private void nudDepth_Leave(object sender, EventArgs e)
        {
            // Reading Value commits any text typed into the box, so an edit takes effect when
            // focus leaves and not only on Enter.
            this.nudDepth.Value = this.nudDepth.Value;
        }

        private void nudDepth_ValueChanged(object sender, EventArgs e)
        {
            this.Depth = (int) this.nudDepth.Value;
        }

        protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
        {
            switch (index)
            {
                case 0:
                    // Queues a new ScaledValue built from newdata rather than the incoming object.
                    this.qData.Enqueue(new ScaledValue(newdata));
                    // Sends the oldest values first; after a single enqueue at a steady depth this
                    // runs at most once.
                    while (this.qData.Count > this.bufferdepth)
                    {
                        ((ItemHook) base.Hooks[0]).DoNotify((ScaledValue) this.qData.Dequeue());
                    }
                    return;

                default:
                    return;
            }
        }

        public int Depth
        {
            get
            {
                return this.bufferdepth;
            }
            set
            {
                // Lowering the depth flushes the surplus at once: going from 5 to 2 with 5 queued
                // sends three values. Raising it sends nothing.
                this.bufferdepth = value;
                while (this.qData.Count > this.bufferdepth)
                {
                    ((ItemHook) base.Hooks[0]).DoNotify((ScaledValue) this.qData.Dequeue());
                }
            }
        }
    }

    public class HistoryItem : EcologyItem
    {
        private Panel panel1;
        private HistoryBar historyBar1;
        private IContainer components = null;

        public HistoryItem()
        {
            this.InitializeComponent();
            // Loads the embedded icon and takes its 16 by 16 version as the item's bitmap.
            base.Icon = new Icon(new Icon(base.GetType(), "images.history.ico"), 0x10, 0x10).ToBitmap();
            base.AddHook(new ItemHook(new ScaledValue(null, 0.0, 1.0, 0.0, 0.0)), this.panel1.Top + ((this.panel1.Height - 15) / 2));
            base.AddSocket(new ItemSocket(), this.panel1.Top + ((this.panel1.Height - 15) / 2), (ItemHook) base.Hooks[0]);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.historyBar1 = new HistoryBar();
            this.pnlTitlebar.SuspendLayout();
            this.pnlMain.SuspendLayout();
            this.panel1.SuspendLayout();
            base.SuspendLayout();
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Text = "History";
            this.toolTip.SetToolTip(this.lblCaption, "Click and drag the titlebar of this item to move it in the ecology.");
            this.pbIcon.Name = "pbIcon";
            this.toolTip.SetToolTip(this.pbIcon, "Click and drag the titlebar of this item to move it in the ecology.");
            this.pnlTitlebar.Name = "pnlTitlebar";
            this.toolTip.SetToolTip(this.pnlTitlebar, "Click and drag the titlebar of this item to move it in the ecology.");
            this.pnlMain.Controls.Add(this.panel1);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new Size(0x98, 0x40);
            this.pnlMain.Controls.SetChildIndex(this.panel1, 0);
            this.pnlMain.Controls.SetChildIndex(this.pnlTitlebar, 0);
            this.btnClose.Name = "btnClose";
            this.toolTip.SetToolTip(this.btnClose, "Close Button - Click here to remove this item.");
            this.btnHide.Name = "btnHide";
            this.toolTip.SetToolTip(this.btnHide, "Minimize/Restore Button - Click here to minimize or restore this item.");
            this.panel1.BorderStyle = BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.historyBar1);
            this.panel1.Location = new Point(3, 0x1b);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(0x90, 0x20);
            this.panel1.TabIndex = 4;
            this.historyBar1.BackColor = Color.White;
            this.historyBar1.Dock = DockStyle.Fill;
            this.historyBar1.LineColor = Color.Blue;
            this.historyBar1.Location = new Point(0, 0);
            this.historyBar1.Name = "historyBar1";
            this.historyBar1.Sample = null;
            this.historyBar1.SampleRate = 500.0;
            this.historyBar1.Size = new Size(140, 28);
            this.historyBar1.TabIndex = 4;
            this.toolTip.SetToolTip(this.historyBar1, "A graph of the value over time, in blue.  The gray line indicates the value origin.");
            this.historyBar1.ZeroColor = Color.Silver;
            base.Caption = "History";
            base.Name = "HistoryItem";
            base.Size = new Size(0x98, 0x40);
            this.pnlTitlebar.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
        {
            Console.WriteLine("history");
            switch (index)
            {
                case 0:
                    // The graph gets the sample before the same object is forwarded unchanged.
                    this.historyBar1.Sample = newdata;
                    ((ItemHook) base.Hooks[0]).DoNotify(newdata);
                    return;

                default:
                    return;
            }
        }
    }
}
