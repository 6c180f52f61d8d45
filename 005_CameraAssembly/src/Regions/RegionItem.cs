/*
 * Shows one remote motion region as a panel item with five magnitude bars: the active sample
 * count, the motion center X/Y and the motion direction X/Y. Each bar's scaled value is also
 * pushed to an item hook through DoNotify. Assigning RemoteRegion fills the bars, notifies the
 * hooks and subscribes to the region's events, which then keep the bars current. Saving stores the
 * region ID, and loading reconnects by that ID or leaves the item inactive until the client
 * reports the region added. Dropping another RegionItem onto the panel moves its region here and
 * disposes the other item.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml;
using CambienceEcology.Controls;

namespace CameraAssembly.Regions
{
	/// <summary>
	/// Summary description for RegionItem.
	/// </summary>
	public class RegionItem : CambienceEcology.EcologyItem
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ToolTip toolTip;
		private CambienceEcology.Controls.MagnitudeBar mbOverAll;
		private CambienceEcology.Controls.MagnitudeBar mbCenterX;
		private CambienceEcology.Controls.MagnitudeBar mbCenterY;
		private CambienceEcology.Controls.MagnitudeBar mbVelocityY;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel1;
		private CambienceEcology.Controls.MagnitudeBar mbVelocityX;
		private RemoteRegion remreg = null;
		/// <summary>
		/// Starts as a fresh GUID so an item that never had a region still saves a parseable ID.
		/// FromXML replaces it with the saved ID, and remreg_Removed with the removed region's ID.
		/// </summary>
		private System.Guid regid = Guid.NewGuid();
		public RegionItem()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			Icon = System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("CameraAssembly.images.region_icon_small.gif"));

			// Placeholder scales used until a region is attached; the RemoteRegion setter replaces
			// each one with ranges taken from the region.
			mbOverAll.ScaleData = new CambienceEcology.ScaledValue(null, 0, 1000, 0, 0);
			mbCenterX.ScaleData = new CambienceEcology.ScaledValue(null, -100, 100, 0, 0);
			mbCenterY.ScaleData = new CambienceEcology.ScaledValue(null, -100, 100, 0, 0);
			mbVelocityX.ScaleData = new CambienceEcology.ScaledValue(null, -100, 100, 0, 0);
			mbVelocityY.ScaleData = new CambienceEcology.ScaledValue(null, -100, 100, 0, 0);

			// The setter and remreg_PropertyChanged address Hooks[0] to Hooks[4] by position, so
			// this order (overall, center X, center Y, velocity X, velocity Y) must stay fixed.
			AddHook(new CambienceEcology.ItemHook(mbOverAll.ScaleData), mbOverAll.Top+10);
			AddHook(new CambienceEcology.ItemHook(mbCenterX.ScaleData), mbCenterX.Top+10);
			AddHook(new CambienceEcology.ItemHook(mbCenterY.ScaleData), mbCenterY.Top+10);
			AddHook(new CambienceEcology.ItemHook(mbVelocityX.ScaleData), mbVelocityX.Top+10);
			AddHook(new CambienceEcology.ItemHook(mbVelocityY.ScaleData), mbVelocityY.Top+10);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Setting RemoteRegion to null here unhooks the region's events and clears its IsInUse
			// flag before the controls go away.
			CambienceClient.Instance.RemoteRegionAdded -= new RemoteRegionEventHandler(Instance_RemoteRegionAdded);
			RemoteRegion = null;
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
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.mbOverAll = new CambienceEcology.Controls.MagnitudeBar();
			this.mbCenterX = new CambienceEcology.Controls.MagnitudeBar();
			this.mbCenterY = new CambienceEcology.Controls.MagnitudeBar();
			this.mbVelocityY = new CambienceEcology.Controls.MagnitudeBar();
			this.mbVelocityX = new CambienceEcology.Controls.MagnitudeBar();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.pnlTitlebar.SuspendLayout();
			this.pnlMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblCaption
			// 
			this.lblCaption.Name = "lblCaption";
			// 
			// pbIcon
			// 
			this.pbIcon.Name = "pbIcon";
			// 
			// pnlTitlebar
			// 
			this.pnlTitlebar.Name = "pnlTitlebar";
			// 
			// pnlMain
			// 
			this.pnlMain.AllowDrop = true;
			this.pnlMain.Controls.Add(this.mbCenterY);
			this.pnlMain.Controls.Add(this.mbVelocityY);
			this.pnlMain.Controls.Add(this.mbOverAll);
			this.pnlMain.Controls.Add(this.mbVelocityX);
			this.pnlMain.Controls.Add(this.panel2);
			this.pnlMain.Controls.Add(this.panel1);
			this.pnlMain.Controls.Add(this.mbCenterX);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(152, 176);
			this.pnlMain.DragEnter += new System.Windows.Forms.DragEventHandler(this.pnlParameters_DragEnter);
			this.pnlMain.DragDrop += new System.Windows.Forms.DragEventHandler(this.pnlParameters_DragDrop);
			this.pnlMain.Controls.SetChildIndex(this.mbCenterX, 0);
			this.pnlMain.Controls.SetChildIndex(this.panel1, 0);
			this.pnlMain.Controls.SetChildIndex(this.panel2, 0);
			this.pnlMain.Controls.SetChildIndex(this.mbVelocityX, 0);
			this.pnlMain.Controls.SetChildIndex(this.mbOverAll, 0);
			this.pnlMain.Controls.SetChildIndex(this.mbVelocityY, 0);
			this.pnlMain.Controls.SetChildIndex(this.mbCenterY, 0);
			this.pnlMain.Controls.SetChildIndex(this.pnlTitlebar, 0);
			// 
			// btnClose
			// 
			this.btnClose.Name = "btnClose";
			// 
			// btnHide
			// 
			this.btnHide.Name = "btnHide";
			// 
			// mbOverAll
			// 
			this.mbOverAll.AllowClick = false;
			this.mbOverAll.AllowDrop = true;
			this.mbOverAll.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbOverAll.BarForeColor = System.Drawing.Color.Red;
			this.mbOverAll.Caption = "Over All Motion";
			this.mbOverAll.CenterIndicator = false;
			this.mbOverAll.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbOverAll.DecimalSnap = -1;
			this.mbOverAll.Default = 0;
			this.mbOverAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbOverAll.HilightBackBar = false;
			this.mbOverAll.HilightCenterIndicator = true;
			this.mbOverAll.HilightForeBar = true;
			this.mbOverAll.Location = new System.Drawing.Point(8, 32);
			this.mbOverAll.Maximum = 1000;
			this.mbOverAll.Minimum = 0;
			this.mbOverAll.Name = "mbOverAll";
			this.mbOverAll.Origin = 0;
			this.mbOverAll.Size = new System.Drawing.Size(136, 24);
			this.mbOverAll.TabIndex = 3;
			this.toolTip.SetToolTip(this.mbOverAll, "Metric that indicates the ratio of region area covered by motion.");
			this.mbOverAll.Value = 0;
			this.mbOverAll.DragDrop += new System.Windows.Forms.DragEventHandler(this.pnlParameters_DragDrop);
			this.mbOverAll.DragEnter += new System.Windows.Forms.DragEventHandler(this.pnlParameters_DragEnter);
			// 
			// mbCenterX
			// 
			this.mbCenterX.AllowClick = false;
			this.mbCenterX.AllowDrop = true;
			this.mbCenterX.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbCenterX.BarForeColor = System.Drawing.Color.Magenta;
			this.mbCenterX.Caption = "Center X";
			this.mbCenterX.CenterIndicator = true;
			this.mbCenterX.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbCenterX.DecimalSnap = -1;
			this.mbCenterX.Default = 0;
			this.mbCenterX.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbCenterX.HilightBackBar = false;
			this.mbCenterX.HilightCenterIndicator = true;
			this.mbCenterX.HilightForeBar = true;
			this.mbCenterX.Location = new System.Drawing.Point(8, 64);
			this.mbCenterX.Maximum = 100;
			this.mbCenterX.Minimum = -100;
			this.mbCenterX.Name = "mbCenterX";
			this.mbCenterX.Origin = 0;
			this.mbCenterX.Size = new System.Drawing.Size(136, 24);
			this.mbCenterX.TabIndex = 4;
			this.toolTip.SetToolTip(this.mbCenterX, "X-coordinate of central position of motion.");
			this.mbCenterX.Value = 0;
			this.mbCenterX.DragDrop += new System.Windows.Forms.DragEventHandler(this.pnlParameters_DragDrop);
			this.mbCenterX.DragEnter += new System.Windows.Forms.DragEventHandler(this.pnlParameters_DragEnter);
			// 
			// mbCenterY
			// 
			this.mbCenterY.AllowClick = false;
			this.mbCenterY.AllowDrop = true;
			this.mbCenterY.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbCenterY.BarForeColor = System.Drawing.Color.Blue;
			this.mbCenterY.Caption = "Center Y";
			this.mbCenterY.CenterIndicator = true;
			this.mbCenterY.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbCenterY.DecimalSnap = -1;
			this.mbCenterY.Default = 0;
			this.mbCenterY.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbCenterY.HilightBackBar = false;
			this.mbCenterY.HilightCenterIndicator = true;
			this.mbCenterY.HilightForeBar = true;
			this.mbCenterY.Location = new System.Drawing.Point(8, 88);
			this.mbCenterY.Maximum = 100;
			this.mbCenterY.Minimum = -100;
			this.mbCenterY.Name = "mbCenterY";
			this.mbCenterY.Origin = 0;
			this.mbCenterY.Size = new System.Drawing.Size(136, 24);
			this.mbCenterY.TabIndex = 5;
			this.toolTip.SetToolTip(this.mbCenterY, "Y-coordinate of central position of motion.");
			this.mbCenterY.Value = 0;
			this.mbCenterY.DragDrop += new System.Windows.Forms.DragEventHandler(this.pnlParameters_DragDrop);
			this.mbCenterY.DragEnter += new System.Windows.Forms.DragEventHandler(this.pnlParameters_DragEnter);
			// 
			// mbVelocityY
			// 
			this.mbVelocityY.AllowClick = false;
			this.mbVelocityY.AllowDrop = true;
			this.mbVelocityY.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbVelocityY.BarForeColor = System.Drawing.Color.Lime;
			this.mbVelocityY.Caption = "Velocity Y";
			this.mbVelocityY.CenterIndicator = true;
			this.mbVelocityY.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbVelocityY.DecimalSnap = -1;
			this.mbVelocityY.Default = 0;
			this.mbVelocityY.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbVelocityY.HilightBackBar = false;
			this.mbVelocityY.HilightCenterIndicator = true;
			this.mbVelocityY.HilightForeBar = true;
			this.mbVelocityY.Location = new System.Drawing.Point(8, 144);
			this.mbVelocityY.Maximum = 100;
			this.mbVelocityY.Minimum = -100;
			this.mbVelocityY.Name = "mbVelocityY";
			this.mbVelocityY.Origin = 0;
			this.mbVelocityY.Size = new System.Drawing.Size(136, 24);
			this.mbVelocityY.TabIndex = 7;
			this.toolTip.SetToolTip(this.mbVelocityY, "Velocity of center Y-coordinate.");
			this.mbVelocityY.Value = 0;
			this.mbVelocityY.DragDrop += new System.Windows.Forms.DragEventHandler(this.pnlParameters_DragDrop);
			this.mbVelocityY.DragEnter += new System.Windows.Forms.DragEventHandler(this.pnlParameters_DragEnter);
			// 
			// mbVelocityX
			// 
			this.mbVelocityX.AllowClick = false;
			this.mbVelocityX.AllowDrop = true;
			this.mbVelocityX.BarBackColor = System.Drawing.SystemColors.ControlDark;
			this.mbVelocityX.BarForeColor = System.Drawing.Color.Aqua;
			this.mbVelocityX.Caption = "Velocity X";
			this.mbVelocityX.CenterIndicator = true;
			this.mbVelocityX.CenterIndicatorColor = System.Drawing.Color.Black;
			this.mbVelocityX.DecimalSnap = -1;
			this.mbVelocityX.Default = 0;
			this.mbVelocityX.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.mbVelocityX.HilightBackBar = false;
			this.mbVelocityX.HilightCenterIndicator = true;
			this.mbVelocityX.HilightForeBar = true;
			this.mbVelocityX.Location = new System.Drawing.Point(8, 120);
			this.mbVelocityX.Maximum = 100;
			this.mbVelocityX.Minimum = -100;
			this.mbVelocityX.Name = "mbVelocityX";
			this.mbVelocityX.Origin = 0;
			this.mbVelocityX.Size = new System.Drawing.Size(136, 24);
			this.mbVelocityX.TabIndex = 6;
			this.toolTip.SetToolTip(this.mbVelocityX, "Velocity of center X-coordinate.");
			this.mbVelocityX.Value = 0;
			this.mbVelocityX.DragDrop += new System.Windows.Forms.DragEventHandler(this.pnlParameters_DragDrop);
			this.mbVelocityX.DragEnter += new System.Windows.Forms.DragEventHandler(this.pnlParameters_DragEnter);
			// 
			// panel2
			// 
			this.panel2.AllowDrop = true;
			this.panel2.BackColor = System.Drawing.SystemColors.WindowText;
			this.panel2.Location = new System.Drawing.Point(8, 62);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(136, 1);
			this.panel2.TabIndex = 42;
			this.panel2.DragEnter += new System.Windows.Forms.DragEventHandler(this.pnlParameters_DragEnter);
			this.panel2.DragDrop += new System.Windows.Forms.DragEventHandler(this.pnlParameters_DragDrop);
			// 
			// panel1
			// 
			this.panel1.AllowDrop = true;
			this.panel1.BackColor = System.Drawing.SystemColors.WindowText;
			this.panel1.Location = new System.Drawing.Point(8, 117);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(136, 1);
			this.panel1.TabIndex = 43;
			this.panel1.DragEnter += new System.Windows.Forms.DragEventHandler(this.pnlParameters_DragEnter);
			this.panel1.DragDrop += new System.Windows.Forms.DragEventHandler(this.pnlParameters_DragDrop);
			// 
			// RegionItem
			// 
			this.Name = "RegionItem";
			this.Size = new System.Drawing.Size(152, 176);
			this.pnlTitlebar.ResumeLayout(false);
			this.pnlMain.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		public RemoteRegion RemoteRegion
		{
			get
			{
				return remreg;
			}
			set
			{
				// Reassigning the same region returns early, so its handlers are never subscribed
				// twice.
				if(remreg == value) return;
				if(remreg != null)
				{
					remreg.RegionChanged -= new PropertyChangedHandler(remreg_RegionChanged);
					remreg.PropertyChanged -= new PropertyChangedHandler(remreg_PropertyChanged);
					remreg.Removed -= new RemoteRegionEventHandler(remreg_Removed);
					remreg.IsInUse = false;
				}
				remreg = value;
				if(remreg != null)
				{
					Caption = remreg.Caption;
					toolTip.SetToolTip(lblCaption, remreg.Description);
					toolTip.SetToolTip(pbIcon, remreg.Description);
					// The over-all bar runs from 0 to the region's sample count and shows how many
					// samples are active.
					mbOverAll.Maximum = (int)remreg["samplecount"];
					mbOverAll.Value = (int)remreg["sampleactive"];
					// Center bars span the region bounds around its origin, for example Left 0,
					// Right 320 and origin X 160 give a range of 0..320 centered on 160.
					mbCenterX.ScaleData = new CambienceEcology.ScaledValue(null, remreg.Bounds.Left, remreg.Bounds.Right, remreg.Origin.X, ((Point)remreg["samplecenter"]).X);
					mbCenterY.ScaleData = new CambienceEcology.ScaledValue(null, remreg.Bounds.Top, remreg.Bounds.Bottom, remreg.Origin.Y, ((Point)remreg["samplecenter"]).Y);
					// Velocity ranges are symmetric around zero at half the size, for example
					// width 320 gives -160..160. With integer division, width 321 gives -160..160
					// because C# truncates toward zero.
					mbVelocityX.ScaleData = new CambienceEcology.ScaledValue(null, remreg.Bounds.Width*-1/2,remreg.Bounds.Width/2, 0, ((Point)remreg["sampledirection"]).X);
					mbVelocityY.ScaleData = new CambienceEcology.ScaledValue(null, remreg.Bounds.Height*-1/2, remreg.Bounds.Height/2, 0, ((Point)remreg["sampledirection"]).Y);
					((CambienceEcology.ItemHook)Hooks[0]).DoNotify(mbOverAll.ScaleData);
					((CambienceEcology.ItemHook)Hooks[1]).DoNotify(mbCenterX.ScaleData);
					((CambienceEcology.ItemHook)Hooks[2]).DoNotify(mbCenterY.ScaleData);
					((CambienceEcology.ItemHook)Hooks[3]).DoNotify(mbVelocityX.ScaleData);
					((CambienceEcology.ItemHook)Hooks[4]).DoNotify(mbVelocityY.ScaleData);
					// Subscribing comes after the bars and hooks hold the current values, so later
					// events only deliver changes.
					remreg.RegionChanged += new PropertyChangedHandler(remreg_RegionChanged);
					remreg.PropertyChanged += new PropertyChangedHandler(remreg_PropertyChanged);
					remreg.Removed += new RemoteRegionEventHandler(remreg_Removed);
				}
				else
				{
					Caption = "(no region)";
					toolTip.RemoveAll();
				}
			}
		}

		/// <summary>
		/// With no region attached, the remembered ID and the current caption are written instead,
		/// so a disconnected item saves and reloads the same way.
		/// </summary>
		public override XmlElement ToXML(XmlDocument xDoc)
		{
			XmlAttribute xa = null;
			XmlElement xel = base.ToXML (xDoc);

			xa = xDoc.CreateAttribute("","regionID","");
			if(remreg != null)
			{
				xa.InnerText = remreg.ID.ToString();
			}
			else
			{
				xa.InnerText = regid.ToString();
			}
			xel.Attributes.Append(xa);
			
			xa = xDoc.CreateAttribute("","regioncaption","");
			if(remreg != null)
			{
				xa.InnerText = remreg.Caption;
			}
			else
			{
				xa.InnerText = Caption;
			}
			xel.Attributes.Append(xa);
			return xel;
		}
		public override void FromXML(XmlNode xNode)
		{
			base.FromXML(xNode);
			// Both attributes must be present, because a missing one makes the indexer return null
			// and InnerText then throws.
			regid = new Guid(xNode.Attributes["regionID"].InnerText);
			Caption = xNode.Attributes["regioncaption"].InnerText;
			RemoteRegion = RemoteRegion.FromID(regid);
			// The region is not present yet, so the item goes inactive and waits for it to be added.
			if(RemoteRegion == null)
			{
				IsActive = false;
				CambienceClient.Instance.RemoteRegionAdded += new RemoteRegionEventHandler(Instance_RemoteRegionAdded);
			}
		}
		private void remreg_RegionChanged(RemoteRegion reg, string property, object newvalue)
		{
			if(property == "name")
			{
				Caption = (string)newvalue;
			}
			if(property == "description")
			{
				toolTip.SetToolTip(lblCaption, (string)newvalue);
				toolTip.SetToolTip(pbIcon, (string)newvalue);
			}
		}
		private void remreg_PropertyChanged(RemoteRegion reg, string property, object newvalue)
		{
			switch(property)
			{
				// A new sample count only rescales the over-all bar; the hook is notified on the
				// next sampleactive update.
				case "samplecount":
					mbOverAll.Maximum = (int)newvalue;
					break;
				case "sampleactive":
					mbOverAll.Value = (int)newvalue;
					((CambienceEcology.ItemHook)Hooks[0]).DoNotify(mbOverAll.ScaleData);
					break;
				case "sampleratio":
					break;
				case "samplecenter":
					mbCenterX.ScaleData = new CambienceEcology.ScaledValue(null, reg.Bounds.Left, reg.Bounds.Right, reg.Origin.X, ((Point)newvalue).X);
					mbCenterY.ScaleData = new CambienceEcology.ScaledValue(null, reg.Bounds.Top, reg.Bounds.Bottom, reg.Origin.Y, ((Point)newvalue).Y);
					((CambienceEcology.ItemHook)Hooks[1]).DoNotify(mbCenterX.ScaleData);
					((CambienceEcology.ItemHook)Hooks[2]).DoNotify(mbCenterY.ScaleData);
					break;
				case "sampledirection":
					mbVelocityX.ScaleData = new CambienceEcology.ScaledValue(null, reg.Bounds.Width*-1/2,reg.Bounds.Width/2, 0, ((Point)newvalue).X);
					mbVelocityY.ScaleData = new CambienceEcology.ScaledValue(null, reg.Bounds.Height*-1/2, reg.Bounds.Height/2, 0, ((Point)newvalue).Y);
					((CambienceEcology.ItemHook)Hooks[3]).DoNotify(mbVelocityX.ScaleData);
					((CambienceEcology.ItemHook)Hooks[4]).DoNotify(mbVelocityY.ScaleData);
					break;
			}
		}
		private void Instance_RemoteRegionAdded(RemoteRegion reg)
		{
			// Only the awaited ID rebinds the item, and unsubscribing first stops later additions
			// from triggering it again.
			if(reg.ID.Equals(regid))
			{
				CambienceClient.Instance.RemoteRegionAdded -= new RemoteRegionEventHandler(Instance_RemoteRegionAdded);
				RemoteRegion = reg;
				IsActive = true;
			}
		}

		private void remreg_Removed(RemoteRegion reg)
		{
			// Keeping the ID lets a region that is later re-added with the same ID reconnect
			// through Instance_RemoteRegionAdded.
			regid = reg.ID;
			IsActive = false;
			RemoteRegion = null;
			CambienceClient.Instance.RemoteRegionAdded += new RemoteRegionEventHandler(Instance_RemoteRegionAdded);
		}
		private void pnlParameters_DragEnter(object sender, DragEventArgs e)
		{	
			// Only RegionItems carried under the "EcologyItem" format are accepted, so the cast in
			// DragDrop relies on this filter.
			if(e.Data.GetDataPresent("EcologyItem") && e.Data.GetData("EcologyItem") is RegionItem)
			{
				e.Effect = DragDropEffects.Move;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}
		private void pnlParameters_DragDrop(object sender, DragEventArgs e)
		{
			RegionItem itm = (RegionItem)e.Data.GetData("EcologyItem");
			RemoteRegion reg = itm.RemoteRegion;
			// A region removed during the drag leaves nothing to take over.
			if(reg == null)
				return;
			itm.RemoteRegion = null;
			itm.Dispose();
			RemoteRegion = reg;
			reg.IsInUse = true;
			IsActive = true;
			Focus();
		}
	}
}
