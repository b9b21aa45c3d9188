/*
 * Generic ICloneable whose Clone returns T, hiding the object-typed Clone.
 */
using System;

namespace CoreLib
{
	public interface ICloneable<T> : ICloneable
	{
		new T Clone();
	}
}
