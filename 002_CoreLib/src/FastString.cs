/*
 * Mutates .NET strings in place through unsafe pointers instead of allocating new ones, so every
 * reference to a changed string sees the change. The trimming and replacing methods only shrink a
 * string, through SetLength, which rewrites the int stored just before the first character and
 * zeroes the freed tail. The case-changing loops stop at the first '\0', so they rely on that
 * zeroed terminator rather than on Length. NewString and NewClone supply separate buffers that can
 * be mutated without touching other strings.
 */
using System;
using System.Linq;

namespace CoreLib
{
    public static class FastString
    {
        /// <summary>
        /// Characters removed by the parameterless trim overloads; each candidate is tested with a
        /// linear Contains over this array.
        /// </summary>
        static char[] WhitespaceChars = new char[] { '\t', '\n', '\v', '\f', '\r', ' ', '\x0085', '\x00a0', '\u1680', '\u2000', '\u2001', '\u2002','\u2003', '\u2004', '\u2005', '\u2006', '\u2007', '\u2008', '\u2009', '\u200a', '\u200b', '\u2028', '\u2029', '\u3000', '\ufeff' };

        /// <summary>
        /// Reads the int two slots before the first character.
        /// </summary>
        public unsafe static int GetCapacity(this string s)
        {
            fixed (char* ptr = s)
            {
                int* p = (int*)ptr;
                return *(p - 2);
            }
        }

        public unsafe static int GetLength(this string s)
        {
            fixed (char* ptr = s)
            {
                int* p = (int*)ptr;
                // Masks off the top two bits of the stored int, so the result is between 0 and
                // 0x3FFFFFFF.
                int length = *(p - 1) & 0x3FFFFFFF;
                return length;
            }
        }

        /// <summary>
        /// Changes the string object itself, so every reference to it sees the new length. The
        /// string can only shrink: the characters from the new length to the old end are zeroed, so
        /// scanning loops stop there and the runtime's heap walk (Mono's) skips the freed tail.
        /// </summary>
        public unsafe static void SetLength(this string s, int length)
        {
            fixed (char* ptr = s)
            {
                int* p = (int*)ptr;
                // The new length must be between 0 and the current length, inclusive.
                if (length < 0 || length > *(p - 1))
                    throw new ArgumentOutOfRangeException("length");
                // For example, shrinking a 5-character string to 3 zeroes slots 3 and 4 before the
                // stored length becomes 3.
                for (int i = length; i < *(p - 1); i++)
                    ptr[i] = '\0';
                *(p - 1) = length;
                ptr[length] = '\0';
            }
        }

        public static string NewString(int capacity)
        {
            // The result's Length is capacity, but the case-changing loops stop at its first
            // character until something nonzero is written there.
            return new string('\0', capacity);
        }

        public unsafe static string SetChar(this string s, int index, char ch)
        {
            // Bounds follow the current Length, so after a shrink the zeroed tail can no longer be
            // written; the same instance is returned for chaining.
            if (index < 0 || index >= s.Length)
                throw new ArgumentOutOfRangeException("length");
            fixed (char* ptr = s)
            {
                ptr[index] = ch;
            }
            return s;
        }

        public unsafe static string ChangeToUpper(this string s)
        {
            fixed (char* ptr = s)
            {
                // Walks to the first '\0' rather than to Length, so an embedded '\0' ends the
                // conversion early; Char.ToUpper applies the current culture.
                for (char* p = ptr; *p != '\0'; p++)
                    *p = Char.ToUpper(*p);
            }

            return s;
        }

        public unsafe static string ChangeToLower(this string s)
        {
            fixed (char* ptr = s)
            {
                for (char* p = ptr; *p != '\0'; p++)
                    *p = Char.ToLower(*p);
            }

            return s;
        }

        public static string ChangeTrim(this string s)
        {
            return ChangeTrim(s, WhitespaceChars);
        }

        public static string ChangeTrim(this string s, params char[] trimChars)
        {
            // Trims the end first, so the start pass shifts only the characters that remain.
            return ChangeTrimStart(ChangeTrimEnd(s, trimChars), trimChars);
        }

        public static string ChangeTrimStart(this string s)
        {
            return ChangeTrimStart(s, WhitespaceChars);
        }

        public static string ChangeTrimStart(this string s, params char[] trimChars)
        {
            int length = s.Length;
            int startIndex;
            unsafe
            {
                fixed (char* ptr = s)
                {
                    // If the first kept character is at index 0 the string is returned untouched;
                    // if no character is kept, startIndex ends at length and the result is empty.
                    for (startIndex = 0; startIndex < length; startIndex++)
                    {
                        if (!trimChars.Contains(ptr[startIndex]))
                        {
                            if (startIndex == 0)
                                return s;
                            else break;
                        }
                    }

                    // Shifts the kept characters left over the trimmed prefix: for "  ab"
                    // startIndex is 2, 'a' and 'b' move to slots 0 and 1, and SetLength(2) then
                    // zeroes slots 2 and 3.
                    for (int i = 0; i < length - startIndex; i++)
                    {
                        ptr[i] = ptr[startIndex + i];
                    }

                    SetLength(s, length - startIndex);
                }
            }
            return s;
        }

        public static string ChangeTrimEnd(this string s)
        {
            return ChangeTrimEnd(s, WhitespaceChars);
        }

        public static string ChangeTrimEnd(this string s, params char[] trimChars)
        {
            int length = s.Length;

            unsafe
            {
                fixed (char* ptr = s)
                {
                    // Scans backwards, zeroing each trailing trim character, and stops at the
                    // first kept one; a string made only of trim characters ends with length 0.
                    for (int i = length - 1; i > -1; i--)
                    {
                        if (trimChars.Contains(ptr[i]))
                        {
                            length--;
                            ptr[i] = '\0';
                        }
                        else break;
                    }

                    SetLength(s, length);
                }
            }
            return s;
        }

        public static string ChangeReplace(this string s, char oldChar, char newChar)
        {
            unsafe
            {
                fixed (char* ptr = s)
                {
                    for (int i = 0; i < s.Length; i++)
                    {
                        if (ptr[i] == oldChar)
                        {
                            ptr[i] = newChar;
                        }
                    }
                }
            }
            return s;
        }

        public static string ReplaceWithNewString(this string s, string newStr)
        {
            // Only shrinking is possible, because SetLength rejects any length above the current
            // one.
            if (newStr.Length > s.Length)
                throw new ArgumentException("The new string cannot be longer than the old string");

            unsafe
            {
                fixed (char* ptr = s)
                {
                    // Shrinks first, zeroing the old tail, then copies newStr over the start: for
                    // "hello" and "hi", slots 2 to 4 are zeroed and 'h' and 'i' land in slots 0
                    // and 1.
                    SetLength(s, newStr.Length);

                    for (int i = 0; i < newStr.Length; i++)
                    {
                        ptr[i] = newStr[i];
                    }
                    ptr[newStr.Length] = '\0';
                }
            }
            return s;
        }

        public static string NewClone(this string s)
        {
            // Copies into a freshly allocated string of the current length, so in-place changes to
            // the copy leave s untouched.
            var newS = NewString(s.Length);

            unsafe
            {
                fixed (char* ptr = newS)
                {
                    for (int i = 0; i < s.Length; i++)
                    {
                        ptr[i] = s[i];
                    }
                }
            }

            return newS;
        }
    }
}
