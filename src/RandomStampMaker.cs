using UnityEngine;

/// <summary>
/// Lazy singleton that gives a widget a random palette colour and a tilt of 5 to 20 degrees in
/// either direction. Not thread-guarded; Unity calls come from the main thread.
/// </summary>
public class RandomStampMaker
{
	const float kMaxColorValue = 255f;
	const float kMinRotateValue = 5f;
	const float kMaxRotateValue = 20f;

	readonly Color[] StampColors = new Color[]
	{
		new Color(117f, 128f, 158f, kMaxColorValue),
		new Color(237f, 142f, 142f, kMaxColorValue),
		new Color(131f, 154f, 178f, kMaxColorValue),
		new Color(105f, 178f, 171f, kMaxColorValue),
		new Color(118f, 168f, 165f, kMaxColorValue),
		new Color(227f, 124f, 151f, kMaxColorValue),
		new Color(132f, 142f, 150f, kMaxColorValue),
		new Color(176f, 132f, 175f, kMaxColorValue),
		new Color(204f, 158f, 204f, kMaxColorValue)
	};
	
	private RandomStampMaker() {}
	private static RandomStampMaker instance = null;
	public static RandomStampMaker Instance
	{
		get
		{
			if( instance == null )
			{
				instance = new RandomStampMaker();
			}
			
			return instance;
		}
	}
	
	public void ApplyRandomStamp(UIWidget target, int seed)
	{
		// Seeding makes the same seed give the same stamp. Restoring the previous seed keeps the
		// global random sequence used elsewhere unchanged.
		int originSeed = Random.seed;
		Random.seed = seed;
		ApplyRandomStamp(target);
		Random.seed = originSeed;
	}
	
	public void ApplyRandomStamp(UIWidget target)
	{
		target.color = GetRandomColor();
		Vector3 euler = target.cachedTransform.localEulerAngles;
		target.cachedTransform.localEulerAngles = new Vector3(euler.x, euler.y, GetRandomZRotate());
		
	}
	
	public Color GetRandomColor()
	{
		int colorCnt = StampColors.Length;
		int idx = Random.Range(0, colorCnt);
		// The palette is written in 0-255 values. Dividing by 255 gives Unity's 0-1 range, so 255
		// becomes 1.
		return StampColors[idx] / kMaxColorValue;
	}

	public float GetRandomZRotate()
	{
		float value = Random.Range(kMinRotateValue, kMaxRotateValue);
		// The int overload of Random.Range excludes the maximum, so this returns 0 or 1.
		int sign = Random.Range(0, 2);
		if( sign == 0 )
			value = -value;
		return value;
	}
}
