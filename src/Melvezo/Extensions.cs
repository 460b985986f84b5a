using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
    public static class BytesExtMethod
    {
        /// <summary>
        /// Reads four bytes starting at position in little-endian order, so position + 3 must be
        /// inside the array.
        /// </summary>
        public static int ReadInt(this byte[] bytes, int position)
        {
            unchecked
            {
                return IntEx.FromByte(bytes[position + 3], bytes[position + 2], bytes[position + 1], bytes[position]);
            }
        }
    }


    public static class StringExtMethod
    {
        public static bool IsNullOrEmpty(this string self)
        {
            return string.IsNullOrEmpty(self);
        }

        public static bool IsBoolString(this string self)
        {
            return self == "True" || self == "true" || self == "False" || self == "false";
        }

        public static bool IsBoolTrueString(this string self)
        {
            return self == "True" || self == "true";
        }

        public static bool IsBoolFalseString(this string self)
        {
            return self == "False" || self == "false";
        }

        /// <summary>
        /// Counts '\n' characters only. An empty string gives 1, and "a\nb\n" gives 3.
        /// </summary>
        public static int LineCount(this string self)
        {
            int count = 1;

            for(int i = 0; i < self.Length; ++i)
            {
                if(self[i] == '\n') ++count;
            }

            return count;
        }

        /// <summary>
        /// Parses with the current culture. Null, empty or invalid text returns defaultValue.
        /// </summary>
        public static int ToInt(this string self, int defaultValue)
        {
            int value;
            return int.TryParse(self, out value) ? value : defaultValue;
        }

        public static float ToDouble(this string self, float defaultValue)
        {
            float value;
            return float.TryParse(self, out value) ? value : defaultValue;
        }

        public static double ToDouble(this string self, double defaultValue)
        {
            double value;
            return double.TryParse(self, out value) ? value : defaultValue;
        }

        
        public static string EllipsisReduce(this string self, int maxLength)
        {
            // Output length is exactly maxLength. Example: "abcdefgh" with maxLength 6 becomes
            // "abc...".
            if(self.Length <= maxLength) return self;

            return self.Substring(0, maxLength - 3) + "...";
        }

        /// <summary>
        /// Strips one quote character from each end. The two ends do not have to match. Example:
        /// "\"ab\"" gives "ab".
        /// </summary>
        public static string UndecorateQuote(this string self)
        {
            int start = 0;
            int end = self.Length;

            if(self[0] == '"' || self[0] == '\'')
            {
                ++start;
                --end;
            }

            if(self[self.Length - 1] == '"' || self[self.Length - 1] == '\'')
            {
                --end;
            }

            return self.Substring(start, end);
        }

        public static string Truncate(this string self, int count)
        {
            return self.Length <= count ? self : self.Substring(0, count);
        }
    }

    public static class EnumerableExtMethod
    {
        /// <summary>
        /// Yields only the items that are of TTarget. Nulls and items of other types are skipped
        /// silently.
        /// </summary>
        public static IEnumerable<TTarget> Castable<TTarget>(this System.Collections.IEnumerable source)
            where TTarget : class
        {
            foreach(var item in source)
            {
                var sourceCasted = item as TTarget;

                if(sourceCasted != null) yield return sourceCasted;
            }
        }
    }

    public static class ListExtMethod
    {
        public static bool IsEmpty<T>(this System.Collections.Generic.List<T> self)
        {
            return self.Count == 0;
        }

        public static void RemoveLast<T>(this System.Collections.Generic.List<T> self)
        {
            if(self.Count > 0)
            {
                self.RemoveAt(self.Count - 1);
            }
        }

        /// <summary>
        /// Runs in constant time but moves the last element into index, so order is not preserved.
        /// An out-of-range index does nothing.
        /// </summary>
        public static void SwitchingRemoveAt<T>(this List<T> self, int index)
        {
            if(index < self.Count)
            {
                self[index] = self[self.Count - 1];
                self.RemoveAt(self.Count - 1);
            }
        }

        /// <summary>
        /// Only the first occurrence is removed. Order is not preserved.
        /// </summary>
        public static void SwitchingRemove<T>(this System.Collections.Generic.List<T> self, T item)
        {
            int index = self.IndexOf(item);

            if(index >= 0)
            {
                self[index] = self[self.Count - 1];
                self.RemoveAt(self.Count - 1);
            }
        }

        public static void Replace<T>(this System.Collections.Generic.List<T> self, T oldValue, T newValue)
        {
            for(int i = 0; i < self.Count; ++i)
            {
                // Uses the element's Equals, so a null element throws here.
                if(self[i].Equals(oldValue))
                {
                    self[i] = newValue;
                }
            }
        }

        public static void Fill<T>(this System.Collections.Generic.List<T> self, int count, T item)
        {
            for(int i = 0; i < count; ++i)
            {
                self.Add(item);
            }
        }

        public static void Fill<T>(this System.Collections.Generic.List<T> self, int count)
        {
            for(int i = 0; i < count; ++i)
            {
                self.Add(default(T));
            }
        }

        public static bool AddIfNotExist<T>(this System.Collections.Generic.List<T> self, T item)
        {
            if(self.IndexOf(item) == -1)
            {
                self.Add(item);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Inserts before the first element matching the predicate, or appends if none matches.
        /// Returns the index the item ends up at.
        /// </summary>
        public static int InsertOrAdd<T>(this System.Collections.Generic.List<T> self, T item, System.Predicate<T> predicate)
        {
            int index = self.FindIndex(predicate);

            if(index != -1)
            {
                self.Insert(index, item);
                return index;
            }

            self.Add(item);
            return self.Count - 1;
        }

        /// <summary>
        /// A negative index means append. An index greater than Count throws.
        /// </summary>
        public static int InsertOrAdd<T>(this System.Collections.Generic.List<T> self, int insertIndex, T item)
        {
            if(insertIndex < 0)
            {
                self.Add(item);
                return self.Count - 1;
            }
            else
            {
                self.Insert(insertIndex, item);
                return insertIndex;
            }
        }

        /// <summary>
        /// Removes only the first match. Returns whether anything was removed.
        /// </summary>
        public static bool Remove<T>(this System.Collections.Generic.List<T> self, System.Predicate<T> match)
        {
            int index = self.FindIndex(match);

            if(index != -1)
            {
                self.RemoveAt(index);
                return true;
            }

            return false;
        }
    }

    public static class DictionaryExtMethod
    {
        /// <summary>
        /// default(TValue) when the key is missing.
        /// </summary>
        public static TValue GetOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> self, TKey key)
        {
            TValue value;
            return self.TryGetValue(key, out value) ? value : default(TValue);
        }

        /// <summary>
        /// True when the key was new.
        /// </summary>
        public static bool AddOrUpdate<TKey, TValue>(this Dictionary<TKey, TValue> self, TKey key, TValue value)
        {
            bool added = !self.ContainsKey(key);
            self[key] = value;
            return added;
        }

        /// <summary>
        /// False, leaving the old value, when the key exists.
        /// </summary>
        public static bool AddIfNotExist<TKey, TValue>(this Dictionary<TKey, TValue> self, TKey key, TValue value)
        {
            return self.TryAdd(key, value);
        }

        /// <summary>
        /// False when the old key is missing or the new one is taken.
        /// </summary>
        public static bool Rename<TKey, TValue>(this Dictionary<TKey, TValue> self, TKey oldKey, TKey newKey)
        {
            TValue value;
            if(self.ContainsKey(newKey) || !self.TryGetValue(oldKey, out value))
            {
                return false;
            }

            self.Remove(oldKey);
            self.Add(newKey, value);
            return true;
        }
    }


    public static class ReflectionExtMethod
    {
        public static T GetAttribute<T>(this System.Reflection.MemberInfo self, bool inherit) where T : System.Attribute
        {
            return System.Attribute.GetCustomAttribute(self, typeof(T), inherit) as T;
        }

        public static bool HasAttribute<T>(this System.Reflection.MemberInfo self) where T : System.Attribute
        {
            return System.Attribute.IsDefined(self, typeof(T));
        }
    }
}
