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
	public class ConcurrentBoolean
	{
		public ConcurrentBoolean(bool initial_value)
		{
			this.b_lock = new object();
			object obj = this.b_lock;
			lock (obj)
			{
				this.b = initial_value;
			}
		}

		public void SetValue(bool b2)
		{
			lock (this.b_lock)
			{
				this.b = b2;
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

		public bool IsEqualTo(bool b2)
		{
			bool result;
			lock (this.b_lock)
			{
				result = (b2 == this.b);
			}
			return result;
		}

		private bool b;

		private object b_lock;
	}
}

namespace EmailParserBackendApi
{
	public class ConcurrentInteger
	{
		public ConcurrentInteger(int initial_value)
		{
			this.i_lock = new object();
			object obj = this.i_lock;
			lock (obj)
			{
				this.i = initial_value;
			}
		}

		public void SetValue(int i2)
		{
			object obj = this.i_lock;
			lock (obj)
			{
				this.i = i2;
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

		public bool IsEqualTo(int i2)
		{
			bool result;
			lock (this.i_lock)
			{
				result = (this.i == i2);
			}
			return result;
		}

		public bool IsGreaterThan(int i2)
		{
			object obj = this.i_lock;
			bool result;
			lock (obj)
			{
				result = (this.i > i2);
			}
			return result;
		}

		public bool IsLessThan(int i2)
		{
			bool result;
			lock (this.i_lock)
			{
				result = (this.i < i2);
			}
			return result;
		}

		public bool IsGreaterOrEqualThan(int i2)
		{
			object obj = this.i_lock;
			bool result;
			lock (obj)
			{
				result = (this.i >= i2);
			}
			return result;
		}

		public bool IsLessOrEqualThan(int i2)
		{
			object obj = this.i_lock;
			bool result;
			lock (obj)
			{
				result = (this.i <= i2);
			}
			return result;
		}

		/// <summary>
		/// Wraps around at int.MaxValue in the default unchecked context.
		/// </summary>
		public void Increment()
		{
			object obj = this.i_lock;
			lock (obj)
			{
				this.i++;
			}
		}

		public void Decrement()
		{
			object obj = this.i_lock;
			lock (obj)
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
	public class ConcurrentString
	{
		public ConcurrentString(string initial_value)
		{
			this.s_lock = new object();
			object obj = this.s_lock;
			lock (obj)
			{
				this.s = initial_value;
			}
		}

		/// <summary>
		/// string.Copy throws ArgumentNullException on null, so a null value can only come from the
		/// constructor.
		/// </summary>
		public void SetValue(string s2)
		{
			object obj = this.s_lock;
			lock (obj)
			{
				this.s = string.Copy(s2);
			}
		}

		/// <summary>
		/// Returns "" for a null value; use IsNull to tell null and empty apart.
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
		/// A held null never equals anything, not even null.
		/// </summary>
		public bool IsEqualTo(string s2)
		{
			bool result;
			lock (this.s_lock)
			{
				if (this.s != null)
				{
					result = this.s.Equals(s2);
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		public bool Contains(string s2)
		{
			bool result;
			lock (this.s_lock)
			{
				if (this.s != null)
				{
					result = this.s.Contains(s2);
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
	public class HtmlToText
	{
		public HtmlToText()
		{
		}

		/// <summary>
		/// path is a file path; use ConvertHtml for markup held in memory.
		/// </summary>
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
		/// Comments are skipped with their whole subtree. The document node writes nothing itself
		/// and only recurses. Text under two parent names is dropped, whitespace-only text is
		/// dropped, and the rest is written with entities decoded. Two element names write a
		/// separator before their children.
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
					if (name == A.XG.A(62) || name == A.XG.A(75))
					{
						return;
					}
					string text = ((HtmlTextNode)node).Text;
					if (!HtmlNode.IsOverlappedClosingElement(text) && text.Trim().Length > 0)
					{
						outText.Write(HtmlEntity.DeEntitize(text));
					}
				}
				else
				{
					string name2 = node.Name;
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
	public class OutputList<T>
	{
		public OutputList()
		{
			this.list = new List<Tuple<ulong, T>>();
			this.mutex = new object();
			// First check runs 65 s after construction, then every 65 s, on a timer thread.
			this.check_max_memory_size_timer = new Timer(delegate(object state)
			{
				if (Thread.CurrentThread.Name == null)
					Thread.CurrentThread.Name = A.XG.A(99);
				this.DeleteOldEntriesIfAllowedMemorySizeExceeded();
			}, null, 65000, 65000);
		}

		/// <summary>
		/// 0 means the list is empty, because AddItem never hands out 0.
		/// </summary>
		public ulong GetLastHistoryId()
		{
			if (this.list.Count<Tuple<ulong, T>>() <= 0)
			{
				return 0UL;
			}
			return this.list.Last<Tuple<ulong, T>>().Item1;
		}

		public IEnumerable<Tuple<ulong, T>> GetItemsFrom(ulong history_id)
		{
			List<Tuple<ulong, T>> result;
			lock (this.mutex)
			{
				try
				{
					int i = 0;
					int j = this.list.Count - 1;
					int num = 0;
					while (i <= j)
					{
						int num2 = (i + j) / 2;
						if (history_id == this.list[num2].Item1)
						{
							num = num2 + 1;
							break;
						}
						if (history_id < this.list[num2].Item1)
						{
							j = num2 - 1;
							num = j;
						}
						else
						{
							i = num2 + 1;
							num = i;
						}
					}
					if (num >= 0)
					{
						if (num <= this.list.Count - 1)
						{
							return this.list.GetRange(num, this.list.Count - num);
						}
						result = new List<Tuple<ulong, T>>();
					}
					else
					{
						// num is negative only when history_id is below the oldest held id, so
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
		/// Ids start at 1 and always continue from the last held id, so they stay increasing and 0
		/// can mean "nothing yet". Once 512 items are held, each add drops the oldest one.
		/// </summary>
		public ulong AddItem(T item)
		{
			ulong num;
			lock (this.mutex)
			{
				if (this.list.Count == 0)
				{
					num = 1UL;
				}
				else
				{
					num = this.list.Last<Tuple<ulong, T>>().Item1 + 1UL;
				}
				this.list.Add(new Tuple<ulong, T>(num, item));
				if (this.list.Count > OutputList<T>.max_allowed_items)
				{
					this.list.RemoveAt(0);
				}
			}
			return num;
		}

		public void DebugClear()
		{
			object obj = this.mutex;
			lock (obj)
			{
				this.list.Clear();
			}
		}

		/// <summary>
		/// Measures each entry as its UTF-16 byte count. For Event only event_extra_info is
		/// counted, and a null value counts as 0. Any other T sums to 0 and is never trimmed here.
		/// When the total is over 31457280 bytes (30 MiB), oldest entries are removed until the
		/// excess is covered. Example: 31457380 bytes gives an excess of 100, so entries are
		/// removed from the front until their sizes add up to at least 100.
		/// </summary>
		public void DeleteOldEntriesIfAllowedMemorySizeExceeded()
		{
			lock (this.mutex)
			{
				try
				{
					long num = 0L;
					long[] array2 = new long[this.list.Count];
					if (typeof(T) == typeof(string))
					{
						for (int i = 0; i < this.list.Count; i++)
						{
							long byteCount = (long)Encoding.Unicode.GetByteCount(this.list[i].Item2 as string);
							array2[i] = byteCount;
							num += byteCount;
						}
					}
					if (typeof(T) == typeof(EmailParserBackendApi.Model.Event))
					{
						for (int j = 0; j < this.list.Count; j++)
						{
							long byteCount2;
							if ((this.list[j].Item2 as EmailParserBackendApi.Model.Event).event_extra_info == null)
							{
								byteCount2 = 0L;
							}
							else
							{
								byteCount2 = (long)Encoding.Unicode.GetByteCount((this.list[j].Item2 as EmailParserBackendApi.Model.Event).event_extra_info);
							}
							array2[j] = byteCount2;
							num += byteCount2;
						}
					}
					if (num > OutputList<T>.max_allowed_size_in_bytes)
					{
						long num2 = num - OutputList<T>.max_allowed_size_in_bytes;
						int num3 = 0;
						while (num2 > 0L && this.list.Count > 0)
						{
							this.list.RemoveAt(0);
							// array2 follows the original order, so num3 walks the removed entries
							// in step with RemoveAt(0).
							num2 -= array2[num3];
							num3++;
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
			this.oauth_credentials = new List<OAuthStoreElement>();
		}

		/// <summary>
		/// Reads one digit at index 0 and one at index 2, so "1.4" gives 14. Multi-digit parts, a
		/// short string, a null string or a non-digit all give 0.
		/// </summary>
		public int GetConfigFileFormatVersion()
		{
			int result;
			try
			{
				char c = this.config_file_format[0];
				char c2 = this.config_file_format[2];
				int num = int.Parse(c.ToString());
				int num2 = int.Parse(c2.ToString());
				result = num * 10 + num2;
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
