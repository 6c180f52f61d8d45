using CameraAssembly.Regions;

namespace CameraAssembly {
	/// <summary>
	/// When a person or other entity enters or leaves a remote camera's region, these events will occur.
	/// </summary>
	public delegate void RemoteRegionEventHandler (RemoteRegion reg);

	/// <summary>
	/// When a person or other entity enters or leaves a local camera's region, these events will occur.
	/// </summary>
	public delegate void LocalRegionEventHandler (CameraRegion camreg);

	/// <summary>
	/// When a property is changed, these events will occur.
	/// </summary>
	public delegate void PropertyChangedHandler (RemoteRegion reg, string property, object newvalue);
}
