/*
 * Stores string key/value pairs in dataList, kept in ascending key order by AddSorted. Add
 * replaces the value of an existing key in place or inserts a new pair at its sorted position.
 * Rename takes the pair out and reinserts it under the new key. Get, Set and Remove each find a
 * key by linear search. Keys stay unique only as long as changes go through these methods, since
 * dataList is public.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Melvezo
{
	public class SceneConfigFile : MonoBehaviour
	{
		[System.Serializable]
		public class KeyValue
		{
			public string		key;
			public string		value;

			public KeyValue(string _key, string _value)
			{
				this.key = _key;
				this.value = _value;
			}
		}

		public List<KeyValue> dataList = new List<KeyValue>();

		#region Control

		public bool Add(KeyValue item)
		{
			var key = item.key;

			int index = dataList.FindIndex(x => x.key == key);
			// An existing key is replaced in place and false is returned; its position stays valid
			// because the key is unchanged.
			if (index != -1)
			{
				dataList[index] = item;
				return false;
			}

			AddSorted(item);
			return true;
		}

		public bool Add(string key, string value)
		{
			return Add(new KeyValue(key, value));
		}

		public bool Rename(string oldName, string newName)
		{
			string oldKey = oldName;
			string newKey = newName;

			int index = dataList.FindIndex(x => x.key == oldKey);
			if (index == -1)
				return false;

			// Refusing an existing newKey keeps every key unique.
			int index2 = dataList.FindIndex(y => y.key == newKey);
			if (index2 != -1)
				return false;

			KeyValue item = dataList[index];
			item.key = newKey;
			// Removed and reinserted, because the new key may belong at a different position.
			dataList.RemoveAt(index);
			AddSorted(item);

			return true;
		}

		public string Get(string key)
		{
			string keyCopy = key;

			KeyValue item = dataList.Find(x => x.key == keyCopy);
			if (item == null)
				return null;

			return item.value;
		}

		public bool Set(string key, string value)
		{
			string keyCopy = key;

			KeyValue item = dataList.Find(x => x.key == keyCopy);
			if (item == null)
				return false;

			item.value = value;
			return true;
		}

		public bool Remove(string key)
		{
			string keyCopy = key;

			int index = dataList.FindIndex(x => x.key == keyCopy);
			if (index != -1)
			{
				dataList.RemoveAt(index);
				return true;
			}

			return false;
		}




		void AddSorted(KeyValue item)
		{
			KeyValue item_ = item;

			// Inserts before the first larger key, so a pair whose key equals existing ones goes
			// after them; with keys "a","c", adding "b" finds "c" at index 1 and inserts there.
			int index = dataList.FindIndex(x => x.key.CompareTo(item_.key) > 0);
			if (index == -1)
				dataList.Add(item_);
			else
				dataList.Insert(index, item_);
		}

		#endregion Control
	}
}
