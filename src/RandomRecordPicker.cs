using System;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using WaterToss;

public class RandomRecordPicker {
	const int DEFAULT_PICK_COUNT = 3;

	List<StageConciseRecord> _records;
	public List<StageConciseRecord> records {
		get {
			return _records;
		}
		private set {
			_records = value;
		}
	}

	public RandomRecordPicker() {
		records = new List<StageConciseRecord>();
	}

	/// <summary>
	/// Returns the shared records list, which is cleared on every call, so callers must copy it to
	/// keep a result.
	/// </summary>
	public List<StageConciseRecord> PickupRandomRecords(int stage, int numToPick = DEFAULT_PICK_COUNT) {
		records.Clear();

		if (Model.userInfo.friendsStageClear.ContainsKey(stage)) {
			var currentRecords = Model.userInfo.friendsStageClear[stage];
			// This sorts the model's own list in place by ascending score.
			currentRecords.Sort((lhs, rhs) => lhs.Score.CompareTo(rhs.Score));

			var count = currentRecords.Count;
			var pickCount = Mathf.Min(count, numToPick);

			// Picks at evenly spaced quantiles: 10 records and 3 picks give indices 2, 5 and 7.
			var separationRatio = 1.0f / (pickCount + 1);
			for (int i = 0; i < pickCount; ++ i) {
				var ratio = separationRatio * (i + 1);
				var index = (int)(count * ratio);
				if (index < count) {
					// With few records, indices can repeat, so fewer than pickCount may come back.
					records.AddIfNotExist(currentRecords[index]);
				}
			}
		}

		return records;
	}
}
