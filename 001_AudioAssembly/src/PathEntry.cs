/*
 * Wraps a directory so entries compare and hash by its resolved full path, but display only by the
 * directory's own name.
 */
using System.IO;
using System.Windows.Forms;

namespace AudioAssembly {
	internal struct PathEntry {
		public DirectoryInfo Path;
		public PathEntry(string newdir) { Path = new DirectoryInfo(newdir); }
		public override bool Equals(object obj) {
			// Comparing FullName makes entries built from different spellings of the same
			// directory equal.
			if(obj is PathEntry) if(((PathEntry)obj).Path.FullName == Path.FullName) return true;
			return false;
		}
		public override int GetHashCode() { return Path == null ? 0 : Path.FullName.GetHashCode(); }
		public override string ToString() { return Path.Name; }
	}
}
