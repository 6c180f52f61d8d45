using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.DirectDraw;

namespace GraphicsEngine
{
	public sealed partial class DoubleBuffer
	{
		private void CreateBuffers(Control newparent, int width, int height, int newcolordepth)
		{
			screenres = new Size(width, height);
			colordepth = newcolordepth;

			SurfaceDescription desc = new SurfaceDescription();
			desc.SurfaceCaps.PrimarySurface = true;
			if (!fullscreen)
			{
				// Windowed: the primary surface is the whole screen, clipped to the parent, and the
				// back buffer is a plain off-screen surface of the given size.
				surfFront = new Surface(desc, display);
				clip = new Clipper(display);
				clip.Window = newparent;
				surfFront.Clipper = clip;

				desc = new SurfaceDescription();
				desc.Width = width;
				desc.Height = height;
				desc.SurfaceCaps.OffScreenPlain = true;
				surfBack = new Surface(desc, display);
			}
			else
			{
				// Full-screen: a flipping primary surface with one attached back buffer.
				desc.SurfaceCaps.Flip = true;
				desc.SurfaceCaps.Complex = true;
				desc.BackBufferCount = 1;
				surfFront = new Surface(desc, display);

				SurfaceCaps caps = new SurfaceCaps();
				caps.BackBuffer = true;
				surfBack = surfFront.GetAttachedSurface(caps);
			}
		}
	}
}
