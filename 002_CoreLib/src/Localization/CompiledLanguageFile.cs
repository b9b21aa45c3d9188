/*
 * Loads a language table from localization\compiled. plus the given extension, and throws if that
 * file does not exist. The first string read is parsed as the dictionary's capacity. After that,
 * strings alternate as key and value until the reader returns null.
 */
namespace CoreLib.Localization
{
    using Io;
    using System;
    using System.Collections.Generic;

    public class CompiledLanguageFile
    {
        private const string BasePath = "localization\\compiled.";

        private Dictionary<string, string> defs;

        private string FilePath;

        public CompiledLanguageFile(string LanguageExtension)
        {
            FilePath = BasePath + LanguageExtension;

            if (!File.Exists(FilePath))
            {
                throw new Exception("file not found: " + FilePath);
            }

            var reader = new StringReader(FilePath);

            defs = new Dictionary<string, string>(int.Parse(reader.ReadNextString()));

            string key = null;

            bool isKeyComing = true;

            // A key with no following value is dropped when the reader ends. A repeated key makes
            // Dictionary.Add throw ArgumentException, and a non-numeric first string makes
            // int.Parse throw.
            while (true)
            {
                if (isKeyComing)
                {
                    if ((key = reader.ReadNextString()) == null)
                    {
                        return;
                    }
                }
                else
                {
                    string value = reader.ReadNextString();

                    if (value == null)
                    {
                        return;
                    }

                    defs.Add(key, value);
                }

                isKeyComing = !isKeyComing;
            }
        }
    }
}
