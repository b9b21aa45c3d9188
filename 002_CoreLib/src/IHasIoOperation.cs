/*
 * Two small contracts: report a fixed data size, or write oneself to a BinaryStream.
 */
using CoreLib.Io;

namespace CoreLib
{
	public interface IDefinedSize
	{
		int DataSize { get; }
	}

	public interface IStreamable
	{
		void Write(BinaryStream stream);
	}
}
