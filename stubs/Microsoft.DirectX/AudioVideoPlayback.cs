// Stand-in for Managed DirectX: Microsoft.DirectX.AudioVideoPlayback.Audio, streamed playback of a
// media file. It makes no sound. It keeps volume, state and position; the position advances with
// time and playback stops at the file's end. The duration comes from the file itself (WAV header).
using System;
using System.Diagnostics;
using System.IO;

namespace Microsoft.DirectX.AudioVideoPlayback
{
	public class Audio : IDisposable
	{
		private object sync = new object();
		private string fileName;
		private double duration;
		private double position = 0;
		private int volume = 0;
		private bool playing = false;
		private bool paused = false;
		private long stamp;

		/// <summary>
		/// Throws when the file is missing or its length cannot be read.
		/// </summary>
		public Audio(string fileName)
		{
			this.fileName = fileName;
			duration = ReadDuration(fileName);
		}

		private static double ReadDuration(string fileName)
		{
			if(!File.Exists(fileName))
				throw new FileNotFoundException("No such media file.", fileName);
			int bytes;
			Microsoft.DirectX.DirectSound.WaveFormat format = WaveFile.Read(fileName, out bytes);
			return bytes / (double)(format.SamplesPerSecond * format.BlockAlign);
		}

		/// <summary>
		/// Moves the position on by the time since the last call; at the end playback stops and
		/// rewinds.
		/// </summary>
		private void Advance()
		{
			if(!playing)
				return;
			long now = Stopwatch.GetTimestamp();
			position += (now - stamp) / (double)Stopwatch.Frequency;
			stamp = now;
			if(position >= duration)
			{
				position = 0;
				playing = false;
			}
		}

		public string FileName { get { return fileName; } }
		public double Duration { get { return duration; } }

		public double CurrentPosition
		{
			get { lock(sync) { Advance(); return position; } }
			set { lock(sync) { Advance(); position = Math.Max(0, Math.Min(value, duration)); } }
		}

		public int Volume
		{
			get { return volume; }
			set
			{
				if(value < -10000 || value > 0)
					throw new ArgumentException("Volume out of range.", "Volume");
				volume = value;
			}
		}

		public bool Playing { get { lock(sync) { Advance(); return playing; } } }
		public bool Paused { get { return paused; } }
		public bool Stopped { get { lock(sync) { Advance(); return !playing && !paused; } } }

		public void Play()
		{
			lock(sync)
			{
				Advance();
				if(!playing)
					stamp = Stopwatch.GetTimestamp();
				playing = true;
				paused = false;
			}
		}

		public void Pause()
		{
			lock(sync)
			{
				Advance();
				paused = playing || paused;
				playing = false;
			}
		}

		/// <summary>
		/// Stops and rewinds to the start.
		/// </summary>
		public void Stop()
		{
			lock(sync)
			{
				playing = false;
				paused = false;
				position = 0;
			}
		}

		public void Dispose()
		{
			Stop();
		}
	}
}
