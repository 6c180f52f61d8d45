using System;
using System.Collections;
using System.Drawing;
using System.IO;
using GroupLab.Networking;
using CambienceEcology.Dictionary;

namespace CameraAssembly.Regions
{
	public partial class RemoteCamera
	{
		/// <summary>
		/// Follows the camera of a user found in the dictionary: its published picture and its
		/// regions.
		/// </summary>
		public RemoteCamera(DictionaryUser user)
		{
			id = user.Computer;
			hRegions = new Hashtable();
			Instances.Add(this);
			user.Updated += new DictionaryUserEventHandler(user_Updated);

			subImage = new Subscription();
			subImage.Pattern = CambienceServer.IMAGE_PATTERN.Replace("{{id}}", id);
			subImage.Notified += new SubscriptionEventHandler(subImage_Notified);
			subImage.Dictionary = CambienceClient.Instance.Dictionary;

			subRegions = new Subscription();
			subRegions.Pattern = CambienceServer.ANY_REGION_PATTERN.Replace("{{userid}}", id);
			subRegions.Notified += new SubscriptionEventHandler(subRegions_Notified);
			subRegions.Dictionary = CambienceClient.Instance.Dictionary;
		}

		/// <summary>
		/// The picture arrives as JPEG bytes; anything else under the key (the first null, the
		/// ".transient" attribute) is not a picture.
		/// </summary>
		private void subImage_Notified(object sender, SubscriptionEventArgs e)
		{
			byte[] jpeg = e.Value as byte[];
			if (jpeg == null) return;
			// A 32 bpp copy: Mono stretches nothing of a decoded 24 bpp JPEG shown at its own size.
			lastframe = new Bitmap(Image.FromStream(new MemoryStream(jpeg)));
			sFrameSize = lastframe.Size;
			if (FrameUpdated != null) FrameUpdated(this);
		}
	}
}
