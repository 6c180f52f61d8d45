/*
 * Draws an editable step curve over a unit square: left of the first limit it sits at a bottom
 * level, right of the second at a top level, and a bendable ramp joins them. The user drags limits
 * sideways and levels up or down. FunctionValue evaluates the curve, and UpdateClickBounds caches
 * the pixel positions and grab strips that painting and hit testing read, so each setter reruns
 * it. A drag starts on MouseDown, updates on each MouseMove while the left button is held (raising
 * BoundaryChanged or LevelChanged), and ends on MouseUp.
 */
using CambienceAssembly;
using CambienceEcology;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Timers;
using System.Windows.Forms;

namespace ToolAssembly.Controls
{
    public partial class ThresholdGraph : UserControl
    {
        /// <summary>
        /// Value space of the curve, built as 0 to 1; limits and levels are clamped into it.
        /// </summary>
        private ScaledValue range;
        /// <summary>
        /// Pixel spans from 2 to Width − 4 and Height − 4, replaced on every resize.
        /// </summary>
        private ScaledValue hrange;
        private ScaledValue vrange;
        /// <summary>
        /// Optional source marked on the graph and fed through the curve for Output; while null,
        /// neither exists.
        /// </summary>
        private ScaledValue input;
        /// <summary>
        /// Ramp start and end in 0..1, kept ordered by SetBoundary.
        /// </summary>
        private double[] limit = new double[2] { 0.25, 0.75 };
        /// <summary>
        /// level[0] is the height left of limit[0], level[1] the height right of limit[1]; their
        /// order is not enforced.
        /// </summary>
        private double[] level = new double[2] { 0.0, 1.0 };
        /// <summary>
        /// Ramp bending, clamped to 0.1..15; a value of 1 gives a straight ramp.
        /// </summary>
        private double degree = 1.0;
        /// <summary>
        /// Pixel X of each limit and pixel Y of each level, cached by UpdateClickBounds.
        /// </summary>
        private int[] drawlimit = new int[2];
        private int[] drawlevel = new int[2];
        /// <summary>
        /// Kind and index of the handle being dragged; read only while isdragging is true.
        /// </summary>
        private ThresholdGraphDragType drag;
        private int dragindex;
        private bool isdragging = false;
        /// <summary>
        /// 5-pixel-wide vertical strips for the limits and 5-pixel-tall horizontal strips for the
        /// levels.
        /// </summary>
        private Rectangle[] draglimit = new Rectangle[2];
        private Rectangle[] draglevel = new Rectangle[2];
        private System.ComponentModel.Container components = null;

        public ThresholdGraph()
            : base()
        {
            InitializeComponent();
            this.BackColor = Color.White;
            this.Name = "ThresholdGraph";
            this.range = new ScaledValue(null, 0.0, 1.0, 0.0, 0.0);
            this.hrange = new ScaledValue(null, 2.0, (double)(this.Width - 4), (double)(this.Width - 4), 0.0);
            this.vrange = new ScaledValue(null, 2.0, (double)(this.Height - 4), (double)(this.Height - 4), 0.0);
            // Needs hrange and vrange already built, and gives the strips positions before the
            // first mouse event.
            this.UpdateClickBounds();
            this.SetStyle(ControlStyles.ContainerControl, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.BackColor = System.Drawing.Color.White;
            this.Name = "ThresholdGraph";
            this.Size = new System.Drawing.Size(152, 36);
            this.MouseUp += new MouseEventHandler(ThresholdGraph_MouseUp);
            this.Paint += new PaintEventHandler(ThresholdGraph_Paint);
            this.MouseMove += new MouseEventHandler(ThresholdGraph_MouseMove);
            this.MouseDown += new MouseEventHandler(ThresholdGraph_MouseDown);
        }

        /// <summary>
        /// Flat at level[0] up to and including limit[0], flat at level[1] from limit[1] on.
        /// Between them, x becomes y in −1..1 around the ramp's middle, bent as
        /// sign(y)·|y|^(1/degree) and scaled to the level difference. With limits 0.25 and 0.75 and
        /// levels 0 and 1, x = 0.625 gives y = (0.625 − 0.25 − 0.25) / 0.25 = 0.5, so 1.5 · 0.5 =
        /// 0.75 at degree 1, or (0.794 + 1) · 0.5 ≈ 0.897 at degree 3.
        /// </summary>
        public double FunctionValue(double x)
        {
            if (x <= limit[0])
            {
                // bottom level
                return level[0];
            }
            else if (x >= limit[1])
            {
                // top level
                return level[1];
            }
            else
            {
                // ramp up
                double lmin = level[1] - level[0];
                double lrng = limit[1] - limit[0];
                double y = (x - limit[0] - lrng / 2) / (lrng / 2);
                return (Math.Sign(y) * Math.Pow(Math.Abs(y), 1 / degree) + 1) * (lmin / 2) + level[0];
            }
        }

        /// <summary>
        /// Maps a 0..1 value onto the Input's minimum..maximum span; without an Input, x comes back
        /// unchanged.
        /// </summary>
        public double GetScaledValueOf(double x)
        {
            if (this.input == null)
            {
                return x;
            }
            else
            {
                return this.range.Rescale(x, this.input.Minimum, this.input.Maximum);
            }
        }

        public double GetBoundary(int index)
        {
            return limit[index];
        }

        /// <summary>
        /// Index 0 is clamped between the range minimum and limit[1]; any other index is clamped
        /// between limit[0] and the range maximum, and indices other than 0 and 1 throw
        /// IndexOutOfRangeException on the write. For example, SetBoundary(0, 0.9) with limits 0.25
        /// and 0.75 stores 0.75. No event is raised here.
        /// </summary>
        public void SetBoundary(int index, double newvalue)
        {
            double lo;
            double hi;
            if (index == 0)
            {
                lo = range.Minimum;
                hi = limit[1];
            }
            else
            {
                lo = limit[0];
                hi = range.Maximum;
            }
            limit[index] = Math.Min(Math.Max(newvalue, lo), hi);
            // UpdateClickBounds must also run so the cached pixels and strips match the new limit
            // before the queued repaint.
            this.Invalidate();
            UpdateClickBounds();
        }

        public double GetLevel(int index)
        {
            return level[index];
        }

        /// <summary>
        /// Clamped only to the range, so either level may end above the other, and the ramp then
        /// slopes down. No event is raised.
        /// </summary>
        public void SetLevel(int index, double newvalue)
        {
            level[index] = Math.Min(Math.Max(newvalue, range.Minimum), range.Maximum);
            this.Invalidate();
            UpdateClickBounds();
        }

        /// <summary>
        /// The setter repaints at once with Refresh; the pixel positions do not depend on degree.
        /// </summary>
        public double Degree
        {
            get { return degree; }
            set
            {
                degree = Math.Min(Math.Max(value, 0.1), 15.0);
                UpdateClickBounds();
                Refresh();
            }
        }

        /// <summary>
        /// Setting it repaints at once so the marker follows the new source.
        /// </summary>
        public ScaledValue Input
        {
            get { return this.input; }
            set { this.input = value; Refresh(); }
        }

        /// <summary>
        /// Builds a new value on the range, set to 1 minus the curve height at the input's
        /// position, so a height of 0.75 gives 0.25; null when no Input is set.
        /// </summary>
        public ScaledValue Output
        {
            get
            {
                if (this.input == null)
                {
                    return null;
                }
                return new ScaledValue(null, range.Minimum, range.Maximum, range.Origin,
                    1.0 - FunctionValue(input.Rescale(range.Minimum, range.Maximum)));
            }
        }

        /// <summary>
        /// Draws light-gray guides at both limits, the two flat parts at the cached level heights,
        /// then the ramp and the input marker.
        /// </summary>
        private void ThresholdGraph_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            Pen pen = new Pen(Brushes.Black, 1.0f);

            for (int i = 0; i < limit.Length; i++)
            {
                g.DrawLine(Pens.LightGray, drawlimit[i], (int)this.vrange.Minimum, drawlimit[i], (int)this.vrange.Maximum);
            }

            g.DrawLine(pen, (int)this.hrange.Minimum, drawlevel[0], drawlimit[0], drawlevel[0]);
            g.DrawLine(pen, drawlimit[1], drawlevel[1], (int)this.hrange.Maximum, drawlevel[1]);

            // If both limits land on one pixel column, a vertical step replaces the traced ramp.
            if (drawlimit[0] == drawlimit[1])
            {
                g.DrawLine(pen, drawlimit[0], drawlevel[0], drawlimit[1], drawlevel[1]);
            }
            else
            {
                // Each column X is mapped back into the range, evaluated by FunctionValue, mapped
                // into vrange pixels and joined to the next column.
                for (int i = drawlimit[0]; i <= drawlimit[1]; i++)
                {
                    g.DrawLine(pen,
                        i, (int)this.range.Rescale(this.FunctionValue(this.hrange.Rescale(i, this.range.Minimum, this.range.Maximum)), this.vrange.Minimum, this.vrange.Maximum),
                        i + 1, (int)this.range.Rescale(this.FunctionValue(this.hrange.Rescale(i + 1, this.range.Minimum, this.range.Maximum)), this.vrange.Minimum, this.vrange.Maximum));
                }
            }

            // Blue vertical line at the input's X, red horizontal line at the curve's height
            // there, and a purple circle where they cross.
            if (this.input != null)
            {
                Point inputfocus = new Point((int)this.input.Rescale(this.hrange.Minimum, this.hrange.Maximum), 0);
                inputfocus.Y = (int)this.range.Rescale(this.FunctionValue(this.input.Rescale(this.range.Minimum, this.range.Maximum)), this.vrange.Minimum, this.vrange.Maximum);
                g.DrawLine(Pens.Blue, new Point(inputfocus.X, (int)this.vrange.Minimum), new Point(inputfocus.X, (int)this.vrange.Maximum));
                g.DrawLine(Pens.Red, new Point((int)hrange.Minimum, inputfocus.Y), new Point((int)hrange.Maximum, inputfocus.Y));
                g.DrawEllipse(Pens.Purple, inputfocus.X - 2, inputfocus.Y - 2, 4, 4);
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // Both spans are rebuilt before UpdateClickBounds, which reads them.
            this.hrange = new ScaledValue(null, 2.0, (double)(this.Width - 4), (double)(this.Width - 4), 0.0);
            this.vrange = new ScaledValue(null, 2.0, (double)(this.Height - 4), (double)(this.Height - 4), 0.0);
            this.UpdateClickBounds();
            this.Invalidate();
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Places the limits and levels in pixels and the strips a drag can grab them by. The
        /// range is 0..1, so a value maps to min + value * range of the pixel span.
        /// </summary>
        private void UpdateClickBounds()
        {
            for (int i = 0; i < limit.Length; i++)
            {
                drawlimit[i] = (int)(hrange.Minimum + limit[i] * hrange.Range);
                draglimit[i] = new Rectangle(drawlimit[i] - 2, (int)vrange.Minimum, 5, (int)vrange.Range + 1);
            }
            for (int i = 0; i < level.Length; i++)
            {
                drawlevel[i] = (int)(vrange.Minimum + level[i] * vrange.Range);
            }
            // Each level is grabbed on its own flat part: the bottom one between the left edge and
            // limit[0], the top one between limit[1] and the right edge. A strip has zero width,
            // and cannot be hit, once its limit reaches that edge.
            draglevel[0] = new Rectangle((int)hrange.Minimum, drawlevel[0] - 2, drawlimit[0] - (int)hrange.Minimum, 5);
            draglevel[1] = new Rectangle(drawlimit[1], drawlevel[1] - 2, (int)hrange.Maximum - drawlimit[1], 5);
        }

        /// <summary>
        /// Without the left button, this only sets the cursor, and level strips take priority over
        /// limit strips. With the button held and a drag active, each move stores a new value and
        /// raises the matching event.
        /// </summary>
        private void ThresholdGraph_MouseMove(object sender, MouseEventArgs e)
        {
            Point p = new Point(e.X, e.Y);
            if (e.Button != MouseButtons.Left)
            {
                // not dragging
                for (int i = 0; i < draglevel.Length; i++)
                {
                    if (draglevel[i].Contains(p))
                    {
                        this.Cursor = Cursors.SizeNS;
                        return;
                    }
                }
                for (int i = 0; i < draglimit.Length; i++)
                {
                    if (draglimit[i].Contains(p))
                    {
                        this.Cursor = Cursors.SizeWE;
                        return;
                    }
                }
                this.Cursor = Cursors.Default;
            }
            else
            {
                // dragging!
                if (isdragging)
                {
                    switch (drag)
                    {
                        case ThresholdGraphDragType.Boundary:
                            // Pointer X is clamped to the horizontal span, turned into a fraction
                            // with hrange.Offset and hrange.Range, and clamped again by
                            // SetBoundary.
                            SetBoundary(dragindex,
                                1.0 * (Math.Min(Math.Max(e.X, hrange.Minimum), hrange.Maximum) - hrange.Offset) / hrange.Range);
                            if (BoundaryChanged != null) { BoundaryChanged(); }
                            break;
                        case ThresholdGraphDragType.Level:
                            // Pointer Y is clamped to the vertical span and becomes 1 + (Y −
                            // vrange.Maximum) / vrange.Range, so vrange.Maximum maps to 1;
                            // SetLevel clamps the result to the range.
                            SetLevel(dragindex,
                                1.0 - -1.0 * (Math.Min(Math.Max(e.Y, vrange.Minimum), vrange.Maximum) - vrange.Maximum) / vrange.Range);
                            if (LevelChanged != null) { LevelChanged(); }
                            break;
                    }
                }
            }
        }

        private void ThresholdGraph_MouseDown(object sender, MouseEventArgs e)
        {
            Point p = new Point(e.X, e.Y);
            if (e.Button == MouseButtons.Left)
            {
                // Scanning levels from index 1 down lets the top level win an overlap. Limits are
                // tested only after no level is hit, and a press outside every strip starts no
                // drag.
                for (int i = draglevel.Length - 1; i > -1; i--)
                {
                    if (draglevel[i].Contains(p))
                    {
                        this.drag = ThresholdGraphDragType.Level;
                        this.dragindex = i;
                        this.isdragging = true;
                        return;
                    }
                }
                for (int i = 0; i < draglimit.Length; i++)
                {
                    if (draglimit[i].Contains(p))
                    {
                        this.drag = ThresholdGraphDragType.Boundary;
                        this.dragindex = i;
                        this.isdragging = true;
                        return;
                    }
                }
            }
        }

        private void ThresholdGraph_MouseUp(object sender, MouseEventArgs e)
        {
            // Any button release ends the drag until a new press hits a strip.
            this.isdragging = false;
        }

        /// <summary>
        /// Raised only from a mouse drag, after the new value is stored.
        /// </summary>
        public event ThresholdPropertyChangedHandler LevelChanged;
        public event ThresholdPropertyChangedHandler BoundaryChanged;
    }
}
