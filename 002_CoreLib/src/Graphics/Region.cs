/*
 * A set of points kept in a list, with bounds that widen as points are added. Add rejects
 * duplicates by a linear Contains check; FastAdd skips that check. HitTest uses a binary search
 * only after Sort, and every add clears the sorted flag. IsAdjacentTo sorts both regions, then
 * checks the points of the smaller region that lie near where the two bounds meet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Diagnostics;

namespace CoreLib.Graphics
{
	// A more efficent replacement for binary regions
	public sealed class Region : ICloneable<Region>
	{
		List<Point> data;
		/// <summary>
		/// Per-thread scratch point reused by the int overloads. Point is a struct, so data.Add
		/// stores a copy of it.
		/// </summary>
		[ThreadStatic] static Point tester;
		Rectangle bounds;					//Bounds never shrinkens (A performance shortcut)
		public Rectangle Bounds { [DebuggerHidden]get { return bounds; } }
		bool sorted;						//track if resorting is required

		[DebuggerHidden]
		public Region()
		{
			data = new List<Point>();
			// Inverted sentinel bounds for an empty region. UpdateBounds replaces them when the
			// first point arrives.
			bounds = Rectangle.FromLTRB(int.MaxValue, int.MaxValue, int.MinValue, int.MinValue);
		}

		[DebuggerHidden]
		public Region(int estimatedArea)
		{
			data = new List<Point>(estimatedArea);
			bounds = Rectangle.FromLTRB(int.MaxValue, int.MaxValue, int.MinValue, int.MinValue);
		}

		[DebuggerHidden]
		public void Add(int x, int y)
		{
			tester.X = x; tester.Y = y;
			if (!data.Contains(tester))
			{
				data.Add(tester);
				UpdateBounds(tester);
				sorted = false;
			}
		}

		[DebuggerHidden]
		public void FastAdd(int x, int y)
		{
			tester.X = x; tester.Y = y;
			data.Add(tester);
			UpdateBounds(tester);
			sorted = false;
		}

		[DebuggerHidden]
		public void Add(Point p)
		{
			if (!data.Contains(p))
			{
				data.Add(p);
				UpdateBounds(p);
				sorted = false;
			}
		}

		void UpdateBounds(Point newPoint)
		{
			// The first point sets the bounds, later ones widen them; Right and Bottom lie one past
			// the last point, as Rectangle.Contains expects.
			if (data.Count == 1)
				bounds = new Rectangle(newPoint.X, newPoint.Y, 1, 1);
			else
				bounds = Rectangle.FromLTRB(Math.Min(bounds.Left, newPoint.X), Math.Min(bounds.Top, newPoint.Y),
					Math.Max(bounds.Right, newPoint.X + 1), Math.Max(bounds.Bottom, newPoint.Y + 1));
		}

		/// <summary>
		/// Counts stored entries, so a point added twice through FastAdd counts twice.
		/// </summary>
		public int Area { [DebuggerHidden]get { return data.Count; } }

		[DebuggerHidden]
		public static Region operator +(Region a, Region b)
		{
			Region result = new Region(a.Area + b.Area);
			foreach (Point point in a.data) result.Add(point);
			foreach (Point point in b.data) result.Add(point);
			return result;
		}

		[DebuggerHidden]
		public void Add(Region toAdd)
		{
			foreach (Point p in toAdd.data) Add(p);
		}

		[DebuggerHidden]
		public bool HitTest(int x, int y)
		{
			tester.X = x; tester.Y = y;
			if (sorted)
				return data.BinarySearch(tester, comparer) >= 0;
			else
				return data.Contains(tester);
		}

		[DebuggerHidden]
		public bool OverlapsWith(Region r)
		{
			// The union drops shared points. For example, {(0,0),(1,0)} and {(1,0)} give a union
			// of 2, which is less than 3, so they overlap.
			return (this + r).Area < Area + r.Area;
		}

		public bool IsAdjacentTo(Region other)
		{
          // Grows this region's bounds by 5 on each side. If that box misses the other region's
          // bounds, Intersect returns Empty and the method returns false.
          Rectangle b, temp = new Rectangle(Bounds.X - 5, Bounds.Y - 5, Bounds.Width + 10, Bounds.Height + 10);
			b = Rectangle.Intersect(temp, other.Bounds);
			if (b == Rectangle.Empty) return false;
			// Widens the overlap by 1 so that points sitting just outside it, whose neighbours
			// fall inside it, are still tested.
			b = new Rectangle(b.X - 1, b.Y - 1, b.Width + 2, b.Height + 2);
			this.Sort();
			other.Sort();
			Region smaller, larger;
			smaller = Area < other.Area ? this : other;
			larger = smaller == this ? other : this;
			foreach (Point p in smaller.data) {
				if (!b.Contains(p)) continue;
				// Checks the four edge neighbours and the point itself, so diagonal contact alone
				// does not count.
				if (larger.HitTest(p.X + 1, p.Y) ||
					larger.HitTest(p.X - 1, p.Y) ||
					larger.HitTest(p.X, p.Y + 1) ||
					larger.HitTest(p.X, p.Y - 1) ||
					larger.HitTest(p.X, p.Y))
					return true;
			}
			return false;
		}

		[DebuggerHidden]
		public Region Clone()
		{
			Region r = new Region(data.Count);
			foreach (Point p in data) r.data.Add(p);
			// The clone's sorted flag stays false, so its HitTest scans linearly until Sort is
			// called.
			r.bounds = bounds;
			return r;
		}

		[DebuggerHidden]
		object ICloneable.Clone()
		{
			return Clone();
		}

		public void Sort()
		{
			if (sorted) return;
			sorted = true;
			data.Sort(comparer);
		}
		/// <summary>
		/// This one comparer orders the list in Sort and guides BinarySearch in HitTest. The two
		/// must agree, or HitTest can miss points.
		/// </summary>
		static Comparisons comparer = new Comparisons();
	}
}
