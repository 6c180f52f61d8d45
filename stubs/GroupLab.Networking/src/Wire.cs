// Replacement for the outside toolkit GroupLab.Networking (not the original): the messages between
// a SharedDictionary and the host, and a TCP connection that sends them in order from its own thread.
// A message is an int32 length and a payload: one op byte, then its fields (BinaryWriter, UTF-8).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace GroupLab.Networking
{
	internal static class Wire
	{
		public const byte HELLO = 1;	// string id
		public const byte SNAP = 2;		// int n, n * (string key, value, int na, na * (string attr, value))
		public const byte PUT = 3;		// string key, value
		public const byte ATTR = 4;		// string key, string attr (with its dot), value
		public const byte DEL = 5;		// string key

		public static byte[] Hello(string id)
		{
			BinaryWriter w = Begin(HELLO);
			w.Write(id);
			return End(w);
		}

		public static byte[] Put(string key, object value)
		{
			BinaryWriter w = Begin(PUT);
			w.Write(key);
			WriteValue(w, value);
			return End(w);
		}

		public static byte[] Attr(string key, string name, object value)
		{
			BinaryWriter w = Begin(ATTR);
			w.Write(key);
			w.Write(name);
			WriteValue(w, value);
			return End(w);
		}

		public static byte[] Del(string key)
		{
			BinaryWriter w = Begin(DEL);
			w.Write(key);
			return End(w);
		}

		public static byte[] Snap(ICollection<Entry> entries)
		{
			BinaryWriter w = Begin(SNAP);
			w.Write(entries.Count);
			foreach (Entry e in entries)
			{
				w.Write(e.Key);
				WriteValue(w, e.Value);
				w.Write(e.Attributes.Count);
				foreach (KeyValuePair<string, object> a in e.Attributes)
				{
					w.Write(a.Key);
					WriteValue(w, a.Value);
				}
			}
			return End(w);
		}

		public static List<Entry> ReadSnap(BinaryReader r)
		{
			List<Entry> entries = new List<Entry>();
			for (int n = r.ReadInt32(); n > 0; n--)
			{
				Entry e = new Entry(r.ReadString(), ReadValue(r));
				for (int na = r.ReadInt32(); na > 0; na--)
				{
					e.Attributes[r.ReadString()] = ReadValue(r);
				}
				entries.Add(e);
			}
			return entries;
		}

		static BinaryWriter Begin(byte op)
		{
			BinaryWriter w = new BinaryWriter(new MemoryStream());
			w.Write(op);
			return w;
		}

		static byte[] End(BinaryWriter w)
		{
			w.Flush();
			return ((MemoryStream)w.BaseStream).ToArray();
		}

		/// <summary>
		/// A tag byte, then the value. Types the program does not store are sent as their text.
		/// </summary>
		public static void WriteValue(BinaryWriter w, object value)
		{
			if (value == null)
			{
				w.Write((byte)0);
			}
			else if (value is string)
			{
				w.Write((byte)1);
				w.Write((string)value);
			}
			else if (value is int)
			{
				w.Write((byte)2);
				w.Write((int)value);
			}
			else if (value is byte[])
			{
				w.Write((byte)3);
				w.Write(((byte[])value).Length);
				w.Write((byte[])value);
			}
			else if (value is Map)
			{
				Map map = (Map)value;
				w.Write((byte)4);
				w.Write(map.Keys.Count);
				foreach (string key in map.Keys)
				{
					w.Write(key);
					WriteValue(w, map[key]);
				}
			}
			else if (value is Color)
			{
				w.Write((byte)5);
				w.Write(((Color)value).ToArgb());
			}
			else if (value is Point)
			{
				Point p = (Point)value;
				w.Write((byte)6);
				w.Write(p.X);
				w.Write(p.Y);
			}
			else if (value is Rectangle)
			{
				Rectangle rc = (Rectangle)value;
				w.Write((byte)7);
				w.Write(rc.X);
				w.Write(rc.Y);
				w.Write(rc.Width);
				w.Write(rc.Height);
			}
			else if (value is Guid)
			{
				w.Write((byte)8);
				w.Write(((Guid)value).ToByteArray());
			}
			else
			{
				Trace.WriteLine("GroupLab.Networking: " + value.GetType() + " is sent as text");
				w.Write((byte)1);
				w.Write(value.ToString());
			}
		}

		public static object ReadValue(BinaryReader r)
		{
			switch (r.ReadByte())
			{
				case 0:
					return null;
				case 1:
					return r.ReadString();
				case 2:
					return r.ReadInt32();
				case 3:
					return r.ReadBytes(r.ReadInt32());
				case 4:
					Map map = new Map();
					for (int n = r.ReadInt32(); n > 0; n--)
					{
						string key = r.ReadString();
						map[key] = ReadValue(r);
					}
					return map;
				case 5:
					return Color.FromArgb(r.ReadInt32());
				case 6:
					return new Point(r.ReadInt32(), r.ReadInt32());
				case 7:
					return new Rectangle(r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt32());
				case 8:
					return new Guid(r.ReadBytes(16));
			}
			throw new InvalidDataException("unknown value tag");
		}
	}

	/// <summary>
	/// One TCP connection: Send queues a payload for the writer thread, Read waits for the next one.
	/// </summary>
	internal class Connection
	{
		TcpClient client;
		NetworkStream stream;
		BlockingCollection<byte[]> outgoing = new BlockingCollection<byte[]>();

		public Connection(TcpClient client)
		{
			this.client = client;
			client.NoDelay = true;
			stream = client.GetStream();
			Thread writer = new Thread(new ThreadStart(Write));
			writer.IsBackground = true;
			writer.Start();
		}

		public TcpClient Client
		{
			get { return client; }
		}

		public void Send(byte[] payload)
		{
			try
			{
				outgoing.Add(payload);
			}
			catch (InvalidOperationException)
			{
				// closed
			}
		}

		void Write()
		{
			try
			{
				foreach (byte[] payload in outgoing.GetConsumingEnumerable())
				{
					stream.Write(BitConverter.GetBytes(payload.Length), 0, 4);
					stream.Write(payload, 0, payload.Length);
				}
			}
			catch (Exception)
			{
				// the reader sees the broken connection
				client.Close();
			}
		}

		/// <summary>
		/// The next payload; throws when the connection is closed or broken.
		/// </summary>
		public BinaryReader Read()
		{
			int length = BitConverter.ToInt32(ReadBytes(4), 0);
			return new BinaryReader(new MemoryStream(ReadBytes(length)));
		}

		byte[] ReadBytes(int count)
		{
			byte[] buffer = new byte[count];
			for (int done = 0; done < count; )
			{
				int n = stream.Read(buffer, done, count - done);
				if (n <= 0)
				{
					throw new EndOfStreamException();
				}
				done += n;
			}
			return buffer;
		}

		public void Close()
		{
			outgoing.CompleteAdding();
			client.Close();
		}
	}
}
