/*
 * Describes one named layer blitted by DoubleBuffer: its surface, where it lands on the back
 * buffer (bounds), which part of the surface is copied (source), whether it is shown, and its
 * RenderOrder. CompareTo orders entries by RenderOrder, and the sort in AddSurface relies on it.
 */
using System;
using System.Drawing;
using Microsoft.DirectX.DirectDraw;

namespace GraphicsEngine
{
	public class SurfaceEntry : System.IComparable
	{
		/// <summary>
		/// The location is the destination on the back buffer, and the size follows the assigned
		/// surface.
		/// </summary>
		private Rectangle bounds;
		private Rectangle source;
		private Surface surface=null;
		private int renderorder=0;
		/// <summary>
		/// The name is the key in the DoubleBuffer hashtable.
		/// </summary>
		private string surfname="";
		private Color clearcolor=Color.Black;
		private bool isVisible=true;

		public SurfaceEntry(string newname, int neworder)
		{
			surfname=newname;
			renderorder=neworder;
		}

		public string Name { get { return surfname; } set { surfname=value; } }
		public int RenderOrder { get{ return renderorder; } set { renderorder=value;} }
		public bool Visible { get { return isVisible; } set { isVisible=value; } }

		public Rectangle Bounds { get{ return bounds; } set{ bounds=value; } }
		public Point Location { get{ return bounds.Location; } set{ bounds.Location=value; } }
		public int Left { get { return bounds.Left; } set{ bounds.X=value; } }
		public int Right { get{ return bounds.Right; } }
		public int Top { get{ return bounds.Top; } set{ bounds.Y=value; } }
		public int Bottom { get{ return bounds.Bottom; } }

		public Size Size { get{ return bounds.Size; } set{ bounds.Size=value; } }
		public int Width { get{ return bounds.Width; } set{ bounds.Width=value; } }
		public int Height { get{ return bounds.Height; } set{ bounds.Height=value; } }

		public Rectangle Source { get{ return source; } set{ source=value; } }
		public Point SourceLocation{ get{ return source.Location; } set{ source.Location=value; } }
		public int SourceLeft { get { return source.Left; } set{ source.X=value; } }
		public int SourceRight { get{ return source.Right; } }
		public int SourceTop { get{ return source.Top; } set{ source.Y=value; } }
		public int SourceBottom { get{ return source.Bottom; } }

		public Size SourceSize { get{ return source.Size; } set{ source.Size=value; } }
		public int SourceWidth { get{ return source.Width; } set{ source.Width=value; } }
		public int SourceHeight { get{ return source.Height; } set{ source.Height=value; } }

		/// <summary>
		/// Assigning a non-null surface overwrites the bounds size with the surface's dimensions,
		/// so a different Size must be set afterwards. Assigning null leaves the bounds unchanged.
		/// </summary>
		public Surface Surface { get{ return surface; } set{ surface=value; if (surface!=null) bounds.Size=new Size(surface.SurfaceDescription.Width, surface.SurfaceDescription.Height); } }
		public Color ClearColor { get{ return clearcolor; } set{ clearcolor=value; } }

		/// <summary>
		/// The two entries exchange their RenderOrder values, but DoubleBuffer's list is re-sorted
		/// only when another surface is added.
		/// </summary>
		public void SwapOrder(SurfaceEntry se)
		{ int i=se.RenderOrder; se.RenderOrder=RenderOrder; RenderOrder=i;}

		/// <summary>
		/// Requires a surface to be assigned first.
		/// </summary>
		public void Clear() { surface.ColorFill(clearcolor); }

		/// <summary>
		/// Gives ascending order by RenderOrder. An argument that is not a SurfaceEntry throws
		/// InvalidCastException.
		/// </summary>
		public int CompareTo(object obj) { return renderorder.CompareTo(((SurfaceEntry)obj).RenderOrder);}
	}
}
