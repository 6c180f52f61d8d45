/*
 * An ecology item that turns two socket inputs into notes on a MIDI keyboard control: socket 0
 * picks a key by horizontal position and socket 1 sets velocity. The two combo boxes set the
 * keyboard's note range, the duration box its maximum note length, and two picture-box toggles
 * switch muting and repeat-versus-hold. Each instance adds itself to the shared AudioPlug.Items
 * list under a lock when built and removes itself on Dispose. ToXML and FromXML save and restore
 * the track number, range, duration, duplicate and mute settings as attributes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using CambienceEcology;
using CambienceAssembly;
using AudioAssembly.Controls;

namespace AudioAssembly
{
	public class InstrumentItem : EcologyItem, IMutableItem
	{
		/// <summary>
		/// Note names shared by every instance and built once in the static constructor, with "s"
		/// shown as "#" so they read as display names.
		/// </summary>
		private static ArrayList alNotes;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmbLower;
		private System.Windows.Forms.ComboBox cmbUpper;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Panel panel1;
		private CambienceEcology.Controls.MagnitudeBar mbNote;
		private System.Windows.Forms.TextBox txtTrack;
		private MidiTrackInfo track = null;
		private AudioAssembly.Controls.MidiKeyboardControl midiKeyboardControl1;
		private CambienceEcology.Controls.MagnitudeBar mbVelocity;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown nudDuration;
		private System.Windows.Forms.PictureBox pbMute;
		private System.Windows.Forms.PictureBox pbDuplicate;

		static InstrumentItem()
		{
			alNotes = new ArrayList();

			foreach (AudioAssembly.Controls.MidiKey key in Enum.GetValues(typeof(AudioAssembly.Controls.MidiKey)))
			{
				// no flats
				if (key.ToString().IndexOf("f") == -1)
					alNotes.Add(key.ToString().Replace("s", "#"));
			}

			// The range handler treats a larger list index as the lower note, so it depends on
			// this reversed order.
			alNotes.Reverse();
			// MIDI output is opened once per process, before any instance exists.
			Toub.Sound.Midi.MidiPlayer.OpenMidi();
		}

		public InstrumentItem() : base()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			this.Icon = Bitmap.FromStream(base.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.music_small.gif"));
			iUnmute = Bitmap.FromStream(base.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.sound_small.gif"));
			iMute = Bitmap.FromStream(base.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.mute_small.gif"));
			iRepeat = Bitmap.FromStream(base.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.repeatnote.gif"));
			iHold = Bitmap.FromStream(base.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.holdnote.gif"));

			cmbLower.Items.AddRange(alNotes.ToArray());
			// Setting cmbLower alone leaves cmbUpper at -1, so the range handler returns early.
			// Setting cmbUpper then applies C2 to C5 to the keyboard, replacing the designer's C3
			// to C6.
			cmbLower.SelectedItem = "C2";
			cmbUpper.Items.AddRange(alNotes.ToArray());
			cmbUpper.SelectedItem = "C5";
			pbMute.Image = iUnmute;
			pbDuplicate.Image = iHold;

			Mute = false;
			Duplicate = false;

			// Sockets are added in the order the switch in Socket_NotifyUpdate expects: index 0
			// for note, index 1 for velocity. Each 15-pixel socket is centred on its bar, e.g.
			// mbNote at top 112 with height 24 gives 112 + 9/2 = 116.
			this.AddSocket(new ItemSocket(), mbNote.Top + (mbNote.Height - 15)/2, null);
			this.AddSocket(new ItemSocket(), mbVelocity.Top + (mbVelocity.Height - 15)/2, null);
			lock (AudioPlug.Items)
				AudioPlug.Items.Add(this);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Removed under the same lock used when the item was added to the shared list.
			lock (AudioPlug.Items)
				AudioPlug.Items.Remove(this);

			midiKeyboardControl1.ActiveNote = null;

			if (disposing)
				if( components != null )
					components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.cmbLower = new System.Windows.Forms.ComboBox();
			this.cmbUpper = new System.Windows.Forms.ComboBox();
			this.mbNote = new CambienceEcology.Controls.MagnitudeBar();
			this.label4 = new System.Windows.Forms.Label();
			this.mbVelocity = new CambienceEcology.Controls.MagnitudeBar();
			this.panel1 = new System.Windows.Forms.Panel();
			this.pbDuplicate = new System.Windows.Forms.PictureBox();
			this.pbMute = new System.Windows.Forms.PictureBox();
			this.label3 = new System.Windows.Forms.Label();
			this.nudDuration = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.txtTrack = new System.Windows.Forms.TextBox();
			this.midiKeyboardControl1 = new AudioAssembly.Controls.MidiKeyboardControl();
			this.pnlTitlebar.SuspendLayout();
			this.pnlMain.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudDuration)).BeginInit();
			this.SuspendLayout();
			// 
			// lblCaption
			// 
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size(144, 24);
			this.lblCaption.Text = "Instrument";
			this.toolTip.SetToolTip(this.lblCaption, "Click and drag the titlebar of this item to move it in the ecology.");
			// 
			// pbIcon
			// 
			this.pbIcon.Name = "pbIcon";
			this.toolTip.SetToolTip(this.pbIcon, "Click and drag the titlebar of this item to move it in the ecology.");
			// 
			// pnlTitlebar
			// 
			this.pnlTitlebar.Name = "pnlTitlebar";
			this.pnlTitlebar.Size = new System.Drawing.Size(166, 24);
			this.toolTip.SetToolTip(this.pnlTitlebar, "Click and drag the titlebar of this item to move it in the ecology.");
			// 
			// pnlMain
			// 
			this.pnlMain.Controls.Add(this.midiKeyboardControl1);
			this.pnlMain.Controls.Add(this.panel1);
			this.pnlMain.Controls.Add(this.mbVelocity);
			this.pnlMain.Controls.Add(this.mbNote);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(168, 208);
			this.pnlMain.Controls.SetChildIndex(this.pnlTitlebar, 0);
			this.pnlMain.Controls.SetChildIndex(this.mbNote, 0);
			this.pnlMain.Controls.SetChildIndex(this.mbVelocity, 0);
			this.pnlMain.Controls.SetChildIndex(this.panel1, 0);
			this.pnlMain.Controls.SetChildIndex(this.midiKeyboardControl1, 0);
			this.btnClose.Location = new System.Drawing.Point(149, 4);
			this.btnClose.Name = "btnClose";
			this.toolTip.SetToolTip(this.btnClose, "Close Button - Click here to remove this item.");
			this.btnHide.Location = new System.Drawing.Point(133, 4);
			this.btnHide.Name = "btnHide";
			this.toolTip.SetToolTip(this.btnHide, "Minimize Button - Click here to minimize this item.");
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(8, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 18);
			this.label1.TabIndex = 6;
			this.label1.Text = "Range:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cmbLower
			// 
			this.cmbLower.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbLower.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cmbLower.Location = new System.Drawing.Point(56, 32);
			this.cmbLower.Name = "cmbLower";
			this.cmbLower.Size = new System.Drawing.Size(48, 20);
			this.cmbLower.TabIndex = 7;
			this.toolTip.SetToolTip(this.cmbLower, "Lower note in Keyboard range.");
			this.cmbLower.SelectedIndexChanged += new System.EventHandler(this.cmbLower_SelectedIndexChanged);
			// 
			// cmbUpper
			// 
			this.cmbUpper.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cmbUpper.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbUpper.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cmbUpper.Location = new System.Drawing.Point(115, 32);
			this.cmbUpper.Name = "cmbUpper";
			this.cmbUpper.Size = new System.Drawing.Size(48, 20);
			this.cmbUpper.TabIndex = 8;
			this.toolTip.SetToolTip(this.cmbUpper, "Upper note in Keyboard range.");
			this.cmbUpper.SelectedIndexChanged += new System.EventHandler(this.cmbLower_SelectedIndexChanged);
			// 
			// mbNote
			// 
			this.mbNote.AllowClick = false;
			this.mbNote.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mbNote.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbNote.BarForeColor = System.Drawing.Color.Aqua;
			this.mbNote.Caption = "Note Level";
			this.mbNote.CenterIndicator = true;
			this.mbNote.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbNote.DecimalSnap = -1;
			this.mbNote.Default = 0;
			this.mbNote.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbNote.HilightBackBar = false;
			this.mbNote.HilightCenterIndicator = true;
			this.mbNote.HilightForeBar = true;
			this.mbNote.Location = new System.Drawing.Point(8, 112);
			this.mbNote.Maximum = 1;
			this.mbNote.Minimum = 0;
			this.mbNote.Name = "mbNote";
			this.mbNote.Origin = 0;
			this.mbNote.Size = new System.Drawing.Size(152, 24);
			this.mbNote.TabIndex = 12;
			this.toolTip.SetToolTip(this.mbNote, "Corresponds to a key on the keyboard.");
			this.mbNote.Value = 0;
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label4.Location = new System.Drawing.Point(101, 32);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(16, 18);
			this.label4.TabIndex = 13;
			this.label4.Text = "to";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// mbVelocity
			// 
			this.mbVelocity.AllowClick = true;
			this.mbVelocity.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mbVelocity.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbVelocity.BarForeColor = System.Drawing.Color.Lime;
			this.mbVelocity.Caption = "Velocity";
			this.mbVelocity.CenterIndicator = false;
			this.mbVelocity.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbVelocity.DecimalSnap = 0;
			this.mbVelocity.Default = 127;
			this.mbVelocity.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbVelocity.HilightBackBar = false;
			this.mbVelocity.HilightCenterIndicator = true;
			this.mbVelocity.HilightForeBar = true;
			this.mbVelocity.Location = new System.Drawing.Point(8, 176);
			this.mbVelocity.Maximum = 127;
			this.mbVelocity.Minimum = 0;
			this.mbVelocity.Name = "mbVelocity";
			this.mbVelocity.Origin = 0;
			this.mbVelocity.Size = new System.Drawing.Size(152, 24);
			this.mbVelocity.TabIndex = 14;
			this.toolTip.SetToolTip(this.mbVelocity, "The volume of the individual note.");
			this.mbVelocity.Value = 127;
			this.mbVelocity.ValueChanged += new System.EventHandler(this.mbVelocity_ValueChanged);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.BackColor = System.Drawing.SystemColors.ControlLight;
			this.panel1.Controls.Add(this.pbDuplicate);
			this.panel1.Controls.Add(this.pbMute);
			this.panel1.Controls.Add(this.label3);
			this.panel1.Controls.Add(this.nudDuration);
			this.panel1.Controls.Add(this.label2);
			this.panel1.Controls.Add(this.txtTrack);
			this.panel1.Controls.Add(this.cmbUpper);
			this.panel1.Controls.Add(this.cmbLower);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.label4);
			this.panel1.Location = new System.Drawing.Point(0, 24);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(168, 80);
			this.panel1.TabIndex = 15;
			// 
			// pbDuplicate
			// 
			this.pbDuplicate.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbDuplicate.Location = new System.Drawing.Point(144, 56);
			this.pbDuplicate.Name = "pbDuplicate";
			this.pbDuplicate.Size = new System.Drawing.Size(18, 18);
			this.pbDuplicate.TabIndex = 28;
			this.pbDuplicate.TabStop = false;
			this.toolTip.SetToolTip(this.pbDuplicate, "Toggle note repetition versus hold");
			this.pbDuplicate.Click += new System.EventHandler(this.pbDuplicate_Click);
			// 
			// pbMute
			// 
			this.pbMute.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbMute.Location = new System.Drawing.Point(144, 8);
			this.pbMute.Name = "pbMute";
			this.pbMute.Size = new System.Drawing.Size(18, 18);
			this.pbMute.TabIndex = 27;
			this.pbMute.TabStop = false;
			this.toolTip.SetToolTip(this.pbMute, "Toggle track muting on and off.");
			this.pbMute.Click += new System.EventHandler(this.pbMute_Click);
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.Location = new System.Drawing.Point(112, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(16, 18);
			this.label3.TabIndex = 25;
			this.label3.Text = "ms";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// nudDuration
			// 
			this.nudDuration.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nudDuration.Increment = new System.Decimal(new int[] {
			50,
			0,
			0,
			0});
			this.nudDuration.Location = new System.Drawing.Point(56, 56);
			this.nudDuration.Maximum = new System.Decimal(new int[] {
			10000,
			0,
			0,
			0});
			this.nudDuration.Minimum = new System.Decimal(new int[] {
			10,
			0,
			0,
			0});
			this.nudDuration.Name = "nudDuration";
			this.nudDuration.Size = new System.Drawing.Size(56, 18);
			this.nudDuration.TabIndex = 24;
			this.nudDuration.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.nudDuration, "Maximum duration of the note.");
			this.nudDuration.Value = new System.Decimal(new int[] {
			1000,
			0,
			0,
			0});
			this.nudDuration.ValueChanged += new System.EventHandler(this.nudDuration_ValueChanged);
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.Location = new System.Drawing.Point(8, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(48, 18);
			this.label2.TabIndex = 23;
			this.label2.Text = "Duration:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtTrack
			// 
			this.txtTrack.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtTrack.BackColor = System.Drawing.SystemColors.Control;
			this.txtTrack.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtTrack.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtTrack.Location = new System.Drawing.Point(8, 8);
			this.txtTrack.Multiline = true;
			this.txtTrack.Name = "txtTrack";
			this.txtTrack.ReadOnly = true;
			this.txtTrack.Size = new System.Drawing.Size(132, 18);
			this.txtTrack.TabIndex = 22;
			this.txtTrack.Text = "(no track)";
			this.toolTip.SetToolTip(this.txtTrack, "The track number and instrument patch name.");
			// 
			// midiKeyboardControl1
			// 
			this.midiKeyboardControl1.ActiveNote = null;
			this.midiKeyboardControl1.AllowDuplicates = false;
			this.midiKeyboardControl1.Location = new System.Drawing.Point(12, 136);
			this.midiKeyboardControl1.Maximum = AudioAssembly.Controls.MidiKey.C6;
			this.midiKeyboardControl1.MaximumDuration = 1000;
			this.midiKeyboardControl1.Minimum = AudioAssembly.Controls.MidiKey.C3;
			this.midiKeyboardControl1.Name = "midiKeyboardControl1";
			this.midiKeyboardControl1.Size = new System.Drawing.Size(145, 32);
			this.midiKeyboardControl1.TabIndex = 22;
			this.midiKeyboardControl1.Track = null;
			this.midiKeyboardControl1.Velocity = 127;
			// 
			// InstrumentItem
			// 
			this.Caption = "Instrument";
			this.Name = "InstrumentItem";
			this.Size = new System.Drawing.Size(168, 208);
			this.pnlTitlebar.ResumeLayout(false);
			this.pnlMain.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nudDuration)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The setter unsubscribes from the old track's PatchChange before swapping, so a replaced
		/// track no longer rewrites the label. A null value leaves "(no track)".
		/// </summary>
		public MidiTrackInfo Track
		{
			set
			{
				if (track != null)
				{
					track.PatchChange -= new EventHandler(track_PatchChange);
					this.midiKeyboardControl1.Track = null;
					this.txtTrack.Text = "(no track)";
				}

				track = value;

				if (track != null)
				{
					track.PatchChange += new EventHandler(track_PatchChange);
					this.midiKeyboardControl1.Track = track;
					this.txtTrack.Text = track.ToString();
				}
			}
			get { return track; }
		}

		/// <summary>
		/// No field of its own: the state lives in the keyboard's AllowDuplicates, and the button
		/// image only follows it.
		/// </summary>
		public bool Duplicate
		{
			set
			{
				if (value == Duplicate)
					return;
				this.pbDuplicate.Image = value ? iRepeat : iHold;
				this.midiKeyboardControl1.AllowDuplicates = value;
			}
			get { return this.midiKeyboardControl1.AllowDuplicates; }
		}

		/// <summary>
		/// For index 0 the input is rescaled across the keyboard's pixel width, e.g. width 145
		/// gives 0 to 144, and the key under that x becomes active. For index 1 it is rescaled to
		/// the bar's 0 to 127. Any other index is ignored.
		/// </summary>
		protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
		{
			switch (index)
			{
				case 0: // note
					mbNote.ScaleData = newdata;
					this.midiKeyboardControl1.ActiveNote =
						this.midiKeyboardControl1.KeyAtX(newdata.Rescale(0, this.midiKeyboardControl1.Width - 1));
					break;
				case 1: // velocity
					mbVelocity.Value = newdata.Rescale(mbVelocity.Minimum, mbVelocity.Maximum);
					this.midiKeyboardControl1.Velocity = (int)mbVelocity.Value;
					break;
			}
		}

		/// <summary>
		/// The track attribute is written only when a track is set. The range is saved as MidiKey
		/// names, duration as a whole number, and the flags as "True" or "False".
		/// </summary>
		public override XmlElement  ToXML(XmlDocument  xDoc)
		{
			XmlAttribute xmlAttribute = null;
			XmlElement xEl = base.ToXML(xDoc);

			// Extra properties
			if (this.track != null)
			{
				xmlAttribute = xDoc.CreateAttribute("", "track", "");
				xmlAttribute.InnerText = this.track.Number.ToString();
				xEl.Attributes.Append(xmlAttribute);
			}

			xmlAttribute = xDoc.CreateAttribute("", "lower", "");
			xmlAttribute.InnerText = this.midiKeyboardControl1.Minimum.ToString();
			xEl.Attributes.Append(xmlAttribute);

			xmlAttribute = xDoc.CreateAttribute("", "upper", "");
			xmlAttribute.InnerText = this.midiKeyboardControl1.Maximum.ToString();
			xEl.Attributes.Append(xmlAttribute);

			xmlAttribute = xDoc.CreateAttribute("", "duration", "");
			xmlAttribute.InnerText = ((int)this.nudDuration.Value).ToString();
			xEl.Attributes.Append(xmlAttribute);

			xmlAttribute = xDoc.CreateAttribute("", "duplicate", "");
			xmlAttribute.InnerText = this.Duplicate.ToString();
			xEl.Attributes.Append(xmlAttribute);

			xmlAttribute = xDoc.CreateAttribute("", "mute", "");
			xmlAttribute.InnerText = this.Mute.ToString();
			xEl.Attributes.Append(xmlAttribute);

			return xEl;
		}

		/// <summary>
		/// Apart from track, every attribute read here must be present, or reading InnerText throws
		/// NullReferenceException.
		/// </summary>
		public override void  FromXML(XmlNode xNode)
		{
			base.FromXML (xNode);
			if (xNode.Attributes["track"] != null)
				this.Track = MidiTrackInfo.FromTrackNumber(int.Parse((xNode.Attributes["track"].InnerText)));
			// Saved values are key names such as "Cs4", so they are turned into the display form
			// that the combo lists hold. The upper note is cleared first, so the range is checked
			// only once both saved notes are in.
			this.cmbUpper.SelectedIndex = -1;
			this.cmbLower.SelectedItem = xNode.Attributes["lower"].InnerText.Replace("s", "#").Replace("f", "b");
			this.cmbUpper.SelectedItem = xNode.Attributes["upper"].InnerText.Replace("s", "#").Replace("f", "b");
			this.nudDuration.Value = int.Parse(xNode.Attributes["duration"].InnerText);
			this.Duplicate = bool.Parse(xNode.Attributes["duplicate"].InnerText);
			this.Mute = bool.Parse(xNode.Attributes["mute"].InnerText);
		}

		/// <summary>
		/// Handles both combos. A larger index means a lower note, so if cmbLower's index is the
		/// smaller one, the two are swapped, e.g. lower 10 and upper 20 become lower 20 and upper
		/// 10. Each swap re-enters this handler.
		/// </summary>
		private void cmbLower_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (cmbLower.SelectedIndex == -1 || cmbUpper.SelectedIndex == -1)
				return;

			int upperIdx, lowerIdx;

			lowerIdx = Math.Max(cmbLower.SelectedIndex, cmbUpper.SelectedIndex);
			upperIdx = Math.Min(cmbLower.SelectedIndex, cmbUpper.SelectedIndex);

			if (cmbLower.SelectedIndex < cmbUpper.SelectedIndex)
			{
				// they're inverted
				cmbLower.SelectedIndex = lowerIdx;
				cmbUpper.SelectedIndex = upperIdx;
			}

			// Display names are turned back into key names ("#" to "s", "b" to "f") for
			// MidiNote.Parse.
			this.midiKeyboardControl1.Maximum = AudioAssembly.Controls.MidiNote.Parse(cmbUpper.SelectedItem.ToString().Replace("#", "s").Replace("b", "f"));
			this.midiKeyboardControl1.Minimum = AudioAssembly.Controls.MidiNote.Parse(cmbLower.SelectedItem.ToString().Replace("#", "s").Replace("b", "f"));
		}

		/// <summary>
		/// Refreshes the label with the track's new text after a patch change.
		/// </summary>
		private void track_PatchChange(object sender, EventArgs e)
		{
			this.txtTrack.Text = track.ToString();
		}

		private void mbVelocity_ValueChanged(object sender, System.EventArgs e)
		{
			this.midiKeyboardControl1.Velocity = (int)mbVelocity.Value;
		}

		private void nudDuration_ValueChanged(object sender, System.EventArgs e)
		{
			this.midiKeyboardControl1.MaximumDuration = (int)nudDuration.Value;
		}

		/// <summary>
		/// The state is read from which image is shown, so iMute must stay the same instance.
		/// Muting disables the keyboard control.
		/// </summary>
		public bool Mute
		{
			get { return this.pbMute.Image == this.iMute; }
			set
			{
				if (value == Mute) return;
				this.pbMute.Image = value ? iMute : iUnmute;
				this.midiKeyboardControl1.Enabled = !value;
			}
		}
		private void pbMute_Click(object sender, System.EventArgs e) { this.Mute = !this.Mute; }
		private void pbDuplicate_Click(object sender, System.EventArgs e) { this.Duplicate = !this.Duplicate; }
		/// <summary>
		/// Assigned once in the constructor. Mute and Duplicate pick between these exact instances.
		/// </summary>
		private System.Drawing.Image iUnmute = null;
		private System.Drawing.Image iMute = null;
		private System.Drawing.Image iRepeat = null;
		private System.Drawing.Image iHold = null;
	}
}
