// Stand-in for Managed DirectX: Microsoft.DirectX.AudioVideoPlayback.Audio, streamed playback of a
// media file. It makes no sound. It keeps volume, state and position; the position advances with
// time and playback stops at the file's end. The duration comes from the file itself: the WAV
// header, or for MIDI and MP3 files the served NAudio packages, which read them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using NAudio.Midi;
using NAudio.Wave;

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
			switch(Path.GetExtension(fileName).ToLowerInvariant())
			{
				case ".mid":
				case ".midi":
				case ".rmi":
					return MidiDuration(fileName);
				case ".mp3":
					return Mp3Duration(fileName);
				default:
					int bytes;
					Microsoft.DirectX.DirectSound.WaveFormat format = WaveFile.Read(fileName, out bytes);
					return bytes / (double)format.AverageBytesPerSecond;
			}
		}

		/// <summary>
		/// The samples of all frames over their rate; frames are read, not decoded.
		/// </summary>
		private static double Mp3Duration(string fileName)
		{
			using(FileStream fs = File.OpenRead(fileName))
			{
				Id3v2Tag.ReadTag(fs);
				double seconds = 0;
				Mp3Frame frame;
				while((frame = Mp3Frame.LoadFromStream(fs)) != null)
					seconds += frame.SampleCount / (double)frame.SampleRate;
				return seconds;
			}
		}

		/// <summary>
		/// The time of the last event, following the tempo changes (120 bpm until the first).
		/// An RMID file (.rmi) holds a standard MIDI file in its "data" chunk.
		/// </summary>
		private static double MidiDuration(string fileName)
		{
			MidiFile midi;
			using(FileStream fs = File.OpenRead(fileName))
			{
				byte[] head = new byte[12];
				fs.Read(head, 0, 12);
				fs.Position = System.Text.Encoding.ASCII.GetString(head, 8, 4) == "RMID" ? 20 : 0;
				midi = new MidiFile(fs, false);
			}
			List<TempoEvent> tempos = new List<TempoEvent>();
			long end = 0;
			for(int t = 0; t < midi.Tracks; t++)
				foreach(MidiEvent e in midi.Events[t])
				{
					end = Math.Max(end, e.AbsoluteTime);
					if(e is TempoEvent)
						tempos.Add((TempoEvent)e);
				}
			tempos.Sort(delegate(TempoEvent a, TempoEvent b) { return a.AbsoluteTime.CompareTo(b.AbsoluteTime); });

			double seconds = 0, perTick = 500000.0 / midi.DeltaTicksPerQuarterNote / 1000000.0;
			long tick = 0;
			foreach(TempoEvent tempo in tempos)
			{
				seconds += (tempo.AbsoluteTime - tick) * perTick;
				tick = tempo.AbsoluteTime;
				perTick = tempo.MicrosecondsPerQuarterNote / (double)midi.DeltaTicksPerQuarterNote / 1000000.0;
			}
			return seconds + (end - tick) * perTick;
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

		public void Play()
		{
			lock(sync)
			{
				Advance();
				if(!playing)
					stamp = Stopwatch.GetTimestamp();
				playing = true;
			}
		}

		public void Pause()
		{
			lock(sync)
			{
				Advance();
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
				position = 0;
			}
		}

		public void Dispose()
		{
			Stop();
		}
	}
}
