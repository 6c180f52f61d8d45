using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using CambienceAssembly;
using CambienceEcology;

using SystemUtilities;

namespace AudioAssembly
{
	///<summary>
	///Plugin for loading Audio module
	///</summary>
	public class AudioPlug : ICambienceModule
	{
		///<summary>
		///Main menu and Sidebar objects
		///</summary>
		private ICambienceAssemblySocket socket = null;
		private TabPage tpa;
		private TabPage tpm;
		private AudioControl ac;
		private MidiControl mc;

		///<summary>
		///Collection of audio playing objects
		///</summary>
		private static ArrayList alItems = new ArrayList();

		///<summary>
		///whether or not Module is loaded
		///</summary>
		private bool loaded = false;

		///<summary>
		///Default constructor
		///</summary>
		public AudioPlug()
		{
		}

		///<summary>
		///ICambienceModule declaration
		///</summary>
		public string ModuleName { get { return "Audio/Midi"; } }
		///<summary>
		///ICambienceModule declaration
		///</summary>
		public void LoadModule(ICambienceAssemblySocket socket)
		{
			this.socket = socket;

			//Load settings
			if(!Settings.Contains("defaultmidi"))
				Settings.SetSetting("defaultmidi", "");
			if(!Settings.Contains("audiofavorites"))
				Settings.SetSetting("audiofavorites", "");

			//Create AudioControl
			this.tpa = new TabPage("Audio");
			// The image index comes from the add call, so each tab's icon points at its own image.
			this.tpa.ImageIndex = this.socket.Sidebar.ImageList.Images.Add(Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.sound_small.gif")), Color.Transparent);
			this.ac = new AudioControl();
			this.ac.Dock = DockStyle.Fill;
			this.tpa.Controls.Add(this.ac);
			this.socket.Sidebar.TabPages.Add(this.tpa);

			//Create MidiControl
			this.tpm = new TabPage("MIDI");
			this.tpm.ImageIndex = this.socket.Sidebar.ImageList.Images.Add(Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.note_small.gif")), Color.Transparent);
			// MIDI setup may fail; the error is only logged so the Audio tab still loads, but mc
			// may be null afterwards.
			try
			{
				this.mc = new MidiControl();
				this.mc.Dock = DockStyle.Fill;
				this.tpm.Controls.Add(this.mc);
				this.socket.Sidebar.TabPages.Add(this.tpm);

				this.mc.OpenFileDialog = this.socket.OpenFileDialog;
				this.mc.SaveFileDialog = this.socket.SaveFileDialog;
				this.socket.MainMenu.MergeMenu(this.mc.MainMenu);
			}
			catch(Exception err)
			{
				EventLogger.Log("Error initializing MIDI module: "+err.Message);
			}

			//Register MuteItem
			this.socket.MuteItem.Click += new EventHandler(this.MuteItem_Click);

			this.loaded = true;
		}

		///<summary>
		///ICambienceModule declaration
		///</summary>
		public bool IsLoaded { get { return loaded; } }
		///<summary>
		///ICambienceModule declaration
		///</summary>
		public void UnloadModule()
		{
			// Guards against unloading before LoadModule ever set the socket.
			if(this.socket != null)
			{
				//Unregister MuteItem
				this.socket.MuteItem.Click -= new EventHandler(this.MuteItem_Click);

				//Remove MidiControl from MainMenu
				if(this.mc != null)
					this.socket.MainMenu.MenuItems.Remove(this.mc.MainMenu.MenuItems[0]);

				//Remove sidebar tabs
				this.socket.Sidebar.TabPages.Remove(this.tpa);
				// Tabs are removed from the sidebar before disposal so the sidebar never holds a
				// disposed page.
				this.tpa.Dispose();
				this.socket.Sidebar.TabPages.Remove(this.tpm);
				this.tpm.Dispose();

				this.ac.Dispose();
				if(this.mc != null)
					this.mc.Dispose();
			}
			// Cleared even when nothing was loaded, so IsLoaded reports false after any unload.
			this.loaded = false;
		}

		///<summary>
		///Collection of audio playing objects
		///</summary>
		public static ArrayList Items { get { return alItems; } }

		///<summary>
		///Used to sync the AudioControl and MidiControl with the MuteItem
		///</summary>
		private void MuteItem_Click(object sender, EventArgs e)
		{
			// Locks the shared static list so mute state is not applied while another thread
			// changes it; every item gets the menu item's current Checked value.
			lock(alItems)
			{
				foreach(IEcologyItem item in alItems)
					if(item is IMutableItem)
						((IMutableItem)item).Mute = this.socket.MuteItem.Checked;
			}
		}

		///<summary>
		///Handles dropping audio files onto the Ecology
		///</summary>
		public System.Object[] HandleEcologyDrop(System.Windows.Forms.IDataObject obj)
		{
			// Always two slots, so callers must skip null entries.
			IEcologyItem[] result = new IEcologyItem[2];
			if(obj.GetDataPresent(DataFormats.FileDrop))
			{
				string[] stFiles = (string[]) obj.GetData(DataFormats.FileDrop);
				//only handle single file
				if(stFiles.Length != 1)
					return null;
				FileInfo f = new FileInfo(stFiles[0]);
				// Pads the list with '*' and ';' so only whole extensions match; an empty
				// extension becomes "*;", which is absent, and ".mp" fails because "*.mp;" is
				// absent.
				if(@"*.mp3;*.mid;*.midi;*.rmi;*.wav;*.m3u;*.pls;".IndexOf("*"+f.Extension.ToLower()+";")<0)
					return null;
				//Create audio item
				string idtype = AudioControl.GetBestItem(f, 1);
				IAudioItem ai = (IAudioItem) EcologyItemFactory.Instance.CreateItem(idtype);
				ai.AudioFile = f.FullName;
				result[0] = (IEcologyItem) ai;
				// A second item is built only when the best first choice is not the plain
				// AudioItem; otherwise result[1] stays null and the caller gets a two-slot array
				// with one entry.
				if(idtype != "AudioAssembly.AudioItem")
				{
					IAudioItem ai2 = (IAudioItem) EcologyItemFactory.Instance.CreateItem(AudioControl.GetBestItem(f, 2));
					ai2.AudioFile = f.FullName;
					result[1] = (IEcologyItem) ai2;
				}
				return result;
			}
			return null;
		}
	}
}
