using System;
using System.Drawing;

namespace GraphicsEngine
{
	public abstract partial class SpecialEffect
	{
		/// <summary>
		/// The start time is set when the effect is added to an engine (the Parent setter).
		/// </summary>
		protected SpecialEffect(double duration)
		{
			dDuration = duration;
			isVisible = true;
			nDrawWidth = 1;
			primColor = Color.White;
			secColor = Color.Black;
		}
	}
}
