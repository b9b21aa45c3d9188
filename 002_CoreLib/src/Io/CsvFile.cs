/*
 * Loads a whole text file, then splits it into cells on ';' and into rows on '\r'. Parsing state
 * (text, position, current row) lives in fields shared between the constructor loop and NextCell.
 * numColumns tracks the widest row seen so far and sizes each new row.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CoreLib.Io
{
	/// <summary>
	/// This is a quick and dirty CSV reader.
	/// </summary>
	public class CsvFile
	{
		/// <summary>
		/// Rows of cells.
		/// </summary>
		private List<List<string>> fields = new List<List<string>>(500);

		public CsvFile(string path)
		{
			if (File.TryReadAllText(path, out initData) != FileError.Success)
			{
				throw new Exception();
			}

			int len = initData.Length;
			current = new List<string>();
			fields.Add(current);
			while (position < len)
			{
				current.Add(NextCell());
			}
		}

		private StringBuilder sb = new StringBuilder(50);

		private string NextCell()
		{
			sb.Clear();
			while (position < initData.Length)
			{
				c = initData[position++];
				
				if (c == ';')
				{
					return sb.ToString();
				}
				if (c == '\r')
				{
					if (current.Count > numColumns)
						numColumns = current.Count;
					// Skips the character that follows '\r', assumed to be the '\n' of a CRLF line
					// end.
					position++;
					current = new List<string>(numColumns);
					fields.Add(current);
					return sb.ToString();
				}
				
				sb.Append(c);
			}

			return sb.ToString();
		}

		private string initData;
		private int position;
		private List<string> current;
		private char c;
		private int numColumns;
	}
}
