using System;
using Microsoft.DirectX.DirectSound;
using Buffer = Microsoft.DirectX.DirectSound.Buffer;

namespace GameSound
{
	/// <summary>
	/// A plain (not 3D) sound buffer, with pan.
	/// </summary>
	public class FlatSoundController : SoundController, IAudioControlPan
	{
		private SoundChange shift;
		public event EventHandler FinishedShift;

		public FlatSoundController(SoundEngine newParent) : base(newParent)
		{
		}

		public int Pan { get { return snd.Pan; } set { snd.Pan = value; } }

		public bool IsShifting() { return shift.Active; }
		public override bool IsChanging() { return base.IsChanging() || IsShifting(); }
		public void ShiftTo(int nTarget, SoundAlterSpeed nFadeSpeed) { ShiftTo(nTarget, (int)nFadeSpeed); }

		public void ShiftTo(int nTarget, int nFadeSpeed)
		{
			nTarget = Math.Max((int)SoundConstant.MaxPanLeft, Math.Min((int)SoundConstant.MaxPanRight, nTarget));
			lock(snd)
				shift.Begin(snd.Pan, nTarget, nFadeSpeed);
		}

		internal override void Update(float fElapsed)
		{
			Buffer b = snd;
			if(b == null)
				return;
			lock(b)
			{
				base.Update(fElapsed);
				if(snd != null && shift.Active)
				{
					snd.Pan = shift.Step(fElapsed);
					if(!shift.Active)
						Raise(FinishedShift);
				}
			}
		}
	}
}
