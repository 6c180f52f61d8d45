/*
 * Plugs the camera feature into a host through ICambienceModule. LoadModule seeds default camera
 * settings, gives the camera server and client one shared dictionary, and builds a Camera tab that
 * holds the local and remote camera controls. UnloadModule removes those parts again. The socket
 * passed to LoadModule is kept so UnloadModule can detach from the same host parts.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using CambienceAssembly;
using CambienceEcology;
using CambienceEcology.Dictionary;

namespace CameraAssembly
{
	/// <summary>
	/// Summary description for CameraPlug.
	/// </summary>
	public class CameraPlug : ICambienceModule
	{
    #region Private Fields

    ICambienceAssemblySocket socket;
    
    TabPage tp;
    LocalCameraControl lcc;
    RemoteCameraControl rcc;
    
    /// <summary>
    /// Set at the end of LoadModule and cleared by UnloadModule, even when no socket was stored.
    /// </summary>
    bool loaded = false;

    #endregion

		public CameraPlug()
		{
		}

    #region ICambience Members

    public string ModuleName 
    {
      get { return "Camera"; }
    }

    public bool IsLoaded
    {
      get { return loaded; }
    }

    public void LoadModule(ICambienceAssemblySocket socket)
    {
      this.socket = socket;

      // Each default is written only when its key is absent, so values already saved survive
      // reloads.
      if(!SystemUtilities.Settings.Contains("defaultcamera"))
        SystemUtilities.Settings.SetSetting("defaultcamera", "");

      if(!SystemUtilities.Settings.Contains("transmit"))
        SystemUtilities.Settings.SetSetting("transmit", "true");

      if(!SystemUtilities.Settings.Contains("motiondetection"))
        SystemUtilities.Settings.SetSetting("motiondetection", "true");

      if(!SystemUtilities.Settings.Contains("framerate"))
        SystemUtilities.Settings.SetSetting("framerate", "5");

      if(!SystemUtilities.Settings.Contains("transmitinterval"))
        SystemUtilities.Settings.SetSetting("transmitinterval", "5");

      if(!SystemUtilities.Settings.Contains("blendratio"))
        SystemUtilities.Settings.SetSetting("blendratio", "0.5");

      if(!SystemUtilities.Settings.Contains("pixelthresh"))
        SystemUtilities.Settings.SetSetting("pixelthresh", "64");

      if(!SystemUtilities.Settings.Contains("updatethreshold"))
        SystemUtilities.Settings.SetSetting("updatethreshold", "10.0");

      if(!SystemUtilities.Settings.Contains("granularity"))
        SystemUtilities.Settings.SetSetting("granularity", "2");

      if(!SystemUtilities.Settings.Contains("flippage"))
        SystemUtilities.Settings.SetSetting("flippage", "RotateNoneFlipNone");

      CambienceServer.Instance.Dictionary = DictionaryServer.Instance.Dictionary;
      CambienceClient.Instance.Dictionary = DictionaryServer.Instance.Dictionary;

      // create tab page and controls...
      tp = new TabPage("Camera");
      // Scales the embedded icon to 16×16 and adds it to the sidebar image list; the returned
      // index links the tab to that image.
      tp.ImageIndex = socket.Sidebar.ImageList.Images.Add(new Icon(new Icon(this.GetType(), "images.cambience.ico"), 16, 16).ToBitmap(), Color.Transparent);

      lcc = new LocalCameraControl();
      lcc.Dock = DockStyle.Top;
      socket.MainMenu.MergeMenu(lcc.MainMenu);
      
      tp.Controls.Add(lcc);

      // pnlCamera is moved out of lcc into the host's top sidebar area, which is first sized to
      // the panel's height.
      socket.SidebarTop.Height = lcc.pnlCamera.Height;
      lcc.Controls.Remove(lcc.pnlCamera);
      socket.SidebarTop.Controls.Add(lcc.pnlCamera);

      rcc = new RemoteCameraControl();
      rcc.EcologyManager = (CambienceEcology.EcologyManager)socket.EcologyManager;
      rcc.Dock = DockStyle.Fill;
      
      tp.Controls.Add(rcc);
      rcc.BringToFront();

      // Existing tabs are copied, cleared and re-added after the Camera tab, so Camera becomes the
      // first tab and the others keep their order.
      System.Collections.ArrayList
        arrTabs = new System.Collections.ArrayList();

      foreach(TabPage t in socket.Sidebar.TabPages)
        arrTabs.Add(t);

      socket.Sidebar.TabPages.Clear();

      socket.Sidebar.TabPages.Add(tp);
      foreach(TabPage t in arrTabs)
        socket.Sidebar.TabPages.Add(t);

      lcc.OpenFileDialog = socket.OpenFileDialog;
      lcc.SaveFileDialog = socket.SaveFileDialog;

      socket.Sidebar.SelectedTab = tp;

      loaded = true;
    }

    /// <summary>
    /// Leaves the host untouched if LoadModule never stored a socket. pnlCamera is removed from
    /// SidebarTop and disposed on its own because it no longer belongs to lcc, so disposing lcc
    /// would not reach it.
    /// </summary>
    public void UnloadModule()
    {
      if(socket != null)
      {
        // Removes lcc.MainMenu's first top-level item from the host's main menu.
        socket.MainMenu.MenuItems.Remove(lcc.MainMenu.MenuItems[0]);

        socket.Sidebar.TabPages.Remove(tp);

        socket.SidebarTop.Controls.Remove(lcc.pnlCamera);
        lcc.pnlCamera.Dispose();

        tp.Dispose();
        rcc.Dispose();
        lcc.Dispose();
      }

      loaded = false;
    }

    public object[] HandleEcologyDrop(System.Windows.Forms.IDataObject obj)
    {
      // Returns null for every drop; this module takes no ecology drops.
      return null;
    }


    #endregion
	}
}
