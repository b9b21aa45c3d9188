/*
 * Reads a Photoshop layer section from a big-endian ByteReader and exposes its layers by index or
 * name. Every layer record is read before SetRange runs on any layer.
 */
using System.Collections;
using System.Collections.Generic;

using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop {
	public sealed class Layers : IEnumerable<Layer>{
		private List<Layer> layers = new List<Layer>();
		public bool IsAbsoluteAlpha { get; private set; }
		public Layers(ByteReader stream) {
			int len = stream.ReadInt32BigEndian();
			// A zero length means there are no layers, and nothing else is read.
			if (len == 0)
				return;
			int endOfSection = stream.ReadInt32BigEndian();
			int endOfLayers = stream.Position;
			int counter = stream.ReadInt16BigEndian();
			// A negative count, such as -3, gives three layers and sets IsAbsoluteAlpha.
			if (counter < 0) {
				counter = -counter;
				IsAbsoluteAlpha = true;
			}
			for (int i = 0; i < counter; i++) {
				layers.Add(new Layer(stream));
			}
			foreach (Layer l in layers)
				l.SetRange(stream);
			// Skip padding.
			stream.Position += stream.ReadInt32BigEndian();
		}
		System.Collections.IEnumerator IEnumerable.GetEnumerator() {
			return layers.GetEnumerator();
		}
		public IEnumerator<Layer> GetEnumerator() {
			return layers.GetEnumerator();
		}
		public Layer this[int index] {
			get {
				return layers[index];
			}
		}
		/// <summary>
		/// Returns the first layer whose name matches, or null.
		/// </summary>
		public Layer this[string name] {
			get {
				foreach (Layer l in layers) {
					if (l.Name == name)
						return l;
				}
				return null;
			}
		}
	}
}
