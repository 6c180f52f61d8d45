using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CambienceEcology.Dictionary;
using GroupLab.Networking;
using SystemUtilities;
using Xunit;

namespace Tests.Networking
{
	/// <summary>
	/// This program's DictionaryServer and a second instance (a SharedDictionary written to the way
	/// DictionaryUser writes, as "PEERPC") meet over loopback in one process.
	/// </summary>
	public class SharedDictionaryTests : IDisposable
	{
		const string PEER_USER = "/cambience/user/PEERPC";
		DictionaryServer server;
		SharedDictionary peer = new SharedDictionary();
		List<string> peerSeen = new List<string>();
		int peerDisconnects;

		public SharedDictionaryTests()
		{
			// a free port for this test's host
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Environment.SetEnvironmentVariable("GROUPLAB_PORT", ((IPEndPoint)probe.LocalEndpoint).Port.ToString());
			probe.Stop();

			Settings.Initialize();
			Settings.SetSetting("username", "me");
			Settings.SetSetting("userloc", "here");
			server = DictionaryServer.Instance;
			// notifications come at once on the network's thread here
			server.Parent = null;
			server.Dictionary.Close(true);
			server.Begin();

			Subscription users = new Subscription();
			users.Pattern = "*";
			users.Notified += delegate(object sender, SubscriptionEventArgs e)
			{
				lock (peerSeen)
				{
					// Added and ADD are one value, so its name is not used
					string reason = e.Reason == SubscriptionNotification.Added ? "Added" : e.Reason == SubscriptionNotification.Removed ? "Removed" : e.Reason == SubscriptionNotification.Replaced ? "Replaced" : "Changed";
					peerSeen.Add(reason + " " + e.Path + e.AttributeName + (e.Value is string ? " " + e.Value : ""));
				}
			};
			users.Dictionary = peer;
			peer.Disconnected += delegate { peerDisconnects++; };

			server.Dictionary.Url = "tcp://localhost:cambience";
			server.Dictionary.Open(true);
			Assert.Equal(ConnectionStatus.Open, server.Dictionary.Status);
			peer.Url = "tcp://" + Dns.GetHostName() + ":cambience";
			peer.Open(true);
			Assert.Equal(ConnectionStatus.Open, peer.Status);
		}

		public void Dispose()
		{
			peer.Close(true);
			server.Close();
			Environment.SetEnvironmentVariable("GROUPLAB_PORT", null);
		}

		void WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 500 && !condition(); i++)
			{
				Thread.Sleep(10);
			}
			lock (peerSeen)
			{
				Assert.True(condition(), "the peer saw: " + string.Join(", ", peerSeen.ToArray()));
			}
		}

		bool PeerSaw(string what)
		{
			lock (peerSeen)
			{
				return peerSeen.Contains(what);
			}
		}

		void AddPeerUser(string path, string id)
		{
			Map user = new Map();
			user.Add("username", "peer");
			user.Add("userloc", "lab");
			user.Add("id", id);
			user.Add("modules", "");
			peer.Add(path, user);
			peer[path + ".transient"] = peer.Id;
		}

		[Fact]
		public void UsersAndNameChangesCrossBothWays()
		{
			string me = "/cambience/user/" + SystemInformation.ComputerName;
			// a key below a user's is no user: "?" is one segment
			AddPeerUser(PEER_USER + "/deeper", "DEEP");
			AddPeerUser(PEER_USER, "PEERPC");

			WaitFor(() => server.GetUser("PEERPC") != null);
			Assert.Null(server.GetUser("DEEP"));
			WaitFor(() => PeerSaw("Added " + me));

			peer[PEER_USER + ".username"] = "renamed";
			WaitFor(() => server.GetUser("PEERPC").UserName == "renamed");
			server.LocalUser.UserName = "me2";
			WaitFor(() => PeerSaw("Replaced " + me + ".username me2"));
		}

		[Fact]
		public void EcologySharesAppearAndVanish()
		{
			string dir = Path.Combine(Path.GetTempPath(), "cambience-share-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			FileInfo file = new FileInfo(Path.Combine(dir, "forest.eco"));
			File.WriteAllText(file.FullName, "<ecology name=\"forest\" />");
			string key = "/cambience/ecology/" + SystemInformation.ComputerName.ToLower() + "/forest";

			server.LocalUser.AddEcologyShare(file);
			WaitFor(() => PeerSaw("Added " + key + " <ecology name=\"forest\" />"));
			server.LocalUser.RemoveEcologyShare(key);
			WaitFor(() => PeerSaw("Removed " + key));

			// the peer's share reaches the user built for it from the network
			AddPeerUser(PEER_USER, "PEERPC");
			peer.Add("/cambience/ecology/peerpc/lake", "<ecology />");
			peer["/cambience/ecology/peerpc/lake.transient"] = peer.Id;
			WaitFor(() => server.GetUser("PEERPC") != null && server.GetUser("PEERPC").EcologyShare.ContainsKey("/cambience/ecology/peerpc/lake"));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void ClosingAConnectionPurgesItsTransientKeysElsewhere()
		{
			AddPeerUser(PEER_USER, "PEERPC");
			peer.Add("/cambience/ecology/peerpc/lake", "<ecology />");
			peer["/cambience/ecology/peerpc/lake.transient"] = peer.Id;
			WaitFor(() => server.GetUser("PEERPC") != null && server.GetUser("PEERPC").EcologyShare.Count == 1);

			peer.Close(true);
			WaitFor(() => server.GetUser("PEERPC") == null && server.Dictionary["/cambience/ecology/peerpc/lake"] == null);
			Assert.Equal(ConnectionStatus.Open, server.Dictionary.Status);
			Assert.Equal(0, peerDisconnects);
			// the peer keeps its own keys for the next Open
			Assert.NotNull(peer[PEER_USER]);
		}
	}
}
