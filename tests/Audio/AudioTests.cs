using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using AudioAssembly;
using AudioAssembly.Controls;
using CambienceAssembly;
using CambienceEcology;
using GameSound;
using SystemUtilities;
using Toub.Sound.Midi;
using Xunit;

namespace Tests.Audio
{
	/// <summary>
	/// One end of a link for the tests: its hook drives the socket it is wired to, its socket
	/// records what the hook wired to it reports.
	/// </summary>
	public class Probe : EcologyItem
	{
		public ArrayList Got = new ArrayList();

		public Probe()
		{
			AddHook(new ItemHook(new ScaledValue(null, 0, 1, 0, 0)), 30);
			AddSocket(new ItemSocket(), 30, null);
		}

		public void Send(double v) { ((ItemHook)Hooks[0]).DoNotify(new ScaledValue(null, 0, 1, 0, v)); }
		public double Last { get { return (double)Got[Got.Count - 1]; } }

		protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
		{
			Got.Add(newdata.Rescale(0.0, 1.0));
		}
	}

	/// <summary>
	/// The host window's side of a module, as the main window gives it.
	/// </summary>
	public class Host : ICambienceAssemblySocket
	{
		TabControl sidebar = new TabControl();
		MainMenu menu = new MainMenu();
		MenuItem mute = new MenuItem("&Mute");
		MenuItem modules = new MenuItem("&Modules");
		OpenFileDialog ofd = new OpenFileDialog();
		SaveFileDialog sfd = new SaveFileDialog();
		public Host() { sidebar.ImageList = new ImageList(); }
		public TabControl Sidebar { get { return sidebar; } }
		public Panel SidebarTop { get { return null; } }
		public TabControl Display { get { return null; } }
		public ToolBar Tools { get { return null; } }
		public MainMenu MainMenu { get { return menu; } }
		public MenuItem ModuleList { get { return modules; } }
		public MenuItem MuteItem { get { return mute; } }
		public string EcologyPath { get { return ""; } }
		public object EcologyManager { get { return null; } }
		public OpenFileDialog OpenFileDialog { get { return ofd; } }
		public SaveFileDialog SaveFileDialog { get { return sfd; } }
	}

	public partial class AudioTests : IDisposable
	{
		static string dir;
		Form form = new Form();
		CustomEcology eco = new CustomEcology();

		public AudioTests()
		{
			if(dir == null)
			{
				dir = Path.Combine(Path.GetTempPath(), "cambience-audio-" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(dir);
				Wave("mono.wav", 1, 22050, 8, 22050);		// 1 s
				Wave("stereo.wav", 2, 44100, 16, 88200);	// 0.5 s
				Midi("tune.mid");
				Directory.CreateDirectory(F("sounds"));
				File.WriteAllText(Path.Combine(dir, "list.m3u"), Path.Combine(dir, "mono.wav") + "\r\n" + Path.Combine(dir, "tune.mid") + "\r\n" + Path.Combine(dir, "stereo.wav") + "\r\n");
				SoundEngine.Instance.Initialize(new Control(), true, true);
				Settings.SetSetting("audiofavorites", "");
				Settings.SetSetting("defaultmidi", "");
			}
			form.Size = new Size(900, 700);
			eco.Dock = DockStyle.Fill;
			form.Controls.Add(eco);
			form.Show();
		}

		public void Dispose()
		{
			eco.ClearEcology();
			form.Dispose();
		}

		static string F(string name) { return Path.Combine(dir, name); }

		static void Wave(string name, short channels, int rate, short bits, int bytes)
		{
			short align = (short)(channels * bits / 8);
			using(BinaryWriter w = new BinaryWriter(File.Create(F(name))))
			{
				w.Write("RIFF".ToCharArray()); w.Write(36 + bytes); w.Write("WAVE".ToCharArray());
				w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write(channels);
				w.Write(rate); w.Write(rate * align); w.Write(align); w.Write(bits);
				w.Write("data".ToCharArray()); w.Write(bytes); w.Write(new byte[bytes]);
			}
		}

		/// <summary>A two-track MIDI file: a tempo track and one note of 3 s (6 quarters at 120 bpm).</summary>
		static void Midi(string name)
		{
			byte[] tempo = { 0, 0xFF, 0x51, 3, 0x07, 0xA1, 0x20, 0, 0xFF, 0x2F, 0 };
			byte[] note = { 0, 0x90, 60, 64, 0x84, 0x40, 0x80, 60, 64, 0, 0xFF, 0x2F, 0 };
			using(BinaryWriter w = new BinaryWriter(File.Create(F(name))))
			{
				w.Write("MThd".ToCharArray()); w.Write(new byte[] { 0, 0, 0, 6, 0, 1, 0, 2, 0, 96 });
				foreach(byte[] t in new byte[][] { tempo, note })
				{
					w.Write("MTrk".ToCharArray()); w.Write(new byte[] { 0, 0, 0, (byte)t.Length }); w.Write(t);
				}
			}
		}

		static object Get(object o, string field)
		{
			return o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static void Call(object o, string method, params object[] args)
		{
			o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
		}

		T Add<T>(string file) where T : class
		{
			IEcologyItem item = EcologyItemFactory.Instance.CreateItem("AudioAssembly." + typeof(T).Name);
			if(file != null)
				((IAudioItem)item).AudioFile = F(file);
			eco.AddItem(item);
			return (T)item;
		}

		/// <summary>A probe whose hook drives socket i of the item.</summary>
		Probe Drive(IEcologyItem item, int i)
		{
			Probe p = new Probe();
			eco.AddItem(p);
			eco.AddConnection(new ItemConnection((ItemHook)p.Hooks[0], (ItemSocket)item.Sockets[i]));
			return p;
		}

		/// <summary>A probe whose socket records hook i of the item.</summary>
		Probe Watch(IEcologyItem item, int i)
		{
			Probe p = new Probe();
			eco.AddItem(p);
			eco.AddConnection(new ItemConnection((ItemHook)item.Hooks[i], (ItemSocket)p.Sockets[0]));
			return p;
		}

		/// <summary>Runs the sound engine and the UI messages, as the program does, until done.</summary>
		static void Pump(int ms, Func<bool> done)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while(DateTime.Now < end && !done())
			{
				SoundEngine.Instance.Update(20);
				Thread.Sleep(20);
				Application.DoEvents();
			}
		}

		static TreeNode Find(TreeNodeCollection nodes, string text, int image)
		{
			foreach(TreeNode n in nodes)
			{
				if(n.Text == text && n.ImageIndex == image) return n;
				TreeNode found = Find(n.Nodes, text, image);
				if(found != null) return found;
			}
			return null;
		}

		static ArrayList Sent(Action a)
		{
			MidiPlayer.Sent.Clear();
			a();
			return new ArrayList(MidiPlayer.Sent);
		}

		static int Msg(int status, int d1, int d2) { return status | d1 << 8 | d2 << 16; }

		[Fact]
		public void AudioTabBrowsesPreviewsAndKeepsFavourites()
		{
			AudioControl ac = new AudioControl();
			form.Controls.Add(ac);
			ac.Directory = new DirectoryInfo(dir);
			TreeView tv = (TreeView)Get(ac, "tvFiles");
			TreeNode media = null;
			foreach(TreeNode n in tv.Nodes)
				if(n.Text.StartsWith("Media Files")) media = n;
			Assert.Equal("Media Files (4)", media.Text);
			Assert.NotEmpty(tv.Nodes[1].Nodes);		// Local Drives

			foreach(TreeNode n in media.Nodes)
			{
				if(n.Text == "list.m3u") continue;
				tv.SelectedNode = n;
				ac.Preview = (FileInfo)n.Tag;
				if(n.Text == "mono.wav")
				{
					Assert.Equal("Mono, 22050 Hz", ((Label)Get(ac, "lblDetails")).Text);
					Assert.Equal("00:00:01", ((Label)Get(ac, "lblTime")).Text);
				}
				if(n.Text == "stereo.wav")
					Assert.Equal("Stereo, 44100 Hz", ((Label)Get(ac, "lblDetails")).Text);
				if(n.Text == "tune.mid")
					Assert.Equal("2 Tracks", ((Label)Get(ac, "lblDetails")).Text);
				Assert.Equal(n.Text, ((TextBox)Get(ac, "txtFilename")).Text);
				Assert.Equal(n.Tag, ac.Preview);
			}

			// a closed preview opens again on the same file; a right click previews an unselected file
			Call(ac, "btnClose_Click", null, EventArgs.Empty);
			ac.Preview = (FileInfo)tv.SelectedNode.Tag;
			Assert.Equal(tv.SelectedNode.Tag, ac.Preview);
			TreeNode wav = null;
			foreach(TreeNode n in media.Nodes)
				if(n.Text == "mono.wav") wav = n;
			tv.SelectedNode = null;
			ac.Preview = null;
			Call(ac, "tvFiles_MouseDown", tv, new MouseEventArgs(MouseButtons.Right, 1, wav.Bounds.X + 2, wav.Bounds.Y + 2, 0));
			Call(ac, "miOpen_Click", null, EventArgs.Empty);
			Assert.Equal(wav.Tag, ac.Preview);

			// right click on a folder: add it to the favourites, then remove it
			MenuItem miFavs = (MenuItem)Get(ac, "miFavs");
			for(int i = 0; i < 2; i++)
			{
				TreeNode sub = Find(tv.Nodes, "sounds", 2);
				Call(ac, "tvFiles_MouseDown", tv, new MouseEventArgs(MouseButtons.Right, 1, sub.Bounds.X + 2, sub.Bounds.Y + 2, 0));
				Assert.Equal(i == 0 ? "Add to Favorites" : "Remove from Favorites", miFavs.Text);
				Assert.True(miFavs.Enabled);
				Call(ac, "miFavs_Click", null, EventArgs.Empty);
				Assert.Equal(i == 0 ? F("sounds") : "", Settings.GetSetting("audiofavorites"));
				Assert.Equal(i == 0, Find(tv.Nodes[0].Nodes, "sounds", 2) != null);
			}

			// a folder deleted since it was listed opens empty
			ac.Directory = new DirectoryInfo(F("gone"));
			Assert.Equal("Favorites", tv.Nodes[0].Text);
			ac.Dispose();
		}

		[Fact]
		public void WaveItemIsDrivenFromSocketsAndReportsOnHooks()
		{
			WaveItem w = Add<WaveItem>("stereo.wav");
			FlatSoundController snd = (FlatSoundController)Get(w, "audio");
			Probe state = Watch(w, 0), pos = Watch(w, 1);

			Drive(w, 0).Send(1);
			Assert.True(snd.IsPlaying());
			Assert.Equal(1.0, state.Last);
			Probe seek = Drive(w, 1);
			seek.Send(0.5);
			Assert.InRange(snd.PlayPosition, 44000, 44200);
			Assert.InRange(pos.Last, 0.49, 0.51);
			seek.Send(1);		// the last byte, not past it
			Assert.Equal(1.0, pos.Last);
			Drive(w, 2).Send(0.5);
			Drive(w, 3).Send(0);
			Drive(w, 4).Send(1);
			Pump(2000, () => snd.Volume == -2500 && snd.Pan == -10000 && snd.Frequency == 88200);
			Assert.Equal(-2500, snd.Volume);
			Assert.Equal(-10000, snd.Pan);
			Assert.Equal(88200, snd.Frequency);
		}

		[Fact]
		public void Wave3DItemMovesItsMonoSoundInSpace()
		{
			Wave3DItem w = Add<Wave3DItem>("mono.wav");
			SpacialSoundController snd = (SpacialSoundController)Get(w, "audio");
			Probe state = Watch(w, 0), pos = Watch(w, 1);

			Drive(w, 0).Send(1);
			Assert.True(snd.IsPlaying());
			Assert.Equal(1.0, state.Last);
			Drive(w, 1).Send(0.25);
			Assert.InRange(pos.Last, 0.24, 0.26);
			Drive(w, 2).Send(1);
			Drive(w, 3).Send(1);		// left/right: X to 128
			Drive(w, 4).Send(0);		// back/front: Z to -128
			Drive(w, 5).Send(0);		// frequency: half
			Pump(2000, () => snd.Position.X == 128 && snd.Position.Z == -128 && snd.Frequency == 11025);
			Assert.Equal(128, snd.Position.X);
			Assert.Equal(-128, snd.Position.Z);
			Assert.Equal(11025, snd.Frequency);
			Assert.Equal(0, snd.Volume);
		}

		[Fact]
		public void AudioItemStreamsAMidiFile()
		{
			AudioItem a = Add<AudioItem>("tune.mid");
			AudioController snd = (AudioController)Get(a, "audio");
			Probe state = Watch(a, (int)EcologyAudioHooks.PlayingState), pos = Watch(a, (int)EcologyAudioHooks.PlayPosition);

			Drive(a, (int)EcologyAudioSockets.PlayPause).Send(1);
			Assert.True(snd.IsPlaying());
			Assert.Equal(1.0, state.Last);
			Drive(a, (int)EcologyAudioSockets.PlayPosition).Send(0.5);
			Assert.InRange(snd.PlayPosition, 1.0, 1.1);		// the bar spans 0..Duration-1 s
			Assert.Equal(0.5, pos.Last, 2);
			Drive(a, (int)EcologyAudioSockets.Volume).Send(0.5);
			Pump(2000, () => snd.Volume == -2500);
			Assert.Equal(-2500, snd.Volume);
		}

		[Fact]
		public void PlaylistPlaysInOrderStepsAndShowsItsPlayer()
		{
			PlaylistItem p = Add<PlaylistItem>("list.m3u");
			frmPlaylist player = (frmPlaylist)Get(p, "player");
			ListView list = (ListView)Get(player, "lvList");
			TextBox now = (TextBox)Get(player, "txtNowPlaying");
			Assert.Equal(3, list.Items.Count);
			Assert.Equal("mono.wav", now.Text);
			Probe next = Watch(p, 2), prev = Watch(p, 3), playing = Watch(p, 4);

			Drive(p, 2).Send(1);
			Assert.Equal(1.0, playing.Last);
			Assert.Equal(1, list.Items[0].ImageIndex);
			Probe nx = Drive(p, 3), pv = Drive(p, 4);
			nx.Send(1);
			Assert.Equal("tune.mid", now.Text);
			Assert.Equal(1.0, next.Last);
			pv.Send(1);
			Assert.Equal("mono.wav", now.Text);
			Assert.Equal(1.0, prev.Last);

			// near the end of the track it goes on to the next by itself
			Drive(p, 0).Send(0.95);
			Pump(3000, () => now.Text == "tune.mid");
			Assert.Equal("tune.mid", now.Text);
			Assert.True(((AudioController)Get(p, "audio")).IsPlaying());

			// the max-volume cap holds what a link sets
			((CambienceEcology.Controls.MiniTrackbar)Get(player, "mtMaxVolume")).Threshold = -1000;
			Drive(p, 1).Send(1);
			Pump(2000, () => ((AudioController)Get(p, "audio")).Volume == -1000);
			Assert.Equal(-1000, ((AudioController)Get(p, "audio")).Volume);

			CheckBox cb = (CheckBox)Get(p, "cbPlayer");
			cb.Checked = true;
			Assert.True(player.Visible);
			player.Close();
			Assert.False(player.Visible);
			Assert.False(player.IsDisposed);
			Assert.False(cb.Checked);
		}

		[Fact]
		public void PlaylistPathsAreTakenFromItsFolderAndMissingTracksEndTheSearch()
		{
			File.WriteAllText(F("rel.m3u"), "#EXTM3U\nmono.wav\n");
			File.WriteAllText(F("gone.m3u"), "nothere.wav\n");
			PlaylistItem p = Add<PlaylistItem>("rel.m3u");
			Assert.Equal("mono.wav", ((TextBox)Get(Get(p, "player"), "txtNowPlaying")).Text);
			Assert.ThrowsAny<Exception>(() => p.AudioFile = F("gone.m3u"));
		}

		[Fact]
		public void InstrumentTurnsItsInputIntoNotesOnItsTrack()
		{
			new MidiControl().Dispose();
			InstrumentItem inst = Add<InstrumentItem>(null);
			inst.Track = MidiTrackInfo.FromTrackNumber(3);
			Probe note = Drive(inst, 0);		// 0: the lowest key of the range C2..C5
			Drive(inst, 1).Send(0.5);		// velocity 64

			Assert.Equal(new object[] { Msg(0x82, 24, 64), Msg(0x92, 60, 64) }, Sent(() => note.Send(1)).ToArray());
			Assert.Equal(new object[] { Msg(0x82, 60, 64) }, Sent(() => inst.Mute = true).ToArray());
			Assert.DoesNotContain(Sent(() => note.Send(0.5)).ToArray(), m => ((int)m & 0xF0) == 0x90);
		}

		[Fact]
		public void MidiTrackSendsItsControllers()
		{
			new MidiControl().Dispose();
			MidiTrackItem t = Add<MidiTrackItem>(null);
			t.Track = MidiTrackInfo.FromTrackNumber(4);
			Probe[] bars = new Probe[5];
			for(int i = 0; i < 5; i++) bars[i] = Drive(t, i);
			ArrayList sent = Sent(() => { foreach(Probe b in bars) b.Send(0.5); });
			foreach(int cc in new int[] { 7, 10, 1, 91 })
				Assert.Contains(Msg(0xB3, cc, 64), sent.ToArray());
			Assert.Contains(Msg(0xE3, 0, 64), sent.ToArray());		// pitch wheel centre 0x2000
			Assert.Contains(Msg(0xE3, 0, 0x7F), Sent(() => bars[4].Send(1)).ToArray());	// 127 * 128 = 0x3F80
		}

		[Fact]
		public void MidiTabSetsTrackInstruments()
		{
			MidiControl mc = new MidiControl();
			form.Controls.Add(mc);
			ListView tracks = (ListView)Get(mc, "lvTracks");
			Assert.Equal(16, tracks.Items.Count);
			tracks.Items[1].Selected = true;
			ArrayList sent = Sent(() => ((ComboBox)Get(mc, "cmbInstrument")).SelectedItem = GeneralMidiInstruments.Violin);
			Assert.Equal(new object[] { Msg(0xC1, 40, 0) }, sent.ToArray());
			Assert.Equal("(2) Violin", tracks.Items[1].Text);

			// the setup saved and named by "defaultmidi" is loaded at start
			Call(mc, "SaveSetup", F("setup.mts"));
			Settings.SetSetting("defaultmidi", F("setup.mts"));
			MidiControl mc2 = new MidiControl();
			Settings.SetSetting("defaultmidi", "");
			Assert.Equal("(2) Violin", ((ListView)Get(mc2, "lvTracks")).Items[1].Text);
			mc.Dispose(); mc2.Dispose();
		}

		[Fact]
		public void ModuleLoadsItsTabsAndTrayMuteSilencesEveryItem()
		{
			Host host = new Host();
			AudioPlug plug = new AudioPlug();
			plug.LoadModule(host);
			Assert.Equal("Audio", host.Sidebar.TabPages[0].Text);
			Assert.Equal("MIDI", host.Sidebar.TabPages[1].Text);
			Assert.Equal("M&IDI", host.MainMenu.MenuItems[0].Text);

			AudioItem empty = Add<AudioItem>(null);		// no file loaded
			AudioItem a = Add<AudioItem>("tune.mid");
			WaveItem w = Add<WaveItem>("stereo.wav");
			Wave3DItem w3 = Add<Wave3DItem>("mono.wav");
			PlaylistItem p = Add<PlaylistItem>("list.m3u");
			InstrumentItem inst = Add<InstrumentItem>(null);
			host.MuteItem.Checked = true;
			host.MuteItem.PerformClick();
			foreach(IMutableItem m in new IMutableItem[] { empty, a, w, w3, p, inst })
				Assert.True(m.Mute);
			Pump(3000, () => ((SoundController)Get(w, "audio")).Volume == -5000);
			Assert.Equal(-5000, ((AudioController)Get(a, "audio")).Volume);
			Assert.Equal(-5000, ((SoundController)Get(w, "audio")).Volume);
			Assert.Equal(-5000, ((SoundController)Get(w3, "audio")).Volume);
			Assert.Equal(-5000, ((AudioController)Get(p, "audio")).Volume);

			plug.UnloadModule();
			Assert.Empty(host.Sidebar.TabPages);
			Assert.Empty(host.MainMenu.MenuItems);
		}

		[Fact]
		public void FilesDroppedOnTheEcologyBecomeTheirItems()
		{
			AudioPlug plug = new AudioPlug();
			CambienceAssemblyLoader.Instance.Modules.Add(plug);
			try
			{
				string[][] cases = {
					new string[] { "mono.wav", "Wave3DItem", "WaveItem" }, new string[] { "stereo.wav", "WaveItem", "WaveItem" },
					new string[] { "tune.mid", "AudioItem", "AudioItem" }, new string[] { "list.m3u", "PlaylistItem", "PlaylistItem" } };
				foreach(string[] c in cases)
					for(int shift = 0; shift < 2; shift++)
					{
						DataObject data = new DataObject(DataFormats.FileDrop, new string[] { F(c[0]) });
						typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(eco,
							new object[] { new DragEventArgs(data, shift * 4, 100, 100, DragDropEffects.Copy, DragDropEffects.Copy) });
						IEcologyItem dropped = (IEcologyItem)eco.Items[eco.Items.Count - 1];
						Assert.Equal("AudioAssembly." + c[1 + shift], dropped.GetType().FullName);
						Assert.Equal(F(c[0]), ((IAudioItem)dropped).AudioFile);
					}
				Assert.Null(plug.HandleEcologyDrop(new DataObject(DataFormats.FileDrop, new string[] { F("sounds") })));
			}
			finally
			{
				CambienceAssemblyLoader.Instance.Modules.Remove(plug);
			}
		}

		[Fact]
		public void ItemSettingsSurviveSaveAndLoad()
		{
			new MidiControl().Dispose();
			AudioItem a = Add<AudioItem>("tune.mid");
			Drive(a, 2).Send(0.2);
			WaveItem w = Add<WaveItem>("stereo.wav");
			w.Mute = true;
			Drive(w, 4).Send(0.75);
			Wave3DItem w3 = Add<Wave3DItem>("mono.wav");
			Drive(w3, 3).Send(0.25);
			Drive(w3, 4).Send(1);
			PlaylistItem p = Add<PlaylistItem>("list.m3u");
			p.Random = true;
			InstrumentItem inst = Add<InstrumentItem>(null);
			inst.Track = MidiTrackInfo.FromTrackNumber(5);
			inst.Duplicate = true;
			((ComboBox)Get(inst, "cmbUpper")).SelectedItem = "C7";
			((ComboBox)Get(inst, "cmbLower")).SelectedItem = "C6";
			MidiTrackItem t = Add<MidiTrackItem>(null);
			t.Track = MidiTrackInfo.FromTrackNumber(6);

			foreach(IEcologyItem probe in new ArrayList(eco.Items))
				if(probe is Probe) eco.RemoveItem(probe);
			eco.SaveEcology(F("all.eco"));
			XmlDocument saved = new XmlDocument();
			saved.Load(F("all.eco"));
			CustomEcology eco2 = new CustomEcology();
			form.Controls.Add(eco2);
			Assert.True(eco2.LoadEcology(F("all.eco")));
			eco2.SaveEcology(F("again.eco"));
			XmlDocument again = new XmlDocument();
			again.Load(F("again.eco"));
			eco2.ClearEcology();

			XmlNodeList before = saved.DocumentElement.ChildNodes, after = again.DocumentElement.ChildNodes;
			int items = 0;
			for(int i = 0; i < before.Count; i++)
				if(before[i].Attributes["audiofile"] != null || before[i].Attributes["track"] != null || before[i].Attributes["listfile"] != null)
				{
					items++;
					foreach(XmlAttribute att in before[i].Attributes)
						Assert.Equal(att.Name + "=" + att.Value, att.Name + "=" + after[i].Attributes[att.Name].Value);
				}
			Assert.Equal(6, items);
		}

		/// <summary>Runs a, cancels the modal window it opens and gives back that window's title.</summary>
		static string Cancelled(Action a)
		{
			string title = null;
			using(System.Windows.Forms.Timer t = new System.Windows.Forms.Timer())
			{
				t.Interval = 50;
				t.Tick += delegate
				{
					foreach(Form f in Application.OpenForms)
						if(f.Modal)
						{
							t.Stop();
							title = f.Text;
							f.DialogResult = DialogResult.Cancel;
							break;
						}
				};
				t.Start();
				a();
			}
			return title;
		}

		[Fact]
		public void ItemsWithoutASoundTakeLinksAndClicks()
		{
			File.WriteAllText(F("empty.m3u"), "");
			foreach(IEcologyItem item in new IEcologyItem[] { Add<WaveItem>(null), Add<AudioItem>(null), Add<Wave3DItem>(null) })
			{
				Drive(item, 0).Send(1);
				Assert.Equal("Open", Cancelled(() => Call(item, "txtSongFile_DoubleClick", null, EventArgs.Empty)));
			}

			PlaylistItem p = Add<PlaylistItem>("empty.m3u");
			foreach(string click in new string[] { "btnPlay_Click", "btnStop_Click", "btnNext_Click", "btnPrev_Click", "pbOrder_Click" })
				Call(p, click, null, EventArgs.Empty);
			Assert.True(p.Random);
			for(int i = 2; i <= 4; i++)
				Drive(p, i).Send(1);
			Assert.Equal("Replace file \"empty.m3u\"...", Cancelled(() => Call(p, "txtSongFile_DoubleClick", null, EventArgs.Empty)));
		}

		[Fact]
		public void AMutedItemKeepsANewSoundMuted()
		{
			WaveItem w = Add<WaveItem>("stereo.wav");
			AudioItem a = Add<AudioItem>("tune.mid");
			Wave3DItem w3 = Add<Wave3DItem>("mono.wav");
			PlaylistItem p = Add<PlaylistItem>("list.m3u");
			foreach(IMutableItem m in new IMutableItem[] { w, a, w3, p })
				m.Mute = true;
			foreach(IEcologyItem item in new IEcologyItem[] { w, a, w3 })
				Call(item, "txtSongFile_DragDrop", null, new DragEventArgs(new DataObject(DataFormats.FileDrop, new string[] { F("mono.wav") }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
			Assert.Equal(-5000, ((SoundController)Get(w, "audio")).Volume);
			Assert.Equal(-5000, ((AudioController)Get(a, "audio")).Volume);
			Assert.Equal(-5000, ((SoundController)Get(w3, "audio")).Volume);

			p.NextTrack();
			Assert.Equal(-5000, ((AudioController)Get(p, "audio")).Volume);
			p.PlayIndex = 2;
			Assert.Equal(-5000, ((AudioController)Get(p, "audio")).Volume);
			p.AudioFile = F("list.m3u");
			Assert.Equal(-5000, ((AudioController)Get(p, "audio")).Volume);
		}
	}
}
