using Parse;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Cloud
{
    /// <summary>
    /// Reads the dictionary a cloud function answers with. A missing key reads as the type's
    /// default; a value of another type is converted and throws when it can't be.
    /// </summary>
    public class Json
    {
        // The reply as it came.
        public readonly Dictionary<string, object> dictionary;

        public Json(Dictionary<string, object> dictionary)
        {
            // A null reply reads as empty, so every getter gives its default.
            this.dictionary = dictionary ?? new Dictionary<string, object>();
        }

        public T Get<T>(string key)
        {
            object value;
            // A missing key leaves value null, which To turns into the default.
            dictionary.TryGetValue(key, out value);
            return To<T>(value);
        }

        public int GetInt(string key)
        {
            return Get<int>(key);
        }

        public string GetString(string key)
        {
            return Get<string>(key);
        }

        public bool GetBool(string key)
        {
            return Get<bool>(key);
        }

        public DateTime GetDateTime(string key)
        {
            return Get<DateTime>(key);
        }

        public Dictionary<string, object> GetDictionary(string key)
        {
            return Get<Dictionary<string, object>>(key);
        }

        public List<T> GetList<T>(string key)
        {
            // A missing key gives null, not an empty list.
            IList list = Get<IList>(key);
            if( list == null )
                return null;

            var result = new List<T>(list.Count);
            foreach( object item in list )
            {
                result.Add(To<T>(item));
            }
            return result;
        }

        public Json GetJson(string key)
        {
            var value = GetDictionary(key);
            return value == null ? null : new Json(value);
        }

        public ParseObject GetObject(string key)
        {
            return Get<ParseObject>(key);
        }

        public ParseUser GetUser(string key)
        {
            return Get<ParseUser>(key);
        }

        static T To<T>(object value)
        {
            // A null value also gives the default, so a null int reads as 0.
            if( value == null )
                return default(T);
            if( value is T )
                return (T)value;
            // A long 5 or the string "5" asked as int gives 5. A value out of range throws
            // OverflowException, and a type that can't be converted throws InvalidCastException.
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
