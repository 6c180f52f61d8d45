/*
 * Draws Text at the effect's moving position. Its color fades from PrimaryColor to SecondaryColor
 * over Duration.
 */
using Microsoft.DirectX.DirectDraw;

namespace GraphicsEngine.Effects
{
	public class TextEffect : SpecialEffect
	{
		string sText="";

		public TextEffect(double newduration, bool newLoop) : base(newduration)
		{
			isLoop=newLoop;
		}

		public TextEffect(double newduration, bool newLoop, System.Drawing.Point newlocation) : base(newduration)
		{
			isLoop=newLoop;
			Location=newlocation;
		}

		public override void Draw()
		{
			base.Draw();
			if (Elapsed < 0) return;

			Surface surf=parent.DrawingSurface.Surface;

			// BlendColor clamps its weight to the range 0 to 1, so after Duration the text stays
			// SecondaryColor.
			System.Drawing.Color col=
				SpecialEffect.BlendColor(PrimaryColor, SecondaryColor, (Elapsed/Duration) );

			//Call client draw methods
			surf.ForeColor=col;
			surf.DrawText(X, Y, sText, false);

			if (Elapsed > Duration)
				if (!isLoop) isFinished=true;
		}

		public string Text { get{return sText;} set{sText=value;} }
	}
}
