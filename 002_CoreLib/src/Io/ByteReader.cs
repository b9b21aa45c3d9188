/*
 * Reads little- and big-endian integers, bools and several string encodings from a file or stream.
 * It works in one of two modes. In streaming mode, each primitive read pulls its bytes through
 * FillBuffer into a small scratch buffer. After LoadIntoMemory, the whole stream sits in a byte
 * array, the stream is closed, and a private cursor replaces the stream's position. Every
 * primitive read, Position and Length branch on loadedIntoMemory. The composite readers (strings,
 * bools, skips) build on those primitives, so they work the same in either mode.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace CoreLib.Io
{
	/// <summary>
	/// Very high performance big/small endian reader.
	/// </summary>
	public class ByteReader : IDisposable
	{
		/// <summary>
		/// Set to null once LoadIntoMemory has copied the data, or by Dispose(true), so stream-mode
		/// paths cannot be used after that.
		/// </summary>
		private Stream stream;

		/// <summary>
		/// Scratch space for stream-mode reads; its size of 16 is the upper bound that FillBuffer
		/// checks.
		/// </summary>
		private byte[] buffer = new byte[16];
		private byte[] data;

		private bool loadedIntoMemory = false;
		/// <summary>
		/// Read cursor into data, meaningful only while loadedIntoMemory is true.
		/// </summary>
		private int position;

		[DebuggerHidden]
		private void FillBuffer(int numBytes)
		{
			// Counts outside 1..16 are rejected because the scratch buffer holds only 16 bytes.
			if (numBytes < 1 || numBytes > 16)
				throw new Exception();

			ReadFully(buffer, numBytes);
		}

		/// <summary>
		/// Reads count bytes from the stream, in as many reads as it takes; throws at its end.
		/// </summary>
		[DebuggerHidden]
		private void ReadFully(byte[] target, int count)
		{
			int read = 0, n;
			// Stream.Read may return fewer bytes than requested, so the loop keeps asking until
			// count bytes arrive or Read returns 0 at end of stream.
			while (read < count && (n = stream.Read(target, read, count - read)) > 0)
				read += n;
			if (read < count)
				throw new EndOfStreamException();
		}

		public bool LoadedIntoMemory
		{
			[DebuggerHidden]
			get => loadedIntoMemory;
		}
		
		/// <summary>
		/// Loads the buffer into memory, so that it will be much faster to read from. 
		/// </summary>
		[DebuggerHidden]
		public void LoadIntoMemory()
		{
			if (loadedIntoMemory) return;
			loadedIntoMemory = true;
			int length = (int) stream.Length;
			data = new byte[length];
			// The stream is read from offset 0 to fill the whole array, then the old position
			// becomes the in-memory cursor, so reading resumes where it was.
			int oldPos = (int) stream.Position;
			stream.Position = 0;
			ReadFully(data, length);
			position = oldPos;

			// The stream is closed even when it was passed in by the caller; from here on the
			// reader depends only on data.
			stream.Close();
			stream = null;
		}

		public int Position
		{
			[DebuggerHidden]
			get
			{
				if (loadedIntoMemory)
					return position;
				return (int) stream.Position;
			}
			[DebuggerHidden]
			set
			{
				if (loadedIntoMemory)
					position = value;
				else
					stream.Position = value;
			}
		}

		/// <summary>
		/// Returns the total available data in the stream/buffer. 
		/// </summary>
		public int Length
		{
			[DebuggerHidden]
			get
			{
				if (loadedIntoMemory)
				{
					return data.Length;
				}
				return (int) stream.Length;
			}
		}

		/// <summary>
		/// Instantiates a buffered read.
		/// </summary>
		[DebuggerHidden]
		public ByteReader(string path, bool loadAll)
		{
			stream = new FileStream(path, FileMode.Open, FileAccess.Read);
			if (loadAll)
				LoadIntoMemory();
		}

		[DebuggerHidden]
		public ByteReader(string path)
		{
			stream = new FileStream(path, FileMode.Open, FileAccess.Read);
		}

		[DebuggerHidden]
		public ByteReader(Stream source)
		{
			if (!source.CanRead)
				throw new ArgumentException("source cannot read.");
			stream = source;
		}

		[DebuggerHidden]
		public string ReadString()
		{
			StringBuilder str = new StringBuilder();
			// Layout is a big-endian Int32 char count, then two big-endian bytes per char,
			// matching ByteWriter.WriteString; bytes 00 00 00 01 00 41 give "A".
			int len = ReadInt32BigEndian();
			for (int i = 0; i < len; i++)
			{
				str.Append((char) ReadInt16BigEndian());
			}

			return str.ToString();
		}

		/// <summary>
		/// Just increments the stream's current pointer by one byte. 
		/// </summary>
		[DebuggerHidden]
		public void SkipByte()
		{
			// Goes through the Position setter, so it moves the in-memory cursor or the stream as
			// the mode requires.
			Position += 1;
		}

		/// <summary>
		/// Just increments the stream's current pointer by two bytes. 
		/// </summary>
		[DebuggerHidden]
		public void SkipTwoBytes()
		{
			Position += 2;
		}

		/// <summary>
		/// Just increments the stream's current pointer by four bytes. 
		/// </summary>
		[DebuggerHidden]
		public void SkipFourBytes()
		{
			Position += 4;
		}

		[DebuggerHidden]
		public bool ReadBool()
		{
			return ReadByte() != 0;
		}

		[DebuggerHidden]
		public bool ReadInt16Bool()
		{
			return ReadInt16() != 0;
		}

		[DebuggerHidden]
		public byte ReadByte()
		{
			if (loadedIntoMemory)
			{
				// In memory mode, reading past the end surfaces as IndexOutOfRangeException rather
				// than EndOfStreamException.
				return data[position++];
			}
			FillBuffer(1);
			return buffer[0];
		}

		[DebuggerHidden, CLSCompliant(false)]
		public sbyte ReadSbyte()
		{
			if (loadedIntoMemory)
			{
				return (sbyte) data[position++];
			}
			FillBuffer(1);
			return (sbyte) buffer[0];
		}

		[DebuggerHidden]
		public byte[] ReadBytes(int count)
		{
			byte[] b = new byte[count];
			if (loadedIntoMemory)
			{
				Array.Copy(data, position, b, 0, count);
				position += count;
			}
			else
			{
				ReadFully(b, count);
			}

			return b;
		}

		[DebuggerHidden]
		public short ReadInt16()
		{
			if (loadedIntoMemory)
			{
				// Little-endian: the first byte is the low byte, so bytes 34 12 give 0x1234.
				short s = (short) (data[position] | (data[position + 1] << 8));
				position += 2;
				return s;
			}
			FillBuffer(2);
			return (short) (buffer[0] | (buffer[1] << 8));
		}

		[DebuggerHidden()] [CLSCompliant(false)]
		public ushort ReadUInt16()
		{
			if (loadedIntoMemory)
			{
				ushort s = (ushort) (data[position] | (data[position + 1] << 8));
				position += 2;
				return s;
			}
			FillBuffer(2);
			return (ushort) (buffer[0] | (buffer[1] << 8));
		}

		[DebuggerHidden()]
		public short ReadInt16BigEndian()
		{
			if (loadedIntoMemory)
			{
				// Big-endian: the first byte is the high byte, so bytes 12 34 give 0x1234.
				short s = (short) ((data[position] << 8) | data[position + 1]);
				position += 2;
				return s;
			}
			FillBuffer(2);
			return (short) ((buffer[0] << 8) | buffer[1]);
		}

		[DebuggerHidden()]
		public int ReadInt32()
		{
			if (loadedIntoMemory)
			{
				int i = (data[position] | (data[position + 1] << 8) | (data[position + 2] << 16) |
				         (data[position + 3] << 24));
				position += 4;
				return i;
			}
			FillBuffer(4);
			return (buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24));
		}

		[DebuggerHidden]
		public int ReadInt32BigEndian()
		{
			if (loadedIntoMemory)
			{
				int i = ((data[position] << 24) | (data[position + 1] << 16) |
				         (data[position + 2] << 8) | data[position + 3]);
				position += 4;
				return i;
			}
			FillBuffer(4);
			return ((buffer[0] << 24) | (buffer[1] << 16) | (buffer[2] << 8) | buffer[3]);
		}

		[DebuggerHidden()]
		public long ReadInt64()
		{
			if (loadedIntoMemory)
			{
				// The low half is cast to uint before widening so it is not sign-extended;
				// otherwise a low word of 0xFFFFFFFF would become -1 and overwrite the high 32
				// bits in the OR.
				long i = (uint) (data[position] | (data[position + 1] << 8) | (data[position + 2] << 16) |
				          (data[position + 3] << 24)) |
				         ((long) (data[position + 4] | (data[position + 5] << 8) |
				                  (data[position + 6] << 16) | (data[position + 7] << 24)) << 32);
				position += 8;
				return i;
			}
			FillBuffer(8);
			return (uint) (buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24)) |
			       (((long) (buffer[4] | (buffer[5] << 8) | (buffer[6] << 16) | buffer[7] << 24)) << 32);
		}

		[DebuggerHidden]
		public long ReadInt64BigEndian()
		{
			if (loadedIntoMemory)
			{
				// The high word comes first here; the second word is widened through uint for the
				// same sign-extension reason as in ReadInt64.
				long i = ((long) ((data[position] << 24) | (data[position + 1] << 16) | (data[position + 2] << 8) |
				          data[position + 3]) << 32) |
				         (uint) (data[position + 4] << 24 | (data[position + 5] << 16) |
				                  (data[position + 6] << 8) | data[position + 7]);
				position += 8;
				return i;
			}
			FillBuffer(8);
			return ((long) ((buffer[0] << 24) | (buffer[1] << 16) | (buffer[2] << 8) | buffer[3]) << 32) |
			       (uint) (buffer[4] << 24 | (buffer[5] << 16) | (buffer[6] << 8) | buffer[7]);
		}

		[DebuggerHidden]
		public string ReadPascalString()
		{
			// The single length byte limits these strings to 0..255 source bytes.
			int length = ReadByte();
			return ReadPascalString(length);
		}

		[DebuggerHidden]
		public string ReadPaddedPascalString(int pad)
		{
			int length = ReadByte();
			string s = ReadPascalString(length);
			// Skips the pad that brings the length byte and the chars to a multiple of pad,
			// mirroring ByteWriter.WriteAsPaddedPascalString: length 2 with pad 4 skips 1.
			Position += (pad - (length + 1) % pad) % pad;
			return s;
		}

		[DebuggerHidden]
		public string ReadPascalString(int length)
		{
			var bytes = ReadBytes(length);
			StringBuilder s = new StringBuilder(length);
			foreach (var b in bytes)
			{
				s.Append(b.ToChar());
			}

			var lenb = s.Length;
			// Inserts '\r' before each '\n'. i++ steps past the inserted char so the same '\n' is
			// not seen again, and lenb grows to cover the longer text. "a\nb" becomes "a\r\nb".
			for (int i = 0; i < lenb; i++)
			{
				if (s[i] == '\n')
				{
					s.Insert(i++, '\r');
					lenb++;
				}
			}

			return s.ToString();
		}

		[DebuggerHidden]
		public string ReadNullTerminatedPascalString()
		{
			StringBuilder sb = new StringBuilder();
			// Reads single bytes until a zero byte is found; the zero byte is consumed but not
			// appended.
			while (true)
			{
				char chr = ReadByte().ToChar();
				if (chr == 0)
					return sb.ToString();
				sb.Append(chr);
			}
		}

		[DebuggerHidden]
		public void Close()
		{
			Dispose(true);
		}

		[DebuggerHidden]
		public void Dispose(bool disposing)
		{
			if (stream != null)
				stream.Dispose();
			// Only an explicit Dispose or Close drops the arrays and the stream reference; the
			// finalizer path just disposes the stream.
			if (disposing)
			{
				data = null;
				buffer = null;
				stream = null;
			}
		}

		[DebuggerHidden]
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		[DebuggerHidden]
		~ByteReader()
		{
			Dispose(false);
		}
	}
}
