/*
 * Builds a tree of tool types, grouped by category and shown with icons, that the user can browse
 * and drag into the environment. The constructor fills one image list, the tree and a description
 * table in a single pass. Each leaf node gets a type-name string as its Tag, and that string is
 * the shared key for both the description lookup and item creation. Selecting a tagged node shows
 * a panel with its icon, name and description, while selecting a category node hides that panel.
 * Dragging a tagged node asks EcologyItemFactory for a new item and starts a copy drag that
 * carries it under the data format name "EcologyItem".
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing.Imaging;
using CambienceEcology;

namespace ToolAssembly
{
	/// <summary>
	/// User control hosting the tool tree and a description panel; it is docked into a sidebar tab
	/// by ToolPlug.
	/// </summary>
	public class ToolBox : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.ImageList imlIcons;
		private System.Windows.Forms.TreeView tvTools;
		private System.Windows.Forms.Panel pnlDescription;
		private System.Windows.Forms.PictureBox pbIcon;
		private System.Windows.Forms.TextBox txtItem;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel pnlToolList;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.RichTextBox txtDescription;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Maps a node's Tag string to its description text. Hashtable.Add throws on a duplicate
		/// key, so two leaf nodes given the same Tag would make the constructor fail.
		/// </summary>
		private Hashtable hDescription = new Hashtable();

		public ToolBox()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			
			// Added first, so the wrench image sits at index 0, the index every category root
			// below uses.
			this.imlIcons.Images.Add(System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.wrench_small.gif")),Color.Transparent);

			// Category roots get no Tag, so selecting one hides the description panel and dragging
			// one creates nothing.
			TreeNode nRoot = new TreeNode("Testing");
			nRoot.ImageIndex = 0;
			TreeNode nNode;

			nNode = new TreeNode("Meter Item");
			// The embedded icon is loaded relative to this type's namespace, resized to 16x16 to
			// match the image list, and converted to a bitmap. ImageList.Add returns the new
			// image's index, which the node keeps.
			nNode.ImageIndex = this.imlIcons.Images.Add(new Icon(new Icon(this.GetType(),"images.meter.ico"),16,16).ToBitmap(),Color.Transparent);
			// Keeps the same icon when the node is selected, and lets AfterSelect find the icon
			// through ImageIndex.
			nNode.SelectedImageIndex = nNode.ImageIndex;
			// This Tag string is passed as-is to EcologyItemFactory.CreateItem on drag, and it is
			// also the key into hDescription.
			nNode.Tag = "ToolAssembly.MeterItem";
			this.hDescription.Add(nNode.Tag,"Used for measuring or creating signal levels.");
			nRoot.Nodes.Add(nNode);

			this.tvTools.Nodes.Add(nRoot);

			nRoot = new TreeNode("Time and Date");
			nRoot.ImageIndex = 0;
			nNode = new TreeNode("Time Cycle Item");
			nNode.ImageIndex = this.imlIcons.Images.Add(System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.time_small.gif")),Color.Transparent);
			nNode.SelectedImageIndex = nNode.ImageIndex;
			nNode.Tag = "ToolAssembly.TimeItem";
			this.hDescription.Add(nNode.Tag,"Used to produce a signal level depending on the time of day.  Can also vary based on the current position in the minute, hour, week, month, and year.");
			nRoot.Nodes.Add(nNode);

			this.tvTools.Nodes.Add(nRoot);

			nRoot = new TreeNode("Boolean Logic");
			nRoot.ImageIndex = 0;
			
			nNode = new TreeNode("2-Gate Item");
			nNode.ImageIndex = this.imlIcons.Images.Add(new Icon(new Icon(this.GetType(),"images.gate.ico"),16,16).ToBitmap(),Color.Transparent);
			nNode.SelectedImageIndex = nNode.ImageIndex;
			nNode.Tag = "ToolAssembly.GateItem";
			this.hDescription.Add(nNode.Tag,"Used for performing logic functions on 2 signals.");
			nRoot.Nodes.Add(nNode);

			nNode = new TreeNode("1-Gate/Trigger Item");
			nNode.ImageIndex = this.imlIcons.Images.Add(new Icon(new Icon(this.GetType(),"images.trigger.ico"),16,16).ToBitmap(),Color.Transparent);
			nNode.SelectedImageIndex = nNode.ImageIndex;
			nNode.Tag = "ToolAssembly.TriggerItem";
			this.hDescription.Add(nNode.Tag,"Used for performing logic functions on 1 signal.  Can also be used as a trigger function.");
			nRoot.Nodes.Add(nNode);

			this.tvTools.Nodes.Add(nRoot);


			nRoot = new TreeNode("Composite");
			nRoot.ImageIndex = 0;

			nNode = new TreeNode("Booster Item");
			nNode.ImageIndex = this.imlIcons.Images.Add(System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.max_small.gif")),Color.Transparent);
			nNode.SelectedImageIndex = nNode.ImageIndex;
			nNode.Tag = "ToolAssembly.BoosterItem";
			this.hDescription.Add(nNode.Tag,"Used to boost weak signals.  Can be varied by a time adjustment, buffer size, and threshold.");
			nRoot.Nodes.Add(nNode);
			
			nNode = new TreeNode("Smoother Item");
			nNode.ImageIndex = this.imlIcons.Images.Add(System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.average_small.gif")),Color.Transparent);
			nNode.SelectedImageIndex = nNode.ImageIndex;
			nNode.Tag = "ToolAssembly.SmootherItem";
			this.hDescription.Add(nNode.Tag,"Used to smooth varying signals.  Can be varied by a time adjustment, buffer size, and threshold.");
			nRoot.Nodes.Add(nNode);
			
			nNode = new TreeNode("Reducer Item");
			nNode.ImageIndex = this.imlIcons.Images.Add(System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.min_small.gif")),Color.Transparent);
			nNode.SelectedImageIndex = nNode.ImageIndex;
			nNode.Tag = "ToolAssembly.ReducerItem";
			this.hDescription.Add(nNode.Tag,"Used to reduce strong signals.  Can be varied by a time adjustment, buffer size, and threshold.");
			nRoot.Nodes.Add(nNode);

			this.tvTools.Nodes.Add(nRoot);

			nRoot = new TreeNode("Transformation");
			nRoot.ImageIndex = 0;
			
			nNode = new TreeNode("Threshold Item");
			nNode.ImageIndex = this.imlIcons.Images.Add(new Icon(new Icon(this.GetType(),"images.threshold.ico"),16,16).ToBitmap(),Color.Transparent);
			nNode.SelectedImageIndex = nNode.ImageIndex;
			nNode.Tag = "ToolAssembly.ThresholdItem";
			this.hDescription.Add(nNode.Tag,"Used to reshape a signal by projecting signal levels onto a drop-off function.");
			nRoot.Nodes.Add(nNode);

			nNode = new TreeNode("Inverse Item");
			nNode.ImageIndex = this.imlIcons.Images.Add(System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.invert_small.gif")),Color.Transparent);
			nNode.SelectedImageIndex = nNode.ImageIndex;
			nNode.Tag = "ToolAssembly.InverseItem";
			this.hDescription.Add(nNode.Tag,"Used to find the inverse value of a signal relative to its range.");
			nRoot.Nodes.Add(nNode);

			nNode = new TreeNode("Range Item");
			nNode.ImageIndex = this.imlIcons.Images.Add(System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.range_small.gif")),Color.Transparent);
			nNode.SelectedImageIndex = nNode.ImageIndex;
			nNode.Tag = "ToolAssembly.RangeItem";
			this.hDescription.Add(nNode.Tag,"Used to impose a particular range on a value.");
			nRoot.Nodes.Add(nNode);

			nNode = new TreeNode("Scale Item");
			// Loads the same resource as Range Item but adds it again, so this node gets its own
			// image-list index.
			nNode.ImageIndex = this.imlIcons.Images.Add(System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.range_small.gif")),Color.Transparent);
			nNode.SelectedImageIndex = nNode.ImageIndex;
			nNode.Tag = "ToolAssembly.ScaleItem";
			this.hDescription.Add(nNode.Tag,"Used to rescale a signal to a particular range.");
			nRoot.Nodes.Add(nNode);

			this.tvTools.Nodes.Add(nRoot);

			nRoot = new TreeNode("Mathematics");
			nRoot.ImageIndex = 0;

			nNode = new TreeNode("Arithmetic Item");
			nNode.ImageIndex = this.imlIcons.Images.Add(System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.add_small.gif")),Color.Transparent);
			nNode.SelectedImageIndex = nNode.ImageIndex;
			nNode.Tag = "ToolAssembly.ArithmeticItem";
			this.hDescription.Add(nNode.Tag,"Used to perform an arithmetic operation on a signal and a factor, or two signals.");
			nRoot.Nodes.Add(nNode);			

			nNode = new TreeNode("Statistic Item");
			nNode.ImageIndex = this.imlIcons.Images.Add(System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.average_small.gif")),Color.Transparent);
			nNode.SelectedImageIndex = nNode.ImageIndex;
			// Shares the display text "Statistic Item" with a later node, but the Tags differ, so
			// the description keys stay unique.
			nNode.Tag = "ToolAssembly.AverageItem";
			this.hDescription.Add(nNode.Tag,"Used to perform a statistical operation on up to 4 signals.");
			nRoot.Nodes.Add(nNode);

			nNode = new TreeNode("Trigonometry Item");
			nNode.ImageIndex = this.imlIcons.Images.Add(System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.sin_small.gif")),Color.Transparent);
			nNode.SelectedImageIndex = nNode.ImageIndex;
			nNode.Tag = "ToolAssembly.TrigItem";
			this.hDescription.Add(nNode.Tag,"Used to perform a trigonometric operation on a signal.");
			nRoot.Nodes.Add(nNode);

			this.tvTools.Nodes.Add(nRoot);

			nRoot = new TreeNode("History and Memory");
			nRoot.ImageIndex = 0;

			nNode = new TreeNode("Accumulator Item");
			nNode.ImageIndex = this.imlIcons.Images.Add(System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.add_small.gif")),Color.Transparent);
			nNode.SelectedImageIndex = nNode.ImageIndex;
			nNode.Tag = "ToolAssembly.AccumulatorItem";
			this.hDescription.Add(nNode.Tag,"Used to perform an arithmetic operation on a buffered signal history.  The arithmetic operation over the old signals become the Z value for the new signal in Y.");
			nRoot.Nodes.Add(nNode);			
			
			nNode = new TreeNode("Buffer Item");
			nNode.ImageIndex = this.imlIcons.Images.Add(System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.buffer_small.gif")),Color.Transparent);
			nNode.SelectedImageIndex = nNode.ImageIndex;
			nNode.Tag = "ToolAssembly.BufferItem";
			this.hDescription.Add(nNode.Tag,"Used to temporarily store a number of signals.  Old signals are pushed through the queue as new signals arrive.");
			nRoot.Nodes.Add(nNode);

			nNode = new TreeNode("History Item");
			nNode.ImageIndex = this.imlIcons.Images.Add(new Icon(new Icon(this.GetType(),"images.history.ico"),16,16).ToBitmap(),Color.Transparent);
			nNode.SelectedImageIndex = nNode.ImageIndex;
			nNode.Tag = "ToolAssembly.HistoryItem";
			this.hDescription.Add(nNode.Tag,"Used to produce a graph of signal levels over time.");
			nRoot.Nodes.Add(nNode);

			nNode = new TreeNode("Statistic Item");
			nNode.ImageIndex = this.imlIcons.Images.Add(System.Drawing.Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("ToolAssembly.images.max_small.gif")),Color.Transparent);
			nNode.SelectedImageIndex = nNode.ImageIndex;
			nNode.Tag = "ToolAssembly.StatisticItem";
			this.hDescription.Add(nNode.Tag,"Used to perform a statistical function on a buffered signal history.");
			nRoot.Nodes.Add(nNode);

			this.tvTools.Nodes.Add(nRoot);

			// Runs after every root has been added, so all categories start expanded.
			this.tvTools.ExpandAll();
		}


		/// <summary>
		/// Clears the tree's nodes first, then disposes the container, which owns the image list
		/// and the tooltip created in InitializeComponent.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			this.tvTools.Nodes.Clear();
	
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code



		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.pnlToolList = new System.Windows.Forms.Panel();
			this.tvTools = new System.Windows.Forms.TreeView();
			this.imlIcons = new System.Windows.Forms.ImageList(this.components);
			this.label3 = new System.Windows.Forms.Label();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.txtItem = new System.Windows.Forms.TextBox();
			this.btnClose = new System.Windows.Forms.Button();
			this.pnlDescription = new System.Windows.Forms.Panel();
			this.pbIcon = new System.Windows.Forms.PictureBox();
			this.txtDescription = new System.Windows.Forms.RichTextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.pnlToolList.SuspendLayout();
			this.pnlDescription.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlToolList
			// 
			this.pnlToolList.Controls.Add(this.tvTools);
			this.pnlToolList.Controls.Add(this.label3);
			this.pnlToolList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlToolList.Location = new System.Drawing.Point(0, 0);
			this.pnlToolList.Name = "pnlToolList";
			this.pnlToolList.Size = new System.Drawing.Size(176, 296);
			this.pnlToolList.TabIndex = 45;
			// 
			// tvTools
			// 
			this.tvTools.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.tvTools.HideSelection = false;
			this.tvTools.ImageList = this.imlIcons;
			this.tvTools.Location = new System.Drawing.Point(8, 24);
			this.tvTools.Name = "tvTools";
			this.tvTools.Size = new System.Drawing.Size(160, 264);
			this.tvTools.TabIndex = 47;
			this.toolTip.SetToolTip(this.tvTools, "Click on an item to view a description.  Drag and drop items into the environment" +
				".");
			this.tvTools.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvTools_AfterSelect);
			this.tvTools.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.tvTools_ItemDrag);
			// 
			// imlIcons
			// 
			this.imlIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imlIcons.ImageSize = new System.Drawing.Size(16, 16);
			this.imlIcons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// label3
			// 
			this.label3.BackColor = System.Drawing.Color.SlateGray;
			this.label3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label3.Dock = System.Windows.Forms.DockStyle.Top;
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.ForeColor = System.Drawing.Color.White;
			this.label3.Location = new System.Drawing.Point(0, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(176, 16);
			this.label3.TabIndex = 46;
			this.label3.Text = "ToolBox";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtItem
			// 
			this.txtItem.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.txtItem.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtItem.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtItem.Location = new System.Drawing.Point(32, 24);
			this.txtItem.Name = "txtItem";
			this.txtItem.ReadOnly = true;
			this.txtItem.Size = new System.Drawing.Size(136, 13);
			this.txtItem.TabIndex = 52;
			this.txtItem.Text = "";
			this.toolTip.SetToolTip(this.txtItem, "The name of the selected camera or region.");
			this.txtItem.WordWrap = false;
			// 
			// btnClose
			// 
			this.btnClose.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnClose.Location = new System.Drawing.Point(160, 1);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(14, 14);
			this.btnClose.TabIndex = 54;
			this.btnClose.Text = "x";
			this.btnClose.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.toolTip.SetToolTip(this.btnClose, "Close Button - closes the Remote Camera panel.");
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// pnlDescription
			// 
			this.pnlDescription.Controls.Add(this.btnClose);
			this.pnlDescription.Controls.Add(this.pbIcon);
			this.pnlDescription.Controls.Add(this.txtItem);
			this.pnlDescription.Controls.Add(this.txtDescription);
			this.pnlDescription.Controls.Add(this.label1);
			this.pnlDescription.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlDescription.Location = new System.Drawing.Point(0, 296);
			this.pnlDescription.Name = "pnlDescription";
			this.pnlDescription.Size = new System.Drawing.Size(176, 104);
			this.pnlDescription.TabIndex = 46;
			this.pnlDescription.Visible = false;
			// 
			// pbIcon
			// 
			this.pbIcon.BackColor = System.Drawing.SystemColors.Control;
			this.pbIcon.Location = new System.Drawing.Point(8, 24);
			this.pbIcon.Name = "pbIcon";
			this.pbIcon.Size = new System.Drawing.Size(16, 16);
			this.pbIcon.TabIndex = 53;
			this.pbIcon.TabStop = false;
			// 
			// txtDescription
			// 
			this.txtDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.txtDescription.BackColor = System.Drawing.SystemColors.Control;
			this.txtDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtDescription.Location = new System.Drawing.Point(8, 48);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.ReadOnly = true;
			this.txtDescription.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			this.txtDescription.Size = new System.Drawing.Size(160, 48);
			this.txtDescription.TabIndex = 48;
			this.txtDescription.Text = "";
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.SlateGray;
			this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(176, 16);
			this.label1.TabIndex = 46;
			this.label1.Text = "Tool Description";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// ToolBox
			// 
			this.Controls.Add(this.pnlToolList);
			this.Controls.Add(this.pnlDescription);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "ToolBox";
			this.Size = new System.Drawing.Size(176, 400);
			this.pnlToolList.ResumeLayout(false);
			this.pnlDescription.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Shows or hides the description panel according to whether the newly selected node
		/// carries a Tag.
		/// </summary>
		private void tvTools_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// A null node, a missing Tag or an empty Tag all fall through to hiding the panel.
			if(e.Node != null && e.Node.Tag != null && e.Node.Tag.ToString() != "") 
			{
				// Reads the icon back through the node's ImageIndex, which works because each leaf
				// set its index from ImageList.Add.
				this.pbIcon.Image = this.imlIcons.Images[e.Node.ImageIndex];
				this.txtItem.Text = e.Node.Text;
				// A tagged node with no entry in hDescription shows the fixed text "No
				// description." rather than failing.
				this.txtDescription.Text = (this.hDescription[e.Node.Tag] != null) ? this.hDescription[e.Node.Tag].ToString() : "No description.";
				this.pnlDescription.Visible = true;
			} 
			else 
			{
				this.pnlDescription.Visible = false;
			}
		}

		/// <summary>
		/// Clears the selection so that clicking the same node again counts as a new selection and
		/// shows the panel again.
		/// </summary>
		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.tvTools.SelectedNode = null;
			this.pnlDescription.Visible = false;
		}

		/// <summary>
		/// Starts a drag of a new ecology item when a tagged tree node is dragged.
		/// </summary>
		private void tvTools_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			TreeNode node = (TreeNode)e.Item;
			// Selecting the dragged node shows its description, even when the drag starts on a
			// node that was not yet selected.
			this.tvTools.SelectedNode = node;

			if(node.Tag != null && node.Tag.ToString() != "") 
			{
				// A fresh item is created for every drag, so repeated drops of the same tool never
				// share one instance.
				IEcologyItem item = EcologyItemFactory.Instance.CreateItem(node.Tag.ToString());
				// A drop target must ask for the format name "EcologyItem" to get the item back;
				// the effect offered is Copy only.
				DataObject o = new DataObject("EcologyItem",item);
				this.DoDragDrop(o,DragDropEffects.Copy);
			}
		}

	}
}
