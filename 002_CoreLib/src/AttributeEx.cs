using System;
using System.Linq;
using System.Reflection;

namespace CoreLib
{
    /// <summary>
    /// Extends the attribute manipulation.
    /// </summary>
    public static class AttributeEx
    {
        /// <summary>
        /// Gets the Attribute if the Enum(Item) is marked with.
        /// </summary>
        /// <typeparam name="ATTR">A value derived from Attribute.</typeparam>
        /// <typeparam name="ENUM">A value derived from Enum.</typeparam>
        /// <param name="item">The value which Enum type is.</param>
        /// <returns>Returns the Attribute object if the attribute programmed to the Enum, null otherwise.</returns>
        public static ATTR GetEnumAttribute<ATTR, ENUM>(this ENUM item)
           where ATTR : Attribute
           where ENUM : struct
        {
            // Looks up the field named by the enum value. A value with no named member, such as an
            // undefined number or a combined flag set, gives a null FieldInfo and so no attribute.
            FieldInfo fi = typeof(ENUM).GetField(item.ToString());
            return fi == null ? null : (ATTR)Attribute.GetCustomAttribute(fi, typeof(ATTR));
        }

        /// <summary>
        /// Checks the presence of the MarkedAttribute on the type of the object.
        /// </summary>
        /// <param name="item">The object whose type is checked.</param>
        /// <returns>True if the type is marked, false otherwise.</returns>
        public static bool HasMarkedAttribute(this Object item)
        {
            // Checks the runtime type of the object, not its declared type, and includes inherited
            // attributes.
            return Attribute.GetCustomAttribute(item.GetType(), typeof(MarkedAttribute)) != null;
        }
    }

    /// <summary>
    /// An attribute to mark which is needed only to see the programmed presence, but no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = true, AllowMultiple = false)]
    public class MarkedAttribute : Attribute
    {
        public MarkedAttribute()
        { }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class KeywordAttribute : Attribute
    {
        public string Keyword { get; set; }

        public KeywordAttribute(string keyword)
        {
            this.Keyword = keyword;
        }
    }
}
