/*
 * Repeat calls the action count times on the same item after rejecting a null action or a negative
 * count; a count of zero calls nothing.
 */
using System;

namespace CoreLib
{
    public static class Iteration
    {
        #region Method: Repeat<T>(T item, Action<T> action, int count)

        public static void Repeat<T>(T item, Action<T> action, int count)
        {
            if (action == null) throw new ArgumentNullException("action");
            if (count < 0) throw new ArgumentOutOfRangeException("count must be >= 0");

            for (int i = 0; i < count; i++) action(item);
        }
        #endregion
    }
}
