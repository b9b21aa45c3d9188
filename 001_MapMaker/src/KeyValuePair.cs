/*
 * Pairs an integer key with a display string for list items: ToString returns the string and
 * ordering follows the key.
 */
using System;

/// <summary>
/// ComboBoxなどのアイテムに使う、キーと値の２つを持っているクラス
/// これを使ってKeyとValueをコンボボックスに格納するとき、このオブジェクトの
/// ToStringメソッドはValuePairのオブジェクトのValueの値を返す
/// </summary>
namespace MapMaker
{
    // ToString()はオーバーライドしてある
    public class KeyValuePair : IComparable
    {
        private Int32 key;
        private String val;
        public KeyValuePair(Int32 key, String val)
        {
            this.key = key;
            this.val = val;
        }

        public Int32 Key
        {
            get { return key; }
            set { key = value; }
        }

        public String Value
        {
            get { return val; }
            set { val = value; }
        }

        /// <summary>
        /// A ComboBox shows this text, so it lists the value, never the key.
        /// </summary>
        public override String ToString()
        {
            return val;
        }
        /// <summary>
        /// Orders by key alone, so two pairs with equal keys compare as 0 whatever their text; an
        /// object of another type makes the cast throw, and null makes reading Key throw.
        /// </summary>
        public Int32 CompareTo(Object obj)
        {
            if (Key < ((KeyValuePair)obj).Key)
                return -1;
            else if (Key == ((KeyValuePair)obj).Key)
                return 0;
            else
                return 1;
        }
    }
}
