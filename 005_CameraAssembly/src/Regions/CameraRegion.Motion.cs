using System;
using System.Drawing;
using System.Xml;

using CambienceEcology.Dictionary;

namespace CameraAssembly.Regions
{
	/// <summary>
	/// Loading from a scheme file, publishing the bounds and measuring the motion inside the region.
	/// </summary>
	public partial class CameraRegion
	{
		private static int regioncount = 0;

		/// <summary>
		/// Reads a region written by ToXML; it is published last, if it was public.
		/// </summary>
		public CameraRegion(XmlNode xNode) : this()
		{
			SetID(new Guid(xNode.Attributes["id"].InnerText));
			Label = xNode.Attributes["name"].InnerText;
			Description = xNode.Attributes["description"].InnerText;
			string[] b = xNode.Attributes["bounds"].InnerText.Split(';');
			Bounds = new Rectangle(int.Parse(b[0]), int.Parse(b[1]), int.Parse(b[2]), int.Parse(b[3]));
			string[] c = xNode.Attributes["color"].InnerText.Split(';');
			Color = Color.FromArgb(int.Parse(c[0]), int.Parse(c[1]), int.Parse(c[2]));
			Public = bool.Parse(xNode.Attributes["public"].InnerText);
		}

		private void SetID(Guid id)
		{
			gID = id;
			regionpath = CambienceServer.REGION_PATTERN.Replace("{{camid}}", DictionaryServer.Instance.LocalUser.Computer).Replace("{{regid}}", GUID);
			regionprops["id"] = GUID;
		}

		void UpdateBounds()
		{
			regionprops["bounds"] = rBounds;
			if (isPublic)
				CambienceServer.Instance.Dictionary[regionpath + ".bounds"] = rBounds;
			// With no motion the centre rests in the middle of the region.
			pPixCenter = new Point(rBounds.Left + rBounds.Width / 2, rBounds.Top + rBounds.Height / 2);
			// Update samples every Granularity-th pixel inside the frame; the count is known from
			// the bounds alone, so the region is never published with none.
			Rectangle r = Rectangle.Intersect(rBounds, new Rectangle(Point.Empty, CambienceServer.Instance.FrameSize));
			nPixCount = (r.Width * r.Height + CambienceServer.Instance.Granularity - 1) / CambienceServer.Instance.Granularity;
			UpdateProperties();
		}

		/// <summary>
		/// Measures the latest motion frame inside the region (clipped to the frame), sampling
		/// every Granularity-th pixel: how many samples, how many show motion, their centre and
		/// how far that centre moved since the last frame.
		/// </summary>
		internal void Update()
		{
			Bitmap frame = (Bitmap)CambienceServer.Instance.MotionFrame;
			Rectangle r = Rectangle.Intersect(rBounds, new Rectangle(Point.Empty, frame.Size));
			int step = CambienceServer.Instance.Granularity;
			int moving = CambienceServer.threshcol.ToArgb();
			int count = 0, active = 0, i = 0;
			long sumx = 0, sumy = 0;
			for (int y = r.Top; y < r.Bottom; y++)
			{
				for (int x = r.Left; x < r.Right; x++, i++)
				{
					if (i % step != 0) continue;
					count++;
					if (frame.GetPixel(x, y).ToArgb() != moving) continue;
					active++;
					sumx += x;
					sumy += y;
				}
			}
			frame.Dispose();

			Point center = new Point(rBounds.Left + rBounds.Width / 2, rBounds.Top + rBounds.Height / 2);
			if (active > 0)
				center = new Point((int)(sumx / active), (int)(sumy / active));
			pPixDir = new Point(center.X - pPixCenter.X, center.Y - pPixCenter.Y);
			pPixCenter = center;
			nPixCount = count;
			nPixActive = active;
			nPixRatio = (count > 0) ? active * 100 / count : 0;
			UpdateProperties();
		}
	}
}
