// Replacement for the outside toolkit GroupLab.Networking (not the original): a string to object
// bag stored in the shared dictionary. Values come back with the type they were stored with.
using System;
using System.Collections.Generic;

namespace GroupLab.Networking
{
	public class Map
	{
		Dictionary<string, object> values = new Dictionary<string, object>();

		public void Add(string key, object value)
		{
			values.Add(key, value);
		}

		/// <summary>
		/// A missing key gives null.
		/// </summary>
		public object this[string key]
		{
			get
			{
				object value;
				values.TryGetValue(key, out value);
				return value;
			}
			set { values[key] = value; }
		}

		internal ICollection<string> Keys
		{
			get { return values.Keys; }
		}

		internal Map Copy()
		{
			Map copy = new Map();
			copy.values = new Dictionary<string, object>(values);
			return copy;
		}
	}
}
