// Replacement for the outside toolkit GroupLab.Networking (not the original): the host that serves
// a shared dictionary on loopback from inside the first program instance that opened it. It keeps
// the master copy, sends it to each new client, relays every change to the other clients, and
// when a client's connection drops removes the keys whose ".transient" attribute holds its id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GroupLab.Networking
{
	internal class Host
	{
		static Dictionary<int, Host> hosts = new Dictionary<int, Host>();

		TcpListener listener;
		Dictionary<string, Entry> table = Entry.NewTable();
		// connected clients and their dictionary ids
		Dictionary<Connection, string> peers = new Dictionary<Connection, string>();

		/// <summary>
		/// Starts this process's host on the port unless it runs already; throws if the port is taken.
		/// </summary>
		public static void Start(int port)
		{
			lock (hosts)
			{
				if (hosts.ContainsKey(port))
				{
					return;
				}
				Host host = new Host();
				host.listener = new TcpListener(IPAddress.Loopback, port);
				host.listener.Start();
				hosts[port] = host;
				Thread accept = new Thread(new ThreadStart(host.Accept));
				accept.IsBackground = true;
				accept.Start();
			}
		}

		void Accept()
		{
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Thread serve = new Thread(new ParameterizedThreadStart(Serve));
				serve.IsBackground = true;
				serve.Start(client);
			}
		}

		void Serve(object client)
		{
			Connection conn = new Connection((TcpClient)client);
			string id = null;
			try
			{
				BinaryReader r = conn.Read();
				if (r.ReadByte() != Wire.HELLO)
				{
					return;
				}
				id = r.ReadString();
				lock (table)
				{
					conn.Send(Wire.Snap(table.Values));
					peers[conn] = id;
				}
				while (true)
				{
					r = conn.Read();
					lock (table)
					{
						Apply(r);
						byte[] payload = ((MemoryStream)r.BaseStream).ToArray();
						foreach (Connection other in peers.Keys)
						{
							if (other != conn)
							{
								other.Send(payload);
							}
						}
					}
				}
			}
			catch (Exception)
			{
				// dropped
			}
			finally
			{
				conn.Close();
				lock (table)
				{
					peers.Remove(conn);
					// a client that has connected again under the same id keeps its keys
					if (id != null && !peers.ContainsValue(id))
					{
						Purge(id);
					}
				}
			}
		}

		void Apply(BinaryReader r)
		{
			Entry e;
			switch (r.ReadByte())
			{
				case Wire.PUT:
					string key = r.ReadString();
					object value = Wire.ReadValue(r);
					if (table.TryGetValue(key, out e))
					{
						e.Value = value;
					}
					else
					{
						table[key] = new Entry(key, value);
					}
					break;
				case Wire.ATTR:
					if (table.TryGetValue(r.ReadString(), out e))
					{
						string name = r.ReadString();
						e.SetAttribute(name, Wire.ReadValue(r));
					}
					break;
				case Wire.DEL:
					table.Remove(r.ReadString());
					break;
			}
		}

		void Purge(string id)
		{
			List<Entry> gone = new List<Entry>();
			foreach (Entry e in table.Values)
			{
				object owner;
				if (e.Attributes.TryGetValue(".transient", out owner) && owner != null && owner.ToString() == id)
				{
					gone.Add(e);
				}
			}
			foreach (Entry e in gone)
			{
				table.Remove(e.Key);
				byte[] payload = Wire.Del(e.Key);
				foreach (Connection other in peers.Keys)
				{
					other.Send(payload);
				}
			}
		}
	}
}
