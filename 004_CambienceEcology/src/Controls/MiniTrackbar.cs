/*
 * Draws a small horizontal track with a triangular thumb marking a threshold, and lets the left
 * mouse button move it. The threshold and its bounds live in one ScaledValue. A second
 * ScaledValue, hrange, relates pixel positions to that range in both directions. Painting rescales
 * the threshold into hrange's bounds to place the thumb, and mouse handling rescales the pointer X
 * back into the threshold's bounds. Changing Threshold snaps it, repaints at once and raises
 * ThresholdChanged.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CambienceEcology.Controls
{
	public partial class MiniTrackbar : System.Windows.Forms.UserControl
	{
		private Pen trackpen = new Pen(SystemColors.Control, 1f);

		private ScaledValue data = new ScaledValue();
		private ScaledValue hrange = new ScaledValue();

		private Rectangle clickrect = new Rectangle();
		private int decimalsnap = -1;

		private System.ComponentModel.Container components = null;

		#region Threadsafe update to event handlers
		private readonly object ThresholdChangedEvent	= new object();
		#region Threshold Changed event handlers
		public event EventHandler ThresholdChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { Events.AddHandler(ThresholdChangedEvent, value); }
			
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { Events.RemoveHandler(ThresholdChangedEvent, value); }
		}
		#endregion
		#endregion

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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

		public MiniTrackbar() : base()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "MiniTrackbar";
			this.Size = new System.Drawing.Size(184, 8);
			base.Resize += new System.EventHandler(this.MiniTrackbar_Resize);
			base.SizeChanged += new System.EventHandler(this.MiniTrackbar_Resize);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MiniTrackbar_Paint);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MagnitudeBar_MouseMove);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MagnitudeBar_MouseDown);
		}
		#endregion

		public double Threshold
		{
			get
			{
				return data.Value;
			}
			set
			{
				// The equality test sees the unrounded input, so a value that snaps to the current
				// threshold still repaints and raises the event.
				if(value == data.Value)
					return;

				if(decimalsnap >= 0)
					data.Value = Math.Round(value, decimalsnap);
				else
					data.Value = value;
				// Refresh repaints synchronously, so the thumb follows a drag without waiting for
				// queued paint messages.
				Refresh();

				if(Events != null)
				{
					EventHandler threshChangedHandler = (EventHandler) Events[ThresholdChangedEvent];
					if(threshChangedHandler != null)
						threshChangedHandler(this, new EventArgs());
				}
			}
		}
		public ScaledValue ScaleData
		{
			get
			{
				return new ScaledValue(data);
			}
			set
			{
				// Replaces threshold and bounds without raising ThresholdChanged.
				data = new ScaledValue(value);				
				Refresh();
			}
		}
		public int DecimalSnap
		{
			get
			{
				return decimalsnap;
			}
			set
			{
				decimalsnap = value;
				// Rounds the current threshold at once, without repainting or raising
				// ThresholdChanged. Math.Round rounds halves to even.
				if(decimalsnap >= 0)
					data.Value = Math.Round(data.Value, decimalsnap);					
			}
		}

		private void MagnitudeBar_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Only a left press inside clickrect moves the thumb; after that, moves while the
			// mouse is captured keep updating it.
			if(clickrect.Contains(new Point(e.X, e.Y)))
				if(e.Button == MouseButtons.Left)
					Threshold = hrange.Rescale(e.X, data.Minimum, data.Maximum);
		}

		private void MagnitudeBar_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(this.Capture)
				if(e.Button == MouseButtons.Left)
					Threshold = hrange.Rescale(e.X, data.Minimum, data.Maximum);
		}

		private void MiniTrackbar_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			int height = this.Height / 2;
			// Three stacked lines give an inset track: Control colour at mid height, a dark line
			// above and a light one below. The outer two are pulled in one more pixel at each end.
			g.DrawLine(trackpen, 5, height, this.Width - 5, height);
			g.DrawLine(new Pen(SystemColors.ControlLight, 1f), 6, height + 1, this.Width - 6, height + 1);
			g.DrawLine(new Pen(SystemColors.ControlDarkDark, 1f), 6, height - 1, this.Width - 6, height - 1);
			
			// The thumb's apex sits 4 px above the track row and its 8 px base 4 px below. With
			// the default height 8 the row is 4, so the thumb spans rows 0 to 8, and a short white
			// line highlights its left edge.
			int thresh = (int)data.Rescale(hrange.Minimum, hrange.Maximum);
			Point[] points;
			points = new Point[3];
			points[0] = new Point(thresh - 4, height + 4);
			points[1] = new Point(thresh, height - 4);
			points[2] = new Point(thresh + 4, height + 4);

			g.FillPolygon(Brushes.Black, points);
			g.DrawLine(Pens.White, thresh - 2, height + 2, thresh - 1, height - 1);
		}
	}
}
