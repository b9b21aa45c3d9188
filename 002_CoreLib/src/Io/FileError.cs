/*
 * Tells how a file read ended: success, file not found, or any other failure.
 */
namespace CoreLib.Io
{
    public enum FileError
    {
        Success,
        FileNotFound,
        UnknownError
    }
}
