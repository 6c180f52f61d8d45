/*
 * Plugs the toolbox into a host application through an assembly socket. LoadModule stores the
 * socket, adds a sidebar tab holding a ToolBox control, and adds five toolbar buttons whose Tags
 * are the same type-name strings the tree uses. UnloadModule removes and disposes the buttons it
 * tracked and clears the loaded flag. IsLoaded reports that flag.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using CambienceEcology;
using CambienceAssembly;

namespace ToolAssembly
{
	public class ToolPlug : ICambienceModule
	{
		/// <summary>
		/// Kept from LoadModule so that UnloadModule can reach the same toolbar.
		/// </summary>
		private ICambienceAssemblySocket socket;

		private System.Windows.Forms.TabPage tp;
		private ToolBox tb;
		private bool loaded = false;

		/// <summary>
		/// Records only the buttons this module added, so unloading leaves the host's other toolbar
		/// buttons alone.
		/// </summary>
		private System.Collections.ArrayList alButtons = new System.Collections.ArrayList();
		
		public ToolPlug()
		{
		}

		public string ModuleName 
		{
			get { return "Tools"; }
		}

		public void LoadModule(ICambienceAssemblySocket socket) 
		{
			this.socket = socket;

			// create a page in the side panel
			this.tp = new TabPage("Toolbox");
			// The tab's icon goes into the sidebar's own image list, and the index returned by Add
			// becomes the tab's ImageIndex.
			this.tp.ImageIndex = socket.Sidebar.ImageList.Images.Add(System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.wrench_small.gif")),Color.Transparent);

			this.tb = new ToolBox();
			this.tb.Dock = DockStyle.Fill;
			this.tp.Controls.Add(this.tb);

			// add the page to the sidepanel
			socket.Sidebar.TabPages.Add(this.tp);

			// create some tool buttons for the toolbar
			ToolBarButton tbb = new ToolBarButton();
			// Toolbar icons are resized to 32x32, unlike the 16x16 tree icons. The Tag string
			// matches the ToolBox node for the same item.
			tbb.ImageIndex = socket.Tools.ImageList.Images.Add(new Icon(new Icon(this.GetType(),"images.meter.ico"),32,32).ToBitmap(),Color.Transparent);
			tbb.ToolTipText = "Meter Item (Used for measuring signal levels)";
			tbb.Tag = "ToolAssembly.MeterItem";

			socket.Tools.Buttons.Add(tbb);
			this.alButtons.Add(tbb);

			tbb = new ToolBarButton();
			tbb.ImageIndex = socket.Tools.ImageList.Images.Add(new Icon(new Icon(this.GetType(),"images.history.ico"),32,32).ToBitmap(),Color.Transparent);
			tbb.ToolTipText = "History Item (Used for graph signal levels)";
			tbb.Tag = "ToolAssembly.HistoryItem";

			socket.Tools.Buttons.Add(tbb);
			this.alButtons.Add(tbb);

			tbb = new ToolBarButton();
			tbb.ImageIndex = socket.Tools.ImageList.Images.Add(new Icon(new Icon(this.GetType(),"images.threshold.ico"),32,32).ToBitmap(),Color.Transparent);
			tbb.ToolTipText = "Threshold Item (Used for transforming signal levels)";
			tbb.Tag = "ToolAssembly.ThresholdItem";

			socket.Tools.Buttons.Add(tbb);
			this.alButtons.Add(tbb);
			
			tbb = new ToolBarButton();
			tbb.ImageIndex = socket.Tools.ImageList.Images.Add(new Icon(new Icon(this.GetType(),"images.gate.ico"),32,32).ToBitmap(),Color.Transparent);
			tbb.ToolTipText = "2-Gate Item (Used for performing logic functions on 2 signals)";
			tbb.Tag = "ToolAssembly.GateItem";

			socket.Tools.Buttons.Add(tbb);
			this.alButtons.Add(tbb);

			tbb = new ToolBarButton();
			tbb.ImageIndex = socket.Tools.ImageList.Images.Add(new Icon(new Icon(this.GetType(),"images.trigger.ico"),32,32).ToBitmap(),Color.Transparent);
			tbb.ToolTipText = "1-Gate Item (Used for performing logic functions on 1 signal)";
			tbb.Tag = "ToolAssembly.TriggerItem";
			
			socket.Tools.Buttons.Add(tbb);
			this.alButtons.Add(tbb);

			this.loaded = true;
		}

		public bool IsLoaded 
		{
			get { return this.loaded; }
		}

		/// <summary>
		/// If this runs before LoadModule, alButtons is empty, so the loop never touches the null
		/// socket.
		/// </summary>
		public void UnloadModule() 
		{
			// remove tool buttons from the toolbar
			foreach(ToolBarButton button in alButtons) 
			{
				socket.Tools.Buttons.Remove(button);
				button.Dispose();
			}
			alButtons.Clear();
			this.loaded = false;
		}

		/// <summary>
		/// Returns null for every drop object it is given.
		/// </summary>
		public object[] HandleEcologyDrop(IDataObject obj) 
		{
			return null;
		}
	}
}
