/*
 * Adds a GetEnumerator extension that passes any IEnumerable to a new Enumerator; Needle must
 * derive from Haystack.
 */
using System.Collections;
using System.Collections.Generic;

namespace CoreLib.Collections {
	public static class ExtensionMethods {
		public static Enumerator<Haystack, Needle> GetEnumerator<Haystack,Needle>(this IEnumerable<Haystack> collection) where Needle:Haystack{
			return new Enumerator<Haystack,Needle> (collection);
		}
	}
}
