// Replacement for the outside toolkit GroupLab.Networking (not the original): a subscription to
// the keys of a SharedDictionary that match a pattern, and its notifications.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace GroupLab.Networking
{
	public enum SubscriptionNotification
	{
		Added,
		Removed,
		Changed,
		Replaced,
		Updated,
		SNAPSHOT = 100,
		ADD = Added,
		REMOVE = Removed,
		ATTRIBUTE = Replaced
	}

	public delegate void SubscriptionEventHandler(object sender, SubscriptionEventArgs e);

	public class SubscriptionEventArgs : EventArgs
	{
		string path;
		SubscriptionNotification reason;
		object value;
		object previousValue;
		string attributeName;

		internal SubscriptionEventArgs(SubscriptionNotification reason, string path, object value, object previousValue, string attributeName)
		{
			this.reason = reason;
			this.path = path;
			this.value = value;
			this.previousValue = previousValue;
			this.attributeName = attributeName;
		}

		/// <summary>
		/// The key as it was written (for an attribute: the key that owns it).
		/// </summary>
		public string Path
		{
			get { return path; }
		}

		public SubscriptionNotification Reason
		{
			get { return reason; }
		}

		public object Value
		{
			get { return value; }
		}

		public object PreviousValue
		{
			get { return previousValue; }
		}

		/// <summary>
		/// The attribute with its leading dot (".username"), for Replaced; else null.
		/// </summary>
		public string AttributeName
		{
			get { return attributeName; }
		}
	}

	/// <summary>
	/// Notifies the keys of a dictionary that match Pattern: "?" (or "&amp;") is exactly one path
	/// segment, "*" any rest, anything else itself; case is ignored. It is active when it has a
	/// dictionary and a pattern, is enabled and not between BeginInit and EndInit; on becoming
	/// active it reports every matching key already present as Added.
	/// </summary>
	public class Subscription : ISupportInitialize, IDisposable
	{
		SharedDictionary dictionary;
		string pattern;
		Regex regex;
		bool enabled = true;
		bool initializing;
		bool disposed;
		// keys reported as present to the handlers, so Added never repeats for one key
		HashSet<string> known = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		public event SubscriptionEventHandler Notified;

		public SharedDictionary Dictionary
		{
			get { return dictionary; }
			set
			{
				if (value == dictionary)
				{
					return;
				}
				if (dictionary != null)
				{
					dictionary.Detach(this);
				}
				Reset();
				dictionary = value;
				if (dictionary != null)
				{
					dictionary.Attach(this);
				}
				Activate();
			}
		}

		public string Pattern
		{
			get { return pattern; }
			set
			{
				Reset();
				pattern = value;
				regex = value == null ? null : new Regex("^" + Regex.Escape(value).Replace(@"\?", "[^/]+").Replace("&", "[^/]+").Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase);
				Activate();
			}
		}

		public bool Enabled
		{
			get { return enabled; }
			set
			{
				if (value == enabled)
				{
					return;
				}
				Reset();
				enabled = value;
				Activate();
			}
		}

		public void BeginInit()
		{
			initializing = true;
			Reset();
		}

		public void EndInit()
		{
			initializing = false;
			Activate();
		}

		public void Dispose()
		{
			Dictionary = null;
			disposed = true;
		}

		bool Active
		{
			get { return !initializing && !disposed && enabled && dictionary != null && regex != null; }
		}

		internal bool Matches(string path)
		{
			Regex r = regex;
			return r != null && r.IsMatch(path);
		}

		void Reset()
		{
			lock (known)
			{
				known.Clear();
			}
		}

		void Activate()
		{
			if (Active)
			{
				dictionary.Deliver(this, dictionary.Existing(this));
			}
		}

		/// <summary>
		/// Hands a notification to the handlers if it still concerns this subscription.
		/// </summary>
		internal void Notify(SharedDictionary source, SubscriptionEventArgs e)
		{
			lock (known)
			{
				if (!Active || source != dictionary || !Matches(e.Path))
				{
					return;
				}
				if (e.Reason == SubscriptionNotification.Added)
				{
					if (!source.Contains(e.Path) || !known.Add(e.Path))
					{
						return;
					}
				}
				else if (e.Reason == SubscriptionNotification.Removed)
				{
					if (!known.Remove(e.Path))
					{
						return;
					}
				}
				else if (!known.Contains(e.Path))
				{
					return;
				}
			}
			if (Notified != null)
			{
				Notified(this, e);
			}
		}
	}
}
