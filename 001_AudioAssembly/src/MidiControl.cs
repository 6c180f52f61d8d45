using System;
using System.IO;
using System.Windows.Forms;
using AudioAssembly.Controls;
using CambienceEcology;
using SystemUtilities;
using Toub.Sound.Midi;

namespace AudioAssembly
{
	/// <summary>
	/// The MIDI sidebar tab: the 16 tracks (one per channel) and their instruments. A track dragged
	/// to the ecology gives an InstrumentItem on that track, with a MidiTrackItem as the
	/// alternative. The track setup is saved to a file; the setting "defaultmidi" names the one
	/// loaded at start.
	/// </summary>
	public class MidiControl : System.Windows.Forms.UserControl
	{
		private Label label1;
		private ListView lvTracks;
		private ColumnHeader chTrack;
		private Label label2;
		private ComboBox cmbInstrument;
		private MainMenu mainMenu;
		private MenuItem miMidi;
		private MenuItem miLoad;
		private MenuItem miSave;
		private ToolTip toolTip;
		private System.ComponentModel.IContainer components;

		private OpenFileDialog ofd = null;
		private SaveFileDialog sfd = null;

		public MidiControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			MidiPlayer.OpenMidi();
			foreach (GeneralMidiInstruments instrument in Enum.GetValues(typeof(GeneralMidiInstruments)))
				cmbInstrument.Items.Add(instrument);

			// The track's constructor sends no patch, so the first ones are sent here.
			for (int i = 1; i <= MidiTrackInfo.MAX_TRACK; i++)
			{
				MidiTrackInfo track = new MidiTrackInfo(i, GeneralMidiInstruments.AcousticGrandPiano);
				MidiPlayer.Play(new ProgramChange(0, (byte)(i-1), track.Instrument));
				track.PatchChange += new EventHandler(track_PatchChange);
				ListViewItem lvi = new ListViewItem(track.ToString());
				lvi.Tag = track;
				lvTracks.Items.Add(lvi);
			}

			string setup = Settings.GetSetting("defaultmidi");
			if (setup != null && setup != "" && File.Exists(setup))
				LoadSetup(setup);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.label1 = new System.Windows.Forms.Label();
			this.lvTracks = new System.Windows.Forms.ListView();
			this.chTrack = new System.Windows.Forms.ColumnHeader();
			this.label2 = new System.Windows.Forms.Label();
			this.cmbInstrument = new System.Windows.Forms.ComboBox();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.miMidi = new System.Windows.Forms.MenuItem();
			this.miLoad = new System.Windows.Forms.MenuItem();
			this.miSave = new System.Windows.Forms.MenuItem();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.SlateGray;
			this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.ForeColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(184, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Select and Drag MIDI Tracks";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lvTracks
			// 
			this.lvTracks.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.lvTracks.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.chTrack });
			this.lvTracks.FullRowSelect = true;
			this.lvTracks.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lvTracks.HideSelection = false;
			this.lvTracks.Location = new System.Drawing.Point(8, 24);
			this.lvTracks.MultiSelect = false;
			this.lvTracks.Name = "lvTracks";
			this.lvTracks.Size = new System.Drawing.Size(168, 320);
			this.lvTracks.TabIndex = 1;
			this.lvTracks.View = System.Windows.Forms.View.Details;
			this.toolTip.SetToolTip(this.lvTracks, "MIDI Tracks - select one to set its instrument, or drag it to the ecology.");
			this.lvTracks.SelectedIndexChanged += new System.EventHandler(this.lvTracks_SelectedIndexChanged);
			this.lvTracks.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.lvTracks_ItemDrag);
			// 
			// chTrack
			// 
			this.chTrack.Text = "Track";
			this.chTrack.Width = 160;
			// 
			// label2
			// 
			this.label2.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			this.label2.Location = new System.Drawing.Point(8, 352);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(168, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Instrument:";
			// 
			// cmbInstrument
			// 
			this.cmbInstrument.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.cmbInstrument.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbInstrument.Enabled = false;
			this.cmbInstrument.Location = new System.Drawing.Point(8, 368);
			this.cmbInstrument.Name = "cmbInstrument";
			this.cmbInstrument.Size = new System.Drawing.Size(168, 21);
			this.cmbInstrument.TabIndex = 3;
			this.toolTip.SetToolTip(this.cmbInstrument, "The instrument patch of the selected track.");
			this.cmbInstrument.SelectedIndexChanged += new System.EventHandler(this.cmbInstrument_SelectedIndexChanged);
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { this.miMidi });
			// 
			// miMidi
			// 
			this.miMidi.Index = 0;
			this.miMidi.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { this.miLoad, this.miSave });
			this.miMidi.MergeOrder = 1;
			this.miMidi.Text = "M&IDI";
			// 
			// miLoad
			// 
			this.miLoad.Index = 0;
			this.miLoad.Text = "&Load Track Setup...";
			this.miLoad.Click += new System.EventHandler(this.miLoad_Click);
			// 
			// miSave
			// 
			this.miSave.Index = 1;
			this.miSave.Text = "&Save Track Setup...";
			this.miSave.Click += new System.EventHandler(this.miSave_Click);
			// 
			// MidiControl
			// 
			this.Controls.Add(this.cmbInstrument);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lvTracks);
			this.Controls.Add(this.label1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.Name = "MidiControl";
			this.Size = new System.Drawing.Size(184, 400);
			this.ResumeLayout(false);
		}
		#endregion

		#region Properties
		public MainMenu MainMenu { get { return mainMenu; } }
		public OpenFileDialog OpenFileDialog { set { ofd = value; } }
		public SaveFileDialog SaveFileDialog { set { sfd = value; } }
		#endregion

		#region Private Methods
		/// <summary>
		/// A setup file holds one instrument name per line, for tracks 1 to 16.
		/// </summary>
		private void LoadSetup(string file)
		{
			string[] lines = File.ReadAllLines(file);
			for (int i = 0; i < lines.Length && i < lvTracks.Items.Count; i++)
				((MidiTrackInfo)lvTracks.Items[i].Tag).Instrument = (GeneralMidiInstruments)Enum.Parse(typeof(GeneralMidiInstruments), lines[i].Trim(), true);
			lvTracks_SelectedIndexChanged(null, EventArgs.Empty);
		}

		private void SaveSetup(string file)
		{
			string[] lines = new string[lvTracks.Items.Count];
			for (int i = 0; i < lines.Length; i++)
				lines[i] = ((MidiTrackInfo)lvTracks.Items[i].Tag).Instrument.ToString();
			File.WriteAllLines(file, lines);
		}

		private void lvTracks_SelectedIndexChanged(object sender, EventArgs e)
		{
			cmbInstrument.Enabled = (lvTracks.SelectedItems.Count == 1);
			if (cmbInstrument.Enabled)
				cmbInstrument.SelectedItem = ((MidiTrackInfo)lvTracks.SelectedItems[0].Tag).Instrument;
		}

		private void cmbInstrument_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (lvTracks.SelectedItems.Count == 1 && cmbInstrument.SelectedItem != null)
				((MidiTrackInfo)lvTracks.SelectedItems[0].Tag).Instrument = (GeneralMidiInstruments)cmbInstrument.SelectedItem;
		}

		private void track_PatchChange(object sender, EventArgs e)
		{
			foreach (ListViewItem lvi in lvTracks.Items)
				if (lvi.Tag == sender) lvi.Text = sender.ToString();
		}

		private void lvTracks_ItemDrag(object sender, ItemDragEventArgs e)
		{
			// Drag an instrument on this track, with the track's controllers as the alternative.
			MidiTrackInfo track = (MidiTrackInfo)((ListViewItem)e.Item).Tag;
			InstrumentItem instrument = (InstrumentItem)EcologyItemFactory.Instance.CreateItem("AudioAssembly.InstrumentItem");
			instrument.Track = track;
			MidiTrackItem controllers = (MidiTrackItem)EcologyItemFactory.Instance.CreateItem("AudioAssembly.MidiTrackItem");
			controllers.Track = track;
			DataObject doParam = new DataObject("EcologyItem", instrument);
			doParam.SetData("EcologyItem2", controllers);
			DoDragDrop(doParam, DragDropEffects.Copy);
		}

		private void miLoad_Click(object sender, EventArgs e)
		{
			ofd.Filter = "MIDI Track Setup (*.mts)|*.mts";
			if (ofd.ShowDialog(this) != DialogResult.OK) return;
			try
			{
				LoadSetup(ofd.FileName);
				Settings.SetSetting("defaultmidi", ofd.FileName);
				Settings.Save();
			}
			catch (Exception err)
			{
				EventLogger.Log(err.Message);
				MessageBox.Show(this, "Cambience was unable to load the MIDI track setup " + ofd.FileName + ".", "Error Loading MIDI Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void miSave_Click(object sender, EventArgs e)
		{
			sfd.Filter = "MIDI Track Setup (*.mts)|*.mts";
			if (sfd.ShowDialog(this) != DialogResult.OK) return;
			SaveSetup(sfd.FileName);
			Settings.SetSetting("defaultmidi", sfd.FileName);
			Settings.Save();
		}
		#endregion
	}
}
