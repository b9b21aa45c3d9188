/*
 * Two struct enumerators that wrap another sequence's enumerator and skip items. The first yields
 * only items whose runtime type is Needle, cast down from Haystack. The second yields only items
 * the predicate accepts. Each MoveNext pulls from the inner enumerator until it finds a hit or
 * reaches the end, and at the end resets current to default. GetEnumerator returns a copy of the
 * struct so it can be used directly in foreach; the copy shares the same inner enumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CoreLib.Collections
{
	public struct Enumerator<Haystack, Needle> : IEnumerator<Needle>
		where Needle : Haystack
	{
		IEnumerator<Haystack> enumerator;
		Needle current;

		public Enumerator(IEnumerable<Haystack> list)
		{
			this.enumerator = list.GetEnumerator();
			this.current = default(Needle);
		}

		public void Dispose()
		{
			enumerator.Dispose();
		}

		public bool MoveNext()
		{
			while (true)
			{
				if (!enumerator.MoveNext())
				{
					current = default(Needle);
					return false;
				}
				// A null item fails the is test, so nulls are always skipped. For example, a list
				// of { null, n1 } yields only n1.
				if (enumerator.Current is Needle)
				{
					current = (Needle)enumerator.Current;
					return true;
				}
			}
		}

		public Needle Current { get { return current; } }

		object IEnumerator.Current { get { return this.Current; } }

		void IEnumerator.Reset()
		{
			enumerator.Reset();
			current = default(Needle);
		}

		public Enumerator<Haystack, Needle> GetEnumerator()
		{
			// Returns a copy of this struct. Both copies share the inner enumerator, because that
			// field is a reference.
			return this;
		}
	}

	public struct Enumerator<T> : IEnumerator<T>
	{
		IEnumerator<T> enumerator;
		Predicate<T> match;
		T current;

		public Enumerator(IEnumerable<T> list, Predicate<T> match)
		{
			this.match = match;
			this.enumerator = list.GetEnumerator();
			this.current = default(T);
		}

		public void Dispose()
		{
			enumerator.Dispose();
		}

		public bool MoveNext()
		{
			while (true)
			{
				if (!enumerator.MoveNext())
				{
					current = default(T);
					return false;
				}
				if (match(enumerator.Current))
				{
					current = enumerator.Current;
					return true;
				}
			}
		}

		public T Current { get { return current; } }

		object IEnumerator.Current { get { return this.Current; } }

		void IEnumerator.Reset()
		{
			enumerator.Reset();
			current = default(T);
		}

		public Enumerator<T> GetEnumerator()
		{
			return this;
		}
	}
}
