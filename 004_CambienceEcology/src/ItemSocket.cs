using System;
using System.Drawing;
using System.Windows.Forms;

namespace CambienceEcology
{
	/// <summary>
	/// Summary description for ItemSocket.
	/// </summary>
	public partial class ItemSocket : IConnector
	{
		#region Delegates and Events
		public event SocketUpdateHandler Notified;
		public event EventHandler ConnectionChanged;
		private static long eventdecay = 10000000L;
		#endregion
		#region Public Bindings

		/// <summary>
		/// Gets or sets the IEcologyItem parent of this connector.
		/// </summary>
		public IEcologyItem ParentItem
		{
			get { return parentitem; }
			set { parentitem = value; }
		}
		/// <summary>
		/// Gets or sets the vertical position of this connector
		/// on the parent IEcologyItem.
		/// </summary>
		/// <remarks>
		/// This is a relative value (offset), using the location of
		/// the parent IEcologyItem as a base.
		/// </remarks>
		public int Top
		{
			get { return top; }
			set
			{
				top = value;
				CalculateBounds();
			}
		}
		/// <summary>
		/// Gets the current hit bounds of this IConnector within the Ecology.
		/// </summary>
		public Rectangle Bounds
		{
			get { return rBounds; }
		}

		/// <summary>
		/// Gets or sets the ItemConnection inhabiting this socket.
		/// </summary>
		public ItemConnection Connection
		{
			get { return connection; }
			set
			{
				// Changing the connection sets whether the socket accepts a new one and raises
				// ConnectionChanged; assigning the same value does nothing.
				if(connection != value)
				{
					connection = value;
					if(value != null)
						connaccept = false;
					else
						connaccept = true;

					if(ConnectionChanged != null)
						ConnectionChanged(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Indicates whether this connector is selected.
		/// </summary>
		public bool Selected
		{
			get
			{
				if(connection == null)
					return false;
				else
					return connection.Selected;
			}
		}

		/// <summary>
		/// Indicates whether this socket can accept a connection.
		/// </summary>
		public bool CanConnect
		{
			get { return (connection == null); }
		}

		public ItemHook Through
		{
			get { return thru; }
			set { thru = value; }
		}
		#endregion //Public Bindings
		#region Implementation
		internal void Prime()
		{
			// Sends the connection's current data to listeners as soon as both ends are linked.
			if(connection != null && connection.IsConnected && Notified != null)
				Notified(this, ParentItem.Sockets.IndexOf(this), connection.LastData);
		}

		/// <summary>
		/// Determines if a specified hit point selects this connector.
		/// </summary>
		/// <param name="hitpoint">The point being tested.</param>
		/// <returns>True if the hitpoint is within this connector.</returns>
		/// <remarks>
		/// This control handles left and right clicks.
		/// </remarks>
		public bool HandleClick(Point clickpoint, MouseButtons buttons)
		{
			if(rBounds.Contains(clickpoint))
			{
				// if clicked and minimized, restore
				if((buttons != 0) && parentitem.IsMinimized)
				{
					parentitem.IsMinimized = false;
					return false;
				}
				
				// left-click
				if(buttons == MouseButtons.Left)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Determines is a ItemConnection can be connected to this socket.
		/// </summary>
		/// <param name="hoverpoint">A hit point for the potential connection.</param>
		/// <returns>True if this Socket can accept this Connection.</returns>
		public bool HandleConnection(Point hoverpoint, ItemConnection conn)
		{
			if(rBounds.Contains(hoverpoint))
			{
				// Only a connection that has a hook and still lacks a socket can attach; same-item
				// and occupied sockets are refused.
				if(conn.Socket != null || conn.Hook == null)
					return false;
				if(conn.Hook.ParentItem == ParentItem)
					return false;
				if(connection != null)
					return false;

				connaccept = true;
			}
			else
			{
				connaccept = false;
			}
			return connaccept;
		}
		#endregion //Implementation
		#region Drawing
		/// <summary>
		/// Draws this Socket on the given graphics.
		/// </summary>
		/// <param name="g">A Graphics object on which to draw.</param>
		/// <remarks>
		/// This is a basic 'bread and butter' drawing method.  The positioning
		/// systems can be replaced through other drawing methods for greater control.
		/// </remarks>
		public void Draw(Graphics g)
		{
			// establish bounds
			Rectangle shadow = rBounds;
			shadow.Offset(parentitem.Ecology.ShadowLength / 2, parentitem.Ecology.ShadowLength / 2);

			// establish colors
			Color fill;
			double timesinceevent;
			if(Selected || (CanConnect && rBounds.Contains(ParentItem.Ecology.ClientMouse)))
			{
				fill = parentitem.Ecology.ActiveColor;
			}
			else if((timesinceevent = DateTime.Now.ToFileTimeUtc() - lastevent) < eventdecay)
			{
				fill = GameUtilities.GameUtilities.BlendColor(parentitem.Ecology.FlashColor, parentitem.Ecology.InactiveColor, timesinceevent/eventdecay);
			}
			else
			{
				fill = parentitem.Ecology.InactiveColor;
			}

			// draw
			g.DrawEllipse(new Pen(parentitem.Ecology.ShadowColor, 2), shadow);
			g.DrawEllipse(new Pen(fill, 2), rBounds);
		}

		/// <summary>
		/// Draws this Socket on the given surface.
		/// </summary>
		/// <param name="surf">A Surface on which to draw.</param>
		/// <remarks>
		/// This is a basic 'bread and butter' drawing method.  The positioning
		/// systems can be replaced through other drawing methods for greater control.
		/// </remarks>
		public void Draw(Microsoft.DirectX.DirectDraw.Surface surf)
		{
			// establish points
			Point inner = new Point(rBounds.Width / 2 + rBounds.Left, rBounds.Height / 2 + rBounds.Top);
			Point shadow = inner;
			shadow.Offset(parentitem.Ecology.ShadowLength / 2, parentitem.Ecology.ShadowLength / 2);
			// The socket ring radius is 2 pixels wider than half the bounds, while a hook uses 2.5
			// pixels narrower.
			int radius = (rBounds.Width + 4) / 2;

			// establish colors
			Color fill;
			double timesinceevent;
			if(Selected || (CanConnect && rBounds.Contains(ParentItem.Ecology.ClientMouse)))
			{
				fill = parentitem.Ecology.ActiveColor;
			}
			else if((timesinceevent = DateTime.Now.ToFileTimeUtc() - lastevent) < eventdecay)
			{
				fill = GameUtilities.GameUtilities.BlendColor(parentitem.Ecology.FlashColor, parentitem.Ecology.InactiveColor, timesinceevent/eventdecay);
			}
			else
			{
				fill = parentitem.Ecology.InactiveColor;
			}

			// draw
			surf.DrawWidth = 2;
			surf.ForeColor = parentitem.Ecology.ShadowColor;
			surf.FillColor = Color.Empty;
			surf.FillStyle = 1;
			surf.DrawCircle(shadow.X, shadow.Y, radius);
			surf.ForeColor = fill;
			surf.DrawCircle(inner.X, inner.Y, radius);
		}
		#endregion //Drawing
		#region Internal Implementation
		internal void Socket_NotifyUpdate(ItemHook sender, int index, ScaledValue newdata)
		{
			if(Connection == null)
				return;

			// Data whose source is the Through hook disposes this socket's connection instead of
			// passing the data on; the dispose is done under the ecology's Connections lock.
			if(thru != null && newdata.Source == thru)
			{
				lock(ParentItem.Ecology.Connections)
				{
					Connection.Dispose();
				}
				return;
			}

			// The value is stored on the connection before listeners are notified, so redraws and
			// Prime see the latest data.
			Connection.LastData = newdata;
			lastevent = DateTime.Now.ToFileTimeUtc();

			if(Notified != null)
				Notified(this, ParentItem.Sockets.IndexOf(this), newdata);
		}
		#endregion //Internal Implementation
		#region Private Members

		private Rectangle rBounds;
		private int top;
		private IEcologyItem parentitem;
		private ItemConnection connection;
		private bool connaccept;
		private ItemHook thru;
		private long lastevent;
		#endregion //Private Members
	}
}
