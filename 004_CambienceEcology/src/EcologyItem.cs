using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace CambienceEcology
{
	/// <summary>
	/// The base of every item in an ecology: a title bar with icon, caption, minimize and close
	/// buttons above the item's own controls, and the lists of hooks and sockets the ecology
	/// paints beside it.
	/// </summary>
	public class EcologyItem : System.Windows.Forms.UserControl, IEcologyItem
	{
		/// <summary>
		/// Hooks by position; the indexer gives the ItemHook without a cast.
		/// </summary>
		public class HookList : ArrayList
		{
			public new ItemHook this[int index]
			{
				get { return (ItemHook)base[index]; }
				set { base[index] = value; }
			}
		}

		/// <summary>
		/// Sockets by position; the indexer gives the ItemSocket without a cast.
		/// </summary>
		public class SocketList : ArrayList
		{
			public new ItemSocket this[int index]
			{
				get { return (ItemSocket)base[index]; }
				set { base[index] = value; }
			}
		}

		public event EventHandler Closed;

		protected System.Windows.Forms.Panel pnlMain;
		protected System.Windows.Forms.Panel pnlTitlebar;
		protected System.Windows.Forms.Label lblCaption;
		protected System.Windows.Forms.PictureBox pbIcon;
		protected System.Windows.Forms.Button btnClose;
		protected System.Windows.Forms.Button btnHide;
		protected System.Windows.Forms.ToolTip toolTip;
		private System.ComponentModel.IContainer basecomponents;

		private Guid itemid = Guid.NewGuid();
		private IEcology ecology = null;
		private HookList hooks = new HookList();
		private SocketList sockets = new SocketList();
		private bool minimized = false;
		private int restoreheight;
		private bool isactive = true;
		private Point dragoffset;
		private bool dragging = false;

		public EcologyItem()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(basecomponents != null)
				{
					basecomponents.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.basecomponents = new System.ComponentModel.Container();
			this.pnlMain = new System.Windows.Forms.Panel();
			this.pnlTitlebar = new System.Windows.Forms.Panel();
			this.pbIcon = new System.Windows.Forms.PictureBox();
			this.lblCaption = new System.Windows.Forms.Label();
			this.btnHide = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.basecomponents);
			this.pnlMain.SuspendLayout();
			this.pnlTitlebar.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlMain
			// 
			this.pnlMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlMain.Controls.Add(this.pnlTitlebar);
			this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlMain.Location = new System.Drawing.Point(0, 0);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(152, 64);
			// 
			// pnlTitlebar
			// 
			this.pnlTitlebar.BackColor = System.Drawing.SystemColors.InactiveCaption;
			this.pnlTitlebar.Controls.Add(this.btnClose);
			this.pnlTitlebar.Controls.Add(this.btnHide);
			this.pnlTitlebar.Controls.Add(this.pbIcon);
			this.pnlTitlebar.Controls.Add(this.lblCaption);
			this.pnlTitlebar.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlTitlebar.Location = new System.Drawing.Point(0, 0);
			this.pnlTitlebar.Name = "pnlTitlebar";
			this.pnlTitlebar.Size = new System.Drawing.Size(150, 24);
			this.pnlTitlebar.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Titlebar_MouseDown);
			this.pnlTitlebar.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Titlebar_MouseMove);
			this.pnlTitlebar.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Titlebar_MouseUp);
			// 
			// pbIcon
			// 
			this.pbIcon.Location = new System.Drawing.Point(3, 4);
			this.pbIcon.Name = "pbIcon";
			this.pbIcon.Size = new System.Drawing.Size(16, 16);
			this.pbIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbIcon.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Titlebar_MouseDown);
			this.pbIcon.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Titlebar_MouseMove);
			this.pbIcon.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Titlebar_MouseUp);
			// 
			// lblCaption
			// 
			this.lblCaption.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lblCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblCaption.ForeColor = System.Drawing.SystemColors.InactiveCaptionText;
			this.lblCaption.Location = new System.Drawing.Point(22, 0);
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size(128, 24);
			this.lblCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblCaption.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Titlebar_MouseDown);
			this.lblCaption.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Titlebar_MouseMove);
			this.lblCaption.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Titlebar_MouseUp);
			// 
			// btnHide
			// 
			this.btnHide.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnHide.BackColor = System.Drawing.SystemColors.Control;
			this.btnHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.btnHide.Location = new System.Drawing.Point(117, 4);
			this.btnHide.Name = "btnHide";
			this.btnHide.Size = new System.Drawing.Size(14, 14);
			this.btnHide.Text = "-";
			this.btnHide.Click += new System.EventHandler(this.btnHide_Click);
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.BackColor = System.Drawing.SystemColors.Control;
			this.btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.btnClose.Location = new System.Drawing.Point(133, 4);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(14, 14);
			this.btnClose.Text = "x";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// EcologyItem
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.pnlMain);
			this.Name = "EcologyItem";
			this.Size = new System.Drawing.Size(152, 64);
			this.pnlTitlebar.ResumeLayout(false);
			this.pnlMain.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Public Bindings
		public Guid ItemID
		{
			get { return itemid; }
		}

		public IEcology Ecology
		{
			get { return ecology; }
			set { ecology = value; }
		}

		public HookList Hooks
		{
			get { return hooks; }
		}

		public SocketList Sockets
		{
			get { return sockets; }
		}

		ArrayList IEcologyItem.Hooks
		{
			get { return hooks; }
		}

		ArrayList IEcologyItem.Sockets
		{
			get { return sockets; }
		}

		public Image Icon
		{
			get { return pbIcon.Image; }
			set { pbIcon.Image = value; }
		}

		public string Caption
		{
			get { return lblCaption.Text; }
			set { lblCaption.Text = value; }
		}

		/// <summary>
		/// False while what the item stands for is gone; the caption is then greyed.
		/// </summary>
		public bool IsActive
		{
			get { return isactive; }
			set
			{
				isactive = value;
				UpdateTitlebar();
			}
		}

		/// <summary>
		/// Collapses the item to its title bar, or restores its height.
		/// </summary>
		public bool IsMinimized
		{
			get { return minimized; }
			set
			{
				if(minimized == value)
					return;

				minimized = value;
				if(minimized)
				{
					restoreheight = Height;
					Height = pnlTitlebar.Height + 2;
					btnHide.Text = "^";
				}
				else
				{
					Height = restoreheight;
					btnHide.Text = "-";
				}
				CalculateConnectorBounds();
			}
		}
		#endregion

		#region Hooks and Sockets
		protected void AddHook(ItemHook hook, int top)
		{
			hook.ParentItem = this;
			hook.Top = top;
			hooks.Add(hook);
		}

		protected void AddSocket(ItemSocket socket, int top, ItemHook through)
		{
			socket.ParentItem = this;
			socket.Top = top;
			socket.Through = through;
			sockets.Add(socket);
			socket.Notified += new SocketUpdateHandler(Socket_NotifyUpdate);
		}

		/// <summary>
		/// Receives the data arriving at each socket; index is the socket's position in Sockets.
		/// </summary>
		protected virtual void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
		{
		}

		private void CalculateConnectorBounds()
		{
			foreach(ItemHook h in hooks)
				h.CalculateBounds();
			foreach(ItemSocket s in sockets)
				s.CalculateBounds();
			if(Parent != null)
				Parent.Invalidate();
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			CalculateConnectorBounds();
			base.OnLocationChanged(e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			CalculateConnectorBounds();
			base.OnSizeChanged(e);
		}
		#endregion

		#region Closing and selection
		/// <summary>
		/// Raises Closed, takes the item out of its ecology and disposes it.
		/// </summary>
		internal void CloseItem()
		{
			if(Closed != null)
				Closed(this, new EventArgs());
			if(ecology != null)
				ecology.RemoveItem(this);
			Dispose();
		}

		/// <summary>
		/// Shows whether the item is selected in its ecology, and greys the caption while inactive.
		/// </summary>
		internal void UpdateTitlebar()
		{
			bool selected = (ecology != null && ecology.SelectedItem == this);
			pnlTitlebar.BackColor = selected ? SystemColors.ActiveCaption : SystemColors.InactiveCaption;
			if(!isactive)
				lblCaption.ForeColor = SystemColors.GrayText;
			else
				lblCaption.ForeColor = selected ? SystemColors.ActiveCaptionText : SystemColors.InactiveCaptionText;
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			CloseItem();
		}

		private void btnHide_Click(object sender, EventArgs e)
		{
			IsMinimized = !IsMinimized;
		}

		private void Titlebar_MouseDown(object sender, MouseEventArgs e)
		{
			if(e.Button != MouseButtons.Left)
				return;

			BringToFront();
			if(ecology != null)
				ecology.SelectedItem = this;
			if(Parent != null)
				Parent.Focus();
			dragoffset = PointToClient(Control.MousePosition);
			dragging = true;
		}

		private void Titlebar_MouseMove(object sender, MouseEventArgs e)
		{
			if(!dragging || e.Button != MouseButtons.Left || Parent == null)
				return;

			Point p = Parent.PointToClient(Control.MousePosition);
			Location = new Point(p.X - dragoffset.X, p.Y - dragoffset.Y);
		}

		private void Titlebar_MouseUp(object sender, MouseEventArgs e)
		{
			dragging = false;
		}
		#endregion

		#region XML
		/// <summary>
		/// Returns an "item" element holding the type, id, position and minimized state; items
		/// append their own attributes to it.
		/// </summary>
		public virtual XmlElement ToXML(XmlDocument xDoc)
		{
			XmlElement xThis = xDoc.CreateElement(String.Empty, "item", String.Empty);
			xThis.SetAttribute("type", GetType().FullName);
			xThis.SetAttribute("itemid", itemid.ToString());
			xThis.SetAttribute("left", Left.ToString());
			xThis.SetAttribute("top", Top.ToString());
			xThis.SetAttribute("minimized", minimized.ToString());
			return xThis;
		}

		/// <summary>
		/// Restores the id, position and minimized state from an "item" element.
		/// </summary>
		public virtual void FromXML(XmlNode xNode)
		{
			if(xNode.Attributes["itemid"] != null)
				itemid = new Guid(xNode.Attributes["itemid"].InnerText);
			if(xNode.Attributes["left"] != null && xNode.Attributes["top"] != null)
				Location = new Point(int.Parse(xNode.Attributes["left"].InnerText), int.Parse(xNode.Attributes["top"].InnerText));
			if(xNode.Attributes["minimized"] != null)
				IsMinimized = bool.Parse(xNode.Attributes["minimized"].InnerText);
		}
		#endregion
	}
}
