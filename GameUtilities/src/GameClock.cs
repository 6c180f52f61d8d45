using System;
using System.Drawing;

namespace GameUtilities
{
	public enum DirectXTimerCommand
	{
		Shutdown
	}

	/// <summary>
	/// The game clock; frmMain shuts it down at exit.
	/// </summary>
	public class GameClock
	{
		static bool running = true;

		public static void Command(DirectXTimerCommand command)
		{
			if(command == DirectXTimerCommand.Shutdown) running = false;
		}
	}

	public class GameUtilities
	{
		/// <summary>
		/// Linear blend per channel: weight 0 gives c1, 1 gives c2 (clamped to 0..1), opaque.
		/// </summary>
		public static Color BlendColor(Color c1, Color c2, double weight)
		{
			weight = Math.Max(0, Math.Min(1, weight));
			int r=(int)((1-weight)*c1.R + weight*c2.R);
			int g=(int)((1-weight)*c1.G + weight*c2.G);
			int b=(int)((1-weight)*c1.B + weight*c2.B);
			return Color.FromArgb(r,g,b);
		}
	}
}
