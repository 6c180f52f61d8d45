/*
 * Draws a piano keyboard for a range of MidiKey values and turns left-button mouse presses into
 * MIDI note-on and note-off messages sent through MidiPlayer. BuildKeyLists turns the range into
 * MidiNote objects split into major and minor lists. PositionKeys lays their rectangles across the
 * control, and OnPaint draws them through a back buffer. Every press and release goes through the
 * ActiveNote setter, which releases the previous note, presses the new one on the channel of the
 * current MidiTrackInfo, raises the events and starts a timer that ends the note after
 * MaximumDuration milliseconds. MidiTrackInfo keeps a static registry of tracks and sends a
 * program change when its instrument changes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Timers;
using System.Windows.Forms;
using Toub.Sound.Midi;

namespace AudioAssembly.Controls
{
    /// <summary>
    /// Raised with the control's current track, which may be null, and the note that was pressed or
    /// released.
    /// </summary>
    public delegate void MidiNoteHandler(object sender, MidiTrackInfo track, MidiNote note);
    public delegate void MidiKeyboardHandler(object sender);

    /// <summary>
    /// Holds at most one sounding note at a time; the key range runs from minnote to maxnote
    /// inclusive and defaults to C3 through C4.
    /// </summary>
    public class MidiKeyboardControl : UserControl
    {
        MidiKey minnote = MidiKey.C3;
        MidiKey maxnote = MidiKey.C4;
        Bitmap _backBuffer = null;

        /// <summary>
        /// alAllKeys holds every shown key in ascending MidiKey order; the major and minor lists
        /// share the same MidiNote objects, so a pressed flag set on a note is seen in every list.
        /// </summary>
        ArrayList alMajorKeys = new ArrayList();
        ArrayList alMinorKeys = new ArrayList();
        ArrayList alAllKeys = new ArrayList();

        MidiNote activenote = null;
        MidiTrackInfo track = null;
        /// <summary>
        /// Releases a held note once Interval milliseconds pass; its interval is exposed as
        /// MaximumDuration.
        /// </summary>
        System.Timers.Timer tmrDuration;

        int velocity = 127;
        /// <summary>
        /// Passed to Press as the NoteOff delay; at zero, Press sends only NoteOn and the note
        /// sounds until Release.
        /// </summary>
        long notelen = 0;
        /// <summary>
        /// When true, assigning the note that is already active releases it and presses it again
        /// instead of doing nothing.
        /// </summary>
        bool duplicates = true;

        //============================================================
        // Events
        //============================================================
        public event MidiNoteHandler NotePressed;
        public event MidiNoteHandler NoteReleased;
        public event MidiKeyboardHandler RangeChanged;
        public event MidiKeyboardHandler TrackChanged;
        public event MidiKeyboardHandler DurationChanged;

        //============================================================
        // Construction / Destruction
        //============================================================
        public MidiKeyboardControl() : base()
        {
            InitializeComponent();

            // User paint, all painting in WM_PAINT and the empty OnPaintBackground together leave
            // OnPaint as the only drawing, which avoids the erase that causes flicker.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);

            // Field initializers have already created the lists, so the Size set in
            // InitializeComponent can run PositionKeys safely on the still-empty lists before this
            // first real build.
            BuildKeyLists();
        }

        protected override void Dispose( bool disposing )
        {
            if(disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private System.ComponentModel.Container components = null;
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tmrDuration = new System.Timers.Timer();
            ((System.ComponentModel.ISupportInitialize)(this.tmrDuration)).BeginInit();
            // 
            // tmrDuration
            // 
            this.tmrDuration.Interval = 1000;
            this.tmrDuration.SynchronizingObject = this;
            this.tmrDuration.Elapsed += new ElapsedEventHandler(tmrDuration_Elapsed);
            // 
            // MidiKeyboardControl
            // 
            this.Name = "MidiKeyboardControl";
            this.Size = new System.Drawing.Size(144, 32);
            this.EnabledChanged += new EventHandler(MidiKeyboardControl_EnabledChanged);
            this.MouseUp += new MouseEventHandler(MidiKeyboardControl_MouseUp);
            this.MouseMove += new MouseEventHandler(MidiKeyboardControl_MouseMove);
            this.MouseDown += new MouseEventHandler(MidiKeyboardControl_MouseDown);
            ((System.ComponentModel.ISupportInitialize)(this.tmrDuration)).EndInit();
        }
        #endregion

        /// <summary>
        /// Rebuilds all three lists from minnote to maxnote inclusive and then lays the keys out,
        /// so it has to run after every range change.
        /// </summary>
        void BuildKeyLists()
        {
            // Clear the lists
            alMinorKeys.Clear();
            alMajorKeys.Clear();
            alAllKeys.Clear();

            MidiNote note = null;

            // Make the list of keys
            for(int i = (int)minnote; i <= (int)maxnote; i++)
            {
                MidiKey key = (MidiKey)i;
                // Names containing "f" are skipped, so a pitch that also has a flat spelling
                // (written with "b" by ToString) gets a single key.
                if(key.ToString().IndexOf("f")!=-1) continue;
                note = new MidiNote(key);
                alAllKeys.Add(note);

                // Sort into major and minor keys
                if(note.IsMajor)
                    alMajorKeys.Add(note);
                else
                    alMinorKeys.Add(note);
            }

            PositionKeys();
        }

        /// <summary>
        /// Each major key gets an equal share of the width; each minor key is half that wide, half
        /// as tall and centred on the right edge of the major key before it. For example, Width 144
        /// with 8 major keys gives kw 18, so a minor key after the first major one spans x 13.5 to
        /// 22.5.
        /// </summary>
        void PositionKeys()
        {
            // Make the rectangles
            float kw = (float)Width / (float)alMajorKeys.Count;
            float x = 0;
            foreach(MidiNote key in alAllKeys)
            {
                if(key.IsMajor)
                {
                    key.Bounds = new RectangleF(x, 0, kw, Height);
                    x += kw;
                }
                else
                    key.Bounds = new RectangleF(x - kw/4, 0, kw/2, Height/2);
            }
        }

        /// <summary>
        /// Tests a point a quarter of the way down, the height where minor keys overlap major ones,
        /// and returns the first key in pitch order whose rectangle holds it, or null past either
        /// end.
        /// </summary>
        public MidiNote KeyAtX(float x)
        {
            PointF pt = new PointF(x,Height/4);
            foreach(MidiNote key in alAllKeys)
                if(key.Bounds.Contains(pt))
                    return key;
            return null;
        }


        //============================================================
        // Public properties
        //============================================================
        public MidiKey Minimum 
        { 
            get { return minnote; }
            set
            {
                // Equal values return early, so the rebuild, RangeChanged and the repaint only
                // happen on a real change.
                if(minnote==value) return;
                if(value>maxnote)
                    { maxnote = value; }
                else
                    minnote = value;
                BuildKeyLists();
                if(RangeChanged!=null) RangeChanged(this);
                // Refresh repaints at once instead of waiting for a queued invalidation.
                this.Refresh();
            }
        }

        public MidiKey Maximum
        { 
            get { return maxnote; }
            set
            {
                if(maxnote==value) return;
                if(value<minnote)
                    { minnote = value; }
                else
                    maxnote = value;
                BuildKeyLists();
                if(RangeChanged!=null) RangeChanged(this);
                this.Refresh();
            }
        }

        public MidiTrackInfo Track
        {
            get { return track; }
            set
            {
                // Notes pressed after this go out on the new track's channel.
                if(track==value) return;
                track = value;
                if(TrackChanged!=null) TrackChanged(this);
            }
        }

        /// <summary>
        /// The time in milliseconds a press may last before the timer releases it; values of 10 or
        /// less keep the timer from starting.
        /// </summary>
        public int MaximumDuration
        {
            get { return (int)tmrDuration.Interval; }
            set
            {
                if(tmrDuration.Interval==value) return;
                tmrDuration.Interval = value;
                if(DurationChanged!=null) DurationChanged(this);
            }
        }

        public MidiNote ActiveNote
        {
            get { return activenote; }
            set
            {
                // Unless this early return skips a duplicate, any held note is released and
                // NoteReleased raised before anything else, even while the control is disabled.
                if(!duplicates && activenote==value) return;
                if(activenote!=null)
                {
                    // Stopping here lets the Start below begin a fresh countdown for the next
                    // note.
                    tmrDuration.Stop();
                    activenote.Release(track,velocity);
                    if(NoteReleased!=null) NoteReleased(this,track,activenote);
                }                    

                if(!Enabled) return;
                activenote = value;
                if(activenote!=null)
                {
                    activenote.Press(track,velocity,notelen);
                    if(NotePressed!=null) NotePressed(this,track,activenote);

                    // With an interval of 10 ms or less the timer stays off and the note is held
                    // until the mouse button is released.
                    if((int)tmrDuration.Interval>10)
                        tmrDuration.Start();
                }
                this.Refresh();
            }
        }

        public int Velocity
        {
            get { return velocity; }
            // Clamped to the MIDI data range; for example 200 becomes 127 and -5 becomes 0.
            set { velocity = Math.Min(Math.Max(value,0),127); }
        }

        public bool AllowDuplicates
        {
            get { return duplicates; }
            set { duplicates = value; }
        }

        //============================================================
        // Rendering
        //============================================================
        protected override void OnPaint(PaintEventArgs e)
        {
            // Made at client size on first use; OnSizeChanged disposes it so the next paint makes
            // one at the new size.
            if(_backBuffer == null)
                _backBuffer = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
            Graphics g = Graphics.FromImage(_backBuffer);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(BackColor);

            // Major keys are drawn first so the minor keys, which overlap them, stay on top.
            foreach(MidiNote n in alMajorKeys)
                n.Draw(g);
            foreach(MidiNote n in alMinorKeys)
                n.Draw(g);

            g.Dispose();
            // The finished frame is copied to the screen in a single call.
            e.Graphics.DrawImageUnscaled(_backBuffer,0,0);
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // No background?  Required to elimnate flicker.
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            if(_backBuffer != null)
            {
                _backBuffer.Dispose();
                _backBuffer = null;
            }
            // Key bounds follow the new size before the repaint.
            PositionKeys();
            base.OnSizeChanged (e);
            this.Refresh();
        }


        //============================================================
        // Handling mouse events (to emulate keyboard)
        //============================================================
        void MidiKeyboardControl_MouseDown(object sender, MouseEventArgs e)
        {
            if(e.Button == MouseButtons.Left)
            {
                // Minor keys are hit-tested first because their rectangles lie over the major
                // keys; a click on no key does nothing.
                foreach(MidiNote note in alMinorKeys)
                {
                    if(note.Bounds.Contains(new Point(e.X,e.Y)))
                    {
                        // Press the key
                        ActiveNote = note;
                        return;
                    }
                }

                foreach(MidiNote note in alMajorKeys)
                {
                    if(note.Bounds.Contains(new Point(e.X,e.Y)))
                    {
                        // Press the key
                        ActiveNote = note;
                        return;
                    }
                }
            }
        }

        void MidiKeyboardControl_MouseUp(object sender, MouseEventArgs e)
        {
            // Clearing the note sends its NoteOff and raises NoteReleased.
            if(e.Button == MouseButtons.Left)
                ActiveNote = null;
        }

        void MidiKeyboardControl_MouseMove(object sender, MouseEventArgs e)
        {
            // WinForms holds Capture while a button is down over the control, and the timer clears
            // it, so after a timed-out note, dragging presses nothing until the next click.
            if(!Capture) return;
            if(e.Button == MouseButtons.Left)
            {
                foreach(MidiNote note in alMinorKeys)
                {
                    if(note.Bounds.Contains(new Point(e.X,e.Y)))
                    {
                        // Press the key
                        if(note!=ActiveNote)
                            ActiveNote = note;
                        return;
                    }
                }

                foreach(MidiNote note in alMajorKeys)
                {
                    if(note.Bounds.Contains(new Point(e.X,e.Y)))
                    {
                        // Press the key
                        if(note!=ActiveNote)
                            ActiveNote = note;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread because the timer's SynchronizingObject is this control.
        /// </summary>
        void tmrDuration_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stop the timer
            tmrDuration.Stop();
            ActiveNote = null;
            // Stop capturing the mouse
            Capture = false;
        }
        void MidiKeyboardControl_EnabledChanged(object sender, EventArgs e)
        {
            // Disabling the control releases any held note.
            if(!Enabled && ActiveNote!=null)
                ActiveNote = null;
        }
    }

    //================================================================
    // The MidiNote
    //================================================================
    public partial class MidiNote
    {
        //================================================================
        // Basic properties
        //================================================================
        MidiKey key;
        /// <summary>
        /// Changing the key does not move Bounds; positions come only from PositionKeys.
        /// </summary>
        public MidiKey Key 
        {
            get { return key; }
            set { key = value; }
        }


        //================================================================
        // Calculated properties (read-only)
        //================================================================
        bool pressed;
        public bool IsPressed
        { get { return pressed; } }

        public bool IsMinor
        {
            // Depends only on the length of the enum name: three characters count as minor and two
            // as major.
            get { return (key.ToString().Length==3); }
        }

        public bool IsMajor
        {
            get { return (key.ToString().Length==2); }
        }
        
        public bool IsSharp
        {
            // True when the second character of the name is "s"; IsFlat makes the same check for
            // "f".
            get { return (key.ToString().IndexOf("s")==1); }
        }

        public bool IsFlat
        {
            get { return (key.ToString().IndexOf("f")==1); }
        }


        //================================================================
        // Geometry properties
        //================================================================
        RectangleF bounds;
        public RectangleF Bounds 
        { 
            get { return bounds; }
            set { bounds = value; }
        }

        /// <summary>
        /// These accessors all edit the one bounds field, so a change made here goes straight into
        /// the stored rectangle.
        /// </summary>
        public PointF Location
        {
            get { return bounds.Location; }
            set { bounds.Location = value; }
        }

        public SizeF Size
        {
            get { return bounds.Size; }
            set { bounds.Size = value; }
        }

        public float Left
        {
            get { return bounds.X; }
            set { bounds.X = value; }
        }

        public float Top
        {
            get { return bounds.Y; }
            set { bounds.Y = value; }
        }

        public float Right
        {
            get { return bounds.Left + bounds.Width; }
        }

        public float Bottom
        {
            get { return bounds.Top + bounds.Height; }
        }

        public float Width
        {
            get { return bounds.Width; }
            set { bounds.Width = value; }
        }

        public float Height
        {
            get { return bounds.Height; }
            set { bounds.Height = value; }
        }

        //================================================================
        // Play / Release the note
        //================================================================
        public void Press(MidiTrackInfo track, int velocity, long notelen)
        {
            // The channel is the track number minus one, or 0 when there is no track, and the note
            // is sent by the text name from ToString.
            MidiPlayer.Play(new NoteOn(0, (byte)(track==null?0:track.Number-1), this.ToString(), (byte)velocity));
            // A nonzero notelen also queues a NoteOff after that delay.
            if(notelen!=0)
                MidiPlayer.Play(new NoteOff(notelen, (byte)(track==null?0:track.Number-1), this.ToString(), (byte)velocity));
            pressed = true;
        }

        public void Release(MidiTrackInfo track, int velocity)
        {
            // Uses the same channel rule as Press, so the note-off reaches the channel the note
            // was started on while the track is unchanged.
            MidiPlayer.Play(new NoteOff(0, (byte)(track==null?0:track.Number-1), this.ToString(), (byte)velocity));
            pressed = false;
        }

        //================================================================
        // The rendering brushes
        //================================================================
        static Pen minoroutline = new Pen(Color.DarkGray,1);
        static Brush minorfill = new SolidBrush(Color.Black);
        static Brush minorpress = new SolidBrush(Color.Purple);

        static Pen majoroutline = new Pen(Color.LightGray,1);
        static Brush majorfill = new SolidBrush(Color.White);
        static Brush majorpress = new SolidBrush(Color.Magenta);

        //================================================================
        // Drawing method
        //================================================================
        public void Draw(Graphics g)
        {
            if(IsMajor)
            {
                if(!IsPressed)
                    g.FillRectangle(majorfill,bounds);
                else
                    g.FillRectangle(majorpress,bounds);
                g.DrawRectangle(majoroutline,Left,Top,Width,Height);

                // Only C3 gets a black dot as a landmark: a circle as wide as the key whose bottom
                // sits Height/8 above the key's bottom. For a key 18 wide and 32 tall, it spans y
                // 10 to 28.
                if(key==MidiKey.C3)
                    g.FillEllipse(Brushes.Black,Left,Bottom-Height/8-Width,Width,Width);
            }
            else
            {
                if(!IsPressed)
                    g.FillRectangle(minorfill,bounds);
                else
                    g.FillRectangle(minorpress,bounds);
                g.DrawRectangle(minoroutline,Left,Top,Width,Height);
            }
        }


        //=========================================================
        /// <summary>
        /// Converts the key into the text name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A name such as "Cs3" becomes "C#3"; Parse turns the text back, ignoring case.
            return key.ToString().Replace("s","#").Replace("f","b");
        }

        /// <summary>
        /// Converts the text name into the key
        /// </summary>
        /// <returns></returns>
        public static MidiKey Parse(string key)
        {
            // Text that matches no MidiKey name makes Enum.Parse throw.
            return (MidiKey)Enum.Parse(typeof(MidiKey),key.Replace("#","s").Replace("b","f"),true);
        }

    }


    //================================================================
    // The MidiTrackInfo
    //================================================================
    public class MidiTrackInfo
    {
        /// <summary>
        /// Matches the sixteen MIDI channels; tracks are numbered from 1 and sent as Number minus
        /// one.
        /// </summary>
        public const int MAX_TRACK = 16;
        /// <summary>
        /// Each constructed track adds itself, and nothing in this class removes one, so every
        /// instance stays reachable through this list.
        /// </summary>
        public static ArrayList Instances = new ArrayList();

        int tracknum;
        GeneralMidiInstruments instrument;

        public event EventHandler PatchChange;

        //============================================================
        // Constructors / Destructors
        //============================================================
        public MidiTrackInfo(int newnum, GeneralMidiInstruments newinstrum)
        {
            tracknum = newnum;
            instrument = newinstrum;
            Instances.Add(this);
        }

        /// <summary>
        /// A linear search that returns the first registered track with that number, or null.
        /// </summary>
        public static MidiTrackInfo FromTrackNumber(int num)
        {
            foreach(MidiTrackInfo track in Instances)
                if(track.Number==num) return track;
            return null;
        }
        
        //============================================================
        // Track number
        //============================================================
        public int Number
        {
            get { return tracknum; }
        }

        //============================================================
        // The instrument
        //============================================================
        public GeneralMidiInstruments Instrument
        {
            get { return instrument; }
            set
            {
                if(instrument==value) return;
                instrument = value;
                // The program change is sent only when the instrument actually changes; the
                // constructor sends none.
                MidiPlayer.Play(new ProgramChange(0, (byte)(tracknum-1), instrument));
                if(PatchChange!=null) PatchChange(this,new EventArgs());
            }
        }

        //============================================================
        // Percussion?
        //============================================================
        public bool IsPercussion
        {
            // Track 10 maps to channel index 9, the General MIDI percussion channel.
            get { return (Number==10); }
        }

        //============================================================
        // Public description string
        //============================================================
        public override string ToString()
        {
            if(IsPercussion)    return "(" + Number + ") Percussion";
            else                return "(" + Number + ") " + Instrument;
        }
    }

}
