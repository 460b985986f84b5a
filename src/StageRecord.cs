using UnityEngine;
using Parse;
using System.Collections.Generic;
using WaterToss;
using System;

/// <summary>
/// A stage clear record from Parse. Score is read from the "Time" field.
/// </summary>
public class StageRecord
{
	public string Id;
	public int Stage;
	public float Score;
	public int Star;
	public int rankNo;
	
	public int StagePersonalRanking;
	public DateTime ClearedTime;
	public int TotalPoint;
	// What the clear earned and how it went, filled by the clear's recorder.
	public int Gold;
	public int Mileage;
	public bool ClearWithoutDie;
	public int UsedItemCount;
	public Dictionary<string, int> TotalPointRanking
		= new Dictionary<string, int>();

	public static StageRecord From(ParseObject object1)
	{
        StageRecord requested = new StageRecord();
        requested.Id = object1.GetOrDefault<string>("Id");
		requested.Stage = object1.GetOrDefault<int>("Stage");
		requested.Score = object1.GetOrDefault<float>("Time");
		requested.Star = object1.GetOrDefault<int>("Star");
        // A clear always counts as at least one star, even if the stored value is 0.
        requested.Star = System.Math.Max(requested.Star, 1);
		requested.ClearedTime = object1.GetOrDefault<System.DateTime>("FirstClearTime");
        // A missing first-clear time is replaced with the current UTC time when the record is
        // loaded.
        if (requested.ClearedTime == System.DateTime.MinValue)
        {
            requested.ClearedTime = System.DateTime.UtcNow;
        }

		return requested;
    }
}

/// <summary>
/// Id, stage and time only, for lists where the full record is not needed.
/// </summary>
public class StageConciseRecord
{
    public string Id;
    public int Stage;
    public float Score;

    public static StageConciseRecord From(ParseObject po)
    {
        return new StageConciseRecord
        {
            Id = po.GetOrDefault<string>("Id"),
            Stage = po.GetOrDefault<int>("Stage"),
            Score = po.GetOrDefault<float>("Time"),
        };
    }

    public static StageConciseRecord From(StageRecord sr)
    {
        return new StageConciseRecord
        {
            Id = sr.Id,
            Stage = sr.Stage,
            Score = sr.Score,
        };
    }
}
