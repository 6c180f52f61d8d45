// Stand-in for WMI (System.Management), a Windows service this machine lacks. It answers the one
// query the program makes, "SELECT * From Win32_LogicalDisk [WHERE DriveType=N]", from this
// machine's drives; each ManagementObject carries the Name and DriveType of one drive. Like
// Windows' "C:", a Name is the drive's root without its last separator: "" for "/".
using System.Collections;
using System.IO;

namespace System.Management
{
	public class ManagementObjectSearcher
	{
		string query;
		public ManagementObjectSearcher(string query) { this.query = query; }

		public ManagementObjectCollection Get()
		{
			ArrayList found = new ArrayList();
			int where = query.IndexOf("DriveType=", StringComparison.OrdinalIgnoreCase);
			foreach(DriveInfo drive in DriveInfo.GetDrives())
			{
				int type = Win32Type(drive.DriveType);
				if(where < 0 || type == int.Parse(query.Substring(where + 10).Trim()))
					found.Add(new ManagementObject(drive.Name.TrimEnd('/', '\\'), type));
			}
			return new ManagementObjectCollection(found);
		}

		static int Win32Type(DriveType t)
		{
			switch(t)
			{
				case DriveType.NoRootDirectory: return 1;
				case DriveType.Removable: return 2;
				case DriveType.Fixed: return 3;
				case DriveType.Network: return 4;
				case DriveType.CDRom: return 5;
				case DriveType.Ram: return 6;
				default: return 0;
			}
		}
	}

	public class ManagementObjectCollection : IEnumerable
	{
		ArrayList items;
		internal ManagementObjectCollection(ArrayList items) { this.items = items; }
		public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
	}

	public class ManagementObject
	{
		Hashtable properties = new Hashtable();
		internal ManagementObject(string name, int driveType)
		{
			properties["Name"] = name;
			properties["DriveType"] = driveType;
		}
		public object this[string propertyName] { get { return properties[propertyName]; } }
	}
}
