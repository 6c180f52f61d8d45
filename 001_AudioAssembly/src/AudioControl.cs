/*
 * A Windows Forms user control that lists folders and audio files in a tree, plays a preview of
 * one file, and lets files be dragged out as ecology items. The constructor makes sure the SFX
 * library and My Music folders exist and loads the icons. It maps each file pattern to an icon
 * index, then sets Directory, which rebuilds the tree through UpdateFileList. Each tree node
 * stores a DirectoryInfo or FileInfo in its Tag. A double-click or the context menu either
 * navigates through the Directory setter or starts a preview through the Preview setter. Favorites
 * are kept as comma-separated paths in the "audiofavorites" setting, and the tree is rebuilt after
 * every change to them.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Collections;
using System.Management;
using GameSound;
using Toub.Sound.Midi;
using CambienceEcology;
using SystemUtilities;


namespace AudioAssembly
{
	/// <summary>
	/// Summary description for AudioControl.
	/// </summary>
	public class AudioControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// These are Win32_LogicalDisk DriveType codes. Only LocalDisk is used, in the query in
		/// getLocalDrives.
		/// </summary>
		private const int Removable = 2;
		private const int LocalDisk = 3;		
		private const int Network = 4;
		private const int CD = 5;
		/// <summary>
		/// Each single pattern is passed to GetFiles and also used as a key into hExtensionIndex.
		/// So every pattern listed here must also appear in one of the four group constants below,
		/// or the icon lookup in UpdateFileList finds no entry.
		/// </summary>
		internal const string EXTENSION_ALL = "*.mp3;*.mid;*.midi;*.rmi;*.wav;*.m3u;*.pls";
		internal const string EXTENSION_AUDIO = "*.mp3";
		internal const string EXTENSION_MIDI = "*.mid;*.midi;*.rmi";
		internal const string EXTENSION_WAVE = "*.wav";
		internal const string EXTENSION_PLAYLIST = "*.m3u;*.pls";
		/// <summary>
		/// These are type names passed to EcologyItemFactory.CreateItem. GetBestItem picks one of
		/// them for each file.
		/// </summary>
		internal const string ITEM_WAVE = "AudioAssembly.WaveItem";
		internal const string ITEM_WAVE3D = "AudioAssembly.Wave3DItem";
		internal const string ITEM_PLAYLIST = "AudioAssembly.PlaylistItem";
		internal const string ITEM_DEFAULT = "AudioAssembly.AudioItem";

		/// <summary>
		/// diDirectory is the folder the tree currently lists. diSound is the SFX library folder,
		/// created if missing by the constructor.
		/// </summary>
		private DirectoryInfo diDirectory = null;
		private DirectoryInfo diSound = null;

		private Label label3;
		private Panel pnlFiles;
		private FolderBrowserDialog fbdFolder;
		private PictureBox pbFolder;
		private TextBox txtFoldername;
		/// <summary>
		/// Maps a pattern such as "*.wav" to the index of its icon in imlIcons.
		/// </summary>
		private Hashtable hExtensionIndex = new Hashtable();
		private ImageList imlIcons;
		private Label label1;
		private Button btnClose;
		private Panel pnlPreview;
		private PictureBox pbFileIcon;
		private TextBox txtFilename;
		private Label lblTime;
		private PictureBox pbRefresh;
		private Label lblDetails;
		private TreeView tvFiles;
		private ContextMenu cmItem;
		private MenuItem miOpen;
		private MenuItem miFavs;
		private ToolTip toolTip;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// A non-null audio means a preview is open, and preview is the file it plays. contextnode
		/// is the node last right-clicked, and the menu handlers read it.
		/// </summary>
		private GameSound.AudioController audio = null;
		private FileInfo preview = null;
		private TreeNode contextnode = null;

		public AudioControl()
		{
			// Create the SFX library directory if it does not exist.
			diSound = new DirectoryInfo(EcologyManager.SFXLibraryPath);
			// Refresh makes Exists reflect the folder just created; UpdateFileList checks Exists
			// before adding the SFX favorite.
			if (!diSound.Exists) diSound.Create();
			diSound.Refresh();
			// The music folder the tab opens on may not exist yet either.
			DirectoryInfo diMusic = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic));
			if (!diMusic.Exists) diMusic.Create();

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			pbFolder.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.folder_small.gif"));
			pbRefresh.Image = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.refresh_small.gif"));

			// Create the images that will appear as icons in the filelist
			// and initialize the hashtable of file patterns and image
			// index so that we can later retrieve the appropriate image. 
			imlIcons.Images.Add (Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.harddrive_small.gif")));
			imlIcons.Images.Add (Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.updir_small.gif")));
			imlIcons.Images.Add (Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.folder_small.gif")));
			// The three Adds above give index 0 to the drive, 1 to up-dir and 2 to the folder
			// icon; these four get 3 to 6. UpdateFileList hard-codes these numbers (My Music uses
			// 4, the SFX library 5), and the favorites menu depends on index 2.
			int audioindex = imlIcons.Images.Add (Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.note_small.gif")), Color.Transparent);		
			int midiindex = imlIcons.Images.Add (Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.music_small.gif")), Color.Transparent);		
			int waveindex = imlIcons.Images.Add (Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.sound_small.gif")), Color.Transparent);		
			int playlistindex = imlIcons.Images.Add (Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("AudioAssembly.images.playlist_small.gif")), Color.Transparent);		

			// Splitting a group gives its single patterns. For example, EXTENSION_MIDI yields
			// "*.mid", "*.midi" and "*.rmi", each mapped to midiindex. Hashtable.Add throws on a
			// duplicate key, so a pattern may appear in only one group.
			foreach (string ext in AudioControl.EXTENSION_AUDIO.Split(';'))
				hExtensionIndex.Add (ext, audioindex);

			foreach (string ext in AudioControl.EXTENSION_MIDI.Split(';')) 
				hExtensionIndex.Add (ext, midiindex);

			foreach (string ext in AudioControl.EXTENSION_WAVE.Split(';')) 
				hExtensionIndex.Add (ext, waveindex);

			foreach (string ext in AudioControl.EXTENSION_PLAYLIST.Split(';')) 
				hExtensionIndex.Add (ext, playlistindex);

			// The Directory setter rebuilds the tree.
			Directory = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic));

			UpdateFileList();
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
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.pnlFiles = new System.Windows.Forms.Panel();
			this.tvFiles = new System.Windows.Forms.TreeView();
			this.cmItem = new System.Windows.Forms.ContextMenu();
			this.miOpen = new System.Windows.Forms.MenuItem();
			this.miFavs = new System.Windows.Forms.MenuItem();
			this.imlIcons = new System.Windows.Forms.ImageList(this.components);
			this.pbRefresh = new System.Windows.Forms.PictureBox();
			this.txtFoldername = new System.Windows.Forms.TextBox();
			this.pbFolder = new System.Windows.Forms.PictureBox();
			this.label3 = new System.Windows.Forms.Label();
			this.fbdFolder = new System.Windows.Forms.FolderBrowserDialog();
			this.pnlPreview = new System.Windows.Forms.Panel();
			this.lblDetails = new System.Windows.Forms.Label();
			this.lblTime = new System.Windows.Forms.Label();
			this.txtFilename = new System.Windows.Forms.TextBox();
			this.pbFileIcon = new System.Windows.Forms.PictureBox();
			this.btnClose = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.pnlFiles.SuspendLayout();
			this.pnlPreview.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlFiles
			// 
			this.pnlFiles.Controls.Add(this.tvFiles);
			this.pnlFiles.Controls.Add(this.pbRefresh);
			this.pnlFiles.Controls.Add(this.txtFoldername);
			this.pnlFiles.Controls.Add(this.pbFolder);
			this.pnlFiles.Controls.Add(this.label3);
			this.pnlFiles.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlFiles.Location = new System.Drawing.Point(0, 0);
			this.pnlFiles.Name = "pnlFiles";
			this.pnlFiles.Size = new System.Drawing.Size(184, 384);
			this.pnlFiles.TabIndex = 3;
			// 
			// tvFiles
			// 
			this.tvFiles.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.tvFiles.ContextMenu = this.cmItem;
			this.tvFiles.FullRowSelect = true;
			this.tvFiles.HideSelection = false;
			this.tvFiles.ImageList = this.imlIcons;
			this.tvFiles.Location = new System.Drawing.Point(8, 40);
			this.tvFiles.Name = "tvFiles";
			this.tvFiles.Size = new System.Drawing.Size(168, 336);
			this.tvFiles.TabIndex = 49;
			this.toolTip.SetToolTip(this.tvFiles, "Audio File Navigator - double click for preview, or drag files to the ecology.");
			this.tvFiles.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvFiles_MouseDown);
			this.tvFiles.DoubleClick += new System.EventHandler(this.tvFiles_DoubleClick);
			this.tvFiles.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvFiles_BeforeSelect);
			this.tvFiles.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.tvFiles_ItemDrag);
			// 
			// cmItem
			// 
			this.cmItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.miOpen,
																				   this.miFavs});
			// 
			// miOpen
			// 
			this.miOpen.DefaultItem = true;
			this.miOpen.Index = 0;
			this.miOpen.Text = "Open";
			this.miOpen.Click += new System.EventHandler(this.miOpen_Click);
			// 
			// miFavs
			// 
			this.miFavs.Index = 1;
			this.miFavs.Text = "Add to Favorites";
			this.miFavs.Click += new System.EventHandler(this.miFavs_Click);
			// 
			// imlIcons
			// 
			this.imlIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
			this.imlIcons.ImageSize = new System.Drawing.Size(16, 16);
			this.imlIcons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// pbRefresh
			// 
			this.pbRefresh.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pbRefresh.BackColor = System.Drawing.SystemColors.Control;
			this.pbRefresh.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbRefresh.Location = new System.Drawing.Point(160, 22);
			this.pbRefresh.Name = "pbRefresh";
			this.pbRefresh.Size = new System.Drawing.Size(16, 16);
			this.pbRefresh.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pbRefresh.TabIndex = 48;
			this.pbRefresh.TabStop = false;
			this.pbRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// txtFoldername
			// 
			this.txtFoldername.BackColor = System.Drawing.SystemColors.Control;
			this.txtFoldername.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtFoldername.Location = new System.Drawing.Point(32, 23);
			this.txtFoldername.Name = "txtFoldername";
			this.txtFoldername.ReadOnly = true;
			this.txtFoldername.Size = new System.Drawing.Size(128, 13);
			this.txtFoldername.TabIndex = 46;
			this.txtFoldername.Text = "(no folder)";
			this.toolTip.SetToolTip(this.txtFoldername, "The name of the current folder.");
			// 
			// pbFolder
			// 
			this.pbFolder.BackColor = System.Drawing.SystemColors.Control;
			this.pbFolder.Location = new System.Drawing.Point(8, 20);
			this.pbFolder.Name = "pbFolder";
			this.pbFolder.Size = new System.Drawing.Size(16, 16);
			this.pbFolder.TabIndex = 44;
			this.pbFolder.TabStop = false;
			// 
			// label3
			// 
			this.label3.BackColor = System.Drawing.Color.SlateGray;
			this.label3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label3.Dock = System.Windows.Forms.DockStyle.Top;
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.ForeColor = System.Drawing.Color.White;
			this.label3.Location = new System.Drawing.Point(0, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(184, 16);
			this.label3.TabIndex = 39;
			this.label3.Text = "Select and Drag Audio Files";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// fbdFolder
			// 
			this.fbdFolder.Description = "Browse for the folder that contains the desired audio files.";
			this.fbdFolder.ShowNewFolderButton = false;
			// 
			// pnlPreview
			// 
			this.pnlPreview.Controls.Add(this.lblDetails);
			this.pnlPreview.Controls.Add(this.lblTime);
			this.pnlPreview.Controls.Add(this.txtFilename);
			this.pnlPreview.Controls.Add(this.pbFileIcon);
			this.pnlPreview.Controls.Add(this.btnClose);
			this.pnlPreview.Controls.Add(this.label1);
			this.pnlPreview.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlPreview.Location = new System.Drawing.Point(0, 384);
			this.pnlPreview.Name = "pnlPreview";
			this.pnlPreview.Size = new System.Drawing.Size(184, 48);
			this.pnlPreview.TabIndex = 4;
			this.pnlPreview.Visible = false;
			// 
			// lblDetails
			// 
			this.lblDetails.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lblDetails.Enabled = false;
			this.lblDetails.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblDetails.ForeColor = System.Drawing.Color.Black;
			this.lblDetails.Location = new System.Drawing.Point(24, 37);
			this.lblDetails.Name = "lblDetails";
			this.lblDetails.Size = new System.Drawing.Size(160, 13);
			this.lblDetails.TabIndex = 54;
			this.lblDetails.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip.SetToolTip(this.lblDetails, "Details about preview file.");
			// 
			// lblTime
			// 
			this.lblTime.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblTime.Enabled = false;
			this.lblTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblTime.ForeColor = System.Drawing.Color.Black;
			this.lblTime.Location = new System.Drawing.Point(136, 23);
			this.lblTime.Name = "lblTime";
			this.lblTime.Size = new System.Drawing.Size(48, 13);
			this.lblTime.TabIndex = 53;
			this.lblTime.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.toolTip.SetToolTip(this.lblTime, "Duration of sound file.");
			// 
			// txtFilename
			// 
			this.txtFilename.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtFilename.BackColor = System.Drawing.SystemColors.Control;
			this.txtFilename.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtFilename.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtFilename.Location = new System.Drawing.Point(21, 23);
			this.txtFilename.Name = "txtFilename";
			this.txtFilename.ReadOnly = true;
			this.txtFilename.Size = new System.Drawing.Size(115, 13);
			this.txtFilename.TabIndex = 52;
			this.txtFilename.Text = "(no file)";
			this.toolTip.SetToolTip(this.txtFilename, "Filename of preview.");
			// 
			// pbFileIcon
			// 
			this.pbFileIcon.BackColor = System.Drawing.SystemColors.Control;
			this.pbFileIcon.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbFileIcon.Location = new System.Drawing.Point(2, 20);
			this.pbFileIcon.Name = "pbFileIcon";
			this.pbFileIcon.Size = new System.Drawing.Size(16, 16);
			this.pbFileIcon.TabIndex = 51;
			this.pbFileIcon.TabStop = false;
			this.toolTip.SetToolTip(this.pbFileIcon, "Click here to restart the preview once it has finished.");
			this.pbFileIcon.Click += new System.EventHandler(this.pbFileIcon_Click);
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnClose.Location = new System.Drawing.Point(168, 1);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(14, 14);
			this.btnClose.TabIndex = 50;
			this.btnClose.Text = "x";
			this.btnClose.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.toolTip.SetToolTip(this.btnClose, "Close Button - click to terminate preview.");
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.SlateGray;
			this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(184, 16);
			this.label1.TabIndex = 39;
			this.label1.Text = "Audio File Information";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// AudioControl
			// 
			this.Controls.Add(this.pnlFiles);
			this.Controls.Add(this.pnlPreview);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "AudioControl";
			this.Size = new System.Drawing.Size(184, 432);
			this.pnlFiles.ResumeLayout(false);
			this.pnlPreview.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Properties

		/// <summary>
		/// Setting the folder rebuilds the tree at once. A null value leaves the tree empty,
		/// because UpdateFileList returns right after clearing it.
		/// </summary>
		public DirectoryInfo Directory
		{
			get { return diDirectory; }
			set { diDirectory = value; UpdateFileList();}
		}
		public FileInfo Preview
		{
			// Returns null whenever no controller is open, even if the preview field still holds a
			// file.
			get { if (audio == null) { return null;} return preview; }
			set
			{
				// Setting the same file again while its preview is open does nothing, so it does
				// not restart playback. pbFileIcon_Click handles replays.
				if (preview != value || audio == null)
				{
					// The open controller is released and the panel hidden before the new file is
					// set up, so only one preview controller exists at a time.
					if (audio != null) 
					{
						pnlPreview.Visible = false;
						audio.Recycle();
						audio = null;
					}

					preview = value;
					if (preview != null)
					{
						try
						{
							// A .wav file gets channel and frequency details from a temporary
							// SoundController, recycled right away. A .mid file is imported to
							// count its tracks. Any other extension, including .midi and .rmi,
							// gets no detail text and a shorter 40-pixel panel.
							switch (preview.Extension.ToLower())
							{
								case ".wav":	
									SoundController wav = SoundEngine.Instance.GetSound (preview.FullName);
										lblDetails.Text = (wav.IsMono ? "Mono": "Stereo");
									lblDetails.Text += ", " + wav.Frequency + " Hz";
									pnlPreview.Height = 48;
									wav.Recycle();
									break;
								case ".mid":
									MidiSequence midi = Toub.Sound.Midi.MidiSequence.Import (preview.FullName);						
									lblDetails.Text = midi.NumberOfTracks + " Tracks";
									pnlPreview.Height = 48;
									midi = null;
									break;
								default: 
									pnlPreview.Height = 40;
									break;
							}

							// The icon comes from tvFiles.SelectedNode, so the file's node is
							// expected to be selected; miOpen_Click selects contextnode before
							// setting Preview.
							audio = SoundEngine.Instance.GetAudio (preview.FullName);
							pbFileIcon.Image = imlIcons.Images[tvFiles.SelectedNode.ImageIndex];
							txtFilename.Text = preview.Name;
							// Duration is cast to int and used as seconds, so 125.7 becomes 125
							// and shows as "00:02:05".
							TimeSpan t = new TimeSpan(0, 0, (int) audio.Duration);
							lblTime.Text = t.ToString();
							pnlPreview.Visible = true;
							audio.Play();			
						}
						catch (Exception e) 
						{
							// Any failure releases a partly created controller and logs the
							// message. The preview field keeps the new file, but the getter
							// returns null because audio is null.
							if (audio != null) audio.Recycle();
							audio = null;
							EventLogger.Log(e.Message);
						}
					}
					else
					{
						pnlPreview.Visible = false;
					}
				}
			}
		}


		/// <summary>
		/// The WMI query keeps only drives whose DriveType is LocalDisk (3).
		/// </summary>
		private ManagementObjectCollection getLocalDrives()
		{
			// retrieves a management object collection of all local drives

			ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * From Win32_LogicalDisk WHERE DriveType=" + LocalDisk);
			ManagementObjectCollection drives = searcher.Get(); 
			return drives; 
		}

		/// <summary>
		/// A mono .wav with rank 1 gives ITEM_WAVE3D; with rank 2 it gives ITEM_WAVE. A stereo .wav
		/// gives ITEM_WAVE at either rank, .m3u and .pls give ITEM_PLAYLIST, and anything else
		/// gives ITEM_DEFAULT. The extension is compared in lower case.
		/// </summary>
		internal static string GetBestItem(FileInfo audiofile, byte rank)
		{
			string item = ITEM_DEFAULT;

			if (audiofile.Extension.ToLower() == ".wav")
			{
				SoundController wav = SoundEngine.Instance.GetSound (audiofile.FullName);
				if (wav.IsMono && rank == 1) item = AudioControl.ITEM_WAVE3D; else item = AudioControl.ITEM_WAVE;
				wav.Recycle();
			}
			else if (audiofile.Extension.ToLower() == ".m3u" || audiofile.Extension.ToLower() == ".pls") 
			{
				item = AudioControl.ITEM_PLAYLIST;
			}

			return item;
		}
		#endregion

		#region Private Methods

		// Build a filesystem treeview where the top nodes are your favorites, followed by
		// all the system drives, followed by the current folder's subdirectories and files.
		private void UpdateFileList()
		{
			TreeNode n = null;
			TreeNode userfavorites = null;

			tvFiles.Nodes.Clear();
			if (diDirectory == null) return;

			txtFoldername.Text = diDirectory.Name;

			// First create the User Options node, and add it to the tree.
			n = new TreeNode("Favorites", 2, 2);
			userfavorites = new TreeNode ("My Music", 4,4);			
			userfavorites.Tag = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic));
			n.Nodes.Add (userfavorites);
			
			// Favorites with paths that no longer exist are skipped here but stay in the setting
			// until miFavs_Click rewrites it.
			if (diSound.Exists)
			{
				userfavorites = new TreeNode ("Cambience SFX Library",5,5);
				userfavorites.Tag = diSound;
				n.Nodes.Add (userfavorites);
			}

			foreach (string path in Settings.GetTokenArrayList("audiofavorites",","))
			{
				DirectoryInfo diSys = new DirectoryInfo(path);
				if (diSys.Exists) 
				{
					userfavorites = new TreeNode (diSys.Name, 2, 2);
					userfavorites.Tag = diSys;
					n.Nodes.Add (userfavorites);
				}
			}
			tvFiles.Nodes.Add (n);
			n.ExpandAll ();

			// Next create the Local Drives node with any fixed drives it has and add it to the tree.
			TreeNode drives =  new TreeNode("Local Drives", 0, 0);		
			foreach (ManagementObject drive in getLocalDrives()) 
			{ 
				// A WMI drive Name such as "C:" becomes "C:\" so that it names the drive root.
				n = new TreeNode(drive["Name"].ToString() + @"\", 0, 0);
				n.Tag = new DirectoryInfo(drive["Name"].ToString() + @"\");
				drives.Nodes.Add (n);
			} 
			tvFiles.Nodes.Add (drives);
			drives.Expand();

			// Next create the up one directory node.
			if (diDirectory.Parent != null)
			{
				n = new TreeNode("(up one directory)", 1, 1);
				n.Tag = diDirectory.Parent;
				tvFiles.Nodes.Add(n);
			}

			// Now create the nodes for the current directory's content (subdirectories
			// and files that fit the appropriate file filter).

			// Create the subdirectory node.		
			TreeNode subfolders =  new TreeNode("Subdirectories", 2, 2);
			try
			{
				// GetDirectories can throw, for example when access is denied. The error is
				// logged, and the node still shows whatever count was reached.
				foreach (DirectoryInfo subdir in diDirectory.GetDirectories()) 
				{ 
					n = new TreeNode(subdir.Name, 2, 2);
					n.Tag = subdir;
					subfolders.Nodes.Add (n);
				}
			}
			catch (Exception ex)
			{
				EventLogger.Log(ex.Message);
			}
			// Appends the count, giving for example "Subdirectories (3)".
			subfolders.Text = subfolders.Text + " (" + subfolders.Nodes.Count + ")";
			
			// Create the audio files node.
			TreeNode mediafiles = new TreeNode("Media Files", 3, 3);

			try
			{
				// GetFiles runs once per pattern, so files are grouped by pattern in EXTENSION_ALL
				// order rather than sorted by name.
				foreach (string extension in AudioControl.EXTENSION_ALL.Split(';')) foreach (FileInfo file in diDirectory.GetFiles(extension))
				{
					n =  new TreeNode(file.Name, (int) hExtensionIndex[extension], (int) hExtensionIndex[extension]);
					n.Tag = file;
					mediafiles.Nodes.Add (n);
				}
			}
			catch (Exception ex)
			{
				EventLogger.Log(ex.Message);
			}
			mediafiles.Text = mediafiles.Text + " (" + mediafiles.Nodes.Count + ")";

			// Right now only add the subdirs node if there are any subdirs to list.
			if (subfolders.Nodes.Count > 0) tvFiles.Nodes.Add (subfolders);

			// Expand the subdirectory node if it is small and the file node is either large
			// or empty.
			if (subfolders.Nodes.Count < 10 || mediafiles.Nodes.Count == 0) subfolders.Expand();
				else subfolders.Collapse();
			
			// Add the files node if it has nodes.
			if (mediafiles.Nodes.Count > 0) tvFiles.Nodes.Add (mediafiles);		

			mediafiles.Expand();
			tvFiles.Nodes[0].EnsureVisible();
		}

		private void tvFiles_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			// Initiate the drag drop with an IAudioItem object created from the file path.

			Preview = null;
			// Any running preview is stopped first. Only file nodes start a drag; folder nodes are
			// ignored.
			if (((TreeNode)e.Item).Tag is FileInfo)
			{
				FileInfo fi = (FileInfo) (((TreeNode)e.Item).Tag);
				string item = AudioControl.GetBestItem (fi, 1);

				IAudioItem o = (IAudioItem) CambienceEcology.EcologyItemFactory.Instance.CreateItem(item);
				o.AudioFile = fi.FullName;
				DataObject doParam = new DataObject("EcologyItem", o);

				// Wave and playlist files also carry a rank-2 item as "EcologyItem2". For a mono
				// .wav the primary item is 3D and the second is a plain wave. For stereo or
				// playlist files, both items have the same type.
				if (item != ITEM_DEFAULT)
				{
					IAudioItem o2 = (IAudioItem) CambienceEcology.EcologyItemFactory.Instance.CreateItem (AudioControl.GetBestItem (fi, 2));
					o2.AudioFile = fi.FullName;
					doParam.SetData ("EcologyItem2", o2);
				}

				if (o.AudioFile != "") {DoDragDrop (doParam, DragDropEffects.Copy);}
			}
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			if (audio != null) audio.Recycle();
			audio = null;
			pnlPreview.Visible = false;
		}

		private void btnRefresh_Click(object sender, System.EventArgs e)
		{
			UpdateFileList();
		}

		private void pbFileIcon_Click(object sender, System.EventArgs e)
		{
			// Replays the open controller, for example after it has finished.
			if (audio != null) audio.Play();
		}

		private void tvFiles_DoubleClick(object sender, System.EventArgs e)
		{
			// Acts only when the pointer is over the selected node, so a double-click elsewhere in
			// the tree does nothing.
			if (tvFiles.SelectedNode.Bounds.Contains(tvFiles.PointToClient(Control.MousePosition)))
			{
				if (tvFiles.SelectedNode.Tag is DirectoryInfo)
					Directory = (DirectoryInfo) tvFiles.SelectedNode.Tag;
				else if (tvFiles.SelectedNode.Tag is FileInfo) Preview = (FileInfo) tvFiles.SelectedNode.Tag;
			}
		}

		 private void tvFiles_BeforeSelect(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
		
		}

		private void tvFiles_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				contextnode = tvFiles.GetNodeAt(e.X, e.Y);

				// Group nodes such as "Favorites" and "Local Drives" have no Tag, so they fall to
				// the else branch and both menu items are disabled.
				if (contextnode != null && contextnode.Tag != null)
				{
					if (contextnode.Tag is FileInfo)
					{
						miFavs.Enabled = false;
						miOpen.Text = "Preview";
						miOpen.Enabled = true;
					}
					else if (contextnode.Tag is DirectoryInfo) 
					{
						miOpen.Text = "Open";
						miOpen.Enabled = true;
						// Membership is an exact string match on FullName.
						if (Settings.GetTokenArrayList ("audiofavorites",",").Contains (((DirectoryInfo) contextnode.Tag).FullName)) 
						{ 
							miFavs.Text = "Remove from Favorites";
						}
						else
						{
							miFavs.Text = "Add to Favorites";
						}
						// Only folder-icon nodes (index 2) can be added or removed: subfolders and
						// user favorites. Drives (0), the up-one node (1), My Music (4) and the
						// SFX library (5) cannot.
						miFavs.Enabled = (contextnode.ImageIndex == 2);
					}
				}
				else
				{
					miOpen.Enabled = false;
					miFavs.Enabled = false;
				}
			}	
		}

		private void miOpen_Click(object sender, System.EventArgs e)
		{
			if (contextnode == null) return;

			tvFiles.SelectedNode = contextnode;
			if (contextnode.Tag is DirectoryInfo) Directory = (DirectoryInfo) contextnode.Tag;
			else if (contextnode.Tag is FileInfo) Preview = (FileInfo) contextnode.Tag;
		}

		private void miFavs_Click(object sender, System.EventArgs e)
		{
			// Removal rebuilds the list, keeping every entry that does not match the folder after
			// trimming and lower-casing. For example, "C:\A,D:\B" minus D:\B becomes "C:\A".
			// Adding appends to the raw setting text.
			if (contextnode == null || !(contextnode.Tag is DirectoryInfo)) return;

			// rebuilding the path array buffers for two reasons: 1) to preserve the order of 
			// the entries and 2) to remove any missing directories that might linger.

			string paths="";
			if (Settings.GetTokenArrayList("audiofavorites",",").Contains (((DirectoryInfo) contextnode.Tag).FullName))
			{ // if we are removing.
				foreach (string path in Settings.GetTokenArrayList("audiofavorites",",")) 
				{
					if (path.Trim().ToLower() != ((DirectoryInfo) contextnode.Tag).FullName.ToLower())
					{
						if (paths == "") { paths += path;} else {paths += "," + path;}
					}
				}
			}
			else
			{ // if we are adding
				paths = Settings.GetSetting ("audiofavorites");
				if (paths == "") { paths += ((DirectoryInfo) contextnode.Tag).FullName;}
				else {paths += "," + ((DirectoryInfo) contextnode.Tag).FullName;}
			}
			// The setting is saved and the tree rebuilt so the Favorites node shows the change at
			// once.
			Settings.SetSetting ("audiofavorites", paths);
			Settings.Save();

			UpdateFileList();
		}
		#endregion
	}
}
