/*
 * Wraps System.IO.File with two styles of call. The Try methods check that the path exists, catch
 * any exception, and report the outcome as a FileError, setting the out value to null on failure.
 * The plain methods let exceptions from System.IO propagate. Shorter overloads fill in UTF-8 and
 * an initial list capacity of 10, then delegate to the fullest form. ReadAndCleanLines builds on
 * TryReadAllLines to drop blank and comment lines.
 */
using System;
using System.Collections.Generic;

namespace CoreLib.Io
{
	public static class File
    {
        /// <summary>
        /// ThreadStatic gives every thread its own copy, so concurrent Try calls do not overwrite
        /// each other's stored result.
        /// </summary>
        [System.ThreadStatic]
        static FileError currentError;
        // --------------------- Reading

		public static FileError TryReadAllText(string path, out string text)
		{
			return TryReadAllText(path, System.Text.Encoding.UTF8, out text);
		}
		public static FileError TryReadAllText(string path, System.Text.Encoding encoding, out string text)
		{
			// A missing file returns FileNotFound without attempting the read.
			currentError = CheckPath(path);

            if (currentError != FileError.Success) { text = null; return currentError; }

			try { text = System.IO.File.ReadAllText(path, encoding); }
			catch { text = null; return FileError.UnknownError; }
            return FileError.Success;
		}

		public static string ReadAllText(string path)
		{
			return ReadAllText(path, System.Text.Encoding.UTF8);
		}
		public static string ReadAllText(string path, System.Text.Encoding encoding)
		{
            return System.IO.File.ReadAllText(path, encoding);
		}

		public static FileError TryReadAllLines(string path, out List<string> lines)
		{
            return TryReadAllLines(path, 10, System.Text.Encoding.UTF8, out lines);
		}
		public static FileError TryReadAllLines(string path, System.Text.Encoding encoding, out List<string> lines)
		{
            return TryReadAllLines(path, 10, encoding, out lines);
		}
        public static FileError TryReadAllLines(string path, int lineCountEstimate, out List<string> lines)
        {
            return TryReadAllLines(path, lineCountEstimate, System.Text.Encoding.UTF8, out lines);
        }
        public static FileError TryReadAllLines(string path, int lineCountEstimate, System.Text.Encoding encoding, out List<string> lines)
        {
            currentError = CheckPath(path);

            if (currentError != FileError.Success) { lines = null; return currentError; }

            try
            {
                // The estimate only sets the initial capacity; files with more lines are still
                // read in full.
                lines = new List<string>(lineCountEstimate);
                string s;
                // ReadLine splits on "\n", "\r" or "\r\n" and leaves the terminators out of each
                // line.
                using (System.IO.StreamReader reader = new System.IO.StreamReader(path, encoding))
                    while ((s = reader.ReadLine()) != null)
                        lines.Add(s);
                return FileError.Success;
            }
            catch { lines = null; return FileError.UnknownError; }
        }

		public static List<string> ReadAllLines(string path)
		{
            return ReadAllLines(path, 10, System.Text.Encoding.UTF8);
		}
		public static List<string> ReadAllLines(string path, System.Text.Encoding encoding)
		{
            return ReadAllLines(path, 10, encoding);
		}
        public static List<string> ReadAllLines(string path, int lineCountEstimate)
        {
            return ReadAllLines(path, lineCountEstimate, System.Text.Encoding.UTF8);
        }
        public static List<string> ReadAllLines(string path, int lineCountEstimate, System.Text.Encoding encoding)
        {
            // Unlike the Try form, a missing or unreadable file throws from the StreamReader
            // constructor.
            List<string> lines = new List<string>(lineCountEstimate);
            string s;
            using (System.IO.StreamReader reader = new System.IO.StreamReader(path, encoding))
                while ((s = reader.ReadLine()) != null)
                    lines.Add(s);
            return lines;
        }

        // --------------------- Writing

        public static void WriteAllText(string path, string contents)
		{
			System.IO.File.WriteAllText(path, contents);
		}

        public static bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }
        
		public static List<string> ReadAndCleanLines(string path) 
		{
			List<string> textLines; 
			// A file that cannot be read throws, naming it.
			if (TryReadAllLines(path, out textLines) != FileError.Success)
				throw new Exception("error: " + path);
			textLines.ForEach(s => FastString.ChangeTrim(s));

            // Decrementing i after RemoveAt rechecks the slot the next line has just moved into,
            // so for ["a", "", "", "b"] both empty lines are removed. Blank lines must go first so
            // the '#' test below can index position 0 of every remaining line.
            for (int i = 0; i < textLines.Count; i++)
                if (textLines[i].Length == 0)
                { textLines.RemoveAt(i); i--; }

            // remove lines that contain a comment char before anything else (except spaces)
            for (int i = 0; i < textLines.Count; i++)
                if (textLines[i][0] == '#')
                { textLines.RemoveAt(i); i--; }
			
			return textLines;
		}

        public static FileError CheckPath(string path)
		{
			// Only existence is checked; a file that exists but cannot be opened passes here and
			// shows up as UnknownError in the Try readers.
			if (!System.IO.File.Exists(path)) return FileError.FileNotFound;
			
			return FileError.Success;
		}
	}
}
