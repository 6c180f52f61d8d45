using System;
using System.Collections;
using System.Drawing;

namespace CambienceEcology
{
	/// <summary>
	/// Connectors are 15x15 boxes in ecology coordinates beside their item: sockets to the left,
	/// hooks to the right, on the title bar row while the item is minimized.
	/// </summary>
	public partial class ItemHook
	{
		public ItemHook(ScaledValue initial)
		{
			alConnections = new ArrayList();
			lastvalue = initial;
		}

		public void CalculateBounds()
		{
			if(parentitem == null)
				return;

			int y = parentitem.IsMinimized ? 5 : top;
			rBounds = new Rectangle(parentitem.Right, parentitem.Top + y, 15, 15);
		}
	}

	public partial class ItemSocket
	{
		public ItemSocket()
		{
			connection = null;
			connaccept = true;
		}

		public void CalculateBounds()
		{
			if(parentitem == null)
				return;

			int y = parentitem.IsMinimized ? 5 : top;
			rBounds = new Rectangle(parentitem.Left - 15, parentitem.Top + y, 15, 15);
		}
	}

	public partial class ItemConnection
	{
		/// <summary>
		/// A stub of outlength leaves the hook to the right and enters the socket from the left;
		/// p[2] to p[3] is the line between them.
		/// </summary>
		private void LayoutPoints(Point h, Point s)
		{
			p[0] = h;
			p[1] = new Point(h.X + outlength, h.Y);
			p[2] = p[1];
			p[3] = new Point(s.X - outlength, s.Y);
			p[4] = p[3];
			p[5] = s;
		}
	}
}
