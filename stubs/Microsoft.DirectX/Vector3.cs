// Stand-in for Managed DirectX: Microsoft.DirectX.Vector3, the 3D vector the sound code passes around.
namespace Microsoft.DirectX
{
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public void Add(Vector3 v)
		{
			X += v.X;
			Y += v.Y;
			Z += v.Z;
		}

		public override string ToString()
		{
			return X + ", " + Y + ", " + Z;
		}
	}
}
