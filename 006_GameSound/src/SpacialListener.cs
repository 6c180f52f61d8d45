/*
 * Wraps the DirectSound 3D listener that SoundEngine obtains from its primary buffer, exposing
 * position, velocity, orientation and global factors. The Listener3D is held in a static field, so
 * every instance reads and writes the same listener.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;

namespace GameSound
{
	public partial class SpacialListener : IDisposable
	{
		private static Listener3D listener = null;

		private Vector3 front;
		private Vector3 top;

		public void Dispose()
		{
			if(listener != null)
			{
				listener.Dispose();
				listener = null;
			}
		}

		public void SetPosition(float x, float y, float z)
		{
			listener.Position = new Vector3(x,y,z);
		}

		public void SetVelocity(float x, float y, float z)
		{
			listener.Velocity = new Vector3(x,y,z);
		}

		public void CommitChanges()
		{
			listener.CommitDeferredSettings();
		}

		public void Set(Vector3 position, Vector3 velocity, Vector3 newFront, Vector3 newTop)
		{
			// Deferred mode batches position, velocity and orientation into one commit; it stays
			// on afterwards, so later direct sets wait for CommitChanges.
			listener.Deferred = true;
			listener.Position = position;
			listener.Velocity = velocity;

			Listener3DOrientation angleAxis = listener.Orientation;
			front = newFront;
			top = newTop;
			angleAxis.Front = front;
			angleAxis.Top = top;

			listener.Orientation = angleAxis;
			angleAxis = listener.Orientation;

			listener.CommitDeferredSettings();
		}

		public void SetGlobalSoundParameters(float distance, float doppler, float rolloff)
		{
			listener.Deferred = true;
			Listener3DSettings l3s = listener.AllParameters;
			// A value of zero or less keeps the current factor.
			if(distance > 0) l3s.DistanceFactor = distance;
			if(doppler > 0) l3s.DopplerFactor = doppler;
			if(rolloff > 0) l3s.RolloffFactor = rolloff;
			listener.AllParameters = l3s;
			listener.CommitDeferredSettings();
		}

		public Vector3 Position{ get{ return listener.Position; } set{ listener.Position = value; } }
		public Vector3 Velocity{ get{ return listener.Velocity; } set{ listener.Velocity = value; } }
		/// <summary>
		/// Returns the vectors last passed to Set, not values read back from the device.
		/// </summary>
		public Vector3 OrientationFront{ get{ return front; } }
		public Vector3 OrientationTop{ get{ return top; } }
	}
}
