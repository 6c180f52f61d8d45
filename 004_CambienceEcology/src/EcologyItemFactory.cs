using System;
using System.Reflection;

namespace CambienceEcology
{
	/// <summary>
	/// Creates ecology items by full type name ("ToolAssembly.MeterItem") from the assemblies
	/// loaded in the program, which include the modules the module loader has loaded.
	/// </summary>
	public class EcologyItemFactory
	{
		private static EcologyItemFactory instance = new EcologyItemFactory();

		public static EcologyItemFactory Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Returns a new item of the named type, or null when no loaded assembly holds it.
		/// </summary>
		public IEcologyItem CreateItem(string fullTypeName)
		{
			foreach(Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(fullTypeName, false);
				if(t != null && typeof(IEcologyItem).IsAssignableFrom(t))
					return (IEcologyItem)Activator.CreateInstance(t);
			}
			return null;
		}
	}
}
