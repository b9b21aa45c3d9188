/*
 * Try accepts a WPF Window and returns without acting on it.
 */
using System.Windows;

namespace CoreLib.Interop.Vista {
	public static class WpfWindows {
		public static void Try(Window w) {
		}
	}
}
