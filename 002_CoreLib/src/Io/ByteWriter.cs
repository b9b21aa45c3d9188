/*
 * Builds a byte sequence in a growable in-memory list and writes it to the file only on Commit,
 * which Dispose and the finalizer call. The Write methods append values in little- or big-endian
 * order, mirroring ByteReader's layouts. SetByte and SetInt32 patch bytes already written, for
 * example to back-fill a length. Once Dispose(true) nulls the list, further disposal does nothing.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

namespace CoreLib.Io
{
	/// <summary>
	/// Writes values to a file, supports small and big endian. Buffers the result and saves it upon close. 
	/// </summary>
	[Obsolete("This may have errors!")]
	public class ByteWriter : IEnumerable<byte>, IDisposable
	{
		private string path;
		/// <summary>
		/// Null after Dispose(true); that null is the signal that the bytes were already committed.
		/// </summary>
		private List<byte> data;

		public int Length => data.Count;

		/// <summary>
		/// Reads or replaces the last byte written; throws while nothing has been written.
		/// </summary>
		public byte Current
		{
			get => data[data.Count - 1];
			set => data[data.Count - 1] = value;
		}

		public ByteWriter(string path, int estimatedSize)
		{
			this.path = path;
			data = new List<byte>(estimatedSize);
		}

		public ByteWriter(string path) : this(path, 1000)
		{
		}

		public void SetByte(int position, byte value)
		{
			data[position] = value;
		}

		/// <summary>
		/// Overwrites four existing bytes in little-endian order without growing the list, so
		/// position + 3 must be below Length.
		/// </summary>
		public void SetInt32(int position, int value)
		{
			data[position] = (byte) (value >> 0 & 0xFF);
			data[position + 1] = (byte) (value >> 8 & 0xFF);
			data[position + 2] = (byte) (value >> 16 & 0xFF);
			data[position + 3] = (byte) (value >> 24 & 0xFF);
		}

		[DebuggerHidden]
		public void WriteBool(bool b)
		{
			data.Add(b ? (byte) 1 : (byte) 0);
		}

		[DebuggerHidden]
		public void WriteByte()
		{
			data.Add(0);
		}

		[DebuggerHidden]
		public void WriteByte(byte b)
		{
			data.Add(b);
		}

		[DebuggerHidden]
		[CLSCompliant(false)]
		public void WriteSbyte(sbyte b)
		{
			data.Add((byte) b);
		}

		[DebuggerHidden]
		public void WriteBool(params bool[] b)
		{
			foreach (var t in b)
			{
				data.Add(t ? (byte) 1 : (byte) 0);
			}
		}

		[DebuggerHidden]
		public void WriteBytes(params byte[] buffer)
		{
			foreach (var t in buffer)
			{
				data.Add(t);
			}
		}

		[DebuggerHidden]
		public void WriteInt16(short s)
		{
			// Low byte first: 0x1234 is stored as 34 12.
			data.Add((byte) (s >> 0 & 0xFF));
			data.Add((byte) (s >> 8 & 0xFF));
		}

		[DebuggerHidden()]
		public void WriteInt16BigEndian(short s)
		{
			data.Add((byte) (s >> 8 & 0xFF));
			data.Add((byte) (s >> 0 & 0xFF));
		}

		[DebuggerHidden()] [CLSCompliant(false)]
		public void WriteUInt16(ushort s)
		{
			data.Add((byte) (s >> 0 & 0xFF));
			data.Add((byte) (s >> 8 & 0xFF));
		}

		[DebuggerHidden]
		[CLSCompliant(false)]
		public void WriteUInt16BigEndian(ushort s)
		{
			data.Add((byte) (s >> 8 & 0xFF));
			data.Add((byte) (s >> 0 & 0xFF));
		}

		[DebuggerHidden]
		public void WriteInt32(int i)
		{
			data.Add((byte) (i >> 0 & 0xFF));
			data.Add((byte) (i >> 8 & 0xFF));
			data.Add((byte) (i >> 16 & 0xFF));
			data.Add((byte) (i >> 24 & 0xFF));
		}

		[DebuggerHidden()]
		public void WriteInt32BigEndian(int i)
		{
			data.Add((byte) (i >> 24 & 0xFF));
			data.Add((byte) (i >> 16 & 0xFF));
			data.Add((byte) (i >> 8 & 0xFF));
			data.Add((byte) (i >> 0 & 0xFF));
		}

		[DebuggerHidden]
		public void WriteAsPascalString(string s)
		{
			// The length goes in one byte ahead of the chars, as ReadPascalString expects.
			data.Add((byte) s.Length);
			WriteAsFixedLengthPascalString(s);
		}

		[DebuggerHidden]
		public void WriteAsPaddedPascalString(string s, int pad)
		{
			WriteAsPascalString(s);
			// Pads the length byte and the chars to a multiple of pad, matching
			// ByteReader.ReadPaddedPascalString: "ab" with pad 4 adds 1.
			Pad((pad - (s.Length + 1) % pad) % pad);
		}

		[DebuggerHidden]
		public void WriteAsFixedLengthPascalString(string s)
		{
			foreach (char c in s)
			{
				// Each char becomes exactly one byte.
				data.Add(c.ToByte());
			}
		}

		[DebuggerHidden]
		public void WriteString(string value)
		{
			// Writes the length as a big-endian Int32, then each char as two bytes, high byte
			// first, as ByteReader.ReadString reads them.
			WriteInt32BigEndian(value.Length);
			foreach (char chr in value)
			{
				WriteInt16BigEndian((short) chr);
			}
		}

		[DebuggerHidden]
		public void Pad(int length)
		{
			for (int i = 0; i < length; i++)
			{
				data.Add(0);
			}
		}
		
		[DebuggerHidden]
		public void Write(IStreamable data)
		{
			data.Write((BinaryStream) this);
		}
		
		public void Write<T>(IEnumerable<T> items) where T : IStreamable
		{
			foreach (T item in items)
				Write(item);
		}
		
		[DebuggerHidden]
		public void Commit()
		{
			// FileMode.Create replaces any existing file, so every Commit rewrites the whole
			// buffer from the start.
			using (FileStream stream = new FileStream(path, FileMode.Create))
			{
				foreach (var b in data)
					stream.WriteByte(b);
			}
		}

		[DebuggerHidden]
		public void Close()
		{
			Dispose(true);
		}

		[DebuggerHidden]
		public virtual void Dispose(bool disposing)
		{
			// Guards against a second commit after an earlier Dispose(true).
			if (data == null)
				return;
			// Commit also runs from the finalizer, where disposing is false, so unclosed writers
			// still save.
			Commit();
			if (disposing)
			{
				path = null;
				data = null;
			}
		}

		[DebuggerHidden]
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		[DebuggerHidden]
		~ByteWriter()
		{
			Dispose(false);
		}

		public void Filler(int bytes)
		{
			// Appends zero bytes exactly as Pad does.
			for (int i = 0; i < bytes; i++) data.Add(0);
		}

		[DebuggerHidden]
		public IEnumerator<byte> GetEnumerator()
		{
			return data.GetEnumerator();
		}

		[DebuggerHidden]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
