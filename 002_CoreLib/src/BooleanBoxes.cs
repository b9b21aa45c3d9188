/*
 * Hands out two shared boxed bools, so Box(true) and True give the same object each time instead
 * of a fresh box.
 */
using System;

namespace CoreLib
{
	internal static class BooleanBoxes
	{
		internal static object Box(bool value)
		{
			return value ? TrueBox : FalseBox;
		}

		internal static Object True
		{
			get { return TrueBox; }
		}

		internal static Object False
		{
			get { return FalseBox; }
		}

		internal static Object FalseBox = false;
		internal static Object TrueBox = true;
	}
}
