// Replacement for the outside toolkit GroupLab.Networking (not the original): a control that lists
// every key and attribute of a SharedDictionary with the type and text of its value, kept live.
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace GroupLab.Networking
{
	public class DictionaryInspector : UserControl
	{
		ListView list = new ListView();
		Subscription everything = new Subscription();

		public DictionaryInspector()
		{
			list.Dock = DockStyle.Fill;
			list.View = View.Details;
			list.FullRowSelect = true;
			list.Columns.Add("Key", 260, HorizontalAlignment.Left);
			list.Columns.Add("Type", 70, HorizontalAlignment.Left);
			list.Columns.Add("Value", 400, HorizontalAlignment.Left);
			Controls.Add(list);
			everything.Pattern = "*";
			everything.Notified += new SubscriptionEventHandler(everything_Notified);
		}

		public SharedDictionary Dictionary
		{
			get { return everything.Dictionary; }
			set
			{
				everything.Dictionary = value;
				RefreshList();
			}
		}

		void everything_Notified(object sender, SubscriptionEventArgs e)
		{
			RefreshList();
		}

		void RefreshList()
		{
			list.BeginUpdate();
			list.Items.Clear();
			if (Dictionary != null)
			{
				foreach (KeyValuePair<string, object> row in Dictionary.Contents())
				{
					list.Items.Add(new ListViewItem(new string[] { row.Key, row.Value == null ? "" : row.Value.GetType().Name, Describe(row.Value) }));
				}
			}
			list.EndUpdate();
		}

		static string Describe(object value)
		{
			if (value == null)
			{
				return "(null)";
			}
			if (value is byte[])
			{
				return "byte[" + ((byte[])value).Length + "]";
			}
			if (value is Map)
			{
				StringBuilder text = new StringBuilder();
				foreach (string key in ((Map)value).Keys)
				{
					text.Append(key).Append('=').Append(Describe(((Map)value)[key])).Append(';');
				}
				return text.ToString();
			}
			string s = value.ToString();
			return s.Length > 120 ? s.Substring(0, 120) + "..." : s;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				everything.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
