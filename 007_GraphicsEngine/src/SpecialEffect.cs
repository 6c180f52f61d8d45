/*
 * Base class for timed effects that a cEffectsEngine draws. All times are in the engine's
 * TimeIndex units, and Elapsed is the engine time minus StartTime. The position drifts by
 * Velocity×Elapsed. Loop handling restarts the clock each period, while non-looping subclasses set
 * Finished once Duration has passed.
 */
using System;
using System.Drawing;

namespace GraphicsEngine
{
	public abstract partial class SpecialEffect
	{
		/// <summary>
		/// Assigning Parent sets StartTime to the engine's current TimeIndex, so the effect starts
		/// at that moment.
		/// </summary>
		protected cEffectsEngine parent;
		protected double dStarttime;
		protected double dDuration;
		protected Color primColor;
		protected Color secColor;
		protected int nDrawWidth;
		protected Point pLocation;
		protected bool isLoop;
		protected bool isVisible;
		protected PointF velocity;
		protected bool isFinished;

		public virtual void Draw() { HandleLoop(); }

		//---Accessors/Mutators---

		public cEffectsEngine Parent { get { return parent; } set { parent=value; StartTime=parent.TimeIndex; } }

		//---Utilities---

		protected double GetProportion(int percent)
		{
			// For example, a Duration of 2 with 25 percent gives 0.5.
			return (Duration*percent)/100;
		}

		public void HandleLoop()
		{
			// Moves StartTime forward by one period only; with a start of 0, a duration of 1 and a
			// time of 1.2, the start becomes 1 and Elapsed becomes 0.2.
			if (isLoop && (parent.TimeIndex-StartTime > Duration)) StartTime+=Duration;
		}

		//---Properties---

		public double StartTime { get { return dStarttime; } set { dStarttime=value; } }
		public double Duration { get { return dDuration; } set { dDuration=value; } }
		/// <summary>
		/// Setting EndTime keeps the start and changes the duration.
		/// </summary>
		public double EndTime { get { return dStarttime+dDuration; } set { dDuration=value-dStarttime; } }
		public double Elapsed { get { return parent.TimeIndex-dStarttime; } }

		public Color PrimaryColor { get { return primColor; } set { primColor=value; } }
		public Color SecondaryColor { get { return secColor; } set { secColor=value; } }

		public Point Location { get { return pLocation; } set { pLocation=value; } }
		public int StartX { get { return pLocation.X; } set { pLocation.X=value; } }
		public int StartY { get { return pLocation.Y; } set { pLocation.Y=value; } }
		/// <summary>
		/// With an X location of 10, a velocity of 20 and an elapsed time of 0.5, X is 20. The cast
		/// truncates toward zero.
		/// </summary>
		public int X { get { return pLocation.X + (int)(velocity.X*Elapsed); } }
		public int Y { get { return pLocation.Y + (int)(velocity.Y*Elapsed); } }
		public PointF Velocity { get { return velocity; } set { velocity=value; } }
		public float XVelocity { get { return velocity.X; } set { velocity.X=value; } }
		public float YVelocity { get { return velocity.Y; } set { velocity.Y=value; } }

		public bool Loop { get { return isLoop; } set { isLoop=value; } }
		public bool Visible { get { return isVisible; } set { isVisible=value; } }

		public int LineThickness { get { return nDrawWidth; } set { nDrawWidth=value; } }

		public bool Finished { get { return isFinished; } set { isFinished=value; } }

		public static Color MixColor(Color col1, Color col2)
		{
			// Adds the channels and saturates at 255; for example, (200,100,0) plus (100,100,0)
			// gives (255,200,0). The result is opaque.
			int r=Math.Min(col1.R+col2.R, 255);
			int g=Math.Min(col1.G+col2.G, 255);
			int b=Math.Min(col1.B+col2.B, 255);

			return Color.FromArgb(r,g,b);
		}

		public static Color BlendColor(Color col1, Color col2, double weight)
		{
			weight = Math.Max(0, Math.Min(1, weight));

			// A weight of 0 gives col1 and 1 gives col2. Black blended with white at 0.5 gives 127
			// per channel, because 127.5 is truncated.
			int r=(int)((1-weight)*col1.R + weight*col2.R);
			int g=(int)((1-weight)*col1.G + weight*col2.G);
			int b=(int)((1-weight)*col1.B + weight*col2.B);

			return Color.FromArgb(r,g,b);
		}
	}
}
