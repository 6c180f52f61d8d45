/*
 * Hosts a set of ecology editors, one per tab page, with a sidebar of item tools, a context menu
 * for new, save, load and close, and an idle-time update hook. Each TabPage is paired with its
 * CustomEcology in a shared hashtable, and selection, saving and closing all work on whichever
 * ecology belongs to the selected tab. Toolbar buttons can be dragged out as new ecology items.
 * The host calls Update repeatedly to advance only the visible ecology, and Suspend/Resume gate
 * that call. Paths inside ecology XML are stored with placeholder tokens so they can move between
 * user folders.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using System.Xml;


using GameUtilities;


namespace CambienceEcology
{
    /// <summary>
    /// Acts as the GUI interface for manipulating multiple Cambience Ecologies.
    /// This class manages GUI components such as tabs and the tools menu, and
    /// keeps track of the multiple background tasks.
    /// </summary>
    public class EcologyManager : UserControl, ITask
    {
        private const int RECENT_HISTORY = 5;

        /// <summary>
        /// Button under the cursor at the last toolbar mouse-down, or null when the press missed
        /// every button; read by the mouse-move handler to start a drag.
        /// </summary>
        private System.Windows.Forms.ToolBarButton ClickedTool = null;
        /// <summary>
        /// Maps each TabPage to the CustomEcology it shows; locked when entries are added or
        /// removed and while Update or Dispose walks the values.
        /// </summary>
        private Hashtable hEcologies = new Hashtable();
        private ArrayList alRecent = new ArrayList();

        private System.Windows.Forms.TabControl tcMain;
        private System.Windows.Forms.Panel pnlSidebar;
        private System.Windows.Forms.Panel pnlToolbar;
        private System.Windows.Forms.ToolBar tbItems;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.ImageList imlTools;
        private System.Windows.Forms.Button btnNew;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.ImageList imlIcons;
        private System.Windows.Forms.MenuItem miClose;
        private System.Windows.Forms.MenuItem miSave;
        private System.Windows.Forms.MenuItem miSaveAs;
        private System.Windows.Forms.MenuItem miLoad;
        private System.Windows.Forms.MenuItem miNew;
        private System.Windows.Forms.ContextMenu cmMenu;

        private System.ComponentModel.IContainer components;
        private Image backimage = null;

        /// <summary>
        /// Update does nothing while this is Suspended, and Dispose sets it before tearing the
        /// ecologies down.
        /// </summary>
        private TaskStatus taskstatus = TaskStatus.Running;
        /// <summary>
        /// Used by Update as a sleep time in milliseconds while the parent form is minimized, so
        /// the default of 150 throttles a minimized window to a few passes per second.
        /// </summary>
        private int taskpriority = 150;

        /// <summary>
        /// Event when the selected ecology changes
        /// </summary>
        public event EventHandler SelectedEcologyChanged;

        /// <summary>
        /// Constructs a new instance of EcologyManager
        /// </summary>
        public EcologyManager()
        {
            // Initializes components
            InitializeComponent();
            
            // Add master images from our assembly for each ecology type
            if (!Application.ExecutablePath.EndsWith("devenv.exe"))
            {
                // The icon goes in at index 0, which every tab page created here uses. Loading it
                // is skipped under the designer host, whose executable path ends in devenv.exe.
                imlIcons.Images.Add(
                    System.Drawing.Image.FromStream(
                        this.GetType().Assembly.GetManifestResourceStream("CambienceEcology.images.ecology.gif")));
            }
        }

        /// <summary>
        /// Cleans up resources from the control
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Suspending first makes any later Update call return at once instead of touching
            // ecologies that are being disposed.
            this.Suspend();

            // Held for the whole loop so no other add, remove or update can change the table while
            // it is being cleared.
            lock (hEcologies)
            {
                foreach (CustomEcology ce in hEcologies.Values)
                {
                    ce.ClearEcology();
                    ce.Dispose();
                }
                hEcologies.Clear();
            }

            if (disposing)
                if (components != null)
                    components.Dispose();

            base.Dispose( disposing );
        }

        #region Code from visual designer

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tcMain = new System.Windows.Forms.TabControl();
            this.imlIcons = new System.Windows.Forms.ImageList(this.components);
            this.pnlSidebar = new System.Windows.Forms.Panel();
            this.btnNew = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.pnlToolbar = new System.Windows.Forms.Panel();
            this.tbItems = new System.Windows.Forms.ToolBar();
            this.imlTools = new System.Windows.Forms.ImageList(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.cmMenu = new System.Windows.Forms.ContextMenu();
            this.miNew = new System.Windows.Forms.MenuItem();
            this.miSave = new System.Windows.Forms.MenuItem();
            this.miSaveAs = new System.Windows.Forms.MenuItem();
            this.miLoad = new System.Windows.Forms.MenuItem();
            this.miClose = new System.Windows.Forms.MenuItem();
            this.pnlSidebar.SuspendLayout();
            this.pnlToolbar.SuspendLayout();
            this.SuspendLayout();
            // 
            // tcMain
            // 
            this.tcMain.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.tcMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcMain.ImageList = this.imlIcons;
            this.tcMain.Location = new System.Drawing.Point(0, 0);
            this.tcMain.Name = "tcMain";
            this.tcMain.SelectedIndex = 0;
            this.tcMain.Size = new System.Drawing.Size(344, 352);
            this.tcMain.TabIndex = 0;
            this.tcMain.SelectedIndexChanged += new System.EventHandler(this.tcMain_SelectedIndexChanged);
            // 
            // imlIcons
            // 
            this.imlIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imlIcons.ImageSize = new System.Drawing.Size(16, 16);
            this.imlIcons.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // pnlSidebar
            // 
            this.pnlSidebar.Controls.Add(this.btnNew);
            this.pnlSidebar.Controls.Add(this.btnClose);
            this.pnlSidebar.Controls.Add(this.pnlToolbar);
            this.pnlSidebar.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlSidebar.Location = new System.Drawing.Point(344, 0);
            this.pnlSidebar.Name = "pnlSidebar";
            this.pnlSidebar.Size = new System.Drawing.Size(48, 352);
            this.pnlSidebar.TabIndex = 4;
            // 
            // btnNew
            // 
            this.btnNew.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnNew.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btnNew.Location = new System.Drawing.Point(5, 3);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(18, 18);
            this.btnNew.TabIndex = 51;
            this.btnNew.Text = "*";
            this.btnNew.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.toolTip.SetToolTip(this.btnNew, "New Button - Click here to create a new blank ecology.");
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btnClose.Location = new System.Drawing.Point(25, 3);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(18, 18);
            this.btnClose.TabIndex = 50;
            this.btnClose.Text = "x";
            this.btnClose.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.toolTip.SetToolTip(this.btnClose, "Close Button - Click here to close the selected ecology.");
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // pnlToolbar
            // 
            this.pnlToolbar.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlToolbar.Controls.Add(this.tbItems);
            this.pnlToolbar.Location = new System.Drawing.Point(0, 24);
            this.pnlToolbar.Name = "pnlToolbar";
            this.pnlToolbar.Size = new System.Drawing.Size(48, 328);
            this.pnlToolbar.TabIndex = 4;
            // 
            // tbItems
            // 
            this.tbItems.ButtonSize = new System.Drawing.Size(38, 34);
            this.tbItems.Dock = System.Windows.Forms.DockStyle.Right;
            this.tbItems.DropDownArrows = true;
            this.tbItems.ImageList = this.imlTools;
            this.tbItems.Location = new System.Drawing.Point(10, 0);
            this.tbItems.Name = "tbItems";
            this.tbItems.ShowToolTips = true;
            this.tbItems.Size = new System.Drawing.Size(38, 328);
            this.tbItems.TabIndex = 2;
            this.tbItems.SizeChanged += new System.EventHandler(this.tbItems_SizeChanged);
            this.tbItems.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tbItems_MouseMove);
            this.tbItems.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tbItems_MouseDown);
            // 
            // imlTools
            // 
            this.imlTools.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
            this.imlTools.ImageSize = new System.Drawing.Size(32, 32);
            this.imlTools.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // cmMenu
            // 
            this.cmMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                   this.miNew,
                                                                                   this.miSave,
                                                                                   this.miSaveAs,
                                                                                   this.miLoad,
                                                                                   this.miClose});
            // 
            // miNew
            // 
            this.miNew.Index = 0;
            this.miNew.Text = "New";
            this.miNew.Click += new System.EventHandler(this.miNew_Click);
            // 
            // miSave
            // 
            this.miSave.Enabled = false;
            this.miSave.Index = 1;
            this.miSave.Text = "Save";
            this.miSave.Click += new System.EventHandler(this.miSave_Click);
            // 
            // miSaveAs
            // 
            this.miSaveAs.Index = 2;
            this.miSaveAs.Text = "Save As...";
            this.miSaveAs.Click += new System.EventHandler(this.miSaveAs_Click);
            // 
            // miLoad
            // 
            this.miLoad.Index = 3;
            this.miLoad.Text = "Load...";
            this.miLoad.Click += new System.EventHandler(this.miLoad_Click);
            // 
            // miClose
            // 
            this.miClose.Index = 4;
            this.miClose.Text = "Close";
            this.miClose.Click += new System.EventHandler(this.miClose_Click);
            // 
            // EcologyManager
            // 
            this.Controls.Add(this.tcMain);
            this.Controls.Add(this.pnlSidebar);
            this.Name = "EcologyManager";
            this.Size = new System.Drawing.Size(392, 352);
            this.pnlSidebar.ResumeLayout(false);
            this.pnlToolbar.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Provides the currently selected ecology
        /// </summary>
        public CustomEcology CurrentEcology
        {
            get
            {
                // Returns null when no ecology exists or no tab is selected; callers such as the
                // selection handler check for this.
                if (hEcologies.Count == 0 || tcMain.SelectedTab == null) return null;
                return (CustomEcology)hEcologies[tcMain.SelectedTab];
            }
        }

        /// <summary>
        /// Provides the current toolbar
        /// </summary>
        public ToolBar ToolBar
        {
            get
            {
                return tbItems;
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
        }
        
        /// <summary>
        /// Returns the full path to the SFXLibrary folder
        /// </summary>
        public static string SFXLibraryPath
        {
            get
            {
                // Built on the Personal special folder, so it always begins with MyMusicPath;
                // EscapePath depends on that.
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal).ToString() + @"\Cambience\sound";
            }
        }

        /// <summary>
        /// Returns the full path to the user's documents folder, used as the music folder
        /// </summary>
        public static string MyMusicPath
        {
            get
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal).ToString();
            }
        }

        /// <summary>
        /// Returns the full path to the ecology folder
        /// </summary>
        public static string EcologyPath
        {
            get
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\Cambience\ecology";
            }
        }

        /// <summary>
        /// Provides the main menu to add to the parent window
        /// </summary>
        public Menu MainMenu
        {
            // The context menu is handed out as the menu the parent window attaches; miSave starts
            // disabled and is enabled only when the selected ecology has a file.
            get { return cmMenu; }
        }

        /// <summary>
        /// Get/Set the background image rendered behind all the ecologies
        /// </summary>
        public Image Background
        {
            get
            {
                return backimage;
            }
            set
            {
                backimage = value;
                // Pushes the image to each open ecology; ecologies created later pick up backimage
                // when they are added.
                foreach (TabPage tp in tcMain.TabPages)
                {
                    ((CustomEcology)hEcologies[tp]).BackgroundImage = value;
                }
            }
        }

        /// <summary>
        /// Closes the currently selected ecology
        /// </summary>
        public void Close()
        {
            TabPage tp = tcMain.SelectedTab;
            CustomEcology ce = CurrentEcology;
            // Only unsaved changes prompt. Cancel aborts the close, No discards the changes, and
            // Yes saves before the tab is removed.
            if (ce.IsModified)
            {
                switch (MessageBox.Show(this, "Changes to this ecology have not been saved!  Would you like to save before closing?",
                    "Save Changes?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
                {
                    case DialogResult.Cancel:
                        return;
                    case DialogResult.Yes:
                        // An ecology with no file goes through the save dialog first; cancelling
                        // that dialog keeps the tab open.
                        if (ce.File == null)
                        {
                            if (!SaveAs())
                                return;
                        }
                        Save();
                        break;
                    case DialogResult.No:
                        break;
                }
            }

            // The ecology is cleared before any tab bookkeeping, so its contents are gone even
            // though the control lives until Dispose below.
            ce.ClearEcology();

            // Closing the last tab first opens a blank one, so the control never ends up with zero
            // tabs. The new tab becomes selected, which also makes the neighbour step below
            // unnecessary.
            if (tcMain.TabCount == 1) AddEcology();

            // The entry is removed under the lock so Update never finds a closed ecology in the
            // table.
            lock (hEcologies) hEcologies.Remove(tp);
            tp.Controls.Remove(ce);
            ce.Dispose();
            // Selecting a neighbour first keeps the next tab's page shown: removing the selected
            // page itself can leave the one selected after it hidden.
            if (tcMain.SelectedTab == tp)
                tcMain.SelectedIndex = (tcMain.SelectedIndex == 0) ? 1 : tcMain.SelectedIndex - 1;
            tcMain.TabPages.Remove(tp);
        }

        /// <summary>
        /// Saves the currently selected ecology based on the file
        /// </summary>
        public void Save()
        {
            // Rewrites the selected ecology to the file it already has; menu code only enables
            // this when File is set.
            CurrentEcology.SaveEcology(CurrentEcology.File.FullName);
        }

        /// <summary>
        /// Displays the save dialog for the currently selected ecology
        /// </summary>
        public bool SaveAs()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Title = "Save Ecology...";
            sfd.Filter = "Cambience Ecology (*.eco)|*.eco";
            sfd.InitialDirectory = EcologyPath;
            // Suggests the first free default name: if untitled1.eco and untitled2.eco already
            // exist in the ecology folder, the loop stops at untitled3.eco.
            int curr = 0;
            do
            {
                curr++;
                sfd.FileName = EcologyPath.TrimEnd('\\') + @"\untitled" + curr + ".eco";
            } while (File.Exists(sfd.FileName));
            // Returns false when the dialog is dismissed, which lets Close abort instead of
            // discarding the ecology.
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                CurrentEcology.SaveEcology(sfd.FileName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Displays the open dialog to load an ecology package
        /// </summary>
        public void Load()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Load Ecology...";
            ofd.Filter = "Cambience Ecology (*.eco)|*.eco";
            ofd.FileName = "";
            ofd.InitialDirectory = EcologyPath;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                LoadEcology(new FileInfo(ofd.FileName));
            }
        }

        public static string EscapePath(string path)
        {
            string tmp = path;
            // The sound-library folder is replaced first because it lies inside MyMusicPath.
            // Swapped, a path like Personal\Cambience\sound\x.wav would come out as
            // {{mymusic}}\Cambience\sound\x.wav.
            tmp = tmp.Replace(SFXLibraryPath, "{{sfxlib}}");
            tmp = tmp.Replace(MyMusicPath, "{{mymusic}}");
            return tmp;
        }

        public static string UnescapePath(string path)
        {
            string tmp = path;
            // Turns the tokens written by EscapePath back into the current user's folders, so
            // saved ecology text works under another profile.
            tmp = tmp.Replace("{{sfxlib}}", SFXLibraryPath);
            tmp = tmp.Replace("{{mymusic}}", MyMusicPath);
            return tmp;
        }

        /// <summary>
        /// Adds a new ecology tab with an Untitled ecology
        /// </summary>
        public void AddEcology()
        {
            TabPage tp = new TabPage();
            CustomEcology ce = new CustomEcology();
            // The tab page object itself is the key, which is how CurrentEcology finds the ecology
            // from tcMain.SelectedTab.
            lock (hEcologies) hEcologies.Add(tp, ce);
            tp.Text = ce.DisplayName;
            // Index 0 is the ecology icon the constructor adds to imlIcons.
            tp.ImageIndex = 0;
            ce.BackgroundImage = backimage;
            ce.Dock = DockStyle.Fill;
            tp.Controls.Add(ce);
            ce.EcologySaved += new FileEventHandler(ce_EcologySaved);
            ce.Modified += new EventHandler(ce_Modified);
            tcMain.TabPages.Add(tp);
            tcMain.SelectedTab = tp;
        }

        /// <summary>
        /// Loads an ecology package from file and displays it in a new tab
        /// </summary>
        public bool LoadEcology(FileInfo fi)
        {
            CustomEcology ce = new CustomEcology();
            // A tab is created only when loading succeeds; on failure nothing is added to the
            // table or the tab control, and the caller gets false.
            bool fLoaded = ce.LoadEcology(fi.FullName);
            if (fLoaded)
            {
                // The tab is titled with the file name, while a new or XML-built ecology uses its
                // DisplayName.
                TabPage tp = new TabPage(fi.Name);
                tp.ImageIndex = 0;
                ce.BackgroundImage = backimage;
                lock (hEcologies) hEcologies.Add(tp, ce);
                ce.Dock = DockStyle.Fill;
                tp.Controls.Add(ce);
                ce.EcologySaved += new FileEventHandler(ce_EcologySaved);
                ce.Modified += new EventHandler(ce_Modified);
                tcMain.TabPages.Add(tp);
                tcMain.SelectedTab = tp;
            }
            return fLoaded;
        }

        /// <summary>
        /// Add an ecology from an xml definition
        /// </summary>
        public void AddEcology(string ecoxml)
        {
            TabPage tp = new TabPage();
            tp.BackColor = SystemColors.AppWorkspace;
            XmlDocument doc = new XmlDocument();
            // With no resolver, the parser does not fetch external DTDs or entities named in the
            // XML.
            doc.XmlResolver = null;
            // Placeholder tokens are expanded before parsing, so any path inside the definition
            // points at this user's folders.
            doc.LoadXml(UnescapePath(ecoxml));
            CustomEcology ce = new CustomEcology();
            ce.FromXML(doc);
            lock (hEcologies) hEcologies.Add(tp, ce);
            tp.Text = ce.DisplayName;
            tp.ImageIndex = 0;
            ce.BackgroundImage = backimage;
            ce.Dock = DockStyle.Fill;
            tp.Controls.Add(ce);
            ce.EcologySaved += new FileEventHandler(ce_EcologySaved);
            ce.Modified += new EventHandler(ce_Modified);
            tcMain.TabPages.Add(tp);
            tcMain.SelectedTab = tp;
        }
        #region ITask interface implementation

        /// <summary>
        /// Provides the current status of the task.
        /// </summary>
        public GameUtilities.TaskStatus TaskStatus
        {
            get
            {
                return taskstatus;
            }
        }

        /// <summary>
        /// Gets/Sets the priority of the task.
        /// </summary>
        public int Priority
        {
            // Read and set the priority variable.
            get
            {
                return taskpriority;
            }
            set
            {
                taskpriority = value;
            }
        }

        /// <summary>
        /// Resumes the task.
        /// </summary>
        public void Resume()
        {
            taskstatus = GameUtilities.TaskStatus.Running;
        }

        /// <summary>
        /// Suspends the task.
        /// </summary>
        public void Suspend()
        {
            taskstatus = GameUtilities.TaskStatus.Suspended;
        }

        /// <summary>
        /// Takes care of the idle-time processing task.
        /// </summary>
        /// <param name="fElapsed">a float</param>
        public void Update(float fElapsed)
        {
            // Suspended tasks skip all work; a minimized parent form only sleeps for taskpriority
            // milliseconds and then returns.
            if (taskstatus == TaskStatus.Suspended) return;
            if (this.TopLevelControl is Form && ((Form)this.TopLevelControl).WindowState == FormWindowState.Minimized)
            {
                Thread.Sleep(taskpriority);
                return;
            }
            lock (hEcologies)
            {
                foreach (CustomEcology ecology in hEcologies.Values)
                {
                    // Although every ecology is walked under the lock, only the one on the
                    // selected tab is advanced, so background tabs stay frozen.
                    if (ecology == CurrentEcology)
                    {
                        ecology.Update(fElapsed);
                    }
                }
            }
        }

        #endregion
        
        private void tbItems_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Reset on every press so that a press between buttons cannot start a drag with an
            // earlier button.
            ClickedTool = null;
            foreach (System.Windows.Forms.ToolBarButton tbb in tbItems.Buttons) 
                if (tbb.Rectangle.Contains(new System.Drawing.Point(e.X, e.Y)))
                {
                    ClickedTool = tbb;
                    break;
                }
        }

        private void tbItems_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && ClickedTool != null)
            {
                // A drag starts only once the pointer leaves the pressed button's rectangle with
                // the left button held, so a plain click does not start one.
                if (!(ClickedTool.Rectangle.Contains(new System.Drawing.Point(e.X, e.Y))))
                {
                    System.Windows.Forms.DataObject o = new DataObject();
                    // The button's Tag string is passed to the item factory, and the resulting
                    // item is offered under the "EcologyItem" format for an ecology drop target.
                    o.SetData("EcologyItem", EcologyItemFactory.Instance.CreateItem(ClickedTool.Tag.ToString()));
                    this.DoDragDrop(o, DragDropEffects.Move);
                }
            }
        }

        private void ce_EcologySaved(string file)
        {
            FileInfo fi = new FileInfo(file);
            // Save and SaveAs act on the selected ecology, so the selected tab is the one renamed
            // to the saved file's name.
            tcMain.SelectedTab.Text = fi.Name;
            // Saving gives the ecology a file, so plain Save becomes usable for it.
            miSave.Enabled = (CurrentEcology.File != null);
        }

        private void tcMain_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (CurrentEcology == null) return;
            // Save is enabled per ecology, following whether the newly selected one has a file.
            miSave.Enabled = CurrentEcology.File != null;
            if (SelectedEcologyChanged != null)
                SelectedEcologyChanged(this, new EventArgs());
        }

        private void tbItems_SizeChanged(object sender, System.EventArgs e)
        {
            // Keeps the sidebar exactly as wide as the toolbar whenever the toolbar's button
            // layout changes its width.
            pnlSidebar.Width = tbItems.Width;
        }

        private void btnClose_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void btnNew_Click(object sender, System.EventArgs e)
        {
            AddEcology();
        }

        private void ce_Modified(object sender, System.EventArgs e)
        {
            // Uses the selected tab, the tab of the ecology being edited, and refreshes its title
            // from the ecology's DisplayName.
            TabPage tp = tcMain.SelectedTab;
            tp.Text = CurrentEcology.DisplayName;
        }

        private void miNew_Click(object sender, System.EventArgs e)
        {
            AddEcology();
        }

        private void miSave_Click(object sender, System.EventArgs e)
        {
            Save();
        }

        private void miSaveAs_Click(object sender, System.EventArgs e)
        {
            SaveAs();
        }

        private void miLoad_Click(object sender, System.EventArgs e)
        {
            Load();
        }

        private void miClose_Click(object sender, System.EventArgs e)
        {
            Close();
        }
    }
}
