using UnityEngine;
using System.Collections.Generic;

namespace Melvezo
{
	// 지정 시간(초) 후에 디스패치할 메시지 큐
	public class DelayedMessageQueue
	{
		private class Entry
		{
			public float time;
			public MessageBase message;
			public object sender;
			public object target;
		}

		private List<Entry> entries = new List<Entry>();


		// Entries due at the same time keep their enqueue order.
		public void Enqueue(float time, MessageBase message, object sender, object target) {
			Entry entry = new Entry() { time = Time.time + time, message = message, sender = sender, target = target };
			entries.InsertOrAdd(entry, (Entry e) => { return e.time > entry.time; });
		}


		// Sends every due entry; one enqueued while dispatching waits for the next call.
		public void Dispatch() {
			int count = entries.FindIndex((Entry e) => { return e.time > Time.time; });
			if(count == -1) {
				count = entries.Count;
			}

			List<Entry> due = entries.GetRange(0, count);
			entries.RemoveRange(0, count);
			for(int i = 0; i < due.Count; i++) {
				GameSystem.Dispatch(due[i].message, due[i].sender, due[i].target);
			}
		}
	}
}
