/*
 * Represents a named, coloured rectangular region that keeps its settings in a local property map
 * and mirrors them to the shared CambienceServer dictionary while it is public. Each property
 * setter updates the matching field, writes it to the server under the region path plus a key
 * suffix when Public is true, and always writes it into regionprops. Toggling Public adds or
 * removes the whole map on the server, and UpdateProperties pushes only the sample statistics that
 * have changed. ToXML serialises the identity, text, bounds, colour and public flag.
 */
using System;
using System.Drawing;
using System.Xml;

using GroupLab.Networking;

namespace CameraAssembly.Regions
{
    public partial class CameraRegion : IComparable
    {
		#region overriden members

		/// <summary>
		/// Orders regions by name, passing this region's name as the argument to the other region's
		/// Label comparison; any non-region argument throws.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (!(obj is CameraRegion))
				throw new Exception("Cannot compare CameraRegion to " + obj.GetType().ToString() + "!");

			return ((CameraRegion)obj).Label.CompareTo(sName);
		}

		/// <summary>
		/// Equality rests only on the GUID string, so two regions with different names or bounds
		/// but the same id are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is CameraRegion))
				return false;

			return ((CameraRegion)obj).GUID.Equals(GUID);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		#endregion

		#region public interface

		private static Color[] colorpresets = {	
					Color.Red, Color.Orange, Color.Yellow,
					Color.Lime, Color.Green, Color.Aquamarine,
					Color.Blue, Color.Indigo, Color.Violet,
					Color.MediumVioletRed
		};

		private static int colorcount = 0;

		/// <summary>
		/// Hands out preset colours round-robin: the tenth call returns MediumVioletRed and resets
		/// the counter to 0, so the eleventh returns Red again.
		/// </summary>
		internal static Color GetColor()
		{
			Color c = colorpresets[colorcount];
			colorcount = (colorcount + 1) % colorpresets.Length;
			return c;
		}

		private string regionpath;

		private string sName;

		public string Label
		{
			get { return sName; }
			// Trims before storing; the trimmed text is what both the server and the local map
			// receive.
			set
			{
				sName = value.Trim();

				if (Public)
					//	update to server
					CambienceServer.Instance.Dictionary[regionpath + ".name"] = sName;

				//	update locally
				regionprops["name"] = sName;
			}
		}

		private string sDesc;

		public string Description
		{
			get { return sDesc; }
			set 
			{ 
				sDesc = value.Trim();

				if (Public)
					//	update to server
					CambienceServer.Instance.Dictionary[regionpath + ".description"] = sDesc;

				//	update locally
				regionprops["description"] = sDesc;
			}
		}

		private Rectangle rBounds;

		public Rectangle Bounds
		{
			get { return rBounds; }
			// Every setter that changes rBounds calls UpdateBounds afterwards, so any new setter
			// should do the same.
			set 
			{ 
				rBounds = value;
				UpdateBounds();
			}
		}

		protected Map regionprops;

		public System.Drawing.Point Location
		{
			get { return rBounds.Location; }
			set 
			{ 
				rBounds.Location = value; 
				UpdateBounds();
			}
		}

		public System.Drawing.Size Size
		{
			get { return rBounds.Size; }
			set 
			{ 
				rBounds.Size = value; 
				UpdateBounds();
			}
		}

		public int Left
		{
			get { return rBounds.X; }
			set 
			{ 
				rBounds.X = value; 
				UpdateBounds();
			}
		}
		public int Top
		{
			get { return rBounds.Y; }
			set 
			{ 
				rBounds.Y = value; 
				UpdateBounds();
			}
		}
		/// <summary>
		/// Right and Bottom are computed edges with no setter; Left 10 and Width 30 give Right 40.
		/// </summary>
		public int Right
		{
			get { return rBounds.Left + rBounds.Width; }
		}
		public int Bottom
		{
			get { return rBounds.Top + rBounds.Height; }
		}
		public int Width
		{
			get { return rBounds.Width; }
			set 
			{ 
				rBounds.Width = value;
				UpdateBounds();
			}
		}
		public int Height
		{
			get { return rBounds.Height; }
			set 
			{ 
				rBounds.Height = value;
				UpdateBounds();
			}
		}

		private int nPixCount;
		private int nPixRatio;
		private int nPixActive;
		private Point pPixCenter;
		private Point pPixDir;
		private PointF pPixDev;

		private Color regioncolor;

		public Color Color
		{
			get { return regioncolor; }
			set 
			{ 
				regioncolor = value;

				if (Public)
					//	update to server
					CambienceServer.Instance.Dictionary[regionpath + ".color"] = regioncolor;

				//	update locally
				regionprops["color"] = regioncolor;
			}
		}

		private Guid gID;
		public string GUID
		{
			get { return gID.ToString(); }
		}

		bool isPublic;
		public bool Public
		{
			get { return isPublic; }
			// The early return keeps a repeated assignment from adding or removing the map on the
			// server a second time.
			set 
			{ 
				//	no change
				if (isPublic == value) return;

				//	change privacy status
				isPublic = value;

				if (isPublic)
					//	we are now public
					AddToDictionary();
				else
					//	we are now private
					RemoveFromDictionary();
			}
		}

		public object this[string key]
		{
			get { return regionprops[key]; }
		}

		internal void AddToDictionary()
		{
			// The whole local map goes to the server under the region path, then the dictionary's
			// own Id is stored under the ".transient" key.
			CambienceServer.Instance.Dictionary.Add(regionpath, regionprops);
			CambienceServer.Instance.Dictionary[regionpath + ".transient"] = CambienceServer.Instance.Dictionary.Id;
		}

		/// <summary>
		/// Requires regionprops to already hold samplecount, sampleactive and sampleratio as int
		/// and samplecenter and sampledirection as Point, since each value is unboxed with a cast
		/// before the comparison. Only changed values are written, locally and, when public, to the
		/// server.
		/// </summary>
		internal void UpdateProperties()
		{
			// check if local properties have changed

			if(nPixCount != (int)regionprops["samplecount"])
			{
				regionprops["samplecount"] = nPixCount;

				//	update to server
				if(isPublic)
					CambienceServer.Instance.Dictionary[regionpath + ".samplecount"] = nPixCount;
			}

			if(nPixActive != (int)regionprops["sampleactive"])
			{
				regionprops["sampleactive"] = nPixActive;

				//	update to server
				if(isPublic)
					CambienceServer.Instance.Dictionary[regionpath + ".sampleactive"] = nPixActive;
			}

			if(nPixRatio != (int)regionprops["sampleratio"])
			{
				regionprops["sampleratio"] = nPixRatio;

				//	update to server
				if(isPublic)
					CambienceServer.Instance.Dictionary[regionpath + ".sampleratio"] = nPixRatio;
			}

			if(pPixCenter != (Point)regionprops["samplecenter"])
			{
				regionprops["samplecenter"] = pPixCenter;

				//	update to server
				if(isPublic)
					CambienceServer.Instance.Dictionary[regionpath + ".samplecenter"] = pPixCenter;
			}

			if(pPixDir != (Point)regionprops["sampledirection"])
			{
				regionprops["sampledirection"] = pPixDir;

				//	update to server
				if(isPublic)
					CambienceServer.Instance.Dictionary[regionpath + ".sampledirection"] = pPixDir;
			}
		}

		internal void RemoveFromDictionary()
		{
			CambienceServer.Instance.Dictionary.Remove(regionpath);
		}

		/// <summary>
		/// Builds a region element holding attributes only; no child elements are added.
		/// </summary>
		public XmlElement ToXML(XmlDocument xDoc)
		{
			//	create our element
			XmlElement xThis = xDoc.CreateElement("", "region", "");

			//	store attributes
			XmlAttribute xAtt = null;

			xAtt = xDoc.CreateAttribute("", "id", "");
			xAtt.InnerText = gID.ToString();
			xThis.Attributes.Append(xAtt);

			xAtt = xDoc.CreateAttribute("", "name", "");
			xAtt.InnerText = sName;
			xThis.Attributes.Append(xAtt);

			xAtt = xDoc.CreateAttribute("", "description", "");
			xAtt.InnerText = sDesc;
			xThis.Attributes.Append(xAtt);
			
			xAtt = xDoc.CreateAttribute("", "bounds", "");
			// Stored as left;top;width;height, so a 30 by 40 rectangle at (10, 20) becomes
			// "10;20;30;40".
			xAtt.InnerText = rBounds.Left + ";" + rBounds.Top + ";" + rBounds.Width + ";" + rBounds.Height;
			xThis.Attributes.Append(xAtt);

			xAtt = xDoc.CreateAttribute("", "color", "");
			// Only red, green and blue are written, so the alpha channel is not saved.
			xAtt.InnerText = regioncolor.R + ";" + regioncolor.G + ";" + regioncolor.B;
			xThis.Attributes.Append(xAtt);

			xAtt = xDoc.CreateAttribute("", "public", "");
			// Written with bool.ToString, giving "True" or "False".
			xAtt.InnerText = isPublic.ToString();
			xThis.Attributes.Append(xAtt);

			return xThis;
		}

		public override string ToString ()
		{
			return sName;
		}

		#endregion
    }
}
