using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CambienceEcology;
using CambienceEcology.Dictionary;
using CameraAssembly;
using CameraAssembly.Regions;
using GroupLab.Networking;
using SystemUtilities;
using Xunit;

namespace Tests.Camera
{
	/// <summary>
	/// The camera module as the program joins it: the local camera control on the one
	/// CambienceServer, whose camera stand-in plays two pictures the tests write (a bright square
	/// on the left, then on the right), and the local camera seen back through the dictionary.
	/// </summary>
	public class CameraTests : IDisposable
	{
		static string folder = Path.Combine(Path.GetTempPath(), "cambience-camera-" + Guid.NewGuid().ToString("N"));
		static string files = folder + "-files";
		static Form form;
		static LocalCameraControl lcc;
		static RemoteCameraControl rcc;
		static int frames;

		SharedDictionary sd;
		CambienceServer server;
		ArrayList disposables = new ArrayList();

		public CameraTests()
		{
			Settings.Initialize();
			Settings.SetSetting("username", "me");
			Settings.SetSetting("userloc", "here");
			Settings.SetSetting("defaultcamera", "");
			foreach (string s in new string[] { "transmit:true", "motiondetection:true", "framerate:5", "transmitinterval:5", "blendratio:0.5", "pixelthresh:64", "updatethreshold:10.0", "granularity:2", "flippage:RotateNoneFlipNone" })
				Settings.SetSetting(s.Split(':')[0], s.Split(':')[1]);

			// the local user announces the camera module, as the module loader's list would
			DictionaryServer ds = DictionaryServer.Instance;
			ds.Parent = null;
			if (ds.GetUser(ds.LocalUser.Computer) == null)
				ds.Begin();
			sd = ds.Dictionary;
			sd["/cambience/user/" + ds.LocalUser.Computer + ".modules"] = "CameraAssembly";

			server = CambienceServer.Instance;
			if (server.Dictionary != sd)
				server.Dictionary = sd;
			CambienceClient.Instance.Dictionary = null;
			CambienceClient.Instance.Dictionary = sd;
			server.FrameTransmitInterval = 1;

			if (form == null)
			{
				Directory.CreateDirectory(folder);
				Directory.CreateDirectory(files);
				Picture("a.png", 20);
				Picture("b.png", 60);
				Environment.SetEnvironmentVariable("CAMBIENCE_CAMERA", folder);
				form = new Form();
				lcc = new LocalCameraControl();
				form.Controls.Add(lcc);
				form.Controls.Add(lcc.pnlCamera);
				form.Show();
				server.LocalFrameUpdated += delegate { frames++; };
			}
		}

		public void Dispose()
		{
			foreach (IDisposable d in disposables)
				d.Dispose();
			lcc.ClearScheme();
		}

		static void Picture(string name, int x)
		{
			using (Bitmap b = new Bitmap(160, 120))
			{
				using (Graphics g = Graphics.FromImage(b))
				{
					g.Clear(Color.Black);
					g.FillRectangle(Brushes.White, x, 40, 20, 20);
				}
				b.Save(Path.Combine(folder, name), ImageFormat.Png);
			}
		}

		/// <summary>
		/// Lets the camera deliver n frames, stops it and runs the server's task once.
		/// </summary>
		void Capture(int n)
		{
			int start = frames;
			server.FrameRate = 20;
			DateTime end = DateTime.Now.AddSeconds(5);
			while (frames - start < n && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
			server.Suspend();
			Assert.True(frames - start >= n, "the camera delivered no frames");
			server.Update(0);
		}

		static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}

		static void Mouse(Control c, string what, int x, int y)
		{
			typeof(Control).GetMethod("On" + what, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
		}

		static void Drag(Control canvas, int x0, int y0, int x1, int y1)
		{
			Mouse(canvas, "MouseDown", x0, y0);
			Mouse(canvas, "MouseMove", (x0 + x1) / 2, (y0 + y1) / 2);
			Mouse(canvas, "MouseMove", x1, y1);
			Mouse(canvas, "MouseUp", x1, y1);
		}

		/// <summary>
		/// Draws a region on the canvas with Add pressed, as the user does.
		/// </summary>
		CameraRegion Draw(int x0, int y0, int x1, int y1)
		{
			int before = server.Regions.Count;
			Find<CheckBox>(lcc.pnlCamera, "cbAddRegion").Checked = true;
			Drag(Find<Control>(lcc.pnlCamera, "cnvView"), x0, y0, x1, y1);
			Assert.Equal(before + 1, server.Regions.Count);
			foreach (CameraRegion reg in server.Regions)
				if (reg.Bounds.Location == new Point(Math.Min(x0, x1), Math.Min(y0, y1)))
					return reg;
			return null;
		}

		/// <summary>
		/// One tree for all tests: it stays subscribed to the client, as in the program.
		/// </summary>
		static TreeView Tree()
		{
			if (rcc == null)
			{
				rcc = new RemoteCameraControl();
				form.Controls.Add(rcc);
			}
			return Find<TreeView>(rcc, "tvItems");
		}

		RemoteCamera LocalCamera
		{
			get { return RemoteCamera.FromID(DictionaryServer.Instance.LocalUser.Computer); }
		}

		/// <summary>
		/// Closes the next dialog that opens with the given result.
		/// </summary>
		static System.Windows.Forms.Timer Answer(DialogResult result)
		{
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
			t.Interval = 50;
			t.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f != form && f.Modal)
					{
						t.Stop();
						f.DialogResult = result;
						break;
					}
			};
			t.Start();
			return t;
		}

		[Fact]
		public void TheViewShowsTheFramesLiteralOrAsMotion()
		{
			Control canvas = Find<Control>(lcc.pnlCamera, "cnvView");
			Capture(2);
			Bitmap view = (Bitmap)canvas.BackgroundImage;
			Assert.Equal(new Size(160, 120), view.Size);
			Color square = view.GetPixel(25, 45).R > 128 ? view.GetPixel(65, 45) : view.GetPixel(25, 45);
			Assert.True(square.R < 64, "one square is dark in a literal frame");

			Find<RadioButton>(lcc.pnlCamera, "rbMotion").Checked = true;
			FieldInfo motion = typeof(CambienceServer).GetField("motionframe", BindingFlags.NonPublic | BindingFlags.Static);
			Bitmap last = (Bitmap)motion.GetValue(null);
			Capture(1);
			// the last pass's motion frame is let go
			Assert.NotSame(last, motion.GetValue(null));
			Assert.Throws<ArgumentException>(delegate { return last.Width; });
			view = (Bitmap)canvas.BackgroundImage;
			Assert.Equal(server.ThresholdColor.ToArgb(), view.GetPixel(25, 45).ToArgb());
			Assert.Equal(server.ThresholdColor.ToArgb(), view.GetPixel(65, 45).ToArgb());
			Assert.Equal(server.BlankColor.ToArgb(), view.GetPixel(120, 100).ToArgb());
			Find<RadioButton>(lcc.pnlCamera, "rbLiteral").Checked = true;
		}

		[Fact]
		public void FlipLeftRightMirrorsTheFrames()
		{
			server.Flippage = RotateFlipType.RotateNoneFlipX;
			try { Capture(1); }
			finally { server.Flippage = RotateFlipType.RotateNoneFlipNone; }
			using (Bitmap frame = (Bitmap)server.CurrentFrame)
			{
				// both squares lie left of the middle (x 20-39 and 60-79); mirrored, right of it
				Assert.True(frame.GetPixel(30, 50).R < 128 && frame.GetPixel(70, 50).R < 128);
				Assert.True(frame.GetPixel(129, 50).R > 128 || frame.GetPixel(89, 50).R > 128);
			}
		}

		[Fact]
		public void ARegionIsDrawnRenamedMovedResizedAndDeleted()
		{
			Control canvas = Find<Control>(lcc.pnlCamera, "cnvView");
			CameraRegion reg = Draw(10, 10, 60, 50);
			Assert.Equal(new Rectangle(10, 10, 50, 40), reg.Bounds);
			Assert.True(reg.Public);
			RemoteRegion remote = RemoteRegion.FromID(new Guid(reg.GUID));
			Assert.Same(LocalCamera, remote.Parent);

			TextBox name = Find<TextBox>(lcc, "txtRegName");
			name.Text = "Door";
			typeof(Control).GetMethod("OnLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(name, new object[] { EventArgs.Empty });
			Assert.Equal("Door", reg.Label);
			Assert.Equal("Door", remote.Caption);

			Drag(canvas, 30, 30, 40, 35);
			Assert.Equal(new Rectangle(20, 15, 50, 40), reg.Bounds);
			Assert.Equal(reg.Bounds, remote.Bounds);

			// the bottom-right handle sits 4 px out from the corner
			Drag(canvas, 74, 59, 94, 69);
			Assert.Equal(new Rectangle(20, 15, 74, 54), reg.Bounds);

			using (Answer(DialogResult.OK))
				Find<Button>(lcc.pnlCamera, "btnRemoveRegion").PerformClick();
			Assert.Equal(0, server.Regions.Count);
			Assert.Empty(LocalCamera.Regions);
		}

		[Fact]
		public void MotionInARegionRaisesItsActivityAndMovesItsCentre()
		{
			CameraRegion moving = Draw(10, 30, 150, 70);
			CameraRegion still = Draw(0, 80, 150, 118);
			RemoteRegion remote = RemoteRegion.FromID(new Guid(moving.GUID));

			Capture(2);

			Assert.Equal(140 * 40 / 2, (int)moving["samplecount"]);
			Assert.True((int)moving["sampleactive"] >= 2 * 20 * 20 / 2 - 40, "both square positions show motion");
			Point centre = (Point)moving["samplecenter"];
			Assert.InRange(centre.X, 45, 55);
			Assert.True(((Point)moving["sampledirection"]).X < -20);
			Assert.Equal(moving["sampleactive"], remote["sampleactive"]);
			Assert.Equal(centre, remote["samplecenter"]);

			Assert.Equal(0, (int)still["sampleactive"]);
			Assert.Equal(new Point(75, 99), (Point)still["samplecenter"]);
		}

		[Fact]
		public void RegionsAreSavedClearedAndLoadedBack()
		{
			CameraRegion reg = Draw(10, 10, 60, 50);
			reg.Label = "Window";
			string file = Path.Combine(files, "scheme.cam");

			lcc.SaveScheme(file);
			lcc.ClearScheme();
			Assert.Equal(0, server.Regions.Count);
			Assert.Empty(LocalCamera.Regions);

			Assert.True(lcc.LoadScheme(file));
			CameraRegion loaded = server[reg.GUID];
			Assert.Equal("Window", loaded.Label);
			Assert.Equal(reg.Bounds, loaded.Bounds);
			Assert.Equal(reg.Color.ToArgb(), loaded.Color.ToArgb());
			Assert.True(loaded.Public);
			Assert.Equal("Window", RemoteRegion.FromID(new Guid(reg.GUID)).Caption);
			Assert.False(lcc.LoadScheme(file + ".missing"));
		}

		[Fact]
		public void TheSettingsDialogAppliesAndSavesFrameRateAndThreshold()
		{
			string ini = Path.Combine(files, "settings.ini");
			File.WriteAllText(ini, "");
			Settings.Load(ini);
			Find<Button>(lcc.pnlCamera, "btnSettings").PerformClick();
			Form dialog = null;
			foreach (Form f in Application.OpenForms)
				if (f.Text == "Camera Settings")
					dialog = f;

			Find<NumericUpDown>(dialog, "nudFrameRate").Value = 12;
			Find<NumericUpDown>(dialog, "nudThreshold").Value = 100;
			Find<Button>(dialog, "btnOK").PerformClick();

			Assert.False(dialog.Visible);
			Assert.Equal(12f, server.FrameRate);
			Assert.Equal(100, server.NoiseThreshold);
			string saved = File.ReadAllText(ini);
			Assert.Contains("framerate:12;", saved.Replace(" ", ""));
			Assert.Contains("pixelthresh:100;", saved.Replace(" ", ""));
			server.NoiseThreshold = 64;
			// an interval of 0 would divide by zero in the task and stop motion detection
			Assert.Throws<Exception>(delegate { server.FrameTransmitInterval = 0; });
		}

		[Fact]
		public void TheRemoteTreeListsTheLocalCameraWithItsRegionsAndPreviewsIt()
		{
			CameraRegion reg = Draw(10, 10, 60, 50);
			TreeView tree = Tree();

			TreeNode camera = tree.Nodes[0];
			Assert.Same(LocalCamera, camera.Tag);
			Assert.Equal(reg.Label, camera.Nodes[0].Text);
			Draw(70, 70, 100, 100);
			Assert.Equal(2, camera.Nodes.Count);

			tree.SelectedNode = camera;
			Capture(1);
			Panel view = Find<Panel>(rcc, "pnlView");
			Assert.NotNull(view.BackgroundImage);
			Assert.Equal(new Size(160, 120), LocalCamera.FrameSize);

			// a selected region that goes leaves its camera selected, and the frames go on
			tree.SelectedNode = camera.Nodes[0];
			lcc.ClearScheme();
			Capture(1);
			Assert.Same(camera, tree.SelectedNode);
		}

		[Fact]
		public void ARegionItemsActivityHookDrivesAMeter()
		{
			EcologyManager manager = new EcologyManager();
			disposables.Add(manager);
			manager.AddEcology();
			CustomEcology eco = manager.CurrentEcology;
			CameraRegion reg = Draw(10, 30, 150, 70);
			// the region has been measured by the time it is dragged into the ecology
			Capture(1);
			RegionItem item = new RegionItem();
			item.RemoteRegion = RemoteRegion.FromID(new Guid(reg.GUID));
			eco.AddItem(item);
			ToolAssembly.MeterItem meter = new ToolAssembly.MeterItem();
			meter.Location = new Point(300, 0);
			eco.AddItem(meter);
			eco.AddConnection(new ItemConnection((ItemHook)item.Hooks[0], (ItemSocket)meter.Sockets[0]));

			Capture(2);

			// the meter shows the active samples out of all the region's samples
			ScaledValue shown = meter.Hooks[0].LastValue;
			Assert.Equal((int)reg["sampleactive"], shown.Value);
			Assert.Equal((int)reg["samplecount"], shown.Maximum);
			Assert.True(shown.Value > 0);

			// an item whose region went during its drag, dropped on this one, leaves it its region
			RegionItem gone = new RegionItem();
			typeof(RegionItem).GetMethod("pnlParameters_DragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(item,
				new object[] { null, new DragEventArgs(new DataObject("EcologyItem", gone), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move) });
			Assert.Same(RemoteRegion.FromID(new Guid(reg.GUID)), item.RemoteRegion);
		}

		[Fact]
		public void LoadingASchemeUnderWiredRegionItemsBringsBackEveryRegion()
		{
			EcologyManager manager = new EcologyManager();
			disposables.Add(manager);
			manager.AddEcology();
			CameraRegion[] regs = { Draw(10, 10, 60, 50), Draw(80, 60, 150, 110) };
			string file = Path.Combine(files, "wired.cam");
			lcc.SaveScheme(file);
			ToolAssembly.MeterItem[] meters = new ToolAssembly.MeterItem[2];
			for (int i = 0; i < 2; i++)
			{
				RegionItem item = new RegionItem();
				item.RemoteRegion = RemoteRegion.FromID(new Guid(regs[i].GUID));
				manager.CurrentEcology.AddItem(item);
				meters[i] = new ToolAssembly.MeterItem();
				manager.CurrentEcology.AddItem(meters[i]);
				manager.CurrentEcology.AddConnection(new ItemConnection((ItemHook)item.Hooks[0], (ItemSocket)meters[i].Sockets[0]));
			}

			// the regions come back before any frame measures them
			Assert.True(lcc.LoadScheme(file));

			Assert.Equal(2, server.Regions.Count);
			for (int i = 0; i < 2; i++)
				Assert.Equal((int)server[regs[i].GUID]["samplecount"], meters[i].Hooks[0].LastValue.Maximum);
		}

		[Fact]
		public void ACameraItemShowsTheFramesAndItsSocketSetsTheWindowsOpacity()
		{
			CameraItem item = new CameraItem();
			disposables.Add(item);
			item.Camera = LocalCamera;
			LocalCamera.IsInUse = true;
			Form window = (Form)typeof(CameraItem).GetField("camwnd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(item);
			// the tree's preview of this camera is closed: the item keeps receiving its pictures
			Tree().SelectedNode = Tree().Nodes[0];
			Find<Button>(rcc, "btnClose").PerformClick();
			Image before = LocalCamera.Frame;
			Capture(1);
			Assert.NotSame(before, LocalCamera.Frame);
			Assert.Same(LocalCamera.Frame, ((PictureBox)window.Controls[0]).Image);

			Find<CheckBox>(item, "cbLock").Checked = true;
			ToolAssembly.MeterItem source = new ToolAssembly.MeterItem();
			disposables.Add(source);
			new ItemConnection((ItemHook)source.Hooks[0], (ItemSocket)item.Sockets[0]);
			source.Hooks[0].DoNotify(new ScaledValue(null, 0, 1, 0, 0.4));
			Assert.Equal(0.4, window.Opacity, 2);

			Find<CheckBox>(item, "cbLock").Checked = false;
			Assert.Equal(1.0, window.Opacity, 2);
		}

		[Fact]
		public void ASavedEcologyReattachesItsRegionAndCameraItems()
		{
			EcologyManager manager = new EcologyManager();
			disposables.Add(manager);
			manager.AddEcology();
			CameraRegion reg = Draw(10, 30, 150, 70);
			RegionItem ri = new RegionItem();
			ri.RemoteRegion = RemoteRegion.FromID(new Guid(reg.GUID));
			CameraItem ci = new CameraItem();
			ci.Camera = LocalCamera;
			manager.CurrentEcology.AddItem(ri);
			manager.CurrentEcology.AddItem(ci);
			string file = Path.Combine(files, "regions.eco");
			manager.CurrentEcology.SaveEcology(file);

			Assert.True(manager.LoadEcology(new FileInfo(file)));
			RegionItem lri = null;
			CameraItem lci = null;
			foreach (object o in manager.CurrentEcology.Items)
			{
				if (o is RegionItem) lri = (RegionItem)o;
				if (o is CameraItem) lci = (CameraItem)o;
			}
			Assert.Same(ri.RemoteRegion, lri.RemoteRegion);
			Assert.Same(LocalCamera, lci.Camera);

			// a region that comes back later is taken up when it appears
			lcc.ClearScheme();
			Assert.Null(lri.RemoteRegion);
			manager.CurrentEcology.SaveEcology(file);
			Assert.True(manager.LoadEcology(new FileInfo(file)));
			foreach (object o in manager.CurrentEcology.Items)
				if (o is RegionItem) lri = (RegionItem)o;
			Assert.Null(lri.RemoteRegion);
			reg.Public = false;
			server.AddRegion(reg);
			reg.Public = true;
			Assert.Equal(reg.GUID, lri.RemoteRegion.ID.ToString());
		}

		static void Wait(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(5);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// The region captions under a camera's node, or null while it has no node.
		/// </summary>
		static string Listed(TreeView tree, string camid)
		{
			foreach (TreeNode node in tree.Nodes)
				if (((RemoteCamera)node.Tag).ID == camid)
					return node.Nodes.Count > 0 ? node.Nodes[0].Text : "";
			return null;
		}

		[Fact]
		public void TwoInstancesSeeEachOthersCameraAndRegions()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Environment.SetEnvironmentVariable("GROUPLAB_PORT", ((IPEndPoint)probe.LocalEndpoint).Port.ToString());
			probe.Stop();
			CameraRegion mine = Draw(10, 10, 60, 50);
			// as in the program, what arrives from the network is handed to the window's thread
			Form sync = new Form();
			IntPtr handle = sync.Handle;
			DictionaryServer.Instance.Parent = sync;
			sd.Url = "tcp://localhost:cambience";
			sd.Open(true);
			SharedDictionary peer = new SharedDictionary();
			peer.Url = sd.Url;
			peer.Open(true);

			// the other instance publishes its user and a region, as DictionaryUser and CameraRegion do
			Map user = new Map();
			user["username"] = "peer";
			user["userloc"] = "there";
			user["id"] = "PEERPC";
			user["modules"] = "CameraAssembly";
			Guid id = Guid.NewGuid();
			Map region = new Map();
			region["id"] = id.ToString();
			region["name"] = "Hall";
			region["color"] = Color.Blue;
			region["bounds"] = new Rectangle(0, 0, 40, 40);
			region["granularity"] = 2;
			foreach (string key in new string[] { "samplecount", "sampleactive", "sampleratio" })
				region[key] = 0;
			region["samplecenter"] = new Point(20, 20);
			region["sampledirection"] = Point.Empty;
			string path = "/cambience/camera/PEERPC/region/" + id;
			TreeView tree = Tree();
			// the region is written before its user: the camera finds it when it is made
			peer.Add(path, region);
			peer.Add("/cambience/user/PEERPC", user);
			Wait(delegate { return Listed(tree, "PEERPC") == "Hall"; });

			RemoteRegion rr = RemoteRegion.FromID(id);
			Assert.Same(RemoteCamera.FromID("PEERPC"), rr.Parent);
			Assert.Equal("peer at there on PEERPC", rr.Parent.ToString());
			Assert.Equal("Hall", Listed(tree, "PEERPC"));
			peer[path + ".sampleactive"] = 300;
			Wait(delegate { return 300.Equals(rr["sampleactive"]); });
			Assert.Equal(300, rr["sampleactive"]);
			Assert.Equal(mine.Label, ((Map)peer["/cambience/camera/" + DictionaryServer.Instance.LocalUser.Computer + "/region/" + mine.GUID])["name"]);

			peer.Remove(path);
			peer.Remove("/cambience/user/PEERPC");
			Wait(delegate { return Listed(tree, "PEERPC") == null && DictionaryServer.Instance.GetUser("PEERPC") == null; });
			Assert.Null(RemoteCamera.FromID("PEERPC"));
			Assert.Null(RemoteRegion.FromID(id));
			peer.Close(true);
			sd.Close(true);
			DictionaryServer.Instance.Parent = null;
			sync.Dispose();
		}
	}
}
