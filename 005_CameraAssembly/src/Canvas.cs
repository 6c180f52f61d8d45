using System;
using System.Threading;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace CameraAssembly
{
	internal class Canvas : UserControl
	{
		private event ShapeEventHandler shapeAdded;
		public event ShapeEventHandler ShapeAdded
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{
				shapeAdded = (ShapeEventHandler) System.Delegate.Combine (shapeAdded, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{
				shapeAdded = (ShapeEventHandler) System.Delegate.Remove (shapeAdded, value);
			}
		}
		private event ShapeEventHandler beginDragShape;
		public event ShapeEventHandler BeginDragShape
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{
				beginDragShape = (ShapeEventHandler) System.Delegate.Combine (beginDragShape, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{
				beginDragShape = (ShapeEventHandler) System.Delegate.Remove (beginDragShape, value);
			}
		}
		private event ShapeEventHandler dragShape;
		public event ShapeEventHandler DragShape
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{
				dragShape = (ShapeEventHandler) System.Delegate.Combine (dragShape, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{
				dragShape = (ShapeEventHandler) System.Delegate.Remove (dragShape, value);
			}
		}
		private event ShapeEventHandler endDragShape;
		public event ShapeEventHandler EndDragShape
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{
				endDragShape = (ShapeEventHandler) System.Delegate.Combine (endDragShape, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{
				endDragShape = (ShapeEventHandler) System.Delegate.Remove (endDragShape, value);
			}
		}
		private event ShapeEventHandler shapeBoundsChanged;
		public event ShapeEventHandler ShapeBoundsChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{
				shapeBoundsChanged = (ShapeEventHandler) System.Delegate.Combine (shapeBoundsChanged, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{
				shapeBoundsChanged = (ShapeEventHandler) System.Delegate.Remove (shapeBoundsChanged, value);
			}
		}
		private event ShapeEventHandler shapeRemoved;
		public event ShapeEventHandler ShapeRemoved
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{
				shapeRemoved = (ShapeEventHandler) System.Delegate.Combine (shapeRemoved, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{
				shapeRemoved = (ShapeEventHandler) System.Delegate.Remove (shapeRemoved, value);
			}
		}
		private event ShapeEventHandler selectionChanged;
		public event ShapeEventHandler SelectionChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{
				selectionChanged = (ShapeEventHandler) System.Delegate.Combine (selectionChanged, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{
				selectionChanged = (ShapeEventHandler) System.Delegate.Remove (selectionChanged, value);
			}
		}
		private event ShapeEventHandler beginDrawing;
		public event ShapeEventHandler BeginDrawing
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{
				beginDrawing = (ShapeEventHandler) System.Delegate.Combine (beginDrawing, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{
				beginDrawing = (ShapeEventHandler) System.Delegate.Remove (beginDrawing, value);
			}
		}
		private System.ComponentModel.Container components = null;

		private ShapeCollection shapes;
		private Size handleSize;
		private int borderThickness;
		private HatchStyle borderStyle;
		private bool textVisible;
		private bool textLocked;
		private ContentAlignment textPlacement;
		private bool movable;
		private bool resizable;		
		private bool canvasCanGrow;
		private HandleVisibility handleVisibility;
		private bool borderSelect;
		private Size minimumSize;
		private Size maximumSize;
		private Point mouseDownPoint;
		private bool dragging;
		private bool drawMode;
		private Size canvasSize;
		private int suspendPaint = 0;
		private int alreadyUpdatingCanvasSize = 0;		
		private bool showshapes;

		public Canvas()
		{
			shapes = new ShapeCollection(this);
			InitializeComponent();
			showshapes = true;
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw, true);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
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
			this.AutoScroll=true; 
			this.BackColor=Color.White;
			this.Cursor=Cursors.Cross;
			this.ForeColor=Color.Black;
			this.Name="Canvas";
		}
		#endregion

		#region Properties

		/// <summary>
		/// Converts a color to its gray equivalent, keeping transparency.
		/// </summary>
		/// <param name="c">Color to convert.</param>
		public static Color ToGray(Color c)
		{
			// Only the named Transparent color is passed through unchanged. Other colors keep
			// their alpha but have their channels averaged.
			if(c == Color.Transparent) return Color.Transparent;

			// Unweighted average with rounding: the three channels are summed, 127 is added and
			// the total is divided by 4. For example, R=G=B=255 gives (127+765)>>2 = 223, so pure
			// white comes out slightly gray.
			int intensity = (127 + c.B + c.G + c.R) >> 2;
			
			return Color.FromArgb(c.A, intensity, intensity, intensity);
		}

		/// <summary>
		/// Draw a color bitmap in grayscale, converts a bitmap to grayscale
		/// and draws it in the given location with the specified bounds.
		/// </summary>
		/// <param name="g">Graphics context.</param>
		/// <param name="image">Image to draw.</param>
		/// <param name="dst">Rectangle in g to draw the image to.</param>
		/// <param name="src">Scaling on original image, a subregion of the original
		///					  bitmap to show.</param>
		/// <param name="gp">Graphics Unit type.</param>
		public static unsafe void DrawImageGrayscale(Graphics g, Bitmap image, 
			Rectangle dst, Rectangle src, GraphicsUnit gp)
		{		
			if(image == null) return;
			
			// Assume pre-multiplied
			const PixelFormat Format = PixelFormat.Format32bppPArgb;
			
			// The temporary surface has the size of dst, so the source region is scaled once here
			// and the grayscale loop touches only destination pixels. A zero or negative dst size
			// makes this constructor throw, and the empty catch below swallows it, so nothing is
			// drawn.
			using(Bitmap img = new Bitmap(dst.Width, dst.Height, Format))
			{

				// Draw the color bitmap into the secondary surface
				try
				{
					using(Graphics gs = Graphics.FromImage(img))
					{
						gs.DrawImage(image, new Rectangle(0, 0, dst.Width, dst.Height), 
							src, gp);
						gs.Flush(FlushIntention.Sync);
					}

					// Initialize the bitmap data so that we can iterate all the data
					BitmapData bd = img.LockBits(new Rectangle(0, 0, img.Width, img.Height),
						ImageLockMode.ReadWrite, Format);

					// Iterate all the pixels and convert them to gray
					try
					{
						for(int y = img.Height-1; y >= 0; y--)
						{
							// Stride is used per row because rows can be padded. Each pixel is 4
							// bytes in BGRA order for the 32bpp format, so indices 0 to 2 are the
							// colour channels and 3 is alpha.
							byte* pixel = (byte*)bd.Scan0 + (y * bd.Stride);
							for(int x = img.Width-1; x >= 0; x--)
							{
								// Same formula as ToGray. With premultiplied data, the result is
								// capped at alpha, so the pixel stays valid.
								byte intensity = (byte)Math.Min((127 + pixel[0] + pixel[1] + pixel[2]) >> 2, pixel[3]);

								pixel[0] = intensity;
								pixel[1] = intensity;
								pixel[2] = intensity;

								pixel += 4;
							}
						}
					}
					finally
					{
						img.UnlockBits(bd);
					}
				
					// Draw the image
					g.DrawImage(img, dst);
				}
				catch(Exception)
				{
				}	
		
			}
		} // DrawImage


		/// <summary>
		/// Size of hittest handle point.
		/// </summary>
		public Size HandleSize
		{
			get{return handleSize;}
			set{handleSize = value; this.Refresh();}
		}
		/// <summary>
		/// Thickness of shape pen.
		/// </summary>
		public int BorderThickness
		{
			get{return borderThickness;}
			set{borderThickness = value; this.Refresh();}
		}
		/// <summary>
		/// Dash style for shape pen.
		/// </summary>
		public HatchStyle BorderStyle
		{
			get{return borderStyle;}
			set{borderStyle = value; this.Refresh();}
		}
		/// <summary>
		/// Indicates whether text is displayed.
		/// </summary>
		public bool TextVisible{
			get{return textVisible;}
			set{textVisible = value; this.Refresh();}
		}

		/// <summary>
		/// Determines if the text is locked.
		/// </summary>
		public bool TextLocked{
			get{ return textLocked; }
			set{ textLocked = value; }
		}

		/// <summary>
		/// Placement of shape text.
		/// </summary>
		public ContentAlignment TextPlacement
		{
			get{return textPlacement;}
			set{textPlacement = value; this.Refresh();}
		}
		/// <summary>
		/// Indicates whether shapes can be moved.
		/// </summary>
		public bool Movable
		{
			get{return movable;}
			set{movable = value;}
		}
		/// <summary>
		/// Indicates whether shapes can be resized.
		/// </summary>
		public bool Resizable
		{
			get{return resizable;}
			set{resizable = value; this.Refresh();}
		}

		/// <summary>
		/// Determines if the canvas size will grow when an object is
		/// drawn or dragged.
		/// </summary>
		[
		DefaultValue("true"),
		Description("Determines if the canvas size will grow when an object is drawn or dragged."),
		Browsable(true)
		]
		public bool CanvasCanGrow
		{
			get{ return canvasCanGrow; }
			set{ canvasCanGrow = value; }
		}

		/// <summary>
		/// Indicates whether to show handles.
		/// </summary>
		public HandleVisibility HandleVisibility
		{
			get {return handleVisibility;}
			set{handleVisibility = value; this.Refresh();}
		}

		public bool BorderSelect
		{
			get{return borderSelect;}
			set{borderSelect = value;}
		}

		/// <summary>
		/// Minimum size that a shape can be set to programmatically.
		/// </summary>
		public Size MinimumSize
		{
			get{return minimumSize;}
			set{minimumSize = value;}
		}
		/// <summary>
		/// Maximum size that a shape can be set to programmatically.
		/// </summary>
		public Size MaximumSize
		{
			get{return maximumSize;}
			set{maximumSize = value;}
		}

		/// <summary>
		/// Canvas size is the minimum required space to show all shapes and background images
		/// always starting at 0,0.  Also can be explicity set.
		/// </summary>
		[
		DefaultValue("0, 0")
		]
		public Size CanvasSize
		{
			get 
			{ 
				if(this.DesignMode) return canvasSize;
				// A Size.Empty backing field means "compute from content". Any nonzero value set
				// through the setter wins over the computed size.
				if(canvasSize == System.Drawing.Size.Empty)
				{
					Size size = Size.Empty;

					// Calculate the size based on the shapes
					if(shapes.Count > 0)
					{
						Rectangle rc = Rectangle.Empty;
						foreach(Shape shape in shapes)
						{
							// Unioning with Rectangle.Empty includes the origin, so the result
							// always starts at 0,0. Shapes at (100,100, 50x50) give a size of
							// 151x151.
							rc = Rectangle.Union(rc, shape.Bounds);
						}
						// The +1 makes room for the last pixel column and row of the right and
						// bottom edges. For example, a union 150 wide becomes 151.
						size = new Size(rc.Size.Width+1, rc.Size.Height+1);
					}

					// Calculate the size based on the background image
					if(this.BackgroundImage != null)
					{
						// When there is a background image, its size replaces the shape-based size
						// entirely, even if the shapes extend beyond the image.
						size = this.BackgroundImage.Size;
					}
					
					return size;	
				}
				return canvasSize; 
			}
			set 
			{ 
				canvasSize = value; 
				UpdateCanvasSize();
			}
		}

		/// <summary>
		/// Collection of shape objects.
		/// </summary>
		public ShapeCollection Shapes
		{
			get{return shapes;}
		}

		/// <summary>
		/// Indicates whether drawing mode is enabled. When enabled, shapes can 
		/// be drawn onto the canvas.
		/// </summary>
		public bool DrawMode
		{
			get{return drawMode;}
			set
			{
				drawMode = value; 
				// The setter always replaces the cursor, even while a shape's resize cursor is
				// showing.
				if(drawMode) Cursor = Cursors.Cross; 
				else Cursor = Cursors.Arrow;
			}
		} // DrawMode

	
		public bool ShowShapes
		{
		    get { return showshapes; }
		    set
		    {
			// An unchanged value returns early to avoid a needless repaint.
			if (showshapes == value)
			    return;
			showshapes = value;
			Refresh();
		    }
		}
		#endregion
		#region Event handling code

		/// <summary>
		/// The canvas is resized before subscribers are notified, so handlers see the updated
		/// scroll area and any shape that was shifted to fit.
		/// </summary>
		internal void NotifyShapeAdded(ShapeEventArgs e) 
		{
			// Expand the size of the canvas if it is not large
			// enough to encapsulate the new object
			UpdateCanvasSize();

			OnShapeAdded(e);
		} // NotifyShapeAdded

		internal void NotifyShapeRemoved(ShapeEventArgs e) 
		{
			UpdateCanvasSize();
			OnShapeRemoved(e);
		} // NotifyShapeRemoved

		internal void NotifyShapeBoundsChanged(ShapeEventArgs e) 
		{
			UpdateCanvasSize();
			OnShapeBoundsChanged(e);
		} // NotifyShapeBoundsChanged

		internal void NotifySelectionChanged(ShapeEventArgs e) 
		{
			OnSelectionChanged(e);
		} 

		protected virtual void OnShapeAdded(ShapeEventArgs e) 
		{ 
			if (shapeAdded != null)
				shapeAdded (this, e);
		}

		protected virtual void OnBeginDragShape(ShapeEventArgs e) 
		{ 
			if (beginDragShape != null)
				beginDragShape (this, e);
		}

		protected virtual void OnDragShape(ShapeEventArgs e) 
		{ 
			if (dragShape != null)
				dragShape (this, e);
		}

		protected virtual void OnEndDragShape(ShapeEventArgs e) 
		{ 
			if (endDragShape != null)
				endDragShape (this, e);
		}

		protected virtual void OnShapeBoundsChanged(ShapeEventArgs e) 
		{ 
			if (shapeBoundsChanged != null)
				shapeBoundsChanged (this, e);
		}

		protected virtual void OnShapeRemoved(ShapeEventArgs e) 
		{ 
			if (shapeRemoved != null)
				shapeRemoved (this, e);
		}

		protected virtual void OnSelectionChanged(ShapeEventArgs e) 
		{ 
			if (selectionChanged != null)
				selectionChanged (this, e);
		}

		protected virtual void OnBeginDrawing(ShapeEventArgs e) 
		{ 
			if (beginDrawing != null)
				beginDrawing (this, e);
		}

		#endregion

		#region Event handling code


		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
		}

		protected override void OnBackgroundImageChanged(EventArgs e)
		{
			UpdateCanvasSize();
			base.OnBackgroundImageChanged (e);
		} // OnBackgroundImageChanged

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Take translation into consideration
			mouseDownPoint = new Point(
				e.X - AutoScrollPosition.X,
				e.Y - AutoScrollPosition.Y);
			dragging = false;
			Capture = true;
			// Focus lets the Delete key reach the canvas.
			Focus();
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e) 
		{
			if(DesignMode) return;
			if(!Enabled) return;

			// Take translation into consideration
			Point location = new Point(
				e.X - AutoScrollPosition.X,
				e.Y - AutoScrollPosition.Y);
		
			BeginUpdate();

			bool shapeFound = false;
			int shapeSelectCount = 0;
			bool beingDragged = false;

			// Count the number of selected shapes
			// and also what if a shape is currently being dragged
			foreach(Shape shape in shapes)
			{
				if(shape.Selected) 
				{
					shapeFound = true;
					shapeSelectCount++;
				}

				if(shape.Dragging != HitTestCode.None)
				{
					beingDragged = true;
				}
			}

			try
			{
				// Create a selection rectangle
				Rectangle rc = Shape.RectangleFromPoints(location, mouseDownPoint);

				// We need to figure out when to start dragging
				// which is not defaultly called on mouse down
				if(!dragging && e.Button != MouseButtons.None)
				{
					// The drag starts only once the pointer has moved at least Shape.DragSize from
					// the press point on either axis, so small jitters during a click don't start
					// a drag.
					bool valid = rc.Width >=  Shape.DragSize.Width ||
						rc.Height >= Shape.DragSize.Height;

					// We are in drag mode now
					if(valid)
					dragging = true;					
				}


				// If we are in drawing mode and we are currently dragging a shape
				// then create a new shape shape
				if(drawMode)
				{
					// In draw mode, no shape is created until the drag threshold is crossed. The
					// cursor is forced to a cross while waiting.
					if(!dragging)
					{
						if(Cursor != Cursors.Cross)
						{
							Cursor = Cursors.Cross;
						}

						// Show the pointer
						base.OnMouseMove (e);
						return;
					}

					// No shape yet found
					// Create a new shape
					if(!shapeFound && e.Button == MouseButtons.Left)
					{
						// Determine for sure what kind of drag operation we are entailing
						HitTestCode htc = Shape.HitTestCodeFromDragPoints(mouseDownPoint, location);

						ShapeEventArgs args = new ShapeEventArgs();
						// Subscribers supply the new shape through args.Shape. If no handler
						// assigns one, nothing is drawn.
						OnBeginDrawing(args);
						
						if(args.Shape != null)
						{
							// Shape found
							shapeFound = true;

							// Begin drawing new shape
							args.Shape.Rectangle = rc;
							args.Shape.Selected = true;
							// Add shape to the shape collection
							shapes.Add(args.Shape);

							// Notify that the selection changed
							OnSelectionChanged(args.Shape.eventArgs);

							// The drag starts at the press point, not the current one. The hit
							// code comes from the drag direction, so later Drag calls resize the
							// new shape from mouseDownPoint.
							args.Shape.BeginDrag(mouseDownPoint, htc);
							Cursor = args.Shape.GetCursor(htc);

							// Drag a shape
							beingDragged = true;
							OnBeginDragShape(args.Shape.eventArgs);
						}
					} // if
				} // if
				
				// Not in mouse move mode
				// Mouse should be down
				// Should be searched, etc...?
				if(e.Button == MouseButtons.None)
				{
					foreach(Shape shape in shapes)
					{
						HitTestCode htc = shape.HitTest(location);
						if(htc != HitTestCode.None)
						{
							// With several shapes selected, hovering over any shape shows the move
							// cursor, because a drag will move all selected shapes together.
							if(shapeSelectCount > 1)
							{
								Cursor = Cursors.SizeAll;
							}
							else
							{
								Cursor = shape.GetCursor(htc);
							}
						
							return;
						}
					}

				        Cursor = Cursors.Arrow;
				        base.OnMouseMove (e);
				} // if
				else if(!beingDragged)
				{
					HitTestCode htc = HitTestCode.None;
					Shape src = null;
					bool alreadySelected = false;

					foreach(Shape shape in shapes)
					{
						// Hit testing uses the press point, not the current location, so the shape
						// under the original click is the one that gets picked up.
						htc = shape.HitTest(mouseDownPoint);
						if(htc != HitTestCode.None)
						{
							alreadySelected = shape.Selected;
							shape.Selected = true;

							src = shape;
							break;
						}
					} // foreach

					// All the shapes are to be unselected
					if(!alreadySelected && Control.ModifierKeys != Keys.Shift && Control.ModifierKeys != Keys.Control)
					{
						foreach(Shape shape in shapes)
						{
							if(!ReferenceEquals(shape, src))
							{
								shape.Selected = false;
							}
						}
					} // if

					if(src != null)
					{
						// Move all the shapes at the same time
						if(shapeSelectCount > 1)
						{
							htc = HitTestCode.Move;
							Cursor = Cursors.SizeAll;
						}

						foreach(Shape shape in shapes)
						{
							if(shape.Selected) 
							{
								shapeFound = true;
								shape.BeginDrag(mouseDownPoint, htc);
								beingDragged = true;
								OnBeginDragShape(shape.eventArgs);
							}
						}
					} // if

					if(!shapeFound)
					{
					    	base.OnMouseMove (e);
					}
				} // else

				// shapeFound is also true when shapes were already selected before the move, so
				// every selected shape follows the pointer on each move.
				if(shapeFound)
				{
					// Drag the shapes
					foreach(Shape shape in shapes)
					{
						if(shape.Selected)
						{
							// Move the shape object
							Invalidate(shape);
							shape.Drag(location);
							Invalidate(shape);
							OnDragShape(shape.eventArgs);
						}
					}
				}
			}
			finally
			{
				EndUpdate();
			}
		} // OnMouseMove
	
		protected override void OnMouseUp(MouseEventArgs e) 
		{
			if(DesignMode) return;
			if(!Enabled) return;
			// Take translation into consideration
			Point location = new Point(
				e.X - AutoScrollPosition.X,
				e.Y - AutoScrollPosition.Y);

			BeginUpdate();

			// No longer capture input
			Capture = false;

			dragging = false;
			Cursor = drawMode ? Cursors.Cross : Cursors.Arrow;

			bool beingDragged = false;

			// Determine if any shapes are currently being dragged
			foreach(Shape shape in shapes)
			{
				if(shape.Dragging != HitTestCode.None) 
					beingDragged = true;
			}

			// Shape is currently being dragged
			// Close the shape off
			if(beingDragged)
			{
				// Finishing any drag turns draw mode off, so each draw gesture creates at most one
				// shape.
				DrawMode = false;
				foreach(Shape shape in shapes)
				{
					if(shape.Dragging != HitTestCode.None)
					{
						// Will invalidate the shape only if it's bounds are modified
						Invalidate(shape);
						shape.Drag(location);

						// Done dragging shape
						// Allow it to finish
						shape.EndDrag();

						// Invalidate the object so that it can show the hittest 
						// handles
						Invalidate(shape);

						// Invoke a new event
						OnEndDragShape(shape.eventArgs);
					} // if
				} // foreach
			} // if
			else
			{
				// No shape is being dragged, it is probably just a normal selection mode
				HitTestCode htc;
				foreach(Shape shape in shapes)
				{
					htc = shape.HitTest(mouseDownPoint);
					if(htc != HitTestCode.None)
					{
						if(e.Button == MouseButtons.Left)
						{
							// Unselect all the other shape if
							// they are not to be kept selected
							if(ModifierKeys != Keys.Shift && ModifierKeys != Keys.Control)
							{
								foreach(Shape src in shapes)
								{
									if(!ReferenceEquals(src, shape))
									{
										src.Selected = false;
									}
								}
							}

							// Select the shape based on the hit test found
							shape.Selected = true;
						}
						else if(e.Button == MouseButtons.Right)
						{
							// Select the right clicked shapes
							shape.Selected = true;
							if((ContextMenu != null))
							{
								// location is in canvas coordinates, not client coordinates, so
								// the menu is offset by the scroll amount when the view is
								// scrolled.
								ContextMenu.Show(this, location);
							}
						}

						// This early return must balance the BeginUpdate above, because it skips
						// the EndUpdate at the end of the method.
						EndUpdate();
						return;
					}
				}
	
				// None of the shapes are selected
				foreach(Shape shape in shapes)
				{
					shape.Selected = false;
				}

				// Nothing found
				base.OnMouseUp (e);
			}

			EndUpdate();
		} // OnMouseUp

		public void Invalidate(Shape s)
		{
			if(s != null)
			{
				// Invalidate region takes into consideration auto-scroll
				Rectangle rc = s.Bounds;
				// Bounds are in canvas coordinates. Adding the (non-positive) scroll position
				// converts them to client coordinates for Invalidate.
				rc.Offset(AutoScrollPosition);
				Invalidate(rc);
			}
		} // Invalidate

		/// <summary>
		/// Selects all the shapes in the canvas
		/// </summary>
		public void SelectAll()
		{
			BeginUpdate();
			foreach(Shape shape in shapes)
			{
				shape.Selected = true;
			}
			EndUpdate();
		} // SelectAll

		
		public void ScrollIntoView(Shape s)
		{	
			// The area that is viewable
			Rectangle canvasBounds = new Rectangle(
				-AutoScrollPosition.X, -AutoScrollPosition.Y,
				this.ClientSize.Width-20, this.ClientSize.Height-20);

			// Only the top-left corner is tested. The 20-pixel margin allows for scrollbars.
			if(!canvasBounds.Contains(s.Rectangle.Location))
			{
				// Centers the shape's top-left corner in the client area. For example, with a
				// 400x300 client area and a shape at (1000,800), the scroll position becomes
				// (800,650).
				Point pt = new Point(s.Rectangle.Left - this.ClientSize.Width/2, 
					s.Rectangle.Top - this.ClientSize.Height/2);
				AutoScrollPosition = pt;
			}
		}
		
		/// <summary>
		/// Unselects all the shapes in the canvas
		/// </summary>
		public void UnselectAll()
		{
			BeginUpdate();
			foreach(Shape shape in shapes)
			{
				shape.Selected = false;
			}
			EndUpdate();
		} // UnselectAll

		// We handle all input by our own, hence we need to override this
		// object method.
		protected override bool IsInputKey(Keys keyData)
		{
			// We handle all input, so indicate this here
			switch (keyData) 
			{
				// Arrow keys are claimed as input keys, so they reach this control instead of
				// moving focus.
				case Keys.Up: 
					return true;
				case Keys.Down: 
					return true;
				case Keys.Left: 
					return true;
				case Keys.Right: 
					return true;
			}
			return base.IsInputKey(keyData);
		} // IsInputKey

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// Paint background manually so that no attempt should be taken by
			// windows to clear it first.
			try
			{
				// The background image should not be scrolled
				Rectangle rc = pevent.ClipRectangle;
				// rc maps the clip rectangle into unscrolled image coordinates, so the background
				// image scrolls together with the shapes.
				rc.Offset(-AutoScrollPosition.X, -AutoScrollPosition.Y);

				

				// Draw a shadow border around the background image
				if(this.BackgroundImage != null)
				{
					using(Pen pen = new Pen(Color.DarkGray, 4))
						pevent.Graphics.DrawLines(pen, new Point[] {
								 new Point(this.BackgroundImage.Width+4, 0),
								 new Point(this.BackgroundImage.Width+4, this.BackgroundImage.Height+4),
								 new Point(4, this.BackgroundImage.Height+4)});
				}

				// The clear is painted after the shadow lines, so it can paint over any part of
				// the shadow that lies inside the clip rectangle.
				using(Brush brush = new SolidBrush(this.BackColor))
				{
					// Clear the background
					pevent.Graphics.FillRectangle(brush, pevent.ClipRectangle);
				}
				if(this.BackgroundImage != null)
				{
					pevent.Graphics.DrawImage(this.BackgroundImage, pevent.ClipRectangle,
							rc, GraphicsUnit.Pixel);
				}
				
			}
			catch(Exception)
			{
				// Doesn't matter
			}
		} // OnPaintBackground

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters")]
		protected override void OnPaint(PaintEventArgs e)
		{
		    e.Graphics.InterpolationMode = InterpolationMode.High;
		    e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
		    
		    // Shapes store unscrolled coordinates, and the transform applies the scroll offset for
		    // all shape drawing.
		    e.Graphics.TranslateTransform (AutoScrollPosition.X,
						   AutoScrollPosition.Y);

		    // Draw all the shapes
		    if (ShowShapes == true) {
			// Shapes are drawn from last to first, so the first shape in the collection paints on
			// top. Hit testing iterates from first to last, which matches this stacking order.
			for(int i = shapes.Count-1; i >= 0; i--)
			{
			    // A shape that throws while drawing is skipped, so the remaining shapes still
			    // paint.
			    try
			    {
				shapes[i].Draw(e.Graphics, shapes[i].Enabled && Enabled);
			    }
			    catch(Exception)
			    {
			    }
			}
		    }

		    base.OnPaint(e);
		} // OnPaint

		#endregion

		#region Utility functions

		/// <summary>
		/// Suspend the updating or painting of the object until EndUpdate is
		/// called. Thread safe and is reentrant, will allocate subsequent call.
		/// </summary>
		public void BeginUpdate()
		{
			Interlocked.Increment(ref suspendPaint);
		}

		/// <summary>
		/// Resume updating or painting of the object. This function should always be
		/// coupled with BeginUpdate. Thread safe and is reentrant, will deallocate subsequent
		/// calls.
		/// </summary>
		public void EndUpdate()
		{
			// EndUpdate on a zero count still calls Update and leaves the count at zero, so an
			// unmatched EndUpdate never drives the counter negative. Update runs when the last
			// nested caller finishes or when nothing was suspended.
			if(Interlocked.CompareExchange(ref suspendPaint, 0, 0) == 0)
			{
				Update();
			}
			else
			{
				if( Interlocked.Decrement(ref suspendPaint) == 0)
				{
					Update();
				}
			}
		}

		/// <summary>
		/// Expand canvas so that new shape will always fit in canvas.
		/// </summary>
		private void UpdateCanvasSize()
		{
			// Reentrancy guard: moving shapes below sets s.Rectangle, which can raise
			// bounds-changed notifications that call back into this method. The compare-exchange
			// lets only the outermost call run, and later calls return at once.
			if(Interlocked.CompareExchange(ref alreadyUpdatingCanvasSize, 1, 0) != 0) return;

			BeginUpdate();

			// Figure out the size of the canvas
			Size canvasSize = CanvasSize;
			Rectangle newBounds;	// Shape bounds after shifting it over
			int left, top;			// New x,y location of shape
			foreach(Shape s in shapes)
			{
				newBounds = s.Rectangle;
				left = newBounds.Left; top = newBounds.Top;

				// Shift the shape over if it will not fit onto the screen
				// +1 is to compensate for shape dimensions, i.e. width -1
				// will not be a complete width
				if(newBounds.Right >= left + canvasSize.Width)
				{
					// Clamps the shape back inside the canvas, keeping the full width. For
					// example, with canvas width 300 and shape width 50, left becomes 300 - 50 - 1
					// = 249. If the shape is wider than the canvas, the Math.Max holds left at 0.
					left = Math.Max(0, canvasSize.Width - newBounds.Width - 1);
				}
				// The test compares against top + canvas height rather than 0 + height, so it
				// fires only when the shape is taller than the canvas itself. Shapes that merely
				// overhang the bottom edge are left in place.
				if(newBounds.Bottom >= top + canvasSize.Height) 
				{
					top = Math.Max(0, canvasSize.Height - newBounds.Height - 1);
				}

				// Modify the shift over
				if(left != newBounds.Left || top != newBounds.Top)
				{
					s.Rectangle = new Rectangle(left, top,
						newBounds.Width, newBounds.Height);
				}
			} // foreach

			// The content is set at canvasSize, so the scrollbars grow when CanvasSize grows. The
			// guard flag is cleared before EndUpdate, so a repaint triggered there can start a
			// fresh update.
			AutoScrollMinSize = canvasSize;
			Interlocked.Exchange(ref alreadyUpdatingCanvasSize, 0);
			EndUpdate();
		}
		#endregion
	} // class
} // namespace
