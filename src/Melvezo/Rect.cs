namespace Melvezo
{
	// 정수/실수 사각형: y는 아래로 커진다 (Top <= Bottom).
	public struct RectI
	{
		public int Left;
		public int Right;
		public int Top;
		public int Bottom;
	}


	public struct RectF
	{
		public float Left;
		public float Right;
		public float Top;
		public float Bottom;
	}
}
