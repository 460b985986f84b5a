// Stand-in for the Parse SDK's ParseObject and ParseUser: records of fields as the cloud replies carry them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseObject
	{
		readonly Dictionary<string, object> fields = new Dictionary<string, object>();

		public object this[string key]
		{
			get { return fields[key]; }
			set { fields[key] = value; }
		}

		public bool ContainsKey(string key)
		{
			return fields.ContainsKey(key);
		}

		/// <summary>
		/// The field converted to T; throws when it is missing or can't be converted.
		/// </summary>
		public T Get<T>(string key)
		{
			object value = fields[key];
			if (value is T)
				return (T)value;
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}
	}

	public class ParseUser : ParseObject
	{
		/// <summary>
		/// Faults with ObjectNotFound when the server knows no such user and password.
		/// </summary>
		public static Task<ParseUser> LogInAsync(string username, string password)
		{
			return ParseCloud.LogInAsync(username, password);
		}
	}
}
