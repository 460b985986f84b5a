/*
 * Holds the square roots of 2 and 3 as float constants.
 */
using UnityEngine;

namespace Melvezo
{
	public class Util
	{
		// 相當精確的數值
		public const float Sqrt2 = 1.4142135f;
		public const float Sqrt3 = 1.7320508f;
	}
}
