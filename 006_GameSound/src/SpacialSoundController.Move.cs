using System;
using Microsoft.DirectX;

namespace GameSound
{
	public partial class SpacialSoundController
	{
		/// <summary>
		/// Moves the sound from where it is to (x, y, z) over nFadeSpeed ms of Update.
		/// </summary>
		public void MoveTo(float x, float y, float z, int nFadeSpeed)
		{
			lock(snd)
			{
				vMoveStart = snd3D.Position;
				vMoveTarget = new Vector3(x, y, z);
				fMoveElapsed = 0.0f;
				nMoveTime = Math.Max(nFadeSpeed, 1);
			}
		}

		/// <summary>
		/// Turns a move in progress toward a new target, starting from the current position.
		/// </summary>
		public void DivertTo(float x, float y, float z, int nFadeSpeed)
		{
			MoveTo(x, y, z, nFadeSpeed);
		}
	}
}
