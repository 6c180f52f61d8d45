using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace CambienceEcology
{
	/// <summary>
	/// Summary description for ItemHook.
	/// </summary>
	public partial class ItemHook : IConnector
	{
		#region Delegates and Events
		public event HookUpdateHandler Notify;
		/// <summary>
		/// Flash duration in FILETIME units of 100 ns: 10,000,000 is one second.
		/// </summary>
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
		/// Gets an active ArrayList of all ItemConnections attached to this Hook.
		/// </summary>
		public ArrayList Connections
		{
			get { return alConnections; }
		}

		/// <summary>
		/// Gets an enumeration representing all connected Sockets to this Hook.
		/// </summary>
		public ArrayList Sockets
		{
			get
			{
				ArrayList conn = new ArrayList();
				foreach(ItemConnection ic in alConnections)
					if(ic.Socket != null)
						conn.Add(ic.Socket);
				return conn;
			}
		}

		/// <summary>
		/// Indicates whether this connector is selected.
		/// </summary>
		public bool Selected
		{
			get
			{
				if(alConnections.Count == 0)
					return false;

				bool b = false;
				foreach(ItemConnection ic in alConnections)
					b |= ic.Selected;
				return b;
			}
		}

		/// <summary>
		/// Indicates whether another connection can be added.
		/// </summary>
		public bool CanConnect
		{
			// Allows adding while the count is at most 16, so up to 17 connections can be
			// attached.
			get { return alConnections.Count <= 16; }
		}

		/// <summary>
		/// Retrieves the last ScaledValue that was sent along.
		/// </summary>
		public ScaledValue LastValue
		{
			get { return lastvalue; }
		}
		#endregion //Public Bindings
		#region Implementation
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
		/// Determines is a ItemConnection can be connected to this hook.
		/// </summary>
		/// <param name="hoverpoint">A hit point for the potential connection.</param>
		/// <param name="conn">An ItemConnection that needs a Socket.</param>
		/// <returns>True if this Hook can accept this Connection.</returns>
		public bool HandleConnection(Point hoverpoint, ItemConnection conn)
		{
			if(rBounds.Contains(hoverpoint))
			{
				// Only a connection that already has a socket and still lacks a hook can attach
				// here; connecting an item to itself is refused.
				if(conn.Hook != null || conn.Socket == null)
					return false;
				if(conn.Socket.ParentItem == ParentItem)
					return false;

				connaccept = true;
			}
			else
			{
				connaccept = false;
			}
			return connaccept;
		}

		/// <summary>
		/// Adds a connection to this hook.
		/// </summary>
		/// <param name="conn">The ItemConnection to add.</param>
		public void AddConnection(ItemConnection conn)
		{
			lock(alConnections)
			{
				if(!alConnections.Contains(conn))
					alConnections.Add(conn);
				connaccept = false;
			}
		}

		/// <summary>
		/// Removes a connection from this hook.
		/// </summary>
		/// <param name="conn">The ItemConnection to remove.</param>
		public void RemoveConnection(ItemConnection conn)
		{
			lock(alConnections)
			{
				// Dispose re-enters through RemoveConnection, but its disposing flag returns
				// early; the list entry is then removed here.
				conn.Dispose();
				alConnections.Remove(conn);
			}
		}

		/// <summary>
		/// Removes all connections from this hook.
		/// </summary>
		public void RemoveAllConnections()
		{
			lock(alConnections)
			{
				// Each removal shrinks the list, so taking index 0 until it is empty visits every
				// connection.
				while(alConnections.Count > 0)
					RemoveConnection((ItemConnection)alConnections[0]);
			}
		}

		/// <summary>
		/// Indicates is a specified connection is attached to this hook.
		/// </summary>
		/// <param name="conn">An ItemConnection to test.</param>
		/// <returns>True if the specified connection is attached to this hook.</returns>
		public bool HasConnection(ItemConnection conn)
		{
			return alConnections.Contains(conn);
		}

		/// <summary>
		/// Notifies connected sockets of changing data.
		/// </summary>
		/// <param name="newdata">An ScaledValue representing the updated data.</param>
		public void DoNotify(ScaledValue newdata)
		{
			if(newdata.Source == null)
				newdata.Source = this;
			
			// The flash timestamp updates even when the value is unchanged, so the hook flashes on
			// every notify.
			lastevent = DateTime.Now.ToFileTimeUtc();

			// Identical values are not passed on, which prevents repeated notifies to sockets.
			// lastvalue must be non-null before the first call.
			if(lastvalue.IsSameAs(newdata))
				return;
			else
				lastvalue = newdata;
			
			if(Notify != null)
				Notify(this, ParentItem.Hooks.IndexOf(this), newdata);
		}
		#endregion //Implementation
		#region Drawing
		/// <summary>
		/// Draws this Hook on the given graphics.
		/// </summary>
		/// <param name="g">A Graphics object on which to draw.</param>
		/// <remarks>
		/// This is a basic 'bread and butter' drawing method.  The positioning
		/// systems can be replaced through other drawing methods for greater control.
		/// </remarks>
		public void Draw(Graphics g)
		{
			// null out if we don't have a parent
			if(parentitem == null)
				return;

			// establish bounds
			Rectangle outer = rBounds;
			outer.Inflate(-3, -3);
			Rectangle shadow = outer;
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
			g.FillEllipse(new SolidBrush(parentitem.Ecology.ShadowColor), shadow);
			g.FillEllipse(new SolidBrush(fill), outer);
		}

		/// <summary>
		/// Draws this Hook on the given graphics.
		/// </summary>
		/// <param name="surf">A Surface on which to draw.</param>
		/// <remarks>
		/// This is a basic 'bread and butter' drawing method.  The positioning
		/// systems can be replaced through other drawing methods for greater control.
		/// </remarks>
		public void Draw(Microsoft.DirectX.DirectDraw.Surface surf)
		{
			// null out if we don't have a parent
			if(parentitem == null)
				return;

			// establish points
			Point inner = new Point(rBounds.Width / 2 + rBounds.Left, rBounds.Height / 2 + rBounds.Top);
			Point shadow = inner;
			shadow.Offset(parentitem.Ecology.ShadowLength / 2, parentitem.Ecology.ShadowLength / 2);
			int radius = (rBounds.Width - 5) / 2;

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
			surf.ForeColor = parentitem.Ecology.ShadowColor;
			surf.FillColor = parentitem.Ecology.ShadowColor;
			surf.DrawCircle(shadow.X, shadow.Y, radius);
			surf.ForeColor = fill;
			surf.FillColor = fill;
			surf.DrawCircle(inner.X, inner.Y, radius);
		}
		#endregion //Drawing
		#region Private Members

		private Rectangle rBounds;
		private int top;
		private IEcologyItem parentitem;
		private bool connaccept;
		private ArrayList alConnections;
		private long lastevent;
		private ScaledValue lastvalue;
		#endregion //Private Members
	}
}
