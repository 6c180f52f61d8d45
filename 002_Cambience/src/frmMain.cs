/*
 * Runs the Cambience client as one copy per executable path. Main shows frmDuplicate when another
 * copy is found; otherwise it runs frmMain and then kills its own process. The constructor sets
 * things up in order: log, ecology folder, settings, sound engine, shared dictionary server,
 * inspector and plug-in modules. It then registers the sound engine and ecology manager with
 * TaskManager, whose loop runs on a thread that a one-shot timer starts about three seconds later.
 * Form events handle connecting, hiding to the tray instead of closing, and suspending the ecology
 * while the window is hidden or minimised; Dispose stops that thread.
 */
using System;
using System.Drawing;
using System.Timers;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Net;
using System.Reflection;
using CambienceAssembly;
using GroupLab.Networking;
using CambienceEcology;
using CambienceEcology.Dictionary;
using GameUtilities;
using GameSound;
using SystemUtilities;

namespace Cambience
{
	/// <summary>
	/// The main client interface for the Cambience system.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form, ICambienceAssemblySocket
	{
		#region Static Methods/Fields
		/// <summary>
		/// Settings are loaded from this name at startup; if loading reports failure, the defaults
		/// are written under it.
		/// </summary>
		const string SETTINGS_FILE = "settings.ini";
		const string USER_PATTERN = "/user/?";

		[STAThread]
		static void Main()
		{
			/* IF WE ARE ALREADY RUNNING, THEN SHOW A SPLASH MESSAGE AND ABORT */
			
			Process instance;
			// frmDuplicate runs its own message loop, and Main returns before any frmMain exists,
			// so no log, sound or dictionary server is started for the second copy.
			if ((instance = RunningInstance()) != null) {
				Application.Run(new frmDuplicate());
				return;
			}

			/* IF WE'RE NOT, START SERVING! */

			try {
				// Application.Run blocks until the main form closes, so exceptions from the
				// constructor or the message loop both land in the catch below.
				Application.Run(new frmMain());
			}
			catch (Exception ex) {
				// The stack trace goes to the log before the dialog, so the details are kept
				// however the user answers the message box.
				EventLogger.Log(ex.Message + "\n" + ex.StackTrace);
				MessageBox.Show("Cambience encountered a serious error and needed to shut down.\n\n" + ex.Message + "\n\nMore details can be found in the Cambience Log File (log.txt) adjacent to the executable.", "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Application.Exit();
			}

			System.Console.WriteLine("Cambience has now exited.");

			/* SUICIDE. THIS IS BEST BECAUSE SOME CONTROLS DON'T GET DESTROYED PROPERLY
			   AND WON'T CUT IT UNLESS THEY THEMSELVES ARE DESTROYED
			*/

			System.GC.Collect();
			// taskthread never sets IsBackground, so it is a foreground thread; killing the
			// process ends the program even if such threads are still alive.
			instance = Process.GetCurrentProcess();
			instance.Kill();
		}

		/// <summary>
		/// The one thread that drives TaskManager: created in the constructor, started by
		/// tmrThreadstart_Elapsed and joined in Dispose.
		/// </summary>
		static Thread taskthread = null;
		/// <summary>
		/// Cleared by Dispose; taskthread_start checks it before each TaskManager.Run, so the loop
		/// ends after the run in progress returns.
		/// </summary>
		static bool runthread = true;

		/// <summary>
		/// Returns a same-named process whose main module file equals this executable's path, or
		/// null. Slashes are turned into backslashes so the assembly location compares in the same
		/// form as MainModule.FileName. A copy started from another folder does not count as
		/// running.
		/// </summary>
		public static Process RunningInstance() {
			Process current = Process.GetCurrentProcess();
			Process[] processes = Process.GetProcessesByName(current.ProcessName);
			
			/* LOOP THROUGH PROCESSES TO LOOK FOR THIS PROCESS */

			foreach (Process proc in processes) {
				// GetProcessesByName includes this process, so its own entry is skipped.
				if (proc.Id != current.Id) {
					// Compares this executable's path with the other process's main module path,
					// once for each same-named process other than this one.
					if (Assembly.GetExecutingAssembly().Location.Replace("/", "\\") == proc.MainModule.FileName) {
						return proc;
					}
				}
			}

			/* OTHERWISE, RETURN NULL */

			return null;
		}

		/// <summary>
		/// An exception from one Run is logged and the loop goes on, so a failing task does not end
		/// the thread.
		/// </summary>
		private static void taskthread_start() {
			while (runthread) {
				try { TaskManager.Run(); }
				catch (Exception ex) { EventLogger.Log("Exception on TaskManager thread: " + ex.Message); }
			}
		}
		#endregion

		#region Fields
		private System.Windows.Forms.Panel pnlMain;
		private System.Windows.Forms.NotifyIcon niTrayIcon;
		private System.Windows.Forms.ContextMenu cmTray;
		private System.Windows.Forms.MenuItem menuItem21;
		private System.Windows.Forms.MenuItem menuItem24;
		private System.Windows.Forms.MenuItem miConnect;
		private System.Windows.Forms.MenuItem miDisconnect;
		private System.Windows.Forms.MenuItem miHide;
		private System.Windows.Forms.MenuItem miExit;
		/// <summary>
		/// Set only by miExit_Click; while it is false, frmMain_Closing cancels every close and
		/// hides the window instead.
		/// </summary>
		private bool exiting;

		private SoundEngine soundEngine = null;

		private System.Windows.Forms.StatusBar sbStatus;
		private System.Windows.Forms.StatusBarPanel sbpMain;
		private System.Windows.Forms.StatusBarPanel sbpAddress;
		private System.Windows.Forms.MenuItem miOpen;
		private System.Windows.Forms.MenuItem miExit2;
		private System.Windows.Forms.SaveFileDialog sfdSave;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.OpenFileDialog ofdLoad;
		private System.Windows.Forms.MenuItem miFile;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.ImageList imlSidebar;
		private System.Windows.Forms.StatusBarPanel sbpUsers;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem miMute;
		private System.Windows.Forms.MenuItem miModules;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem6;
		/// <summary>
		/// Created in InitializeComponent, merged into the File menu, registered with TaskManager
		/// and disposed first in Dispose.
		/// </summary>
		private CambienceEcology.EcologyManager ecologyManager;

		private System.IO.DirectoryInfo diEcology = null;

		private DictionaryServer server = null;

		/// <summary>
		/// Created once in the constructor; miMonitor_Click shows this same instance each time.
		/// </summary>
		private frmMonitor monitor = null;
		private System.Windows.Forms.MenuItem miHelp;
		private System.Windows.Forms.MenuItem miAbout;
		/// <summary>
		/// One-shot delay before taskthread starts: 3000 ms, with SynchronizingObject set to the
		/// form so Elapsed runs on the UI thread.
		/// </summary>
		private System.Timers.Timer tmrThreadstart;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem miDebug;
		private System.Windows.Forms.MenuItem miMonitor;
		private System.Windows.Forms.MenuItem miViewLog;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TabControl tcSidebar;
		private System.Windows.Forms.Panel pnlSidebar;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		#endregion

		#region Constructor & Methods
		/// <summary>
		/// The log starts first so every later step can write to it; the steps below depend on this
		/// order.
		/// </summary>
		public frmMain()
		{		
			/* INITIALIZE LOG FILE (OVERWRITES OLD ONE WITH NEW SAME-DAY FILE) */

			EventLogger.Start(Application.StartupPath.TrimEnd('\\') + "\\log.txt", true);

			EventLogger.Log("Initializing Cambience...");

			/* CREATE STORAGE DIRECTORIES */

			EventLogger.Log("Creating directories...");
			diEcology = new DirectoryInfo(EcologyPath);
			if (!diEcology.Exists) {
				diEcology.Create();
			}

			/* LOAD THE SETTINGS FILE (IF ITS NOT THERE, MAKE ONE) */

			EventLogger.Log("Loading settings...");
			// Defaults are set before Settings.Load, so they are the values in place when the load
			// fails and the file is created from them.
			Settings.SetSetting("username", "Unknown User");
			Settings.SetSetting("userloc", "Unknown Location");
			Settings.SetSetting("urls", "localhost");
			Settings.SetSetting("transmitinterval", "5");
			Settings.SetSetting("blendratio", "0.5");
			Settings.SetSetting("pixelthresh", "64");
			Settings.SetSetting("updatethreshold", "10.0"); // PIXELS BETWEEN UPDATES FOR EACH OBJECT
			Settings.SetSetting("granularity", "2"); /* NUMBER OF SUBDIVISIONS OF THE MOUSE VECTOR PER UPDATE */

			if (!Settings.Load(SETTINGS_FILE)) {
				Settings.Save(SETTINGS_FILE);
			}
			
			/* INITIALIZE COMPONENTS */

			EventLogger.Log("Initializing GUI Components...");
			// Creates ecologyManager, niTrayIcon, miFile and tmrThreadstart, which every step
			// after this uses.
			InitializeComponent();

			/* BUILD NAME AND TITLE */
			
			string[] temp = this.ProductVersion.Split('.');
			this.Text = this.ProductName + " v" + temp[0] + "." + temp[1];
			this.Icon = new Icon(GetType(), "images.cambience.ico");
			niTrayIcon.Text = this.Text;
			niTrayIcon.Icon = this.Icon;

			/* OVERRIDE DEFAULT ECOLOGY MANAGER IMAGE */

			ecologyManager.Background = Image.FromStream(GetType().Assembly.GetManifestResourceStream("Cambience.images.paper_texture.gif"));

			/* BUILD ECOLOGIES VERSION */

			CustomEcology.productversion = ProductVersion;

			/* MERGE ECOLOGY MANAGER MENU WITH MAIN MENU */

			miFile.MergeMenu(ecologyManager.MainMenu);
			// The handler re-copies the enabled state of the merged items each time File opens.
			miFile.Popup += new EventHandler(miFile_Popup);

			/* INITIALIZE SOUND SUBSYSTEM */

			EventLogger.Log("Initializing Sound Engine...");
			soundEngine = SoundEngine.Instance;
			
			/* IF NO SOUND DRIVER HAS BEEN SELECTED, USE PRIMARY DRIVER */

			if (Settings.GetSetting("audiodevice") != null) {
				// A stored device id is parsed as a Guid. If Initialize throws
				// ApplicationException, the setting is cleared and saved, the user is warned, and
				// the default device is used.
				try {
					soundEngine.Initialize(this, true, true, new Guid(Settings.GetSetting("audiodevice")));
				}
				catch (ApplicationException ex) {
					EventLogger.Log(ex.Message);
					Settings.ClearSetting("audiodevice");
					Settings.Save();
					MessageBox.Show(this, "The selected Sound Driver is invalid or no longer present on this system.\n\nCambience will use the Primary Sound Driver instead.", "Invalid Sound Driver", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					soundEngine.Initialize(this, true, true);
				}
			}
			else {
				soundEngine.Initialize(this, true, true);
			}
			
			/* CONFIGURE SPEAKERS IF THE PLAYER HAS SPECIFIED */
			
			if (Settings.GetSetting("speakerconfig") != null) {
				// The stored name is matched to SpeakerConfig without regard to case.
				soundEngine.SpeakerConfiguration = (SpeakerConfig) Enum.Parse(typeof(SpeakerConfig), Settings.GetSetting("speakerconfig"), true);
			}

			soundEngine.Enable3DSound();

			/* SET VOLUME ATTENUATION VALUES */

			soundEngine.SetRolloffDistance(64, 128);

			/* INITIALIZE SHARED DICTIONARY */

			EventLogger.Log("Initializing Shared Dictionary...");
			server = DictionaryServer.Instance;
			server.Parent = this;
			server.UserAdded += new DictionaryUserEventHandler(server_UserAdded);
			// Both joins and leaves go to the same handler, which re-reads server.Users.Count, so
			// the users panel follows either change.
			server.UserRemoved += new DictionaryUserEventHandler(server_UserAdded);

			server.Closed += new EventHandler(server_Closed);
			EventLogger.Log("Starting up Dictionary Server...");
			server.Begin();

			/* INITIALIZE CAMBIENCE INSPECTOR */

			monitor = new frmMonitor();
			// The inspector views the same Dictionary instance that the server uses.
			monitor.dictionaryInspector1.Dictionary = DictionaryServer.Instance.Dictionary;

			/* LOAD MODULES */

			EventLogger.Log("Loading Modules...");
			// Modules reach the form through the ICambienceAssemblySocket members below; Dispose
			// detaches them again.
			CambienceAssemblyLoader.Instance.PlugInto(this);

			/* CREATE TASK MANAGER THREAD */

			EventLogger.Log("Starting Task Manager Thread...");
			// Only created here; tmrThreadstart starts it once the timer has elapsed.
			taskthread = new Thread(new ThreadStart(taskthread_start));

			/* ADD TASKS */

			TaskManager.Add(soundEngine);
			TaskManager.Add(ecologyManager);
			TaskManager.Interval = 50;
			
			/* START TASK THREAD */

			tmrThreadstart.Enabled = true;
		}

		/// <summary>
		/// Disables the timer before starting the thread, since a second Elapsed would call Start
		/// again and Thread.Start throws on a started thread.
		/// </summary>
		private void tmrThreadstart_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			/* THIS IS TO GIVE THE EECOLOGYMANAGER TIME TO LOAD OR WHATEVER BEFORE
			   THE TASKTHREAD CAN RUN (N/A IN COMPILED VERSION). ALSO USED TO
			   REACH DESIRED FRAMERATE...
			*/
			tmrThreadstart.Enabled = false;
			taskthread.Start();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Order: the ecology manager is disposed, modules are detached, and then the task loop
			// is stopped and joined before the game clock shuts down.
			ecologyManager.Dispose();

			/* DETACH FROM COMPONENT ASSEMBLIES LOADED */

			CambienceAssemblyLoader.Instance.Detatch(this);

			/* AFTERWARDS, KILL THE THREAD! */

			runthread = false;
			// Blocks the UI thread until the TaskManager.Run in progress returns.
			taskthread.Join();

			/* SHUT DOWN GAMECLOCK */

			GameClock.Command(DirectXTimerCommand.Shutdown);

			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		//
		// ************* PUBLIC PROPERTIES 

		public Boolean Connected {
			// Connection state is kept only as the enabled state of the two menu items; the setter
			// always makes them opposites.
			get { return miDisconnect.Enabled; }
			set {
				if (value) {
					miConnect.Enabled = false;
					miDisconnect.Enabled = true;
				}
				else {
					miConnect.Enabled = true;
					miDisconnect.Enabled = false;
				}
			}
		}

		public string LocalIP {
			get {
				// Takes the first address from a DNS lookup of this host's name, and falls back to
				// "localhost" when the list is empty.
				IPHostEntry iphost = Dns.GetHostByName(Dns.GetHostName());
				if (iphost.AddressList.Length > 0) {
					return iphost.AddressList[0].ToString();
				}
				/* NSLOOKUP FAILED, QUIT NOW */
				return "localhost";
			}
		}

		public string DictionaryAddress {
			get {
				return server.Dictionary.Url.Replace("localhost", LocalIP);
			}
		}

		public string EcologyPath {
			get { return CambienceEcology.EcologyManager.EcologyPath; }
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// SizeChanged and VisibleChanged share frmMain_VisibleChanged, and both Exit items share
		/// miExit_Click.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.miFile = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.miConnect = new System.Windows.Forms.MenuItem();
			this.miDisconnect = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.miModules = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miHide = new System.Windows.Forms.MenuItem();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.miHelp = new System.Windows.Forms.MenuItem();
			this.miAbout = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.miDebug = new System.Windows.Forms.MenuItem();
			this.miMonitor = new System.Windows.Forms.MenuItem();
			this.miViewLog = new System.Windows.Forms.MenuItem();
			this.pnlMain = new System.Windows.Forms.Panel();
			this.ecologyManager = new CambienceEcology.EcologyManager();
			this.niTrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.cmTray = new System.Windows.Forms.ContextMenu();
			this.miOpen = new System.Windows.Forms.MenuItem();
			this.menuItem21 = new System.Windows.Forms.MenuItem();
			this.miMute = new System.Windows.Forms.MenuItem();
			this.menuItem24 = new System.Windows.Forms.MenuItem();
			this.miExit2 = new System.Windows.Forms.MenuItem();
			this.imlSidebar = new System.Windows.Forms.ImageList(this.components);
			this.sbStatus = new System.Windows.Forms.StatusBar();
			this.sbpMain = new System.Windows.Forms.StatusBarPanel();
			this.sbpUsers = new System.Windows.Forms.StatusBarPanel();
			this.sbpAddress = new System.Windows.Forms.StatusBarPanel();
			this.sfdSave = new System.Windows.Forms.SaveFileDialog();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.ofdLoad = new System.Windows.Forms.OpenFileDialog();
			this.tmrThreadstart = new System.Timers.Timer();
			this.panel1 = new System.Windows.Forms.Panel();
			this.pnlSidebar = new System.Windows.Forms.Panel();
			this.tcSidebar = new System.Windows.Forms.TabControl();
			this.pnlMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.sbpMain)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpUsers)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpAddress)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tmrThreadstart)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.miFile,
																					 this.miHelp});
			// 
			// miFile
			// 
			this.miFile.Index = 0;
			this.miFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.menuItem6,
																				   this.miConnect,
																				   this.miDisconnect,
																				   this.menuItem2,
																				   this.menuItem7,
																				   this.miModules,
																				   this.menuItem1,
																				   this.miHide,
																				   this.miExit});
			this.miFile.Text = "&File";
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 0;
			this.menuItem6.MergeOrder = 1;
			this.menuItem6.Text = "-";
			// 
			// miConnect
			// 
			this.miConnect.Index = 1;
			this.miConnect.MergeOrder = 1;
			this.miConnect.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.miConnect.Text = "&Connect...";
			this.miConnect.Click += new System.EventHandler(this.miConnect_Click);
			// 
			// miDisconnect
			// 
			this.miDisconnect.Enabled = false;
			this.miDisconnect.Index = 2;
			this.miDisconnect.MergeOrder = 1;
			this.miDisconnect.Shortcut = System.Windows.Forms.Shortcut.CtrlD;
			this.miDisconnect.Text = "&Disconnect";
			this.miDisconnect.Click += new System.EventHandler(this.miDisconnect_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 3;
			this.menuItem2.MergeOrder = 1;
			this.menuItem2.Text = "-";
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 4;
			this.menuItem7.MergeOrder = 1;
			this.menuItem7.Text = "Sound S&ettings...";
			this.menuItem7.Click += new System.EventHandler(this.miSoundSettings_Click);
			// 
			// miModules
			// 
			this.miModules.Index = 5;
			this.miModules.MergeOrder = 1;
			this.miModules.Text = "&Modules";
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 6;
			this.menuItem1.MergeOrder = 1;
			this.menuItem1.Text = "-";
			// 
			// miHide
			// 
			this.miHide.Index = 7;
			this.miHide.MergeOrder = 1;
			this.miHide.Shortcut = System.Windows.Forms.Shortcut.CtrlH;
			this.miHide.Text = "&Hide";
			this.miHide.Click += new System.EventHandler(this.miHide_Click);
			// 
			// miExit
			// 
			this.miExit.Index = 8;
			this.miExit.MergeOrder = 1;
			this.miExit.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
			this.miExit.Text = "E&xit";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);
			// 
			// miHelp
			// 
			this.miHelp.Index = 1;
			this.miHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.miAbout,
																				   this.menuItem4,
																				   this.miDebug});
			this.miHelp.MergeOrder = 256;
			this.miHelp.Text = "Help";
			// 
			// miAbout
			// 
			this.miAbout.Index = 0;
			this.miAbout.Text = "About Cambience...";
			this.miAbout.Click += new System.EventHandler(this.miAbout_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 1;
			this.menuItem4.Text = "-";
			// 
			// miDebug
			// 
			this.miDebug.Index = 2;
			this.miDebug.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.miMonitor,
																					this.miViewLog});
			this.miDebug.Text = "Debug";
			// 
			// miMonitor
			// 
			this.miMonitor.Index = 0;
			this.miMonitor.Text = "Dictionary Inspector";
			this.miMonitor.Click += new System.EventHandler(this.miMonitor_Click);
			// 
			// miViewLog
			// 
			this.miViewLog.Index = 1;
			this.miViewLog.Text = "View Log File";
			this.miViewLog.Click += new System.EventHandler(this.miViewLog_Click);
			// 
			// pnlMain
			// 
			this.pnlMain.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlMain.Controls.Add(this.ecologyManager);
			this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlMain.DockPadding.All = 4;
			this.pnlMain.Location = new System.Drawing.Point(220, 0);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(436, 480);
			this.pnlMain.TabIndex = 3;
			// 
			// ecologyManager
			// 
			this.ecologyManager.Background = null;
			this.ecologyManager.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ecologyManager.Location = new System.Drawing.Point(4, 4);
			this.ecologyManager.Name = "ecologyManager";
			this.ecologyManager.Priority = 150;
			this.ecologyManager.Size = new System.Drawing.Size(424, 468);
			this.ecologyManager.TabIndex = 0;
			// 
			// niTrayIcon
			// 
			this.niTrayIcon.ContextMenu = this.cmTray;
			this.niTrayIcon.Text = "Cambience v3.0";
			this.niTrayIcon.Visible = true;
			this.niTrayIcon.DoubleClick += new System.EventHandler(this.niTrayIcon_DoubleClick);
			// 
			// cmTray
			// 
			this.cmTray.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.miOpen,
																				   this.menuItem21,
																				   this.miMute,
																				   this.menuItem24,
																				   this.miExit2});
			// 
			// miOpen
			// 
			this.miOpen.DefaultItem = true;
			this.miOpen.Index = 0;
			this.miOpen.Text = "&Open";
			this.miOpen.Click += new System.EventHandler(this.miOpen_Click);
			// 
			// menuItem21
			// 
			this.menuItem21.Index = 1;
			this.menuItem21.Text = "-";
			// 
			// miMute
			// 
			this.miMute.Index = 2;
			this.miMute.Text = "&Mute";
			this.miMute.Click += new System.EventHandler(this.miMute_Click);
			// 
			// menuItem24
			// 
			this.menuItem24.Index = 3;
			this.menuItem24.Text = "-";
			// 
			// miExit2
			// 
			this.miExit2.Index = 4;
			this.miExit2.Text = "E&xit";
			this.miExit2.Click += new System.EventHandler(this.miExit_Click);
			// 
			// imlSidebar
			// 
			this.imlSidebar.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
			this.imlSidebar.ImageSize = new System.Drawing.Size(16, 16);
			this.imlSidebar.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// sbStatus
			// 
			this.sbStatus.Location = new System.Drawing.Point(0, 480);
			this.sbStatus.Name = "sbStatus";
			this.sbStatus.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						this.sbpMain,
																						this.sbpUsers,
																						this.sbpAddress});
			this.sbStatus.ShowPanels = true;
			this.sbStatus.Size = new System.Drawing.Size(656, 22);
			this.sbStatus.TabIndex = 5;
			this.sbStatus.PanelClick += new System.Windows.Forms.StatusBarPanelClickEventHandler(this.sbStatus_PanelClick);
			// 
			// sbpMain
			// 
			this.sbpMain.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.sbpMain.Text = "Not connected.";
			this.sbpMain.Width = 561;
			// 
			// sbpUsers
			// 
			this.sbpUsers.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.sbpUsers.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.sbpUsers.Text = "0 User(s)";
			this.sbpUsers.Width = 61;
			// 
			// sbpAddress
			// 
			this.sbpAddress.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.sbpAddress.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.sbpAddress.Text = "-";
			this.sbpAddress.Width = 18;
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(216, 0);
			this.splitter1.MinSize = 216;
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(4, 480);
			this.splitter1.TabIndex = 6;
			this.splitter1.TabStop = false;
			// 
			// tmrThreadstart
			// 
			this.tmrThreadstart.Interval = 3000;
			this.tmrThreadstart.SynchronizingObject = this;
			this.tmrThreadstart.Elapsed += new System.Timers.ElapsedEventHandler(this.tmrThreadstart_Elapsed);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.tcSidebar);
			this.panel1.Controls.Add(this.pnlSidebar);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(216, 480);
			this.panel1.TabIndex = 7;
			// 
			// pnlSidebar
			// 
			this.pnlSidebar.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlSidebar.Location = new System.Drawing.Point(0, 0);
			this.pnlSidebar.Name = "pnlSidebar";
			this.pnlSidebar.Size = new System.Drawing.Size(216, 8);
			this.pnlSidebar.TabIndex = 6;
			// 
			// tcSidebar
			// 
			this.tcSidebar.Alignment = System.Windows.Forms.TabAlignment.Left;
			this.tcSidebar.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tcSidebar.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tcSidebar.HotTrack = true;
			this.tcSidebar.ImageList = this.imlSidebar;
			this.tcSidebar.Location = new System.Drawing.Point(0, 8);
			this.tcSidebar.Multiline = true;
			this.tcSidebar.Name = "tcSidebar";
			this.tcSidebar.SelectedIndex = 0;
			this.tcSidebar.Size = new System.Drawing.Size(216, 472);
			this.tcSidebar.TabIndex = 5;
			// 
			// frmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(656, 502);
			this.Controls.Add(this.pnlMain);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.sbStatus);
			this.KeyPreview = true;
			this.Menu = this.mainMenu;
			this.Name = "frmMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Cambience";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
			this.SizeChanged += new System.EventHandler(this.frmMain_VisibleChanged);
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.VisibleChanged += new System.EventHandler(this.frmMain_VisibleChanged);
			this.pnlMain.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.sbpMain)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpUsers)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpAddress)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tmrThreadstart)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
		#region Event Handlers
		/// <summary>
		/// Connect stays disabled while the dialog is open; the Connected assignment at the end
		/// re-enables it after a failure or a cancel.
		/// </summary>
		private void miConnect_Click(object sender, EventArgs e)
		{
			miConnect.Enabled = false;

			frmOpenSD sd = new frmOpenSD();
			sd.UserName = Settings.GetSetting("username");
			sd.UserLocation = Settings.GetSetting("userloc");

			/* SHOW SELECTION BOX */

			if (sd.ShowDialog() == DialogResult.OK && sd.OpenURL != "") {
				
				/* OTHERWISE OPEN CONNECTION */

				sbpMain.Text = "Connecting...";
				server.Dictionary.Url = "tcp://" + sd.OpenURL.Trim() + ":cambience";
				server.Dictionary.Open(true);

				/* SEE IF ITS LEGIT */

				if (server.Dictionary.Status == ConnectionStatus.Open) {
					sbpMain.Text = "Connection established!";
					sbpAddress.Text = DictionaryAddress;
					// A host that opened and is new to the comma list is appended with ", ", e.g.
					// "localhost" becomes "localhost, myhost".
					if (!Settings.GetTokenArrayList("urls", ",").Contains(sd.OpenURL.Trim())) {
						Settings.SetSetting("urls", Settings.GetSetting("urls") + ", " + sd.OpenURL.Trim());
					}
				}
				else {
					sbpMain.Text = "Connection failed!";
				}

			}

			/* SAVE USER NAME SETTINGS */

			server.LocalUser.UserName = sd.UserName;
			server.LocalUser.UserLocation = sd.UserLocation;
			Settings.SetSetting("username", sd.UserName);
			Settings.SetSetting("userloc", sd.UserLocation);
			// This also persists the "urls" change above; the name and location are saved even
			// when the dialog was cancelled.
			Settings.Save();

			/* CLOSE SDLG */

			sd.Dispose();

			/* UPDATE CONNECT MENU STATUS */

			if (server.Dictionary.Status == ConnectionStatus.Open) {
				Connected = true;
			}
			else {
				Connected = false;
			}

		}

		/// <summary>
		/// Only the menu item changes here; server_Closed resets the status text and the Connect
		/// item once the server raises Closed.
		/// </summary>
		private void miDisconnect_Click(object sender, EventArgs e)
		{
			miDisconnect.Enabled = false;
			sbpMain.Text = "Disconnecting...";
			server.Close();
		}

		private void miHide_Click(object sender, EventArgs e)
		{
			// The taskbar flag goes first: under Mono it recreates the window, which would
			// otherwise come back unminimized.
			ShowInTaskbar = false;
			WindowState = FormWindowState.Minimized;
		}

		/// <summary>
		/// exiting is set before Close so frmMain_Closing lets this close go through.
		/// </summary>
		private void miExit_Click(object sender, EventArgs e)
		{
			WindowState = FormWindowState.Minimized;
			exiting = true;
			Close();
		}

		/// <summary>
		/// Matches by index, so the ecology manager's merged items must occupy the first positions
		/// of File in its own order.
		/// </summary>
		private void miFile_Popup(object sender, EventArgs e)
		{
			// Under Mono the merged copies do not follow the ecology manager's items (e.g. Save
			// enabled once the ecology has a file), so they take its state as File opens.
			for (int i = 0; i < ecologyManager.MainMenu.MenuItems.Count; i++)
				miFile.MenuItems[i].Enabled = ecologyManager.MainMenu.MenuItems[i].Enabled;
		}

		private void miOpen_Click(object sender, EventArgs e)
		{
			// Mono reports a hidden (minimised) window as Normal; only Hide turns the taskbar off.
			if (WindowState == FormWindowState.Minimized || !ShowInTaskbar) {
				ShowInTaskbar = true;
				// Restores the maximised state the form is given at design time.
				WindowState = FormWindowState.Maximized;
			}
		}

		/// <summary>
		/// Opens the first ecology and then shows the Connect dialog as soon as the form loads.
		/// </summary>
		private void frmMain_Load(object sender, EventArgs e)
		{
			/* ONLY AT START: MONO RAISES LOAD AGAIN WHEN HIDE RECREATES THE WINDOW */

			Load -= new EventHandler(frmMain_Load);

			/* ADD THE FIRST ECOLOGY */

			ecologyManager.AddEcology();

			/* AND CONNECT TO THE DEFAULT CONNECTION */

			miConnect_Click(miConnect, new EventArgs());
		}

		private void sbStatus_PanelClick(object sender, System.Windows.Forms.StatusBarPanelClickEventArgs e)
		{
			// Copies only LocalIP, not the full dictionary URL, and only while connected.
			if (e.StatusBarPanel == sbpAddress && Connected) {
				System.Windows.Forms.Clipboard.SetDataObject(LocalIP, true);
				System.Windows.Forms.MessageBox.Show(this, "The Cambience server's IP address has been copied to the clipboard.", "IP Address Copied", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			// If several tabs are named "Users" the last one wins; if none is, nothing changes.
			if (e.StatusBarPanel == sbpUsers) {
				// The camera module puts its tab first, so the users' tab is found by its name.
				foreach (TabPage tab in Sidebar.TabPages) {
					if (tab.Text == "Users") {
						Sidebar.SelectedTab = tab;
					}
				}
			}
		}

		/// <summary>
		/// Window close requests only hide the form; the tray Exit, the File Exit and Ctrl+X all go
		/// through miExit_Click, which sets exiting.
		/// </summary>
		private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!exiting) {
				e.Cancel = true;
				miHide_Click(miHide, new EventArgs());
			}
		}

		private void niTrayIcon_DoubleClick(object sender, EventArgs e)
		{
			miOpen_Click(miOpen, new EventArgs());
		}


		private void miEcoSave_Click(object sender, EventArgs e)
		{
			ecologyManager.SaveAs();
		}

		private void miEcoLoad_Click(object sender, EventArgs e)
		{
			ecologyManager.Load();
		}

		private void miEcoClear_Click(object sender, EventArgs e)
		{
		}


		/// <summary>
		/// KeyPreview is on, so the form sees these keys before the focused control does.
		/// </summary>
		private void frmMain_KeyDown(object sender, KeyEventArgs e)
		{
			/* INTERCEPT QUIT REQUESTS */

			if (e.KeyCode == Keys.X && e.Control) {
				miExit_Click(null, new EventArgs());
			}

			/* INTERCEPT NSPANEL KEYSTROKES */
			
			if (ActiveControl == ecologyManager) {
				switch (e.KeyCode) {
					case Keys.Delete:
						ecologyManager.CurrentEcology.Delete();
						break;
					case Keys.Escape:
						ecologyManager.CurrentEcology.Cancel();
						break;
				}
			}
		}

		private void sd_Disconnected(object sender, GroupLab.Networking.DisconnectedEventArgs e)
		{
			miDisconnect_Click(null, new EventArgs());
		}
		#endregion

		#region ICambienceAssemblySocket Members

		/// <summary>
		/// These members hand the form's controls, menus and dictionary to plug-in modules.
		/// </summary>
		public ToolBar Tools {
			get { return ecologyManager.ToolBar; }
		}

		public TabControl Sidebar {
			get { return tcSidebar; }
		}

		public Panel SidebarTop {
			get { return pnlSidebar; }
		}

		public MenuItem ModuleList {
			get { return miModules; }
		}

		public MenuItem MuteItem {
			get { return miMute; }
		}

		public SharedDictionary Dictionary {
			get { return server.Dictionary; }
		}

		public MainMenu MainMenu {
			get { return mainMenu; }
		}

		public TabControl Display {
			get { return null; }
		}

		public object EcologyManager {
			get { return ecologyManager; }
		}

		public OpenFileDialog OpenFileDialog {
			get { return ofdLoad; }
		}

		public SaveFileDialog SaveFileDialog {
			get { return sfdSave; }
		}

		#endregion

		private void server_UserAdded(DictionaryUser user)
		{
			// For example, three entries in server.Users show "3 User(s)".
			sbpUsers.Text = server.Users.Count + " User(s)";
		}

		private void frmMain_VisibleChanged(object sender, EventArgs e)
		{
			// Events can fire during InitializeComponent, before the ecology manager is added to
			// TaskManager; until then nothing is suspended or resumed.
			if (!TaskManager.Contains(ecologyManager)) {
				return;
			}

			// Both visibility and size changes come here, so minimising suspends the ecology and
			// restoring resumes it.
			if (Visible && WindowState != FormWindowState.Minimized) {
				ecologyManager.Resume();
			}
			else {
				ecologyManager.Suspend();
			}
		}

		private void miMute_Click(object sender, EventArgs e)
		{
			// Only the check mark flips here; modules receive this item through MuteItem and read
			// it.
			miMute.Checked = !miMute.Checked;
		}

		private void server_Closed(object sender, EventArgs e)
		{
			// Returns the menu and status panels to their design-time state.
			Connected = false;
			sbpMain.Text = "Not connected.";
			sbpAddress.Text = "-";
		}

		private void miSoundSettings_Click(object sender, EventArgs e)
		{
			frmSoundSettings ss = new frmSoundSettings();
			// Modal; the dialog is closed once ShowDialog returns.
			ss.ShowDialog(this);
			
			/* AFTER RELOADING, DESTROY THE DIALOG AND THROW ITS REMAINS OUT WITH THE COMPUTER BEARS! */

			ss.Close();
			ss = null;
		}

		private void miNew_Click(object sender, EventArgs e)
		{
			/* TELL ECOLOGY MANAGER TO HANDLE THIS */

			ecologyManager.AddEcology();
		}

		private void miClose_Click(object sender, EventArgs e)
		{
			/* TELL ECOLOGY MANAGER TO HANDLE THIS */

			ecologyManager.Close();
		}

		private void userlist_EcologySelected(string ecoxml)
		{
			// Opens a new ecology built from the given XML string.
			ecologyManager.AddEcology(ecoxml);
		}

		private void miSave_Click(object sender, EventArgs e)
		{
			/* TELL ECOLOGY MANAGER TO HANDLE THIS */

			ecologyManager.Save();
		}


		private void miAbout_Click(object sender, EventArgs e)
		{
			frmAbout about = new frmAbout();
			about.ShowDialog();
		}

		private void miViewLog_Click(object sender, EventArgs e)
		{
			// The path is quoted so a start-up folder with spaces still opens; it is the same path
			// given to EventLogger.Start.
			System.Diagnostics.Process.Start("notepad", "\"" + Application.StartupPath.TrimEnd('\\') + "\\log.txt\"");
		}

		private void miMonitor_Click(object sender, EventArgs e)
		{
			monitor.Show();
		}
	}
}
