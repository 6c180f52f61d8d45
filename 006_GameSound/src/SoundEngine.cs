/*
 * Owns the process-wide DirectSound device, its primary buffer and 3D listener, and creates the
 * playback controllers that games use. Initialize must run before GetSound, Get3DSound or
 * GetAudio, since those read the device and buffer descriptions it builds, and once a device
 * exists later Initialize calls do nothing. Every controller it creates is kept in a static list.
 * Update, run as an ITask, advances each controller and disposes scrapped buffers whose playback
 * has terminated. SwapDevice moves all buffer controllers onto another driver, and Dispose
 * releases scrapped buffers, controllers, the primary buffer and then the device.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;
using Microsoft.DirectX.AudioVideoPlayback;
using System.ComponentModel;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using GameUtilities;
using SystemUtilities;
using DirectSound = Microsoft.DirectX.DirectSound;

namespace GameSound
{
	/// <summary>
	/// Speaker layouts that SpeakerConfiguration maps to and from the device's Speakers flags.
	/// </summary>
	public enum SpeakerConfig
	{
		Stereo,
		Quad,
		Headphones,
		FivePointOne,
		SevenPointOne,
	}

	/// <summary>
	/// Reached through Instance; most of its state is static, so any second instance would share
	/// the same device, controller lists and settings.
	/// </summary>
	public sealed class SoundEngine : System.ComponentModel.Component,
									ITask
    {
		///////////////////////////////////////////////////////////////////////
		//======================== Constructor/Destructor =====================//
		public SoundEngine(System.ComponentModel.IContainer container)
		{
			// Registering with the container lets the container's own Dispose dispose this engine.
			container.Add(this);

			InitializeComponent();
		}

		public SoundEngine()
		{

			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			// Resources are released only on explicit disposal: scrapped buffers first, then
			// controllers, then the primary buffer, and the device last because every buffer was
			// created on it.
			if( disposing )
			{
				if( components != null )
					components.Dispose();

                foreach( Microsoft.DirectX.DirectSound.Buffer b in alScrappedBuffers)
                    b.Dispose();
                alScrappedBuffers.Clear();

				foreach( SoundController b in alBuffers )
					b.Dispose();
				alBuffers.Clear();

                foreach( AudioController a in alAudio )
					a.Dispose();
				alAudio.Clear();

                if( primary != null )
                {
                    primary.Dispose();
                    primary = null;
                }


				if( dxSoundDevice != null )
				{
					dxSoundDevice.Dispose();
					dxSoundDevice = null;
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion
		///////////////////////////////////////////////////////////////////////
		//========================== Global Variables =========================//
		private static DirectSound.Device dxSoundDevice = null;
		/// <summary>
		/// Enumerated when the class loads; the Initialize overloads without a driver argument use
		/// its first entry.
		/// </summary>
		private static DirectSound.DevicesCollection devlist = new DirectSound.DevicesCollection();
		/// <summary>
		/// Driver of the current device; SwapDevice compares against it and returns early when
		/// asked for the same driver.
		/// </summary>
		private Guid driverguid;

		private static Microsoft.DirectX.DirectSound.Buffer primary = null;
		private static SpacialListener listener = null;
		private static BufferDescription dxPrimaryBuffDesc = null;
		/// <summary>
		/// Kept together with owner so SwapDevice can give the replacement device the same window
		/// and cooperative level.
		/// </summary>
		private DirectSound.CooperativeLevel cooplevel;
		/// <summary>
		/// Shared templates for flat and 3D secondary buffers, read by GetSound, Get3DSound and the
		/// controllers' SwapDevice; they stay null until Initialize runs.
		/// </summary>
		internal static BufferDescription dxBuffDesc = null;
		internal static BufferDescription dxBuff3DDesc = null;

		/// <summary>
		/// Play flags that controllers combine with their loop flag when starting a buffer; the
		/// Terminate methods and NoTermination overwrite it.
		/// </summary>
		private static DirectSound.BufferPlayFlags sndTermination = DirectSound.BufferPlayFlags.Default;
		/// <summary>
		/// Applied to each 3D buffer when a SpacialSoundController receives it, so a change affects
		/// only controllers created afterwards.
		/// </summary>
		internal static Mode3D sndMode3D = Mode3D.Normal;

		/// <summary>
		/// Roots are joined to file names by plain concatenation, so a root needs its own trailing
		/// separator: root "sfx" and file "boom.wav" give "sfxboom.wav".
		/// </summary>
		private static string sSoundFileRoot = "";									//Updated externally.
		private static string sAudioFileRoot = "";
		/// <summary>
		/// Default minimum and maximum distances for new 3D buffers; changing them leaves buffers
		/// already created untouched.
		/// </summary>
		private static float defaultRolloffNear = 25.0f;
		private static float defaultRolloffFar = 200.0f;

		private Control owner = null;

		/// <summary>
		/// Every flat and 3D controller made by GetSound and Get3DSound, which Update drives and
		/// SwapDevice moves.
		/// </summary>
		private static ArrayList alBuffers = new ArrayList();
		/// <summary>
		/// Buffers queued here stay alive until Update sees their status report Terminated and
		/// disposes them.
		/// </summary>
		internal ArrayList alScrappedBuffers = new ArrayList();
		
		private static ArrayList alAudio = new ArrayList();

		/// <summary>
		/// Static initializers run in textual order, so the lists declared above already exist when
		/// this instance is built.
		/// </summary>
		private static SoundEngine instance = new SoundEngine();
		private TaskStatus taskstatus = TaskStatus.Running;
        private int taskpriority = 50;
		private System.ComponentModel.Container components = null;
		///////////////////////////////////////////////////////////////////////
		//=============================== Methods =============================//
		public static SoundEngine Instance
		{
			get{ return instance; }
		}

		public static DirectSound.DevicesCollection Devices
		{
			get{ return devlist; }
		}

        /// <summary>
        /// Uses Normal cooperative level, no sticky focus and the first enumerated driver.
        /// </summary>
        public void Initialize( Control owner )
        {
            initDevice(owner,
                       DirectSound.CooperativeLevel.Normal,
                       false,
                       devlist[0].DriverGuid);
        }

		public void Initialize(Control owner, bool isPriority)
		{
			if(isPriority)
				initDevice(owner,
					DirectSound.CooperativeLevel.Priority,
					false,
					devlist[0].DriverGuid);
			else
				initDevice(owner,
					DirectSound.CooperativeLevel.Normal,
					false,
					devlist[0].DriverGuid);
		}

		public void Initialize(Control owner, bool isPriority, bool isSticky)
		{
			if(isPriority)
				initDevice(owner,
					DirectSound.CooperativeLevel.Priority,
					isSticky,
					devlist[0].DriverGuid);
			else
				initDevice(owner,
					DirectSound.CooperativeLevel.Normal,
					isSticky,
					devlist[0].DriverGuid);
		}

		public void Initialize(Control owner, bool isPriority, bool isSticky, Guid driver)
		{
			if(isPriority)
				initDevice(owner,
					DirectSound.CooperativeLevel.Priority,
					isSticky,
					driver);
			else
				initDevice(owner,
					DirectSound.CooperativeLevel.Normal,
					isSticky,
					driver);
		}

		/// <summary>
		/// Returns at once if a device exists, so the first Initialize call's arguments fix the
		/// device until SwapDevice replaces it.
		/// </summary>
		private void initDevice(Control owner,
			DirectSound.CooperativeLevel coop,
			bool isSticky,
			Guid driver)
		{
			if(dxSoundDevice != null)
				return;

			//Create the Sound Device.  If none is valid, throw an exception.
			dxSoundDevice = new DirectSound.Device(driver);
			driverguid = driver;
			//Set the Cooperation Level
			dxSoundDevice.SetCooperativeLevel(owner, coop);
			this.owner = owner;
			cooplevel = coop;
			//Create Buffer Descriptions for the Primary Buffer and for any new Buffers
			dxPrimaryBuffDesc = new BufferDescription();
			// The primary buffer takes 3D control because the listener is obtained from it.
			dxPrimaryBuffDesc.PrimaryBuffer = true;
			dxPrimaryBuffDesc.ControlVolume = true;
			dxPrimaryBuffDesc.Control3D = true;
			dxPrimaryBuffDesc.StickyFocus = isSticky;

			dxBuffDesc = new BufferDescription();
			dxBuffDesc.ControlFrequency = true;
			dxBuffDesc.ControlPan = true;
			dxBuffDesc.ControlVolume = true;
			dxBuffDesc.StickyFocus = isSticky;

			dxBuff3DDesc = new BufferDescription();
			dxBuffDesc.ControlEffects = true;
			dxBuff3DDesc.ControlFrequency = true;
			dxBuff3DDesc.ControlVolume = true;
			dxBuff3DDesc.StickyFocus = isSticky;
			dxBuff3DDesc.Control3D = true;
			dxBuff3DDesc.Guid3DAlgorithm = DSoundHelper.Guid3DAlgorithmHrtfFull;

			// The primary buffer exists to host the listener; the three 1.0 factors leave
			// distance, Doppler and rolloff unscaled.
			primary = new Microsoft.DirectX.DirectSound.Buffer(dxPrimaryBuffDesc, dxSoundDevice);
			listener = new SpacialListener(primary);
			listener.SetGlobalSoundParameters(1.0f,
												   1.0f,	//Increase or Decrease the exaggeration of the Doppler Effect
														//according to this setting.
												   1.0f	//Intensity of Volume Rollof when the sound source
														//Is closing in on the listener.
												   );
			// Listener faces along +Z with +Y as up.
			listener.SetOrientation(0,0,1, 0,1,0);
			// Only stores the defaults; neither the listener nor any buffer changes here.
			SetRolloffDistance(defaultRolloffNear, defaultRolloffFar);
		}

		/// <summary>
		/// Builds the new device, primary buffer and listener first, then has each controller in
		/// alBuffers rebuild its buffer on the new device while the old buffers can still be read,
		/// and disposes the old objects only afterwards. Controllers in alAudio are not touched.
		/// </summary>
		public void SwapDevice(Guid driver)
		{
			if(driverguid == driver)
				return;

			DirectSound.Device dxNewSoundDevice = new DirectSound.Device(driver);
			dxNewSoundDevice.SetCooperativeLevel(owner, cooplevel);

			Microsoft.DirectX.DirectSound.Buffer newPrimary = new Microsoft.DirectX.DirectSound.Buffer(dxPrimaryBuffDesc, dxNewSoundDevice);
			SpacialListener newListener = new SpacialListener(newPrimary);
			newListener.SetGlobalSoundParameters(1.0f,
												  1.0f,	//Increase or Decrease the exaggeration of the Doppler Effect
														//according to this setting.
											 	  1.0f	//Intensity of Volume Rollof when the sound source
														//Is closing in on the listener.
												   );
			SetRolloffDistance(defaultRolloffNear, defaultRolloffFar);

			foreach(SoundController sc in alBuffers)
							sc.SwapDevice(dxNewSoundDevice);

			listener.Dispose();
			primary.Dispose();
			dxSoundDevice.Dispose();

			dxSoundDevice = dxNewSoundDevice;
			driverguid = driver;
			primary = newPrimary;
			listener = newListener;
		}

		/// <summary>
		/// Loads the file into a buffer with the flat description, and registering the controller
		/// in alBuffers lets Update drive it and SwapDevice move it.
		/// </summary>
		public FlatSoundController GetSound(string sFile)
		{
			FileInfo pathTemplate = new FileInfo(sSoundFileRoot + sFile);

			Microsoft.DirectX.DirectSound.Buffer buff = new Microsoft.DirectX.DirectSound.Buffer(pathTemplate.ToString(),
																		dxBuffDesc, dxSoundDevice);
			// 0 is full volume; attenuation runs down to -10000.
			buff.Volume = (int)SoundConstant.MaxVolume;

			FlatSoundController sc = new FlatSoundController(this);
			sc.Sound = buff;

			sc.SetFileDetails(pathTemplate);

			alBuffers.Add(sc);

			return sc;
		}

		/// <summary>
		/// Uses the 3D description; SpacialSoundController's Sound setter throws if the buffer
		/// lacks 3D control.
		/// </summary>
		public SpacialSoundController Get3DSound(string sFile)
		{
			FileInfo pathTemplate = new FileInfo(sSoundFileRoot + sFile);

			Microsoft.DirectX.DirectSound.Buffer buff = new Microsoft.DirectX.DirectSound.Buffer(pathTemplate.ToString(),
				dxBuff3DDesc, dxSoundDevice);
			buff.Volume = (int)SoundConstant.MaxVolume;

			SpacialSoundController sc = new SpacialSoundController(this);
			sc.Sound = buff;

			sc.SetFileDetails(pathTemplate);

			alBuffers.Add(sc);

			return sc;
		}

		/// <summary>
		/// Plays through AudioVideoPlayback instead of a DirectSound buffer, reads from the audio
		/// root, and joins alAudio, which SwapDevice skips.
		/// </summary>
		public AudioController GetAudio(string sFile)
		{
			FileInfo pathTemplate = new FileInfo(sAudioFileRoot + sFile);

			Audio aud = new Audio(pathTemplate.ToString());
			aud.Volume = (int)SoundConstant.MaxVolume;

			AudioController ac = new AudioController(this);
			ac.Sound = aud;
			ac.SetFileDetails(pathTemplate);

			alAudio.Add(ac);

			return ac;
		}

		/// <summary>
		/// Each of these only stores the play flags; they take effect the next time a controller
		/// starts a buffer.
		/// </summary>
		public void NoTermination()
		{
			sndTermination = DirectSound.BufferPlayFlags.Default;
		}

		public void TerminateByPriority()
		{
			sndTermination = DirectSound.BufferPlayFlags.TerminateByPriority;
		}

		public void TerminateByTime()
		{
			sndTermination = DirectSound.BufferPlayFlags.TerminateByTime;
		}

		public void TerminateByDistance()
		{
			sndTermination = DirectSound.BufferPlayFlags.TerminateByDistance;
		}

		public void Disable3DSound()
		{
			sndMode3D = Mode3D.Disable;
		}

		public void Enable3DSound()
		{
			sndMode3D = Mode3D.Normal;
		}

		public void HeadRelative3DSound()
		{
			sndMode3D = Mode3D.HeadRelative;
		}

		/// <summary>
		/// Changes the defaults read by later 3D controllers and by SetDefaultRolloff; existing
		/// buffers keep their distances.
		/// </summary>
		public void SetRolloffDistance(float near, float far)
		{
			defaultRolloffNear = near;
			defaultRolloffFar = far;
		}

		///////////////////////////////////////////////////////////////////////
		//======================== Get/Set Methods ============================//
		public string SoundFileRoot
		{
			get{ return sSoundFileRoot; }
			set{ sSoundFileRoot = value; }
		}

		public string AudioFileRoot
		{
			get{ return sAudioFileRoot; }
			set{ sAudioFileRoot = value; }
		}

		internal DirectSound.BufferPlayFlags TerminationMethod
		{
			get{ return sndTermination; }
			set{ sndTermination = value; }
		}

		public float NearRolloff
		{
			get{ return defaultRolloffNear; }
			set{ defaultRolloffNear = value; }
		}

		public float FarRolloff
		{
			get{ return defaultRolloffFar; }
			set{ defaultRolloffFar = value; }
		}

		/// <summary>
		/// Returns the live list itself, so callers see and can alter the engine's registrations.
		/// </summary>
		public ArrayList Buffers
		{
			get{ return alBuffers; }
		}

		public SpacialListener Listener
		{
			get{ return listener; }
		}

		public Guid Driver
		{
			get{ return driverguid; }
		}

		public SpeakerConfig SpeakerConfiguration
		{
			get
			{
				// Checks from most channels to fewest and returns the first flag set, so Stereo is
				// the fallback when none of the others is reported.
				if(dxSoundDevice.SpeakerConfig.SevenPointOne)
					return SpeakerConfig.SevenPointOne;
				else if(dxSoundDevice.SpeakerConfig.FivePointOne)
					return SpeakerConfig.FivePointOne;
				else
					if(dxSoundDevice.SpeakerConfig.Headphone)
						return SpeakerConfig.Headphones;
				else
					if(dxSoundDevice.SpeakerConfig.Quad)
						return SpeakerConfig.Quad;
				else
					return SpeakerConfig.Stereo;
			}
			set
			{
				Speakers newSpeakerConfig = new Speakers();
				switch(value)
				{
					case SpeakerConfig.Stereo:
						newSpeakerConfig.Stereo = true;
						break;
					case SpeakerConfig.Quad:
						newSpeakerConfig.Quad = true;
						break;
					case SpeakerConfig.Headphones:
						newSpeakerConfig.Headphone = true;
						break;
					case SpeakerConfig.FivePointOne:
						newSpeakerConfig.FivePointOne = true;
						break;
					case SpeakerConfig.SevenPointOne:
						newSpeakerConfig.SevenPointOne = true;
						break;
				} // switch(value)
				// A refused configuration is logged and not rethrown.
				try
				{
					dxSoundDevice.SpeakerConfig = newSpeakerConfig;
				}
				catch(System.Exception)
				{
					EventLogger.Log("Failed to set Speaker configuration.");
				}
			}
		}

		///////////////////////////////////////////////////////////////////////
		//=============================// ITask Methods\\======================
		public TaskStatus		TaskStatus { get { return taskstatus; } }
		public int				Priority { get { return taskpriority; } set { taskpriority = value; } }

		/// <summary>
		/// Runs whatever TaskStatus says; Suspend and Resume only change the reported status. Any
		/// exception ends the rest of this tick and is logged rather than propagated.
		/// </summary>
		public void Update( float fElapsed )
		{
			try
			{
				ArrayList alNewTemp = new ArrayList();

				for(int x = 0; x < alScrappedBuffers.Count; x++)
				{
					DirectSound.Buffer buff = (DirectSound.Buffer)alScrappedBuffers[x];

					DirectSound.BufferStatus status = buff.Status;
					if( status.Terminated )
					{
						buff.Dispose();
						alScrappedBuffers.Remove(buff);
						buff = null;
						// Stepping back after a removal keeps the index on the element that slid
						// into the removed slot.
						x--;
					}
				}

				// Iterating a snapshot lets a controller add to or remove from the engine's lists
				// during its own Update without breaking the enumeration.
				alNewTemp.Clear();
				alNewTemp.AddRange(alBuffers.ToArray());

				foreach(SoundController sc in alNewTemp)
					sc.Update(fElapsed);

				alNewTemp.Clear();
				alNewTemp.AddRange(alAudio.ToArray());

				foreach(AudioController ac in alNewTemp)
					ac.Update(fElapsed);
			}
			catch (System.Exception e)
			{
				EventLogger.Log(e.Message);
			}
		}

		public void Suspend()
		{
			taskstatus = TaskStatus.Suspended;
		}

		public void Resume()
		{
			taskstatus = TaskStatus.Running;
		}
	}
}
