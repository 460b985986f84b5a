/*
 * Mutable 2D float point that serves as both position and vector. Public fields x and y back the X
 * and Y properties, operators work component by component, and Clamp keeps the point inside bounds
 * given as two corner points or a RectF.
 */
using System;

namespace Melvezo
{
	public struct PointF
	{
        public static PointF Zero = new PointF(0.0f, 0.0f);

		public float x;
		public float y;

		public PointF(float a, float b) { x = a; y = b; }
		public PointF(PointF p) { x = p.x; y = p.y; }

		// propertys
		public float X { get { return x; } set { x = value; } }
		public float Y { get { return y; } set { y = value; } }

		// Methods
		public void Clamp(PointF p1, PointF p2)
		{
			// Each axis is clamped on its own against the matching coordinates of p1 and p2, so
			// the point can end up on an edge or a corner.
			X = NumberH.Clamp(p1.X, X, p2.X);
			Y = NumberH.Clamp(p1.Y, Y, p2.Y);
		}

		public void Clamp(RectF r)
		{
			X = NumberH.Clamp(r.Left, X, r.Right);
			Y = NumberH.Clamp(r.Top, Y, r.Bottom);
		}
        
        public bool IsSame(PointF p) { return x == p.x && y == p.y; }

		// Object Methods
		public override bool Equals(object obj) { return (this == (PointF)obj); }
		public bool Equals(PointF p) { return (this == p); }
		public override int GetHashCode() { return base.GetHashCode(); }

		// inline oprators
		public static PointF operator -(PointF p) { return new PointF(-p.x, -p.y); }
		public static PointF operator +(PointF a, PointF b) { return new PointF(a.x + b.x, a.y + b.y); }
		public static PointF operator -(PointF a, PointF b) { return new PointF(a.x - b.x, a.y - b.y); }
        /// <summary>
        /// This is a component-wise product, not a dot product: (2,3)*(4,5) gives (8,15). Division
        /// below works the same way, and a zero component yields infinity or NaN under float rules.
        /// </summary>
        public static PointF operator *(PointF a, PointF b) { return new PointF(a.x * b.x, a.y * b.y); }
        public static PointF operator /(PointF p1, PointF p2) { return new PointF(p1.x / p2.x, p1.y / p2.y); }
        public static PointF operator *(PointF p, float a) { return new PointF(p.x * a, p.y * a); }
        public static PointF operator *(float a, PointF p) { return new PointF(p.x * a, p.y * a); }
        public static PointF operator /(PointF a, float d) { return new PointF(a.x / d, a.y / d); }
		public static bool operator ==(PointF a, PointF b) { return (a.x == b.x && a.y == b.y); }
        public static bool operator !=(PointF a, PointF b) { return (a.x != b.x || a.y != b.y); }

	}
}
