using UnityEngine;

namespace Melvezo
{
	public static class NumberH
	{
		/// <summary>
		/// 값을 최소~최대 사이로 잘라냅니다.
		/// </summary>
		public static int Clamp(int val, int min, int max)
		{
			// If min exceeds max, max wins.
			return Mathf.Min(Mathf.Max(val, min), max);
		}

		/// <summary>
		/// 값을 최소~최대 사이로 잘라냅니다.
		/// </summary>
		public static float Clamp(float val, float min, float max)
		{
			return Mathf.Min(Mathf.Max(val, min), max);
		}


		public static float Proportion(float f1, float f2, float t1, float s1, float s2)
		{
			// Maps f2 from the range f1..t1 onto s1..s2, unclamped; f1=0, t1=10, s1=100, s2=200,
			// f2=5 gives 150. t1 equal to f1 divides by zero.
			return s1 + ((f2 - f1) * (s2 - s1) / (t1 - f1));
		}

		public static double Proportion(double f2, double F2, double T1, double S1, double S2)
		{
			return S1 + ((F2 - f2) * (S2 - S1) / (T1 - f2));
		}
	}
}
