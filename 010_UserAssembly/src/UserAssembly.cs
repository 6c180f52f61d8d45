/*
 * Shared types: a three-state user status and a callback that receives ecology XML.
 */
using System.Windows.Forms;
using CambienceAssembly;
using CambienceEcology;
using SystemUtilities;

namespace UserAssembly
{
	public enum UserStatus
	{
		Unknown,
		Offline,
		Online
	}
	
	public delegate void EcologySelectedHandler( string ecoxml );
}
