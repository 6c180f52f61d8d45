using System;
using System.Collections;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;


namespace CambienceEcology
{
	/// <summary>
	/// The index is the sender's position in its parent's Hooks list.
	/// </summary>
	public delegate void HookUpdateHandler(ItemHook sender, int index, ScaledValue newdata);
	/// <summary>
	/// The index is the sender's position in its parent's Sockets list.
	/// </summary>
	public delegate void SocketUpdateHandler(ItemSocket sender, int index, ScaledValue newdata);
	public delegate void FileEventHandler(string file);

	/// <summary>
	/// A basic interface for the controlling EcologyPanel.  Allows ItemHooks and ItemSockets
	/// to receive and reply to mouse and draw events.
	/// </summary>
	public interface IConnector
	{
		#region Public Bindings
		/// <summary>
		/// Gets or sets the IEcologyItem parent of this connector.
		/// </summary>
		IEcologyItem ParentItem { get; set; }
		/// <summary>
		/// Gets or sets the vertical position of this connector
		/// on the parent IEcologyItem.
		/// </summary>
		/// <remarks>
		/// This is a relative value (offset), using the location of
		/// the parent IEcologyItem as a base.
		/// </remarks>
		int Top { get; set; }
		/// <summary>
		/// Gets the current hit bounds of this IConnector within the Ecology.
		/// </summary>
		System.Drawing.Rectangle Bounds { get; }
		/// <summary>
		/// Indicates whether this connector is selected.
		/// </summary>
		bool Selected { get; }
		/// <summary>
		/// Indicates whether this connector can be connected to.
		/// </summary>
		bool CanConnect { get; }
		/// <summary>
		/// Sets the Bounds property based on parent and connector positions.
		/// </summary>
		void CalculateBounds();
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
		bool HandleClick(System.Drawing.Point clickpoint, MouseButtons buttons);
		/// <summary>
		/// Determines is a ItemConnection can be connected to this connector.
		/// </summary>
		/// <param name="hoverpoint">A hit point for the potential connection.</param>
		/// <returns>True if this connector can accept this Connection.</returns>
		bool HandleConnection(Point hoverpoint, ItemConnection conn);
		#endregion //Implementation
		#region Drawing
		/// <summary>
		/// Draws this connector on the given graphics.
		/// </summary>
		/// <param name="g">A Graphics object on which to draw.</param>
		/// <remarks>
		/// This is a basic 'bread and butter' drawing method.  The positioning
		/// systems can be replaced through other drawing methods for greater control.
		/// </remarks>
		void Draw(Graphics g);
		#endregion //Drawing
	}

	public interface IEcologyItem
	{
		#region Public Bindings
		System.Guid ItemID { get; }
		IEcology Ecology { get; set; }
		/// <summary>
		/// Connections refer to hooks and sockets by their position in these lists, so the order
		/// must stay stable for saved data to resolve.
		/// </summary>
		ArrayList Hooks { get; }
		ArrayList Sockets { get; }
		bool IsMinimized { get; set; }
		string Caption { get; }
		#endregion
		
		#region Implementation
		void Dispose();

		System.Xml.XmlElement ToXML(XmlDocument xDoc);
		void FromXML(System.Xml.XmlNode xNode);
		#endregion

		#region Drawing
		System.Drawing.Rectangle Bounds { get; set; }
		System.Drawing.Size Size { get; set; }
		int Width { get; set; }
		int Height { get; set; }
		System.Drawing.Point Location { get; set; }
		int Left { get; set; }
		int Top { get; set; }
		int Right { get; }
		int Bottom { get; }
		#endregion
	}

	public delegate void UpdateHandler(object sender, ScaledValue newdata);
	
	public interface IScaledValueVisualization
	{
		#region Public Bindings
		ScaledValue ScaleData { get; set; }
		double Maximum { get; set; }
		double Minimum { get; set; }
		double Origin { get; set; }
		double Default { get; set; }
		double Value { get; set; }
		#endregion
		#region Public Interface
		void TriggerUpdate();
		#endregion
		#region Events
		event UpdateHandler Updated;
		event EventHandler MinimumChanged;
		event EventHandler MaximumChanged;
		event EventHandler OriginChanged;
		event EventHandler DefaultChanged;
		event EventHandler ValueChanged;
		#endregion
	}

	/// <summary>
	/// Summary description for IEcology.
	/// </summary>
	public interface IEcology
	{
		#region Public Bindings
		int ItemCount { get; }
		IEcologyItem SelectedItem { get; set; }
		ItemConnection SelectedConnection { get; set; }
		/// <summary>
		/// Mouse position in canvas coordinates, used for a connection's loose end and for hover
		/// highlighting.
		/// </summary>
		System.Drawing.Point ClientMouse { get; }
		System.Drawing.Point ScrollOffset { get; }
		/// <summary>
		/// Socket data handling locks this collection while it disposes a connection.
		/// </summary>
		System.Collections.ICollection Connections { get; }
		#endregion //Public Bindings
		#region Public Interface
		void Refresh();
		void ClearEcology();
		void SaveEcology(string filename);
		bool LoadEcology(string filename);
		void AddItem(IEcologyItem ei);
		void RemoveItem(IEcologyItem ei);
		void AddConnection(ItemConnection ic);
		void RemoveConnection(ItemConnection ic);
		#endregion //Public Interface
		#region Appearance
		System.Drawing.Color ShadowColor { get; set; }
		/// <summary>
		/// Half this length is the shadow offset on each axis.
		/// </summary>
		int ShadowLength { get; set; }
		System.Drawing.Color ActiveColor { get; set; }
		System.Drawing.Color InactiveColor { get; set; }
		System.Drawing.Color ConnectionColor { get; set; }
		System.Drawing.Color FlashColor { get; set; }
		/// <summary>
		/// Connections blend from LowColor to HighColor by their value's position in its range.
		/// </summary>
		System.Drawing.Color LowColor { get; set; }
		System.Drawing.Color HighColor { get; set; }
		#endregion //Appearance
	}
}
