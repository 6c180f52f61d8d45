using System;
using System.IO;
using System.Threading;
using Microsoft.DirectX.DirectSound;
using Buffer = Microsoft.DirectX.DirectSound.Buffer;

namespace GameSound
{
	/// <summary>
	/// A value moved linearly from start to target over a number of milliseconds of Update.
	/// </summary>
	internal struct SoundChange
	{
		private int start;
		private int target;
		private int time;
		private float elapsed;

		public bool Active { get { return time != 0; } }

		/// <summary>
		/// A time below 1 ms is taken as 1, so the change lands on the next Update.
		/// </summary>
		public void Begin(int from, int to, int ms)
		{
			start = from;
			target = to;
			time = Math.Max(ms, 1);
			elapsed = 0;
		}

		/// <summary>
		/// The value after ms more milliseconds; Active turns false once it is the target.
		/// </summary>
		public int Step(float ms)
		{
			elapsed += ms;
			float interp = Math.Min(elapsed / time, 1.0f);
			if(interp >= 1.0f)
				time = 0;
			return start + (int)((target - start) * interp);
		}
	}

	/// <summary>
	/// The base of the DirectSound buffer controllers: playback, fades and bends, advanced by the
	/// engine's Update.
	/// </summary>
	public abstract class SoundController : IAudioControlPlayback, IAudioControlVolume, IAudioControlFrequency, IDisposable
	{
		protected SoundEngine parent;
		protected Buffer snd = null;
		protected int nVolumeDefault = (int)SoundConstant.MaxVolume;
		protected int nFrequencyDefault = 0;
		protected int priority = 0;
		protected BufferPlayFlags isLooping = BufferPlayFlags.Default;

		private FileInfo file = null;
		private bool playing = false;
		private bool paused = false;
		private int nLastPosition = 0;
		private SoundChange fade;
		private SoundChange bend;
		private SynchronizationContext context;

		public event EventHandler FinishedPlaying;
		public event EventHandler FinishedFade;
		public event EventHandler FinishedBend;

		protected SoundController(SoundEngine newParent)
		{
			parent = newParent;
			// Events go to the thread that made the controller (the UI), not the task thread.
			context = SynchronizationContext.Current;
		}

		internal static void Raise(SynchronizationContext context, EventHandler handler, object sender)
		{
			if(handler == null)
				return;
			if(context != null)
				context.Post(delegate { handler(sender, EventArgs.Empty); }, null);
			else
				handler(sender, EventArgs.Empty);
		}

		protected void Raise(EventHandler handler)
		{
			Raise(context, handler, this);
		}

		internal virtual Buffer Sound
		{
			get { return snd; }
			set
			{
				snd = value;
				nVolumeDefault = snd.Volume;
				nFrequencyDefault = snd.Frequency;
			}
		}

		internal void SetFileDetails(FileInfo f)
		{
			file = f;
		}

		internal virtual void SwapDevice(Device newdevice)
		{
			if(snd == null)
			{
				Recycle();
				return;
			}
			lock(snd)
			{
				Buffer newbuffer = new Buffer(File.FullName, SoundEngine.dxBuffDesc, newdevice);
				newbuffer.SetCurrentPosition(snd.PlayPosition);
				newbuffer.Frequency = snd.Frequency;
				newbuffer.Volume = snd.Volume;
				newbuffer.Pan = snd.Pan;
				if(IsPlaying() && !IsPaused())
					newbuffer.Play(priority, isLooping | parent.TerminationMethod);
				snd.Stop();
				snd.Dispose();
				snd = newbuffer;
			}
		}

		/// <summary>
		/// Advances fades and bends by fElapsed ms and raises FinishedPlaying at the end of each
		/// pass: once for a one-shot, on every loop for a looping sound.
		/// </summary>
		internal virtual void Update(float fElapsed)
		{
			Buffer b = snd;
			if(b == null)
				return;
			lock(b)
			{
				if(snd == null)
					return;
				if(fade.Active)
				{
					snd.Volume = fade.Step(fElapsed);
					if(!fade.Active)
						Raise(FinishedFade);
				}
				if(bend.Active)
				{
					snd.Frequency = bend.Step(fElapsed);
					if(!bend.Active)
						Raise(FinishedBend);
				}
				if(playing && !paused)
				{
					bool sounding = snd.Status.Playing;
					int position = snd.PlayPosition;
					if(!sounding)
						playing = false;
					if(!sounding || position < nLastPosition)
						Raise(FinishedPlaying);
					nLastPosition = position;
				}
			}
		}

		public void Dispose()
		{
			Buffer b = snd;
			if(b == null)
				return;
			lock(b)
			{
				b.Stop();
				b.Dispose();
				snd = null;
				playing = false;
				paused = false;
			}
		}

		/// <summary>
		/// Stops and releases the buffer and takes this controller out of the engine's Buffers.
		/// </summary>
		public void Recycle()
		{
			Dispose();
			parent.Buffers.Remove(this);
		}

		public FileInfo File { get { return file; } }
		public bool IsMono { get { return snd.Format.Channels == 1; } }
		/// <summary>
		/// The length of the buffer in bytes.
		/// </summary>
		public int Duration { get { return snd.Caps.BufferBytes; } }

		public int PlayPosition
		{
			get { return snd.PlayPosition; }
			set
			{
				lock(snd)
				{
					snd.SetCurrentPosition(value);
					nLastPosition = value;
				}
			}
		}

		public int Volume { get { return snd.Volume; } set { snd.Volume = value; } }
		public int Frequency { get { return snd.Frequency; } set { snd.Frequency = value; } }

		public bool Loop
		{
			get { return isLooping == BufferPlayFlags.Looping; }
			set
			{
				isLooping = value ? BufferPlayFlags.Looping : BufferPlayFlags.Default;
				lock(snd)
				{
					if(playing && !paused)
						snd.Play(priority, isLooping | parent.TerminationMethod);
				}
			}
		}

		public void Play()
		{
			lock(snd)
			{
				snd.Play(priority, isLooping | parent.TerminationMethod);
				nLastPosition = snd.PlayPosition;
				playing = true;
				paused = false;
			}
		}

		/// <summary>
		/// Stops and rewinds to the start.
		/// </summary>
		public void Stop()
		{
			lock(snd)
			{
				snd.Stop();
				snd.SetCurrentPosition(0);
				playing = false;
				paused = false;
			}
		}

		public void Pause()
		{
			lock(snd)
			{
				if(playing && !paused)
				{
					snd.Stop();
					paused = true;
				}
			}
		}

		public void Unpause()
		{
			lock(snd)
			{
				if(paused)
				{
					snd.Play(priority, isLooping | parent.TerminationMethod);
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
		public bool InUse() { return snd != null; }
		public virtual bool IsChanging() { return IsFading() || IsBending(); }

		public bool IsFading() { return fade.Active; }
		public void FadeIn(SoundAlterSpeed nFadeSpeed) { FadeTo(nVolumeDefault, (int)nFadeSpeed); }
		public void FadeIn(int nFadeSpeed) { FadeTo(nVolumeDefault, nFadeSpeed); }
		public void FadeOut(SoundAlterSpeed nFadeSpeed) { FadeTo((int)SoundConstant.MinVolume, (int)nFadeSpeed); }
		public void FadeOut(int nFadeSpeed) { FadeTo((int)SoundConstant.MinVolume, nFadeSpeed); }
		public void FadeTo(int nTarget, SoundAlterSpeed nFadeSpeed) { FadeTo(nTarget, (int)nFadeSpeed); }

		public void FadeTo(int nTarget, int nFadeSpeed)
		{
			nTarget = Math.Max((int)SoundConstant.MinVolume, Math.Min((int)SoundConstant.MaxVolume, nTarget));
			lock(snd)
				fade.Begin(snd.Volume, nTarget, nFadeSpeed);
		}

		public bool IsBending() { return bend.Active; }
		public void BendTo(int nTarget, SoundAlterSpeed nFadeSpeed) { BendTo(nTarget, (int)nFadeSpeed); }
		public void BendBackToNormal(SoundAlterSpeed nFadeSpeed) { BendTo(nFrequencyDefault, (int)nFadeSpeed); }
		public void BendBackToNormal(int nFadeSpeed) { BendTo(nFrequencyDefault, nFadeSpeed); }

		public void BendTo(int nTarget, int nFadeSpeed)
		{
			nTarget = Math.Max((int)SoundConstant.MinFrequency, Math.Min((int)SoundConstant.MaxFrequency, nTarget));
			lock(snd)
				bend.Begin(snd.Frequency, nTarget, nFadeSpeed);
		}
	}
}
