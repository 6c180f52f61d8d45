/*
 * Draws a filled circle whose radius pulses with the cosine of elapsed time. A strong pulse in
 * PrimaryColor comes first, and a weaker one in SecondaryColor follows.
 */
using System;
using Microsoft.DirectX.DirectDraw;

namespace GraphicsEngine.Effects
{
	public class PulseDotEffect : SpecialEffect
	{
		int iMaxRadius=25;
		int iMinRadius=5;

		public PulseDotEffect(double newduration, bool newLoop) : base(newduration)
		{
			isLoop=newLoop;
		}

		public PulseDotEffect(double newduration, bool newLoop, System.Drawing.Point newlocation, System.Drawing.Size newrange) : base(newduration)
		{
			isLoop=newLoop;
			Location=newlocation;
			// The range's Width is the minimum radius and its Height is the maximum.
			iMinRadius=newrange.Width;
			iMaxRadius=newrange.Height;
		}

		public override void Draw()
		{
			base.Draw();
			if (Elapsed < 0) return;

			Surface surf=parent.DrawingSurface.Surface;

			int rad;
			System.Drawing.Color col;

			// The first phase lasts 25% of Duration, but never less than 0.065.
			if (Elapsed < Math.Max(GetProportion(25), 0.065))
			{
				// With a minimum of 5, a maximum of 25 and a duration of 1, the radius at elapsed
				// 0 is 20×0.75×1+5=20. At elapsed 0.5, cos gives −1, so the radius is below the
				// minimum.
				rad=(int)((iMaxRadius-iMinRadius)*(0.75)*Math.Cos(Elapsed*(2*Math.PI/Duration))) + iMinRadius;
				col=PrimaryColor;
			}
			else
			{
				rad=(int)((iMaxRadius-iMinRadius)*(0.25)*Math.Cos(Elapsed*(2*Math.PI/Duration))) + iMinRadius;
				col=SecondaryColor;
			}

			//Call client draw methods
			surf.DrawWidth=LineThickness;
			// The outline always uses SecondaryColor, whatever the phase.
			surf.ForeColor=SecondaryColor;
			surf.FillColor=col;
			surf.FillStyle=0;
			surf.DrawCircle(X, Y, rad);

			if (Elapsed > Duration)
				if (!isLoop) isFinished=true;
		}

		public int MaximumRadius { get { return iMaxRadius; } set { iMaxRadius=value; } }
		public int MinimumRadius { get { return iMinRadius; } set { iMinRadius=value; } }
	}
}
