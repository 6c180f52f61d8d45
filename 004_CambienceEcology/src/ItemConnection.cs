using System;
using System.Xml;
using System.Drawing;

namespace CambienceEcology
{
	public partial class ItemConnection : IDisposable
	{
		#region Public Bindings
		public IEcology Ecology
		{
			get { return parenteco; }
			set { parenteco = value; }
		}

		public ItemHook Hook
		{
			get { return hook; }
			set
			{
				// Remove the current hook from clicks, and parent connection
				if(hook != null)
				{
					// Unhooks the old hook's notify wiring before the field changes, since
					// DisconnectEnds reads the current Hook and Socket.
					DisconnectEnds();
				}

				// Assign the given hook to the connection
				hook = value;
				if(hook != null)
				{
					// Set Ecology if we have a hook
					if(parenteco == null)
						parenteco = hook.ParentItem.Ecology;
					
					// Add connection to hook
					if(!hook.HasConnection(this))
						hook.AddConnection(this);

					// Assign lastvalue based on new hook
					lastvalue = hook.LastValue;

					// Add click and parent connection to hook
					ConnectEnds();
				}
			}
		}

		public ItemSocket Socket
		{
			get { return socket; }
			set
			{
				// Remove the current socket
				if(socket != null)
				{
					Console.WriteLine("Disconnecting ends.");
					DisconnectEnds();
				}

				// Assign the given socket to the connection
				socket = value;
				if(socket != null)
				{
					// Set Ecology if not yet set
					if(parenteco == null)
						parenteco = socket.ParentItem.Ecology;

					// Add connection to socket
					if(socket.Connection == null)
						socket.Connection = this;

					// Add click and parent connection to socket
					ConnectEnds();
				}
			}
		}

		public bool IsConnected
		{
			get
			{
				return (hook != null && socket != null);
			}
		}

		public bool Selected
		{
			get
			{
				if(parenteco == null)
					return false;
				
				return (parenteco.SelectedConnection == this);
			}
		}

		public ScaledValue LastData
		{
			get { return lastvalue; }
			set { lastvalue = value; }
		}

		/// <summary>
		/// Wires the hook to the socket only once both ends are set, so it runs from whichever
		/// setter completes the pair.
		/// </summary>
		private void ConnectEnds()
		{
			if(Hook != null && Socket != null)
			{
				// Subscribing the socket's handler to the hook is what carries values along the
				// connection; Prime then pushes the current LastData so the socket starts with a
				// value.
				Hook.Notify += new HookUpdateHandler(Socket.Socket_NotifyUpdate);
				Socket.Prime();
			}
		}

		private void DisconnectEnds()
		{
			if(Hook != null && Socket != null)
			{
				// Removing a new delegate instance works because delegate equality compares target
				// and method, so this unhooks the handler ConnectEnds added.
				Hook.Notify -= new HookUpdateHandler(Socket.Socket_NotifyUpdate);
			}
		}
		#endregion //Public Bindings
		#region Click Handling
		internal bool HitTest(Point click)
		{
			// Only the segment between p[2] and p[3] is tested, not the whole polyline.
			return (Intersects(p[2], p[3], click));
		}

		/// <summary>
		/// Treats the click as a hit when its perpendicular distance to the line through start and
		/// end is within selectdist and it lies in the segment's box grown by 5 pixels on each
		/// side.
		/// </summary>
		private bool Intersects(Point start, Point end, Point click)
		{
			// build a region using the min/max of the passed points with a 5 pixel buffer
			Rectangle r = new Rectangle(Math.Min(start.X, end.X), 
										Math.Min(start.Y, end.Y),
										Math.Abs(end.X - start.X),
										Math.Abs(end.Y - start.Y));
			r.Inflate(5, 5);

			// calculate the slope and y-intercept, and the normal value
			double slope = (double)(start.Y - end.Y) / (double)(start.X - end.X);
			double slopeo;
			if(slope != 0)
				slopeo = -1/slope;
			else
				slopeo = 0;
			double yint = start.Y - slope * start.X;
			double yinto = click.Y - slopeo * click.X;

			// where do the two lines intersect (the normal of a horizontal segment is vertical,
			// and that of a vertical segment horizontal)
			Point inter = new Point((int)(-(yint - yinto)/(slope - slopeo)),0);
			inter.Y = (int)(yint + slope * inter.X);
			if(start.X == end.X)
				inter = new Point(start.X, click.Y);
			else if(start.Y == end.Y)
				inter = new Point(click.X, start.Y);

			// calculate the distance of the intersection and click
			double dist = Math.Sqrt(Math.Pow(click.X - inter.X,2) + Math.Pow(click.Y - inter.Y,2));

			// check internal distance and bounds
			if(dist <= selectdist && r.Contains(click))
				return true;

			// if not, we're out
			return false;
		}
		#endregion //Click Handling
		#region Drawing
		/// <summary>
		/// Draw this connection in the given Ecology.
		/// </summary>
		/// <param name="g">The Graphics device on which to draw.</param>
		public void Draw(Graphics g)
		{
			// sort out Null connections
			if(parenteco == null || (hook == null && socket == null))
				return;

			// get points based on Hook and Socket
			Point h;
			if(hook != null)
				h = new Point(hook.Bounds.Left + hook.Bounds.Width / 2, hook.Bounds.Top + hook.Bounds.Height /2);
			else
				h = parenteco.ClientMouse;

			Point s;
			if(socket != null)
				s = new Point(socket.Bounds.Left + socket.Bounds.Width / 2, socket.Bounds.Top + socket.Bounds.Height /2);
			else
				s = parenteco.ClientMouse;

			// setup shadow Pen
			int offset = parenteco.ShadowLength / 2;
			Pen p = new Pen(parenteco.ShadowColor, 2);

			// update points
			if(!h.Equals(this.p[0]) || !s.Equals(this.p[3]))
				LayoutPoints(h, s);

			// setup main Pen
			Pen c;
			// Selection colour takes priority over the value tint, and the value tint over the
			// plain connection colour.
			if(Selected)
				c = new Pen(parenteco.ActiveColor, 2);
			else if(lastvalue != null)
				c = new Pen(GameUtilities.GameUtilities.BlendColor(parenteco.LowColor, parenteco.HighColor, lastvalue.Rescale(0.0, 1.0)), 2);
			else
				c = new Pen(parenteco.ConnectionColor, 2);

			// draw shadow
			g.DrawEllipse(p, h.X - 7 + offset, h.Y - 7 + offset , 15, 15);
			g.FillEllipse(new SolidBrush(p.Color), s.X - 4 + offset, s.Y - 4 + offset , 9, 9);
			for(int i = 0; i < this.p.Length - 1; i++)
				g.DrawLine(p, this.p[i].X + offset , this.p[i].Y + offset , this.p[i+1].X + offset , this.p[i+1].Y + offset);

			// draw item
			g.DrawEllipse(c, h.X - 7, h.Y - 7, 15, 15);
			g.FillEllipse(new SolidBrush(c.Color), s.X - 4, s.Y - 4, 9, 9);
			for(int i = 0; i < this.p.Length - 1; i++)
				g.DrawLine(c, this.p[i].X, this.p[i].Y, this.p[i+1].X, this.p[i+1].Y);
		}

		/// <summary>
		/// Draw this connection in the given Surface
		/// </summary>
		/// <param name="surf">The Microsoft.DirectX.DirectDraw.Surface on which to draw.</param>
		public void Draw(Microsoft.DirectX.DirectDraw.Surface surf)
		{
			// sort out Null connections
			if(parenteco == null || (hook == null && socket == null))
				return;

			// get points based on Hook and Socket
			Point h;
			if(hook != null)
				h = new Point(hook.Bounds.Left + hook.Bounds.Width / 2, hook.Bounds.Top + hook.Bounds.Height /2);
			else
				h = parenteco.ClientMouse;

			Point s;
			if(socket != null)
				s = new Point(socket.Bounds.Left + socket.Bounds.Width / 2, socket.Bounds.Top + socket.Bounds.Height /2);
			else
				s = parenteco.ClientMouse;

			// setup shadow Pen
			int offset = parenteco.ShadowLength / 2;
			Pen p = new Pen(parenteco.ShadowColor, 2);

			// update points
			if(!h.Equals(this.p[0]) || !s.Equals(this.p[3]))
				LayoutPoints(h, s);

			// setup main Pen
			Pen c;
			if(Selected)
				c = new Pen(parenteco.ActiveColor, 2);
			else if(lastvalue != null)
				c = new Pen(GameUtilities.GameUtilities.BlendColor(parenteco.LowColor, parenteco.HighColor, lastvalue.Rescale(0.0, 1.0)), 2);
			else
				c = new Pen(parenteco.ConnectionColor, 2);

			// draw
			surf.ForeColor = p.Color;
			surf.DrawWidth = (int)p.Width;
			surf.FillColor = Color.Empty;
			surf.FillStyle = 1;
			surf.DrawCircle(h.X + offset, h.Y + offset , 8);
			surf.FillColor = p.Color;
			surf.DrawCircle(s.X + offset, s.Y + offset , 5);
			for(int i = 0; i < this.p.Length - 1; i++)
				surf.DrawLine(this.p[i].X + offset , this.p[i].Y + offset , this.p[i+1].X + offset , this.p[i+1].Y + offset);

			// draw item
			surf.ForeColor = c.Color;
			surf.DrawWidth = (int)c.Width;
			surf.FillColor = Color.Empty;
			surf.FillStyle = 1;
			surf.DrawCircle(h.X, h.Y, 8);
			surf.FillColor = c.Color;
			surf.DrawCircle(s.X, s.Y, 5);
			for(int i = 0; i < this.p.Length - 1; i++)
				surf.DrawLine(this.p[i].X, this.p[i].Y, this.p[i+1].X, this.p[i+1].Y);
		}
		#endregion //Drawing
		#region IDisposable Members
		public void Dispose()
		{
			// The disposing flag stops re-entry: hook.RemoveConnection and
			// parenteco.RemoveConnection can call back into Dispose.
			if(disposing)
				return;

			disposing = true;
			// Unhooks notify while both ends are still assigned, since DisconnectEnds needs Hook
			// and Socket.
			DisconnectEnds();

			if(hook != null)
				hook.RemoveConnection(this);
			if(socket != null)
				socket.Connection = null;
			hook = null;
			socket = null;

			if(parenteco != null)
			{
				parenteco.RemoveConnection(this);
				parenteco = null;
			}
		}
		#endregion
		#region Ctor, Dtor
		public ItemConnection()
		{
		}

		/// <summary>
		/// Socket is set after Hook, so ConnectEnds runs from the Socket setter once both ends are
		/// present.
		/// </summary>
		public ItemConnection(ItemHook newhook, ItemSocket newsocket)
		{
			Hook = newhook;
			Socket = newsocket;
		}
		#endregion //Ctor, Dtor
		#region XML
		/// <summary>
		/// Writes each end as its parent's ItemID plus its index in that parent's Hooks or Sockets
		/// list; both Hook and Socket must be set.
		/// </summary>
		public virtual XmlElement ToXML(XmlDocument xDoc)
		{
			XmlElement xTag = xDoc.CreateElement(String.Empty, "connection", String.Empty);
			XmlAttribute xConnAtt = null;
				
			xConnAtt = xDoc.CreateAttribute(String.Empty, "hookitem", String.Empty);
			xConnAtt.InnerText = Hook.ParentItem.ItemID.ToString();
			xTag.Attributes.Append(xConnAtt);

			xConnAtt = xDoc.CreateAttribute(String.Empty, "hookindex", String.Empty);
			xConnAtt.InnerText = Hook.ParentItem.Hooks.IndexOf(Hook).ToString();
			xTag.Attributes.Append(xConnAtt);

			xConnAtt = xDoc.CreateAttribute(String.Empty, "socketitem", String.Empty);
			xConnAtt.InnerText = Socket.ParentItem.ItemID.ToString();
			xTag.Attributes.Append(xConnAtt);

			xConnAtt = xDoc.CreateAttribute(String.Empty, "socketindex", String.Empty);
			xConnAtt.InnerText = Socket.ParentItem.Sockets.IndexOf(Socket).ToString();
			xTag.Attributes.Append(xConnAtt);
			
			return xTag;
		}
		#endregion //XML
		#region Private Members
		private const int outlength = 25;
		private const double selectdist = 5.0;

		private IEcology parenteco;
		private ItemHook hook = null;
		private ItemSocket socket = null;
		private bool disposing = false;
		/// <summary>
		/// Holds six polyline points; index 0 is compared with the hook centre and index 3 with the
		/// socket centre.
		/// </summary>
		private Point[] p = new Point[] { new Point(0,0), new Point(0,0), new Point(0,0), new Point(0,0), new Point(0,0), new Point(0,0) };
		private ScaledValue lastvalue = null;
		#endregion
	}
}
