/*
 * Draws an editable trapezoid-shaped curve over a unit square and lets the user reshape it by
 * dragging. Four ascending limits on the X axis split 0..1 into a low flat part, a rising ramp, a
 * high flat part, a falling ramp and a second low flat part. Two levels set the heights and two
 * degrees bend the ramps. FunctionValue evaluates the curve, and UpdateClickBounds turns limits
 * and levels into the pixel positions and grab strips that painting and hit testing both read, so
 * every setter that moves a limit or level reruns it. A drag starts on MouseDown, updates on each
 * MouseMove while the left button is held (raising BoundaryChanged or LevelChanged), and ends on
 * MouseUp.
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
    public partial class CycleGraph : UserControl
    {
        /// <summary>
        /// Value space of the curve, built as 0 to 1; SetBoundary and SetLevel clamp every limit
        /// and level into it.
        /// </summary>
        private ScaledValue range;
        /// <summary>
        /// Horizontal pixel span, from 2 to Width − 4; replaced on every resize.
        /// </summary>
        private ScaledValue hrange;
        /// <summary>
        /// Vertical pixel span, from 2 to Height − 4; replaced on every resize.
        /// </summary>
        private ScaledValue vrange;
        /// <summary>
        /// Optional source whose position is marked on the graph and fed through the curve for
        /// Output; while null, neither the marker nor Output exists.
        /// </summary>
        private ScaledValue input;
        /// <summary>
        /// X breakpoints in 0..1, kept ascending by SetBoundary: outside limit[0]..limit[3] the
        /// curve is at level[0], and between limit[1] and limit[2] it is at level[1].
        /// </summary>
        private double[] limit = new double[4] { 0.2, 0.4, 0.6, 0.8 };
        /// <summary>
        /// level[0] is the outer height and level[1] the middle height; nothing forces level[0]
        /// below level[1].
        /// </summary>
        private double[] level = new double[2] { 0.0, 1.0 };
        /// <summary>
        /// Bending of the rising ramp (index 0) and the falling ramp (index 1), clamped to 0.1..15
        /// by SetDegree; a value of 1 gives a straight ramp.
        /// </summary>
        private double[] degree = new double[2] { 1.0, 1.0 };
        /// <summary>
        /// Pixel X of each limit and pixel Y of each level, cached by UpdateClickBounds for
        /// painting and hit tests.
        /// </summary>
        private int[] drawlimit = new int[4];
        private int[] drawlevel = new int[2];
        /// <summary>
        /// Kind and index of the handle the current drag moves; read only while isdragging is true.
        /// </summary>
        private CycleGraphDragType drag;
        private int dragindex;
        private bool isdragging = false;
        /// <summary>
        /// Hit rectangles: a 5-pixel-wide vertical strip per limit and a 5-pixel-tall horizontal
        /// strip per level.
        /// </summary>
        private Rectangle[] draglimit = new Rectangle[4];
        private Rectangle[] draglevel = new Rectangle[2];
        private System.ComponentModel.Container components = null;

        public CycleGraph()
            : base()
        {
            InitializeComponent();
            this.BackColor = Color.White;
            this.Name = "CycleGraph";
            // The pixel spans use the size set by InitializeComponent, and they must exist before
            // UpdateClickBounds reads them; calling it here gives the strips positions before the
            // first mouse event.
            this.range = new ScaledValue(null, 0.0, 1.0, 0.0, 0.0);
            this.hrange = new ScaledValue(null, 2.0, (double)(this.Width - 4), (double)(this.Width - 4), 0.0);
            this.vrange = new ScaledValue(null, 2.0, (double)(this.Height - 4), (double)(this.Height - 4), 0.0);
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
            this.Name = "CycleGraph";
            this.Size = new System.Drawing.Size(152, 36);
            this.MouseUp += new MouseEventHandler(ThresholdGraph_MouseUp);
            this.Paint += new PaintEventHandler(ThresholdGraph_Paint);
            this.MouseMove += new MouseEventHandler(ThresholdGraph_MouseMove);
            this.MouseDown += new MouseEventHandler(ThresholdGraph_MouseDown);
        }

        /// <summary>
        /// Maps x in 0..1 to a height. On each ramp, x becomes y in −1..1 around the ramp's middle,
        /// is bent as sign(y)·|y|^(1/degree), shifted to 0..2 and scaled by half the level
        /// difference. Example with limits 0.2, 0.4, 0.6, 0.8 and levels 0 and 1: x = 0.35 gives y
        /// = (0.35 − 0.2 − 0.1) / 0.1 = 0.5, so the result is 1.5 · 0.5 = 0.75 at degree 1, or
        /// (0.707 + 1) · 0.5 ≈ 0.854 at degree 2.
        /// </summary>
        public double FunctionValue(double x)
        {
            // x exactly on limit[0] or limit[3] counts as the low flat part.
            if (x <= limit[0] || x >= limit[3])
            {
                return level[0];
            }
            if (x >= limit[1] && x <= limit[2])
            {
                // top level
                return level[1];
            }
            else if (x > limit[0] && x < limit[1])
            {
                // up from bottom level
                double lmin = level[1] - level[0];
                double lrng = limit[1] - limit[0];
                double y = (x - limit[0] - lrng / 2) / (lrng / 2);
                return (Math.Sign(y) * Math.Pow(Math.Abs(y), 1 / degree[0]) + 1) * (lmin / 2) + level[0];
            }
            else if (x > limit[2] && x < limit[3])
            {
                // down to bottom level
                double lmin = level[0] - level[1];
                // Same form as the rising ramp, with the level difference negated and level[1] as
                // the base. With the example limits, x = 0.7 gives y = 0 and so 1 · (−0.5) + 1 =
                // 0.5; y reaches 1 at limit[3], which lands on level[0].
                double lrng = limit[3] - limit[2];
                double y = (x - limit[2] - lrng / 2) / (lrng / 2);
                return (Math.Sign(y) * Math.Pow(Math.Abs(y), 1 / degree[1]) + 1) * (lmin / 2) + level[1];
            }
            else
            {
                // Reached only when every comparison fails, as for a NaN x, because ascending
                // limits cover every other real x.
                throw new Exception("Function X-value out of range.");
            }
        }

        /// <summary>
        /// Maps a 0..1 value onto the Input's minimum..maximum span through range.Rescale; without
        /// an Input, x comes back unchanged.
        /// </summary>
        public double GetScaleValueOf(double x)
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
        /// Clamps the new value between its neighbouring limits (or a range end for indices 0 and
        /// 3), so limits stay ascending. For example, SetBoundary(1, 0.7) with limits 0.2, 0.4,
        /// 0.6, 0.8 stores 0.6. Indices outside 0..3 throw IndexOutOfRangeException when a
        /// neighbour or the slot is read. No event is raised here; only a drag raises one.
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
            else if (index == 3)
            {
                lo = limit[2];
                hi = range.Maximum;
            }
            else
            {
                lo = limit[index - 1];
                hi = limit[index + 1];
            }
            limit[index] = Math.Min(Math.Max(newvalue, lo), hi);
            // UpdateClickBounds must also run so the cached pixels and grab strips match the new
            // limit when the queued repaint happens.
            this.Invalidate();
            UpdateClickBounds();
        }

        public double GetLevel(int index)
        {
            return level[index];
        }

        /// <summary>
        /// Clamps only to the range; the two levels are not ordered, and when level[0] exceeds
        /// level[1] FunctionValue simply gives the ramps the opposite slope. No event is raised.
        /// </summary>
        public void SetLevel(int index, double newvalue)
        {
            level[index] = Math.Min(Math.Max(newvalue, range.Minimum), range.Maximum);
            this.Invalidate();
            UpdateClickBounds();
        }

        public double GetDegree(int index)
        {
            return degree[index];
        }

        /// <summary>
        /// The clamp keeps the exponent 1/degree between about 0.067 and 10. No pixel position
        /// depends on degree, so UpdateClickBounds is not rerun.
        /// </summary>
        public void SetDegree(int index, double newvalue)
        {
            degree[index] = Math.Min(Math.Max(newvalue, 0.1), 15.0);
            this.Invalidate();
        }

        /// <summary>
        /// Write-only; setting it queues a repaint so the marker follows the new source.
        /// </summary>
        public ScaledValue Input
        {
            set
            {
                input = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Builds a new value on the range, set to 1 minus the curve height at the input's
        /// position; a height of 0.75 gives 0.25. Returns null when no Input is set.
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
        /// Draws light-gray guides at each limit, the three flat parts at the cached level heights,
        /// then both ramps, then the input marker.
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
            g.DrawLine(pen, drawlimit[1], drawlevel[1], drawlimit[2], drawlevel[1]);
            g.DrawLine(pen, drawlimit[3], drawlevel[0], (int)this.hrange.Maximum, drawlevel[0]);

            // When both ends of the rising ramp fall on one pixel column, a single vertical step
            // joins the two levels in place of the per-pixel trace.
            if (drawlimit[0] == drawlimit[1])
            {
                g.DrawLine(pen, drawlimit[0], drawlevel[0], drawlimit[1], drawlevel[1]);
            }
            else
            {
                // Traces the ramp one column at a time: column X is mapped back into the range
                // with hrange.Rescale, evaluated by FunctionValue, mapped into vrange pixels and
                // joined to the next column.
                for (int i = drawlimit[0]; i <= drawlimit[1]; i++)
                {
                    g.DrawLine(pen,
                        i, (int)this.range.Rescale(this.FunctionValue(this.hrange.Rescale(i, this.range.Minimum, this.range.Maximum)), this.vrange.Minimum, this.vrange.Maximum),
                        i + 1, (int)this.range.Rescale(this.FunctionValue(this.hrange.Rescale(i + 1, this.range.Minimum, this.range.Maximum)), this.vrange.Minimum, this.vrange.Maximum));
                }
            }

            // Same handling for the falling ramp, from level[1] down to level[0].
            if (drawlimit[2] == drawlimit[3])
            {
                g.DrawLine(pen, drawlimit[2], drawlevel[1], drawlimit[3], drawlevel[0]);
            }
            else
            {
                for (int i = drawlimit[2]; i <= drawlimit[3]; i++)
                {
                    g.DrawLine(pen,
                        i, (int)this.range.Rescale(this.FunctionValue(this.hrange.Rescale(i, this.range.Minimum, this.range.Maximum)), this.vrange.Minimum, this.vrange.Maximum),
                        i + 1, (int)this.range.Rescale(this.FunctionValue(this.hrange.Rescale(i + 1, this.range.Minimum, this.range.Maximum)), this.vrange.Minimum, this.vrange.Maximum));
                }
            }

            // Marker: a blue vertical line at the input's X, a red horizontal line at the curve's
            // height there, and a 4-pixel purple circle where they cross.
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
            // Both spans are rebuilt before UpdateClickBounds, since it reads them.
            this.hrange = new ScaledValue(null, 2.0, (double)(this.Width - 4), (double)(this.Width - 4), 0.0);
            this.vrange = new ScaledValue(null, 2.0, (double)(this.Height - 4), (double)(this.Height - 4), 0.0);
            this.UpdateClickBounds();
            this.Invalidate();
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Places the limits and levels in pixels and the strips a drag can grab them by. The top
        /// level is grabbed between limit 1 and 2, the bottom one on the wider outer segment.
        /// </summary>
        private void UpdateClickBounds()
        {
            for (int i = 0; i < limit.Length; i++)
            {
                drawlimit[i] = (int)(hrange.Minimum + limit[i] * hrange.Range);
                // Each limit strip reaches 2 pixels either side of the limit and spans the full
                // plot height.
                draglimit[i] = new Rectangle(drawlimit[i] - 2, (int)vrange.Minimum, 5, (int)vrange.Range + 1);
            }
            for (int i = 0; i < level.Length; i++)
            {
                drawlevel[i] = (int)(vrange.Minimum + level[i] * vrange.Range);
            }
            // A tie puts the bottom level's strip on the left part.
            if (drawlimit[0] - (int)hrange.Minimum >= (int)hrange.Maximum - drawlimit[3])
            {
                draglevel[0] = new Rectangle((int)hrange.Minimum, drawlevel[0] - 2, drawlimit[0] - (int)hrange.Minimum, 5);
            }
            else
            {
                draglevel[0] = new Rectangle(drawlimit[3], drawlevel[0] - 2, (int)hrange.Maximum - drawlimit[3], 5);
            }
            // When limits 1 and 2 share a pixel, this strip has zero width, so the top level
            // cannot be grabbed until they separate.
            draglevel[1] = new Rectangle(drawlimit[1], drawlevel[1] - 2, drawlimit[2] - drawlimit[1], 5);
        }

        /// <summary>
        /// Without the left button, this only sets the cursor, testing level strips before limit
        /// strips so a level wins where they overlap. With the button held, a drag begun in
        /// MouseDown moves its handle on every move and raises the matching event each time.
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
                        case CycleGraphDragType.Boundary:
                            // Pointer X is clamped to the horizontal span and turned into a
                            // fraction with hrange.Offset and hrange.Range; SetBoundary then
                            // clamps it between the neighbouring limits.
                            this.SetBoundary(dragindex,
                                1.0 * (Math.Min(Math.Max(e.X, this.hrange.Minimum), this.hrange.Maximum) - this.hrange.Offset) / this.hrange.Range);
                            if (this.BoundaryChanged != null) { this.BoundaryChanged(); }
                            break;
                        case CycleGraphDragType.Level:
                            // Pointer Y is clamped to the vertical span and becomes 1 + (Y −
                            // vrange.Maximum) / vrange.Range, so Y at vrange.Maximum gives 1;
                            // SetLevel then clamps the result to the range.
                            this.SetLevel(dragindex,
                                1.0 - -1.0 * (Math.Min(Math.Max(e.Y, this.vrange.Minimum), this.vrange.Maximum) - this.vrange.Maximum) / this.vrange.Range);
                            if (this.LevelChanged != null) { this.LevelChanged(); }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Levels are scanned from index 1 down, so the top level wins where the two level strips
        /// overlap. Limits are tested only if no level strip was hit, and a press outside every
        /// strip starts no drag.
        /// </summary>
        private void ThresholdGraph_MouseDown(object sender, MouseEventArgs e)
        {
            Point p = new Point(e.X, e.Y);
            if (e.Button == MouseButtons.Left)
            {
                for (int i = draglevel.Length - 1; i > -1; i--)
                {
                    if (draglevel[i].Contains(p))
                    {
                        this.drag = CycleGraphDragType.Level;
                        this.dragindex = i;
                        this.isdragging = true;
                        return;
                    }
                }
                for (int i = 0; i < draglimit.Length; i++)
                {
                    if (draglimit[i].Contains(p))
                    {
                        this.drag = CycleGraphDragType.Boundary;
                        this.dragindex = i;
                        this.isdragging = true;
                        return;
                    }
                }
            }
        }

        private void ThresholdGraph_MouseUp(object sender, MouseEventArgs e)
        {
            // Any button release ends the drag; later moves with the left button held do nothing
            // until a new press hits a strip.
            this.isdragging = false;
        }

        /// <summary>
        /// Raised only during a mouse drag, after the new value is stored.
        /// </summary>
        public event CyclePropertyChangedHandler BoundaryChanged;
        public event CyclePropertyChangedHandler LevelChanged;
    }
}
