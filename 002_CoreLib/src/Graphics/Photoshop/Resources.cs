/*
 * Reads a length-prefixed list of resources and offers lookups over it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
    public sealed class Resources : IEnumerable<Resource>
    {
        List<Resource> resources = new List<Resource>();

        public Resources(ByteReader stream)
        {
            // The 32-bit length counts the bytes after itself. Zero means an empty list; otherwise
            // the length is turned into an absolute end position, and resources are read until the
            // reader reaches or passes that position. This relies on MakeResource advancing the
            // reader each time.
            var length = stream.ReadInt32BigEndian();
            if (length == 0) return;
            length += stream.Position;
            while (stream.Position < length) {
                resources.Add(Resource.MakeResource(stream));
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return resources.GetEnumerator();
        }


        public IEnumerator<Resource> GetEnumerator()
        {
            return resources.GetEnumerator();
        }
        /// <summary>
        /// All lookups scan in read order and return the first match or null; the type match is
        /// exact, so a subclass does not match.
        /// </summary>
        public Resource this[Type resource] {
            get {
                foreach (var item in resources) {
                    if (item.GetType() == resource) return item;
                }
                return null;
            }
        }

        /// <summary>
        /// Matches on ToString, so GroupLayerInformation is found by "Group layer information".
        /// </summary>
        public Resource this[string resourceName] {
            get {
                foreach (var item in resources) {
                    if (item.ToString() == resourceName) return item;
                }
                return null;
            }
        }

        public Resource this[int resourceId] {
            get {
                foreach (var item in resources) {
                    if (item.Id == resourceId) return item;
                }
                return null;
            }
        }

        public T GetResource<T>() where T : Resource
        {
            foreach (var item in resources) {
                if (item.GetType() == typeof(T)) return (T)item;
            }
            return null;
        }
    }
}
