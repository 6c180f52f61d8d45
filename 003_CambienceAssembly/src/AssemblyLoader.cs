/*
 * Finds plugin types in the DLLs of an "assemblies" folder under the current directory, keyed by
 * full type name, and later creates and attaches them to a host socket. The first access to
 * Instance builds the loader, which loads and scans the assemblies at once. PlugInto creates each
 * module, calls LoadModule and adds a menu item for it. Detatch unloads the modules that PlugInto
 * created and removes their menu items, so it depends on PlugInto having run first.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using SystemUtilities;
using System.Windows.Forms;

namespace CambienceAssembly {
	public interface ICambienceModule
	{
		string ModuleName{get;}
		bool IsLoaded {get;}
		void LoadModule(ICambienceAssemblySocket socket);
		void UnloadModule();
		object[] HandleEcologyDrop( IDataObject obj );
	}

	public interface ICambienceAssemblySocket
	{
		TabControl Sidebar{get;}
		Panel SidebarTop{get;}
		TabControl Display{get;}
		ToolBar Tools{get;}
		MainMenu MainMenu{get;}
		MenuItem ModuleList{get;}
		MenuItem MuteItem {get; }
		string EcologyPath{get;}
		object EcologyManager { get; }
		OpenFileDialog OpenFileDialog { get; }
		SaveFileDialog SaveFileDialog {get; }
	}

	public class CambienceAssemblyLoader {

		/// <summary>
		/// Created on the first read of Instance, so the directory scan happens at that moment.
		/// </summary>
		private static CambienceAssemblyLoader factory;
		public static CambienceAssemblyLoader Instance {
			get {
				if( factory == null ){
					factory = new CambienceAssemblyLoader();
				}
				return factory;
			}
		}

		/// <summary>
		/// Maps a type's full name to its Type; if a name is found twice, the later Type replaces
		/// the earlier one.
		/// </summary>
		Hashtable hAssemblyTypes = new Hashtable();
		DirectoryInfo itemDirectory = null;
		ArrayList alModules = new ArrayList();
		/// <summary>
		/// Links each module instance to its menu item so that Detatch can remove the right item.
		/// </summary>
		Hashtable hModuleMenu = new Hashtable();

		public CambienceAssemblyLoader()
		{
			// Built from the process working directory: for example "C:\app\" is trimmed to
			// "C:\app" and becomes "C:\app\assemblies".
			itemDirectory = new DirectoryInfo( Directory.GetCurrentDirectory().TrimEnd(new char[]{'\\'}) + "\\assemblies" );

			LoadAssemblies();
		}

		public override string ToString() {
			string summary = "";
			foreach( string name in hAssemblyTypes.Keys ){
				if( summary == "" ){summary += name;}
				else{ summary += "," + name; }
			}
			return summary;
		}

		public ArrayList Modules{
			get{ return alModules; }
		}

		public string GetModuleNames(){
			string summary = "";
			foreach( string name in hAssemblyTypes.Keys ){
				// Keeps only the text before the first dot, so "Foo.BarModule" gives "Foo", and
				// types in the same namespace repeat that prefix.
				if( summary == "" ){ summary += name.Split('.')[0]; }
				else{ summary += "," + name.Split('.')[0]; }
			}
			return summary;
		}

		/// <summary>
		/// Searches the assemblies directory for assemblies with plugins inside
		/// and loads them dynamically.
		/// </summary>
		private void LoadAssemblies() {
			// With no folder the type table stays empty, so PlugInto attaches nothing.
			if( !itemDirectory.Exists ){
				return;
			}
			
			string[] fileNames = Directory.GetFiles(itemDirectory.FullName, "*.dll");
			// Adds the folder to the probing path so that dependencies stored beside a plugin can
			// be resolved while its types are read.
			AppDomain.CurrentDomain.AppendPrivatePath( itemDirectory.FullName );
			foreach( string fileName in fileNames ){
				try {
					EventLogger.Log( "Loading Assembly: " + fileName );
					Assembly assembly = Assembly.LoadFrom(fileName);
					FindPlugs(assembly);
				} catch( ReflectionTypeLoadException rme ){
					EventLogger.Log( rme.Message );
				} catch( BadImageFormatException bie ){
					EventLogger.Log( bie.Message );
				} catch( FileLoadException fle ){
					EventLogger.Log( fle.Message );
				}
			}
		}

		/// <summary>
		/// Find plugins which implement ICambienceModule and store then in the hashtable.
		/// 
		/// You can expand the types of interfaces to search for inside a given
		/// assembly to make this more flexible.  Add types to the hashtable or another
		/// one depending on what type of plugins...
		/// </summary>
		/// <param name="curAssembly"></param>
		private void FindPlugs(Assembly curAssembly) {
			TypeFilter filter = new TypeFilter(MyInterfaceFilter);
			Type[] typesInAssembly = curAssembly.GetTypes();
			foreach (Type type in typesInAssembly) {
				// Returns only the interfaces that the filter accepts, so a non-empty array means
				// the type qualifies.
				Type[] myInterfaces = type.FindInterfaces(filter, typeof(ICambienceModule));
				if (myInterfaces.Length > 0) {
					hAssemblyTypes[type.ToString()] = type;
				}
			}
		}

		public void PlugInto(ICambienceAssemblySocket socket) {
			foreach (Type type in hAssemblyTypes.Values) {
				// Types without a public parameterless constructor are skipped.
				ConstructorInfo ci = type.GetConstructor(Type.EmptyTypes);
				if (ci == null) {
					continue;
				}
				ICambienceModule curModule = ci.Invoke(new object[] { }) as ICambienceModule;
				if (curModule != null) {		
					EventLogger.Log( "Loading Module: " + curModule.ModuleName );
					alModules.Add( curModule );
					// The module is already in alModules before LoadModule runs.
					curModule.LoadModule(socket);
					MenuItem mi = new MenuItem( curModule.ModuleName );
					socket.ModuleList.MenuItems.Add( mi );
					hModuleMenu.Add( curModule, mi );
					EventLogger.Log( curModule.ModuleName + " successfully loaded." );
				}
			}
		}

		public void Detatch( ICambienceAssemblySocket socket){
			// The module list is cleared afterwards, so a later Detatch does not unload these modules again.
			foreach( ICambienceModule module in alModules ){
				EventLogger.Log( "Unloading Module: " + module.ModuleName );
				module.UnloadModule();
				socket.ModuleList.MenuItems.Remove( (MenuItem)hModuleMenu[ module ] );
				hModuleMenu.Remove( module );
				EventLogger.Log( module.ModuleName + " successfully unloaded." );
			}
			alModules.Clear();
		}


		/// <summary>
		/// HELPER FUNCTIONS
		/// 
		/// </summary>

		internal static bool MyInterfaceFilter(Type typeObj, Object criteriaObj) {
			// Matches by full-name text rather than by type identity, so an interface with the
			// same full name loaded from a different assembly also counts.
			if (typeObj.ToString() == criteriaObj.ToString())
				return true;
			else
				return false;
		}
	}
}
