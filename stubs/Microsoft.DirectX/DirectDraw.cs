// Stand-in for Managed DirectX: Microsoft.DirectX.DirectDraw. It draws nothing. Devices and
// surfaces keep the state the code sets and reads (cooperative level, display mode, surface
// descriptions, attached back buffer, clipper, drawing colours and widths).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectDraw
{
	[Flags]
	public enum CooperativeLevelFlags
	{
		Normal = 8,
		FullscreenExclusive = 0x11
	}

	[Flags]
	public enum DrawFlags
	{
		Wait = 0x1000000
	}

	[Flags]
	public enum FlipFlags
	{
		Wait = 1
	}

	[Flags]
	public enum DrawFastFlags
	{
		SourceColorKey = 1,
		Wait = 0x10
	}

	public class WasStillDrawingException : ApplicationException
	{
	}

	public class SurfaceLostException : ApplicationException
	{
	}

	public class Device : IDisposable
	{
		private Control window;
		private CooperativeLevelFlags level;
		private Size mode = Screen.PrimaryScreen.Bounds.Size;
		private int bitsPerPixel = 32;

		public void SetCooperativeLevel(Control window, CooperativeLevelFlags level)
		{
			this.window = window;
			this.level = level;
		}

		public void SetDisplayMode(int width, int height, int bitsPerPixel, int refreshRate, bool standardVgaMode)
		{
			if((level & CooperativeLevelFlags.FullscreenExclusive) != CooperativeLevelFlags.FullscreenExclusive)
				throw new InvalidOperationException("The display mode needs full-screen exclusive level.");
			mode = new Size(width, height);
			this.bitsPerPixel = bitsPerPixel;
		}

		/// <summary>
		/// True while a cooperative level is set: no other program takes the display here.
		/// </summary>
		public bool TestCooperativeLevel()
		{
			return window != null;
		}

		public void RestoreAllSurfaces()
		{
		}

		public void Dispose()
		{
			window = null;
		}
	}

	public class SurfaceCaps
	{
		public bool PrimarySurface;
		public bool OffScreenPlain;
		public bool Flip;
		public bool Complex;
		public bool BackBuffer;
	}

	public class SurfaceDescription
	{
		public int Width;
		public int Height;
		public int BackBufferCount;
		public SurfaceCaps SurfaceCaps = new SurfaceCaps();
	}

	public class Clipper : IDisposable
	{
		public Clipper(Device device)
		{
		}

		public Control Window { get; set; }

		public void Dispose()
		{
			Window = null;
		}
	}

	public class Surface : IDisposable
	{
		private SurfaceDescription desc;
		private Surface backBuffer;

		/// <summary>
		/// A primary surface takes the size of the screen; a complex flipping one gets its back
		/// buffer attached.
		/// </summary>
		public Surface(SurfaceDescription desc, Device device)
		{
			this.desc = desc;
			if(desc.SurfaceCaps.PrimarySurface && desc.Width == 0 && desc.Height == 0)
			{
				desc.Width = Screen.PrimaryScreen.Bounds.Width;
				desc.Height = Screen.PrimaryScreen.Bounds.Height;
			}
			if(desc.SurfaceCaps.Complex && desc.SurfaceCaps.Flip && desc.BackBufferCount > 0)
			{
				SurfaceDescription back = new SurfaceDescription();
				back.Width = desc.Width;
				back.Height = desc.Height;
				back.SurfaceCaps.BackBuffer = true;
				backBuffer = new Surface(back, device);
			}
			ForeColor = Color.Black;
			DrawWidth = 1;
		}

		public SurfaceDescription SurfaceDescription { get { return desc; } }
		public Clipper Clipper { get; set; }
		public int DrawWidth { get; set; }
		public Color ForeColor { get; set; }
		public Color FillColor { get; set; }
		public int FillStyle { get; set; }

		public Surface GetAttachedSurface(SurfaceCaps caps)
		{
			if(backBuffer == null || !caps.BackBuffer)
				throw new InvalidOperationException("No such surface is attached.");
			return backBuffer;
		}

		public void Draw(Rectangle destination, Surface source, DrawFlags flags)
		{
		}

		public void DrawFast(int x, int y, Surface source, Rectangle sourceRectangle, DrawFastFlags flags)
		{
		}

		public void Flip(Surface target, FlipFlags flags)
		{
			if(!desc.SurfaceCaps.Flip)
				throw new InvalidOperationException("The surface does not flip.");
		}

		public void ColorFill(Color color)
		{
		}

		public void DrawLine(int x1, int y1, int x2, int y2)
		{
		}

		public void DrawCircle(int x, int y, int radius)
		{
		}

		public void DrawText(int x, int y, string text, bool transparent)
		{
		}

		public void Dispose()
		{
			if(backBuffer != null)
				backBuffer.Dispose();
			backBuffer = null;
		}
	}
}
