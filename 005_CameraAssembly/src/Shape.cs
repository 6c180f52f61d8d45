/*
 * Manages rectangular, selectable shapes on a Canvas: ShapeCollection keeps them in z-order, Shape
 * holds each one's look and behaviour, and ShapeEventArgs carries a shape into canvas
 * notifications. Adding a shape through the collection sets the shape's canvas field. That field
 * is what lets property setters repaint through Refresh and report bounds or selection changes;
 * while it is null, setters only store values. The front of the list is the topmost shape. Each
 * shape turns a mouse point into a HitTestCode for resizing or moving, and Draw paints the shape
 * from that same geometry.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace CameraAssembly {
	// =========================================================================================
	// ShapeEventArgs
	// =========================================================================================

	/// <summary>
	/// Contains information about a shape.
	/// </summary>
	internal class ShapeEventArgs: System.EventArgs {

		/// <summary>
		/// True only for args made by the parameterless constructor, which leaves the Shape setter
		/// usable; args built around an existing shape are fixed.
		/// </summary>
		private bool editable;
		private Shape shape;

		/// <summary>
		/// The shape this event occurred for.
		/// </summary>
		public Shape Shape {
			get { 
				return shape; 
			}
			// Throws InvalidOperationException on args created from an existing shape, so a
			// listener cannot swap the shape it was given.
			set { 
				if (!editable) 
					throw new System.InvalidOperationException("Property is read-only.");
				shape = value; 
			}
		}

		/// <summary>
		/// Whether the shape is editable.
		/// </summary>
		public bool Editable { 
			get { 
				return editable; 
			} 
		}

		/// <summary>
		/// Initializes a new instance of the ShapeEventArgs class with the default values.
		/// </summary>
		public ShapeEventArgs() { 
			editable = true; 
			shape = null; 
		}

		/// <summary>
		/// Initializes a new instance of the ShapeEventArgs class with an existing shape.
		/// </summary>
		/// <param name="shape">The shape this event is for.</param>
		public ShapeEventArgs (Shape shape) { 
			editable = false; 
			this.shape = shape; 
		}
	}

	//
	// =========================================================================================
	// ShapeCollection
	// =========================================================================================

	/// <summary>
	/// Read-only collection of shape objects.
	/// </summary>
	internal class ShapeCollection: ReadOnlyCollectionBase {

		/// <summary>
		/// Owning canvas; every shape added through this collection is stamped with it.
		/// </summary>
		private Canvas canvas;

		internal ShapeCollection(Canvas canvas) {
			this.canvas = canvas;
		}

		/// <summary>
		/// Adds a shape onto the front of the collection.
		/// </summary>
		public Shape Add(Shape a) {
			// The canvas field marks ownership, so a shape already on any canvas, including this
			// one, is refused. Index 0 is the front, so new shapes appear on top, and the area is
			// invalidated before listeners are told.
			if (a.canvas != null)
				throw new InvalidOperationException("Shape already added to another canvas.");
			a.canvas = canvas;
			InnerList.Insert(0, a);
			canvas.Invalidate(a);
			canvas.NotifyShapeAdded(a.eventArgs);
			return a;
		}

		/// <summary>
		/// Moves a shape to index 0, the topmost place; Remove does nothing for a shape not in the
		/// list.
		/// </summary>
		internal void BringToFront(Shape a) {
			InnerList.Remove (a);
			InnerList.Insert (0, a);
		}

		internal void SendToBack(Shape a) {
			InnerList.Remove (a);
			InnerList.Add (a);
		}

		/// <summary>
		/// Moves one step toward the front, for example index 3 becomes 2; Math.Max keeps a shape
		/// already at 0 there. The shape must be in the list, since an IndexOf result of -1 would
		/// make RemoveAt throw.
		/// </summary>
		internal void BringForward(Shape a) {
			int i = InnerList.IndexOf (a);
			InnerList.RemoveAt (i);
			InnerList.Insert (Math.Max (0, i-1), a);
		}

		/// <summary>
		/// Moves one step toward the back. With four shapes, the one at index 1 is removed (count
		/// 3) and reinserted at 2; the last one, at 3, gives i = 4 &gt;= 3 and is appended, so it
		/// stays last.
		/// </summary>
		internal void SendBackward(Shape a) {
			int i = InnerList.IndexOf (a);
			InnerList.RemoveAt (i);
			i++;

			if (i >= InnerList.Count)
				InnerList.Add (a);
			else
				InnerList.Insert (i, a);

		}

		internal int IndexOf (Shape a) {
			return InnerList.IndexOf (a);
		}


		/// <summary>
		/// Removes a shape from the collection.
		/// </summary>
		/// <param name="a"></param>
		public void Remove(Shape a) {
			// Shapes not in the list are ignored, leaving their canvas field and listeners
			// untouched. Invalidate runs after removal so the area the shape covered is repainted
			// without it.
			if (InnerList.Contains(a)) {
				a.canvas = null;
				InnerList.Remove(a);
				canvas.Invalidate(a);
				canvas.NotifyShapeRemoved(a.eventArgs);
			}
		}

		public Shape this[int index] {
			get {
				return InnerList[index] as Shape;
			}
		}

		public void Clear() {
			// The list is copied first so listeners are notified only after it is empty, and one
			// full Refresh replaces per-shape invalidation. Each notification gets a new read-only
			// ShapeEventArgs.
			ArrayList shapes = InnerList.Clone() as ArrayList;
			InnerList.Clear();
			canvas.Refresh();
			foreach (Shape a in shapes) {
				a.canvas = null;
				canvas.NotifyShapeRemoved(new ShapeEventArgs(a));
			}
		}
	}

	// =========================================================================================
	// Shape
	// =========================================================================================

	/// <summary>
	/// Represents a graphical shape that may be displayed in a Canvas.
	/// </summary>
	internal partial class Shape {

		//
		// Default values
		//

		static private Font DefaultFont = new Font("Tahoma", 8);
		static private StringFormat DefaultStringFormat;

		/// <summary>
		/// Shared text format: centred both ways, one line, ellipsis when too wide, and no hotkey
		/// prefix, so an ampersand shows as written.
		/// </summary>
		static Shape () {
			DefaultStringFormat = new StringFormat (StringFormat.GenericDefault);
			DefaultStringFormat.Alignment = StringAlignment.Center; 
			DefaultStringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.DisplayFormatControl;
			DefaultStringFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			DefaultStringFormat.LineAlignment = StringAlignment.Center;
			DefaultStringFormat.Trimming = StringTrimming.EllipsisCharacter;
		}

		/// <summary>
		/// Args passed to every canvas notification about this shape.
		/// </summary>
		internal ShapeEventArgs eventArgs;

		private Rectangle rectangle;

		/// <summary>
		/// Set by ShapeCollection.Add and cleared by Remove and Clear; every use in this class
		/// first checks it for null.
		/// </summary>
		internal Canvas canvas;
		private string text;

		/// <summary>
		/// FillColor.
		/// </summary>
		private Color fillColor;		

		private Image image;
		private Rectangle imageRectangle;

		private Color foreColor;
		private Color backColor;

		private Font font;

		private bool visible;
		private bool selected;
		private bool enabled;

		private object tag;

		private Size handleSize = Size.Empty;
		private int borderThickness;
		private HatchStyle borderStyle;
		private bool textVisible;
		private bool textLocked;
		private ContentAlignment textPlacement;
		private bool movable;
		private bool resizable;
		private HandleVisibility handleVisibility;
		private bool borderSelect;

		private Size minimumSize;
		private Size maximumSize;

		/// <summary>
		/// Inner rectangle without border or handles; Bounds adds those margins. Setting it
		/// repaints and reports a bounds change.
		/// </summary>
		public Rectangle Rectangle {
			get {
				return rectangle;
			}
			set {
				rectangle = value;
				Refresh ();
				if (canvas != null)
					canvas.NotifyShapeBoundsChanged (eventArgs);
			}
		}

		/// <summary>
		/// see the internal region that this shape belongs to
		/// </summary>
		private Regions.CameraRegion region;

		public Regions.CameraRegion Region {
			get {
				return region;
			}
			set {
				region = value;
			}
		}


		/// <summary>
		/// Copies the canvas defaults only; the shape still has to be added through
		/// ShapeCollection.Add. The rectangle field is written directly, skipping the setter's
		/// repaint and notification.
		/// </summary>
		public Shape (Canvas canvas) : this () {
			BackColor = canvas.BackColor;
			BorderSelect = canvas.BorderSelect;
			BorderStyle = canvas.BorderStyle;
			BorderThickness = canvas.BorderThickness;
			Font = canvas.Font;
			ForeColor = canvas.ForeColor;
			HandleSize = canvas.HandleSize;
			HandleVisibility = canvas.HandleVisibility;
			MaximumSize = canvas.MaximumSize;
			MinimumSize = canvas.MinimumSize;
			Movable = canvas.Movable;
			rectangle = new Rectangle (new Point (0, 0), MinimumSize);
			Resizable = canvas.Resizable;
			TextLocked = canvas.TextLocked;
			TextPlacement = canvas.TextPlacement;
			TextVisible = canvas.TextVisible;
		}

		public string Text {
			get {
				return text;
			}
			set {
				text = value;
				Refresh ();
			}
		}

		public Color FillColor {
			get {
				return fillColor;
			}
			set {
				fillColor = value;
				Refresh ();
			}
		}

		public Image Image {
			get {
				return image;
			}
			set {
				image = value;
				Refresh ();
			}
		}

		/// <summary>
		/// An empty stored rectangle means the whole image: a 64x48 image gives (0,0,64,48), and no
		/// image gives Empty. Draw uses this as the source rectangle.
		/// </summary>
		public Rectangle ImageRectangle {
			get {
				if (imageRectangle == Rectangle.Empty) {
					if (image == null)
						return Rectangle.Empty;
					return new Rectangle (new Point (0, 0), image.Size);
				}
				return imageRectangle;
			}
			set {
				imageRectangle = value;
				Refresh ();
			}
		}

		public Color ForeColor {
			get {
				return foreColor;
			}
			set {
				foreColor = value;
				Refresh ();
			}
		}

		public Color BackColor {
			get {
				return backColor;
			}
			set {
				backColor = value;
				Refresh ();
			}
		}

		public Font Font {
			get {
				return font;
			}
			// Null falls back to the shared Tahoma 8 font. Unlike most setters this one does not
			// repaint, so the change shows at the next paint.
			set { 
				if (value == null)
					font = DefaultFont;
				else
					font = value;
			}
		}

		public bool Visible {
			get {
				return visible;
			}
			set {
				visible = value;
				Refresh ();
			}
		}

		public bool Selected {
			get {
				return selected;
			}
			// Only an actual change repaints and notifies, so setting the same value again raises
			// no selection event.
			set {
				if (value != selected) { 
					selected = value;
					Refresh ();
					if (canvas != null)
						canvas.NotifySelectionChanged (eventArgs);
				}
			}
		}

		public bool Enabled {
			get {
				return enabled;
			}
			set {
				enabled = value;
				Refresh ();
			}
		}

		public object Tag {
			get {
				return tag;
			}
			set {
				tag = value;
			}
		}

		/// <summary>
		/// Position in the canvas list, where 0 is the front; a detached shape also reports 0.
		/// </summary>
		public int ZIndex {
			get {
				if (canvas == null)
					return 0;
				return canvas.Shapes.IndexOf (this);
			}
		}

		//
		// Hidden values
		//

		public Size HandleSize {
			get {
				return handleSize;
			}
			// Handle size widens Bounds, so the canvas is told the bounds changed.
			set {
				handleSize = value;
				Refresh ();
				if (canvas != null)
					canvas.NotifyShapeBoundsChanged (eventArgs);
			}
		}

		public int BorderThickness {
			get {
				return borderThickness;
			}
			// Border thickness widens Bounds and the border hit band, hence the bounds
			// notification.
			set {
				borderThickness = value;
				Refresh ();
				if (canvas != null)
					canvas.NotifyShapeBoundsChanged (eventArgs);
			}
		}

		public HatchStyle BorderStyle {
			get {
				return borderStyle;
			}
			set {
				borderStyle = value;
				Refresh ();
			}
		}

		public bool TextVisible {
			get {
				return textVisible;
			}
			set {
				textVisible = value;
				Refresh ();
			}
		}

		public bool TextLocked {
			get {
				return textLocked;
			}
			set {
				// Stored only; nothing in this class reads it.
				textLocked = value;
			}
		}

		public ContentAlignment TextPlacement {
			get {
				return textPlacement;
			}
			set {
				textPlacement = value;
				Refresh ();
			}
		}

		public bool Movable {
			get {
				return movable;
			}
			set {
				movable = value;
			}
		}

		public bool Resizable {
			get {
				return resizable;
			}
			// Resizable decides whether handles show, which changes the painted and hit-tested
			// area, hence the bounds notification.
			set {
				resizable = value;
				Refresh ();
				if (canvas != null)
					canvas.NotifyShapeBoundsChanged (eventArgs);
			}
		}

		public HandleVisibility HandleVisibility {
			get {
				return handleVisibility;
			}
			set {
				// Like Resizable, this changes HandlesVisible and so the area the shape covers.
				handleVisibility = value;
				Refresh ();
				if (canvas != null)
					canvas.NotifyShapeBoundsChanged (eventArgs);
			}
		}

		public bool BorderSelect {
			get {
				return borderSelect;
			}
			set {
				// Stored without repainting, since it only affects HitTest.
				borderSelect = value;
			}
		}

		public Size MinimumSize {
			get {
				return minimumSize;
			}
			set {
				// The size limits are stored without being checked against the rectangle; the
				// constructor uses MinimumSize as the starting size.
				minimumSize = value;
			}
		}

		public Size MaximumSize {
			get {
				return maximumSize;
			}
			set {
				maximumSize = value;
			}
		}



		/// <summary>
		/// Invalidates only this shape's area, inside BeginUpdate and EndUpdate on the canvas; a
		/// detached shape does nothing.
		/// </summary>
		private void Refresh () {
			if (canvas != null) {
				canvas.BeginUpdate ();
				canvas.Invalidate (this);
				canvas.EndUpdate ();
			}
		}

		/// <summary>
		/// Grows the rectangle on each side by the border plus half the handle size rounded up plus
		/// 1. With border 2 and 7x7 handles the margin is 2 + 4 + 1 = 7, so (10,10,100,50) becomes
		/// (3,3,114,64). The setter shrinks by the same amount and writes the field with no
		/// repaint.
		/// </summary>
		public Rectangle Bounds {
			get {
				Rectangle rectangle2 = rectangle;
				rectangle2.Inflate (
					borderThickness + (handleSize.Width + 1) / 2 + 1,
					borderThickness + (handleSize.Height + 1) / 2 + 1);
				return rectangle2;
			}
			set {
				Rectangle rectangle2 = value;
				rectangle2.Inflate (
					-1 * (borderThickness + (handleSize.Width + 1) / 2 + 1),
					-1 * (borderThickness + (handleSize.Height + 1) / 2 + 1));
				rectangle = rectangle2;
			}
		}

		/// <summary>
		/// Z-order changes affect overlaps elsewhere, so the whole canvas is refreshed, not only
		/// this shape.
		/// </summary>
		public void BringToFront () {
			if (canvas != null) {
				canvas.Shapes.BringToFront (this);
				canvas.Refresh ();
				canvas.NotifyShapeBoundsChanged (eventArgs);
			}
		}

		public void SendToBack () {
			if (canvas != null) {
				canvas.Shapes.SendToBack (this);
				canvas.Refresh ();
				canvas.NotifyShapeBoundsChanged (eventArgs);
			}
		}

		public void BringForward () {
			if (canvas != null) {
				canvas.Shapes.BringForward (this);
				canvas.Refresh ();
				canvas.NotifyShapeBoundsChanged (eventArgs);
			}
		}

		public void SendBackward () {
			if (canvas != null) {
				canvas.Shapes.SendBackward (this);
				canvas.Refresh ();
				canvas.NotifyShapeBoundsChanged (eventArgs);
			}
		}

		//
		// Shape operations
		//

		internal Cursor GetCursor (HitTestCode ht) {
			// Opposite corners share a diagonal cursor and opposite edges share a straight one.
			switch (ht) {
				case HitTestCode.Move:
					return Cursors.SizeAll;
				case HitTestCode.SizeNW:
					return Cursors.SizeNWSE;
				case HitTestCode.SizeN:
					return Cursors.SizeNS;
				case HitTestCode.SizeNE:
					return Cursors.SizeNESW;
				case HitTestCode.SizeE:
					return Cursors.SizeWE;
				case HitTestCode.SizeSE:
					return Cursors.SizeNWSE;
				case HitTestCode.SizeS:
					return Cursors.SizeNS;
				case HitTestCode.SizeSW:
					return Cursors.SizeNESW;
				case HitTestCode.SizeW:
					return Cursors.SizeWE;
			}
			return Cursors.Default;
		}

		// Returns a handle centered around a point.
		static private Rectangle HandleAround (Point p, Size s) {
			// Integer halving: a width of 7 gives an offset of 3, so the handle covers p-3 through
			// p+3.
			return new Rectangle (p.X - s.Width/2, p.Y - s.Height/2, s.Width, s.Height);
		}

		// Returns an array of handle rectangles around a rectangle. (8 handles)
		static private Rectangle[] HandlesAround (Rectangle r, Size s) {
			// Handles run clockwise from top-left. Index i matches HitTestCode i + 1 (SizeNW = 1
			// through SizeW = 8), which HitTest depends on.
			int x = r.X + r.Width/2;
			int y = r.Y + r.Height/2;
			int right = r.X + r.Width;
			int bottom = r.Y + r.Height;
			return new Rectangle[] { 
				HandleAround (new Point (r.X, r.Y), s),
				HandleAround (new Point (x, r.Y), s), 
				HandleAround (new Point (right, r.Y), s),
				HandleAround (new Point (right, y), s), 
				HandleAround (new Point (right, bottom), s),
				HandleAround (new Point (x, bottom), s), 
				HandleAround (new Point (r.X, bottom), s),
				HandleAround (new Point (r.X, y), s), 
				};
		}
		
		private Rectangle BorderStrokeRectangle {
			get {
				bool handlesVisible = HandlesVisible;
				// Each side grows by half the border or half the handle, whichever is larger, with
				// at least 1 when handles are hidden. Left and top take the larger half (w2, h2),
				// right and bottom the smaller (w1, h1). With border 3 and hidden handles, w1 = 1
				// and w2 = 2, so left 10 becomes 8 and right 110 becomes 111.
				int w1 = Math.Max (borderThickness / 2, handlesVisible ? handleSize.Width / 2 : 1);
				int w2 = Math.Max (borderThickness - (borderThickness / 2), handlesVisible ?
					handleSize.Width - (handleSize.Width / 2) : 1);
				int h1 = Math.Max (borderThickness / 2, handlesVisible ? handleSize.Height / 2 : 1);
				int h2 = Math.Max (borderThickness - (borderThickness / 2), handlesVisible ?
					handleSize.Height - (handleSize.Height / 2) : 1);
				Rectangle r = Rectangle.FromLTRB (rectangle.Left - w2, rectangle.Top - h2, rectangle.Right + w1, rectangle.Bottom + h1);
				return r;
			}
		}
		
		//
		// Event handling
		//
		
		public void EndDrag () {
			// Clears the drag code so Dragging reports None.
			dragHt = HitTestCode.None;
		}

		private Rectangle dragR;
		private Point dragP;
		private HitTestCode dragHt;

		private Point p;
		private Point q;


		public HitTestCode Dragging {
			get {
				return dragHt;
			}
		}
		
		internal bool HandlesVisible {
			get {
				// Handles need a resizable shape and either Always or WhenSelected while selected;
				// Never hides them.
				return resizable && (HandleVisibility.Always == handleVisibility ||
					(selected && HandleVisibility.WhenSelected == handleVisibility));
				}
		}

		/// <summary>
		/// Priority is handles first, then the border band, then the interior. Hidden or disabled
		/// shapes never match.
		/// </summary>
		internal HitTestCode HitTest (Point x) {
			// Shapes not visible are invisible to hit testing.
			if (!visible)
				return HitTestCode.None;
			if (!enabled)
				return HitTestCode.None;
			int left = rectangle.Left;
			int width = rectangle.Width;
			int top = rectangle.Top;
			int height = rectangle.Height;

			// Test handles first.
			if (HandlesVisible) {
				// The first handle containing the point wins, and the array index plus 1 maps it
				// to its Size code.
				Rectangle[] handles = HandlesAround (BorderStrokeRectangle, handleSize);
				for (int i = 0; i < handles.Length; i++) {
					if (handles[i].Contains (x))
						return (HitTestCode)(i + 1);
				}
			}

			// Then the move and size border.
			if (movable) {
				Rectangle border = BorderStrokeRectangle;
				Rectangle insideBorder;
				Rectangle outsideBorder;
				// The stroke rectangle is widened and narrowed by split halves of the thickness to
				// form a band. With border 4, din = dout = 2. With border 0 both rectangles equal
				// the stroke rectangle, so the band is empty.
				int din = borderThickness / 2;
				int dout = borderThickness - din;
				outsideBorder = Rectangle.FromLTRB (border.Left - dout, border.Top - dout, border.Right + din, border.Bottom + din);
				insideBorder = Rectangle.FromLTRB (border.Left + din, border.Top + din, border.Right - dout, border.Bottom - dout);
				if (x.X >= outsideBorder.Left && x.X < outsideBorder.Right
					&& x.Y >= outsideBorder.Top && x.Y < outsideBorder.Bottom) {
					// Inside the outer rectangle but outside the inner one means the point is on
					// the border band on some side.
					if ((x.X >= outsideBorder.Left && x.X < insideBorder.Left)
						|| (x.X >= insideBorder.Right && x.X < outsideBorder.Right)
						|| (x.Y >= insideBorder.Bottom && x.Y < outsideBorder.Bottom)
						|| (x.Y >= outsideBorder.Top && x.Y < insideBorder.Top)) {
						return HitTestCode.Move;
					}
				}
			}

			// Then the whole rectangle, if not in borderSelect mode.
			if (!borderSelect && rectangle.Contains (x))
				return HitTestCode.Move;
			return HitTestCode.None;
		}
		
		static public Rectangle RectangleFromPoints (Point p, Point q) {
			// Any two opposite corners give the same rectangle: (50,40) and (20,10) give
			// (20,10,30,30).
			return new Rectangle (
				Math.Min (p.X, q.X), Math.Min (p.Y, q.Y),
				Math.Abs (q.X - p.X), Math.Abs (q.Y - p.Y)
				);
		}
		
		static public HitTestCode HitTestCodeFromDragPoints (Point p1, Point p2) {
			// The drag direction picks the resize corner. Zero movement matches the first test,
			// giving SizeSE. From (10,10) to (5,20), x = -5 and y = 10 fail the first three tests,
			// giving SizeSW.
			int x = p2.X - p1.X;
			int y = p2.Y - p1.Y;
			if (x >= 0 && y >= 0)
				return HitTestCode.SizeSE;
			if (x <= 0 && y <= 0)
				return HitTestCode.SizeNW;
			if (x >= 0 && y <= 0)
				return HitTestCode.SizeNE;
			return HitTestCode.SizeSW;
		}

		// -----------------------------------------------------------------------------------------

		[System.Runtime.InteropServices.DllImport ("user32")]
		static extern int GetSystemMetrics (int index);

		static public Size DragSize {
			get {
				// Distance the mouse must move before the system treats it as a drag.
				return SystemInformation.DragSize;
			}
		}

		// -----------------------------------------------------------------------------------------
		
		internal void Draw (Graphics g, bool drawEnabled) {
			// Paints back to front: selection border and handles, fill, image, outline, then
			// label. When drawEnabled is false, every colour goes through Canvas.ToGray.
			if (!visible)
				return;
			
			if (selected) {
				// Hatched pen on a transparent background, as wide as the border, stroked on the
				// stroke rectangle outside the shape.
				using (Pen pen = new Pen (new HatchBrush (borderStyle, drawEnabled ? foreColor : Canvas.ToGray (foreColor), Color.Transparent), borderThickness)) {
					g.DrawRectangle (pen, BorderStrokeRectangle);
				}
				if (HandlesVisible) {
					using (Brush b = new SolidBrush ((drawEnabled) ? backColor : Canvas.ToGray (backColor))) {
						using (Pen p = new Pen ((drawEnabled) ? foreColor : Canvas.ToGray (foreColor), -1)) {
							Rectangle[] rs = HandlesAround (BorderStrokeRectangle, handleSize);
							for (int i = 0; i < rs.Length; i++) {
								// DrawRectangle covers one extra pixel in width and height, so
								// shrinking by 1 keeps each handle's outline the same size as its
								// fill.
								rs[i].Size = new Size (rs[i].Size.Width - 1, rs[i].Size.Height - 1);
								g.FillRectangle (b, rs[i]);
								g.DrawRectangle (p, rs[i]);
							}
						}
					}
				}
			}
			// A Transparent fill colour skips filling.
			if (fillColor != Color.Transparent)  {
				using (Brush b = new SolidBrush ((drawEnabled) ? fillColor : Canvas.ToGray (fillColor))) { 
					g.FillRectangle (b, rectangle);
				}
			}

			if (image != null) {
				if (drawEnabled)
					g.DrawImage (image, rectangle, ImageRectangle, GraphicsUnit.Pixel);
				else
					Canvas.DrawImageGrayscale (g, image as Bitmap, rectangle, ImageRectangle, GraphicsUnit.Pixel);
			}

			// Draw the outline.
			using (Pen p = new Pen ((drawEnabled) ? foreColor : Canvas.ToGray (foreColor), -1)) {
				// The size is shortened by 1 so the outline stays inside the rectangle.
				g.DrawRectangle (p, new Rectangle (rectangle.Left, rectangle.Top, rectangle.Width - 1, rectangle.Height - 1));

				if (textVisible) {
					// Text is measured against the rectangle width. A 40-pixel label in a 100-wide
					// rectangle gets centerX = Left + 30. The right and bottom positions subtract
					// 1 more to clear the outline.
					SizeF size = g.MeasureString (text, font, rectangle.Width, DefaultStringFormat);
					Size textSize = new Size ((int)Math.Ceiling (size.Width), (int)Math.Ceiling (size.Height));
					Point textPoint = Point.Empty;
					int centerX = rectangle.Left + (rectangle.Width - textSize.Width) / 2;
					int centerY = rectangle.Top + (rectangle.Height - textSize.Height) / 2;
					int rightX = rectangle.Right - textSize.Width - 1;
					int bottomY = rectangle.Bottom - textSize.Height - 1;
					switch (textPlacement) {
					case ContentAlignment.BottomCenter:
						textPoint = new Point (centerX, bottomY);
						break;
					case ContentAlignment.BottomLeft:
						textPoint = new Point (rectangle.Left, bottomY);
						break;
					case ContentAlignment.BottomRight:
						textPoint = new Point (rightX, bottomY);
						break;
					case ContentAlignment.MiddleCenter:
						textPoint = new Point (centerX, centerY);
						break;
					case ContentAlignment.MiddleLeft:
						textPoint = new Point (rectangle.Left, centerY);
						break;
					case ContentAlignment.MiddleRight:
						textPoint = new Point (rightX, centerY);
						break;
					case ContentAlignment.TopCenter:
						textPoint = new Point (centerX, rectangle.Top);
						break;
					case ContentAlignment.TopLeft:
						textPoint = new Point (rectangle.Left, rectangle.Top);
						break;
					case ContentAlignment.TopRight:
						textPoint = new Point (rightX, rectangle.Top);
						break;
					}
					Rectangle textRect = new Rectangle (textPoint, textSize);

					// The label box is filled with the fore colour and the text is drawn in the
					// back colour, giving an inverted tag.
					using (Brush b = new SolidBrush ((drawEnabled) ? foreColor : Canvas.ToGray (foreColor))) {
						g.FillRectangle (b, textRect);
					}
					using (Brush b = new SolidBrush ((drawEnabled) ? backColor : Canvas.ToGray (backColor))) {
						g.DrawString (text, font, b, textRect, DefaultStringFormat);
					}
				}
			}

		}
	}

	// =========================================================================================
	// Miscellaneous
	// =========================================================================================

	/// <summary>
	/// Specifies whether handles are visible.
	/// </summary>
	public enum HandleVisibility {
		/// <summary>
		/// Handles are never visible.
		/// </summary>
		Never,
		/// <summary>
		/// Handles are always visible.
		/// </summary>
		Always, 
		/// <summary>
		/// Handles are visible when the shape is selected.
		/// </summary>
		WhenSelected

	}

	/// <summary>
	/// Specifies the clickable zones of a shape.
	/// </summary>
	public enum HitTestCode { 
		/// <summary>
		/// Shape is not clickable.
		/// </summary>
		None, 
		/// <summary>
		/// Shape is clickable at top-left resizing handle.
		/// </summary>
		SizeNW, 
		/// <summary>
		/// Shape is clickable at top resizing handle.
		/// </summary>
		SizeN, 
		/// <summary>
		/// Shape is clickable at top-right resizing handle.
		/// </summary>
		SizeNE, 
		/// Shape is clickable at right resizing handle.
		SizeE, 
		/// <summary>
		/// Shape is clickable at bottom-right resizing handle.
		/// </summary>
		SizeSE, 
		/// <summary>
		/// Shape is clickable at bottom resizing handle.
		/// </summary>
		SizeS, 
		/// <summary>
		/// Shape is clickable at bottom-left resizing handle.
		/// </summary>
		SizeSW, 
		/// <summary>
		/// Shape is clickable at left resizing handle.
		/// </summary>
		SizeW, 
		/// <summary>
		/// Shape is clickable anywhere to move it.
		/// </summary>
		Move 
	}

	/// <summary>
	/// Signature for shape notifications, carrying the shape inside ShapeEventArgs.
	/// </summary>
	internal delegate void ShapeEventHandler(object sender, ShapeEventArgs e);
}
