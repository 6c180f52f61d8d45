// Stand-in for Managed DirectX: Microsoft.DirectX.DirectSound. It makes no sound. It keeps the
// state the code sets and reads: a Buffer made from a file takes that file's WAV format and
// length, keeps volume, pan, frequency and play position, advances the play position with time at
// its byte rate and stops at the end of a buffer that does not loop.
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectSound
{
	public enum CooperativeLevel
	{
		Normal = 1,
		Priority = 2
	}

	[Flags]
	public enum BufferPlayFlags
	{
		Default = 0,
		Looping = 1,
		TerminateByTime = 0x40,
		TerminateByDistance = 0x80,
		TerminateByPriority = 0x100
	}

	public enum Mode3D
	{
		Normal = 0,
		HeadRelative = 1,
		Disable = 2
	}

	public struct WaveFormat
	{
		public short Channels;
		public int SamplesPerSecond;
		public int AverageBytesPerSecond;
		public short BlockAlign;
	}

	public class DeviceInformation
	{
		private Guid driverGuid;
		private string description;

		internal DeviceInformation(Guid driverGuid, string description)
		{
			this.driverGuid = driverGuid;
			this.description = description;
		}

		public Guid DriverGuid { get { return driverGuid; } }
		public string Description { get { return description; } }
		public override string ToString() { return description; }
	}

	/// <summary>
	/// The sound drivers: one, the primary driver, whose guid is empty.
	/// </summary>
	public class DevicesCollection
	{
		private static DeviceInformation[] devices = { new DeviceInformation(Guid.Empty, "Primary Sound Driver") };

		public int Count { get { return devices.Length; } }
		public DeviceInformation this[int index] { get { return devices[index]; } }

		internal static bool Contains(Guid driver)
		{
			foreach(DeviceInformation d in devices)
				if(d.DriverGuid == driver)
					return true;
			return false;
		}
	}

	public struct Speakers
	{
		private int config;

		public bool Stereo { get { return config == 1; } set { if(value) config = 1; } }
		public bool Quad { get { return config == 2; } set { if(value) config = 2; } }
		public bool Headphone { get { return config == 3; } set { if(value) config = 3; } }
		public bool FivePointOne { get { return config == 4; } set { if(value) config = 4; } }
		public bool SevenPointOne { get { return config == 5; } set { if(value) config = 5; } }
	}

	public class Device : IDisposable
	{
		private Speakers speakers;
		private Control owner;
		private CooperativeLevel level;

		/// <summary>
		/// Throws an ApplicationException for a driver that is not in DevicesCollection.
		/// </summary>
		public Device(Guid driver)
		{
			if(!DevicesCollection.Contains(driver))
				throw new ApplicationException("No sound driver " + driver + ".");
			speakers.Stereo = true;
		}

		public void SetCooperativeLevel(Control owner, CooperativeLevel level)
		{
			this.owner = owner;
			this.level = level;
		}

		public Speakers SpeakerConfig { get { return speakers; } set { speakers = value; } }

		public void Dispose()
		{
			owner = null;
		}
	}

	public class BufferDescription
	{
		public bool PrimaryBuffer;
		public bool ControlVolume;
		public bool Control3D;
		public bool StickyFocus;
		public bool ControlFrequency;
		public bool ControlPan;
		public bool ControlEffects;
		public Guid Guid3DAlgorithm = Guid.Empty;
	}

	public static class DSoundHelper
	{
		public static readonly Guid Guid3DAlgorithmHrtfFull = new Guid("c2413340-1c1b-11d2-94f5-00c04fc28aca");
	}

	public struct BufferCaps
	{
		public bool Control3D;
		public bool ControlFrequency;
		public bool ControlPan;
		public bool ControlVolume;
		public bool PrimaryBuffer;
		public int BufferBytes;
	}

	public struct BufferStatus
	{
		public bool Playing;
		public bool Looping;
		/// <summary>
		/// Set only by voice management of deferred buffers, which this stand-in does not do.
		/// </summary>
		public bool Terminated;
	}

	public class Buffer : IDisposable
	{
		private object sync = new object();
		private WaveFormat format;
		private BufferCaps caps;
		private int volume = 0;
		private int pan = 0;
		private int frequency;
		private double position = 0;
		private bool playing = false;
		private bool looping = false;
		private long stamp;
		private bool disposed = false;

		/// <summary>
		/// A buffer with no data, such as the primary buffer (22050 Hz, 16-bit stereo).
		/// </summary>
		public Buffer(BufferDescription desc, Device device)
		{
			format.Channels = 2;
			format.SamplesPerSecond = 22050;
			format.BlockAlign = 4;
			format.AverageBytesPerSecond = 22050 * 4;
			Init(desc, 0);
		}

		/// <summary>
		/// A buffer holding the data of a WAV file: its format and length come from the file.
		/// </summary>
		public Buffer(string fileName, BufferDescription desc, Device device)
		{
			int bytes;
			format = WaveFile.Read(fileName, out bytes);
			Init(desc, bytes);
		}

		private void Init(BufferDescription desc, int bytes)
		{
			caps.BufferBytes = bytes;
			caps.Control3D = desc.Control3D;
			caps.ControlFrequency = desc.ControlFrequency;
			caps.ControlPan = desc.ControlPan;
			caps.ControlVolume = desc.ControlVolume;
			caps.PrimaryBuffer = desc.PrimaryBuffer;
			frequency = format.SamplesPerSecond;
		}

		/// <summary>
		/// Moves the play position on by the time since the last call at the current byte rate.
		/// </summary>
		private void Advance()
		{
			if(!playing)
				return;
			long now = Stopwatch.GetTimestamp();
			position += (now - stamp) / (double)Stopwatch.Frequency * frequency * format.BlockAlign;
			stamp = now;
			if(position >= caps.BufferBytes)
			{
				if(looping && caps.BufferBytes > 0)
					position %= caps.BufferBytes;
				else
				{
					// A buffer that does not loop stops at its end and rewinds.
					position = 0;
					playing = false;
				}
			}
		}

		public WaveFormat Format { get { return format; } }
		public BufferCaps Caps { get { return caps; } }

		public BufferStatus Status
		{
			get
			{
				lock(sync)
				{
					Advance();
					BufferStatus s = new BufferStatus();
					s.Playing = playing;
					s.Looping = playing && looping;
					return s;
				}
			}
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

		public int Pan
		{
			get { return pan; }
			set
			{
				if(value < -10000 || value > 10000)
					throw new ArgumentException("Pan out of range.", "Pan");
				pan = value;
			}
		}

		public int Frequency
		{
			get { return frequency; }
			set
			{
				if(value < 100 || value > 200000)
					throw new ArgumentException("Frequency out of range.", "Frequency");
				lock(sync)
				{
					Advance();
					frequency = value;
				}
			}
		}

		public int PlayPosition
		{
			get
			{
				lock(sync)
				{
					Advance();
					return (int)position - (int)position % format.BlockAlign;
				}
			}
		}

		public void SetCurrentPosition(int newPosition)
		{
			if(newPosition < 0 || newPosition >= Math.Max(caps.BufferBytes, 1))
				throw new ArgumentException("Position out of range.", "newPosition");
			lock(sync)
			{
				Advance();
				position = newPosition;
			}
		}

		public void Play(int priority, BufferPlayFlags flags)
		{
			if(disposed)
				throw new ObjectDisposedException("Buffer");
			lock(sync)
			{
				Advance();
				looping = (flags & BufferPlayFlags.Looping) != 0;
				if(!playing)
					stamp = Stopwatch.GetTimestamp();
				playing = true;
			}
		}

		public void Stop()
		{
			lock(sync)
			{
				Advance();
				playing = false;
			}
		}

		public void Dispose()
		{
			lock(sync)
			{
				playing = false;
				disposed = true;
			}
		}
	}

	public class Buffer3D : IDisposable
	{
		private Buffer buffer;

		public Buffer3D(Buffer buffer)
		{
			if(!buffer.Caps.Control3D)
				throw new ArgumentException("The buffer has no 3D control.", "buffer");
			this.buffer = buffer;
			MinDistance = 1.0f;
			MaxDistance = 1000000000.0f;
		}

		public Mode3D Mode { get; set; }
		public float MinDistance { get; set; }
		public float MaxDistance { get; set; }
		public Vector3 Position { get; set; }
		public Vector3 Velocity { get; set; }

		public void Dispose()
		{
			buffer = null;
		}
	}

	public struct Listener3DOrientation
	{
		public Vector3 Front;
		public Vector3 Top;
	}

	public struct Listener3DSettings
	{
		public float DistanceFactor;
		public float DopplerFactor;
		public float RolloffFactor;
	}

	/// <summary>
	/// Settings made while Deferred is set are kept aside and take effect at
	/// CommitDeferredSettings.
	/// </summary>
	public class Listener3D : IDisposable
	{
		private Buffer primary;
		private bool deferred = false;
		private Vector3 position, velocity;
		private Listener3DOrientation orientation;
		private Listener3DSettings settings;
		private Vector3 newPosition, newVelocity;
		private Listener3DOrientation newOrientation;
		private Listener3DSettings newSettings;

		public Listener3D(Buffer primary)
		{
			if(!primary.Caps.PrimaryBuffer || !primary.Caps.Control3D)
				throw new ArgumentException("The listener needs a primary buffer with 3D control.", "primary");
			this.primary = primary;
			orientation.Front = new Vector3(0, 0, 1);
			orientation.Top = new Vector3(0, 1, 0);
			settings.DistanceFactor = 1.0f;
			settings.DopplerFactor = 1.0f;
			settings.RolloffFactor = 1.0f;
			newOrientation = orientation;
			newSettings = settings;
		}

		public bool Deferred { set { deferred = value; } }

		public Vector3 Position
		{
			get { return position; }
			set { newPosition = value; if(!deferred) position = value; }
		}

		public Vector3 Velocity
		{
			get { return velocity; }
			set { newVelocity = value; if(!deferred) velocity = value; }
		}

		public Listener3DOrientation Orientation
		{
			get { return orientation; }
			set { newOrientation = value; if(!deferred) orientation = value; }
		}

		public Listener3DSettings AllParameters
		{
			get { return settings; }
			set { newSettings = value; if(!deferred) settings = value; }
		}

		public void CommitDeferredSettings()
		{
			position = newPosition;
			velocity = newVelocity;
			orientation = newOrientation;
			settings = newSettings;
		}

		public void Dispose()
		{
			primary = null;
		}
	}
}
