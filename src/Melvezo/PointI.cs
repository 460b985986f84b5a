/*
 * Integer counterpart of PointF for grid positions, with the same fields, Clamp overloads,
 * equality and component-wise operators. It adds neighbour properties, each returning a new point
 * one step away without changing this one.
 */
using System;

namespace Melvezo
{
	public struct PointI
	{
        public static PointI Zero = new PointI(0, 0);

		public int x;
		public int y;

		public PointI(int a, int b) { x = a; y = b; }
		public PointI(PointI p) { x = p.x; y = p.y; }

		// propertys
		public int X { get { return x; } set { x = value; } }
		public int Y { get { return y; } set { y = value; } 	}
		
		/// <summary>
		/// Neighbours assume y grows downward: Up subtracts 1 from y, so Up of (5,5) is (5,4) and
		/// DownRight is (6,6).
		/// </summary>
		public PointI Left { get { return new PointI(x-1, y); } }
        public PointI Up { get { return new PointI(x, y-1); } }
		public PointI Right { get { return new PointI(x+1, y); } }
		public PointI Down { get { return new PointI(x, y+1); } }
		public PointI UpLeft { get { return new PointI(x-1, y-1); } }
		public PointI UpRight { get { return new PointI(x+1, y-1); } }
		public PointI DownLeft { get { return new PointI(x-1, y+1); } }
		public PointI DownRight { get { return new PointI(x+1, y+1); } }

		// Methods
		public void Clamp(PointI p1, PointI p2)
		{
			X = NumberH.Clamp(p1.X, X, p2.X);
			Y = NumberH.Clamp(p1.Y, Y, p2.Y);
		}

		public void Clamp(RectI r)
		{
			// Top bounds Y from below and Bottom from above, which matches the downward y axis the
			// neighbour properties use.
			X = NumberH.Clamp(r.Left, X, r.Right);
			Y = NumberH.Clamp(r.Top, Y, r.Bottom);
		}

        public bool IsSame(PointI p) { return x == p.x && y == p.y; }


		// Object Methods
		public override bool Equals(object obj) { return (this == (PointI)obj); }
		public bool Equals(PointI p) { return (this == p); }
		public override int GetHashCode() { return base.GetHashCode(); }

		// inline oprators
		public static PointI operator -(PointI p) { return new PointI(-p.x, -p.y); }
		public static PointI operator +(PointI a, PointI b) { return new PointI(a.x + b.x, a.y + b.y); }
		public static PointI operator -(PointI a, PointI b) { return new PointI(a.x - b.x, a.y - b.y); }
        public static PointI operator *(PointI a, PointI b) { return new PointI(a.x * b.x, a.y * b.y); }
        /// <summary>
        /// Integer division truncates toward zero, so (-3,7)/(2,2) gives (-1,3), and a zero
        /// component throws DivideByZeroException.
        /// </summary>
        public static PointI operator /(PointI p1, PointI p2) { return new PointI(p1.x / p2.x, p1.y / p2.y); }
        public static PointI operator *(PointI p, int a) { return new PointI(p.x * a, p.y * a); }
        public static PointI operator *(int a, PointI p) { return new PointI(p.x * a, p.y * a); }
        public static PointI operator /(PointI p, int a) { return new PointI(p.x / a, p.y / a); }
		/// <summary>
		/// Compares both coordinates exactly, and IsSame and both Equals overloads route here.
		/// Equals(object) casts first, so an argument of another type throws rather than returning
		/// false.
		/// </summary>
		public static bool operator ==(PointI a, PointI b) { return (a.x == b.x && a.y == b.y); }
        public static bool operator !=(PointI a, PointI b) { return (a.x != b.x || a.y != b.y); }
	}
}
