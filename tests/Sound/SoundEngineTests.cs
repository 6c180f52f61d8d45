using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using GameSound;
using Microsoft.DirectX;
using Xunit;

namespace Tests.Sound
{
	public class SoundEngineTests
	{
		static string dir;

		/// <summary>
		/// A silent PCM WAV file of the given format and length.
		/// </summary>
		static string Wave(string name, short channels, int rate, short bits, int dataBytes)
		{
			if(dir == null)
			{
				dir = Path.Combine(Path.GetTempPath(), "cambience-tests-" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(dir);
			}
			string file = Path.Combine(dir, name);
			short align = (short)(channels * bits / 8);
			using(BinaryWriter w = new BinaryWriter(File.Create(file)))
			{
				w.Write("RIFF".ToCharArray()); w.Write(36 + dataBytes); w.Write("WAVE".ToCharArray());
				w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write(channels);
				w.Write(rate); w.Write(rate * align); w.Write(align); w.Write(bits);
				w.Write("data".ToCharArray()); w.Write(dataBytes); w.Write(new byte[dataBytes]);
			}
			return file;
		}

		// 0.1 s of mono 8-bit sound at 8000 Hz.
		static string Mono { get { return Wave("mono.wav", 1, 8000, 8, 800); } }

		static SoundEngine Engine()
		{
			SoundEngine.Instance.Initialize(new Control(), true, true);
			return SoundEngine.Instance;
		}

		/// <summary>
		/// Runs the engine task as the task thread does, and the UI messages that carry its events,
		/// until done() or the time is up.
		/// </summary>
		static void Pump(SoundEngine engine, int ms, Func<bool> done)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while(DateTime.Now < end && !done())
			{
				engine.Update(20);
				Thread.Sleep(20);
				Application.DoEvents();
			}
		}

		[Fact]
		public void WaveOneShotFinishesOncePauseHoldsAndLoopGoesOn()
		{
			SoundEngine engine = Engine();
			FlatSoundController wav = engine.GetSound(Mono);
			int finished = 0;
			wav.FinishedPlaying += delegate { Interlocked.Increment(ref finished); };

			wav.Play();
			wav.Pause();
			Pump(engine, 250, () => false);
			Assert.Equal(0, finished);
			Assert.True(wav.IsPlaying() && wav.IsPaused());

			wav.Unpause();
			Pump(engine, 3000, () => finished > 0);
			Pump(engine, 200, () => false);
			Assert.Equal(1, finished);
			Assert.False(wav.IsPlaying());
			Assert.Equal(0, wav.PlayPosition);

			wav.Loop = true;
			wav.Play();
			Pump(engine, 3000, () => finished > 2);
			Assert.True(finished > 2);
			Assert.True(wav.IsPlaying());
			wav.Recycle();
		}

		[Fact]
		public void StreamedOneShotFinishesOnceAndLoopGoesOn()
		{
			SoundEngine engine = Engine();
			AudioController audio = engine.GetAudio(Mono);
			int finished = 0;
			audio.FinishedPlaying += delegate { Interlocked.Increment(ref finished); };

			audio.Play();
			Pump(engine, 3000, () => finished > 0);
			Pump(engine, 200, () => false);
			Assert.Equal(1, finished);
			Assert.False(audio.IsPlaying());

			audio.Loop = true;
			audio.Play();
			Pump(engine, 3000, () => finished > 2);
			Assert.True(finished > 2);
			Assert.True(audio.IsPlaying());
			audio.Recycle();
		}

		[Fact]
		public void FadeBendAndShiftReachTheirTargetsAfterTheSpeed()
		{
			SoundEngine engine = Engine();
			FlatSoundController wav = engine.GetSound(Mono);
			AudioController audio = engine.GetAudio(Mono);

			wav.FadeTo(-3000, SoundAlterSpeed.Fast);
			wav.BendTo(100000, SoundAlterSpeed.Fast);
			wav.ShiftTo(-4000, SoundAlterSpeed.Fast);
			audio.FadeTo(-3000, SoundAlterSpeed.Fast);
			engine.Update(500);
			Assert.Equal(-1500, wav.Volume);
			Assert.Equal(-1500, audio.Volume);
			Assert.Equal(-2000, wav.Pan);
			Assert.True(wav.IsChanging() && audio.IsFading());

			engine.Update(500);
			Assert.Equal(-3000, wav.Volume);
			Assert.Equal(-3000, audio.Volume);
			Assert.Equal((int)SoundConstant.MaxFrequency, wav.Frequency);
			Assert.Equal(-4000, wav.Pan);
			Assert.False(wav.IsChanging() || audio.IsFading());
			wav.Recycle(); audio.Recycle();
		}

		[Fact]
		public void Sound3DMoveArrivesAtItsTarget()
		{
			SoundEngine engine = Engine();
			SpacialSoundController wav = engine.Get3DSound(Mono);
			bool moved = false;
			wav.FinishedMove += delegate { moved = true; };

			wav.MoveTo(10, 0, 5, SoundAlterSpeed.Fast);
			engine.Update(500);
			Assert.Equal(new Vector3(5, 0, 2.5f), wav.Position);
			Assert.True(wav.IsMoving());

			engine.Update(600);
			Assert.Equal(new Vector3(10, 0, 5), wav.Position);
			Assert.False(wav.IsMoving());
			Assert.True(moved);

			// a coordinate set goes where it is told; the velocity's too
			wav.PositionX = 3;
			wav.VelocityZ = 2;
			wav.VelocityZ = wav.VelocityZ;
			Assert.Equal(new Vector3(3, 0, 5), wav.Position);
			Assert.Equal(2, wav.VelocityZ);
			wav.Recycle();
		}

		[Fact]
		public void RecycleTakesSoundsOutOfBuffers()
		{
			SoundEngine engine = Engine();
			SoundController flat = engine.GetSound(Mono);
			SoundController spacial = engine.Get3DSound(Mono);
			AudioController audio = engine.GetAudio(Mono);
			Assert.Contains(flat, engine.Buffers.ToArray());
			Assert.Contains(spacial, engine.Buffers.ToArray());

			flat.Play();
			flat.Recycle();
			spacial.Recycle();
			audio.Recycle();
			Assert.DoesNotContain(flat, engine.Buffers.ToArray());
			Assert.DoesNotContain(spacial, engine.Buffers.ToArray());
			Assert.False(flat.InUse() || spacial.InUse() || audio.InUse());
			engine.Update(20);
		}
	}
}
