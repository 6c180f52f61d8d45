using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using CambienceAssembly;

namespace CambienceEcology
{
	/// <summary>
	/// One ecology: a canvas holding items as child controls, painting their connectors and the
	/// connections between them, and reading and writing itself as XML.
	/// </summary>
	public class CustomEcology : System.Windows.Forms.UserControl, IEcology
	{
		/// <summary>
		/// The program's version, written into saved ecologies.
		/// </summary>
		public static string productversion = "";
		private static int untitledcount = 0;

		public event EventHandler Modified;
		public event FileEventHandler EcologySaved;

		private ArrayList alItems = new ArrayList();
		private ArrayList alConnections = new ArrayList();
		private string untitledname;
		private FileInfo file = null;
		private bool modified = false;
		private IEcologyItem selecteditem = null;
		private ItemConnection selectedconnection = null;
		/// <summary>
		/// A connection with one end set, whose loose end follows the mouse.
		/// </summary>
		private ItemConnection newconnection = null;
		private Point clientmouse;

		private Color shadowcolor = Color.FromArgb(96, 0, 0, 0);
		private int shadowlength = 4;
		private Color activecolor = Color.Orange;
		private Color inactivecolor = Color.SteelBlue;
		private Color connectioncolor = Color.Black;
		private Color flashcolor = Color.Yellow;
		private Color lowcolor = Color.Blue;
		private Color highcolor = Color.Red;

		public CustomEcology()
		{
			untitledname = "Untitled" + (++untitledcount);
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw, true);
			this.AllowDrop = true;
			this.AutoScroll = true;
			this.BackColor = SystemColors.AppWorkspace;
		}

		#region Public Bindings
		/// <summary>
		/// The tab text: the file name or an untitled name, marked with "*" while modified.
		/// </summary>
		public string DisplayName
		{
			get { return (file != null ? file.Name : untitledname) + (modified ? "*" : ""); }
		}

		public FileInfo File
		{
			get { return file; }
		}

		public bool IsModified
		{
			get { return modified; }
		}

		/// <summary>
		/// The live item list; lock it while enumerating.
		/// </summary>
		public ArrayList Items
		{
			get { return alItems; }
		}

		public int ItemCount
		{
			get { return alItems.Count; }
		}

		public IEcologyItem SelectedItem
		{
			get { return selecteditem; }
			set
			{
				IEcologyItem old = selecteditem;
				selecteditem = value;
				if(value != null)
					selectedconnection = null;
				if(old is EcologyItem)
					((EcologyItem)old).UpdateTitlebar();
				if(value is EcologyItem)
					((EcologyItem)value).UpdateTitlebar();
				Repaint();
			}
		}

		public ItemConnection SelectedConnection
		{
			get { return selectedconnection; }
			set
			{
				selectedconnection = value;
				if(value != null)
					SelectedItem = null;
				Repaint();
			}
		}

		public Point ClientMouse
		{
			get { return clientmouse; }
		}

		public Point ScrollOffset
		{
			get { return AutoScrollPosition; }
		}

		public ICollection Connections
		{
			get { return alConnections; }
		}
		#endregion

		#region Appearance
		public Color ShadowColor
		{
			get { return shadowcolor; }
			set { shadowcolor = value; }
		}

		public int ShadowLength
		{
			get { return shadowlength; }
			set { shadowlength = value; }
		}

		public Color ActiveColor
		{
			get { return activecolor; }
			set { activecolor = value; }
		}

		public Color InactiveColor
		{
			get { return inactivecolor; }
			set { inactivecolor = value; }
		}

		public Color ConnectionColor
		{
			get { return connectioncolor; }
			set { connectioncolor = value; }
		}

		public Color FlashColor
		{
			get { return flashcolor; }
			set { flashcolor = value; }
		}

		public Color LowColor
		{
			get { return lowcolor; }
			set { lowcolor = value; }
		}

		public Color HighColor
		{
			get { return highcolor; }
			set { highcolor = value; }
		}
		#endregion

		#region Items and Connections
		public void AddItem(IEcologyItem ei)
		{
			ei.Ecology = this;
			lock(alItems)
				alItems.Add(ei);
			Control c = (Control)ei;
			Controls.Add(c);
			c.BringToFront();
			c.LocationChanged += new EventHandler(Item_Changed);
			foreach(ItemHook h in ei.Hooks)
				h.CalculateBounds();
			foreach(ItemSocket s in ei.Sockets)
				s.CalculateBounds();
			SetModified();
		}

		/// <summary>
		/// Removes the connections on the item's hooks and sockets, then the item.
		/// </summary>
		public void RemoveItem(IEcologyItem ei)
		{
			if(newconnection != null)
				Cancel();
			foreach(ItemHook h in ei.Hooks)
				h.RemoveAllConnections();
			foreach(ItemSocket s in ei.Sockets)
				if(s.Connection != null)
					s.Connection.Dispose();

			if(selecteditem == ei)
				SelectedItem = null;
			lock(alItems)
				alItems.Remove(ei);
			Control c = (Control)ei;
			c.LocationChanged -= new EventHandler(Item_Changed);
			Controls.Remove(c);
			SetModified();
		}

		public void AddConnection(ItemConnection ic)
		{
			ic.Ecology = this;
			lock(alConnections)
				if(!alConnections.Contains(ic))
					alConnections.Add(ic);
			SetModified();
		}

		/// <summary>
		/// Removes and disposes a connection; ItemConnection.Dispose calls back in here.
		/// </summary>
		public void RemoveConnection(ItemConnection ic)
		{
			bool removed;
			lock(alConnections)
			{
				removed = alConnections.Contains(ic);
				alConnections.Remove(ic);
			}
			if(selectedconnection == ic)
				selectedconnection = null;
			ic.Dispose();
			if(removed)
				SetModified();
			else
				Repaint();
		}

		/// <summary>
		/// Removes the selected connection, or else closes the selected item.
		/// </summary>
		public void Delete()
		{
			if(selectedconnection != null)
			{
				ItemConnection ic = selectedconnection;
				selectedconnection = null;
				ic.Dispose();
			}
			else if(selecteditem != null)
			{
				CloseItem(selecteditem);
			}
		}

		/// <summary>
		/// Drops a half-drawn connection and clears the selection.
		/// </summary>
		public void Cancel()
		{
			if(newconnection != null)
			{
				ItemConnection ic = newconnection;
				newconnection = null;
				ic.Dispose();
			}
			SelectedConnection = null;
			SelectedItem = null;
		}

		public void ClearEcology()
		{
			Cancel();
			ArrayList conns;
			lock(alConnections)
				conns = new ArrayList(alConnections);
			foreach(ItemConnection ic in conns)
				ic.Dispose();
			ArrayList items;
			lock(alItems)
				items = new ArrayList(alItems);
			foreach(IEcologyItem ei in items)
				CloseItem(ei);
		}

		private void CloseItem(IEcologyItem ei)
		{
			if(ei is EcologyItem)
			{
				((EcologyItem)ei).CloseItem();
			}
			else
			{
				RemoveItem(ei);
				ei.Dispose();
			}
		}

		private void Item_Changed(object sender, EventArgs e)
		{
			SetModified();
		}

		private void SetModified()
		{
			modified = true;
			if(InvokeRequired)
			{
				if(IsHandleCreated)
					BeginInvoke(new MethodInvoker(RaiseModified));
			}
			else
			{
				RaiseModified();
			}
		}

		private void RaiseModified()
		{
			Invalidate();
			if(Modified != null)
				Modified(this, new EventArgs());
		}

		private void Repaint()
		{
			if(!InvokeRequired)
				Invalidate();
			else if(IsHandleCreated)
				BeginInvoke(new MethodInvoker(Invalidate));
		}

		/// <summary>
		/// Called by the task thread: repaints so connector flashes fade and connections show
		/// their values.
		/// </summary>
		public void Update(float fElapsed)
		{
			Repaint();
		}
		#endregion

		#region Painting
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			lock(alConnections)
				foreach(ItemConnection ic in alConnections)
					ic.Draw(g);
			if(newconnection != null)
				newconnection.Draw(g);

			lock(alItems)
				foreach(IEcologyItem ei in alItems)
				{
					foreach(ItemHook h in ei.Hooks)
						h.Draw(g);
					foreach(ItemSocket s in ei.Sockets)
						s.Draw(g);
				}
		}
		#endregion

		#region Mouse
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			clientmouse = new Point(e.X, e.Y);
			if(newconnection != null)
				foreach(IConnector c in AllConnectors())
					c.HandleConnection(clientmouse, newconnection);
			Invalidate();
		}

		/// <summary>
		/// A click on a hook or socket starts a connection or, with one already started, finishes
		/// it on an accepting connector; a click on a connection selects it.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			Point pt = new Point(e.X, e.Y);
			clientmouse = pt;

			if(newconnection != null)
			{
				foreach(IConnector c in AllConnectors())
				{
					if(c.HandleConnection(pt, newconnection))
					{
						ItemConnection ic = newconnection;
						newconnection = null;
						if(c is ItemHook)
							ic.Hook = (ItemHook)c;
						else
							ic.Socket = (ItemSocket)c;
						AddConnection(ic);
						return;
					}
				}
				Cancel();
				return;
			}

			foreach(IConnector c in AllConnectors())
			{
				if(c.HandleClick(pt, e.Button))
				{
					if(c is ItemHook && c.CanConnect)
					{
						newconnection = new ItemConnection();
						newconnection.Ecology = this;
						newconnection.Hook = (ItemHook)c;
					}
					else if(c is ItemSocket && c.CanConnect)
					{
						newconnection = new ItemConnection();
						newconnection.Ecology = this;
						newconnection.Socket = (ItemSocket)c;
					}
					else if(c is ItemSocket)
					{
						SelectedConnection = ((ItemSocket)c).Connection;
					}
					Invalidate();
					return;
				}
			}

			lock(alConnections)
				foreach(ItemConnection ic in alConnections)
					if(ic.HitTest(pt))
					{
						SelectedConnection = ic;
						return;
					}

			SelectedConnection = null;
			SelectedItem = null;
		}

		private ArrayList AllConnectors()
		{
			ArrayList all = new ArrayList();
			lock(alItems)
				foreach(IEcologyItem ei in alItems)
				{
					all.AddRange(ei.Hooks);
					all.AddRange(ei.Sockets);
				}
			return all;
		}
		#endregion

		#region Drag and Drop
		protected override void OnDragEnter(DragEventArgs e)
		{
			base.OnDragEnter(e);
			SetDragEffect(e);
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);
			SetDragEffect(e);
		}

		/// <summary>
		/// Items come with Copy or Move; other data such as files is offered to the modules on
		/// the drop.
		/// </summary>
		private void SetDragEffect(DragEventArgs e)
		{
			if(e.Data.GetDataPresent("EcologyItem"))
				e.Effect = e.AllowedEffect & (DragDropEffects.Copy | DragDropEffects.Move);
			else
				e.Effect = e.AllowedEffect & DragDropEffects.Copy;
		}

		/// <summary>
		/// Adds the dropped item where it was dropped. Other data goes to the modules, which
		/// return items for what they handle. With Shift held the alternative item is taken.
		/// </summary>
		protected override void OnDragDrop(DragEventArgs e)
		{
			base.OnDragDrop(e);
			// Shift picks the alternative item; Mono's drag leaves KeyState 0, so the keyboard is asked too.
			bool alternative = (e.KeyState & 4) != 0 || (Control.ModifierKeys & Keys.Shift) != 0;
			IEcologyItem ei = null;
			if(e.Data.GetDataPresent("EcologyItem"))
			{
				if(alternative && e.Data.GetDataPresent("EcologyItem2"))
					ei = e.Data.GetData("EcologyItem2") as IEcologyItem;
				else
					ei = e.Data.GetData("EcologyItem") as IEcologyItem;
			}
			else
			{
				foreach(ICambienceModule m in CambienceAssemblyLoader.Instance.Modules)
				{
					object[] result = m.HandleEcologyDrop(e.Data);
					if(result == null)
						continue;
					if(alternative && result.Length > 1 && result[1] != null)
						ei = result[1] as IEcologyItem;
					else
						ei = result[0] as IEcologyItem;
					if(ei != null)
						break;
				}
			}

			if(ei == null)
				return;
			ei.Location = PointToClient(new Point(e.X, e.Y));
			AddItem(ei);
		}
		#endregion

		#region XML
		public void SaveEcology(string filename)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement(String.Empty, "ecology", String.Empty);
			root.SetAttribute("version", productversion);
			doc.AppendChild(root);
			lock(alItems)
				foreach(IEcologyItem ei in alItems)
					root.AppendChild(ei.ToXML(doc));
			lock(alConnections)
				foreach(ItemConnection ic in alConnections)
					if(ic.IsConnected)
						root.AppendChild(ic.ToXML(doc));

			FileInfo fi = new FileInfo(filename);
			Directory.CreateDirectory(fi.DirectoryName);
			doc.Save(fi.FullName);
			file = fi;
			modified = false;
			if(EcologySaved != null)
				EcologySaved(fi.FullName);
		}

		/// <summary>
		/// Loads an ecology file; false when it cannot be read.
		/// </summary>
		public bool LoadEcology(string filename)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(filename);
				FromXML(doc);
				file = new FileInfo(filename);
				modified = false;
				return true;
			}
			catch(Exception ex)
			{
				SystemUtilities.EventLogger.Log("Loading ecology " + filename + " failed: " + ex.Message);
				ClearEcology();
				return false;
			}
		}

		/// <summary>
		/// Rebuilds the items of an ecology document with the item factory, then their
		/// connections. Items of unknown types are skipped with their connections.
		/// </summary>
		public void FromXML(XmlNode xNode)
		{
			XmlNode root = (xNode is XmlDocument) ? ((XmlDocument)xNode).DocumentElement : xNode;
			Hashtable ids = new Hashtable();

			foreach(XmlNode n in root.ChildNodes)
			{
				if(n.Name != "item" || n.Attributes["type"] == null)
					continue;
				IEcologyItem ei = EcologyItemFactory.Instance.CreateItem(n.Attributes["type"].InnerText);
				if(ei == null)
				{
					SystemUtilities.EventLogger.Log("Unknown ecology item: " + n.Attributes["type"].InnerText);
					continue;
				}
				AddItem(ei);
				ei.FromXML(n);
				ids[ei.ItemID.ToString()] = ei;
			}

			foreach(XmlNode n in root.ChildNodes)
			{
				if(n.Name != "connection")
					continue;
				IEcologyItem hookitem = (IEcologyItem)ids[n.Attributes["hookitem"].InnerText];
				IEcologyItem socketitem = (IEcologyItem)ids[n.Attributes["socketitem"].InnerText];
				int hookindex = int.Parse(n.Attributes["hookindex"].InnerText);
				int socketindex = int.Parse(n.Attributes["socketindex"].InnerText);
				if(hookitem == null || socketitem == null || hookindex >= hookitem.Hooks.Count || socketindex >= socketitem.Sockets.Count)
					continue;
				AddConnection(new ItemConnection((ItemHook)hookitem.Hooks[hookindex], (ItemSocket)socketitem.Sockets[socketindex]));
			}
			modified = false;
		}
		#endregion
	}
}
