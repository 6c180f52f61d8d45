using System;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;

namespace GameSound
{
	public partial class SpacialListener
	{
		public SpacialListener(Microsoft.DirectX.DirectSound.Buffer primary)
		{
			listener = new Listener3D(primary);
		}

		/// <summary>
		/// Sets the device's orientation only: OrientationFront and OrientationTop keep the
		/// vectors last passed to Set.
		/// </summary>
		public void SetOrientation(float frontX, float frontY, float frontZ, float topX, float topY, float topZ)
		{
			Listener3DOrientation angleAxis = listener.Orientation;
			angleAxis.Front = new Vector3(frontX, frontY, frontZ);
			angleAxis.Top = new Vector3(topX, topY, topZ);
			listener.Orientation = angleAxis;
			listener.CommitDeferredSettings();
		}
	}
}
