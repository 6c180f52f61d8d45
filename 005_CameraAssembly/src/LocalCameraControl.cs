using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Reflection;
using System.IO;
using System.Xml;
using Collabrary;

using CambienceEcology.Dictionary;

using SystemUtilities;

using CameraAssembly.Regions;

namespace CameraAssembly
{
	public class LocalCameraControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.CheckBox cbAddRegion;
		private System.Windows.Forms.Button btnRemoveRegion;
		private System.Windows.Forms.CheckBox cbActivity;
		private System.Windows.Forms.CheckBox cbRegions;
		private System.Windows.Forms.RadioButton rbMotion;
		private System.Windows.Forms.RadioButton rbLiteral;
		private System.Windows.Forms.Panel pnlView;
		private Canvas cnvView;
		private System.Windows.Forms.TextBox txtRegName;
		private System.Windows.Forms.Panel pnlRegColor;
		private System.Windows.Forms.TextBox txtRegDescription;
		private System.Windows.Forms.Panel pnlRegionProps;
		public System.Windows.Forms.Panel pnlCamera;
		private System.Windows.Forms.ColorDialog cdColorPicker;

		private frmLocalCam camwnd=new frmLocalCam();

		private CambienceServer server=null;

		private Shape curshape=null;
		internal FileInfo loadedcamerascheme=null;
		internal bool schemechanged=false;
		internal DirectoryInfo diCamera=null;
		internal OpenFileDialog ofdOpen=null;
		internal SaveFileDialog sfdSave=null;

		private frmCameraSettings camsettings=null;
		private System.Windows.Forms.Label lblCamera;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cmbRegions;
		private System.Windows.Forms.Button btnSettings;
		private System.Windows.Forms.ContextMenu cmMenu;
		private System.Windows.Forms.MenuItem miCambience;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem miSettings;
		private System.Windows.Forms.MenuItem miSave;
		private System.Windows.Forms.MenuItem miLoad;
		private System.Windows.Forms.MenuItem miClear;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.Button btnHide;
		private System.Windows.Forms.CheckBox cbWindow;
		private System.ComponentModel.IContainer components;

		public LocalCameraControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// The layout folder is created on first use, so the save and load dialogs can always
			// start there.
			diCamera=new DirectoryInfo(System.Environment.GetFolderPath(Environment.SpecialFolder.MyMusic)+@"\Cambience\camera");
			if(!diCamera.Exists)
				diCamera.Create();
			rbLiteral.Image=System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("CameraAssembly.images.camera_literal.gif"));
			rbMotion.Image=System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("CameraAssembly.images.camera_motion.gif"));
			cbWindow.Image=System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("CameraAssembly.images.camera_window.gif"));
			cbRegions.Image=System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("CameraAssembly.images.region_edit.gif"));
			cbActivity.Image=System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("CameraAssembly.images.region_activity.gif"));
			cbAddRegion.Image=System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("CameraAssembly.images.add.gif"));
			btnRemoveRegion.Image=System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("CameraAssembly.images.remove.gif"));
			camsettings=new frmCameraSettings(this);
			Server=CambienceServer.Instance;
			CambienceServer.DoMotionDetectionChanged+=new EventHandler(Server_DoMotionDetectionChanged);
			// Called once at startup so the menu items and view buttons match the current
			// motion-detection state before any change event fires.
			Server_DoMotionDetectionChanged(Server,new EventArgs());
			// The last saved layout is reloaded only when motion detection is on. An empty setting
			// means no default layout.
			if(Settings.GetSetting("defaultcamera")!=""&&Server.DoMotionDetection)
			{
				loadedcamerascheme=new FileInfo(Settings.GetSetting("defaultcamera"));
				if(loadedcamerascheme.Exists)
					LoadScheme(loadedcamerascheme);
			}
			SnapHeight();
			camwnd.VisibleChanged+=new EventHandler(camwnd_VisibleChanged);
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Unhooked before the window is disposed, so its visibility change cannot toggle
			// cbWindow during teardown.
			camwnd.VisibleChanged-=new EventHandler(camwnd_VisibleChanged);
			camwnd.Dispose();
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
			this.pnlCamera = new System.Windows.Forms.Panel();
			this.cbWindow = new System.Windows.Forms.CheckBox();
			this.btnHide = new System.Windows.Forms.Button();
			this.pnlView = new System.Windows.Forms.Panel();
			this.cnvView = new CameraAssembly.Canvas();
			this.cmbRegions = new System.Windows.Forms.ComboBox();
			this.btnSettings = new System.Windows.Forms.Button();
			this.lblCamera = new System.Windows.Forms.Label();
			this.cbAddRegion = new System.Windows.Forms.CheckBox();
			this.rbMotion = new System.Windows.Forms.RadioButton();
			this.cbRegions = new System.Windows.Forms.CheckBox();
			this.cbActivity = new System.Windows.Forms.CheckBox();
			this.rbLiteral = new System.Windows.Forms.RadioButton();
			this.btnRemoveRegion = new System.Windows.Forms.Button();
			this.pnlRegionProps = new System.Windows.Forms.Panel();
			this.btnClose = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.txtRegDescription = new System.Windows.Forms.TextBox();
			this.pnlRegColor = new System.Windows.Forms.Panel();
			this.txtRegName = new System.Windows.Forms.TextBox();
			this.cdColorPicker = new System.Windows.Forms.ColorDialog();
			this.cmMenu = new System.Windows.Forms.ContextMenu();
			this.miCambience = new System.Windows.Forms.MenuItem();
			this.miSettings = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.miSave = new System.Windows.Forms.MenuItem();
			this.miLoad = new System.Windows.Forms.MenuItem();
			this.miClear = new System.Windows.Forms.MenuItem();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.pnlCamera.SuspendLayout();
			this.pnlView.SuspendLayout();
			this.pnlRegionProps.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlCamera
			// 
			this.pnlCamera.BackColor = System.Drawing.SystemColors.Control;
			this.pnlCamera.Controls.Add(this.cbWindow);
			this.pnlCamera.Controls.Add(this.btnHide);
			this.pnlCamera.Controls.Add(this.pnlView);
			this.pnlCamera.Controls.Add(this.cmbRegions);
			this.pnlCamera.Controls.Add(this.btnSettings);
			this.pnlCamera.Controls.Add(this.lblCamera);
			this.pnlCamera.Controls.Add(this.cbAddRegion);
			this.pnlCamera.Controls.Add(this.rbMotion);
			this.pnlCamera.Controls.Add(this.cbRegions);
			this.pnlCamera.Controls.Add(this.cbActivity);
			this.pnlCamera.Controls.Add(this.rbLiteral);
			this.pnlCamera.Controls.Add(this.btnRemoveRegion);
			this.pnlCamera.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlCamera.Enabled = false;
			this.pnlCamera.Location = new System.Drawing.Point(0, 0);
			this.pnlCamera.Name = "pnlCamera";
			this.pnlCamera.Size = new System.Drawing.Size(216, 184);
			this.pnlCamera.TabIndex = 36;
			// 
			// cbWindow
			// 
			this.cbWindow.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.cbWindow.Appearance = System.Windows.Forms.Appearance.Button;
			this.cbWindow.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbWindow.Location = new System.Drawing.Point(8, 120);
			this.cbWindow.Name = "cbWindow";
			this.cbWindow.Size = new System.Drawing.Size(24, 24);
			this.cbWindow.TabIndex = 45;
			this.cbWindow.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.toolTip.SetToolTip(this.cbWindow, "Toggle the region rectangles and center indicators on and off.");
			this.cbWindow.CheckedChanged += new System.EventHandler(this.cbWindow_CheckedChanged);
			// 
			// btnHide
			// 
			this.btnHide.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnHide.Location = new System.Drawing.Point(201, 1);
			this.btnHide.Name = "btnHide";
			this.btnHide.Size = new System.Drawing.Size(14, 14);
			this.btnHide.TabIndex = 44;
			this.btnHide.Text = "-";
			this.toolTip.SetToolTip(this.btnHide, "Hide/Show Button - hides and shows the Remote Camera panel.");
			this.btnHide.Click += new System.EventHandler(this.btnHide_Click);
			// 
			// pnlView
			// 
			this.pnlView.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.pnlView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlView.Controls.Add(this.cnvView);
			this.pnlView.Location = new System.Drawing.Point(44, 24);
			this.pnlView.Name = "pnlView";
			this.pnlView.Size = new System.Drawing.Size(162, 122);
			this.pnlView.TabIndex = 18;
			// 
			// cnvView
			// 
			this.cnvView.AutoScroll = true;
			this.cnvView.BackColor = System.Drawing.SystemColors.Control;
			this.cnvView.BorderSelect = false;
			this.cnvView.BorderStyle = System.Drawing.Drawing2D.HatchStyle.DarkDownwardDiagonal;
			this.cnvView.BorderThickness = 5;
			this.cnvView.CanvasCanGrow = true;
			this.cnvView.CanvasSize = new System.Drawing.Size(0, 0);
			this.cnvView.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.cnvView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.cnvView.DrawMode = false;
			this.cnvView.ForeColor = System.Drawing.Color.Black;
			this.cnvView.HandleSize = new System.Drawing.Size(9, 9);
			this.cnvView.HandleVisibility = CameraAssembly.HandleVisibility.WhenSelected;
			this.cnvView.Location = new System.Drawing.Point(0, 0);
			this.cnvView.MaximumSize = new System.Drawing.Size(160, 120);
			this.cnvView.MinimumSize = new System.Drawing.Size(160, 120);
			this.cnvView.Movable = true;
			this.cnvView.Name = "cnvView";
			this.cnvView.Resizable = true;
			this.cnvView.ShowShapes = true;
			this.cnvView.Size = new System.Drawing.Size(160, 120);
			this.cnvView.TabIndex = 33;
			this.cnvView.TextLocked = false;
			this.cnvView.TextPlacement = System.Drawing.ContentAlignment.TopCenter;
			this.cnvView.TextVisible = true;
			this.toolTip.SetToolTip(this.cnvView, "Region Canvas - create and edit region rectangles in this area.");
			this.cnvView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cnvView_KeyDown);
			this.cnvView.EndDragShape += new CameraAssembly.ShapeEventHandler(this.cnvView_EndDragShape);
			this.cnvView.BeginDrawing += new CameraAssembly.ShapeEventHandler(this.cnvView_BeginDrawing);
			this.cnvView.SelectionChanged += new CameraAssembly.ShapeEventHandler(this.cnvView_SelectionChanged);
			// 
			// cmbRegions
			// 
			this.cmbRegions.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.cmbRegions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbRegions.Location = new System.Drawing.Point(66, 152);
			this.cmbRegions.Name = "cmbRegions";
			this.cmbRegions.Size = new System.Drawing.Size(142, 21);
			this.cmbRegions.TabIndex = 37;
			this.toolTip.SetToolTip(this.cmbRegions, "Region Selector - Select a region by name.");
			this.cmbRegions.SelectedValueChanged += new System.EventHandler(this.cmbRegions_SelectedValueChanged);
			// 
			// btnSettings
			// 
			this.btnSettings.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnSettings.Enabled = false;
			this.btnSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnSettings.Location = new System.Drawing.Point(175, 2);
			this.btnSettings.Name = "btnSettings";
			this.btnSettings.Size = new System.Drawing.Size(24, 12);
			this.btnSettings.TabIndex = 34;
			this.btnSettings.Text = "...";
			this.btnSettings.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.toolTip.SetToolTip(this.btnSettings, "Opens the Camera Settings dialogue box.");
			this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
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
			this.lblCamera.Size = new System.Drawing.Size(216, 16);
			this.lblCamera.TabIndex = 36;
			this.lblCamera.Text = "Local Camera";
			this.lblCamera.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbAddRegion
			// 
			this.cbAddRegion.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.cbAddRegion.Appearance = System.Windows.Forms.Appearance.Button;
			this.cbAddRegion.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbAddRegion.Location = new System.Drawing.Point(8, 150);
			this.cbAddRegion.Name = "cbAddRegion";
			this.cbAddRegion.Size = new System.Drawing.Size(24, 24);
			this.cbAddRegion.TabIndex = 33;
			this.cbAddRegion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.toolTip.SetToolTip(this.cbAddRegion, "Add Region - click this button and draw the new region onto the canvas.");
			this.cbAddRegion.CheckedChanged += new System.EventHandler(this.cbAddRegion_CheckedChanged);
			// 
			// rbMotion
			// 
			this.rbMotion.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.rbMotion.Appearance = System.Windows.Forms.Appearance.Button;
			this.rbMotion.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.rbMotion.Location = new System.Drawing.Point(8, 48);
			this.rbMotion.Name = "rbMotion";
			this.rbMotion.Size = new System.Drawing.Size(24, 24);
			this.rbMotion.TabIndex = 20;
			this.rbMotion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.toolTip.SetToolTip(this.rbMotion, "Motion View - shows the detected motion.");
			// 
			// cbRegions
			// 
			this.cbRegions.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.cbRegions.Appearance = System.Windows.Forms.Appearance.Button;
			this.cbRegions.Checked = true;
			this.cbRegions.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbRegions.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbRegions.Location = new System.Drawing.Point(8, 72);
			this.cbRegions.Name = "cbRegions";
			this.cbRegions.Size = new System.Drawing.Size(24, 24);
			this.cbRegions.TabIndex = 21;
			this.cbRegions.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.toolTip.SetToolTip(this.cbRegions, "Toggle the editable region rectangles on and off.");
			this.cbRegions.CheckedChanged += new System.EventHandler(this.cbRegions_CheckedChanged);
			// 
			// cbActivity
			// 
			this.cbActivity.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.cbActivity.Appearance = System.Windows.Forms.Appearance.Button;
			this.cbActivity.Checked = true;
			this.cbActivity.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbActivity.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbActivity.Location = new System.Drawing.Point(8, 96);
			this.cbActivity.Name = "cbActivity";
			this.cbActivity.Size = new System.Drawing.Size(24, 24);
			this.cbActivity.TabIndex = 22;
			this.cbActivity.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.toolTip.SetToolTip(this.cbActivity, "Toggle the region rectangles and center indicators on and off.");
			// 
			// rbLiteral
			// 
			this.rbLiteral.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.rbLiteral.Appearance = System.Windows.Forms.Appearance.Button;
			this.rbLiteral.Checked = true;
			this.rbLiteral.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.rbLiteral.Location = new System.Drawing.Point(8, 24);
			this.rbLiteral.Name = "rbLiteral";
			this.rbLiteral.Size = new System.Drawing.Size(24, 24);
			this.rbLiteral.TabIndex = 19;
			this.rbLiteral.TabStop = true;
			this.rbLiteral.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.toolTip.SetToolTip(this.rbLiteral, "Literal View - shows the captured webcam images.");
			// 
			// btnRemoveRegion
			// 
			this.btnRemoveRegion.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.btnRemoveRegion.Enabled = false;
			this.btnRemoveRegion.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnRemoveRegion.Location = new System.Drawing.Point(35, 150);
			this.btnRemoveRegion.Name = "btnRemoveRegion";
			this.btnRemoveRegion.Size = new System.Drawing.Size(24, 24);
			this.btnRemoveRegion.TabIndex = 25;
			this.toolTip.SetToolTip(this.btnRemoveRegion, "Remove Region - deletes the selected region.");
			this.btnRemoveRegion.Click += new System.EventHandler(this.btnRemoveRegion_Click);
			// 
			// pnlRegionProps
			// 
			this.pnlRegionProps.Controls.Add(this.btnClose);
			this.pnlRegionProps.Controls.Add(this.label3);
			this.pnlRegionProps.Controls.Add(this.txtRegDescription);
			this.pnlRegionProps.Controls.Add(this.pnlRegColor);
			this.pnlRegionProps.Controls.Add(this.txtRegName);
			this.pnlRegionProps.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlRegionProps.Location = new System.Drawing.Point(0, 184);
			this.pnlRegionProps.Name = "pnlRegionProps";
			this.pnlRegionProps.Size = new System.Drawing.Size(216, 104);
			this.pnlRegionProps.TabIndex = 38;
			this.pnlRegionProps.Visible = false;
			// 
			// btnClose
			// 
			this.btnClose.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnClose.Location = new System.Drawing.Point(200, 1);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(14, 14);
			this.btnClose.TabIndex = 50;
			this.btnClose.Text = "x";
			this.btnClose.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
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
			this.label3.Size = new System.Drawing.Size(216, 16);
			this.label3.TabIndex = 40;
			this.label3.Text = "Region Properties";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtRegDescription
			// 
			this.txtRegDescription.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.txtRegDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtRegDescription.Location = new System.Drawing.Point(8, 48);
			this.txtRegDescription.MaxLength = 512;
			this.txtRegDescription.Multiline = true;
			this.txtRegDescription.Name = "txtRegDescription";
			this.txtRegDescription.Size = new System.Drawing.Size(200, 48);
			this.txtRegDescription.TabIndex = 38;
			this.txtRegDescription.Text = "";
			this.toolTip.SetToolTip(this.txtRegDescription, "Region Description - give a full description of what the region represents.");
			this.txtRegDescription.Leave += new System.EventHandler(this.txtRegDescription_Leave);
			this.txtRegDescription.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtRegDescription_KeyUp);
			// 
			// pnlRegColor
			// 
			this.pnlRegColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlRegColor.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pnlRegColor.Location = new System.Drawing.Point(8, 24);
			this.pnlRegColor.Name = "pnlRegColor";
			this.pnlRegColor.Size = new System.Drawing.Size(24, 20);
			this.pnlRegColor.TabIndex = 36;
			this.toolTip.SetToolTip(this.pnlRegColor, "Region Color - select a custom color for the region.");
			this.pnlRegColor.Click += new System.EventHandler(this.pnlRegColor_Click);
			// 
			// txtRegName
			// 
			this.txtRegName.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.txtRegName.Location = new System.Drawing.Point(40, 24);
			this.txtRegName.MaxLength = 64;
			this.txtRegName.Name = "txtRegName";
			this.txtRegName.Size = new System.Drawing.Size(168, 20);
			this.txtRegName.TabIndex = 35;
			this.txtRegName.Text = "";
			this.toolTip.SetToolTip(this.txtRegName, "Region Name - give a brief title to the region.");
			this.txtRegName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtRegName_KeyDown);
			this.txtRegName.Leave += new System.EventHandler(this.txtRegName_Leave);
			// 
			// cmMenu
			// 
			this.cmMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.miCambience});
			// 
			// miCambience
			// 
			this.miCambience.Index = 0;
			this.miCambience.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.miSettings,
																						this.menuItem2,
																						this.miSave,
																						this.miLoad,
																						this.miClear});
			this.miCambience.MergeOrder = 64;
			this.miCambience.Text = "&Camera";
			// 
			// miSettings
			// 
			this.miSettings.Index = 0;
			this.miSettings.Text = "&Camera Settings...";
			this.miSettings.Click += new System.EventHandler(this.btnSettings_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "-";
			// 
			// miSave
			// 
			this.miSave.Index = 2;
			this.miSave.Text = "&Save regions...";
			this.miSave.Click += new System.EventHandler(this.miSaveReg_Click);
			// 
			// miLoad
			// 
			this.miLoad.Index = 3;
			this.miLoad.Text = "&Load regions...";
			this.miLoad.Click += new System.EventHandler(this.miLoadReg_Click);
			// 
			// miClear
			// 
			this.miClear.Index = 4;
			this.miClear.Text = "C&lear regions";
			this.miClear.Click += new System.EventHandler(this.miClearReg_Click);
			// 
			// LocalCameraControl
			// 
			this.Controls.Add(this.pnlRegionProps);
			this.Controls.Add(this.pnlCamera);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "LocalCameraControl";
			this.Size = new System.Drawing.Size(216, 392);
			this.pnlCamera.ResumeLayout(false);
			this.pnlView.ResumeLayout(false);
			this.pnlRegionProps.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The control shrinks to the bottom of the properties panel when it is shown, and to zero
		/// height otherwise.
		/// </summary>
		private void SnapHeight()
		{
			if(pnlRegionProps.Visible)
			{
				Height=pnlRegionProps.Bottom;
			}
			else
			{
				Height=0;
			}
		}

		private void RemoveSelectedRegion()
		{
			cbRegions.Checked=true;
			// The region list is shown before asking, so the user can see which region is about to
			// be removed.
			if(DialogResult.OK==MessageBox.Show(this,"This will permanently remove the selected region.","Remove Region?",MessageBoxButtons.OKCancel,MessageBoxIcon.Question))
			{
				btnRemoveRegion.Enabled=false;
				if(Shape!=null)
				{
					// The region is removed from the server before its shape is removed from the
					// canvas. Then Shape=null hides the properties panel.
					server.RemoveRegion(curshape.Region);
					cnvView.Shapes.Remove(curshape);
					Shape=null;
				}
			}
		}

		private CambienceServer Server
		{
			get
			{
				return server;
			}
			set
			{
				// Handlers are attached only on a real change. The old server is unhooked and its
				// shapes are cleared before the new one is wired, so frames and region events
				// never come from two servers.
				if(server!=value)
				{
					if(server!=null)
					{
						server.LocalFrameUpdated-=new EventHandler(server_LocalFrameUpdated);
						server.LocalRegionAdded-=new LocalRegionEventHandler(server_LocalRegionAdded);
						server.LocalRegionRemoved-=new LocalRegionEventHandler(server_LocalRegionRemoved);
						lblCamera.Text="Local Camera";
						cnvView.Shapes.Clear();
						pnlCamera.Enabled=false;
						pnlRegionProps.Enabled=false;
						btnSettings.Enabled=false;
						camsettings.Hide();
						camsettings.Server=null;
					}
					server=value;
					if(server!=null)
					{
						server.LocalFrameUpdated+=new EventHandler(server_LocalFrameUpdated);
						server.LocalRegionAdded+=new LocalRegionEventHandler(server_LocalRegionAdded);
						server.LocalRegionRemoved+=new LocalRegionEventHandler(server_LocalRegionRemoved);
						lblCamera.Text=DictionaryServer.Instance.LocalUser.Computer+" Camera";
						Shape newshape;
						// A shape is rebuilt on the canvas for each region the new server already
						// holds.
						foreach(CameraRegion camreg in server.Regions)
						{
							newshape=new Shape();
							newshape.Region=camreg;
							newshape.Bounds=camreg.Bounds;
							newshape.Text=camreg.Label;
							newshape.TextPlacement=ContentAlignment.TopCenter;
							newshape.BackColor=Color.White;
							// Outlines use alpha 128 and fills use alpha 64 of the region colour,
							// so the picture stays visible under the regions. The same values are
							// used wherever shapes are built.
							newshape.ForeColor=Color.FromArgb(128,camreg.Color);
							newshape.FillColor=Color.FromArgb(64,camreg.Color);
							cnvView.Shapes.Add(newshape);
						}
						pnlCamera.Enabled=true;
						camsettings.Server=server;
						btnSettings.Enabled=true;
					}
				}
			}
		}
		private Shape Shape
		{
			get
			{
				return curshape;
			}
			set
			{
				// Every shape is deselected first, so at most one shape is ever marked as
				// selected.
				foreach(Shape curs in cnvView.Shapes)
				{
					curs.Selected=false;
				}
				curshape=value;
				if(curshape==null)
				{
					pnlRegionProps.Visible=false;
					SnapHeight();
				}
				else
				{
					curshape.Selected=true;
					pnlRegionProps.Visible=true;
					SnapHeight();
					txtRegName.Text=curshape.Region.Label;
					txtRegDescription.Text=curshape.Region.Description;
					pnlRegColor.BackColor=curshape.Region.Color;
				}
				cnvView.Refresh();
			}
		}

		public Menu MainMenu
		{
			get
			{
				return cmMenu;
			}
		}
		public OpenFileDialog OpenFileDialog
		{
			get
			{
				return ofdOpen;
			}
			set
			{
				ofdOpen=value;
			}
		}
		public SaveFileDialog SaveFileDialog
		{
			get
			{
				return sfdSave;
			}
			set
			{
				sfdSave=value;
			}
		}

		public static Photo BitmapToPhoto(Bitmap b)
		{
			// Format24bppRgb converts any source format to the 3-byte layout passed to
			// PasteBitmapData. Stride is passed because rows can be padded. For a width of 161,
			// one row holds 483 bytes of pixels, but the stride is 484.
			BitmapData bd=b.LockBits(new Rectangle(0,0,b.Width,b.Height),ImageLockMode.ReadOnly,System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			Photo p=new PhotoClass();
			p.Resize(bd.Width,bd.Height,false);
			// Scan0 is only valid while the bits are locked, so the paste must happen before
			// UnlockBits.
			p.PasteBitmapData((int)bd.Scan0,bd.Width,bd.Height,bd.Stride);
			b.UnlockBits(bd);
			return p;
		}

		private void server_LocalFrameUpdated(object sender, EventArgs e)
		{
			Image currimg=null;
			if(rbLiteral.Checked)
			{
				currimg=server.CurrentFrame;
			}
			else if(rbMotion.Checked)
			{
				currimg=server.MotionFrame;
			}
			// The overlay is drawn directly onto the frame object taken from the server. The
			// canvas and the viewer window then both show the marked image.
			if(cbActivity.Checked)
			{
				Graphics gfx=Graphics.FromImage(currimg);
				gfx.SmoothingMode=SmoothingMode.AntiAlias;
				foreach(CameraRegion camreg in server.Regions)
				{
					// DrawRectangle covers width+1 pixels, so a region 40 wide at Left 0 is
					// outlined on pixels 0 to 39.
					gfx.DrawRectangle(new Pen(camreg.Color,1),camreg.Left,camreg.Top,camreg.Width-1,camreg.Height-1);
					Point center=(Point)camreg["samplecenter"];
					Point direction=(Point)camreg["sampledirection"];
					// The line runs from the centre opposite to sampledirection. With centre
					// (50,50) and direction (10,0), the head is at (40,50).
					Point head=new Point(center.X-direction.X,center.Y-direction.Y);
					// A 5x5 dot starting 2 pixels before the centre is centred on it. The 9x9 ring
					// with offset 4 is centred the same way.
					gfx.FillEllipse(new SolidBrush(camreg.Color),center.X-2,center.Y-2,5,5);
					gfx.DrawEllipse(new Pen(camreg.Color,1),center.X-4,center.Y-4,9,9);
					gfx.DrawLine(new Pen(camreg.Color,2),center,head);
				}
			}
			//   background image-based
			cnvView.BackgroundImage=currimg;
			//   buffer-based
			if(camwnd.Visible)
				camwnd.Image=currimg;
		}

		//vvvvv CANVAS EVENTS vvvvv
		private void cnvView_BeginDrawing(object sender, ShapeEventArgs e)
		{
			e.Shape=new Shape();
			e.Shape.Region=new CameraRegion();
			e.Shape.Text=e.Shape.Region.Label;
			e.Shape.TextPlacement=ContentAlignment.TopCenter;
			e.Shape.BackColor=Color.White;
			e.Shape.ForeColor=Color.FromArgb(128,e.Shape.Region.Color);
			e.Shape.FillColor=Color.FromArgb(64,e.Shape.Region.Color);
		}
		private void cnvView_EndDragShape(object sender, ShapeEventArgs e)
		{
			// Draw mode ends after each drawn region, so every new region needs another press of
			// Add.
			cbAddRegion.Checked=false;
			// The region takes its bounds from the final dragged rectangle before it is handed to
			// the server.
			e.Shape.Region.Bounds=e.Shape.Rectangle;
			server.AddRegion(e.Shape.Region);
			e.Shape.Region.Public=true;
			Shape=e.Shape;
		}
		private void txtRegName_KeyDown(object sender, KeyEventArgs e)
		{
			if(e.KeyCode==Keys.Enter)
			{
				curshape.Region.Label=txtRegName.Text;
				curshape.Text=curshape.Region.Label;
			}
			else if(e.KeyCode==Keys.Escape)
			{
				txtRegName.Text=curshape.Region.Label;
			}
			// Reassigning the same item makes the combo box read the region's label again. This
			// code runs after every key, not only Enter and Escape.
			cmbRegions.Items[cmbRegions.Items.IndexOf(curshape.Region)]=curshape.Region;
			cmbRegions.SelectedItem=curshape.Region;
			cmbRegions.Refresh();
		}
		private void txtRegName_Leave(object sender, EventArgs e)
		{
			if(curshape==null)
				return;
			// Unlike the description, the name is committed whenever focus leaves the box.
			curshape.Region.Label=txtRegName.Text;
			curshape.Text=curshape.Region.Label;
			if(cmbRegions.Items.Contains(curshape.Region))
			{
				cmbRegions.Items[cmbRegions.Items.IndexOf(curshape.Region)]=curshape.Region;
				cmbRegions.SelectedItem=curshape.Region;
				cmbRegions.Refresh();
			}
		}
		private void txtRegDescription_KeyUp(object sender, KeyEventArgs e)
		{
			if(e.KeyCode==Keys.Enter)
			{
				// Enter in the multiline box inserts a line break. The break is stripped, so
				// descriptions stay on one line.
				txtRegDescription.Text=(txtRegDescription.Text.Trim()).Replace("\r\n","");
				curshape.Region.Description=txtRegDescription.Text;
				ActiveControl=null;
				txtRegDescription.ResumeLayout();
			}
			else if(e.KeyCode==Keys.Escape)
			{
				txtRegDescription.Text=curshape.Region.Description;
			}
		}
		private void txtRegDescription_Leave(object sender, EventArgs e)
		{
			if(curshape==null)
				return;
			// Leaving the box restores the stored description, so an edit is kept only if Enter
			// was pressed.
			txtRegDescription.Text=curshape.Region.Description;
		}
		private void cbAddRegion_CheckedChanged(object sender, EventArgs e)
		{
			cnvView.DrawMode=cbAddRegion.Checked;
			if(cbAddRegion.Checked)
				cbRegions.Checked=true;
		}
		private void cnvView_SelectionChanged(object sender, ShapeEventArgs e)
		{
			if(e.Shape.Selected)
			{
				curshape=e.Shape;
				btnRemoveRegion.Enabled=true;
				pnlRegionProps.Visible=true;
				SnapHeight();
				txtRegName.Text=curshape.Region.Label;
				txtRegDescription.Text=curshape.Region.Description;
				pnlRegColor.BackColor=curshape.Region.Color;
				if(cmbRegions.Items.Contains(e.Shape.Region))
					cmbRegions.SelectedItem=e.Shape.Region;
			}
			else
			{
				btnRemoveRegion.Enabled=false;
				curshape=null;
				pnlRegionProps.Visible=false;
				SnapHeight();
				txtRegName.Text="";
				txtRegDescription.Text="";
				pnlRegColor.BackColor=pnlRegionProps.BackColor;
				cmbRegions.SelectedItem=null;
			}
		}
		private void btnRemoveRegion_Click(object sender, EventArgs e)
		{
			RemoveSelectedRegion();
		}
		private void cbRegions_CheckedChanged(object sender, EventArgs e)
		{
			cnvView.ShowShapes=cbRegions.Checked;
			if(cbRegions.Checked)
			{
				cnvView.Enabled=true;
			}
			else
			{
				cbAddRegion.Checked=false;
				cnvView.Enabled=false;
			}
		}
		private void btnNextRegion_Click(object sender, EventArgs e)
		{
			if(cnvView.Shapes.Count<1)
				return;
			int shapenum=0;
			if(curshape!=null)
			{
				// C# % keeps the sign of the left operand, so stepping back from index 0 gives -1
				// and is wrapped to the last shape. With 3 shapes: index 0 gives 2, and index 2
				// gives 1.
				shapenum=(cnvView.Shapes.IndexOf(curshape)-1)%cnvView.Shapes.Count;
				if(shapenum==-1)
					shapenum=cnvView.Shapes.Count-1;
			}
			Shape=(Shape)cnvView.Shapes[shapenum];
		}
		private void btnPrevRegion_Click(object sender, EventArgs e)
		{
			if(cnvView.Shapes.Count<1)
				return;
			int shapenum=0;
			if(curshape!=null)
			{
				// Wraps forward. With 3 shapes, index 2 gives 0. If curshape is not in the list,
				// IndexOf gives -1, which selects shape 0.
				shapenum=(cnvView.Shapes.IndexOf(curshape)+1)%cnvView.Shapes.Count;
			}
			Shape=(Shape)cnvView.Shapes[shapenum];
		}
		private void pnlRegColor_Click(object sender, EventArgs e)
		{
			cdColorPicker.Color=pnlRegColor.BackColor;
			if(DialogResult.OK==cdColorPicker.ShowDialog())
			{
				pnlRegColor.BackColor=cdColorPicker.Color;
				curshape.Region.Color=pnlRegColor.BackColor;
				curshape.ForeColor=Color.FromArgb(128,curshape.Region.Color);
				curshape.FillColor=Color.FromArgb(64,curshape.Region.Color);
			}
		}
		public void SaveScheme(string filename)
		{
			loadedcamerascheme=new FileInfo(filename);
			SaveScheme(loadedcamerascheme);
		}
		public bool LoadScheme(string filename)
		{
			if(LoadScheme(new FileInfo(filename)))
			{
				loadedcamerascheme=new FileInfo(filename);
				return true;
			}
			return false;
		}
		public void ClearScheme()
		{
			// The regions are copied first so that the removal loop never enumerates the
			// collection it is changing.
			ArrayList regs=new ArrayList();
			foreach(CameraRegion reg in server.Regions)
			{
				regs.Add(reg);
			}
			foreach(CameraRegion reg in regs)
			{
				server.RemoveRegion(reg);
			}
			regs.Clear();
			cnvView.Shapes.Clear();
			loadedcamerascheme=null;
			
			GC.Collect();
			
			// The settings dialog is refreshed after every clear, save and load, so it reflects
			// the current regions.
			camsettings.UpdateFromParentCam();
		}
		public void SaveScheme(FileInfo fi)
		{
			XmlDocument xmldoc=new XmlDocument();
			XmlNode xmlnode=null;
			XmlElement xmlelem=null;
			XmlElement regselem=null;

			xmlnode=xmldoc.CreateNode(XmlNodeType.XmlDeclaration,"","");
			xmldoc.AppendChild(xmlnode);

			xmlelem=xmldoc.CreateElement("","camera","");
			xmldoc.AppendChild(xmlelem);
			regselem=xmldoc.CreateElement("","regions","");
			xmlelem.AppendChild(regselem);
			foreach(CameraRegion camreg in server.Regions)
			{
				regselem.AppendChild(camreg.ToXML(xmldoc));
			}
			
			xmldoc.Save(fi.FullName);
			camsettings.UpdateFromParentCam();
		}

		public bool LoadScheme(FileInfo fi)
		{
			// Existing regions are cleared before the file is read. If loading fails, the old
			// layout is gone, shapes added before the failure stay, and the method returns false.
			ClearScheme();
			loadedcamerascheme=fi;
			XmlDocument xmldoc=new XmlDocument();
			// With no resolver, external DTDs and entities in the file are not fetched.
			xmldoc.XmlResolver=null;
			try
			{
				xmldoc.Load(fi.FullName);
				XmlElement xmlelem=xmldoc.DocumentElement;
				// Only the first "regions" element is read. If it is missing, the indexer throws,
				// and the catch turns that into a false result.
				foreach(XmlNode eachregnode in xmldoc.DocumentElement.GetElementsByTagName("regions")[0].ChildNodes)
				{
					Shape newshape=new Shape();
					newshape.Region=new CameraRegion(eachregnode);
					newshape.Text=newshape.Region.Label;
					newshape.TextPlacement=ContentAlignment.TopCenter;
					newshape.BackColor=Color.White;
					newshape.ForeColor=Color.FromArgb(128,newshape.Region.Color);
					newshape.FillColor=Color.FromArgb(64,newshape.Region.Color);
					// The shape takes its rectangle from the bounds stored in the file, so the
					// canvas matches the region the server measures.
					newshape.Rectangle=newshape.Region.Bounds;
					cnvView.Shapes.Add(newshape);
					server.AddRegion(newshape.Region);
				}
				camsettings.UpdateFromParentCam();
				return true; // worked
			}
			catch(Exception)
			{
				return false; // failed
			} 
		}

		private void server_LocalRegionAdded(CameraRegion camreg)
		{
			if(!cmbRegions.Items.Contains(camreg))
				cmbRegions.Items.Add(camreg);
		}

		private void server_LocalRegionRemoved(CameraRegion camreg)
		{
			if(cmbRegions.Items.Contains(camreg))
				cmbRegions.Items.Remove(camreg);
		}

		private void cmbRegions_SelectedValueChanged(object sender, EventArgs e)
		{
			CameraRegion selcamreg=(CameraRegion)cmbRegions.SelectedItem;
			// This returns early when the selection already matches the current shape, as when it
			// was set from cnvView_SelectionChanged, so the same shape is not selected again.
			if(curshape!=null&&selcamreg==curshape.Region)
				return;
			foreach(Shape shape in cnvView.Shapes)
			{
				if(shape.Region==selcamreg)
				{
					this.Shape=shape;
					break;
				}
			}
		}

		private void btnSettings_Click(object sender, EventArgs e)
		{
			// The dialog opens at the settings button's top-right corner, in screen coordinates.
			camsettings.Location=btnSettings.PointToScreen(new Point(btnSettings.Width,0));
			camsettings.Show();
		}

		private void miSaveReg_Click(object sender, EventArgs e)
		{
			sfdSave.Title="Save Camera Scheme...";
			sfdSave.Filter="Cambience Camera Configuration (*.cam)|*.cam";
			sfdSave.InitialDirectory=diCamera.FullName;
			// Proposes the first unused name, starting at untitled1.cam. If that exists,
			// untitled2.cam is tried, and so on.
			int untitledsave=0;
			do
			{
				untitledsave++;
				sfdSave.FileName=diCamera.FullName.TrimEnd('\\')+@"\untitled"+untitledsave+".cam";
			}
			while(File.Exists(sfdSave.FileName));
			if(sfdSave.ShowDialog()==DialogResult.OK)
			{
				SaveScheme(sfdSave.FileName);
				// The saved file becomes the layout reloaded at the next start.
				Settings.SetSetting("defaultcamera",sfdSave.FileName);
				Settings.Save();
			}
		}

		private void miLoadReg_Click(object sender, EventArgs e)
		{
			// The region lock is held for the whole dialog and load, so nothing else using the
			// lock can change regions meanwhile.
			lock(CambienceServer.regionlock)
			{
				ofdOpen.Title="Load Camera Scheme...";
				ofdOpen.Filter="Cambience Camera Configuration (*.cam)|*.cam";
				ofdOpen.FileName="";
				ofdOpen.InitialDirectory=diCamera.FullName;
				if(ofdOpen.ShowDialog()==DialogResult.OK)
				{
					if(LoadScheme(ofdOpen.FileName))
					{
						Settings.SetSetting("defaultcamera",ofdOpen.FileName);
						Settings.Save();
					}
				}
			}
		}

		private void miClearReg_Click(object sender, EventArgs e)
		{
			lock(CambienceServer.regionlock)
			{
				if(MessageBox.Show(this,"This will reset your camera information and delete all regions.\n\nProceed?","Clear Camera Configuration?",MessageBoxButtons.YesNo,MessageBoxIcon.Warning)==DialogResult.Yes)
				{
					ClearScheme();
					// An empty setting stops any layout from being reloaded at startup.
					Settings.SetSetting("defaultcamera","");
					Settings.Save();
				}
			}
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			ActiveControl=null;
			Shape=null;
		}

		private void Server_DoMotionDetectionChanged(object sender, EventArgs e)
		{
			miSave.Enabled=Server.DoMotionDetection;
			miLoad.Enabled=Server.DoMotionDetection;
			miClear.Enabled=Server.DoMotionDetection;
			// Switching to the literal view keeps a view selected when the motion button is
			// disabled.
			rbLiteral.Checked=true;
			rbMotion.Enabled=Server.DoMotionDetection;
			cbAddRegion.Enabled=Server.DoMotionDetection;
		}

		private void btnHide_Click(object sender, EventArgs e)
		{
			if(btnHide.Text=="-")
			{
				pnlCamera.Height=lblCamera.Height;
				// The parent is resized as well, so the space below follows the collapsed panel.
				pnlCamera.Parent.Height=pnlCamera.Height;
				btnHide.Text="^";
			}
			else
			{
				// 184 is the expanded panel height set in the designer. Collapsing leaves only the
				// title label showing.
				pnlCamera.Height=184;
				pnlCamera.Parent.Height=pnlCamera.Height;
				btnHide.Text="-";
			}
		}

		private void cnvView_KeyDown(object sender, KeyEventArgs e)
		{
			if(e.KeyCode==Keys.Delete)
			{
				if(curshape!=null)
				{
					RemoveSelectedRegion();
				}
			}
		}

		private void cbWindow_CheckedChanged(object sender, EventArgs e)
		{
			camwnd.Visible=cbWindow.Checked;
		}

		private void camwnd_VisibleChanged(object sender, EventArgs e)
		{
			// The checkbox is set only when it differs, which stops cbWindow_CheckedChanged from
			// setting the window's visibility again in a loop.
			if(cbWindow.Checked!=camwnd.Visible)
				cbWindow.Checked=camwnd.Visible;
		}
	}
}
