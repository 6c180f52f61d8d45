/*
 * Builds a side panel over the DictionaryServer singleton: a list of connected users, a panel
 * showing the chosen remote user's ecology shares and modules, and a panel for the local user's
 * own shares. The constructor loads embedded images, restores local shares from the "ecologyshare"
 * setting, fills the lists and subscribes to the server's UserAdded, UserRemoved and UserUpdated
 * events, which Dispose detaches. Each of those events rebuilds every list through RefreshUserList
 * and then reselects the earlier user by computer name. The local share buttons only change
 * LocalUser, and these lists change only when RefreshUserList next runs. Activating a share whose
 * Tag is a string passes it to the socket's EcologyManager and raises EcologySelected.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using CambienceEcology.Dictionary;
using System.IO;
using SystemUtilities;
using CambienceAssembly;
using CambienceEcology;

namespace UserAssembly
{
	public class UserList : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Label lblCamera;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ListView lvShares;
		private System.Windows.Forms.ListView lvUsers;
		private System.Windows.Forms.Panel pnlUserList;
		private System.Windows.Forms.Panel pnlSelected;
		private System.Windows.Forms.RichTextBox txtModules;
		private System.Windows.Forms.PictureBox pbIcon;
		private System.Windows.Forms.TextBox txtUser; 
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.ImageList imlIcons;
		/// <summary>
		/// User selected before a rebuild, saved because RefreshUserList clears lvUsers and the
		/// selection with it.
		/// </summary>
		private DictionaryUser seluser = null;
        /// <summary>
        /// Maps each user's Computer to its lvUsers item so a selection can be restored after a
        /// rebuild; Hashtable.Add throws if two users share a Computer.
        /// </summary>
        private Hashtable usernode = new Hashtable();
        private string ecopath = "";
        private System.Windows.Forms.Panel pnlLocal;
        private System.Windows.Forms.ListView lvMyShares;
        private System.Windows.Forms.Button btnRemoveShare;
        private System.Windows.Forms.Button btnAddShare;
        private System.Windows.Forms.Button btnHide;
        private System.Windows.Forms.Label lblLocal;
        private System.Windows.Forms.TextBox txtLocalUser;
        private System.Windows.Forms.Button btnRefresh;
        /// <summary>
        /// Maps each lvMyShares item to its EcologyShare key, because the item text holds only the
        /// last path segment.
        /// </summary>
        private Hashtable hPaths = new Hashtable();

        /// <summary>
        /// Must be set before a share is activated, since lvShares_ItemActivate reads its
        /// EcologyManager.
        /// </summary>
        private CambienceAssembly.ICambienceAssemblySocket socket = null;

        public event EcologySelectedHandler EcologySelected;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public UserList()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            // set button images
            btnAddShare.Image = Image.FromStream(GetType().Assembly.GetManifestResourceStream(
                "UserAssembly.images.add.gif"));
            btnRemoveShare.Image = Image.FromStream(GetType().Assembly.GetManifestResourceStream(
                "UserAssembly.images.remove.gif"));
            btnRefresh.Image = Image.FromStream(GetType().Assembly.GetManifestResourceStream(
                "UserAssembly.images.refresh.gif"));

            // load the icons
            this.imlIcons.Images.Add(Image.FromStream(GetType().Assembly.GetManifestResourceStream(
				"UserAssembly.images.user.gif")));
			this.imlIcons.Images.Add(Image.FromStream(GetType().Assembly.GetManifestResourceStream(
				"UserAssembly.images.ecology.gif")));
			
			// set some defaults
			this.pbIcon.Image = imlIcons.Images[0];
			this.txtLocalUser.Text = DictionaryServer.Instance.LocalUser.Computer;
			
			this.RefreshUserList();

			DictionaryServer.Instance.UserAdded += new DictionaryUserEventHandler(Instance_UserAdded);
			DictionaryServer.Instance.UserRemoved += new DictionaryUserEventHandler(Instance_UserRemoved);
			DictionaryServer.Instance.UserUpdated += new DictionaryUserEventHandler(Instance_UserUpdated);
			// The setting is a comma-separated list of file paths, as written by
			// UpdateShareSetting; "a.eco, b.eco" adds two trimmed shares, while a missing or empty
			// setting adds none.
			string setting = SystemUtilities.Settings.GetSetting("ecologyshare");
			string share = setting;
			if (setting != null && share != "")
			{
				DictionaryUser local = DictionaryServer.Instance.LocalUser;
				foreach (string path in share.Split(','))
				{
					local.AddEcologyShare(new FileInfo(path.Trim()));
				}
			}
		}
		
		
		public DictionaryUser SelectedUser
		{
			get
			{
				// MultiSelect is off, so at most one item is selected; with none this returns
				// null.
				if (lvUsers.SelectedItems.Count == 0) return null;
				return (DictionaryUser)lvUsers.SelectedItems[0].Tag;
			}
		}
		
		public ImageList Icons
		{
			get
			{
				return imlIcons;
			}
		}

        public string EcologyPath
        {
            get { return ecopath; }
            set { ecopath = value; }
        }

        public ICambienceAssemblySocket Socket
        {
            get { return socket; }
            set { socket = value; }
        }

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// A new delegate with the same target and method removes the matching subscription, so
			// the singleton stops calling into this control.
			DictionaryServer.Instance.UserAdded -= new DictionaryUserEventHandler(Instance_UserAdded);
			DictionaryServer.Instance.UserRemoved -= new DictionaryUserEventHandler(Instance_UserRemoved);
			DictionaryServer.Instance.UserUpdated -= new DictionaryUserEventHandler(Instance_UserUpdated);
			lvUsers.Items.Clear();

			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pnlUserList = new System.Windows.Forms.Panel();
            this.lvUsers = new System.Windows.Forms.ListView();
            this.imlIcons = new System.Windows.Forms.ImageList(this.components);
            this.label3 = new System.Windows.Forms.Label();
            this.pnlSelected = new System.Windows.Forms.Panel();
            this.pbIcon = new System.Windows.Forms.PictureBox();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.txtModules = new System.Windows.Forms.RichTextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.lvShares = new System.Windows.Forms.ListView();
            this.label1 = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.lblCamera = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.lvMyShares = new System.Windows.Forms.ListView();
            this.btnRemoveShare = new System.Windows.Forms.Button();
            this.btnAddShare = new System.Windows.Forms.Button();
            this.btnHide = new System.Windows.Forms.Button();
            this.txtLocalUser = new System.Windows.Forms.TextBox();
            this.pnlLocal = new System.Windows.Forms.Panel();
            this.lblLocal = new System.Windows.Forms.Label();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.pnlUserList.SuspendLayout();
            this.pnlSelected.SuspendLayout();
            this.pnlLocal.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlUserList
            // 
            this.pnlUserList.Controls.Add(this.lvUsers);
            this.pnlUserList.Controls.Add(this.label3);
            this.pnlUserList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlUserList.Location = new System.Drawing.Point(0, 0);
            this.pnlUserList.Name = "pnlUserList";
            this.pnlUserList.Size = new System.Drawing.Size(176, 176);
            this.pnlUserList.TabIndex = 45;
            // 
            // lvUsers
            // 
            this.lvUsers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvUsers.FullRowSelect = true;
            this.lvUsers.HideSelection = false;
            this.lvUsers.Location = new System.Drawing.Point(8, 24);
            this.lvUsers.MultiSelect = false;
            this.lvUsers.Name = "lvUsers";
            this.lvUsers.Size = new System.Drawing.Size(160, 144);
            this.lvUsers.SmallImageList = this.imlIcons;
            this.lvUsers.TabIndex = 52;
            this.toolTip.SetToolTip(this.lvUsers, "User List - list of all connected users, and their number of ecology shares.  Dra" +
                    "g a user to the ecology to create a UserItem.");
            this.lvUsers.View = System.Windows.Forms.View.List;
            this.lvUsers.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.lvUsers_ItemDrag);
            this.lvUsers.SelectedIndexChanged += new System.EventHandler(this.lvUsers_SelectedIndexChanged);
            // 
            // imlIcons
            // 
            this.imlIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imlIcons.ImageSize = new System.Drawing.Size(16, 16);
            this.imlIcons.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.SystemColors.HotTrack;
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label3.Dock = System.Windows.Forms.DockStyle.Top;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label3.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.label3.Location = new System.Drawing.Point(0, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(176, 16);
            this.label3.TabIndex = 46;
            this.label3.Text = "Connected Users";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlSelected
            // 
            this.pnlSelected.BackColor = System.Drawing.SystemColors.Control;
            this.pnlSelected.Controls.Add(this.pbIcon);
            this.pnlSelected.Controls.Add(this.txtUser);
            this.pnlSelected.Controls.Add(this.txtModules);
            this.pnlSelected.Controls.Add(this.label4);
            this.pnlSelected.Controls.Add(this.lvShares);
            this.pnlSelected.Controls.Add(this.label1);
            this.pnlSelected.Controls.Add(this.btnClose);
            this.pnlSelected.Controls.Add(this.lblCamera);
            this.pnlSelected.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlSelected.Location = new System.Drawing.Point(0, 176);
            this.pnlSelected.Name = "pnlSelected";
            this.pnlSelected.Size = new System.Drawing.Size(176, 240);
            this.pnlSelected.TabIndex = 46;
            this.pnlSelected.Visible = false;
            // 
            // pbIcon
            // 
            this.pbIcon.BackColor = System.Drawing.SystemColors.Control;
            this.pbIcon.Location = new System.Drawing.Point(7, 24);
            this.pbIcon.Name = "pbIcon";
            this.pbIcon.Size = new System.Drawing.Size(16, 16);
            this.pbIcon.TabIndex = 56;
            this.pbIcon.TabStop = false;
            // 
            // txtUser
            // 
            this.txtUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtUser.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.txtUser.Location = new System.Drawing.Point(25, 26);
            this.txtUser.Name = "txtUser";
            this.txtUser.ReadOnly = true;
            this.txtUser.Size = new System.Drawing.Size(144, 11);
            this.txtUser.TabIndex = 55;
            this.txtUser.Text = "";
            this.toolTip.SetToolTip(this.txtUser, "The name, location, and computer of the selected user.");
            this.txtUser.WordWrap = false;
            // 
            // txtModules
            // 
            this.txtModules.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtModules.BackColor = System.Drawing.SystemColors.Control;
            this.txtModules.Location = new System.Drawing.Point(8, 176);
            this.txtModules.Name = "txtModules";
            this.txtModules.ReadOnly = true;
            this.txtModules.Size = new System.Drawing.Size(160, 56);
            this.txtModules.TabIndex = 54;
            this.txtModules.Text = "";
            this.toolTip.SetToolTip(this.txtModules, "Module List - list of modules available to this user.");
            this.txtModules.WordWrap = false;
            // 
            // label4
            // 
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label4.Location = new System.Drawing.Point(8, 48);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(160, 16);
            this.label4.TabIndex = 52;
            this.label4.Text = "Ecology Shares:";
            // 
            // lvShares
            // 
            this.lvShares.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvShares.FullRowSelect = true;
            this.lvShares.HideSelection = false;
            this.lvShares.Location = new System.Drawing.Point(8, 64);
            this.lvShares.MultiSelect = false;
            this.lvShares.Name = "lvShares";
            this.lvShares.Size = new System.Drawing.Size(160, 88);
            this.lvShares.SmallImageList = this.imlIcons;
            this.lvShares.TabIndex = 51;
            this.toolTip.SetToolTip(this.lvShares, "Ecology Share List -  list of ecology shares belonging to this user.  Double cli" +
                    "ck to load the ecology.");
            this.lvShares.View = System.Windows.Forms.View.List;
            this.lvShares.ItemActivate += new System.EventHandler(this.lvShares_ItemActivate);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Location = new System.Drawing.Point(8, 160);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(160, 16);
            this.label1.TabIndex = 50;
            this.label1.Text = "Modules:";
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btnClose.Location = new System.Drawing.Point(160, 1);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(14, 14);
            this.btnClose.TabIndex = 49;
            this.btnClose.Text = "x";
            this.btnClose.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.toolTip.SetToolTip(this.btnClose, "Close Button - Hides the Selected User panel.");
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // lblCamera
            // 
            this.lblCamera.BackColor = System.Drawing.SystemColors.HotTrack;
            this.lblCamera.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblCamera.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblCamera.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblCamera.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.lblCamera.Location = new System.Drawing.Point(0, 0);
            this.lblCamera.Name = "lblCamera";
            this.lblCamera.Size = new System.Drawing.Size(176, 16);
            this.lblCamera.TabIndex = 44;
            this.lblCamera.Text = "Selected User";
            this.lblCamera.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lvMyShares
            // 
            this.lvMyShares.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvMyShares.FullRowSelect = true;
            this.lvMyShares.HideSelection = false;
            this.lvMyShares.Location = new System.Drawing.Point(8, 48);
            this.lvMyShares.MultiSelect = false;
            this.lvMyShares.Name = "lvMyShares";
            this.lvMyShares.Size = new System.Drawing.Size(160, 104);
            this.lvMyShares.SmallImageList = this.imlIcons;
            this.lvMyShares.TabIndex = 51;
            this.toolTip.SetToolTip(this.lvMyShares, "Ecology Share List -  list of ecology shares belonging to this user.  Double cli" +
                    "ck to load the ecology.");
            this.lvMyShares.View = System.Windows.Forms.View.List;
            this.lvMyShares.ItemActivate += new System.EventHandler(this.lvShares_ItemActivate);
            this.lvMyShares.SelectedIndexChanged += new System.EventHandler(this.lvMyShares_SelectedIndexChanged);
            // 
            // btnRemoveShare
            // 
            this.btnRemoveShare.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRemoveShare.Enabled = false;
            this.btnRemoveShare.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btnRemoveShare.Location = new System.Drawing.Point(144, 21);
            this.btnRemoveShare.Name = "btnRemoveShare";
            this.btnRemoveShare.Size = new System.Drawing.Size(24, 24);
            this.btnRemoveShare.TabIndex = 52;
            this.toolTip.SetToolTip(this.btnRemoveShare, "Remove Share - removes the selected ecology share.");
            this.btnRemoveShare.Click += new System.EventHandler(this.btnRemoveShare_Click);
            // 
            // btnAddShare
            // 
            this.btnAddShare.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAddShare.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btnAddShare.Location = new System.Drawing.Point(118, 21);
            this.btnAddShare.Name = "btnAddShare";
            this.btnAddShare.Size = new System.Drawing.Size(24, 24);
            this.btnAddShare.TabIndex = 53;
            this.toolTip.SetToolTip(this.btnAddShare, "Add Share - adds a new ecology share.");
            this.btnAddShare.Click += new System.EventHandler(this.btnAddShare_Click);
            // 
            // btnHide
            // 
            this.btnHide.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btnHide.Location = new System.Drawing.Point(160, 1);
            this.btnHide.Name = "btnHide";
            this.btnHide.Size = new System.Drawing.Size(14, 14);
            this.btnHide.TabIndex = 54;
            this.btnHide.Text = "-";
            this.toolTip.SetToolTip(this.btnHide, "Hide/Show Button - hides and shows the Remote Camera panel.");
            this.btnHide.Click += new System.EventHandler(this.btnHide_Click);
            // 
            // txtLocalUser
            // 
            this.txtLocalUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLocalUser.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtLocalUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.txtLocalUser.Location = new System.Drawing.Point(8, 28);
            this.txtLocalUser.Name = "txtLocalUser";
            this.txtLocalUser.ReadOnly = true;
            this.txtLocalUser.Size = new System.Drawing.Size(80, 11);
            this.txtLocalUser.TabIndex = 56;
            this.txtLocalUser.Text = "";
            this.toolTip.SetToolTip(this.txtLocalUser, "The name, location, and computer of the selected user.");
            this.txtLocalUser.WordWrap = false;
            // 
            // pnlLocal
            // 
            this.pnlLocal.BackColor = System.Drawing.SystemColors.Control;
            this.pnlLocal.Controls.Add(this.btnRefresh);
            this.pnlLocal.Controls.Add(this.txtLocalUser);
            this.pnlLocal.Controls.Add(this.btnHide);
            this.pnlLocal.Controls.Add(this.btnAddShare);
            this.pnlLocal.Controls.Add(this.btnRemoveShare);
            this.pnlLocal.Controls.Add(this.lvMyShares);
            this.pnlLocal.Controls.Add(this.lblLocal);
            this.pnlLocal.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlLocal.Location = new System.Drawing.Point(0, 416);
            this.pnlLocal.Name = "pnlLocal";
            this.pnlLocal.Size = new System.Drawing.Size(176, 160);
            this.pnlLocal.TabIndex = 47;
            // 
            // lblLocal
            // 
            this.lblLocal.BackColor = System.Drawing.SystemColors.HotTrack;
            this.lblLocal.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblLocal.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblLocal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblLocal.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.lblLocal.Location = new System.Drawing.Point(0, 0);
            this.lblLocal.Name = "lblLocal";
            this.lblLocal.Size = new System.Drawing.Size(176, 16);
            this.lblLocal.TabIndex = 44;
            this.lblLocal.Text = "My Ecology Shares";
            this.lblLocal.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnRefresh
            // 
            this.btnRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRefresh.Enabled = false;
            this.btnRefresh.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btnRefresh.Location = new System.Drawing.Point(92, 21);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(24, 24);
            this.btnRefresh.TabIndex = 57;
            this.toolTip.SetToolTip(this.btnRefresh, "Refresh Share - reloads the ecology file if updates have been made to it.");
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // UserList
            // 
            this.Controls.Add(this.pnlUserList);
            this.Controls.Add(this.pnlSelected);
            this.Controls.Add(this.pnlLocal);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.Name = "UserList";
            this.Size = new System.Drawing.Size(176, 576);
            this.pnlUserList.ResumeLayout(false);
            this.pnlSelected.ResumeLayout(false);
            this.pnlLocal.ResumeLayout(false);
            this.ResumeLayout(false);

		  }

		#endregion

        #region Event Handlers

        /// <summary>
        /// Saves the selected user, rebuilds the lists, then selects that user's new item found
        /// through usernode.
        /// </summary>
        private void Instance_UserAdded(DictionaryUser user)
		{
			seluser = null;
			if (lvUsers.SelectedItems.Count > 0)
			{
				seluser = (DictionaryUser)lvUsers.SelectedItems[0].Tag;
			}
			this.RefreshUserList();
			if (seluser != null)
			{
				((ListViewItem)this.usernode[seluser.Computer]).Selected = true;
			}
		}

		private void Instance_UserRemoved(DictionaryUser user)
		{
			seluser = null;
			if (lvUsers.SelectedItems.Count > 0)
			{
				seluser = (DictionaryUser)lvUsers.SelectedItems[0].Tag;
			}
			this.RefreshUserList();
			if (seluser != null && this.usernode[seluser.Computer] != null)
			{
				((ListViewItem)this.usernode[seluser.Computer]).Selected = true;
			}
			// Clearing the list raises no SelectedIndexChanged: hide the panel of a user who left.
			else lvUsers_SelectedIndexChanged(lvUsers, EventArgs.Empty);
		}

		/// <summary>
		/// Same save, rebuild and reselect as UserAdded; when the updated user is this computer,
		/// the saved setting is rewritten so it follows the dictionary's shares.
		/// </summary>
		private void Instance_UserUpdated(DictionaryUser user)
		{
			seluser = null;
			if (lvUsers.SelectedItems.Count > 0)
			{
				seluser = (DictionaryUser)lvUsers.SelectedItems[0].Tag;
			}
			this.RefreshUserList();

			// update the share setting incase they got updated in the dictionary
			if (user.Computer == CambienceEcology.Dictionary.DictionaryServer.Instance.LocalUser.Computer)
			{
				UpdateShareSetting();
			}
			
			if (seluser != null && this.usernode[seluser.Computer] != null)
			{
				((ListViewItem)this.usernode[seluser.Computer]).Selected = true;
			}
		}

		/// <summary>
		/// With no selection the panel hides; selecting the local computer returns early and leaves
		/// the panel as it was, since its shares appear in pnlLocal.
		/// </summary>
		private void lvUsers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            // check for a selected user
			if (lvUsers.SelectedItems.Count == 0)
			{
				pnlSelected.Visible = false;
				txtModules.Clear();
				return;
			}

			DictionaryUser user = (DictionaryUser)lvUsers.SelectedItems[0].Tag;
			if (user.Computer == DictionaryServer.Instance.LocalUser.Computer) return;
			
			// setup the title text
			this.txtUser.Text = user.ToString();
			
			// list the shares
			lvShares.Items.Clear();
			foreach (string path in user.EcologyShare.Keys)
			{
				// A share is labelled by the text after its last '/', so "eco/forest/a.eco" shows
				// as "a.eco"; a key with no '/' shows whole.
				string[] split = path.Split('/');
                string tosplit = split[split.Length - 1];
				ListViewItem item = new ListViewItem(tosplit, 1);
				item.Tag = user.EcologyShare[path];
				lvShares.Items.Add(item);
			}
			
			// list the modules
			// Mono drops the colours of text added while the panel is hidden, so it shows first.
			pnlSelected.Visible = true;
			txtModules.Clear();
			// UserModules is comma-separated; a newline goes before each module that the whole
			// string does not start with, so "A,B" prints "A", newline, "B", and modules the local
			// user lacks are drawn gray.
			foreach (string module in user.UserModules.Split(','))
			{
				this.txtModules.SelectionColor = txtModules.ForeColor;
				if (!user.UserModules.StartsWith(module))
				{
					txtModules.AppendText("\n");
				}
				if (DictionaryServer.Instance.LocalUser.HasModule(module)) txtModules.SelectionColor = txtModules.ForeColor;
				else txtModules.SelectionColor = Color.Gray;
				txtModules.AppendText(module);
			}
			pnlSelected.Visible = true;
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			// Deselecting hands off to lvUsers_SelectedIndexChanged, whose empty-selection branch
			// hides pnlSelected.
			lvUsers.SelectedItems.Clear();
		}

		/// <summary>
		/// Serves both lvShares and lvMyShares, using the sender to find the list; only items whose
		/// Tag is a string act.
		/// </summary>
		private void lvShares_ItemActivate(object sender, System.EventArgs e)
		{
			ListViewItem item = ((ListView)sender).SelectedItems[0];
			if (item.Tag is string)
			{
                EcologyManager socketman = (EcologyManager)socket.EcologyManager;
                socketman.AddEcology(item.Tag.ToString());

                // tell main form we selected an ecology
                if (EcologySelected != null) EcologySelected((string)item.Tag);
			}
		}
		
		private void lvUsers_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			DataObject data = new DataObject();
			// The Tag goes in under its own type; a user also goes in as a UserItem under
			// "EcologyItem", naming that user's computer.
			data.SetData(((ListViewItem)e.Item).Tag.GetType(), ((ListViewItem)e.Item).Tag);
			if (((ListViewItem)e.Item).Tag is DictionaryUser)
			{
				DictionaryUser user = (DictionaryUser)((ListViewItem)e.Item).Tag;
				UserItem useritem = new UserItem();
				useritem.User = user.Computer;
				data.SetData("EcologyItem", useritem);
				RefreshUserList();
			}
			this.DoDragDrop(data, DragDropEffects.Copy);
		}

		#endregion
        
		#region Helper Functions

        
        /// <summary>
        /// Rebuilds both lists from scratch; a user shows as Computer plus share count, e.g. "LAB1
        /// (2)" for two shares.
        /// </summary>
        public void RefreshUserList()
		{
			// update connected users
			this.lvUsers.Items.Clear();
			this.usernode.Clear();

			// add the connected users
			foreach (DictionaryUser user in DictionaryServer.Instance.Users)
			{
				ListViewItem item = new ListViewItem(user.Computer + " (" + user.EcologyShare.Count + ")", 0);
				item.Tag = user;
				lvUsers.Items.Add(item);
				usernode.Add(user.Computer, item);
			}
			
            // update my computer

			this.lvMyShares.Items.Clear();
			// Mono's Clear raises no SelectedIndexChanged, which turns remove and refresh off.
			lvMyShares_SelectedIndexChanged(lvMyShares, EventArgs.Empty);

            // clear the stored paths
            hPaths.Clear();

			// add in the local computers shares
			DictionaryUser local = DictionaryServer.Instance.LocalUser; 
            foreach (string path in local.EcologyShare.Keys)
            {
                string[] split = path.Split('/');
                string tosplit = split[split.Length - 1];
                ListViewItem item = new ListViewItem(tosplit, 1);
                item.Tag = local.EcologyShare[path];
                lvMyShares.Items.Add(item);

                hPaths.Add(item, path);
            }
        }

		/// <summary>
		/// update the settings to include the shares we have.
		/// </summary>
		private void UpdateShareSetting()
		{
			// Joins the full names of the share files with commas, e.g. "C:\a.eco,C:\b.eco"; with
			// no shares the setting becomes empty, which the constructor reads as none.
			string result = "";
			DictionaryUser local = CambienceEcology.Dictionary.DictionaryServer.Instance.LocalUser;
			foreach (string path in local.EcologyShare.Keys)
			{
				if (result != "") result += ",";
				result += local.GetShareFile(path).FullName;
			}
			SystemUtilities.Settings.SetSetting("ecologyshare", result);
			// Saved at once, so the share list survives a restart.
			SystemUtilities.Settings.Save();
        }

        #endregion

        private void lvMyShares_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Remove and refresh both read SelectedItems[0], so they are enabled only while an
            // item is selected.
            btnRemoveShare.Enabled = (lvMyShares.SelectedItems.Count > 0);
            btnRefresh.Enabled = (lvMyShares.SelectedItems.Count > 0);
        }

        private void btnRemoveShare_Click(object sender, System.EventArgs e)
        {
            DictionaryUser local = DictionaryServer.Instance.LocalUser;
            // The share key comes from hPaths; this handler does not rebuild lvMyShares itself.
            local.RemoveEcologyShare(hPaths[lvMyShares.SelectedItems[0]].ToString());
            
            // Both buttons stay off until a new selection enables them again.
            btnRemoveShare.Enabled = false;
            btnRefresh.Enabled = false;
        }

        private void btnAddShare_Click(object sender, System.EventArgs e)
        {
            DictionaryUser local = DictionaryServer.Instance.LocalUser;

            OpenFileDialog ofd = new OpenFileDialog();
            // The dialog opens in EcologyPath; on Cancel nothing is added.
            ofd.InitialDirectory = ecopath;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                local.AddEcologyShare(new FileInfo(ofd.FileName));
            }
        }

        private void btnHide_Click(object sender, System.EventArgs e)
        {
            // The button text holds the state: "-" means expanded, so the panel collapses to its
            // header's height, and 160 restores the designer height.
            if (btnHide.Text == "-")
            {
                pnlLocal.Height = lblLocal.Height;
                btnHide.Text = "^";
            }
            else
            {
                pnlLocal.Height = 160;
                btnHide.Text = "-";
            }
        }        

        private void btnRefresh_Click(object sender, System.EventArgs e)
        {
            // Disabling first leaves the selection untouched, so SelectedItems[0] below still
            // names the chosen share.
            btnRefresh.Enabled = false;
            btnRemoveShare.Enabled = false;

            // refresh the ecology share
            DictionaryUser local = DictionaryServer.Instance.LocalUser;
            local.RefreshShare(hPaths[lvMyShares.SelectedItems[0]].ToString());
        }

    }
}
