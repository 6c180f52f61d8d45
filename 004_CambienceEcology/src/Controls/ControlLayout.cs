using System;
using System.Drawing;

namespace CambienceEcology.Controls
{
	public partial class MagnitudeBar
	{
		/// <summary>
		/// The caption runs along the top; the bar takes the bottom 14 pixels, its ends 7 pixels in
		/// from each side being the click range.
		/// </summary>
		private void MagnitudeBar_SizeChanged(object sender, EventArgs e)
		{
			captionbounds = new RectangleF(0, 0, Width, Font.Height);
			barbounds = new Rectangle(0, Height - 14, Width, 14);
			clickbounds = new Rectangle(barbounds.Left + 7, barbounds.Top, Width - 14, barbounds.Height);
			Invalidate();
		}
	}

	public partial class MiniTrackbar
	{
		/// <summary>
		/// The track runs from 5 to Width - 5; the whole control takes clicks.
		/// </summary>
		private void MiniTrackbar_Resize(object sender, EventArgs e)
		{
			hrange = new ScaledValue(null, 5, Width - 5, 5, 5);
			clickrect = new Rectangle(0, 0, Width, Height);
			Invalidate();
		}
	}
}
