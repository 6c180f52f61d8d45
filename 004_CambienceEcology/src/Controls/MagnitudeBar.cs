/*
 * Draws a horizontal bar for a value within a minimum-to-maximum range and lets the user set that
 * value with the mouse. Range, origin and value live in one ScaledValue. Each setter that changes
 * them recomputes the bar alignment from where the origin sits, repaints and raises its own change
 * event. Painting turns the value into a pixel offset and draws from the left end, the right end
 * or the origin marker, depending on that alignment. Mouse clicks and drags map the pointer's X
 * back into the range, assign Value, and then raise Updated with the resulting scale data.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CambienceEcology.Controls
{
	public partial class MagnitudeBar : System.Windows.Forms.UserControl, IScaledValueVisualization
	{
		private ScaledValue data = new ScaledValue();
		/// <summary>
		/// Value restored by a right click; changing it raises DefaultChanged but does not repaint.
		/// </summary>
		private double defaultval;

		private string caption = "";

		private bool allowclick;
		/// <summary>
		/// Number of digits kept when a value is stored; a negative number leaves values unrounded.
		/// </summary>
		private int decimalsnap = -1;

		private RectangleF captionbounds;
		private Rectangle barbounds;
		private Rectangle clickbounds;

		private bool centerindicator;

		private bool hilightforebar;
		private bool hilightbackbar;
		private bool hilightcenterindicator;

		/// <summary>
		/// Set by UpdateAlignment: Near bars start at the left end, Far bars at the right end, and
		/// Center bars at the origin.
		/// </summary>
		private StringAlignment baralignment = StringAlignment.Near;
		private Color centerindicatorcolor = Color.Black;
		private Pen outerpen = new Pen(SystemColors.ControlDarkDark, 1f);
		private Pen disabledouterpen = new Pen(SystemColors.ControlDark, 1f);
		private Pen forepen = new Pen(Color.Blue, 2f);
		private Pen backpen = new Pen(Color.Black, 2f);

		private System.ComponentModel.Container components = null;

		#region UpdateHandler, Updated event
		/// <summary>
		/// Raised only from TriggerUpdate, so programmatic Value changes raise ValueChanged but not
		/// Updated.
		/// </summary>
		public event UpdateHandler	Updated;
		#endregion

		#region Threadsafe update to event handlers
		/// <summary>
		/// Keys into the control's Events list, with each custom event below storing its handlers
		/// under its own key. The Synchronized accessors lock on the instance while adding or
		/// removing.
		/// </summary>
		private readonly object UpdatedEvent			= new object();	
		private readonly object MinimumChangedEvent		= new object();	
		private readonly object MaximumChangedEvent		= new object();	
		private readonly object OriginChangedEvent		= new object();	
		private readonly object DefaultChangedEvent		= new object();	
		private readonly object ValueChangedEvent		= new object();
		#region Minimum/Maximum/Origin/Default/Value Changed event handlers
		public event EventHandler MinimumChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { Events.AddHandler(MinimumChangedEvent, value); }
			
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { Events.RemoveHandler(MinimumChangedEvent, value); }
			
		}
		public event EventHandler MaximumChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { Events.AddHandler(MaximumChangedEvent, value); }
			
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { Events.RemoveHandler(MaximumChangedEvent, value); }
		}
		public event EventHandler OriginChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { Events.AddHandler(OriginChangedEvent, value); }

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { Events.RemoveHandler(OriginChangedEvent, value); }
		}
		public event EventHandler DefaultChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { Events.AddHandler(DefaultChangedEvent, value); }

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { Events.RemoveHandler(DefaultChangedEvent, value); }
		}
		public event EventHandler ValueChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { Events.AddHandler(ValueChangedEvent, value); }
			
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { Events.RemoveHandler(ValueChangedEvent, value); }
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
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public MagnitudeBar() : base()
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
			this.Font = new Font("Microsoft Sans Serif", 6.75F);
			this.Name = "MagnitudeBar";
			this.Size = new System.Drawing.Size(184, 24);
			this.SizeChanged += new System.EventHandler(this.MagnitudeBar_SizeChanged);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MagnitudeBar_Paint);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MagnitudeBar_MouseMove);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MagnitudeBar_MouseDown);
		}
		#endregion

		public string Caption
		{
			get
			{
				return caption;
			}
			set
			{
				caption = value;
				this.Invalidate();
			}
		}

		public double Maximum
		{
			get
			{
				return data.Maximum;
			}
			set
			{
				// An equal value returns before any repaint or event, so reassigning the same
				// bound is silent.
				if(value == data.Maximum)
					return;

				data.Maximum = value;
				UpdateAlignment();
				this.Invalidate();

				if(Events != null)
				{
					EventHandler maxChangedHandler = (EventHandler) Events[MaximumChangedEvent];
					if(maxChangedHandler != null)
						maxChangedHandler(this, new EventArgs());
				}
			}
		}
		public double Minimum
		{
			get
			{
				return data.Minimum;
			}
			set
			{
				if(value == data.Minimum)
					return;

				data.Minimum = value;
				UpdateAlignment();
				this.Invalidate();

				if(Events != null)
				{
					EventHandler minChangedHandler = (EventHandler) Events[MinimumChangedEvent];
					if(minChangedHandler != null)
						minChangedHandler(this, new EventArgs());
				}
			}
		}
		public double Origin
		{
			get
			{
				return data.Origin;
			}
			set
			{
				if(value == data.Origin)
					return;

				data.Origin = value;
				UpdateAlignment();
				this.Invalidate();

				if(Events != null)
				{
					EventHandler oriChangedHandler = (EventHandler) Events[OriginChangedEvent];
					if(oriChangedHandler != null)
						oriChangedHandler(this, new EventArgs());
				}
			}
		}
		public double Value
		{
			get
			{
				return data.Value;
			}
			set
			{
				// The equality test sees the unrounded input. With DecimalSnap 1, assigning 0.34
				// while Value is 0.3 assigns 0.3 and still raises ValueChanged. Math.Round rounds
				// halves to even, so 0.25 snaps to 0.2.
				if(value == data.Value)
					return;
				
				if(decimalsnap >= 0)
					data.Value = Math.Round(value, decimalsnap);
				else
					data.Value = value;

				UpdateAlignment();
				this.Invalidate();

				if(Events != null)
				{
					EventHandler valChangedHandler = (EventHandler) Events[ValueChangedEvent];
					if(valChangedHandler != null)
						valChangedHandler(this, new EventArgs());
				}
			}
		}
		public double Default
		{
			get
			{
				return defaultval;
			}
			set
			{
				if(value == defaultval)
					return;

				defaultval = value;

				if(Events != null)
				{
					EventHandler defChangedHandler = (EventHandler) Events[DefaultChangedEvent];
					if(defChangedHandler != null)
						defChangedHandler(this, new EventArgs());
				}
			}
		}

		public Color BarForeColor
		{
			get
			{
				return forepen.Color;
			}
			set
			{
				forepen.Color = value;
				this.Invalidate();
			}
		}
		public Color BarBackColor
		{
			get
			{
				return backpen.Color;
			}
			set
			{
				backpen.Color = value;
				this.Invalidate();
			}
		}
		public Color CenterIndicatorColor
		{
			get
			{
				return centerindicatorcolor;
			}
			set
			{
				centerindicatorcolor = value;
				this.Invalidate();
			}
		}
		public bool CenterIndicator
		{
			get
			{
				return centerindicator;
			}
			set
			{
				centerindicator = value;
				this.Invalidate();
			}
		}

		public bool HilightForeBar
		{
			get
			{
				return hilightforebar;
			}
			set
			{
				hilightforebar = value;
				this.Invalidate();
			}
		}
		public bool HilightBackBar
		{
			get
			{
				return hilightbackbar;
			}
			set
			{
				hilightbackbar = value;
				this.Invalidate();
			}
		}
		public bool HilightCenterIndicator
		{
			get
			{
				return hilightcenterindicator;
			}
			set
			{
				hilightcenterindicator = value;
				this.Invalidate();
			}
		}

		private System.Drawing.StringAlignment BarAlignment
		{
			get
			{
				return baralignment;
			}
			set
			{
				baralignment = value;
				this.Invalidate();
			}
		}

		public bool AllowClick
		{
			get
			{
				return allowclick;
			}
			set
			{
				allowclick = value;
			}
		}

		public ScaledValue ScaleData
		{
			get
			{
				return new ScaledValue(data);
			}
			// Replaces range, origin and value in one step without raising any of the change
			// events.
			set
			{
				data = new ScaledValue(value);

				UpdateAlignment();
				this.Invalidate();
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
				// Rounds the stored value at once, without repainting or raising ValueChanged.
				decimalsnap = value;
				if(decimalsnap >= 0)
					data.Value = Math.Round(data.Value, decimalsnap);					
			}
		}

		public void SetBar(double max, double min, double origin, double defaultval, double curval)
		{
			// Each part is assigned through its public setter, so each raises its own event and
			// alignment is recomputed after every step. Handlers of the earlier events see the
			// later parts still at their old values.
			this.Maximum = max;
			this.Minimum = min;
			Origin = origin;
			Default = defaultval;
			Value = curval;
		}

		public void TriggerUpdate()
		{
			if(Updated != null)
				Updated(this, new ScaledValue(ScaleData));
		}

		private void MagnitudeBar_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			// The outer track runs from 5 px inside the bar bounds to 5 px from the right edge.
			// The value bar runs from 7 px in to 7 px from the right, on the row 5 px below the
			// bar bounds' top.
			Point start = new Point(barbounds.Left + 5,barbounds.Top + 5);
			Point end = new Point(this.Width - 5,start.Y);
			Point barstart = new Point(barbounds.Left + 7, start.Y);
			Point barend = new Point(this.Width - 7, start.Y);

			// Pixel length for Value minus Minimum across the value bar, truncated to int. With a
			// 184-wide control and bar bounds at x 0, the bar spans 7 to 177, so Minimum 0,
			// Maximum 10 and Value 5 give 85.
			int centervaldist = (int)((data.Value - data.Minimum) * (barend.X - barstart.X) / (data.Maximum - data.Minimum));
			int barstartval = 0;
			int barendval = 0;
			int centervalpos = 0;

			try
			{
				if(this.Enabled)
				{
					g.DrawString(caption, this.Font, new SolidBrush(this.ForeColor), captionbounds);
					g.DrawLine(outerpen, start, end);
				}
				else
				{
					g.DrawString(caption, this.Font, new SolidBrush(SystemColors.GrayText), captionbounds);
					g.DrawLine(disabledouterpen, start, end);
					// A disabled bar shows only the grey caption and the track.
					return;
				}

				g.DrawLine(SystemPens.ControlDarkDark, start.X, barstart.Y + 4, end.X, barstart.Y + 4);

				g.DrawLine(backpen, barstart, barend);
				if(hilightbackbar)
					g.DrawLine(Pens.White, barstart.X, barstart.Y - 1, barend.X, barend.Y - 1);

				switch(baralignment)
				{
					case StringAlignment.Near:
						barstartval = barstart.X;
						barendval = barstart.X + centervaldist;
						centervalpos = barendval;
						break;
					case StringAlignment.Far:
						barstartval = barend.X - centervaldist;
						barendval = barend.X;
						centervalpos = barstartval;
						break;
					case StringAlignment.Center:
						// The origin marker's x uses the same scale. With Minimum -10, Maximum 10
						// and Origin 0 on the 170 px span it lands at 92; Value 5 gives an offset
						// of 127, so the bar runs from 92 to 134 with the indicator at 134.
						centervalpos = (int)(barstart.X + (data.Origin - data.Minimum) * (barend.X - barstart.X) / (data.Maximum - data.Minimum));
						g.DrawLine(Pens.Black, centervalpos, barstart.Y - 4, centervalpos, barstart.Y + 4);

						// The bar always runs from the lesser to the greater x; a value equal to
						// the origin draws a zero-length bar at the marker.
						if(data.Value > data.Origin)
						{
							barstartval = centervalpos;
							barendval = barstart.X + centervaldist;
							centervalpos = barendval;
						}
						else if(data.Value < data.Origin)
						{
							barstartval = barstart.X + centervaldist;
							barendval = centervalpos;
							centervalpos = barstartval;
						}
						else
						{
							barstartval = centervalpos;
							barendval = centervalpos;
						}
						break;
				}
				g.DrawLine(forepen, barstartval, barstart.Y, barendval, barstart.Y);
				if(hilightforebar)
					g.DrawLine(Pens.White, barstartval, barstart.Y - 1, barendval, barstart.Y - 1);

				// Because && binds before ||, the dot is drawn for every Near or Far bar, but for
				// a Center bar only when Minimum is below Origin.
				if(centerindicator)
					if(baralignment == StringAlignment.Center && data.Minimum < data.Origin ||
						baralignment != StringAlignment.Center)
				{
					g.FillEllipse(new SolidBrush(centerindicatorcolor), centervalpos - 4, barstart.Y - 4, 8, 8);
					if(hilightcenterindicator)
						g.FillEllipse(Brushes.White, centervalpos - 3, barstart.Y - 3, 3, 3);
				}
			}
			catch(Exception ex)
			{
				// Exceptions raised while drawing are written to the console, and the rest of the
				// frame is skipped.
				Console.WriteLine(ex.Message);
			}
		}

		private void UpdateAlignment()
		{
			// Minimum is tested before Maximum, so when Origin equals both the bar is Near.
			if(data.Origin == data.Minimum)
			{
				BarAlignment = StringAlignment.Near;
				return;
			}

			if(data.Origin == data.Maximum)
			{
				BarAlignment = StringAlignment.Far;
				return;
			}

			BarAlignment = StringAlignment.Center;
		}

		private void MagnitudeBar_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				// Clicks count only when AllowClick is set and the pointer is inside the bar
				// bounds.
				if(!allowclick)
					return;

				if(barbounds.Contains(new Point(e.X, e.Y)))
				{
					if(e.Button == MouseButtons.Left)
					{
						// Builds a ScaledValue from the click bounds' edges and the pointer X,
						// then rescales it into Minimum to Maximum. The Value setter applies
						// DecimalSnap afterwards.
						ScaledValue v = new ScaledValue(null, clickbounds.Left, clickbounds.Right, 0d, e.X);
						this.Value = v.Rescale(this.Minimum, this.Maximum);
						TriggerUpdate();
					}
					if(e.Button == MouseButtons.Right)
					{
						// A right click restores Default and reports it through Updated, just as a
						// drag does.
						this.Value = defaultval;
						TriggerUpdate();
					}
				}
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		private void MagnitudeBar_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				if(allowclick)
					if(this.Capture)
						if(e.Button == MouseButtons.Left)
						{
							ScaledValue v = new ScaledValue(null, clickbounds.Left, clickbounds.Right, 0d, e.X);
							this.Value = v.Rescale(this.Minimum, this.Maximum);
							TriggerUpdate();
						}
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}
	}
}
