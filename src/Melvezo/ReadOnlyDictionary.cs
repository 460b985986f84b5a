using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
	// 읽기 전용 사전: 원본 사전을 감싸서 조회만 허용한다. 원본이 바뀌면 함께 바뀐다.
	public class ReadOnlyDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
	{
		private readonly Dictionary<TKey, TValue> dictionary;

		public ReadOnlyDictionary(Dictionary<TKey, TValue> dictionary) {
			// A null dictionary fails on the first member used.
			this.dictionary = dictionary;
		}

		public int Count { get { return dictionary.Count; } }

		/// <summary>
		/// Throws KeyNotFoundException for a missing key; use TryGetValue when absence is expected.
		/// </summary>
		public TValue this[TKey key] { get { return dictionary[key]; } }

		public IEnumerable<TKey> Keys { get { return dictionary.Keys; } }

		public IEnumerable<TValue> Values { get { return dictionary.Values; } }

		public bool ContainsKey(TKey key) {
			return dictionary.ContainsKey(key);
		}

		public bool TryGetValue(TKey key, out TValue value) {
			return dictionary.TryGetValue(key, out value);
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
			// Changing the wrapped dictionary during enumeration throws InvalidOperationException.
			return dictionary.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return dictionary.GetEnumerator();
		}
	}
}
