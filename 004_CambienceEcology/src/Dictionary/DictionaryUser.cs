using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Collections;
using CambienceAssembly;
using GroupLab.Networking;
using SystemUtilities;

namespace CambienceEcology.Dictionary
{
    public class DictionaryUser : IDisposable 
    {
        #region Contacts
        public const string USER_PATTERN = "/cambience/user/{{id}}";
        public const string ECOLOGY_PATTERN = "/cambience/ecology/{{id}}/{{ecology}}";
        #endregion

        #region Eventing
        public event DictionaryUserEventHandler Updated;
        #endregion

        #region User and Ecology data
        /// <summary>
        /// The information about the current user
        /// </summary>
        Map userinfo = new Map();
        /// <summary>
        /// The share information
        /// </summary>
        Hashtable hEcologyShares = new Hashtable();
        /// <summary>
        /// The ecology file information
        /// </summary>
        Hashtable hEcologyFiles = new Hashtable();
        #endregion

        #region Subscriptions
        Subscription subUserUpdate = new Subscription();
        Subscription subEcologyUpdate = new Subscription();
        #endregion
        

        /// <summary>
        /// Class to maintain user information
        /// </summary>
        /// <param name="uname">User's username</param>
        /// <param name="uloc">User's location</param>
        public DictionaryUser(string uname, string uloc)
        {
            // add the relevant user information to the local map
            userinfo.Add("username", uname);
            userinfo.Add("userloc", uloc);
            userinfo.Add("id", SystemInformation.ComputerName);
            userinfo.Add("modules", CambienceAssemblyLoader.Instance.GetModuleNames());

            // set up the user subscriptions
            subUserUpdate.BeginInit();
            subUserUpdate.Pattern = USER_PATTERN.Replace("{{id}}", Computer);
            subUserUpdate.Notified += new SubscriptionEventHandler(subUserUpdate_Notified);
            subEcologyUpdate.BeginInit();
            subEcologyUpdate.Dictionary = DictionaryServer.sd;
            // The id is lowercased here and in AddEcologyShare so share keys and this pattern
            // agree; "?" stands in for the ecology name segment.
            subEcologyUpdate.Pattern = ECOLOGY_PATTERN.Replace("{{id}}", Computer.ToLower()).Replace("{{ecology}}", "?");
            subEcologyUpdate.Notified += new SubscriptionEventHandler(subEcologyUpdate_Notified);         
            subEcologyUpdate.EndInit();
        }

        public DictionaryUser(Map userinfo)
        {
            this.userinfo = userinfo;

            // Both subscriptions stay in init mode until Dictionary, Pattern and handler are all
            // set, then EndInit activates them together.
            subUserUpdate.BeginInit();
            subEcologyUpdate.BeginInit();

            subUserUpdate.Dictionary = DictionaryServer.sd;
            subUserUpdate.Pattern = USER_PATTERN.Replace("{{id}}", Computer);
            subUserUpdate.Notified += new SubscriptionEventHandler(subUserUpdate_Notified);

            subEcologyUpdate.Dictionary = DictionaryServer.sd;
            subEcologyUpdate.Pattern = ECOLOGY_PATTERN.Replace("{{id}}", Computer.ToLower()).Replace("{{ecology}}", "?");
            subEcologyUpdate.Notified += new SubscriptionEventHandler(subEcologyUpdate_Notified);

            subUserUpdate.EndInit();
            subEcologyUpdate.EndInit();
        }

        

        /// <summary>
        /// The username
        /// </summary>
        public string UserName
        {
            get { return userinfo["username"].ToString(); }
            set { userinfo["username"] = value; DictionaryServer.sd[USER_PATTERN.Replace("{{id}}", Computer) + ".username"] = value; }
        }

        /// <summary>
        /// The location of the current user
        /// </summary>
        public string UserLocation
        {
            get { return userinfo["userloc"].ToString(); }
            set { userinfo["userloc"] = value; DictionaryServer.sd[USER_PATTERN.Replace("{{id}}", Computer) + ".userloc"] = value; }
        }

        /// <summary>
        /// The computer that the current user is logged into
        /// </summary>
        public string Computer
        {
            get { return userinfo["id"].ToString(); }
        }

        /// <summary>
        /// The modules that are available on this machine
        /// </summary>
        public string UserModules
        {
            get { return userinfo["modules"].ToString(); ; }
        }

        /// <summary>
        /// The current list of ecologies that are shared
        /// </summary>
        public Hashtable EcologyShare
        {
            get { return hEcologyShares; }
        }

        /// <summary>
        /// Determine whether or not this user has a module
        /// </summary>
        /// <param name="modulename">The module name to search for</param>
        /// <returns>True if the module exists and false if it does not</returns>
        public bool HasModule(string modulename)
        {
            string modnames = this.UserModules;
            ArrayList modulenames = new ArrayList(modnames.Split(','));

            if (modulenames.Contains(modulename))
                return true;
            return false;
        }

        /// <summary>
        /// Add an ecology file as a shared ecology file.
        /// </summary>
        /// <param name="ecofile">The file to share</param>
        public void AddEcologyShare(FileInfo ecofile)
        {
            try
            {
                XmlDocument ecodoc = new XmlDocument();
                ecodoc.Load(ecofile.FullName);
                // Strips the extension from the file name, e.g. "forest.xml" gives "forest", which
                // becomes the last segment of the share key.
                string ecoName = ecofile.Name.Remove(ecofile.Name.Length - ecofile.Extension.Length, ecofile.Extension.Length);
                string ecoData = EcologyManager.EscapePath(ecodoc.OuterXml);
                string ecopath = ECOLOGY_PATTERN.Replace("{{id}}", Computer.ToLower()).Replace("{{ecology}}", ecoName);
                // Hashtable.Add throws on a duplicate key, so sharing a second file with the same
                // name without extension lands in the catch below.
                hEcologyFiles.Add(ecopath, ecofile);

                // Add the file to the dictionary with a Transient tag
                DictionaryServer.sd.Add(ecopath, ecoData);
                // Tags the entry with this dictionary's id so the store can treat it as transient
                // and tied to this connection.
                DictionaryServer.sd[ecopath + ".transient"] = DictionaryServer.sd.Id;
            }
            catch (Exception e)
            {
                EventLogger.Log(e.Message);
                MessageBox.Show("Could not add the ecology share: " + e.Message, "Share Failed", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Refreshes a share
        /// </summary>
        /// <param name="key">The key of the ecology to refresh</param>
        public void RefreshShare(string key)
        {
            // The file is fetched before removal because RemoveEcologyShare drops it from
            // hEcologyFiles.
            FileInfo ecoFile = GetShareFile(key);
            RemoveEcologyShare(key);
            AddEcologyShare(ecoFile);
        }

        /// <summary>
        /// Gets the ecology file of the specified ecology share. 
        /// </summary>
        /// <param name="key">The key of the share</param>
        public FileInfo GetShareFile(string key)
        {
            return (FileInfo)hEcologyFiles[key];
        }

        /// <summary>
        /// Removes an ecology from the list of shared ecologies
        /// </summary>
        /// <param name="key">The key of the ecology to remove</param>
        public void RemoveEcologyShare(string key)
        {
            // Removal only happens once the share has come back through the subscription into
            // hEcologyShares; hEcologyShares itself is updated only by the Removed notification.
            if (hEcologyShares.ContainsKey(key))
            {
                hEcologyFiles.Remove(key);
                DictionaryServer.sd.Remove(key);
            }
        }

        /// <summary>
        /// Adds the current user to the shared dictionary list of servers
        /// </summary>
        internal void AddToDictionary()
        {
            // Publishes the whole user map under this machine's key, tagged transient like the
            // ecology shares.
            DictionaryServer.sd.Add(USER_PATTERN.Replace("{{id}}", Computer), userinfo);
            DictionaryServer.sd[USER_PATTERN.Replace("{{id}}", Computer) + ".transient"] = DictionaryServer.sd.Id;
            subUserUpdate.Dictionary = DictionaryServer.sd;
            // Subscription to user changes only goes live here, after the entry exists; the first
            // constructor leaves it in init mode until then.
            subUserUpdate.EndInit();
        }

        /// <summary>
        /// Removes the current user from the shared dictionary
        /// </summary>
        internal void RemoveFromDictionary()
        {
            // Subscription goes back to init mode and is detached before the entry is removed.
            subUserUpdate.BeginInit();
            subUserUpdate.Dictionary = null;
            DictionaryServer.sd.Remove(USER_PATTERN.Replace("{{id}}", Computer));
        }

        #region Overrides
        public override string ToString()
        {
            return userinfo["username"] + " at " + userinfo["userloc"] + " on " + userinfo["id"];
        }

        public override bool Equals(object obj)
        {
            // Two users are equal when they share a computer id, whatever their name or location.
            return ((obj is DictionaryUser) && (this.Computer == ((DictionaryUser)obj).Computer));
        }

        public override int GetHashCode()
        {
            // Uses the reference hash, so equal users can hash differently in hash-based
            // collections.
            return base.GetHashCode();
        }
        #endregion

        #region Cleanup
        public void Dispose()
        {
            subUserUpdate.Dispose();
            this.RemoveFromDictionary();
            
        }
        #endregion

        #region DictionaryEvents

        private void subUserUpdate_Notified(object sender, GroupLab.Networking.SubscriptionEventArgs e)
        {
            // The only possible reason this can be notified currently is if the user's username or 
            // location changes.
            if (e.Reason == SubscriptionNotification.Replaced)
            {
                // The attribute name comes with a leading dot, e.g. ".userloc", trimmed to match
                // the map key "userloc".
                userinfo[e.AttributeName.TrimStart('.')] = e.Value;

                if (Updated != null)
                    Updated(this);
            }
        }

        private void subEcologyUpdate_Notified(object sender, GroupLab.Networking.SubscriptionEventArgs e)
        {
            // this is an event handler for an update to this user's shared ecologies
            if (!e.Path.StartsWith("/cambience/ecology/" + Computer.ToLower()))
                return;

            switch (e.Reason)
            {
                case SubscriptionNotification.Added:
                    // Hashtable.Add throws if the path is already present.
                    hEcologyShares.Add(e.Path, e.Value.ToString());
                    break;
                case SubscriptionNotification.Changed:
                    hEcologyShares[e.Path] = e.Value.ToString();
                    break;
                case SubscriptionNotification.Removed:
                    hEcologyShares.Remove(e.Path);
                    break;
            }

            // Updated fires for every notification that passes the path check, including reasons
            // not handled above.
            if (Updated != null)
                Updated(this);
        }
        #endregion
    }
}
