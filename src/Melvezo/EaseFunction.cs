/*
 * Maps a progress value t to an eased value, mostly 0 at t=0 and 1 at t=1. Every method is static
 * and stateless.
 */
using UnityEngine;

namespace Melvezo
{
	public static class EaseFunction
	{
		// 緩入再緩出
		public static float EaseInPoly(float t) 
		{
			float squared = t * t;
			// Computes 3t²−2t³, so t=0.5 gives 0.75−0.25=0.5.
			return 3 * squared - 2 * squared * t;
		}
		
		public static float EaseInSin(float t) 
		{
        	// Shifting the sine by half a period gives 0 at t=0 and 1 at t=1.
        	return (1 - Mathf.Sin((t + 0.5f) * Mathf.PI)) * 0.5f;
		}

		// 調製曲線
		public static float EaseInOut(float t, float factor) 
		{
			float scaled = t * factor;
    		// factor=1 returns t unchanged.
    		return scaled / (scaled - t + 1);
		}

		public static float Lerp(float from, float to, float t) 
		{
			return from + (to - from) * t;
		}
		
		public static double EaseInSinEx(float t, float amount, float margin) 
		{
			if(t < margin) {
				return -EaseInSin(t / margin) * amount;
			} else if(t < 1 - margin) {
				// Dips to −amount at t=margin and rises to 1+amount by 1−margin. Margin must lie
				// between 0 and 0.5.
				return EaseInSin((t - margin) / (1 - margin * 2)) * (1 + 2 * amount) - amount;
			} else {
				return 1 + EaseInSin((1 - t) / margin) * amount;
			}
		}

		// 半衰插值
		public static float HalflifeInterpolate(float from, float to, float t) 
		{
			// Computes from·(to/from)^t, so to/from must be positive.
			return from * Mathf.Exp(Mathf.Log(to / from) * t);
		}
	}
}
