/*
 * Plugs a Users tab into the host's sidebar. LoadModule keeps the socket, builds a tab with an
 * embedded icon and a docked UserList tied to the socket and its ecology path, then sets the
 * loaded flag. UnloadModule removes and disposes both controls.
 */
using System.Reflection;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using CambienceAssembly;
using System.Windows.Forms;

namespace UserAssembly
{
	public class UserPlug : ICambienceModule
	{
		private ICambienceAssemblySocket socket;
		private bool loaded = false;
		
		private TabPage tp = null;
		
		private UserList ucc = null;
		
		public string ModuleName{
			get{
				return "Users";
			}
		}
		
		public bool IsLoaded{
			get{
				return loaded;
			}
		}

		public UserPlug()
		{
		}
		
		public void LoadModule( ICambienceAssemblySocket socket )
		{
			this.socket = socket;
			
			tp = new TabPage( "Users" );
			
			// Images.Add returns the new image's index in the sidebar list, which the tab then
			// uses as its icon.
			tp.ImageIndex = socket.Sidebar.ImageList.Images.Add( Image.FromStream( this.GetType().Assembly.GetManifestResourceStream("UserAssembly.images.user.gif") ), Color.Transparent );
			
			ucc = new UserList();
			
			ucc.EcologyPath = socket.EcologyPath;
			ucc.Socket = socket;
			ucc.Dock = DockStyle.Fill;
			
			tp.Controls.Add( ucc );
			
			socket.Sidebar.TabPages.Add( tp );
			tp.BringToFront();
			
			loaded = true;
		}
		
		public void UnloadModule()
		{
			// A null socket means LoadModule never ran, so tp and ucc are null too and are
			// skipped; only the flag is reset.
			if ( socket != null ){
				socket.Sidebar.TabPages.Remove( tp );
				
				tp.Dispose();
				ucc.Dispose();
			}
			
			loaded = false;
		}

		public object[] HandleEcologyDrop( IDataObject obj )
		{
			return null;
		}
	}
}
