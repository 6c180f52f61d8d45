// Stand-in for the MIDI output device of the Toub.Sound.Midi library: a plain device that makes
// no sound. It encodes every event it is sent as a MIDI short message and keeps them in Sent, so
// what the program plays can be observed.
using System.Collections;

namespace Toub.Sound.Midi
{
	public class MidiPlayer
	{
		/// <summary>The short messages sent so far (status | data1 &lt;&lt; 8 | data2 &lt;&lt; 16).</summary>
		public static ArrayList Sent = ArrayList.Synchronized(new ArrayList());

		/// <summary>The stand-in device is always open.</summary>
		public static void OpenMidi() { }

		public static void Play(MidiEvent ev) { Sent.Add(ev.Message); }
	}

	public abstract class MidiEvent
	{
		internal abstract int Message { get; }
		protected static int Pack(int status, byte channel, int data1, int data2)
		{
			return (status | (channel & 0x0F)) | ((data1 & 0x7F) << 8) | ((data2 & 0x7F) << 16);
		}
		/// <summary>Note text such as "C5", "C#5" or "Db5" to its number: C0 is 0, C5 is 60.</summary>
		protected static int NoteNumber(string note)
		{
			int pitch = "C D EF G A B".IndexOf(char.ToUpper(note[0]));
			int i = 1;
			if(note[i] == '#') { pitch++; i++; }
			else if(note[i] == 'b') { pitch--; i++; }
			return int.Parse(note.Substring(i)) * 12 + pitch;
		}
	}

	public class NoteOn : MidiEvent
	{
		int message;
		public NoteOn(long deltaTime, byte channel, string note, byte velocity)
		{ message = Pack(0x90, channel, NoteNumber(note), velocity); }
		internal override int Message { get { return message; } }
	}

	public class NoteOff : MidiEvent
	{
		int message;
		public NoteOff(long deltaTime, byte channel, string note, byte velocity)
		{ message = Pack(0x80, channel, NoteNumber(note), velocity); }
		internal override int Message { get { return message; } }
	}

	public class ProgramChange : MidiEvent
	{
		int message;
		public ProgramChange(long deltaTime, byte channel, GeneralMidiInstruments instrument)
		{ message = Pack(0xC0, channel, (int)instrument, 0); }
		internal override int Message { get { return message; } }
	}

	public class Controller : MidiEvent
	{
		int message;
		public Controller(long deltaTime, byte channel, byte number, byte value)
		{ message = Pack(0xB0, channel, number, value); }
		internal override int Message { get { return message; } }
	}

	public class PitchWheel : MidiEvent
	{
		int message;
		/// <summary>position is 0..0x3FFF, centre 0x2000: sent as low and high 7 bits.</summary>
		public PitchWheel(long deltaTime, byte channel, int position)
		{ message = Pack(0xE0, channel, position & 0x7F, (position >> 7) & 0x7F); }
		internal override int Message { get { return message; } }
	}
}
