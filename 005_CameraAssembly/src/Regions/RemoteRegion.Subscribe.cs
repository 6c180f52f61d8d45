using System;
using System.Collections;
using System.Drawing;
using GroupLab.Networking;

namespace CameraAssembly.Regions
{
	public partial class RemoteRegion
	{
		/// <summary>
		/// Takes the region's published properties and follows their changes.
		/// </summary>
		public RemoteRegion(RemoteCamera parent, Map props)
		{
			remcam = parent;
			regID = new Guid(props["id"].ToString());
			sName = (string)props["name"];
			sDesc = (string)props["description"];
			sType = (string)props["type"];
			regioncolor = (Color)props["color"];
			rBounds = (Rectangle)props["bounds"];
			granularity = (int)props["granularity"];
			hProperties = new Hashtable();
			foreach (string key in new string[] { "samplecount", "sampleactive", "sampleratio", "samplecenter", "sampledirection" })
				hProperties[key] = props[key];
			Instances.Add(this);

			subRegion = new Subscription();
			subRegion.Pattern = CambienceServer.REGION_PATTERN.Replace("{{camid}}", parent.ID).Replace("{{regid}}", ID.ToString());
			subRegion.Notified += new SubscriptionEventHandler(subRegion_Notified);
			subRegion.Dictionary = CambienceClient.Instance.Dictionary;
		}
	}
}
