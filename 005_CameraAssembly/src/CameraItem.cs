/*
 * Ecology item that ties one remote camera to a floating camera window, showing the camera's
 * latest frame and letting the user show, lock and fade that window. The Camera property is the
 * one place where camera event subscriptions are swapped, and the other paths go through it:
 * restoring from XML, a dropped CameraItem handing over its camera, and a camera being removed and
 * later re-added. While no camera is attached, camid holds the wanted ID and the item listens for
 * RemoteCameraAdded so it can reattach when a matching camera appears. Checkbox and window state
 * are mirrored both ways, with equality guards so each change settles after one round.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Xml;

using GroupLab.Utilities;

using CambienceEcology;
using CambienceEcology.Controls;
using CameraAssembly.Regions;

namespace CameraAssembly
{
	/// <summary>
	/// Summary description for CameraItem.
	/// </summary>
	public class CameraItem : EcologyItem
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.CheckBox cbWindow;
    private CambienceEcology.Controls.MagnitudeBar mbTrans;
		private System.Windows.Forms.TextBox txtCamera;
		private System.Windows.Forms.CheckBox cbLock;

    /// <summary>
    /// Currently attached camera; change it only through Camera so its handlers stay paired with
    /// it.
    /// </summary>
    private RemoteCamera remcam = null;
    /// <summary>
    /// Created with the item and kept for its whole life; the checkboxes only toggle its visibility
    /// and lock.
    /// </summary>
    private frmCameraWindow camwnd = new frmCameraWindow();
    /// <summary>
    /// ID of the camera to reattach while remcam is null, set from XML or from a removed camera.
    /// </summary>
    private string camid = "";

		private System.ComponentModel.IContainer components = null;

		public CameraItem() : base()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Images are loaded from embedded resources by manifest name, so these names must
			// match the embedded resource names exactly.
			Icon = Image.FromStream(GetType().Assembly.GetManifestResourceStream("CameraAssembly.images.cambience_icon_small.gif"));
			cbLock.Image = Image.FromStream(GetType().Assembly.GetManifestResourceStream("CameraAssembly.images.lock.gif"));

			camwnd.VisibleChanged += new EventHandler(camwnd_VisibleChanged);
			camwnd.LockedChanged += new EventHandler(camwnd_LockedChanged);

			// The window shows the offline picture until a camera supplies a frame.
			camwnd.Image = Image.FromStream(GetType().Assembly.GetManifestResourceStream("CameraAssembly.images.camera_offline.gif"));

			AddSocket(new ItemSocket(), mbTrans.Top + 10, null);
		}

		protected override void Dispose( bool disposing )
		{
			camwnd.VisibleChanged -= new EventHandler(camwnd_VisibleChanged);
			camwnd.LockedChanged -= new EventHandler(camwnd_LockedChanged);

			camwnd.Dispose();

			// Setting Camera to null unhooks the camera's events and clears its IsInUse flag. The
			// RemoteCameraAdded handler is also dropped so that a later camera arrival cannot
			// reach a disposed item.
			Camera = null;
			CambienceClient.Instance.RemoteCameraAdded -= new RemoteCameraEventHandler(Instance_RemoteCameraAdded);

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
      this.mbTrans = new CambienceEcology.Controls.MagnitudeBar();
      this.panel1 = new System.Windows.Forms.Panel();
      this.cbLock = new System.Windows.Forms.CheckBox();
      this.cbWindow = new System.Windows.Forms.CheckBox();
      this.txtCamera = new System.Windows.Forms.TextBox();
      this.pnlTitlebar.SuspendLayout();
      this.pnlMain.SuspendLayout();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // lblCaption
      // 
      this.lblCaption.Name = "lblCaption";
      this.lblCaption.Text = "Camera";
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
      this.toolTip.SetToolTip(this.pnlTitlebar, "Click and drag the titlebar of this item to move it in the ecology.");
      // 
      // pnlMain
      // 
      this.pnlMain.AllowDrop = true;
      this.pnlMain.Controls.Add(this.panel1);
      this.pnlMain.Controls.Add(this.mbTrans);
      this.pnlMain.Name = "pnlMain";
      this.pnlMain.Size = new System.Drawing.Size(152, 136);
      this.pnlMain.DragEnter += new System.Windows.Forms.DragEventHandler(this.pnlMain_DragEnter);
      this.pnlMain.DragDrop += new System.Windows.Forms.DragEventHandler(this.pnlMain_DragDrop);
      this.pnlMain.Controls.SetChildIndex(this.mbTrans, 0);
      this.pnlMain.Controls.SetChildIndex(this.pnlTitlebar, 0);
      this.pnlMain.Controls.SetChildIndex(this.panel1, 0);
      // 
      // btnClose
      // 
      this.btnClose.Name = "btnClose";
      this.toolTip.SetToolTip(this.btnClose, "Close Button - Click here to remove this item.");
      // 
      // btnHide
      // 
      this.btnHide.Name = "btnHide";
      this.toolTip.SetToolTip(this.btnHide, "Minimize/Restore Button - Click here to minimize or restore this item.");
      // 
      // mbTrans
      // 
      this.mbTrans.AllowClick = true;
      this.mbTrans.AllowDrop = true;
      this.mbTrans.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right) 
            | System.Windows.Forms.AnchorStyles.Top)));
      this.mbTrans.BarBackColor = System.Drawing.SystemColors.ControlDark;
      this.mbTrans.BarForeColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(128)), ((System.Byte)(0)));
      this.mbTrans.Caption = "Window Opacity";
      this.mbTrans.CenterIndicator = true;
      this.mbTrans.CenterIndicatorColor = System.Drawing.Color.Black;
      this.mbTrans.DecimalSnap = -1;
      this.mbTrans.Default = 0;
      this.mbTrans.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
      this.mbTrans.HilightBackBar = false;
      this.mbTrans.HilightCenterIndicator = true;
      this.mbTrans.HilightForeBar = true;
      this.mbTrans.Location = new System.Drawing.Point(8, 104);
      this.mbTrans.Maximum = 1;
      this.mbTrans.Minimum = 0;
      this.mbTrans.Name = "mbTrans";
      this.mbTrans.Origin = 0;
      this.mbTrans.Size = new System.Drawing.Size(136, 24);
      this.mbTrans.TabIndex = 5;
      this.mbTrans.Value = 1;
      this.mbTrans.DragDrop += new System.Windows.Forms.DragEventHandler(this.pnlMain_DragDrop);
      this.mbTrans.DragEnter += new System.Windows.Forms.DragEventHandler(this.pnlMain_DragEnter);
      this.mbTrans.Updated += new CambienceEcology.UpdateHandler(this.mbTrans_Updated);
      // 
      // panel1
      // 
      this.panel1.AllowDrop = true;
      this.panel1.BackColor = System.Drawing.SystemColors.ControlLight;
      this.panel1.Controls.Add(this.cbLock);
      this.panel1.Controls.Add(this.cbWindow);
      this.panel1.Controls.Add(this.txtCamera);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel1.Location = new System.Drawing.Point(0, 24);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(150, 72);
      this.panel1.TabIndex = 14;
      this.panel1.DragEnter += new System.Windows.Forms.DragEventHandler(this.pnlMain_DragEnter);
      this.panel1.DragDrop += new System.Windows.Forms.DragEventHandler(this.pnlMain_DragDrop);
      // 
      // cbLock
      // 
      this.cbLock.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
      this.cbLock.Appearance = System.Windows.Forms.Appearance.Button;
      this.cbLock.Location = new System.Drawing.Point(120, 40);
      this.cbLock.Name = "cbLock";
      this.cbLock.Size = new System.Drawing.Size(24, 24);
      this.cbLock.TabIndex = 20;
      this.cbLock.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.cbLock.DragEnter += new System.Windows.Forms.DragEventHandler(this.pnlMain_DragEnter);
      this.cbLock.DragDrop += new System.Windows.Forms.DragEventHandler(this.pnlMain_DragDrop);
      this.cbLock.CheckedChanged += new System.EventHandler(this.cbLock_CheckedChanged);
      // 
      // cbWindow
      // 
      this.cbWindow.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right) 
            | System.Windows.Forms.AnchorStyles.Top)));
      this.cbWindow.Appearance = System.Windows.Forms.Appearance.Button;
      this.cbWindow.Location = new System.Drawing.Point(7, 40);
      this.cbWindow.Name = "cbWindow";
      this.cbWindow.Size = new System.Drawing.Size(105, 24);
      this.cbWindow.TabIndex = 19;
      this.cbWindow.Text = "Window";
      this.cbWindow.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.cbWindow.DragEnter += new System.Windows.Forms.DragEventHandler(this.pnlMain_DragEnter);
      this.cbWindow.DragDrop += new System.Windows.Forms.DragEventHandler(this.pnlMain_DragDrop);
      this.cbWindow.CheckedChanged += new System.EventHandler(this.cbWindow_CheckedChanged);
      // 
      // txtCamera
      // 
      this.txtCamera.AllowDrop = true;
      this.txtCamera.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right) 
            | System.Windows.Forms.AnchorStyles.Top)));
      this.txtCamera.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.txtCamera.Cursor = System.Windows.Forms.Cursors.Arrow;
      this.txtCamera.Location = new System.Drawing.Point(8, 8);
      this.txtCamera.Name = "txtCamera";
      this.txtCamera.ReadOnly = true;
      this.txtCamera.Size = new System.Drawing.Size(136, 20);
      this.txtCamera.TabIndex = 18;
      this.txtCamera.Text = "(no camera)";
      this.toolTip.SetToolTip(this.txtCamera, "Name of the sound file.  Double click to replace with a different file.");
      this.txtCamera.DragDrop += new System.Windows.Forms.DragEventHandler(this.pnlMain_DragDrop);
      this.txtCamera.TextChanged += new System.EventHandler(this.txtCamera_TextChanged);
      this.txtCamera.DragEnter += new System.Windows.Forms.DragEventHandler(this.pnlMain_DragEnter);
      // 
      // Caption
      // 
      this.Caption = "Camera";
      // 
      // CameraItem
      // 
      this.Name = "CameraItem";
      this.Size = new System.Drawing.Size(152, 136);
      this.pnlTitlebar.ResumeLayout(false);
      this.pnlMain.ResumeLayout(false);
      this.panel1.ResumeLayout(false);
      this.ResumeLayout(false);

    }
		#endregion


		/// <summary>
		/// The old camera loses both handlers and has IsInUse cleared, and the window reverts to
		/// the offline image. The new camera gets both handlers, a caption of the form
		/// "&lt;UserName&gt; on &lt;ID&gt;" and its current frame. Assigning null leaves the
		/// caption text unchanged. IsInUse is set for a new camera in pnlMain_DragDrop, not here.
		/// </summary>
		public RemoteCamera Camera
		{
			get { return remcam; }
			set {
			// clean up old camera...
				if( remcam != null )
				{
					remcam.FrameUpdated -= new RemoteCameraEventHandler(remcam_FrameUpdated);
					remcam.Removed -= new RemoteCameraEventHandler(remcam_Removed);
					camwnd.Image = Image.FromStream(GetType().Assembly.GetManifestResourceStream("CameraAssembly.images.camera_offline.gif"));
					remcam.IsInUse = false;
				}

				remcam = value;

			// set up new camera
				if( remcam != null )
				{
					remcam.FrameUpdated += new RemoteCameraEventHandler(remcam_FrameUpdated);
					remcam.Removed += new RemoteCameraEventHandler(remcam_Removed);
					txtCamera.Text = remcam.User.UserName + " on " + remcam.ID;
					camwnd.Image = remcam.Frame;
				}
			}
		}

    /// <summary>
    /// Only socket index 0 is handled: its value is rescaled to mbTrans' bounds (0 to 1) and pushed
    /// through TriggerUpdate. Other indices are ignored.
    /// </summary>
    protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata) 
    {
      switch( index )
      {
        case 0:
          mbTrans.Value = newdata.Rescale(mbTrans.Minimum, mbTrans.Maximum);
          mbTrans.TriggerUpdate();
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Adds six attributes to the base element. cameraID comes from the live camera if there is
    /// one, else from camid, so an item still waiting for a removed camera saves the ID it waits
    /// for.
    /// </summary>
    public override XmlElement ToXML(XmlDocument xDoc)
    {
      XmlAttribute
        attr;
      
      XmlElement
        xRoot = base.ToXML(xDoc);

      attr = xDoc.CreateAttribute("", "cameraID", "");
      if( remcam != null )
        attr.InnerText = remcam.ID;
      else
        attr.InnerText = camid.ToString();

      xRoot.Attributes.Append(attr);

      attr = xDoc.CreateAttribute("", "cameracaption", "");
      attr.InnerText = txtCamera.Text;

      xRoot.Attributes.Append(attr);
			

      attr = xDoc.CreateAttribute("", "windowshown", "");
			attr.InnerText = camwnd.Visible.ToString();

      xRoot.Attributes.Append(attr);

      attr = xDoc.CreateAttribute("", "windowlocked", "");
			attr.InnerText = camwnd.Locked.ToString();

      xRoot.Attributes.Append(attr);

      attr = xDoc.CreateAttribute("", "windowbounds", "");
      // Stored as left;top;width;height, for example "100;50;320;240".
      attr.InnerText = camwnd.Left.ToString() + ";" + camwnd.Top.ToString() + ";" + camwnd.Width.ToString() + ";" + camwnd.Height.ToString();

      xRoot.Attributes.Append(attr);

      attr = xDoc.CreateAttribute("", "windowopacity", "");
			// Saves the window's actual opacity, not mbTrans.Value; FromXML loads it back into the
			// bar.
			attr.InnerText = camwnd.Opacity.ToString();

      xRoot.Attributes.Append(attr);

			return xRoot;
		}

		/// <summary>
		/// Every attribute that ToXML writes must be present on the node.
		/// </summary>
		public override void FromXML(XmlNode xNode)
		{
      base.FromXML(xNode);

			// Restored before the opacity bar, so the bar update below finds the lock already in
			// place.
			camwnd.Locked = bool.Parse(xNode.Attributes["windowlocked"].InnerText);

      string
        strBounds = xNode.Attributes["windowbounds"].InnerText;

      string[]
        arrStr = strBounds.Split(';');

			// "100;50;320;240" becomes Rectangle(100, 50, 320, 240); fewer than four parts or
			// non-integer parts make parsing fail.
			camwnd.Bounds = new Rectangle(int.Parse(arrStr[0]), int.Parse(arrStr[1]), int.Parse(arrStr[2]), int.Parse(arrStr[3]));
			mbTrans.Value = double.Parse(xNode.Attributes["windowopacity"].InnerText);
			mbTrans.TriggerUpdate();			

			txtCamera.Text = xNode.Attributes["cameracaption"].InnerText;
      camid = xNode.Attributes["cameraID"].InnerText;

      // When FromID finds no camera, the item is marked inactive and waits for a RemoteCameraAdded
      // event with a matching ID.
      Camera = CameraAssembly.Regions.RemoteCamera.FromID(camid);
      if(Camera == null)
      {
        IsActive = false;
        CambienceClient.Instance.RemoteCameraAdded += new RemoteCameraEventHandler(Instance_RemoteCameraAdded);
      }

			// Applied last, after bounds and lock, so the window appears in its saved place;
			// camwnd_VisibleChanged then syncs cbWindow.
			camwnd.Visible = bool.Parse(xNode.Attributes["windowshown"].InnerText);
		}

		private void cbWindow_CheckedChanged(object sender, System.EventArgs e)
		{
			camwnd.Visible = cbWindow.Checked;
		}

		private void cbLock_CheckedChanged(object sender, System.EventArgs e)
		{
			camwnd.Locked = cbLock.Checked;
		}

		private void remcam_FrameUpdated(RemoteCamera cam)
		{
			camwnd.Image = cam.Frame;
		}

		/// <summary>
		/// Remembers the lost camera's ID, goes inactive and subscribes to RemoteCameraAdded so
		/// Instance_RemoteCameraAdded can reattach the same camera when it reappears.
		/// </summary>
		private void remcam_Removed(RemoteCamera cam)
		{
			camid = cam.ID;
			IsActive = false;
			Camera = null;
			CambienceClient.Instance.RemoteCameraAdded += new RemoteCameraEventHandler(Instance_RemoteCameraAdded);
		}

		/// <summary>
		/// On an ID match it unsubscribes first, so only one arrival reattaches, then restores the
		/// camera and marks the item active.
		/// </summary>
		private void Instance_RemoteCameraAdded(RemoteCamera cam)
		{
			if(cam.ID.Equals(camid))
			{
				CambienceClient.Instance.RemoteCameraAdded -= new RemoteCameraEventHandler(Instance_RemoteCameraAdded);
				Camera = cam;
				IsActive = true;
			}
		}

		private void camwnd_VisibleChanged(object sender, EventArgs e)
		{
			// Writes cbWindow only when it differs, so changes from either side settle after one
			// round.
			if(cbWindow.Checked != camwnd.Visible)
				cbWindow.Checked = camwnd.Visible;
		}

		private void camwnd_LockedChanged(object sender, EventArgs e)
		{
			// Opacity follows the bar only while locked; unlocking leaves the current opacity as
			// it is.
			if(camwnd.Locked)
				camwnd.Opacity = mbTrans.Value;

			if(cbLock.Checked != camwnd.Locked)
				cbLock.Checked = camwnd.Locked;
		}

		private void mbTrans_Updated(object sender, ScaledValue newdata)
		{
			if(camwnd.Locked)
				camwnd.Opacity = mbTrans.Value;
		}

		private void txtCamera_TextChanged(object sender, EventArgs e)
		{
			camwnd.Caption = txtCamera.Text;
		}

		private void pnlMain_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Accepts only drags that carry a CameraItem under the "EcologyItem" format; anything
			// else shows no-drop.
			if(e.Data.GetDataPresent("EcologyItem") && e.Data.GetData("EcologyItem") is CameraItem)
			{		
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}

		private void pnlMain_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{			
			CameraItem
				item = (CameraItem)e.Data.GetData("EcologyItem");

			RemoteCamera
				rc = item.Camera;

			// The source item is detached before disposal, so its own Dispose (which sets Camera
			// to null) cannot clear IsInUse or unhook handlers after this item takes the camera
			// over.
			item.Camera = null;
			item.Dispose();

			Camera = rc;

			if(rc != null)
			{
				// A camera is now held, so any pending wait for a re-added camera is cancelled.
				CambienceClient.Instance.RemoteCameraAdded -= new RemoteCameraEventHandler(Instance_RemoteCameraAdded);
				rc.IsInUse = true;
			}
			IsActive = true;

			Focus();
		}
	}
}
