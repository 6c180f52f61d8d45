/*
 * Represents one remote camera and mirrors its regions from a region subscription into a table
 * keyed by each region's ID string. Instances is a static list searched by FromID. Region arrivals
 * and removals raise events, Purge deletes the camera's image and region entries from the shared
 * dictionary, and Dispose detaches handlers, unregisters the camera and disposes every region.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows.Forms;
using GroupLab.Networking;
using CambienceEcology.Dictionary;
using EventLogger = SystemUtilities.EventLogger;

namespace CameraAssembly.Regions
{
	public partial class RemoteCamera : IDisposable
	{
		private static ArrayList Instances = new ArrayList();
		//^ note -- we can do this because it's static, and we will only ever have one camera object for each camera subscribed

		public static RemoteCamera FromID(string id)
		{
			// Linear scan that returns the first camera whose ID matches, or null when none does.
			foreach( RemoteCamera rc in Instances)
				if (rc.ID.Equals(id))
					return rc;
			return null;
		}

		public event RemoteCameraEventHandler FrameUpdated;
		public event RemoteCameraEventHandler Removed;

		public event RemoteRegionEventHandler RemoteRegionAdded;
		public event RemoteRegionEventHandler RemoteRegionRemoved;

		public event RemoteCameraEventHandler UserUpdated;

		public event RemoteCameraEventHandler IsInUseChanged;

		public Image Frame { get { return lastframe; } }
		public CambienceEcology.Dictionary.DictionaryUser User { get { return DictionaryServer.Instance.GetUser(id); } }
		public string ID { get { return id; } }
		public Size FrameSize { get { return sFrameSize; } }
		public ICollection Regions { get { return hRegions.Values; } }

		public bool SubscribeImage { get { return subImage.Enabled; } set { subImage.Enabled = value; } }

		private string id;
		private Image lastframe;
		private Size sFrameSize;

		private Hashtable hRegions;

		private bool isInUse = false;
		/// <summary>
		/// The event fires only on a real change, so setting the same value twice raises it once.
		/// </summary>
		public bool IsInUse { get { return isInUse; } set { if (isInUse == value) return; isInUse = value; if (IsInUseChanged != null) IsInUseChanged(this); } }

		public void Purge()
		{
			foreach (RemoteRegion rr in hRegions.Values)
				rr.Purge();
			// Each key is built by substituting this camera's id into a server pattern, so only
			// this camera's image and region entries are removed.
			CambienceClient.Instance.Dictionary.Remove(CambienceServer.IMAGE_PATTERN.Replace("{{id}}", id));
			CambienceClient.Instance.Dictionary.Remove(CambienceServer.ANY_REGION_PATTERN.Replace("{{userid}}", id));
		}

		private GroupLab.Networking.Subscription subImage = null;
		private GroupLab.Networking.Subscription subRegions = null;

		private void subRegions_Notified(object sender, SubscriptionEventArgs e)
		{
			RemoteRegion rr = null;
			switch (e.Reason)
			{
				case SubscriptionNotification.SNAPSHOT:
					if (e.Value == null)
					{
						EventLogger.Log("Remote region added with null value!");
						break;
					}
					rr = new RemoteRegion(this, (Map)e.Value);
					// A region ID that is already present returns early, so a repeated snapshot
					// neither replaces the stored region nor raises RemoteRegionAdded again.
					if (hRegions.ContainsKey(rr.ID.ToString()))
					{
						return;
					}
					hRegions.Add(rr.ID.ToString(), rr);
					if (RemoteRegionAdded != null) RemoteRegionAdded(rr);
					break;
				case SubscriptionNotification.ADD:
					// Only an ADD with no previous value counts as a new region; an ADD that
					// replaces an existing value is ignored here.
					if (e.PreviousValue == null && e.Value != null)
					{
						rr = new RemoteRegion(this, (Map)e.Value);
						if (hRegions.ContainsKey(rr.ID.ToString()))
						{
							return;
						}
						hRegions.Add(rr.ID.ToString(), rr);
						if (RemoteRegionAdded != null) RemoteRegionAdded(rr);
					}
					break;
				case SubscriptionNotification.REMOVE:
					// The key comes from the "id" field of the removed map; a Hashtable returns
					// null for a missing key, so unknown regions are skipped.
					rr = (RemoteRegion)hRegions[((Map)e.PreviousValue)["id"].ToString()];
					if (rr != null)
					{
						hRegions.Remove(rr.ID.ToString());
						if (RemoteRegionRemoved != null) RemoteRegionRemoved(rr);
						// Disposal happens after RemoteRegionRemoved, so listeners still receive a
						// live region.
						rr.Dispose();
					}
					break;
				case SubscriptionNotification.ATTRIBUTE:
					break;
				default:
					break;
			}
		}

		public override string ToString()
		{
			CambienceEcology.Dictionary.DictionaryUser du = this.User;
			return du.UserName + " at " + du.UserLocation + " on " + du.Computer;
		}

		public void Dispose()
		{
			subRegions.Notified -= new SubscriptionEventHandler(subRegions_Notified);
			subImage.Notified -= new SubscriptionEventHandler(subImage_Notified);
			if (User != null) User.Updated -= new DictionaryUserEventHandler(user_Updated);
			Instances.Remove(this);
			// The camera's Removed event fires before any of its regions are reported removed.
			if (Removed != null) Removed(this);
			
			foreach (RemoteRegion rr in hRegions.Values)
			{
				if (RemoteRegionRemoved != null) RemoteRegionRemoved(rr);
				rr.Dispose();
			}
			// The table is cleared only after the loop, because a Hashtable cannot be changed
			// while its values are being enumerated.
			hRegions.Clear();
		}

		private void user_Updated(DictionaryUser user)
		{
			if (this.UserUpdated != null)
				this.UserUpdated(this);
		}
	}
}
