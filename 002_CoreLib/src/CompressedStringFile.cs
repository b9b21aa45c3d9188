/*
 * Declares an empty public class that has no members and no behavior.
 */
using CoreLib.Io;

namespace CoreLib
{
    public class CompressedStringFile
    {
    }
}
