using System.Drawing.Drawing2D;

namespace CameraAssembly.Regions {
	/// <summary>
	/// CameraRegion is an abstract class for any tracker region created by any camera.
	/// </summary>
	public abstract class CameraRegion {

		/// <summary>
		/// Internal ID is the current internal id.
		/// </summary>
		protected int internalID;
		
		/// <summary>
		/// Creates a new CameraRegion.
		/// </summary>
		public CameraRegion() { 
			// Stays zero unless a subclass assigns it, since InternalID has only a getter.
			internalID = 0;
		}

		/// <summary>
		/// InternalID is the internal identifier used to reference regions within a camera's list of regions.
		/// </summary>
		public int InternalID { 
			get { 
				return internalID; 
			}
		}
	}
}
