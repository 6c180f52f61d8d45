// Replacement for the outside toolkit GroupLab.Networking (not the original): one key of the
// shared dictionary with its value and attributes, as kept by a SharedDictionary and by the host.
using System;
using System.Collections.Generic;

namespace GroupLab.Networking
{
	internal class Entry
	{
		public string Key;
		public object Value;
		// attribute name with its leading dot -> value
		public Dictionary<string, object> Attributes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		// written by this instance, so kept over Close and published again on Open
		public bool Owned;

		public Entry(string key, object value)
		{
			Key = key;
			Value = value;
		}

		/// <summary>
		/// Sets an attribute (".name") and mirrors it into a Map value; returns the previous value.
		/// </summary>
		public object SetAttribute(string name, object value)
		{
			object previous;
			Attributes.TryGetValue(name, out previous);
			Attributes[name] = value;
			Map map = Value as Map;
			if (map != null)
			{
				map[name.Substring(1)] = value;
			}
			return previous;
		}

		public static Dictionary<string, Entry> NewTable()
		{
			return new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Splits "key.attr" into the key of an existing entry and ".attr"; false if it is no attribute.
		/// </summary>
		public static bool SplitAttribute(Dictionary<string, Entry> table, string key, out Entry owner, out string name)
		{
			owner = null;
			name = null;
			int dot = key.LastIndexOf('.');
			if (dot <= 0 || key.IndexOf('/', dot) >= 0 || !table.TryGetValue(key.Substring(0, dot), out owner))
			{
				return false;
			}
			name = key.Substring(dot);
			return true;
		}
	}
}
