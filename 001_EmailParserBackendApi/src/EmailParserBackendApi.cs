/*
 * Holds small helpers shared by the backend: lock-guarded wrappers around a bool, an int and a
 * string, a walker that turns HTML into plain text, a bounded history list, and the serializable
 * settings model. Each wrapper guards its one value with a private lock object, so a single call
 * is atomic but a sequence of calls is not. OutputList numbers each added item with a rising id,
 * so readers can poll for items newer than the last id they saw. A timer trims its old entries by
 * total size. SettingsFileModel carries the configured sources, filters, parsers, fields, actions,
 * groups and OAuth credentials, and turns its format string into a number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using HtmlAgilityPack;
using EmailParserBackendApi.Model.Filters;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Parsers;
using EmailParserBackendApi.Model.Sources;

namespace EmailParserBackendApi
{
	/// <summary>
	/// Every read and write of b goes through b_lock, so a reader on another thread sees the latest
	/// value that SetValue stored.
	/// </summary>
	public class ConcurrentBoolean
	{
		public ConcurrentBoolean(bool initial_value)
		{
			this.b_lock = new object();
			lock (this.b_lock)
			{
				this.b = initial_value;
			}
		}

		public void SetValue(bool value)
		{
			lock (this.b_lock)
			{
				this.b = value;
			}
		}

		public bool GetCopy()
		{
			bool result;
			lock (this.b_lock)
			{
				result = this.b;
			}
			return result;
		}

		public bool IsEqualTo(bool value)
		{
			bool result;
			lock (this.b_lock)
			{
				result = (value == this.b);
			}
			return result;
		}

		private bool b;

		private object b_lock;
	}
}

namespace EmailParserBackendApi
{
	/// <summary>
	/// Each method holds i_lock for one step only, so another thread can run between a test such as
	/// IsLessThan and a following Increment.
	/// </summary>
	public class ConcurrentInteger
	{
		public ConcurrentInteger(int initial_value)
		{
			this.i_lock = new object();
			lock (this.i_lock)
			{
				this.i = initial_value;
			}
		}

		public void SetValue(int value)
		{
			lock (this.i_lock)
			{
				this.i = value;
			}
		}

		public int GetCopy()
		{
			int result;
			lock (this.i_lock)
			{
				result = this.i;
			}
			return result;
		}

		public bool IsEqualTo(int value)
		{
			bool result;
			lock (this.i_lock)
			{
				result = (this.i == value);
			}
			return result;
		}

		public bool IsGreaterThan(int value)
		{
			bool result;
			lock (this.i_lock)
			{
				result = (this.i > value);
			}
			return result;
		}

		public bool IsLessThan(int value)
		{
			bool result;
			lock (this.i_lock)
			{
				result = (this.i < value);
			}
			return result;
		}

		public bool IsGreaterOrEqualThan(int value)
		{
			bool result;
			lock (this.i_lock)
			{
				result = (this.i >= value);
			}
			return result;
		}

		public bool IsLessOrEqualThan(int value)
		{
			bool result;
			lock (this.i_lock)
			{
				result = (this.i <= value);
			}
			return result;
		}

		public void Increment()
		{
			lock (this.i_lock)
			{
				this.i++;
			}
		}

		public void Decrement()
		{
			lock (this.i_lock)
			{
				this.i--;
			}
		}

		private int i;

		private object i_lock;
	}
}

namespace EmailParserBackendApi
{
	/// <summary>
	/// SetValue stores a copy and GetCopy hands one out, so callers never share the held instance.
	/// The constructor stores initial_value as given, which is the only way s can become null.
	/// </summary>
	public class ConcurrentString
	{
		public ConcurrentString(string initial_value)
		{
			this.s_lock = new object();
			lock (this.s_lock)
			{
				this.s = initial_value;
			}
		}

		public void SetValue(string value)
		{
			lock (this.s_lock)
			{
				this.s = string.Copy(value);
			}
		}

		/// <summary>
		/// A null value reads as the empty string here, so use IsNull to tell the two apart.
		/// </summary>
		public string GetCopy()
		{
			string result;
			lock (this.s_lock)
			{
				if (this.s != null)
				{
					result = string.Copy(this.s);
				}
				else
				{
					result = "";
				}
			}
			return result;
		}

		public bool IsNull()
		{
			bool result;
			lock (this.s_lock)
			{
				result = (this.s == null);
			}
			return result;
		}

		/// <summary>
		/// Compares with string.Equals(string), which is ordinal. While the held value is null this
		/// returns false, even when value is null too.
		/// </summary>
		public bool IsEqualTo(string value)
		{
			bool result;
			lock (this.s_lock)
			{
				if (this.s != null)
				{
					result = this.s.Equals(value);
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		public bool Contains(string value)
		{
			bool result;
			lock (this.s_lock)
			{
				if (this.s != null)
				{
					result = this.s.Contains(value);
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		private string s = "";

		private object s_lock = new object();
	}
}

namespace EmailParserBackendApi
{
	/// <summary>
	/// Walks an HtmlAgilityPack node tree depth first and writes only its text content to a
	/// TextWriter.
	/// </summary>
	public class HtmlToText
	{
		public HtmlToText()
		{
		}

		public string Convert(string path)
		{
			HtmlDocument htmlDocument = new HtmlDocument();
			htmlDocument.Load(path);
			string result;
			using (StringWriter stringWriter = new StringWriter())
			{
				this.ConvertTo(htmlDocument.DocumentNode, stringWriter);
				stringWriter.Flush();
				result = stringWriter.ToString();
			}
			return result;
		}

		public string ConvertHtml(string html)
		{
			HtmlDocument htmlDocument = new HtmlDocument();
			htmlDocument.LoadHtml(html);
			string result;
			using (StringWriter stringWriter = new StringWriter())
			{
				this.ConvertTo(htmlDocument.DocumentNode, stringWriter);
				stringWriter.Flush();
				result = stringWriter.ToString();
			}
			return result;
		}

		private void ConvertContentTo(HtmlNode node, TextWriter outText)
		{
			foreach (HtmlNode node2 in node.ChildNodes)
			{
				this.ConvertTo(node2, outText);
			}
		}

		/// <summary>
		/// Comment nodes return before the child recursion, so their whole subtree is dropped. The
		/// document node writes nothing itself and only recurses.
		/// </summary>
		public void ConvertTo(HtmlNode node, TextWriter outText)
		{
			HtmlNodeType nodeType = node.NodeType;
			if (nodeType == HtmlNodeType.Comment)
			{
				return;
			}
			if (nodeType != HtmlNodeType.Document)
			{
				if (nodeType == HtmlNodeType.Text)
				{
					string name = node.ParentNode.Name;
					// Text whose parent element has either of these two names is skipped entirely.
					if (name == A.XG.A(62) || name == A.XG.A(75))
					{
						return;
					}
					string text = ((HtmlTextNode)node).Text;
					// Whitespace-only text is dropped, and the remaining text has its HTML
					// entities decoded, so "&amp;" becomes "&".
					if (!HtmlNode.IsOverlappedClosingElement(text) && text.Trim().Length > 0)
					{
						outText.Write(HtmlEntity.DeEntitize(text));
					}
				}
				else
				{
					string name2 = node.Name;
					// Elements with either of these two names write a fixed string before their
					// children are written.
					if (name2 == A.XG.A(86) || name2 == A.XG.A(89))
					{
						outText.Write(A.XG.A(94));
					}
				}
			}
			if (node.HasChildNodes)
			{
				this.ConvertContentTo(node, outText);
			}
		}
	}
}

namespace EmailParserBackendApi
{
	/// <summary>
	/// Keeps items in ascending id order, which the binary search in GetItemsFrom relies on. It
	/// holds at most 512 items.
	/// </summary>
	public class OutputList<T>
	{
		public OutputList()
		{
			this.list = new List<Tuple<ulong, T>>();
			this.mutex = new object();
			// The callback first runs 65 seconds after construction and then every 65 seconds on a
			// pool thread. It names that thread only if the thread has no name yet.
			this.check_max_memory_size_timer = new Timer(delegate(object state)
			{
				if (Thread.CurrentThread.Name == null)
					Thread.CurrentThread.Name = A.XG.A(99);
				this.DeleteOldEntriesIfAllowedMemorySizeExceeded();
			}, null, 65000, 65000);
		}

		public ulong GetLastHistoryId()
		{
			if (this.list.Count<Tuple<ulong, T>>() <= 0)
			{
				return 0UL;
			}
			return this.list.Last<Tuple<ulong, T>>().Item1;
		}

		/// <summary>
		/// Returns the items whose ids are greater than history_id. When that exact id is no longer
		/// held, the search settles on the first id above it. With ids 5, 7 and 9: 7 returns [9]; 6
		/// ends at index 1 and returns [7, 9]; 3 drives the index to -1 and returns all; 10 ends at
		/// 3, past the end, and returns an empty list. Any exception also yields an empty list.
		/// </summary>
		public IEnumerable<Tuple<ulong, T>> GetItemsFrom(ulong history_id)
		{
			List<Tuple<ulong, T>> result;
			lock (this.mutex)
			{
				try
				{
					int low = 0;
					int high = this.list.Count - 1;
					int first_new_index = 0;
					while (low <= high)
					{
						int middle = (low + high) / 2;
						if (history_id == this.list[middle].Item1)
						{
							first_new_index = middle + 1;
							break;
						}
						if (history_id < this.list[middle].Item1)
						{
							high = middle - 1;
							first_new_index = high;
						}
						else
						{
							low = middle + 1;
							first_new_index = low;
						}
					}
					if (first_new_index >= 0)
					{
						if (first_new_index <= this.list.Count - 1)
						{
							return this.list.GetRange(first_new_index, this.list.Count - first_new_index);
						}
						result = new List<Tuple<ulong, T>>();
					}
					else
					{
						// first_new_index is negative only when history_id is below the oldest held id, so
						// nothing has been read yet and all items are new.
						result = new List<Tuple<ulong, T>>(this.list);
					}
				}
				catch
				{
					result = new List<Tuple<ulong, T>>();
				}
			}
			return result;
		}

		/// <summary>
		/// Ids start at 1 and follow the last held id, so they stay ascending. After DebugClear
		/// empties the list, numbering restarts at 1. Adding the 513th item drops the oldest one.
		/// </summary>
		public ulong AddItem(T item)
		{
			ulong new_id;
			lock (this.mutex)
			{
				if (this.list.Count == 0)
				{
					new_id = 1UL;
				}
				else
				{
					new_id = this.list.Last<Tuple<ulong, T>>().Item1 + 1UL;
				}
				this.list.Add(new Tuple<ulong, T>(new_id, item));
				if (this.list.Count > OutputList<T>.max_allowed_items)
				{
					this.list.RemoveAt(0);
				}
			}
			return new_id;
		}

		public void DebugClear()
		{
			lock (this.mutex)
			{
				this.list.Clear();
			}
		}

		/// <summary>
		/// Each entry is sized in UTF-16 bytes: a string itself, or an Event's event_extra_info,
		/// with null counting as 0. For any other T the total stays 0 and nothing is removed. Above
		/// the limit, the oldest entries go until the removed bytes cover the excess, so an excess
		/// of 100 with oldest sizes 60 and 50 removes both. Exceptions are swallowed, and the list
		/// is left as it stands.
		/// </summary>
		public void DeleteOldEntriesIfAllowedMemorySizeExceeded()
		{
			lock (this.mutex)
			{
				try
				{
					long total_size = 0L;
					long[] entry_sizes = new long[this.list.Count];
					if (typeof(T) == typeof(string))
					{
						for (int i = 0; i < this.list.Count; i++)
						{
							long byteCount = Encoding.Unicode.GetByteCount(this.list[i].Item2 as string);
							entry_sizes[i] = byteCount;
							total_size += byteCount;
						}
					}
					if (typeof(T) == typeof(EmailParserBackendApi.Model.Event))
					{
						for (int j = 0; j < this.list.Count; j++)
						{
							long byteCount;
							if ((this.list[j].Item2 as EmailParserBackendApi.Model.Event).event_extra_info == null)
							{
								byteCount = 0L;
							}
							else
							{
								byteCount = Encoding.Unicode.GetByteCount((this.list[j].Item2 as EmailParserBackendApi.Model.Event).event_extra_info);
							}
							entry_sizes[j] = byteCount;
							total_size += byteCount;
						}
					}
					if (total_size > OutputList<T>.max_allowed_size_in_bytes)
					{
						long excess = total_size - OutputList<T>.max_allowed_size_in_bytes;
						int removed_count = 0;
						while (excess > 0L && this.list.Count > 0)
						{
							this.list.RemoveAt(0);
							// entry_sizes follows the original order, so removed_count walks the removed entries
							// in step with RemoveAt(0).
							excess -= entry_sizes[removed_count];
							removed_count++;
						}
					}
				}
				catch
				{
				}
			}
		}

		private List<Tuple<ulong, T>> list;

		private const int max_allowed_items = 512;

		/// <summary>
		/// 31457280 bytes is 30 × 1024 × 1024.
		/// </summary>
		private const long max_allowed_size_in_bytes = 31457280L;

		private object mutex;

		private Timer check_max_memory_size_timer;
	}
}

namespace EmailParserBackendApi
{
	[Serializable]
	public class SettingsFileModel
	{
		public SettingsFileModel()
		{
			// Only oauth_credentials is created here; the other lists stay null until they are
			// assigned.
			this.oauth_credentials = new List<OAuthStoreElement>();
		}

		/// <summary>
		/// Reads the characters at positions 0 and 2 as the major and minor digits, so "1.2" gives
		/// 12. A null, too short or non-digit string gives 0.
		/// </summary>
		public int GetConfigFileFormatVersion()
		{
			int result;
			try
			{
				char major_digit = this.config_file_format[0];
				char minor_digit = this.config_file_format[2];
				int major = int.Parse(major_digit.ToString());
				int minor = int.Parse(minor_digit.ToString());
				result = major * 10 + minor;
			}
			catch
			{
				result = 0;
			}
			return result;
		}

		public string config_file_format;

		public List<Source> sources;

		public List<Filter> filters;

		public List<Parser> parsers;

		public List<EmailParserBackendApi.Model.Fields.Field> fields;

		public List<EmailParserBackendApi.Model.Actions.Action> actions;

		public List<ItemGroup> groups;

		public bool is_debug_mode_enabled;

		public List<OAuthStoreElement> oauth_credentials;
	}
}
