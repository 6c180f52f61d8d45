using System;
using System.IO;
using Microsoft.DirectX.DirectSound;
using SystemUtilities;

namespace GameSound
{
	public interface IAudioControlPlayback
	{
		void Play();
		void Stop();
		void Pause();
		void Unpause();
		void Recycle();

		bool IsPlaying();
		bool IsPaused();
		bool IsFinished();
		bool IsChanging();
		bool InUse();
		bool Loop{get; set;}
		FileInfo File {get;}
	}

	public interface IAudioControlVolume
	{
		event EventHandler FinishedFade;

		bool IsFading();
		void FadeIn(SoundAlterSpeed nFadeSpeed);
		void FadeIn(int nFadeSpeed);
		void FadeTo(int nTarget, SoundAlterSpeed nFadeSpeed);
		void FadeTo(int nTarget, int nFadeSpeed);
		void FadeOut(SoundAlterSpeed nFadeSpeed);
		void FadeOut(int nFadeSpeed);

		int	Volume { get; set; }
	}

	public interface IAudioControlFrequency
	{
		event EventHandler FinishedBend;

		bool IsBending();
		void BendTo(int nTarget, SoundAlterSpeed nFadeSpeed);
		void BendTo(int nTarget, int nFadeSpeed);
		void BendBackToNormal(SoundAlterSpeed nFadeSpeed);
		void BendBackToNormal(int nFadeSpeed);

		int Frequency{get; set;}
	}

	public interface IAudioControlPan
	{
		event EventHandler FinishedShift;

		bool IsShifting();
		void ShiftTo(int nTarget, SoundAlterSpeed nFadeSpeed);
		void ShiftTo(int nTarget, int nFadeSpeed);

		int Pan{get; set;}
	}

	public interface IAudioControlPosition
	{
		event EventHandler FinishedMove;

		bool IsMoving();
		void MoveTo(float x, float y, float z, SoundAlterSpeed nFadeSpeed);
		void MoveTo(float x, float y, float z, int nFadeSpeed);
		void DivertTo(float x, float y, float z, SoundAlterSpeed nFadeSpeed);
		void DivertTo(float x, float y, float z, int nFadeSpeed);

		float PositionX{get; set;}
		float PositionY{get; set;}
		float PositionZ{get; set;}
	}

	public enum SoundAlterSpeed
	{
		Slowest =	25000,
		Slower =	8000,
		Slow =		5000,
		Default =	2500,
		Fast =		1000,
		Faster =	500,
		/// <summary>
		/// Instant is 1 rather than 0, because a time of 0 means no change is in progress.
		/// </summary>
		Instant =	1,
		None =		0
	}

	public enum SoundConstant
	{
		MaxVolume =				0,			//Max and Min Volume Constants per DirectSound 9.0b4844 White-Paper [»6.2.]
		/// <summary>
		/// Volume is in hundredths of a decibel, so -10000 is -100 dB, which is silence.
		/// </summary>
		MinVolume =				-10000,
		MinAudibleVolume =		-5000,			//Sound was deemed undetectible after a series of tests at -5000.
												//The sound when lower than -5000 dB tends to gett lesser and lesser
												//and continues below the Min-Volume setting.
		MaxFrequency =			88400,			//Max and Min frequency per DirectSound 9.0b4844 White-Paper [»6.2.]
		/// <summary>
		/// Frequency is in samples per second.
		/// </summary>
		MinFrequency =			5525,
		/// <summary>
		/// Pan runs from -10000 for full left to 10000 for full right, with 0 as centre.
		/// </summary>
		MaxPanLeft =			-10000,			//Max Left and Right settings.  Center is 0 as per DirectSound 9.0b4844 White-Paper [»6.2.]
		MaxPanRight =			10000,
		PanCenter =				0
	}
}
