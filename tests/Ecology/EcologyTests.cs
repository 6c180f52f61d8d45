using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CambienceEcology;
using Xunit;

namespace Tests.Ecology
{
	/// <summary>
	/// A small pass-through item (socket 0 through hook 0) that records what reaches its socket
	/// and saves its hook's value; it stands in until a module's item is in the build.
	/// </summary>
	public class PassItem : EcologyItem
	{
		public ArrayList Received = new ArrayList();

		public PassItem()
		{
			Size = new Size(100, 60);
			AddHook(new ItemHook(new ScaledValue(null, 0, 1, 0, 0)), 30);
			AddSocket(new ItemSocket(), 30, Hooks[0]);
		}

		protected override void Socket_NotifyUpdate(ItemSocket sender, int index, ScaledValue newdata)
		{
			Received.Add(newdata.Value);
			Hooks[0].DoNotify(newdata);
		}

		public override XmlElement ToXML(XmlDocument xDoc)
		{
			XmlElement x = base.ToXML(xDoc);
			x.SetAttribute("value", Hooks[0].LastValue.Value.ToString());
			return x;
		}

		public override void FromXML(XmlNode xNode)
		{
			base.FromXML(xNode);
			Hooks[0].DoNotify(new ScaledValue(null, 0, 1, 0, double.Parse(xNode.Attributes["value"].InnerText)));
		}
	}

	public class EcologyTests : IDisposable
	{
		Form form = new Form();
		EcologyManager manager = new EcologyManager();

		public EcologyTests()
		{
			form.Size = new Size(800, 600);
			manager.Dock = DockStyle.Fill;
			form.Controls.Add(manager);
			manager.AddEcology();
			form.Show();
			Application.DoEvents();
		}

		public void Dispose()
		{
			form.Dispose();
		}

		static void Call(Control c, string method, EventArgs e)
		{
			typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
		}

		static void Click(CustomEcology eco, Point p)
		{
			Call(eco, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
		}

		static Point Centre(IConnector c)
		{
			return new Point(c.Bounds.Left + c.Bounds.Width / 2, c.Bounds.Top + c.Bounds.Height / 2);
		}

		static PassItem Add(CustomEcology eco, int x, int y)
		{
			PassItem item = new PassItem();
			item.Location = new Point(x, y);
			eco.AddItem(item);
			return item;
		}

		static void Connect(CustomEcology eco, ItemHook hook, ItemSocket socket)
		{
			Click(eco, Centre(hook));
			Click(eco, Centre(socket));
		}

		static double Send(PassItem item, double v)
		{
			item.Hooks[0].DoNotify(new ScaledValue(null, 0, 1, 0, v));
			return v;
		}

		[Fact]
		public void ClickingHookThenSocketConnectsAndCarriesValues()
		{
			CustomEcology eco = manager.CurrentEcology;
			PassItem a = Add(eco, 40, 40);
			PassItem b = Add(eco, 300, 40);

			Connect(eco, a.Hooks[0], b.Sockets[0]);

			Assert.Single(eco.Connections);
			Assert.Same(b.Sockets[0].Connection, a.Hooks[0].Connections[0]);
			Send(a, 0.7);
			Assert.Equal(0.7, b.Received[b.Received.Count - 1]);

			// the other way round: socket first, then hook
			PassItem c = Add(eco, 300, 200);
			Click(eco, Centre(c.Sockets[0]));
			Click(eco, Centre(b.Hooks[0]));
			Assert.Equal(2, eco.Connections.Count);
			Send(b, 0.3);
			Assert.Equal(0.3, c.Received[c.Received.Count - 1]);
		}

		[Fact]
		public void DeleteRemovesTheClickedConnectionAndTheValueStops()
		{
			CustomEcology eco = manager.CurrentEcology;
			PassItem a = Add(eco, 40, 40);
			PassItem b = Add(eco, 300, 40);
			Connect(eco, a.Hooks[0], b.Sockets[0]);
			eco.Refresh();

			// the connection runs straight across between the items
			Point h = Centre(a.Hooks[0]);
			Click(eco, new Point((h.X + Centre(b.Sockets[0]).X) / 2, h.Y + 1));
			Assert.NotNull(eco.SelectedConnection);
			eco.Delete();

			Assert.Empty(eco.Connections);
			Assert.Null(b.Sockets[0].Connection);
			int before = b.Received.Count;
			Send(a, 0.2);
			Assert.Equal(before, b.Received.Count);
		}

		[Fact]
		public void SavedEcologyLoadsIntoANewTabWithItemsConnectionsAndValues()
		{
			CustomEcology eco = manager.CurrentEcology;
			PassItem a = Add(eco, 40, 40);
			PassItem b = Add(eco, 300, 120);
			Connect(eco, a.Hooks[0], b.Sockets[0]);
			Send(a, 0.4);
			b.IsMinimized = true;
			string file = Path.Combine(Path.GetTempPath(), "cambience-tests-" + Guid.NewGuid().ToString("N"), "saved.eco");

			eco.SaveEcology(file);
			Assert.False(eco.IsModified);
			Assert.Equal("saved.eco", eco.DisplayName);

			Assert.True(manager.LoadEcology(new FileInfo(file)));
			CustomEcology loaded = manager.CurrentEcology;
			Assert.NotSame(eco, loaded);
			Assert.False(loaded.IsModified);
			Assert.Equal(2, loaded.ItemCount);
			PassItem la = (PassItem)loaded.Items[0];
			PassItem lb = (PassItem)loaded.Items[1];
			Assert.Equal(a.ItemID, la.ItemID);
			Assert.Equal(new Point(40, 40), la.Location);
			Assert.Equal(new Point(300, 120), lb.Location);
			Assert.True(lb.IsMinimized);
			Assert.Single(loaded.Connections);
			Assert.Same(la.Hooks[0], lb.Sockets[0].Connection.Hook);
			Assert.Equal(0.4, lb.Received[lb.Received.Count - 1]);
			Send(la, 0.9);
			Assert.Equal(0.9, lb.Received[lb.Received.Count - 1]);

			Assert.False(manager.LoadEcology(new FileInfo(file + ".missing")));
		}

		/// <summary>
		/// Answers the "Save Changes?" dialog if it opens during action; true when it did.
		/// </summary>
		static bool Answer(DialogResult result, Action action)
		{
			bool asked = false;
			Timer t = new Timer();
			t.Interval = 50;
			t.Tick += delegate
			{
				foreach(Form f in Application.OpenForms)
					if(f.Text == "Save Changes?")
					{
						asked = true;
						t.Stop();
						f.DialogResult = result;
						f.Close();
						break;
					}
			};
			t.Start();
			action();
			t.Dispose();
			return asked;
		}

		[Fact]
		public void ClosingAModifiedUnsavedEcologyAsksToSave()
		{
			CustomEcology eco = manager.CurrentEcology;
			PassItem item = Add(eco, 40, 40);
			Assert.True(eco.IsModified);
			Assert.Null(eco.File);

			Assert.True(Answer(DialogResult.Cancel, manager.Close));
			Assert.Same(eco, manager.CurrentEcology);
			Assert.Equal(1, eco.ItemCount);

			// a second tab: closing the first without saving shows the other one
			manager.AddEcology();
			CustomEcology other = manager.CurrentEcology;
			((TabControl)other.Parent.Parent).SelectedIndex = 0;
			bool closed = false;
			item.Closed += delegate { closed = true; };
			Assert.True(Answer(DialogResult.No, manager.Close));
			Assert.True(closed);
			Assert.Same(other, manager.CurrentEcology);
			Assert.True(other.Parent.Visible);
		}

		[Fact]
		public void AValueFromAnItemsOwnHookDoesNotComeBackThroughIt()
		{
			CustomEcology eco = manager.CurrentEcology;
			PassItem a = Add(eco, 40, 40);
			PassItem b = Add(eco, 300, 40);
			Connect(eco, a.Hooks[0], b.Sockets[0]);
			Connect(eco, b.Hooks[0], a.Sockets[0]);
			Assert.Equal(2, eco.Connections.Count);
			a.Received.Clear();

			Send(a, 0.6);

			Assert.Equal(0.6, b.Received[b.Received.Count - 1]);
			Assert.Empty(a.Received);
			Assert.Null(a.Sockets[0].Connection);
			Assert.Single(eco.Connections);
		}

		[Fact]
		public void DroppedItemIsPlacedWhereDroppedAndClosedItemsLeave()
		{
			CustomEcology eco = manager.CurrentEcology;
			PassItem item = new PassItem();
			DataObject data = new DataObject("EcologyItem", item);
			Point screen = eco.PointToScreen(new Point(120, 80));
			Call(eco, "OnDragDrop", new DragEventArgs(data, 0, screen.X, screen.Y, DragDropEffects.Move, DragDropEffects.Move));

			Assert.Same(eco, item.Ecology);
			Assert.Equal(new Point(120, 80), item.Location);
			Assert.Same(eco, item.Parent);

			PassItem other = Add(eco, 300, 40);
			Connect(eco, item.Hooks[0], other.Sockets[0]);
			bool closed = false;
			item.Closed += delegate { closed = true; };
			eco.SelectedItem = item;
			eco.Delete();
			Assert.True(closed);
			Assert.Equal(1, eco.ItemCount);
			Assert.Empty(eco.Connections);
			Assert.Null(other.Sockets[0].Connection);
		}
	}
}
