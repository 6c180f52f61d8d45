using System;
using System.Net;
using System.Collections;
using System.Runtime.CompilerServices;
using GroupLab.Networking;
using CambienceEcology.Dictionary;
using CameraAssembly.Regions;

namespace CameraAssembly
{
	/// <summary>
	/// Keeps track of the remote cameras published through the shared dictionary.
	/// </summary>
	public class CambienceClient : IDisposable
	{
		/// <summary>
		/// Fires when a new remote camera is detected.
		/// </summary>
		public event RemoteCameraEventHandler RemoteCameraAdded;
		/// <summary>
		/// Fires when a remote camera is removed (or lost).
		/// </summary>
		public event RemoteCameraEventHandler RemoteCameraRemoved;
		/// <summary>
		/// Fires when a remote region is detected.
		/// </summary>
		public event RemoteRegionEventHandler RemoteRegionAdded;
		/// <summary>
		/// Fires when a remote region is removed (or lost).
		/// </summary>
		public event RemoteRegionEventHandler RemoteRegionRemoved;

		private static CambienceClient instance = null;
		private static SharedDictionary sd = null;
		private static Hashtable hCameras = new Hashtable();
		private static Hashtable hWatch = new Hashtable();

		/// <summary>
		/// Initializes a new instance of the CambienceClient class.
		/// </summary>
		public CambienceClient()
		{
			DictionaryServer.Instance.UserAdded += new DictionaryUserEventHandler(Instance_UserAdded);
			DictionaryServer.Instance.UserUpdated += new DictionaryUserEventHandler(Instance_UserUpdated);
			DictionaryServer.Instance.UserRemoved += new DictionaryUserEventHandler(Instance_UserRemoved);
		}

		#region IDisposable Members

		void IDisposable.Dispose()
		{
			// Assigning null disposes every tracked camera and detaches the disconnect handler.
			this.Dictionary = null;
		}

		#endregion

		/// <summary>
		/// Retrieves the static instance of this class.
		/// </summary>
		public static CambienceClient Instance
		{
			get
			{
				if(instance == null)
				{
					instance = new CambienceClient();
				}
				return instance;
			}
		}

		/// <summary>
		/// Get or set the related data dictionary instance.
		/// </summary>
		public SharedDictionary Dictionary
		{
			get { return sd; }
			set
			{
				if(sd != null)
				{
					// The handler is detached first so the old dictionary's disconnect no longer
					// purges cameras.
					sd.Disconnected -= new DisconnectedEventHandler(sd_Disconnected);
					// The cameras are disposed and cleared so the table never carries cameras
					// across a dictionary change.
					foreach(RemoteCamera rc in hCameras.Values)
					{
						rc.Dispose();
					}
					hCameras.Clear();
				}
				sd = value;
				if(sd != null)
				{
					sd.Disconnected += new DisconnectedEventHandler(sd_Disconnected);
					// The users the dictionary server found before this client listened, the local
					// one among them, get their cameras here.
					foreach(DictionaryUser user in DictionaryServer.Instance.Users)
					{
						Instance_UserAdded(user);
					}
				}
			}
		}
		private string LocalIP
		{
			get
			{
				// Only the first address is used. With none, the URL keeps "localhost".
				IPHostEntry i = Dns.GetHostByName(Dns.GetHostName());
				if(i.AddressList.Length > 0)
				{
					return i.AddressList[0].ToString();
				}
				else
				{
					return "localhost";
				}
			}
		}
		/// <summary>
		/// Retrieves the address of the current dictionary
		/// </summary>
		public string DictionaryAddress
		{
			get
			{
				// Every "localhost" in the URL is replaced, so other computers get an address they
				// can reach. This throws if no dictionary has been set.
				return sd.Url.Replace("localhost", LocalIP);
			}
		}

		/// <summary>
		/// Retrieves a collection of the remote cameras
		/// </summary>
		public ICollection RemoteCameras
		{
			get
			{
				return hCameras.Values;
			}
		}

		private void subCameras_Notified(object sender, SubscriptionEventArgs e)
		{
		}

		/// <summary>
		/// Called when a camera is removed.  Passes on the event.
		/// </summary>
		private void newcam_Removed(RemoteCamera cam)
		{
			// These handlers are detached so a removed camera no longer relays events through this
			// client.
			cam.Removed -= new RemoteCameraEventHandler(newcam_Removed);
			cam.RemoteRegionAdded -= new RemoteRegionEventHandler(newcam_RemoteRegionAdded);
			cam.RemoteRegionRemoved -= new RemoteRegionEventHandler(newcam_RemoteRegionRemoved);
			if(RemoteCameraRemoved != null)
			{
				RemoteCameraRemoved(cam);
			}
		}
		/// <summary>
		/// Called when a remote region is added to a camera.  Passes on the event.
		/// </summary>
		private void newcam_RemoteRegionAdded(RemoteRegion reg)
		{
			if(RemoteRegionAdded != null)
			{
				RemoteRegionAdded(reg);
			}
		}
		/// <summary>
		/// Called when a remote region is removed from a camera.  Passes on the event.
		/// </summary>
		private void newcam_RemoteRegionRemoved(RemoteRegion reg)
		{
			if(RemoteRegionRemoved != null)
			{
				RemoteRegionRemoved(reg);
			}
		}

		private void sd_Disconnected(object sender, DisconnectedEventArgs e)
		{
			// Cameras whose ID matches the local computer are kept. Others are purged but stay in
			// the table.
			foreach(RemoteCamera rc in hCameras.Values)
			{
				if(rc.ID != DictionaryServer.Instance.LocalUser.Computer)
				{
					rc.Purge();
				}
			}
		}

		private void Instance_UserAdded(DictionaryUser user)
		{
			if(!user.HasModule("CameraAssembly")) { return; }

			RemoteCamera rc = new RemoteCamera(user);
			rc.Removed += new RemoteCameraEventHandler(newcam_Removed);
			rc.RemoteRegionAdded += new RemoteRegionEventHandler(newcam_RemoteRegionAdded);
			rc.RemoteRegionRemoved += new RemoteRegionEventHandler(newcam_RemoteRegionRemoved);

			// The key is the ID as a string, the same key Instance_UserRemoved builds from
			// user.Computer. Hashtable.Add throws if that key is already present.
			hCameras.Add(rc.ID.ToString(), rc);

			if(RemoteCameraAdded != null)
			{
				RemoteCameraAdded(rc);
			}
			// The regions the camera found on subscribing came before its handlers.
			foreach(RemoteRegion rr in rc.Regions)
			{
				newcam_RemoteRegionAdded(rr);
			}
		}
		private void Instance_UserRemoved(DictionaryUser user)
		{
			if(!user.HasModule("CameraAssembly")) { return; }

			RemoteCamera rc = (RemoteCamera) hCameras[user.Computer.ToString()];
			// A user with no tracked camera is ignored.
			if(rc == null) { return; }
			hCameras.Remove(rc.ID.ToString());
			rc.Dispose();
			if(RemoteCameraRemoved != null)
			{
				RemoteCameraRemoved(rc);
			}
		}

		private void Instance_UserUpdated(DictionaryUser user) 
		{
		}
	}
}
