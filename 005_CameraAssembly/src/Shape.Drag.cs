using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace CameraAssembly {
	/// <summary>
	/// Creating a shape and dragging it with the mouse.
	/// </summary>
	internal partial class Shape {

		/// <summary>
		/// A visible, enabled, movable and resizable shape with the canvas's usual look.
		/// </summary>
		public Shape () {
			eventArgs = new ShapeEventArgs (this);
			visible = true;
			enabled = true;
			fillColor = Color.Transparent;
			font = DefaultFont;
			text = "";
			movable = true;
			resizable = true;
			handleVisibility = HandleVisibility.WhenSelected;
			handleSize = new Size (9, 9);
			borderThickness = 5;
			borderStyle = HatchStyle.DarkDownwardDiagonal;
			textVisible = true;
			textPlacement = ContentAlignment.TopCenter;
		}

		internal void BeginDrag (Point p, HitTestCode ht) {
			dragHt = ht;
			dragP = p;
			dragR = rectangle;
		}

		/// <summary>
		/// Move offsets the rectangle by the pointer's travel; the Size codes put the named edges
		/// at the pointer. The shape stays at x, y >= 0.
		/// </summary>
		internal void Drag (Point p) {
			if (dragHt == HitTestCode.None)
				return;
			if (dragHt == HitTestCode.Move) {
				if (!movable)
					return;
				Rectangle = new Rectangle (Math.Max (0, dragR.X + p.X - dragP.X), Math.Max (0, dragR.Y + p.Y - dragP.Y), dragR.Width, dragR.Height);
				return;
			}
			if (!resizable)
				return;
			p = new Point (Math.Max (0, p.X), Math.Max (0, p.Y));
			int left = dragR.Left, top = dragR.Top, right = dragR.Right, bottom = dragR.Bottom;
			if (dragHt == HitTestCode.SizeNW || dragHt == HitTestCode.SizeW || dragHt == HitTestCode.SizeSW)
				left = p.X;
			if (dragHt == HitTestCode.SizeNE || dragHt == HitTestCode.SizeE || dragHt == HitTestCode.SizeSE)
				right = p.X;
			if (dragHt == HitTestCode.SizeNW || dragHt == HitTestCode.SizeN || dragHt == HitTestCode.SizeNE)
				top = p.Y;
			if (dragHt == HitTestCode.SizeSW || dragHt == HitTestCode.SizeS || dragHt == HitTestCode.SizeSE)
				bottom = p.Y;
			Rectangle = RectangleFromPoints (new Point (left, top), new Point (right, bottom));
		}
	}
}
