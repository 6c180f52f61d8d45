/*
 * Shows the remote cameras and their regions as a two-level tree, previews the selected one, and
 * lets the user drag either kind into the ecology. Setting Client subscribes to camera add and
 * remove events and replays the cameras that already exist. Each added camera subscribes to its
 * own region events and replays its regions. Two hashtables map cameras and regions to their tree
 * nodes so later events can find the node to change. BeforeSelect and AfterSelect work as a pair,
 * detaching and attaching the frame and region handlers and the image subscription of the current
 * item. When the selected ecology changes, every node's IsInUse flag is recomputed by scanning the
 * current ecology's items.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using GroupLab.Networking;
using SystemUtilities;

using CameraAssembly.Regions;
using CambienceEcology;

namespace CameraAssembly {
	public class RemoteCameraControl : System.Windows.Forms.UserControl {
		private System.Windows.Forms.Panel pnlCamera;
		private System.Windows.Forms.Panel pnlView;
		private System.Windows.Forms.TreeView tvItems;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Panel pnlRemoteList;
		private System.Windows.Forms.Button btnHide;
		private System.Windows.Forms.Label lblCamera;
		private System.Windows.Forms.Panel pnlRegionInfo;
		private System.Windows.Forms.TextBox txtDesc;
		private System.Windows.Forms.TextBox txtCamDesc;
		private System.Windows.Forms.Label lblPlace;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.Label lbl2;
		private System.Windows.Forms.Label lbl1;
		private System.Windows.Forms.Panel pnlCameraInfo;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.ImageList imlIcons;
		private System.Windows.Forms.PictureBox pbIcon;
		private System.Windows.Forms.Label lblComputer;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ToolTip toolTip;

		#region Protected and Private members

		private CambienceClient client=null;
		/// <summary>
		/// The camera shown in the lower panel; when a region node is selected, this is that
		/// region's parent camera.
		/// </summary>
		private RemoteCamera curcam=null;
		/// <summary>
		/// The selected region, or null when a camera node is selected; rc_UserInfoChanged and
		/// AfterSelect branch on this.
		/// </summary>
		private RemoteRegion curreg=null;
		/// <summary>
		/// Keys are RemoteCamera objects and values their TreeNodes; Hashtable.Add throws on a
		/// duplicate key, so the same camera cannot be added twice.
		/// </summary>
		private Hashtable hCameraNodes=new Hashtable();
		private Hashtable hRegionNodes=new Hashtable();

		private System.ComponentModel.IContainer components;

		private EcologyManager ecoman = null;

		#endregion Protected and Private members

		#region Constructors

		public RemoteCameraControl() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// The order of these adds sets the image indices: 0 is the camera icon and 1 the
			// region icon. CameraToNode, RegionToNode and pbIcon all use those indices.
			imlIcons.Images.Add(
				Image.FromStream(this.GetType().Assembly.GetManifestResourceStream
				("CameraAssembly.images.cambience_icon_small.gif")));
			imlIcons.Images.Add(
				Image.FromStream(this.GetType().Assembly.GetManifestResourceStream
				("CameraAssembly.images.region_icon_small.gif")));

			// Going through the property fills the tree with every camera the singleton client
			// already knows.
			Client = CambienceClient.Instance;

			
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion Constructors

		#region Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.pnlRemoteList = new System.Windows.Forms.Panel();
			this.label3 = new System.Windows.Forms.Label();
			this.tvItems = new System.Windows.Forms.TreeView();
			this.imlIcons = new System.Windows.Forms.ImageList(this.components);
			this.pnlCamera = new System.Windows.Forms.Panel();
			this.pbIcon = new System.Windows.Forms.PictureBox();
			this.btnClose = new System.Windows.Forms.Button();
			this.txtCamDesc = new System.Windows.Forms.TextBox();
			this.btnHide = new System.Windows.Forms.Button();
			this.pnlView = new System.Windows.Forms.Panel();
			this.lblCamera = new System.Windows.Forms.Label();
			this.pnlRegionInfo = new System.Windows.Forms.Panel();
			this.txtDesc = new System.Windows.Forms.TextBox();
			this.pnlCameraInfo = new System.Windows.Forms.Panel();
			this.lblComputer = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lblPlace = new System.Windows.Forms.Label();
			this.lblName = new System.Windows.Forms.Label();
			this.lbl2 = new System.Windows.Forms.Label();
			this.lbl1 = new System.Windows.Forms.Label();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.pnlRemoteList.SuspendLayout();
			this.pnlCamera.SuspendLayout();
			this.pnlRegionInfo.SuspendLayout();
			this.pnlCameraInfo.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlRemoteList
			// 
			this.pnlRemoteList.Controls.Add(this.label3);
			this.pnlRemoteList.Controls.Add(this.tvItems);
			this.pnlRemoteList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlRemoteList.Location = new System.Drawing.Point(0, 0);
			this.pnlRemoteList.Name = "pnlRemoteList";
			this.pnlRemoteList.Size = new System.Drawing.Size(176, 224);
			this.pnlRemoteList.TabIndex = 44;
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
			this.label3.Size = new System.Drawing.Size(176, 16);
			this.label3.TabIndex = 46;
			this.label3.Text = "Remote Cameras";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tvItems
			// 
			this.tvItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tvItems.FullRowSelect = true;
			this.tvItems.ImageList = this.imlIcons;
			this.tvItems.Location = new System.Drawing.Point(8, 24);
			this.tvItems.Name = "tvItems";
			this.tvItems.Size = new System.Drawing.Size(160, 192);
			this.tvItems.Sorted = true;
			this.tvItems.TabIndex = 38;
			this.toolTip.SetToolTip(this.tvItems, "Camera/Region List - drag regions to the ecology to create RegionItems.");
			this.tvItems.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvItems_AfterSelect);
			this.tvItems.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvItems_BeforeSelect);
			this.tvItems.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.tvItems_ItemDrag);
			// 
			// imlIcons
			// 
			this.imlIcons.ImageSize = new System.Drawing.Size(16, 16);
			this.imlIcons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// pnlCamera
			// 
			this.pnlCamera.BackColor = System.Drawing.SystemColors.Control;
			this.pnlCamera.Controls.Add(this.pbIcon);
			this.pnlCamera.Controls.Add(this.btnClose);
			this.pnlCamera.Controls.Add(this.txtCamDesc);
			this.pnlCamera.Controls.Add(this.btnHide);
			this.pnlCamera.Controls.Add(this.pnlView);
			this.pnlCamera.Controls.Add(this.lblCamera);
			this.pnlCamera.Controls.Add(this.pnlRegionInfo);
			this.pnlCamera.Controls.Add(this.pnlCameraInfo);
			this.pnlCamera.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlCamera.Location = new System.Drawing.Point(0, 224);
			this.pnlCamera.Name = "pnlCamera";
			this.pnlCamera.Size = new System.Drawing.Size(176, 232);
			this.pnlCamera.TabIndex = 42;
			this.pnlCamera.Visible = false;
			// 
			// pbIcon
			// 
			this.pbIcon.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.pbIcon.BackColor = System.Drawing.SystemColors.Control;
			this.pbIcon.Location = new System.Drawing.Point(8, 21);
			this.pbIcon.Name = "pbIcon";
			this.pbIcon.Size = new System.Drawing.Size(16, 16);
			this.pbIcon.TabIndex = 51;
			this.pbIcon.TabStop = false;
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
			this.toolTip.SetToolTip(this.btnClose, "Close Button - closes the Remote Camera panel.");
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// txtCamDesc
			// 
			this.txtCamDesc.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.txtCamDesc.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtCamDesc.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtCamDesc.Location = new System.Drawing.Point(26, 22);
			this.txtCamDesc.Name = "txtCamDesc";
			this.txtCamDesc.ReadOnly = true;
			this.txtCamDesc.Size = new System.Drawing.Size(144, 11);
			this.txtCamDesc.TabIndex = 48;
			this.txtCamDesc.Text = "";
			this.toolTip.SetToolTip(this.txtCamDesc, "The name of the selected camera or region.");
			this.txtCamDesc.WordWrap = false;
			this.txtCamDesc.Leave += new System.EventHandler(this.txtCamDesc_Leave);
			// 
			// btnHide
			// 
			this.btnHide.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnHide.Location = new System.Drawing.Point(144, 1);
			this.btnHide.Name = "btnHide";
			this.btnHide.Size = new System.Drawing.Size(14, 14);
			this.btnHide.TabIndex = 43;
			this.btnHide.Text = "-";
			this.toolTip.SetToolTip(this.btnHide, "Hide/Show Button - hides and shows the Remote Camera panel.");
			this.btnHide.Click += new System.EventHandler(this.btnHide_Click);
			// 
			// pnlView
			// 
			this.pnlView.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.pnlView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlView.Location = new System.Drawing.Point(8, 40);
			this.pnlView.Name = "pnlView";
			this.pnlView.Size = new System.Drawing.Size(162, 122);
			this.pnlView.TabIndex = 18;
			this.toolTip.SetToolTip(this.pnlView, "A preview of the selected remote camera or region.");
			// 
			// lblCamera
			// 
			this.lblCamera.BackColor = System.Drawing.Color.SlateGray;
			this.lblCamera.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblCamera.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblCamera.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblCamera.ForeColor = System.Drawing.Color.White;
			this.lblCamera.Location = new System.Drawing.Point(0, 0);
			this.lblCamera.Name = "lblCamera";
			this.lblCamera.Size = new System.Drawing.Size(176, 16);
			this.lblCamera.TabIndex = 44;
			this.lblCamera.Text = "Selected Remote Camera";
			this.lblCamera.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pnlRegionInfo
			// 
			this.pnlRegionInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
			this.pnlRegionInfo.BackColor = System.Drawing.SystemColors.Info;
			this.pnlRegionInfo.Controls.Add(this.txtDesc);
			this.pnlRegionInfo.Location = new System.Drawing.Point(8, 168);
			this.pnlRegionInfo.Name = "pnlRegionInfo";
			this.pnlRegionInfo.Size = new System.Drawing.Size(162, 56);
			this.pnlRegionInfo.TabIndex = 47;
			// 
			// txtDesc
			// 
			this.txtDesc.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtDesc.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtDesc.Location = new System.Drawing.Point(0, 0);
			this.txtDesc.Multiline = true;
			this.txtDesc.Name = "txtDesc";
			this.txtDesc.ReadOnly = true;
			this.txtDesc.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtDesc.Size = new System.Drawing.Size(162, 56);
			this.txtDesc.TabIndex = 0;
			this.txtDesc.Text = "textBox1";
			this.toolTip.SetToolTip(this.txtDesc, "Region Description - a full description of what the region represents.");
			this.txtDesc.Leave += new System.EventHandler(this.txtCamDesc_Leave);
			// 
			// pnlCameraInfo
			// 
			this.pnlCameraInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
			this.pnlCameraInfo.Controls.Add(this.lblComputer);
			this.pnlCameraInfo.Controls.Add(this.label2);
			this.pnlCameraInfo.Controls.Add(this.lblPlace);
			this.pnlCameraInfo.Controls.Add(this.lblName);
			this.pnlCameraInfo.Controls.Add(this.lbl2);
			this.pnlCameraInfo.Controls.Add(this.lbl1);
			this.pnlCameraInfo.Location = new System.Drawing.Point(8, 168);
			this.pnlCameraInfo.Name = "pnlCameraInfo";
			this.pnlCameraInfo.Size = new System.Drawing.Size(162, 56);
			this.pnlCameraInfo.TabIndex = 46;
			// 
			// lblComputer
			// 
			this.lblComputer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblComputer.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblComputer.Location = new System.Drawing.Point(53, 37);
			this.lblComputer.Name = "lblComputer";
			this.lblComputer.Size = new System.Drawing.Size(106, 16);
			this.lblComputer.TabIndex = 46;
			this.lblComputer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.Location = new System.Drawing.Point(1, 37);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(40, 16);
			this.label2.TabIndex = 45;
			this.label2.Text = "CompID:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblPlace
			// 
			this.lblPlace.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblPlace.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblPlace.Location = new System.Drawing.Point(52, 20);
			this.lblPlace.Name = "lblPlace";
			this.lblPlace.Size = new System.Drawing.Size(106, 16);
			this.lblPlace.TabIndex = 44;
			this.lblPlace.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblName
			// 
			this.lblName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblName.Location = new System.Drawing.Point(52, 2);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(106, 16);
			this.lblName.TabIndex = 43;
			this.lblName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lbl2
			// 
			this.lbl2.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lbl2.Location = new System.Drawing.Point(2, 20);
			this.lbl2.Name = "lbl2";
			this.lbl2.Size = new System.Drawing.Size(40, 16);
			this.lbl2.TabIndex = 41;
			this.lbl2.Text = "Place:";
			this.lbl2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lbl1
			// 
			this.lbl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lbl1.Location = new System.Drawing.Point(2, 2);
			this.lbl1.Name = "lbl1";
			this.lbl1.Size = new System.Drawing.Size(40, 16);
			this.lbl1.TabIndex = 40;
			this.lbl1.Text = "Name:";
			this.lbl1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// RemoteCameraControl
			// 
			this.Controls.Add(this.pnlRemoteList);
			this.Controls.Add(this.pnlCamera);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "RemoteCameraControl";
			this.Size = new System.Drawing.Size(176, 456);
			this.pnlRemoteList.ResumeLayout(false);
			this.pnlCamera.ResumeLayout(false);
			this.pnlRegionInfo.ResumeLayout(false);
			this.pnlCameraInfo.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion Designer generated code

		#region Properties

		/// <summary>
		/// Gets and sets the client.  When setting the client, it does some stuff to
		/// add existing RemoteCameras.
		/// </summary>
		public CambienceClient Client {
			get { return client; }
			set {
				// Returning early stops a second assignment from doubling the handlers and
				// re-adding cameras, which would throw on the duplicate hashtable key.
				if(client==value) return;
				if(client!=null) {
					client.RemoteCameraAdded -= new RemoteCameraEventHandler(client_RemoteCameraAdded);
					client.RemoteCameraRemoved -= new RemoteCameraEventHandler(client_RemoteCameraRemoved);
				}
				client=value;
				if(client!=null) {
					client.RemoteCameraAdded += new RemoteCameraEventHandler(client_RemoteCameraAdded);
					client.RemoteCameraRemoved += new RemoteCameraEventHandler(client_RemoteCameraRemoved);
					// Cameras known before subscribing go through the same path the event uses.
					foreach (RemoteCamera cam in client.RemoteCameras) {
						client_RemoteCameraAdded(cam);
					}
				}
			}
		}

		public CambienceEcology.EcologyManager EcologyManager
		{
			get { return ecoman; }
			set
			{
				// Detaching the old manager means only the current one drives the in-use flags.
				if(ecoman != null)
				{
					ecoman.SelectedEcologyChanged -= new EventHandler(ecoman_SelectedEcologyChanged);
				}

				ecoman = value;

				if(ecoman != null)
				{
					ecoman.SelectedEcologyChanged += new EventHandler(ecoman_SelectedEcologyChanged);
				}

			}
		}

		#endregion Properties

		#region Node <--> Object

		private TreeNode CameraToNode(RemoteCamera cam) {
			TreeNode node=new TreeNode(cam.ToString(),0,0);
			node.Tag=cam;
			// Purple marks an item already in use; cam_IsInUseChanged and reg_IsInUseChanged apply
			// the same colour rule.
			node.ForeColor=(cam.IsInUse)?Color.Purple:SystemColors.ControlText;
			return node;
		}

		private TreeNode RegionToNode(RemoteRegion reg) {
			TreeNode node=new TreeNode(reg.Caption,1,1);
			node.Tag=reg;
			node.ForeColor=(reg.IsInUse)?Color.Purple:SystemColors.ControlText;
			return node;
		}

		#endregion Node <--> Object

		#region Camera/Region Events

		private void client_RemoteCameraAdded(RemoteCamera cam) {
			cam.RemoteRegionAdded+=new RemoteRegionEventHandler(cam_RemoteRegionAdded);
			cam.RemoteRegionRemoved+=new RemoteRegionEventHandler(cam_RemoteRegionRemoved);
			cam.UserUpdated+=new RemoteCameraEventHandler(cam_UserUpdated);
			cam.IsInUseChanged+=new RemoteCameraEventHandler(cam_IsInUseChanged);
			TreeNode node=CameraToNode(cam);
			tvItems.Nodes.Add(node);
			hCameraNodes.Add(cam,node);
			// The regions the camera found on subscribing came before this.
			foreach (RemoteRegion reg in cam.Regions)
				cam_RemoteRegionAdded(reg);
		}

		private void client_RemoteCameraRemoved(RemoteCamera cam) {
			cam.RemoteRegionAdded-=new RemoteRegionEventHandler(cam_RemoteRegionAdded);
			cam.RemoteRegionRemoved-=new RemoteRegionEventHandler(cam_RemoteRegionRemoved);
			cam.IsInUseChanged-=new RemoteCameraEventHandler(cam_IsInUseChanged);
			if(hCameraNodes.ContainsKey(cam)) {
				tvItems.Nodes.Remove((TreeNode)hCameraNodes[cam]);
				hCameraNodes.Remove(cam);
			}
		}

		private void cam_UserUpdated(RemoteCamera cam) {
			if(hCameraNodes.ContainsKey(cam)) {
				TreeNode node=(TreeNode)hCameraNodes[cam];
				node.Text=cam.ToString();
			}
		}

		private void cam_RemoteRegionAdded(RemoteRegion reg) {
			reg.RegionChanged+=new PropertyChangedHandler(reg_RegionChanged);
			reg.IsInUseChanged+=new RemoteRegionEventHandler(reg_IsInUseChanged);
			TreeNode node=RegionToNode(reg);
			// A region whose parent camera has no node still gets its handlers, but it gets no
			// tree node and no hRegionNodes entry.
			if(hCameraNodes.ContainsKey(reg.Parent)) {
				TreeNode parentnode=(TreeNode) hCameraNodes[reg.Parent];
				parentnode.Nodes.Add(node);
				// Expanding makes the new region visible under its camera straight away.
				parentnode.Expand();
				hRegionNodes.Add(reg,node);
			}
		}

		private void cam_RemoteRegionRemoved(RemoteRegion reg) {
			reg.RegionChanged-=new PropertyChangedHandler(reg_RegionChanged);
			reg.IsInUseChanged-=new RemoteRegionEventHandler(reg_IsInUseChanged);
			if(hCameraNodes.ContainsKey(reg.Parent)) {
				TreeNode parentnode=(TreeNode)hCameraNodes[reg.Parent];
				// Mono drops the selection of a removed node without a word, leaving the frame
				// handler on a null SelectedNode; so the camera is selected first.
				if(tvItems.SelectedNode==hRegionNodes[reg]) tvItems.SelectedNode=parentnode;
				parentnode.Nodes.Remove((TreeNode)hRegionNodes[reg]);
				hRegionNodes.Remove(reg);
			}
		}

		private void reg_RegionChanged(RemoteRegion reg, string property, object newvalue) {
			// Any property change refreshes the node text from Caption, whichever property
			// changed.
			TreeNode node=(TreeNode)hRegionNodes[reg];
			node.Text=reg.Caption;
		}

		#endregion Camera/Region Events

		#region widget events

		private void tvItems_AfterSelect(object sender, TreeViewEventArgs e) {
			// A null node arrives only through btnClose_Click; it hides the panel and leaves
			// curcam and curreg as they were.
			if(e.Node==null) {
				pnlCamera.Visible=false;
				return;
			}
			if(e.Node.Tag is RemoteCamera) {
				curcam=(RemoteCamera) e.Node.Tag;
				curreg=null;
				pnlCameraInfo.BringToFront();
			}
			else if(e.Node.Tag is RemoteRegion) {
				// A region node's parent is always its camera node, so the parent's Tag gives the
				// camera.
				curcam=(RemoteCamera) e.Node.Parent.Tag;
				curreg=(RemoteRegion) e.Node.Tag;
				pnlRegionInfo.BringToFront();
			}
			// The handlers are called directly so the preview, labels and description fill in at
			// once instead of waiting for the next event; "name" and "description" are the keys
			// rr_RegionChanged tests.
			rc_FrameUpdated(curcam);
			rc_UserInfoChanged(curcam);
			if(curreg!=null) {
				rr_RegionChanged(curreg,"name",curreg.Caption);
				rr_RegionChanged(curreg,"description",curreg.Description);
			}

			// These subscriptions are undone in tvItems_BeforeSelect before the next selection.
			curcam.FrameUpdated+=new RemoteCameraEventHandler(rc_FrameUpdated);
			if(curreg!=null) {
				curreg.RegionChanged+=new PropertyChangedHandler(rr_RegionChanged);
			}
			// Turning the subscription on makes the camera deliver frames to rc_FrameUpdated.
			curcam.SubscribeImage=true;
			pnlCamera.Visible=true;
		}

		/// <summary>
		/// Stops the previous camera's image feed, unless an ecology item shows it, and its frame
		/// handler before the next selection.
		/// </summary>
		private void tvItems_BeforeSelect(object sender, TreeViewCancelEventArgs e) {
			if(curcam!=null) {
				// An in-use camera keeps its image feed because the ecology still needs its
				// frames.
				curcam.SubscribeImage=curcam.IsInUse;
				curcam.FrameUpdated-=new RemoteCameraEventHandler(rc_FrameUpdated);
			}
			if(curreg!=null) {
				curreg.RegionChanged-=new PropertyChangedHandler(rr_RegionChanged);
			}
			pnlCamera.Visible=false;
		}

		private void btnHide_Click(object sender, System.EventArgs e) {
			// The button text holds the panel state: "-" means expanded. Collapsing shrinks the
			// panel to the header height, and expanding restores the designer height of 232.
			if(btnHide.Text=="-") {
				pnlCamera.Height=lblCamera.Height;
				btnHide.Text="^";
				return;
			}
			pnlCamera.Height=232;
			btnHide.Text="-";
		}

		/// <summary>
		/// Shared by both read-only text boxes; it clears the text selection when focus leaves.
		/// </summary>
		private void txtCamDesc_Leave(object sender, System.EventArgs e) {
			((TextBox)sender).Select(0,0);
		}

		private void tvItems_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e) {
			RegionItem item=null;
			RemoteRegion reg=null;

			CameraItem camitem=null;
			RemoteCamera cam=null;

			DataObject dobj=new DataObject();
			// The raw camera or region is stored under its own type, so a drop target can read it
			// as well as the "EcologyItem" entry.
			dobj.SetData(((TreeNode)e.Item).Tag.GetType(),((TreeNode)e.Item).Tag);

			// Only items not already in use start a drag; in-use items start none.
			if (((TreeNode)e.Item).Tag is RemoteRegion && !((RemoteRegion)((TreeNode)e.Item).Tag).IsInUse) {
				item = new RegionItem();
				reg = (RemoteRegion)((TreeNode)e.Item).Tag;

				item.RemoteRegion = reg;

				dobj.SetData("EcologyItem",item);
				// DoDragDrop blocks until the drop finishes or is cancelled, so the check below
				// sees the result of the drop.
				this.DoDragDrop(dobj,DragDropEffects.Copy);

				if(item.Ecology!=null) { // this means the item was dropped in an IEcologyHost
					reg.IsInUse = true;
					item.Focus();
				}
			}
			else if (((TreeNode)e.Item).Tag is RemoteCamera && !((RemoteCamera)((TreeNode)e.Item).Tag).IsInUse) {
				camitem=new CameraItem();
				cam = (RemoteCamera) ((TreeNode)e.Item).Tag;

				camitem.Camera = cam;

				dobj.SetData("EcologyItem",camitem);
				this.DoDragDrop(dobj,DragDropEffects.Copy);

				if(camitem.Ecology!=null) { // this means the item was dropped in an IEcologyHost
					cam.IsInUse = true;
					camitem.Focus();
				}
			}
		}

		private void btnClose_Click(object sender, System.EventArgs e) {
			// Clearing the selection and then calling both handlers with a null node detaches the
			// handlers, resets the image subscription and hides the panel.
			tvItems.SelectedNode=null;
			tvItems_BeforeSelect(tvItems,new TreeViewCancelEventArgs(null,false,TreeViewAction.Unknown));
			tvItems_AfterSelect(tvItems,new TreeViewEventArgs(null,TreeViewAction.Unknown));
		}

		#endregion widget events

		#region RemoteCamera/Region Frame Update

		/// <summary>
		/// For a camera the header shows the computer alone; for a region it shows "caption on
		/// computer", for example "Door on PC1".
		/// </summary>
		private void rc_UserInfoChanged(RemoteCamera cam) {
			lblName.Text=cam.User.UserName;
			lblPlace.Text=cam.User.UserLocation;
			lblComputer.Text=cam.User.Computer;
			if(curreg==null) {
				txtCamDesc.Text=cam.User.Computer;
			}
			else {
				txtCamDesc.Text=curreg.Caption + " on " + cam.User.Computer;
			}
			pbIcon.Image=imlIcons.Images[0];
		}

		private void rr_RegionChanged(RemoteRegion reg, string property, object newvalue) {
			// Only "name" and "description" change text, but any call switches the icon to the
			// region image at index 1.
			if(property=="name") {
				txtCamDesc.Text=reg.Caption + " on " + reg.Parent.User.Computer;
			}
			if(property=="description") {
				txtDesc.Text=reg.Description;
			}
			pbIcon.Image=imlIcons.Images[1];
		}

		/// <summary>
		/// Draws the view of the camera on the panel.
		/// </summary>
		private void rc_FrameUpdated(RemoteCamera cam) {
			// The frame is copied into a new Bitmap so the overlay never draws on the camera's own
			// image; if the copy throws, the update is logged and skipped.
			if(cam.Frame==null) return;
			Image frame=null;
			try {
				frame=new Bitmap(cam.Frame);
			} catch {
				EventLogger.Log("Skipped frame update.");
				return;
			}

			// The overlay depends on the selected node: a region draws only itself, and a camera
			// draws all of its regions.
			if(tvItems.SelectedNode.Tag is RemoteRegion) {
				RemoteRegion reg=(RemoteRegion)tvItems.SelectedNode.Tag;
				System.Drawing.Graphics g=System.Drawing.Graphics.FromImage(frame);
				// Width-1 and Height-1 keep the outline inside Bounds, because DrawRectangle
				// covers width+1 pixels; bounds at x=10 with width 20 draw columns 10 to 29.
				g.DrawRectangle(new Pen(reg.Color),
					reg.Bounds.Left,reg.Bounds.Top,reg.Bounds.Width-1,reg.Bounds.Height-1);

				// The "samplecenter" entry is cast to a Point. The marker is a filled 5x5 dot
				// spanning p.X-2 to p.X+2 inside a 9x9 ring spanning p.X-4 to p.X+4.
				Point p=(Point)reg["samplecenter"];
				g.FillEllipse(new SolidBrush(reg.Color),p.X-2,p.Y-2,5,5);
				g.DrawEllipse(new Pen(reg.Color,1),p.X-4,p.Y-4,9,9);
				g.Dispose();
			}
			else if(tvItems.SelectedNode.Tag is RemoteCamera) {
				System.Drawing.Graphics g=System.Drawing.Graphics.FromImage(frame);
				g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				foreach(RemoteRegion reg in ((RemoteCamera)tvItems.SelectedNode.Tag).Regions) {
					g.DrawRectangle(new Pen(reg.Color),
						reg.Bounds.Left,reg.Bounds.Top,reg.Bounds.Width-1,reg.Bounds.Height-1);

					Point p=(Point)reg["samplecenter"];
					g.FillEllipse(new SolidBrush(reg.Color),p.X-2,p.Y-2,5,5);
					g.DrawEllipse(new Pen(reg.Color,1),p.X-4,p.Y-4,9,9);
				}
				g.Dispose();
			}
			// The overlaid copy becomes the preview panel's background and replaces the previous
			// frame.
			pnlView.BackgroundImage=frame;
		}

		#endregion RemoteCamera/Region Frame Update

		/// <summary>
		/// This indexes the hashtable directly, so it expects the camera to have a node.
		/// </summary>
		private void cam_IsInUseChanged(RemoteCamera cam) {
			((TreeNode)hCameraNodes[cam]).ForeColor=(cam.IsInUse) ? Color.Purple : SystemColors.ControlText;
		}

		private void reg_IsInUseChanged(RemoteRegion reg) {
			((TreeNode)hRegionNodes[reg]).ForeColor=(reg.IsInUse) ? Color.Purple : SystemColors.ControlText;
		}


		private void ecoman_SelectedEcologyChanged(object sender, EventArgs e)
		{
			// Top-level nodes are cameras and their children are regions, so the casts follow the
			// tree's two levels.
			foreach(TreeNode cameraNode in tvItems.Nodes)
			{
				RemoteCamera camera = (RemoteCamera) cameraNode.Tag;
				camera.IsInUse = ContainsCamera(camera);

				foreach(TreeNode regionNode in cameraNode.Nodes)
				{
					RemoteRegion region = (RemoteRegion) regionNode.Tag;
					region.IsInUse = ContainsRegion(region);
				}

			}

		}

		/// <summary>
		/// Matching is by ID, not by reference, so a different object with the same ID counts as
		/// present. The Items collection is locked during the scan, and EcologyManager and
		/// CurrentEcology must be set.
		/// </summary>
		private bool ContainsCamera(RemoteCamera cam)
		{
			lock(EcologyManager.CurrentEcology.Items)
			{
				foreach(IEcologyItem item in EcologyManager.CurrentEcology.Items)
				{
					if(item is CameraItem)
					{
						CameraItem ci = (CameraItem) item;
						if(ci.Camera != null && ci.Camera.ID == cam.ID)
							return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Same scan as ContainsCamera, but over RegionItems and their RemoteRegion IDs.
		/// </summary>
		private bool ContainsRegion(RemoteRegion reg)
		{
			lock(EcologyManager.CurrentEcology.Items)
			{
				foreach(IEcologyItem item in EcologyManager.CurrentEcology.Items)
				{
					if(item is RegionItem)
					{
						RegionItem ri = (RegionItem) item;
						if(ri.RemoteRegion != null && ri.RemoteRegion.ID == reg.ID)
							return true;
					}
				}
			}

			return false;
		}

	}
}
