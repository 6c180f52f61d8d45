/*
 * Plots a scrolling line of sampled values, one pixel column per sample. Callers may write Sample
 * any number of times between ticks, and those writes are averaged. A timer shared by every
 * instance appends the current sample to the history on each tick, drops the oldest entries beyond
 * the control's width and repaints.
 */
using CambienceEcology;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Timers;

namespace ToolAssembly.Controls
{
    /// <summary>A bar-graph that displays a bar representing value over time.</summary>
    public class HistoryBar : UserControl
    {
        /// <summary>
        /// One timer serves all instances, at 100 ms unless changed; SampleRate on any instance
        /// changes it for all of them.
        /// </summary>
        private static System.Timers.Timer tmrUpdate;

        static HistoryBar()
        {
            tmrUpdate = new System.Timers.Timer(100);
            tmrUpdate.Enabled = false;
        }

        private ArrayList alData = new ArrayList();

        private ScaledValue curdata = null;
        private bool fresh = true;

        private Color linecol = Color.Lime;
        private Color zerocol = Color.Green;

        private System.ComponentModel.Container components = null;

        public HistoryBar()
            : base()
        {
            InitializeComponent();

            this.SetStyle(ControlStyles.ContainerControl, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);

            // The first instance created becomes the timer's synchronizing object, so every
            // Elapsed handler runs on that control's thread.
            if (tmrUpdate.SynchronizingObject == null)
            {
                tmrUpdate.SynchronizingObject = this;
            }
            // Every instance subscribes, so one tick advances all history bars at once.
            tmrUpdate.Elapsed += new ElapsedEventHandler(tmrUpdate_Elapsed);
            if (!tmrUpdate.Enabled)
            {
                tmrUpdate.Enabled = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                tmrUpdate.Elapsed -= new ElapsedEventHandler(tmrUpdate_Elapsed);
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.BackColor = System.Drawing.Color.Black;
            this.Name = "HistoryBar";
            this.Size = new System.Drawing.Size(150, 24);
            this.Paint += new PaintEventHandler(HistoryBar_Paint);
        }

        public ScaledValue Sample
        {
            get { return this.curdata; }
            // The first write after a tick replaces the sample. Later writes average the stored
            // value with the new one, rescaled into the stored sample's bounds, so newer writes
            // weigh more: 0.2 then 0.6 gives 0.4, and a further 0.8 gives 0.6. The average is
            // written into the stored sample object itself.
            set
            {
                if (fresh)
                {
                    curdata = value;
                    fresh = false;
                    return;
                }
                else if (this.curdata == null)
                {
                    this.curdata = value;
                    return;
                }
                this.curdata.Value = (this.curdata.Value + value.Rescale(this.curdata.Minimum, this.curdata.Maximum)) / 2;
            }
        }

        /// <summary>
        /// One sample per pixel column, so the history holds at most Width entries.
        /// </summary>
        public int HistoryCount
        {
            get { return this.Width; }
        }

        public Color LineColor
        {
            get { return this.linecol; }
            set { this.linecol = value; this.Refresh(); }
        }

        public Color ZeroColor
        {
            get { return this.zerocol; }
            set { this.zerocol = value; this.Refresh(); }
        }

        public double SampleRate
        {
            get { return tmrUpdate.Interval; }
            set { tmrUpdate.Interval = value; }
        }

        /// <summary>
        /// Column i gets the zero line at the sample's origin height and then a segment from the
        /// previous sample. When the predecessor is missing or null, it gets a one-pixel dot in the
        /// zero colour instead. Null samples are skipped, which leaves gaps.
        /// </summary>
        private void HistoryBar_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            for (int i = 0; i < this.alData.Count; i++)
            {
                if (this.alData[i] == null) { continue; }
                ScaledValue zero = new ScaledValue((ScaledValue)this.alData[i]);
                zero.Value = zero.Origin;
                g.DrawLine(new Pen(zerocol, 1.0f),
                    i - 1, this.Height - zero.Rescale(1, this.Height - 1),
                    i,
                    this.Height - zero.Rescale(1, this.Height - 1));
                if (i > 0 && this.alData[i - 1] != null)
                {
                    Point a = new Point(i - 1, this.Height -
                        ((ScaledValue)this.alData[i - 1]).Rescale(1, this.Height - 1));
                    Point b = new Point(i, this.Height -
                        ((ScaledValue)this.alData[i]).Rescale(1, this.Height - 1));
                    g.DrawLine(new Pen(this.linecol, 1.0f), a, b);
                }
                else
                {
                    Point a = new Point(i,
                        this.Height - ((ScaledValue)this.alData[i]).Rescale(1, this.Height - 1));
                    g.DrawLine(new Pen(this.zerocol, 1.0f),
                        a.X, a.Y,
                        a.X + 1, a.Y);
                }
            }

        }

        /// <summary>
        /// Appends the current sample even when it is null or unchanged since the last tick, then
        /// marks it so the next write replaces it. Trimming from the front keeps the newest sample
        /// rightmost.
        /// </summary>
        private void tmrUpdate_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.alData.Add(this.curdata);
            this.fresh = true;

            while (this.alData.Count > this.HistoryCount)
            {
                this.alData.RemoveAt(0);
            }
            this.Refresh();
        }
    }
}
