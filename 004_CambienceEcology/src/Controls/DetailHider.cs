/*
 * Provides a thin clickable strip that shows or hides a companion control and resizes an owning
 * EcologyItem to fit. Clicks on the inner panel toggle either the companion's visibility or a
 * pinned flag. The companion's VisibleChanged event feeds UpdateState, which sets the owner's
 * height and starts the hide timer. While the strip is unpinned, a timer tick hides the companion
 * once the pointer has left the owner's client area. No resizing happens until both
 * HideShowControl and ParentItem are set.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace CambienceEcology.Controls
{
	public class DetailHider : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Control cntrl;
		private System.Windows.Forms.Timer tmrHide;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel pnlClick;
		private ToolTip toolTip1;

		private EcologyItem parent;
		/// <summary>
		/// When true, timer ticks leave the companion open and the strip paints with a dark top
		/// gradient.
		/// </summary>
		private bool pinned = false;

		public DetailHider()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tmrHide = new System.Windows.Forms.Timer(this.components);
			this.pnlClick = new System.Windows.Forms.Panel();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// tmrHide
			// 
			this.tmrHide.Interval = 1000;
			this.tmrHide.Tick += new System.EventHandler(this.tmrHide_Tick);
			// 
			// pnlClick
			// 
			this.pnlClick.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlClick.Location = new System.Drawing.Point(0, 0);
			this.pnlClick.Name = "pnlClick";
			this.pnlClick.Size = new System.Drawing.Size(216, 6);
			this.pnlClick.TabIndex = 1;
			this.toolTip1.SetToolTip(this.pnlClick, "Left click to show/hide item details.  Right click to pin open.");
			this.pnlClick.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlClick_Paint);
			this.pnlClick.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlClick_MouseDown);
			// 
			// DetailHider
			// 
			this.Controls.Add(this.pnlClick);
			this.Name = "DetailHider";
			this.Size = new System.Drawing.Size(216, 6);
			this.ResumeLayout(false);

		}
		#endregion

		private void UpdateState()
		{
			// Returns without resizing unless both references are set; it also returns when the
			// running executable path ends with the name tested here.
			if(parent == null || cntrl == null || System.Windows.Forms.Application.ExecutablePath.EndsWith("devenv.exe"))
				return;
			
			if(!cntrl.Visible)
			{
				// Collapsed: the owner shrinks to one pixel below this strip, so a strip at Top 20
				// with height 6 gives an owner height of 27.
				parent.Height = this.Bottom + 1;
			}
			else
			{
				// Expanded: the owner grows to the companion's bottom edge, and the auto-hide
				// countdown starts unless the strip is pinned.
				parent.Height = cntrl.Bottom;
				if(!pinned)
					tmrHide.Start();
			}
		}

		public System.Windows.Forms.Control HideShowControl
		{
			get
			{
				return cntrl;
			}
			set
			{
				// Detaches from the previous control first so its visibility changes no longer
				// resize the owner. A new delegate to the same method and target compares equal,
				// so the removal matches.
				if(cntrl != null)
					cntrl.VisibleChanged -= new EventHandler(cntrl_VisibleChanged);
				cntrl = value;
				pnlClick.Invalidate();
				if(cntrl != null)
				{
					cntrl.VisibleChanged += new EventHandler(cntrl_VisibleChanged);
					// If the control was hidden, forcing it visible raises VisibleChanged, which
					// runs UpdateState through the handler.
					cntrl.Visible = true;
				}
			}
		}

		public EcologyItem ParentItem
		{
			get
			{
				return parent;
			}
			set
			{
				parent = value;
				UpdateState();
			}
		}

		public int HideInterval
		{
			get
			{
				return tmrHide.Interval;
			}
			set
			{
				tmrHide.Interval = value;
			}
		}

		public bool Pinned
		{
			get
			{
				return pinned;
			}
			set
			{
				pinned = value;
				this.Invalidate();
			}
		}

		private void cntrl_VisibleChanged(object sender, EventArgs e)
		{
			pnlClick.Invalidate();
			UpdateState();

			// Unlike UpdateState, this starts the timer even while pinned, and each tick then
			// returns early. The timer stops once the companion is hidden.
			if(cntrl.Visible)
				tmrHide.Start();
			else
				tmrHide.Stop();
		}

		private void pnlClick_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			Color borderColor1, borderColor2;
			if(pinned)
			{
				borderColor1 = SystemColors.ControlDarkDark;
				borderColor2 = SystemColors.Control;
			}
			else
			{
				borderColor1 = SystemColors.ControlLightLight;
				borderColor2 = SystemColors.Control;
			}
			Brush b = new LinearGradientBrush(new Point(0, 0), new Point(0, pnlClick.Height - 1), borderColor1, borderColor2);
			g.FillRectangle(b, 0, 0, this.Width, this.Height);
			g.DrawLine(Pens.Black, new Point(0, 0), new Point(pnlClick.Width, 0));
			g.DrawLine(Pens.Black, new Point(0, pnlClick.Height - 1), new Point(pnlClick.Width, pnlClick.Height - 1));

			// The arrow is centred, and its half-width is two thirds of the strip height. A 216 by
			// 6 strip gets a triangle from x 104 to 112 between rows 1 and 4.
			int width = pnlClick.Width / 2;
			Point[] points = new Point[0];
			if(this.Dock == DockStyle.Top && cntrl != null)
			{
				// When the companion is open the apex is at the top; when closed it is at the
				// bottom. The fourth point repeats the first so DrawLines closes the outline.
				if(cntrl.Visible)
				{
					points = new Point[4];
					points[0] = new Point(width, 1);
					points[1] = new Point(width - pnlClick.Height * 2 / 3, pnlClick.Height - 2);
					points[2] = new Point(width + pnlClick.Height * 2 / 3, pnlClick.Height - 2);
					points[3] = new Point(width, 1);
				}
				if(!cntrl.Visible)
				{
					points = new Point[4];
					points[0] = new Point(width, pnlClick.Height - 2);
					points[1] = new Point(width - pnlClick.Height * 2 / 3, 1);
					points[2] = new Point(width + pnlClick.Height * 2 / 3, 1);
					points[3] = new Point(width, pnlClick.Height - 2);
				}
				if(points.Length > 0)
				{
					g.DrawLines(Pens.Black, points);
					g.FillClosedCurve(Brushes.Black, points);
				}
			}
		}

		private void HideShowDivider_DockChanged(object sender, System.EventArgs e)
		{
			pnlClick.Invalidate();
			UpdateState();
		}

		private void pnlClick_MouseDown(object sender, MouseEventArgs e)
		{
			if(cntrl == null || System.Windows.Forms.Application.ExecutablePath.EndsWith("devenv.exe"))
				return;

			// Raises the owner in z-order so expanded details draw above neighbouring items.
			parent.BringToFront();

			if(e.Button == MouseButtons.Left)
			{
				cntrl.Visible = !cntrl.Visible;
				pnlClick.Invalidate();
				// A left click always clears the pin, leaving newly opened details subject to
				// auto-hide.
				pinned = false;
				UpdateState();
			}
			else if(e.Button == MouseButtons.Right)
			{
				pinned = !pinned;
				// Pinning a closed companion opens it, and the VisibleChanged handler then resizes
				// the owner.
				if(pinned && !cntrl.Visible)
					cntrl.Visible = true;
				pnlClick.Invalidate();
			}
		}

		private void tmrHide_Tick(object sender, EventArgs e)
		{
			if(pinned || parent.Parent == null || System.Windows.Forms.Application.ExecutablePath.EndsWith("devenv.exe"))
				return;
			
			// MousePosition is in screen coordinates, so it is converted to the owner's client
			// space before the hit test. Hiding raises VisibleChanged, which collapses the owner
			// and stops the timer.
			if(cntrl.Visible)
				if(!parent.ClientRectangle.Contains(parent.PointToClient(MousePosition)))
				{
					cntrl.Visible = false;
					tmrHide.Stop();
				}
		}
	}
}
