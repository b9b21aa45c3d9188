/*
 * Loads a whole file into memory at construction and throws with the path if the read fails.
 * ReadNextString then returns successive pieces split at NUL characters, and returns null once the
 * end is reached.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace CoreLib.Io
{
	public class StringReader
	{
		string data;
		StringBuilder sb = new StringBuilder(50);
		int Length;
		int buffer;
		string current;

		[ThreadStatic] static char c;
		public StringReader(string FilePath)
		{
			if ( File.TryReadAllText(FilePath, out data) != FileError.Success)
			{
				throw new Exception(FilePath);
			}
			Length = data.Length;
			sb.Clear();
		}
		/// <summary>
		/// Returns the next string will return null when reaching the end.
		/// </summary>
		/// <returns></returns>
		public string ReadNextString()
		{
			if (this.buffer >= Length) return null;
			sb.Clear();
			while (true)
			{
				if (buffer >= Length) break;
				// The NUL is consumed but not appended. For example, "ab\0c" yields "ab", then
				// "c", then null, and "\0ab" yields "" first.
				if ((c = data[buffer++]) == 0) break;
				sb.Append(c);
			}
			this.current = sb.ToString();
			return current;
		}
		public string CurrentString { get { return current; } }

		public void Close()
		{
			data = null;
			current = null;
		}
	}
}
