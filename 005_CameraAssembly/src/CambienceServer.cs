/*
 * Drives one shared webcam: each capture blends the outgoing frame into a history frame, stores
 * and flips the new frame, and sets a pending flag. When TaskManager calls Update and that flag is
 * set, it optionally builds a coloured motion map by subtracting the current frame from the
 * history. It then publishes a JPEG of the current frame to the shared dictionary on every Nth
 * pass and updates each registered region under regionlock. All state is static, so every instance
 * shares the camera, frames, settings and region table; Instance lazily creates the single server,
 * and the static constructor loads settings into it and registers it as a task.
 */
using System;
using System.Drawing;

using System.Collections;

using System.Net;


using System.Windows.Forms;

using Collabrary;
using CambienceAssembly;
using CameraAssembly.Regions;
using CambienceEcology.Dictionary;
using GroupLab.Networking;
using SystemUtilities;
using GameUtilities;

namespace CameraAssembly
{
	public class CambienceServer: IDisposable, GameUtilities.ITask
	{
		
		#region Dictionary key constants

		/// <summary>
		/// The {{id}} placeholder is replaced with the local user's Computer value to form the key
		/// that holds this camera's JPEG bytes.
		/// </summary>
		public static readonly string IMAGE_PATTERN = "/cambience/camera/{{id}}";
		public static readonly string ANY_REGION_PATTERN = "/cambience/camera/{{userid}}/region/&";
		public static readonly string REGION_PATTERN = "/cambience/camera/{{camid}}/region/{{regid}}"; 
		
		#endregion
		
		#region Fields
		
		/// <summary>
		/// Backing field for Instance, created on first access.
		/// </summary>
		static CambienceServer instance = null;
		
		/// <summary>
		/// Threshold, noise and blank colours are written into the motion map by Subtract according
		/// to each pixel's weighted difference sum.
		/// </summary>
		public static Color threshcol = Color.FromArgb(0,255,0);
		public static Color noisecol = Color.FromArgb(0,64,0);
		public static Color blankcol = Color.FromArgb(0,0,0);
		
		/// <summary>
		/// Update holds this while calling Update on each region.
		/// </summary>
		public static object regionlock = new object();
		
		/// <summary>
		/// Regions keyed by their GUID, so adding a region with an existing GUID replaces it.
		/// </summary>
		static Hashtable hRegions = new Hashtable();

		static SharedDictionary sd = null;
		
		static Camera webcam = null;
		
		/// <summary>
		/// Set by each capture and cleared by Update, so several captures between two Update calls
		/// collapse into one pass.
		/// </summary>
		static bool needupdate = false;
		
		static float framerate = 5f;
		static int transmitinterval = 5;
		/// <summary>
		/// Cycles 0 to transmitinterval-1 and a frame is sent only at 0; with interval 5, passes 1,
		/// 6, 11 and so on transmit.
		/// </summary>
		static int transmitcount = 0;
	
		static int granularity = 2;
		
		static float blendratio = 0.5f;
		
		static float updatethreshold = 10f;
		static int pixelthresh = 64;
		/// <summary>
		/// Kept at a quarter of pixelthresh by the NoiseThreshold setter (defaults 64 and 16).
		/// </summary>
		static int noisethresh = 16;
				
		static bool transmit = true;
		static bool modet = true;
			
		/// <summary>
		/// Makes a reentrant Update return at once instead of running a second pass.
		/// </summary>
		static bool updating = false;
		static RotateFlipType flippage = RotateFlipType.RotateNoneFlipNone;
		static IPhoto curframe = null;
		static IPhoto lastframe = null;
		/// <summary>
		/// Rebuilt by every Subtract; it starts as a camera-sized bitmap so the first Subtract has
		/// a frame to dispose.
		/// </summary>
		static Bitmap motionframe = null;
		
		#endregion Fields
		
		#region Events
		
		public event EventHandler LocalFrameUpdated;
		public event EventHandler RemoteFrameUpdated;
		
		public event LocalRegionEventHandler LocalRegionAdded;
		public event LocalRegionEventHandler LocalRegionRemoved;
		
		public static event EventHandler DoMotionDetectionChanged;
		
		#endregion
		
		#region Static initializer
		
		/// <summary>
		/// Static field initializers run before this body, so these settings overwrite the
		/// defaults; the NoiseThreshold value is read from the "pixelthresh" key. Going through
		/// Instance builds the camera before the FrameRate setter uses it. Any parse failure is
		/// logged and rethrown, which fails type initialization.
		/// </summary>
		static CambienceServer()
		{
		   try{
			Instance.DoTransmit = Boolean.Parse(Settings.GetSetting("transmit"));
			Instance.DoMotionDetection = Boolean.Parse(Settings.GetSetting("motiondetection"));

			Instance.FrameRate = Int32.Parse(Settings.GetSetting("framerate"));
			Instance.FrameTransmitInterval = Int32.Parse(Settings.GetSetting("transmitinterval"));
			
			Instance.BlendRatio = Single.Parse(Settings.GetSetting("blendratio"));
			
			Instance.NoiseThreshold = Int32.Parse(Settings.GetSetting("pixelthresh"));
			Instance.ChangeThreshold = Single.Parse(Settings.GetSetting("updatethreshold"));
			
			Instance.Granularity = Int32.Parse(Settings.GetSetting("granularity"));
			
			Instance.Flippage = (RotateFlipType) Enum.Parse(typeof(RotateFlipType),Settings.GetSetting("flippage"),true);
		
			// Add the camera so that Tasks can be paused when the local user becomes idle
			TaskManager.Add(Instance);
			
		   }catch(Exception e){
		   	SystemUtilities.EventLogger.Log("Exception in CambienceServer static initializer: "+e.Message);
		   	throw e;
		   }
		}
		
		#endregion

		/// <summary>
		/// One camera serves every instance, so it is made and wired only once.
		/// </summary>
		public CambienceServer()
		{
			if (webcam != null) return;
			webcam = new Camera();
			webcam.Captured += new CapturedEventHandler(webcam_Captured);
			webcam.DeviceChanged += new DeviceChangedEventHandler(webcam_DeviceChanged);
			curframe = new PhotoClass();
			lastframe = new PhotoClass();
			motionframe = new Bitmap(webcam.Width, webcam.Height);
		}

		#region IDisposable Interface
		
		/// <summary>
		/// A frame rate of 0 halts capture, and clearing Dictionary withdraws the image key and the
		/// regions from the current dictionary.
		/// </summary>
		void IDisposable.Dispose()
		{
			webcam.FrameRate = 0f;
			Dictionary = null;
		}
		
		#endregion
		
		#region Public Properties
		
		public static CambienceServer Instance
		{
			get{
				if (instance == null)
					instance = new CambienceServer();
				return instance;
			}
		}
		
		public SharedDictionary Dictionary
		{
			get { return sd; }
			// The old dictionary loses every region via RemoveFromDictionary, then the image key.
			// The new one gets the image key with a null value plus a ".transient" key holding the
			// dictionary's Id, then every region. Assigning the same dictionary again removes and
			// re-adds all of these.
			set
			{
				// Remove reference to old dictionary
				if (sd != null)
				{
					// Remove all public regions from dictionary
					foreach (CameraRegion reg in hRegions.Values)
						reg.RemoveFromDictionary();
					
					// Clear out image
					sd.Remove(IMAGE_PATTERN.Replace("{{id}}",DictionaryServer.Instance.LocalUser.Computer));
				}
				
				// Attach to new dictionary
				sd = value;
				
				// Add reference to new dictionary
				if ( sd != null)
				{
					// Add image key
					sd.Add(IMAGE_PATTERN.Replace("{{id}}",DictionaryServer.Instance.LocalUser.Computer),null);
					sd[IMAGE_PATTERN.Replace("{{id}}",DictionaryServer.Instance.LocalUser.Computer)+".transient"] = sd.Id;
					
					// Add all regions to new dictionary
					foreach (CameraRegion reg in hRegions.Values)
						reg.AddToDictionary();
				}
			}
		}
		
		public System.Drawing.Image CurrentFrame
		{
			get {
				Image retimage;
				// Returns a new Image built from the frame's Hbitmap while curframe is locked, so
				// the capture handler cannot swap frames mid-read.
				lock(curframe) retimage = Image.FromHbitmap(curframe.Hbitmap);
				return retimage;
			}
		}
		
		public System.Drawing.Image MotionFrame
		{
			get {
				Image retimage;
				// Returns a clone, so a caller's copy outlives the Dispose that Subtract applies
				// to the old motion frame.
				lock(motionframe) retimage = (Image)motionframe.Clone();
				return retimage;
			}
		}
		
		public float FrameRate
		{
			get {return framerate;}
			set
			{
				// Accepts rates in (0, 24] and applies them to the camera immediately.
				if (value <= 0 || value > 24)
					throw new Exception("Invalid frame rate!");
				
				framerate = value;
				webcam.FrameRate = framerate;
			}
		}
		
		public RotateFlipType Flippage
		{
			get {return flippage;}
			set {flippage = value;}
		}
		
		public int FrameTransmitInterval
		{
			get {return transmitinterval;}
			set
			{
				// Lowering the interval below the current count needs no reset: with count 4 and
				// interval 2, the next pass yields (4+1)%2 = 1.
				if (value < 1)
					throw new Exception("Frame Transmission Interval must be a positive integer.");
				
				transmitinterval = value;
			}
		}
		
		public System.Drawing.Size FrameSize
		{
			get { return new Size(webcam.Width,webcam.Height); }
		}
		
		public CameraRegion this[string key]
		{
			get { return (CameraRegion)hRegions[key]; }
		}
		
		public int Granularity
		{
			get {return granularity; }
			set {
				if (value < 1)
					throw new Exception("Invalid granularity!");
			
				granularity = value;
			}
		}
		
		/// <summary>
		/// The ratio (0 to 1) of new frame to old frame used in queueing. 
		/// </summary>
		public float BlendRatio
		{
			get { return blendratio; }
			set
			{
				// Accepts 0.01 to 1; webcam_Captured passes this to Paste when folding the old
				// frame into lastframe.
				if (value < 0.01f || value > 1f)
					throw new Exception("Invalid blend ratio!");
			
				blendratio = value;
			}
		}
		
		/// <summary>
		/// The threshold a color must cross (64 is default, max is 1530). If happens upon, turns the color green.
		/// </summary>
		public int NoiseThreshold
		{
			get { return pixelthresh; }
			set
			{
				// 1530 is 6*255, the largest value of Subtract's 2R+3G+B sum. Integer division
				// sets the noise level, e.g. 64 gives 16 and 3 gives 0.
				if (value < 1 || value > 1530)
					throw new Exception("Invalid noise threshold!");
			
				pixelthresh = value;
				noisethresh = value/4;
			}
		}
		
		/// <summary>
		/// The amount of motion (0 to 100) necessary to update a region image.
		/// </summary>
		public float ChangeThreshold
		{
			get { return updatethreshold; }
			set { 
			   	// Clamps instead of throwing: 150 becomes 100 and -5 becomes 0.01.
			   	float newthresh = Math.Max(Math.Min(value,100),0.01f);
			   	updatethreshold = newthresh; 
			   	}
		}
		
		/// <summary>
		/// The color a motion-detected pixel will have.
		/// </summary>
		public System.Drawing.Color ThresholdColor
		{
			get { return threshcol; }
			set { threshcol = value; }
		}
		
		/// <summary>
		/// The color a low-motion pixel will have.
		/// </summary>
		public System.Drawing.Color NoiseColor
		{
			get { return noisecol; }
			set { noisecol = value; }
		}
		
		/// <summary>
		/// The color a no-motion pixel will have.
		/// </summary>
		public System.Drawing.Color BlankColor
		{
			get { return blankcol; }
			set { blankcol = value; }
		}
		
		public string LocalIP
		{
		   get{
				// Uses the first address DNS returns for this host, falling back to "localhost"
				// when the list is empty.
				IPHostEntry IPHost = Dns.GetHostByName(Dns.GetHostName()); 
				if (IPHost.AddressList.Length > 0)
				   return IPHost.AddressList[0].ToString(); 
				return "localhost";
			}
		}
		
		public string DictionaryAddress
		{
			// Swaps "localhost" in the dictionary URL for LocalIP.
			get { return sd.Url.Replace("localhost",LocalIP); }
		}

		public bool DoTransmit
		{
			get {return transmit;}
			set {transmit = value;}
		}
		
		public bool DoMotionDetection
		{
			get {return modet;}
			// The static event fires only when the value actually changes, with this instance as
			// sender.
			set {if (modet != value)
				 {
				  modet = value;
				  if (DoMotionDetectionChanged != null) DoMotionDetectionChanged(this,new EventArgs());
				 }
				}
		}
		
		public void AddRegion(CameraRegion newregion)
		{
			// LocalRegionAdded fires both for new and replacing regions; the region is not put
			// into the dictionary here.
			if (!hRegions.Contains(newregion.GUID))
				hRegions.Add(newregion.GUID,newregion);
			else
				hRegions[newregion.GUID] = newregion;
			
			if (LocalRegionAdded != null) LocalRegionAdded(newregion);
		}
		
		/// <summary>
		/// Handlers hear of the removal while the region is still in the table, and only public
		/// regions are withdrawn from the dictionary.
		/// </summary>
		public void RemoveRegion(CameraRegion oldregion)
		{
			// Notify all handlers that this region is going down
			if (LocalRegionRemoved != null) LocalRegionRemoved(oldregion);
			
			// Remove region from directory
			if (oldregion.Public)
				oldregion.RemoveFromDictionary();
			
			// Remove region from hashtable
			hRegions.Remove(oldregion.GUID);
		}
		
		public System.Collections.ICollection Regions
		{
			get { return hRegions.Values; }
		}
		
		#endregion
		
		#region Private Methods

		/// <summary>
		/// Both frames are locked while the outgoing frame is pasted onto lastframe at blendratio
		/// and the new frame takes its place. Only the three flip settings listed change the frame;
		/// any other RotateFlipType leaves it as captured. Events are raised after the locks are
		/// released.
		/// </summary>
		void webcam_Captured(IPhoto Frame)
		{
			lock(curframe)
			lock(lastframe)
			{
				lastframe.Paste(curframe.Copy(0,0,curframe.Width,curframe.Height,
											  PhotoCopyStyle.styleAsIs),0,0,
											  blendratio);
				curframe = Frame;
				
				// Apply flippage
				if (flippage == RotateFlipType.RotateNoneFlipX) curframe.Flip(false,true);
				else if (flippage == RotateFlipType.RotateNoneFlipXY) curframe.Flip(true,true);
				else if (flippage == RotateFlipType.RotateNoneFlipY) curframe.Flip(true,false);
				
			}
			
			needupdate = true;
			
			if (LocalFrameUpdated != null) LocalFrameUpdated(this,new EventArgs());
		}
		
		/// <summary>
		/// Restores the configured rate on reconnect and stops capture on disconnect.
		/// </summary>
		void webcam_DeviceChanged(bool Connected)
		{
			if (Connected)
			webcam.FrameRate = framerate;
			else
			webcam.FrameRate = 0;
		}
		
		/// <summary>
		/// Copies the history frame into a fresh photo, subtracts the current frame from it and
		/// converts the result to the motion map.
		/// </summary>
		public void Subtract()
		{
			int sum = 0;
			PhotoClass diff = new PhotoClass();
			diff.Paste(lastframe.Copy(0,0,lastframe.Width,lastframe.Height,PhotoCopyStyle.styleAsIs),0,0,1.0f);
			diff.Subtract(curframe,null,null);

			// The motion frame of the last pass is let go once the new one stands in its place.
			Bitmap oldframe = motionframe;
			motionframe = Image.FromHbitmap(diff.Hbitmap);
			// The new map is assigned before the old one is disposed under its lock, so a
			// MotionFrame call holding that lock finishes its clone first.
			lock(oldframe) oldframe.Dispose();
			
			Color px;
			
			lock(motionframe)
			{
				for(int x=0;x<motionframe.Width;x++)
				{
					for(int y=0;y<motionframe.Height;y++)
					{
						px = motionframe.GetPixel(x,y);
						
						// Green weighs most. With defaults, a pixel of (10,10,10) sums to 60,
						// which is above 16 and gives the noise colour, while (20,20,20) sums to
						// 120, which is above 64 and gives the threshold colour. Comparisons are
						// strict, so a sum of exactly 64 is noise.
						sum = 2*px.R + 3*px.G + px.B;
						
						if (sum > pixelthresh)
						    motionframe.SetPixel(x,y,threshcol);
						else if (sum > noisethresh)
						    motionframe.SetPixel(x,y,noisecol);
						else
							motionframe.SetPixel(x,y,blankcol);
					}
				}
			}
		}
		#endregion
		#region GameUtilities.ITask Interface
		
		public TaskStatus TaskStatus
		{
			// Holds the field's default value until Resume or Suspend first runs.
			get { return taskstatus; }
		}
		
		public int Priority
		{
			get {return taskpriority;}
			set {taskpriority = value;}
		}
		
		public void Resume()
		{
			// The rate is restored only while a device is connected; otherwise DeviceChanged
			// restores it on connect.
			if (webcam.Connected)
			webcam.FrameRate = framerate;
			taskstatus = TaskStatus.Active;
		}
		
		public void Suspend()
		{
			taskstatus = TaskStatus.Suspended;
			// A rate of 0 stops captures, so Update finds nothing pending while suspended.
			webcam.FrameRate = 0;
		}
		
		private TaskStatus taskstatus; 
		private int taskpriority;
		
		public void Update(float fElapsed)
		{
			if (updating) return;
			updating = true;
			
			// If the webcam camera hasn't told us to update, we skip
			if (!needupdate){updating = false; return;}
			needupdate = false;
					
			// Perform motion detection
			if (modet){
				// Any exception from motion detection is discarded so the transmit and region
				// steps still run.
				try
				{
				Subtract();
				}
				catch
				{
				}
			}
			
			// Transmit unless already transmitted by another agent
			if (transmit || sd[IMAGE_PATTERN.Replace("{{id}}",DictionaryServer.Instance.LocalUser.Computer)] == null)
			{
				// RemoteFrameUpdated fires on each sending pass, even when no dictionary is
				// attached and nothing is written.
				if (transmitcount == 0)
				{
					// Transmit current frame
					if ( sd != null )
					{
						JPEG compressor = new JPEGClass();
				    	Collabrary.Buffer jpeg = null;
				    	// Compression runs under the curframe lock so a capture cannot swap the
				    	// frame mid-encode.
				    	lock(curframe) jpeg = compressor.Compress(curframe);
						sd[IMAGE_PATTERN.Replace("{{id}}",DictionaryServer.Instance.LocalUser.Computer)] = jpeg.Bytes;
					}
					
					if (RemoteFrameUpdated != null) RemoteFrameUpdated(this,new EventArgs());	
				}
				transmitcount = (transmitcount + 1) % transmitinterval;
			}
			else
			{
				// When another agent supplies the image, listeners are told of a remote update on
				// every pass.
				if (RemoteFrameUpdated != null) RemoteFrameUpdated(this,new EventArgs());
			}
			
			// Update all regions
			lock(regionlock)
			{
				foreach (CameraRegion reg in hRegions.Values)
					reg.Update();
			}
			
			updating = false;
		}
		#endregion
	}
}
