using System.Windows.Forms;
using GroupLab.Networking;
using CambienceEcology;

namespace CameraAssembly
{
	/// <summary>
	/// When an event occurs regarding a remote camera (such as a personnelevent), these events occur.
	/// </summary>
	public delegate void RemoteCameraEventHandler (Regions.RemoteCamera cam);
}
