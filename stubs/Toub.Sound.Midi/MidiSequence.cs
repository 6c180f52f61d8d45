// Stand-in for Toub.Sound.Midi's MidiSequence: reading a MIDI file is handed on to NAudio.Midi.
using NAudio.Midi;

namespace Toub.Sound.Midi
{
	public class MidiSequence
	{
		int tracks;

		public static MidiSequence Import(string path)
		{
			MidiSequence seq = new MidiSequence();
			seq.tracks = new MidiFile(path, false).Tracks;
			return seq;
		}

		public int NumberOfTracks { get { return tracks; } }
	}
}
