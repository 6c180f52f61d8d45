using System.Drawing.Drawing2D;

namespace CameraAssembly.Regions {
	/// <summary>
	/// CameraRegion is the class for any tracker region created by any camera.
	/// </summary>
	public partial class CameraRegion {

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
			// The map comes first, since the Label, Description and Color setters write into it.
			regionprops = new GroupLab.Networking.Map();
			SetID(System.Guid.NewGuid());
			regionprops["granularity"] = CambienceServer.Instance.Granularity;
			regionprops["samplecount"] = 0;
			regionprops["sampleactive"] = 0;
			regionprops["sampleratio"] = 0;
			regionprops["samplecenter"] = System.Drawing.Point.Empty;
			regionprops["sampledirection"] = System.Drawing.Point.Empty;
			Label = "Region " + (++regioncount);
			Description = "";
			Color = GetColor();
			UpdateBounds();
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
