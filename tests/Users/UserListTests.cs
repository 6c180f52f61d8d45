using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CambienceAssembly;
using CambienceEcology;
using CambienceEcology.Dictionary;
using GroupLab.Networking;
using SystemUtilities;
using Tests.Ecology;
using UserAssembly;
using Xunit;

namespace Tests.Users
{
	/// <summary>
	/// frmMain's part for the Users module: the sidebar it plugs into and the ecology manager.
	/// </summary>
	class Host : Form, ICambienceAssemblySocket
	{
		TabControl sidebar = new TabControl();
		EcologyManager manager = new EcologyManager();

		public Host()
		{
			Size = new System.Drawing.Size(900, 700);
			sidebar.ImageList = new ImageList();
			sidebar.Dock = DockStyle.Left;
			sidebar.Width = 200;
			manager.Dock = DockStyle.Fill;
			Controls.Add(manager);
			Controls.Add(sidebar);
			manager.AddEcology();
		}

		public TabControl Sidebar { get { return sidebar; } }
		public Panel SidebarTop { get { return null; } }
		public TabControl Display { get { return null; } }
		public ToolBar Tools { get { return null; } }
		public MainMenu MainMenu { get { return null; } }
		public MenuItem ModuleList { get { return null; } }
		public MenuItem MuteItem { get { return null; } }
		public string EcologyPath { get { return Path.GetTempPath(); } }
		public object EcologyManager { get { return manager; } }
		public OpenFileDialog OpenFileDialog { get { return null; } }
		public SaveFileDialog SaveFileDialog { get { return null; } }
		public EcologyManager Manager { get { return manager; } }
	}

	/// <summary>
	/// The Users module as frmMain joins it (DictionaryServer, then the plug in the sidebar), with
	/// a second instance, "USERPEER", as a SharedDictionary over loopback in the same process.
	/// </summary>
	public class UserListTests : IDisposable
	{
		const string PEER = "/cambience/user/USERPEER";
		const string LAKE = "/cambience/ecology/userpeer/lake";
		Host host = new Host();
		UserPlug plug = new UserPlug();
		DictionaryServer server;
		SharedDictionary peer = new SharedDictionary();
		string me = SystemInformation.ComputerName;
		string dir = Path.Combine(Path.GetTempPath(), "cambience-users-" + Guid.NewGuid().ToString("N"));
		string peerShare;

		public UserListTests()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Environment.SetEnvironmentVariable("GROUPLAB_PORT", ((IPEndPoint)probe.LocalEndpoint).Port.ToString());
			probe.Stop();
			Directory.CreateDirectory(dir);

			Settings.Initialize();
			Settings.SetSetting("username", "me");
			Settings.SetSetting("userloc", "here");
			Settings.SetSetting("ecologyshare", "");
			host.Show();
			server = DictionaryServer.Instance;
			server.Parent = host;
			server.Dictionary.Close(true);
			// the program begins once; each Begin adds its handler again
			if (server.GetUser(server.LocalUser.Computer) == null)
				server.Begin();

			Subscription sub = new Subscription();
			sub.Pattern = "/cambience/ecology/*";
			sub.Notified += delegate(object sender, SubscriptionEventArgs e)
			{
				if (e.Reason == SubscriptionNotification.Added) peerShare = (string)e.Value;
				if (e.Reason == SubscriptionNotification.Removed) peerShare = null;
			};
			sub.Dictionary = peer;

			server.Dictionary.Url = "tcp://localhost:cambience";
			server.Dictionary.Open(true);
			peer.Url = "tcp://localhost:cambience";
			peer.Open(true);
		}

		public void Dispose()
		{
			plug.UnloadModule();
			// the server drops the peer's keys at once, leaving no user behind for other tests
			server.Close();
			peer.Close(true);
			server.Parent = null;
			host.Dispose();
			Settings.SetSetting("ecologyshare", "");
			Environment.SetEnvironmentVariable("GROUPLAB_PORT", null);
			Directory.Delete(dir, true);
		}

		UserList Load()
		{
			plug.LoadModule(host);
			Application.DoEvents();
			return (UserList)host.Sidebar.TabPages[0].Controls[0];
		}

		static T Get<T>(UserList list, string field)
		{
			return (T)typeof(UserList).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
		}

		static void Call(UserList list, string method, Control sender)
		{
			typeof(UserList).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { sender, EventArgs.Empty });
		}

		static string Rows(ListView lv)
		{
			string rows = "";
			foreach (ListViewItem item in lv.Items) rows += item.Text + ";";
			return rows;
		}

		static void WaitFor(Func<bool> condition, Func<string> seen)
		{
			for (int i = 0; i < 300 && !condition(); i++)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Assert.True(condition(), seen());
		}

		void AddPeer()
		{
			Map user = new Map();
			user.Add("username", "peer");
			user.Add("userloc", "lab");
			user.Add("id", "USERPEER");
			user.Add("modules", "UserAssembly,AudioAssembly");
			peer.Add(PEER, user);
			peer[PEER + ".transient"] = peer.Id;
		}

		[Fact]
		public void ListShowsYourselfAndASecondInstanceUntilItLeaves()
		{
			UserList list = Load();
			ListView users = Get<ListView>(list, "lvUsers");
			Assert.Contains(me + " (0);", Rows(users));

			AddPeer();
			WaitFor(() => Rows(users).Contains("USERPEER (0);"), () => Rows(users));
			Assert.NotNull(peer["/cambience/user/" + me]);
			foreach (ListViewItem item in users.Items) item.Selected = item.Text.StartsWith("USERPEER");
			Assert.True(Get<Panel>(list, "pnlSelected").Visible);

			peer.Close(true);
			WaitFor(() => !Rows(users).Contains("USERPEER"), () => Rows(users));
			Assert.False(Get<Panel>(list, "pnlSelected").Visible);
		}

		[Fact]
		public void PeerShareShowsInItsPanelOpensTheSameEcologyAndGoesWhenUnshared()
		{
			// an ecology with a UserItem for the peer feeding another item
			CustomEcology eco = host.Manager.CurrentEcology;
			UserItem useritem = new UserItem();
			useritem.User = "USERPEER";
			eco.AddItem(useritem);
			ToolAssembly.MeterItem pass = new ToolAssembly.MeterItem();
			pass.Location = new System.Drawing.Point(300, 40);
			eco.AddItem(pass);
			eco.AddConnection(new ItemConnection(useritem.Hooks[0], pass.Sockets[0]));
			string file = Path.Combine(dir, "lake.eco");
			eco.SaveEcology(file);

			UserList list = Load();
			ListView users = Get<ListView>(list, "lvUsers");
			AddPeer();
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			peer.Add(LAKE, EcologyManager.EscapePath(doc.OuterXml));
			peer[LAKE + ".transient"] = peer.Id;
			WaitFor(() => Rows(users).Contains("USERPEER (1);"), () => Rows(users));

			foreach (ListViewItem item in users.Items) item.Selected = item.Text.StartsWith("USERPEER");
			ListView shares = Get<ListView>(list, "lvShares");
			Assert.True(Get<Panel>(list, "pnlSelected").Visible);
			Assert.Equal("peer at lab on USERPEER", Get<TextBox>(list, "txtUser").Text);
			Assert.Equal("lake;", Rows(shares));
			// modules this machine lacks are grey
			RichTextBox modules = Get<RichTextBox>(list, "txtModules");
			modules.Select(modules.Text.IndexOf("AudioAssembly"), 1);
			Assert.Equal(System.Drawing.Color.Gray, modules.SelectionColor);

			shares.Items[0].Selected = true;
			Call(list, "lvShares_ItemActivate", shares);
			CustomEcology opened = host.Manager.CurrentEcology;
			Assert.NotSame(eco, opened);
			Assert.Equal(2, opened.ItemCount);
			UserItem openeduser = (UserItem)opened.Items[0];
			Assert.Equal(useritem.ItemID, openeduser.ItemID);
			Assert.Equal("USERPEER", openeduser.User);
			Assert.Single(opened.Connections);
			Assert.Same(openeduser.Hooks[0], ((ToolAssembly.MeterItem)opened.Items[1]).Sockets[0].Connection.Hook);

			peer.Remove(LAKE);
			WaitFor(() => Rows(users).Contains("USERPEER (0);") && shares.Items.Count == 0, () => Rows(users) + " / " + Rows(shares));
		}

		[Fact]
		public void OwnSharesComeBackAfterRestartRefreshAndUnshare()
		{
			string file = Path.Combine(dir, "forest.eco");
			File.WriteAllText(file, "<ecology version=\"1\" />");
			// saved by an earlier run
			Settings.SetSetting("ecologyshare", file);
			UserList list = Load();
			ListView users = Get<ListView>(list, "lvUsers");
			ListView mine = Get<ListView>(list, "lvMyShares");
			Assert.Equal("forest;", Rows(mine));
			Assert.Contains(me + " (1);", Rows(users));
			WaitFor(() => peerShare == "<ecology version=\"1\" />", () => "" + peerShare);

			File.WriteAllText(file, "<ecology version=\"2\" />");
			mine.Items[0].Selected = true;
			Get<Button>(list, "btnRefresh").PerformClick();
			WaitFor(() => peerShare == "<ecology version=\"2\" />", () => "" + peerShare);
			Assert.Equal(file, Settings.GetSetting("ecologyshare"));

			// a rebuilt list has no selection, so remove and refresh are off
			mine.Items[0].Selected = true;
			list.RefreshUserList();
			Assert.False(Get<Button>(list, "btnRemoveShare").Enabled || Get<Button>(list, "btnRefresh").Enabled);

			mine.Items[0].Selected = true;
			Get<Button>(list, "btnRemoveShare").PerformClick();
			Assert.Equal("", Rows(mine));
			Assert.Contains(me + " (0);", Rows(users));
			Assert.Equal("", Settings.GetSetting("ecologyshare"));
			WaitFor(() => peerShare == null, () => peerShare);
		}

		[Fact]
		public void UserItemShowsTheUserOnlineUntilTheyLeave()
		{
			UserList list = Load();
			ListView users = Get<ListView>(list, "lvUsers");
			AddPeer();
			WaitFor(() => Rows(users).Contains("USERPEER"), () => Rows(users));

			CustomEcology eco = host.Manager.CurrentEcology;
			ToolAssembly.MeterItem pass = new ToolAssembly.MeterItem();
			eco.AddItem(pass);
			// what a drag from the list drops (Mono's drag loop waits for a real mouse)
			UserItem useritem = new UserItem();
			useritem.User = "USERPEER";
			eco.AddItem(useritem);
			eco.AddConnection(new ItemConnection(useritem.Hooks[0], pass.Sockets[0]));
			Assert.Equal(1.0, useritem.Hooks[0].LastValue.Value);

			peer.Close(true);
			WaitFor(() => useritem.Hooks[0].LastValue.Value == 0.0, () => "still online");
			Assert.Equal(0.0, pass.Hooks[0].LastValue.Value);
		}
	}
}
