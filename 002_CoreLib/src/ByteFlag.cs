/*
 * Packs up to eight booleans into one byte, with index 0 as the lowest bit, and converts
 * implicitly to and from byte. The bool constructor ignores values past the eighth, so new
 * ByteFlag(true, false, true) stores 5.
 */
using System.Diagnostics;

namespace CoreLib
{
    public struct ByteFlag
    {
        private byte data;

        /// <summary>
        /// Indexes 8 to 31 lie outside the byte, so get returns false for them and set leaves the
        /// data unchanged.
        /// </summary>
        public bool this[int index]
        {
            [DebuggerHidden]
            get
            {
                return (data & (1 << index)) != 0;
            }
            [DebuggerHidden]
            set
            {
                if (value) data |= (byte)(1 << index);
                else data &= (byte)~(1 << index);
            }
        }

        [DebuggerHidden]
        public ByteFlag(byte initialValue)
        {
            this.data = initialValue;
        }

        [DebuggerHidden]
        public ByteFlag(params bool[] values)
        {
            this.data = 0;

            for (int i = 0; i < values.Length && i < 8; i++)
            {
                this[i] = values[i];
            }
        }

        [DebuggerHidden]
        public static implicit operator byte(ByteFlag value)
        {
            return value.data;
        }

        [DebuggerHidden]
        public static implicit operator ByteFlag(byte value)
        {
            return new ByteFlag(value);
        }
    }
}
