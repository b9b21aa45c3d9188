/*
 * Parses semicolon-separated text into a list of T, reading each field as text, integer or float
 * according to the column types that T declares. Every call works on static fields shared by all
 * calls for the same T, so one GetData call must finish before another starts. GetData loads the
 * text and lets a probe T receive the first or second line through GetLine. It can then skip one
 * header line, and it fills one new T per row, column by column. A field ends at ';' or '\r', and
 * after '\r' the next character is skipped as the newline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CoreLib.Io
{
    public static unsafe class CsvInterpreter<T> where T : IDataSetter, new()
    {
        private const char separator = ';';
        private const char newLine = '\r';

        /// <summary>
        /// Holds the loaded text; position is the read index into it and length is its size. These
        /// fields are static, so GetLine, Skip and the readers only see the text loaded by the
        /// latest GetData call.
        /// </summary>
        private static string initData;
        private static int position;
        private static T current;
        private static char c;
        private static int length;

        /// <summary>
        /// One buffer is shared by GetLine, the string fields and ReadString. Each of them clears
        /// it before use and takes its result with ToString before the next clear.
        /// </summary>
        private static StringBuilder sb = new StringBuilder(50);

        public static List<T> GetData(string path)
        {
            // File here resolves to a type with TryReadAllText, not System.IO.File's static
            // methods. A file that cannot be read throws, as nothing is left to parse.
            if (File.TryReadAllText(path, out initData) != FileError.Success)
                throw new Exception("error: " + path);
            // The position restarts at 0 because the static fields keep the state left by the
            // previous call.
            position = 0;

            List<T> list = new List<T>();
            length = initData.Length;
            // This T only receives the demanded lines. It is replaced before the first row is read
            // and is not in the returned list.
            T current = new T();

            // GetLine does not move the position, so these demands consume nothing; only
            // SkipHeader advances, and by exactly one line.
            if ((current.Demands & InformationDemands.FirstLine) != 0)
                current.SendDemands(GetLine(0), InformationDemands.FirstLine);

            if ((current.Demands & InformationDemands.SecondLine) != 0)
                current.SendDemands(GetLine(1), InformationDemands.SecondLine);

            if (current.SkipHeader) SkipLine();

            #region .below code is unsafe.

            fixed (char*
                p = initData)
                while (position < length)
                {
                    // Each pass adds a new T before reading, so any text that is left, even a
                    // blank line, becomes a row. Line ends are not checked: a field ends only at
                    // ';' or '\r', so a short row takes its remaining columns from the next line.
                    current = new T();
                    list.Add(current);

                    // NumColumns is read from each new row's T, and every column index below it
                    // needs an entry in DataTypes.
                    for (int i = 0; i < current.NumColumns; i++)
                    {
                        // DataTypes[i] chooses the reader. A type not handled here reads nothing,
                        // and SetValue is not called for that column.
                        switch (current.DataTypes[i])
                        {
                            #region sub codes
                            case DataType.Skip:
                                Skip(p);
                                break;
                            case DataType.String:
                                sb.Clear();
                                while (position < length)
                                {
                                    switch (p[position++])
                                    {
                                        case ';':
                                            goto SString;
                                        // Only '\r' ends a line: the character after it is skipped
                                        // as the '\n', while a lone '\n' is kept in the text.
                                        case '\r':
                                            position++;
                                            goto SString;
                                        default:
                                            sb.Append(p[position - 1]);
                                            break;
                                    }
                                }
                            SString:
                                current.SetValue(i, sb.ToString());
                                break;
                            case DataType.Int:
                                // Digits accumulate left to right, so "407" gives 0, then 4, 40
                                // and 407. Characters with no case, such as spaces, are ignored,
                                // and a value past the int range wraps.
                                int num = 0;
                                int sign = 1;
                                while (position < length)
                                {
                                    switch (p[position++])
                                    {
                                        case '0':
                                            num *= 10;
                                            break;
                                        case '1':
                                            num = num * 10 + 1;
                                            break;
                                        case '2':
                                            num = num * 10 + 2;
                                            break;
                                        case '3':
                                            num = num * 10 + 3;
                                            break;
                                        case '4':
                                            num = num * 10 + 4;
                                            break;
                                        case '5':
                                            num = num * 10 + 5;
                                            break;
                                        case '6':
                                            num = num * 10 + 6;
                                            break;
                                        case '7':
                                            num = num * 10 + 7;
                                            break;
                                        case '8':
                                            num = num * 10 + 8;
                                            break;
                                        case '9':
                                            num = num * 10 + 9;
                                            break;
                                        // A decimal point ends the number and skips the rest of
                                        // the field, so "12.9" yields 12.
                                        case '.':
                                            Skip(p);
                                            goto SInt;
                                        case ';':
                                            goto SInt;
                                        case '\r':
                                            position++;
                                            goto SInt;
                                        // A minus sign anywhere in the field makes the whole
                                        // number negative: "-12" and "1-2" both yield -12.
                                        case '-':
                                            sign = -1;
                                            break;

                                    }
                                }
                            SInt:
                                current.SetValue(i, sign * num);
                                break;
                            case DataType.Float:
                                current.SetValue(i, ReadFloat());
                                break;

                                #endregion
                        }
                    }
                }

            #endregion

            return list;
        }

        /// <summary>
        /// Returns line lineIndex (0-based) of the loaded text, without the '\n'. It scans from
        /// the start every call and does not move position. A '\r' before the '\n' stays in the
        /// result.
        /// </summary>
        public static string GetLine(int lineIndex)
        {
            char t;
            int i = 0;
            // Each pass skips past one '\n'. Asking for a line past the end returns an empty
            // string.
            for (int j = 0; j < lineIndex; j++)
            {
                while (i < length)
                {
                    t = initData[i++];
                    if (t == '\n')
                    {
                        break;
                    }
                }
            }

            sb.Clear();

            while (i < length)
            {
                t = initData[i++];
                if (t == '\n') return sb.ToString();
                sb.Append(t);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Moves the position past the current field without storing it, using the same ';' and
        /// '\r' endings as the readers.
        /// </summary>
        private static void Skip(char* p)
        {
            while (position < length)
            {
                switch (initData[position++])
                {
                    case ';':
                        return;
                    case '\r':
                        position++;
                        return;
                }
            }
        }

        /// <summary>
        /// Advances past the next '\n', so a header ending in "\r\n" is fully consumed; if there is
        /// no '\n', the rest of the text is skipped.
        /// </summary>
        private static void SkipLine()
        {
            fixed (char* p = initData)
                while (position < length)
                    if (p[position++] == '\n') return;
        }

        /// <summary>
        /// Reads one field as text, with the same endings as the string case in GetData.
        /// </summary>
        private static string ReadString(char* p)
        {
            sb.Clear();
            while (position < length)
            {
                switch (p[position++])
                {
                    case ';':
                        return sb.ToString();
                    case '\r':
                        position++;
                        return sb.ToString();
                    default:
                        sb.Append(p[position - 1]);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads one float field at the position. Digits before the point build the whole part, and
        /// each later digit is scaled by a growing divisor, so "3.25" gives 3 + 2 × 0.1 + 5 × 0.01.
        /// Extra points keep fraction mode, and characters without a case are ignored.
        /// </summary>
        private static float ReadFloat()
        {
            float num = 0f;
            float sign = 1f;
            bool beforePoint = true;
            int divisor = 10;
            fixed (char* p = initData)
                while (position < length)
                {
                    c = p[position++];
                    switch (c)
                    {
                        case '0':
                        case '1':
                        case '2':
                        case '3':
                        case '4':
                        case '5':
                        case '6':
                        case '7':
                        case '8':
                        case '9':
                            if (beforePoint)
                            {
                                num = num * 10f + toNum(ref c);
                            }
                            else
                            {
                                num += toNum(ref c) * (1f / divisor);
                                divisor *= 10;
                            }
                            break;
                        case '.':
                            beforePoint = false;
                            break;
                        case ';':
                            return sign * num;
                        case '\r':
                            position++;
                            return sign * num;
                        // As in Int, the sign makes the whole number negative.
                        case '-':
                            sign = -1f;
                            break;
                        case ':':
                        case '/':
                            break;
                    }
                }
            return sign * num;
        }

        /// <summary>
        /// Maps a digit character to its value and any other character to 0; c is only read, never
        /// changed.
        /// </summary>
        public static int toNum(ref char c)
        {
            switch (c)
            {
                case '0': return 0;
                case '1': return 1;
                case '2': return 2;
                case '3': return 3;
                case '4': return 4;
                case '5': return 5;
                case '6': return 6;
                case '7': return 7;
                case '8': return 8;
                case '9': return 9;
            }

            return 0;
        }
    }
}
