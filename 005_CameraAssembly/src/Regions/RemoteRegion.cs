using System;
using System.Collections;
using System.Drawing;
using CambienceEcology.Dictionary;
using GroupLab.Networking;

namespace CameraAssembly.Regions
{
	/// <summary>
	/// When "prepended" with the ID of a camera and userID, the GUID of a region
	/// should apply to no more than one region.
	/// This is so that properties may be easily set up on the general case
	/// ("camid^regionid^metric")
	/// and over-ridden on the specific by simply setting the same metric only
	/// using the full key
	/// ("userid^camid^regionid^metric")
	/// and SUBSCRIBING (in this case) to
	/// "userid^camid^*".
	/// </summary>
	public partial class RemoteRegion : IDisposable
	{
		/// <summary>
		/// Registry of live regions, searched by FromID; entries leave only through Dispose.
		/// </summary>
		private static ArrayList Instances = new ArrayList();

		public static RemoteRegion FromID(Guid id)
		{
			foreach (RemoteRegion rr in Instances)
				if(rr.ID.Equals(id))
					return rr;
			return null;
		}

		public event PropertyChangedHandler RegionChanged;
		public event PropertyChangedHandler PropertyChanged;
		public event RemoteRegionEventHandler Removed;

		public event RemoteRegionEventHandler IsInUseChanged;

		private RemoteCamera remcam;
		private Guid regID;
		private string sName;
		private string sType;
		private string sDesc;
		private Rectangle rBounds;
		private int granularity;
		private Color regioncolor;
		private Hashtable hProperties;
		private GroupLab.Networking.Subscription subRegion;

		public RemoteCamera Parent { get { return remcam; } }

		public Guid ID { get { return regID; } }
		public string Caption { get { return sName; } }
		public string Type { get { return sType; } }
		public string Description { get { return sDesc; } }
		public Rectangle Bounds { get { return rBounds; } }
		public Color Color { get { return regioncolor; } }
		public object this[string key] { get { return hProperties.ContainsKey(key) ? hProperties[key] : null; } }
		/// <summary>
		/// Integer arithmetic: a 100x50 region with granularity 4 gives 5000/4 = 1250. A
		/// granularity of zero throws DivideByZeroException.
		/// </summary>
		public int SampleTotal { get { return rBounds.Width * rBounds.Height / granularity; } }

		private bool isInUse = false;
		public bool IsInUse { get { return isInUse; } set { if (isInUse == value) return; isInUse = value; if (IsInUseChanged != null) IsInUseChanged(this); } }

		public void Dispose()
		{
			// Removed is raised while the region is still in the registry, so handlers can still
			// find it through FromID.
			if (Removed != null) Removed(this);
			Instances.Remove(this);
		}

		/// <summary>
		/// Returns a point in the center of the region bounds.
		/// </summary>
		public Point Origin
		{
			// Integer halving rounds toward zero: bounds at (10,20) sized 5x7 give (12,23).
			get { return new Point(rBounds.Left + rBounds.Width / 2, rBounds.Top + rBounds.Height / 2); }
		}

		public bool ContainsMetric(string key)
		{
			if (hProperties.ContainsKey(key)) return true;
			return false;
		}

		public void Purge()
		{
			// The key is the server's region pattern with the parent camera id and this region's
			// id substituted in.
			CambienceClient.Instance.Dictionary.Remove(CambienceServer.REGION_PATTERN.Replace("{{camid}}", this.Parent.ID.ToString()).Replace("{{regid}}", this.ID.ToString()));
		}

		private void subRegion_Notified(object sender, SubscriptionEventArgs e)
		{
			if (e.Reason == SubscriptionNotification.ATTRIBUTE)
			{
				// Attribute names may arrive with leading dots; they are stripped before matching.
				string attr = e.AttributeName.TrimStart('.');
				if (attr == "name")
				{
					sName = e.Value.ToString();
					if (RegionChanged != null)
						RegionChanged(this, attr, e.Value);
				}
				else if (attr == "type")
				{
					sType = e.Value.ToString();
					if (RegionChanged != null)
						RegionChanged(this, attr, e.Value);
				}
				else if (attr == "description")
				{
					sDesc = e.Value.ToString();
					if (RegionChanged != null)
						RegionChanged(this, attr, e.Value);
				}
				else if(attr == "color")
				{
					// Unboxing cast: the value must already be a Color, or an InvalidCastException
					// is thrown.
					regioncolor = (Color)e.Value;
					if (RegionChanged != null)
						RegionChanged(this, attr, e.Value);
				}
				else if (attr == "bounds")
				{
					rBounds = (Rectangle)e.Value;
					if (RegionChanged != null)
						RegionChanged(this, attr, e.Value);
				}
				else
				{
					// Any attribute not among the fixed fields is kept as a metric. It is inserted
					// or overwritten and reported through PropertyChanged rather than
					// RegionChanged.
					if (hProperties.ContainsKey(attr))
						hProperties[attr] = e.Value;
					else
						hProperties.Add(attr, e.Value);
					if (PropertyChanged != null)
						PropertyChanged(this, attr, e.Value);
				}
			}
		}
	}
}
