using System;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using GroupLab.Networking;
using SystemUtilities;

namespace CambienceEcology.Dictionary
{
	public class DictionaryServer : Component
	{
		const string ALLUSERS_PATTERN = "/cambience/user/?";

		static DictionaryServer instance = null;
		static bool invisible = false;
		Subscription subUsers = new Subscription();
		Hashtable hUsers = new Hashtable();
		DictionaryUser localuser = null;
		static internal SharedDictionary sd = null;

		private System.ComponentModel.Container components = null;
		public DictionaryServer(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			InitializeComponent();
			Initialize();
		}

		public DictionaryServer()
		{
			InitializeComponent();
			Initialize();
		}

		void Initialize()
		{
            // The dictionary is static, so every instance shares the one created first.
            if (Dictionary == null)
            {
                Dictionary = new SharedDictionary();
            }
			// InvisibleMode is only read here, so it must be set before the first instance is
			// built for the local user to stay unpublished.
			if (!invisible)
			{
				// create the local user
                LocalUser = new DictionaryUser(Settings.GetSetting("username"), Settings.GetSetting("userloc"));
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null)
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		/// <summary>
		/// Gets the instance of the server
		/// </summary>
		public static DictionaryServer Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new DictionaryServer();
				}
				return instance;
			}
		}

		/// <summary>
		/// Gets or sets whether or not we should be shown
		/// </summary>
		public static bool InvisibleMode
		{
			get
			{
				return invisible;
			}
			set
			{
				invisible = value;
			}
		}

		/// <summary>
		/// Gets or sets the dictionary used to talk to the other computers.
		/// </summary>
		public SharedDictionary Dictionary
		{
			get
			{
				return sd;
			}
			set
			{
				if (sd != null)
				{
					sd.Disconnected -= new DisconnectedEventHandler(sd_Disconnected);
					// The subscription is suspended while its dictionary is swapped, then
					// reinitialised once the new one is attached.
					subUsers.BeginInit();
					subUsers.Dictionary = null;
					
					// remove myself from the old dictionary
					if (LocalUser != null)
					{
						// The local user is removed while sd still holds the old dictionary, and
						// is added back only after sd points to the new one.
						LocalUser.RemoveFromDictionary();
					}
				}
				sd = value;
				if (sd != null)
				{
					sd.Disconnected += new DisconnectedEventHandler(sd_Disconnected);
					subUsers.Dictionary = sd;
					subUsers.EndInit();

					// add myself to the new dictionary
					if (LocalUser != null)
					{
						LocalUser.AddToDictionary();
					}
				}
			}
		}

		/// <summary>
		/// The local user
		/// </summary>
		public DictionaryUser LocalUser
		{
			get
			{
				return localuser;
			}
			set
			{
				// With no dictionary yet, nothing is published here; the Dictionary setter adds
				// the user once one is assigned.
				if (localuser != null && Dictionary != null)
				{
					localuser.RemoveFromDictionary();
				}
				localuser = value;
				if (localuser != null && Dictionary != null)
				{
					localuser.AddToDictionary();
				}
			}
		}

		public ICollection Users
		{
			get
			{
				return hUsers.Values;
			}
		}

		public event DictionaryUserEventHandler UserAdded;
		public event DictionaryUserEventHandler UserRemoved;
		public event DictionaryUserEventHandler UserUpdated;

		/// <summary>
		/// Gets or sets the parent.
		/// </summary>
		public Control Parent
		{
            // Needs a dictionary to exist.
            get { return (Control)sd.SynchronizingObject; }
			set
			{
                sd.SynchronizingObject = value;
			}
		}

		/// <summary>
		/// This begins listening for other computers.
		/// </summary>
		public void Begin()
		{
			subUsers.BeginInit();
			subUsers.Pattern = ALLUSERS_PATTERN;
			subUsers.Notified += new SubscriptionEventHandler(subUsers_Notified);
			subUsers.Dictionary = Dictionary;
			subUsers.EndInit();
			EventLogger.Log("Dictionary Server was started.");
		}

		/// <summary>
		/// Given a computer, returns the associated dictionary user.
		/// </summary>
		/// <param name="computer">Computer you wish to be return.</param>
		/// <returns>Dictionary User</returns>
		public DictionaryUser GetUser(string computer)
		{
			if (!hUsers.ContainsKey(computer))
			{
				// Unknown computers give null rather than throwing.
				return null;
			}
			return (DictionaryUser)hUsers[computer];
		}

		public event EventHandler Closed;

		/// <summary>
		/// Closes the shared dictionary.
		/// </summary>
		public void Close()
		{
            sd.Close(true);
			if (Closed != null)
			{
				Closed(this, new EventArgs());
			}

			foreach (DictionaryUser user in hUsers.Values)
			{
				// The local user's own entry is left alone when others are removed.
				if (localuser == null || user.Computer != localuser.Computer)
				{
					user.RemoveFromDictionary();
				}
			}
		}

		private void subUsers_Notified(object sender, SubscriptionEventArgs e)
		{
			// The pattern's trailing wildcard could match other paths, so anything outside the
			// user prefix is dropped.
			if (!e.Path.StartsWith("/cambience/user/"))
			{
				return;
			}
			switch (e.Reason)
			{
				case SubscriptionNotification.Added:
					// Repeated Added notifications for a known id are ignored, so UserAdded fires
					// once per user.
					if (hUsers.Contains(((Map)e.Value)["id"]))
					{
						// we already know about him, must have already noticed the new entry.
						return;
					}
					DictionaryUser newuser = new DictionaryUser((Map)e.Value);
					newuser.Updated += new DictionaryUserEventHandler(newuser_Updated);
					hUsers.Add(((Map)e.Value)["id"], newuser);
					if (UserAdded != null)
					{
						UserAdded(newuser);
					}
                    break;
				case SubscriptionNotification.Removed:
					try
					{
						// A missing id gives a null user, and the NullReferenceException that
						// follows is swallowed by the catch below, as is any other failure.
						DictionaryUser user = (DictionaryUser)hUsers[((Map)e.PreviousValue)["id"].ToString()];
						user.Updated -= new DictionaryUserEventHandler(newuser_Updated);
						hUsers.Remove(user.Computer);
						if (UserRemoved != null)
						{
							UserRemoved(user);
						}
						user.Dispose();
					}
					catch
					{
						// maybe we removed ourselves too.
					}
					break;
				case SubscriptionNotification.Updated:
					// do nothing, not an important update
					break;
			}
		}

		private void newuser_Updated(DictionaryUser user)
		{
			if (UserUpdated != null)
			{
				UserUpdated(user);
			}
		}

        /// <summary>
        /// A lost connection runs the same shutdown as an explicit Close, including the Closed
        /// event.
        /// </summary>
        void sd_Disconnected(object sender, DisconnectedEventArgs e)
        {
			Close();
        }
    }
}
