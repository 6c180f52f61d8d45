/*
 * Sets up DirectDraw on a Windows Forms control, either windowed or in full-screen exclusive mode,
 * and redraws it once per Update call. Update clears the back buffer to BackColor and raises
 * Drawing so clients can render. It then copies every visible registered SurfaceEntry onto the
 * back buffer in ascending RenderOrder, moves the back buffer to the screen through Flip, and
 * raises FinishedDrawing. Initialize must run before Update does any work, because Update returns
 * early while the front surface is null. Resize and Flip share drawlock, so surfaces are never
 * swapped in the middle of a present. The device, the parent control and the surface registry are
 * static, so every instance shares them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using GameUtilities;
using Microsoft.DirectX.DirectDraw;

namespace GraphicsEngine
{
	/// <summary>
	/// Receives the float elapsed value that Update was given, widened to double.
	/// </summary>
	public delegate void DrawingHandler(double elapsed);

	public sealed partial class DoubleBuffer : System.ComponentModel.Component, ITask
	{
		private static Control parent = null;
		/// <summary>
		/// The list and the hashtable hold the same SurfaceEntry objects: the list is kept sorted
		/// for blitting, and the hashtable gives lookup by name.
		/// </summary>
		private static ArrayList alSurfaces = new ArrayList();
		private static Hashtable hSurfaces = new Hashtable();
		private static Graphics gdigraphics = null;

		private static Size screenres;
		private static int colordepth;
		private static Device display;
		private Surface surfFront;
		private Surface surfBack;
		private Clipper clip;

		public event DrawingHandler Drawing;
		public event EventHandler FinishedDrawing;
		public event EventHandler Initialized;
		public event EventHandler Resized;

		private TaskStatus taskstatus = TaskStatus.Running;
		private int taskpriority = 10;
		private Color backcolor = Color.Black;
		private object drawlock = new object();
		private bool fullscreen = false;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Created when the type is initialized, through the parameterless constructor.
		/// </summary>
		private static DoubleBuffer instance = new DoubleBuffer();

		public DoubleBuffer(System.ComponentModel.IContainer container) 
		{
			container.Add(this);
			InitializeComponent();
		}
		public DoubleBuffer() { InitializeComponent(); }

		public void Initialize(Control newparent, int newwidth, int newheight, int newcolordepth, bool newfullscreen)
		{
			display = new Device();
			parent = newparent;
			fullscreen = newfullscreen;
			gdigraphics = parent.CreateGraphics();

			if (!fullscreen)
			{
				//Sets 'display' cooperative level
				display.SetCooperativeLevel(parent, CooperativeLevelFlags.Normal);
			}
			else
			{
				// Only a Form loses its border; any other control keeps its border.
				if (parent is System.Windows.Forms.Form)	//as long as it's not a panel
					((System.Windows.Forms.Form)parent).FormBorderStyle=System.Windows.Forms.FormBorderStyle.None;

				// The exclusive cooperative level is set before SetDisplayMode, and that order is
				// needed for the mode change to be allowed.
				display.SetCooperativeLevel(parent, CooperativeLevelFlags.FullscreenExclusive);
				display.SetDisplayMode(newwidth, newheight, newcolordepth, 0, false);
			}

			CreateBuffers(newparent, newwidth, newheight, newcolordepth);
			if (Initialized!=null) Initialized(this, new EventArgs());
		}

		public static DoubleBuffer Instance { get{ return instance; } }
		public static Size ScreenResolution { get{ return screenres; } }
		public static int ColorDepth { get{ return colordepth; } }
		public static Device DisplayDevice { get{ return display; } }
		public static Graphics GDIGraphics { get { return gdigraphics; } }

		public Surface BackBuffer { get { return surfBack; } }
		public Color BackColor { get{ return backcolor; } set{ backcolor=value; } }

		public object DrawLock { get{ return drawlock; } }

		/// <summary>
		/// Runs under drawlock, so Flip cannot present a surface while it is disposed. Resized is
		/// raised after the lock is released.
		/// </summary>
		public void Resize(Size newsize)
		{	
			//Stop drawing
			lock(drawlock)
			{
				//Resize surfaces
				surfFront.Dispose();
				surfBack.Dispose();
				surfFront=null; surfBack=null;
				CreateBuffers(parent, newsize.Width, newsize.Height, colordepth);
			}
			if (Resized!=null) Resized(this, new EventArgs());
		}

		public void Flip()
		{
			lock(drawlock)
			{
				// While the device reports the cooperative level is lost, nothing is presented and
				// the frame is dropped without any error.
				if (display.TestCooperativeLevel())
				{
					if (!fullscreen)
					{
						// The target is the control's client origin in screen coordinates, sized
						// to the whole primary screen; for example, a client origin of (100,50) on
						// a 1920x1080 screen gives the rectangle (100,50,1920,1080).
						Rectangle recUpdate = new Rectangle(
							parent.PointToScreen(new Point(0,0)), System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size);

						//Draw from back to front
						surfFront.Draw(recUpdate, surfBack, DrawFlags.Wait);
					}
					else
					{
						surfFront.Flip(surfBack, FlipFlags.Wait);
					}
				}
			}
		}

		/// <summary>
		/// Each registered entry gets a new Surface built from the description of its old surface,
		/// after the device has restored its own surfaces.
		/// </summary>
		private void RestoreSurfaces()
		{
			SurfaceDescription sd=new SurfaceDescription();
			display.RestoreAllSurfaces();
			foreach (SurfaceEntry se in hSurfaces.Values)
			{
				if (se.Surface != null)
				{
					sd=se.Surface.SurfaceDescription;
					se.Surface.Dispose(); se.Surface=null;
				}
				se.Surface=new Surface(sd, display);
			}
		}

		public SurfaceEntry this[string name]
		{
			// A name that is not registered returns null.
			get { return (SurfaceEntry)hSurfaces[name]; }
		}

		public void AddSurface(SurfaceEntry se)
		{
			alSurfaces.Add(se);
			// Re-sorting after every add keeps blitting in ascending RenderOrder, so lower orders
			// are drawn first and end up underneath. A later change to RenderOrder takes effect
			// only at the next add.
			alSurfaces.Sort();
			// Hashtable.Add throws on a duplicate name, so names must be unique.
			hSurfaces.Add(se.Name, se);
		}

		public void RemoveSurface(SurfaceEntry se)
		{
			alSurfaces.Remove(se);
			// Removal uses the entry's current Name, so renaming an entry after adding it leaves
			// its old key in the table.
			hSurfaces.Remove(se.Name);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			//
			// DoubleBuffer
			//
		}
		#endregion

		//---ITask implementation---
		public TaskStatus TaskStatus
		{
			get { return taskstatus; }
		}

		public int Priority
		{
			get { return taskpriority; }
			set { taskpriority=value; }
		}

		public void Resume() { taskstatus=TaskStatus.Running; }
		public void Suspend() { taskstatus=TaskStatus.Sleeping; }

		//Update surfaces, screen
		public void Update(float fElapsed)
		{
			//Prevent crash due to being called before init
			if (surfFront==null) return;

			// While the window is minimized, the task sleeps for Priority milliseconds instead of
			// drawing; for example, a priority of 10 gives 10 ms per call.
			if (parent.TopLevelControl is Form && ((Form)parent.TopLevelControl).WindowState == FormWindowState.Minimized)
			{
				Thread.Sleep(taskpriority);
				return;
			}

			// Lost surfaces are recreated before any drawing touches them.
			if (!display.TestCooperativeLevel()) RestoreSurfaces();
			
			// WasStillDrawingException just drops this frame, and SurfaceLostException restores
			// the surfaces and drops the frame.
			try
			{
				//Clear background
				surfBack.ColorFill(backcolor);
				//Call client draw methods
				if (Drawing != null) Drawing(fElapsed);

				//Speed up drawing by blitting each surface fast
				foreach (SurfaceEntry se in alSurfaces)
				{
					// Hidden entries are skipped but keep their place in the order. SourceColorKey
					// makes pixels that match the source color key transparent.
					if (se.Visible)
						surfBack.DrawFast(se.Location.X, se.Location.Y, se.Surface, se.Source, DrawFastFlags.SourceColorKey);
				}

				//Now fill screen with our buffer onscreen using flip
				//Flip is faster than Draw, but can only flip the entire screen/primary-surface
				Flip();
			
				if (FinishedDrawing != null) FinishedDrawing(this, new EventArgs());
			}
			
			catch (WasStillDrawingException) {}
			catch (SurfaceLostException) { RestoreSurfaces(); }
		}
	}
}
