namespace AudioAssembly.Controls
{
    /// <summary>
    /// The keys of the MIDI keyboard in rising pitch, octaves 0 to 9. A sharp (s) and the flat (f)
    /// of the next note are separate names for the same key; the name turns into note text with s
    /// as # and f as b, e.g. Cs3 is C#3 and Df3 is Db3.
    /// </summary>
    public enum MidiKey
    {
        C0, Cs0, Df0, D0, Ds0, Ef0, E0, F0, Fs0, Gf0, G0, Gs0, Af0, A0, As0, Bf0, B0,
        C1, Cs1, Df1, D1, Ds1, Ef1, E1, F1, Fs1, Gf1, G1, Gs1, Af1, A1, As1, Bf1, B1,
        C2, Cs2, Df2, D2, Ds2, Ef2, E2, F2, Fs2, Gf2, G2, Gs2, Af2, A2, As2, Bf2, B2,
        C3, Cs3, Df3, D3, Ds3, Ef3, E3, F3, Fs3, Gf3, G3, Gs3, Af3, A3, As3, Bf3, B3,
        C4, Cs4, Df4, D4, Ds4, Ef4, E4, F4, Fs4, Gf4, G4, Gs4, Af4, A4, As4, Bf4, B4,
        C5, Cs5, Df5, D5, Ds5, Ef5, E5, F5, Fs5, Gf5, G5, Gs5, Af5, A5, As5, Bf5, B5,
        C6, Cs6, Df6, D6, Ds6, Ef6, E6, F6, Fs6, Gf6, G6, Gs6, Af6, A6, As6, Bf6, B6,
        C7, Cs7, Df7, D7, Ds7, Ef7, E7, F7, Fs7, Gf7, G7, Gs7, Af7, A7, As7, Bf7, B7,
        C8, Cs8, Df8, D8, Ds8, Ef8, E8, F8, Fs8, Gf8, G8, Gs8, Af8, A8, As8, Bf8, B8,
        C9, Cs9, Df9, D9, Ds9, Ef9, E9, F9, Fs9, Gf9, G9, Gs9, Af9, A9, As9, Bf9, B9
    }

    public partial class MidiNote
    {
        public MidiNote(MidiKey key)
        {
            this.key = key;
        }
    }
}
