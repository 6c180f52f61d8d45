// Replacement for the outside toolkit GroupLab.Networking (not the original): a dictionary of
// path-like keys shared between program instances over TCP. Every instance keeps its own copy and
// notifies its subscriptions from it; writes made while closed stay local and are published on Open.
// "key.attr" written on an existing key is an attribute of that key. Url is "tcp://host:port"; a
// port that is not a number (such as "cambience") means the default port, DefaultPort, which the
// environment variable GROUPLAB_PORT can change. The first instance that opens a URL naming this
// machine hosts the dictionary on loopback in its own process; the others connect to it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GroupLab.Networking
{
	public enum ConnectionStatus
	{
		Closed,
		Opening,
		Open
	}

	public class DisconnectedEventArgs : EventArgs
	{
	}

	public delegate void DisconnectedEventHandler(object sender, DisconnectedEventArgs e);

	public class SharedDictionary
	{
		internal const int DefaultPort = 16273;

		object sync = new object();
		Dictionary<string, Entry> table = Entry.NewTable();
		List<Subscription> subscriptions = new List<Subscription>();
		string id = Guid.NewGuid().ToString();
		string url;
		ConnectionStatus status = ConnectionStatus.Closed;
		Connection conn;
		ISynchronizeInvoke synchronizingObject;

		/// <summary>
		/// Raised once, on the SynchronizingObject's thread, when an open connection is lost
		/// without Close.
		/// </summary>
		public event DisconnectedEventHandler Disconnected;

		public string Url
		{
			get { return url; }
			set { url = value; }
		}

		/// <summary>
		/// Unique to this instance; the value of the ".transient" attribute of the keys it owns.
		/// </summary>
		public object Id
		{
			get { return id; }
		}

		public ConnectionStatus Status
		{
			get { return status; }
		}

		/// <summary>
		/// Notifications are delivered on its thread when one is set and has a handle.
		/// </summary>
		public ISynchronizeInvoke SynchronizingObject
		{
			get { return synchronizingObject; }
			set { synchronizingObject = value; }
		}

		/// <summary>
		/// The value of a key or of an attribute ("key.attr"); null when missing.
		/// </summary>
		public object this[string key]
		{
			get
			{
				lock (sync)
				{
					Entry e;
					string name;
					object value = null;
					if (table.TryGetValue(key, out e))
					{
						value = e.Value;
					}
					else if (Entry.SplitAttribute(table, key, out e, out name))
					{
						e.Attributes.TryGetValue(name, out value);
					}
					return value;
				}
			}
			set
			{
				List<SubscriptionEventArgs> notes = new List<SubscriptionEventArgs>();
				lock (sync)
				{
					Entry e;
					string name;
					if (!table.ContainsKey(key) && Entry.SplitAttribute(table, key, out e, out name))
					{
						notes.Add(new SubscriptionEventArgs(SubscriptionNotification.Replaced, e.Key, value, e.SetAttribute(name, value), name));
						Send(Wire.Attr(e.Key, name, value));
					}
					else
					{
						Put(key, value, notes);
					}
				}
				Dispatch(notes);
			}
		}

		public void Add(string key, object value)
		{
			List<SubscriptionEventArgs> notes = new List<SubscriptionEventArgs>();
			lock (sync)
			{
				Put(key, value, notes);
			}
			Dispatch(notes);
		}

		/// <summary>
		/// Removes a key with its attributes; a missing key is ignored.
		/// </summary>
		public void Remove(string key)
		{
			List<SubscriptionEventArgs> notes = new List<SubscriptionEventArgs>();
			lock (sync)
			{
				Entry e;
				if (table.TryGetValue(key, out e))
				{
					table.Remove(key);
					notes.Add(new SubscriptionEventArgs(SubscriptionNotification.Removed, e.Key, null, e.Value, null));
					Send(Wire.Del(e.Key));
				}
			}
			Dispatch(notes);
		}

		void Put(string key, object value, List<SubscriptionEventArgs> notes)
		{
			Entry e;
			if (table.TryGetValue(key, out e))
			{
				object previous = e.Value;
				e.Value = value;
				notes.Add(new SubscriptionEventArgs(SubscriptionNotification.Changed, e.Key, value, previous, null));
			}
			else
			{
				e = new Entry(key, value);
				table.Add(key, e);
				notes.Add(new SubscriptionEventArgs(SubscriptionNotification.Added, key, value, null, null));
			}
			e.Owned = true;
			Send(Wire.Put(e.Key, value));
		}

		void Send(byte[] payload)
		{
			if (conn != null)
			{
				conn.Send(payload);
			}
		}

		/// <summary>
		/// Connects to the URL's host, or hosts it here if it names this machine and nobody does.
		/// Status tells the outcome; nothing is thrown.
		/// </summary>
		public void Open(bool wait)
		{
			lock (sync)
			{
				if (conn != null)
				{
					return;
				}
				status = ConnectionStatus.Opening;
			}
			Connection c = null;
			try
			{
				c = Connect();
				c.Send(Wire.Hello(id));
				c.Client.ReceiveTimeout = 10000;
				BinaryReader r = c.Read();
				c.Client.ReceiveTimeout = 0;
				if (r.ReadByte() != Wire.SNAP)
				{
					throw new InvalidDataException("no snapshot");
				}
				List<Entry> snapshot = Wire.ReadSnap(r);
				List<SubscriptionEventArgs> notes = new List<SubscriptionEventArgs>();
				lock (sync)
				{
					foreach (Entry s in snapshot)
					{
						Entry e;
						table.TryGetValue(s.Key, out e);
						if (e != null && e.Owned)
						{
							continue;
						}
						object owner;
						if (s.Attributes.TryGetValue(".transient", out owner) && id.Equals(owner))
						{
							// left over from this instance's last connection and removed since
							c.Send(Wire.Del(s.Key));
							continue;
						}
						if (e == null)
						{
							table.Add(s.Key, s);
							notes.Add(new SubscriptionEventArgs(SubscriptionNotification.Added, s.Key, s.Value, null, null));
						}
						else
						{
							object previous = e.Value;
							e.Value = s.Value;
							e.Attributes = s.Attributes;
							notes.Add(new SubscriptionEventArgs(SubscriptionNotification.Changed, e.Key, s.Value, previous, null));
						}
					}
					foreach (Entry e in table.Values)
					{
						if (e.Owned)
						{
							c.Send(Wire.Put(e.Key, e.Value));
							foreach (KeyValuePair<string, object> a in e.Attributes)
							{
								c.Send(Wire.Attr(e.Key, a.Key, a.Value));
							}
						}
					}
					conn = c;
					status = ConnectionStatus.Open;
				}
				Dispatch(notes);
				Thread reader = new Thread(new ParameterizedThreadStart(Read));
				reader.IsBackground = true;
				reader.Start(c);
			}
			catch (Exception ex)
			{
				Trace.WriteLine("GroupLab.Networking: cannot open " + url + ": " + ex.Message);
				if (c != null)
				{
					c.Close();
				}
				lock (sync)
				{
					if (conn == null)
					{
						status = ConnectionStatus.Closed;
					}
				}
			}
		}

		Connection Connect()
		{
			string address = url.Substring(url.IndexOf("://") + 3).TrimEnd('/');
			int port = DefaultPort;
			int colon = address.LastIndexOf(':');
			if (colon >= 0)
			{
				if (!int.TryParse(address.Substring(colon + 1), out port))
				{
					port = DefaultPort;
					string setting = Environment.GetEnvironmentVariable("GROUPLAB_PORT");
					if (setting != null)
					{
						port = int.Parse(setting);
					}
				}
				address = address.Substring(0, colon);
			}
			if (!IsThisMachine(address))
			{
				return Connect(address, port);
			}
			try
			{
				return Connect("127.0.0.1", port);
			}
			catch (SocketException)
			{
				// nobody hosts it yet: host it here
				try
				{
					Host.Start(port);
				}
				catch (SocketException)
				{
					// another instance has just started hosting
				}
				return Connect("127.0.0.1", port);
			}
		}

		static Connection Connect(string address, int port)
		{
			TcpClient client = new TcpClient();
			IAsyncResult connecting = client.BeginConnect(address, port, null, null);
			if (!connecting.AsyncWaitHandle.WaitOne(5000))
			{
				client.Close();
				throw new SocketException((int)SocketError.TimedOut);
			}
			client.EndConnect(connecting);
			return new Connection(client);
		}

		static bool IsThisMachine(string address)
		{
			if (address.Equals("localhost", StringComparison.OrdinalIgnoreCase) || address.Equals(Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			try
			{
				List<IPAddress> mine = new List<IPAddress>(Dns.GetHostAddresses(Dns.GetHostName()));
				foreach (IPAddress a in Dns.GetHostAddresses(address))
				{
					if (IPAddress.IsLoopback(a) || mine.Contains(a))
					{
						return true;
					}
				}
			}
			catch (SocketException)
			{
				// an unknown name is not this machine
			}
			return false;
		}

		/// <summary>
		/// Disconnects and forgets the keys of the others; raises no Disconnected.
		/// </summary>
		public void Close(bool wait)
		{
			Connection c;
			List<SubscriptionEventArgs> notes;
			lock (sync)
			{
				c = conn;
				conn = null;
				status = ConnectionStatus.Closed;
				notes = DropOthers();
			}
			if (c != null)
			{
				c.Close();
			}
			Dispatch(notes);
		}

		List<SubscriptionEventArgs> DropOthers()
		{
			List<SubscriptionEventArgs> notes = new List<SubscriptionEventArgs>();
			foreach (Entry e in new List<Entry>(table.Values))
			{
				if (!e.Owned)
				{
					table.Remove(e.Key);
					notes.Add(new SubscriptionEventArgs(SubscriptionNotification.Removed, e.Key, null, e.Value, null));
				}
			}
			return notes;
		}

		/// <summary>
		/// The reader thread: applies the host's changes until the connection ends.
		/// </summary>
		void Read(object state)
		{
			Connection c = (Connection)state;
			try
			{
				while (true)
				{
					BinaryReader r = c.Read();
					List<SubscriptionEventArgs> notes = new List<SubscriptionEventArgs>();
					lock (sync)
					{
						if (conn != c)
						{
							return;
						}
						Apply(r, notes);
					}
					try
					{
						Dispatch(notes);
					}
					catch (Exception ex)
					{
						Trace.WriteLine("GroupLab.Networking: a handler failed: " + ex);
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("GroupLab.Networking: connection ended: " + ex.Message);
			}
			List<SubscriptionEventArgs> dropped = null;
			lock (sync)
			{
				if (conn == c)
				{
					conn = null;
					status = ConnectionStatus.Closed;
					dropped = DropOthers();
				}
			}
			c.Close();
			if (dropped != null)
			{
				Dispatch(dropped);
				Post(delegate
				{
					if (Disconnected != null)
					{
						Disconnected(this, new DisconnectedEventArgs());
					}
				});
			}
		}

		void Apply(BinaryReader r, List<SubscriptionEventArgs> notes)
		{
			Entry e;
			string key;
			switch (r.ReadByte())
			{
				case Wire.PUT:
					key = r.ReadString();
					object value = Wire.ReadValue(r);
					if (table.TryGetValue(key, out e))
					{
						object previous = e.Value;
						e.Value = value;
						notes.Add(new SubscriptionEventArgs(SubscriptionNotification.Changed, e.Key, value, previous, null));
					}
					else
					{
						table.Add(key, new Entry(key, value));
						notes.Add(new SubscriptionEventArgs(SubscriptionNotification.Added, key, value, null, null));
					}
					break;
				case Wire.ATTR:
					key = r.ReadString();
					if (table.TryGetValue(key, out e))
					{
						string name = r.ReadString();
						object attribute = Wire.ReadValue(r);
						notes.Add(new SubscriptionEventArgs(SubscriptionNotification.Replaced, e.Key, attribute, e.SetAttribute(name, attribute), name));
					}
					break;
				case Wire.DEL:
					key = r.ReadString();
					if (table.TryGetValue(key, out e))
					{
						table.Remove(key);
						notes.Add(new SubscriptionEventArgs(SubscriptionNotification.Removed, e.Key, null, e.Value, null));
					}
					break;
			}
		}

		#region Subscriptions

		internal void Attach(Subscription s)
		{
			lock (sync)
			{
				subscriptions.Add(s);
			}
		}

		internal void Detach(Subscription s)
		{
			lock (sync)
			{
				subscriptions.Remove(s);
			}
		}

		internal bool Contains(string key)
		{
			lock (sync)
			{
				return table.ContainsKey(key);
			}
		}

		/// <summary>
		/// An Added notification for each key present that the subscription matches.
		/// </summary>
		internal List<SubscriptionEventArgs> Existing(Subscription s)
		{
			List<SubscriptionEventArgs> notes = new List<SubscriptionEventArgs>();
			lock (sync)
			{
				foreach (Entry e in table.Values)
				{
					if (s.Matches(e.Key))
					{
						notes.Add(new SubscriptionEventArgs(SubscriptionNotification.Added, e.Key, e.Value, null, null));
					}
				}
			}
			return notes;
		}

		/// <summary>
		/// Every key and every "key.attr" with its value, for the inspector.
		/// </summary>
		internal SortedList<string, object> Contents()
		{
			SortedList<string, object> rows = new SortedList<string, object>(StringComparer.OrdinalIgnoreCase);
			lock (sync)
			{
				foreach (Entry e in table.Values)
				{
					// a Map as it is now: the inspector describes it outside the lock
					rows[e.Key] = e.Value is Map ? ((Map)e.Value).Copy() : e.Value;
					foreach (KeyValuePair<string, object> a in e.Attributes)
					{
						rows[e.Key + a.Key] = a.Value;
					}
				}
			}
			return rows;
		}

		void Dispatch(List<SubscriptionEventArgs> notes)
		{
			if (notes.Count == 0)
			{
				return;
			}
			List<Subscription> targets;
			lock (sync)
			{
				targets = new List<Subscription>(subscriptions);
			}
			Post(delegate
			{
				foreach (SubscriptionEventArgs e in notes)
				{
					foreach (Subscription s in targets)
					{
						s.Notify(this, e);
					}
				}
			});
		}

		internal void Deliver(Subscription s, List<SubscriptionEventArgs> notes)
		{
			Post(delegate
			{
				foreach (SubscriptionEventArgs e in notes)
				{
					s.Notify(this, e);
				}
			});
		}

		/// <summary>
		/// Runs on the SynchronizingObject's thread if it needs one, else at once.
		/// </summary>
		void Post(ThreadStart action)
		{
			ISynchronizeInvoke target = synchronizingObject;
			if (target != null && target.InvokeRequired)
			{
				try
				{
					target.BeginInvoke(action, null);
				}
				catch (Exception)
				{
					// the window is gone
				}
				return;
			}
			action();
		}

		#endregion
	}
}
