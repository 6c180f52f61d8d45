using System;
using System.IO;
using System.Threading;
using Microsoft.DirectX.AudioVideoPlayback;

namespace GameSound
{
	/// <summary>
	/// Streamed audio (mp3, midi, wav) through AudioVideoPlayback. Positions and Duration are in
	/// seconds. Loop is done here: a pass that ends is started again.
	/// </summary>
	public class AudioController : IAudioControlPlayback, IAudioControlVolume, IDisposable
	{
		private SoundEngine parent;
		private Audio aud = null;
		private FileInfo file = null;
		private object sync = new object();
		private bool loop = false;
		private bool playing = false;
		private bool paused = false;
		private int nVolumeDefault = (int)SoundConstant.MaxVolume;
		private SoundChange fade;
		private SynchronizationContext context;

		public event EventHandler FinishedPlaying;
		public event EventHandler FinishedFade;

		public AudioController(SoundEngine newParent)
		{
			parent = newParent;
			context = SynchronizationContext.Current;
		}

		internal Audio Sound
		{
			set
			{
				aud = value;
				nVolumeDefault = aud.Volume;
			}
		}

		internal void SetFileDetails(FileInfo f)
		{
			file = f;
		}

		/// <summary>
		/// Advances a fade by fElapsed ms and raises FinishedPlaying at the end of every pass,
		/// starting the next pass when looping. Does nothing once recycled.
		/// </summary>
		internal void Update(float fElapsed)
		{
			lock(sync)
			{
				if(aud == null)
					return;
				if(fade.Active)
				{
					aud.Volume = fade.Step(fElapsed);
					if(!fade.Active)
						SoundController.Raise(context, FinishedFade, this);
				}
				if(playing && !paused && !aud.Playing)
				{
					if(loop)
					{
						aud.CurrentPosition = 0;
						aud.Play();
					}
					else
						playing = false;
					SoundController.Raise(context, FinishedPlaying, this);
				}
			}
		}

		/// <summary>
		/// Releases the audio. The engine keeps this controller in its list, where Update then
		/// does nothing.
		/// </summary>
		public void Dispose()
		{
			lock(sync)
			{
				if(aud != null)
					aud.Dispose();
				aud = null;
				playing = false;
				paused = false;
			}
		}

		public void Recycle()
		{
			Dispose();
		}

		public FileInfo File { get { return file; } }
		public double Duration { get { return aud.Duration; } }
		public double PlayPosition { get { return aud.CurrentPosition; } set { aud.CurrentPosition = value; } }
		public int Volume { get { return aud.Volume; } set { aud.Volume = value; } }
		public bool Loop { get { return loop; } set { loop = value; } }

		public void Play()
		{
			lock(sync)
			{
				aud.Play();
				playing = true;
				paused = false;
			}
		}

		/// <summary>
		/// Stops and rewinds to the start.
		/// </summary>
		public void Stop()
		{
			lock(sync)
			{
				aud.Stop();
				playing = false;
				paused = false;
			}
		}

		public void Pause()
		{
			lock(sync)
			{
				if(playing && !paused)
				{
					aud.Pause();
					paused = true;
				}
			}
		}

		public void Unpause()
		{
			lock(sync)
			{
				if(paused)
				{
					aud.Play();
					paused = false;
				}
			}
		}

		/// <summary>
		/// True from Play until Stop or the end of a one-shot, paused or not.
		/// </summary>
		public bool IsPlaying() { return playing; }
		public bool IsPaused() { return paused; }
		public bool IsFinished() { return !playing; }
		public bool IsChanging() { return IsFading(); }
		public bool InUse() { return aud != null; }

		public bool IsFading() { return fade.Active; }
		public void FadeIn(SoundAlterSpeed nFadeSpeed) { FadeTo(nVolumeDefault, (int)nFadeSpeed); }
		public void FadeIn(int nFadeSpeed) { FadeTo(nVolumeDefault, nFadeSpeed); }
		public void FadeOut(SoundAlterSpeed nFadeSpeed) { FadeTo((int)SoundConstant.MinVolume, (int)nFadeSpeed); }
		public void FadeOut(int nFadeSpeed) { FadeTo((int)SoundConstant.MinVolume, nFadeSpeed); }
		public void FadeTo(int nTarget, SoundAlterSpeed nFadeSpeed) { FadeTo(nTarget, (int)nFadeSpeed); }

		public void FadeTo(int nTarget, int nFadeSpeed)
		{
			nTarget = Math.Max((int)SoundConstant.MinVolume, Math.Min((int)SoundConstant.MaxVolume, nTarget));
			lock(sync)
				fade.Begin(aud.Volume, nTarget, nFadeSpeed);
		}
	}
}
