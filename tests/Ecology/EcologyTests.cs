using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CambienceEcology;
using Xunit;

namespace Tests.Ecology
{
	public class EcologyTests : IDisposable
	{
		Form form = new Form();
		EcologyManager manager = new EcologyManager();

		public EcologyTests()
		{
			// the factory finds the tool items among the loaded assemblies
			typeof(ToolAssembly.MeterItem).ToString();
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

		/// <summary>A Meter item (socket 0 through hook 0, passing on what it receives).</summary>
		static EcologyItem Add(CustomEcology eco, int x, int y)
		{
			EcologyItem item = (EcologyItem)EcologyItemFactory.Instance.CreateItem("ToolAssembly.MeterItem");
			item.Location = new Point(x, y);
			eco.AddItem(item);
			return item;
		}

		static void Connect(CustomEcology eco, ItemHook hook, ItemSocket socket)
		{
			Click(eco, Centre(hook));
			Click(eco, Centre(socket));
		}

		/// <summary>The value that last reached the meter's socket, as it passes it on.</summary>
		static double Received(EcologyItem item)
		{
			return item.Hooks[0].LastValue.Value;
		}

		/// <summary>Types the value into the meter, which sends it on its hook.</summary>
		static double Send(EcologyItem item, double v)
		{
			((NumericUpDown)item.Controls.Find("nudValue", true)[0]).Value = (decimal)v;
			return v;
		}

		[Fact]
		public void ClickingHookThenSocketConnectsAndCarriesValues()
		{
			CustomEcology eco = manager.CurrentEcology;
			EcologyItem a = Add(eco, 40, 40);
			EcologyItem b = Add(eco, 300, 40);

			Connect(eco, a.Hooks[0], b.Sockets[0]);

			Assert.Single(eco.Connections);
			Assert.Same(b.Sockets[0].Connection, a.Hooks[0].Connections[0]);
			Send(a, 0.7);
			Assert.Equal(0.7, Received(b));

			// the other way round: socket first, then hook
			EcologyItem c = Add(eco, 300, 200);
			Click(eco, Centre(c.Sockets[0]));
			Click(eco, Centre(b.Hooks[0]));
			Assert.Equal(2, eco.Connections.Count);
			Send(b, 0.3);
			Assert.Equal(0.3, Received(c));

			// a connection given another socket stops feeding the old one
			EcologyItem d = Add(eco, 300, 360);
			((ItemSocket)b.Sockets[0]).Connection.Socket = (ItemSocket)d.Sockets[0];
			double before = Received(b);
			Send(a, 0.9);
			Assert.Equal(0.9, Received(d));
			Assert.Equal(before, Received(b));
		}

		[Fact]
		public void DeleteRemovesTheClickedConnectionAndTheValueStops()
		{
			CustomEcology eco = manager.CurrentEcology;
			EcologyItem a = Add(eco, 40, 40);
			EcologyItem b = Add(eco, 300, 40);
			Connect(eco, a.Hooks[0], b.Sockets[0]);
			eco.Refresh();

			// the connection runs straight across between the items
			Point h = Centre(a.Hooks[0]);
			Click(eco, new Point((h.X + Centre(b.Sockets[0]).X) / 2, h.Y + 1));
			Assert.NotNull(eco.SelectedConnection);
			eco.Delete();

			Assert.Empty(eco.Connections);
			Assert.Null(b.Sockets[0].Connection);
			double before = Received(b);
			Send(a, 0.2);
			Assert.Equal(before, Received(b));
		}

		[Fact]
		public void SavedEcologyLoadsIntoANewTabWithItemsConnectionsAndValues()
		{
			CustomEcology eco = manager.CurrentEcology;
			EcologyItem a = Add(eco, 40, 40);
			EcologyItem b = Add(eco, 300, 120);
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
			EcologyItem la = (EcologyItem)loaded.Items[0];
			EcologyItem lb = (EcologyItem)loaded.Items[1];
			Assert.Equal(a.ItemID, la.ItemID);
			Assert.Equal(new Point(40, 40), la.Location);
			Assert.Equal(new Point(300, 120), lb.Location);
			Assert.True(lb.IsMinimized);
			Assert.Single(loaded.Connections);
			Assert.Same(la.Hooks[0], lb.Sockets[0].Connection.Hook);
			Assert.Equal(0.4, Received(lb));
			Send(la, 0.9);
			Assert.Equal(0.9, Received(lb));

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
			EcologyItem item = Add(eco, 40, 40);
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
			EcologyItem a = Add(eco, 40, 40);
			EcologyItem b = Add(eco, 300, 40);
			Connect(eco, a.Hooks[0], b.Sockets[0]);
			Connect(eco, b.Hooks[0], a.Sockets[0]);
			Assert.Equal(2, eco.Connections.Count);
			ArrayList back = new ArrayList();
			a.Sockets[0].Notified += delegate(ItemSocket s, int i, ScaledValue d) { back.Add(d.Value); };

			Send(a, 0.6);

			Assert.Equal(0.6, Received(b));
			Assert.Empty(back);
			Assert.Null(a.Sockets[0].Connection);
			Assert.Single(eco.Connections);
		}

		[Fact]
		public void DroppedItemIsPlacedWhereDroppedAndClosedItemsLeave()
		{
			CustomEcology eco = manager.CurrentEcology;
			EcologyItem item = (EcologyItem)EcologyItemFactory.Instance.CreateItem("ToolAssembly.MeterItem");
			DataObject data = new DataObject("EcologyItem", item);
			Point screen = eco.PointToScreen(new Point(120, 80));
			Call(eco, "OnDragDrop", new DragEventArgs(data, 0, screen.X, screen.Y, DragDropEffects.Move, DragDropEffects.Move));

			Assert.Same(eco, item.Ecology);
			Assert.Equal(new Point(120, 80), item.Location);
			Assert.Same(eco, item.Parent);

			EcologyItem other = Add(eco, 300, 40);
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
