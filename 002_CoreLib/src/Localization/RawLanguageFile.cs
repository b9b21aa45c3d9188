using System;
using System.Collections.Generic;
using System.Text;

using CoreLib.Io;

namespace CoreLib.Localization
{
    public class RawLanguageFile
    {
        /// <summary>
        /// Parse state is per-thread static, so constructing two instances on the same thread at
        /// the same time, or re-entering, would corrupt it.
        /// </summary>
        [System.ThreadStatic] static string data;
        [System.ThreadStatic] static int length;
        [System.ThreadStatic] static int buffer;
        [System.ThreadStatic] static char c;
        StringBuilder sb = new StringBuilder(50);
        List<string> currentStrings = new List<string>(10);

        private List<string[]> defs = new List<string[]>();
        
        public RawLanguageFile(string FilePath)
        {
            // read all text
            if (File.TryReadAllText(FilePath, out data) != FileError.Success)
            {
                // A missing file and any read failure both raise the same generic exception.
                throw new Exception("error: " + FilePath);
            }

            // set valuse
            length = data.Length;
            buffer = 0;
            sb.Clear();

            // main loop
            while (true)
            {
                if (buffer >= length)
                {
                    // At end of input the text after the last '^' is the last line's last field.
                    if (currentStrings.Count != 0 || sb.Length != 0)
                    {
                        currentStrings.Add(sb.ToString());
                        defs.Add(currentStrings.ToArray());
                    }
                    
                    return;
                }

                c = data[buffer++];

                // if divider char is hit
                if (c == '\r')
                {
                    // Assumes "\r\n" line endings and skips the '\n'; a bare '\r' would swallow
                    // the following character.
                    buffer++;
                    // the text after the last '^' is the line's last field
                    currentStrings.Add(sb.ToString());
                    sb.Clear();
                    // add current string list
                    defs.Add(currentStrings.ToArray());
                    currentStrings.Clear();
                }

                // if sub-Div char is hit
                else if (c == '^')
                {
                    // add current string
                    currentStrings.Add( sb.ToString());
                    // prepare for next sub-string
                    sb.Clear();
                }

                // things besides div chars
                else sb.Append(c);
            }
        }

        public string GetSaveString()
        {
            const char argDiv = '^';
            StringBuilder sb = new StringBuilder(5000);

            foreach (string[] s in defs)
            {
                foreach (string ss in s)
                {
                    sb.Append(ss + argDiv);
                }
                // The last field ends with the line, not with a '^'.
                sb.Remove(sb.Length - 1, 1);
                sb.Append("\r\n");
            }

            return sb.ToString();
        }
    }
}
