/*
 * Draws an unfilled ring that grows from the minimum radius to the maximum radius over Duration.
 * Its color blends from PrimaryColor to SecondaryColor over the same time.
 */
using Microsoft.DirectX.DirectDraw;

namespace GraphicsEngine.Effects
{
	public class RippleEffect : SpecialEffect
	{
		int iMaxRadius=25;
		int iMinRadius=5;

		public RippleEffect(double newduration, bool newLoop) : base(newduration)
		{
			// The default line thickness is 5.
			nDrawWidth=5;
			isLoop=newLoop;
		}

		public RippleEffect(double newduration, bool newLoop, System.Drawing.Point newlocation, System.Drawing.Size newrange) : base(newduration)
		{
			nDrawWidth=5;
			isLoop=newLoop;
			Location=newlocation;
			iMinRadius=newrange.Width;
			iMaxRadius=newrange.Height;
		}

		public override void Draw()
		{
			base.Draw();
			if (Elapsed < 0) return;

			Surface surf=parent.DrawingSurface.Surface;

			int rad;
			System.Drawing.Color col=
				SpecialEffect.BlendColor(PrimaryColor, SecondaryColor, (Elapsed/Duration) );
			// The radius is a linear blend of the two radii; with a minimum of 5 and a maximum of
			// 25, half way through gives 25×0.5+5×0.5=15.
			rad=(int)(iMaxRadius*(Elapsed/Duration) + iMinRadius*(1-(Elapsed/Duration)));

			//Call client draw methods
			surf.DrawWidth=LineThickness;
			surf.ForeColor=col;
			surf.FillColor=System.Drawing.Color.Empty;
			// FillStyle 1 leaves the circle hollow.
			surf.FillStyle=1;
			surf.DrawCircle(X, Y, rad);

			if (Elapsed > Duration)
				if (!isLoop) isFinished=true;
		}

		public int MaximumRadius { get { return iMaxRadius; } set { iMaxRadius=value; } }
		public int MinimumRadius { get { return iMinRadius; } set { iMinRadius=value; } }
	}
}
