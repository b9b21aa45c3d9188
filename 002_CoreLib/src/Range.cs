/*
 * Stores an integer interval whose ends may come in either order. Contains treats both orders as
 * covering the same values, while equality keeps them distinct. The arithmetic operators work end
 * by end, and the signed and absolute spans expose the direction and the size.
 */
using System;
using CoreLib;
using ICloneable = CoreLib.ICloneable<CoreLib.Range>;

namespace CoreLib
{
    public struct Range : ICloneable, System.ICloneable, IEquatable<Range>
    {
        private int start;
        public int Start
        {
            get => start;
            set => start = value;
        }

        private int end;
        public int End
        {
            get => end;
            set => end = value;
        }

        /// <summary>
        /// Signed span: Range(5, 2) gives -3, while Distance gives 3.
        /// </summary>
        public int Dispacement
        {
            get => end - start;
        }

        public int Distance
        {
            get => Math.Abs(end - start);
        }

        /// <summary>
        /// Inclusive in either direction: for Range(5, 2) and test 3, the first clause fails
        /// because 5 &lt;= 3 is false, and the second holds because 2 &lt;= 3 &lt;= 5.
        /// </summary>
        public bool Contains(int test)
            => start <= test && test <= end || end <= test && test <= start;

        /// <summary>
        /// Comparing int with uint promotes both to long, so a negative start still compares
        /// correctly against any uint.
        /// </summary>
        [CLSCompliant(false)]
        public bool Contains(uint test)
            => start <= test && test <= end || end <= test && test <= start;

        public bool Contains(byte test)
            => start <= test && test <= end || end <= test && test <= start;

        [CLSCompliant(false)]
        public bool Contains(sbyte test)
            => start <= test && test <= end || end <= test && test <= start;

        public bool Contains(short test)
            => start <= test && test <= end || end <= test && test <= start;

        [CLSCompliant(false)]
        public bool Contains(ushort test)
            => start <= test && test <= end || end <= test && test <= start;

        public bool Contains(long test)
            => start <= test && test <= end || end <= test && test <= start;

        /// <summary>
        /// A NaN test fails every comparison, so it is never contained.
        /// </summary>
        public bool Contains(double test)
            => start <= test && test <= end || end <= test && test <= start;

        public bool Contains(decimal test)
            => start <= test && test <= end || end <= test && test <= start;

        public bool Contains(float test)
            => start <= test && test <= end || end <= test && test <= start;

        public Range(int first, int second)
        {
            start = first;
            end = second;
        }

        /// <summary>
        /// Compares the ends in order, so Range(2, 5) and Range(5, 2) are unequal even though they
        /// contain the same values.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj is Range)
            {
                Range range = (Range)obj;
                return (range.start == start) && (range.end == end);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // XOR of the ends: Range(2, 5) and Range(5, 2) both hash to 7, a collision that is
            // allowed because only equal ranges must share a hash.
            return start ^ end;
        }

        public static bool operator ==(Range first, Range second)
        {
            return first.start == second.start && first.end == second.end;
        }

        public static bool operator !=(Range first, Range second)
        {
            return !(first == second);
        }

        public static Range operator +(Range first, Range second)
        {
            // Adds start to start and end to end: (1, 4) + (2, 3) gives (3, 7).
            return new Range(first.start + second.start, first.end + second.end);
        }

        public static Range operator -(Range first, Range second)
        {
            return new Range(first.start - second.start, first.end - second.end);
        }

        public Range Clone()
        {
            return new Range(start, end);
        }

        object System.ICloneable.Clone() => Clone();

        public bool Equals(Range comparison) => start == comparison.start && end == comparison.end;
    }
}
