using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using CoreLib.Io;

namespace MapUtility
{
    /// <summary>
    /// Loads MapUtility settings from a file
    /// </summary>
    public static class Settings
    {
        ///////// SETTINGS KEYS ///////////

        /// <summary>
        /// Max Province number settings key
        /// </summary>
        const string MaxProvinceNumberKey = "MaxProvinceNumber";
        /// <summary>
        /// Game Path settings key
        /// </summary>
        const string GamePathKey = "GamePath";
        /// <summary>
        /// Width of the first lightmap settings key
        /// </summary>
        const string Lightmap1WidthKey = "Lightmap1Width";
        /// <summary>
        /// Height of the first lightmap settings key
        /// </summary>
        const string Lightmap1HeightKey = "Lightmap1Height";
        /// <summary>
        /// Number of lightmaps to use in minimap generation settings key
        /// </summary>
        const string NumLightmapsKey = "NumLightmaps";
        /// <summary>
        /// Byte width of offsets of lightmaps in the provinces.bmp header settings key
        /// </summary>
        const string LightmapOffsetWidthKey = "LightmapOffsetWidth";
        /// <summary>
        /// Are the ids the new format or old format?
        /// </summary>
        const string IdsAreNewWayKey = "IdsAreNewWay";

        /// <summary>
        /// Stores key value pairs for settings
        /// </summary>
        private static Dictionary<string, string> data = new Dictionary<string,string>();
        /// <summary>
        ///  Stores the max province number of the game
        /// </summary>
        private static int? maxProvNumber = null;
        /// <summary>
        /// Should four lightmaps be used in minimap generation?
        ///     (False means 3 lightmaps)
        /// </summary>
        public static readonly bool HasFourLightmaps;
        /// <summary>
        /// Is the width of the offsets in lightmaps in the file header of provinces.bmp four bytes?
        ///     (The alternative is three bytes)
        /// </summary>
        public static readonly bool LmOffsetsAreFourBytes;
        /// <summary>
        /// Are the ids stored in the new format from HoI 2?
        /// 
        /// Old format is used in Victoria earlier, CK and EU3
        /// </summary>
        public static readonly bool IdsAreNewWay;

        /// <summary>
        /// The width of the first lightmap in the game files
        /// </summary>
        public static readonly int Lm1Width;
        /// <summary>
        /// The height of the first lightmap in the game files
        /// </summary>
        public static readonly int Lm1Height;

        /// <summary>
        /// The width of the second lightmap in the game files
        /// </summary>
        public static readonly int Lm2Width;
        /// <summary>
        /// The height of the second lightmap in the game files
        /// </summary>
        public static readonly int Lm2Height;

        /// <summary>
        /// The width of the third lightmap in the game files
        /// </summary>
        public static readonly int Lm3Width;
        /// <summary>
        /// The height of the third lightmap in the game files
        /// </summary>
        public static readonly int Lm3Height;

        /// <summary>
        /// The width of the fourth lightmap in the game files
        /// </summary>
        public static readonly int Lm4Width;
        /// <summary>
        /// The height of the fourth lightmap in the game files
        /// </summary>
        public static readonly int Lm4Height;

        /// <summary>
        /// The width of the smallest lightmap being used to generate minimaps
        /// </summary>
        public static readonly int SmallestLmWidth;
        /// <summary>
        /// The Height of the smallest lightmap being used to generate minimaps
        /// </summary>
        public static readonly int SmallestLmHeight;

        /// <summary>
        /// Loads Settings
        /// </summary>
        static Settings()
        {
            // Settings load once, when the class is first used; every SetValue call below rewrites
            // the file.
            if(CoreLib.Io.File.Exists("settings.txt"))
            {
                List<string> lines = CoreLib.Io.File.ReadAndCleanLines("settings.txt");

                foreach(string line in lines)
                {
                    try
                    {
                        // Lines with no '=' or more than one are skipped, so a value can never
                        // contain '='.
                        string[] pieces = line.Split('=');

                        if(pieces.Length != 2)
                            continue;

                        // The results are discarded; this only trims if ChangeTrim edits the
                        // string in place.
                        CoreLib.FastString.ChangeTrim(pieces[0]);
                        CoreLib.FastString.ChangeTrim(pieces[1]);

                        // A repeated key throws and is swallowed by the catch, so the first
                        // occurrence wins.
                        data.Add(pieces[0], pieces[1]);
                    }
                    catch {}
                }

                if(!int.TryParse(GetValue(Lightmap1WidthKey), out Lm1Width))
                {
                    Lm1Width = 936;
                    SetValue(Lightmap1WidthKey, Lm1Width.ToString());
                }

                if(!int.TryParse(GetValue(Lightmap1HeightKey), out Lm1Height))
                {
                    Lm1Height = 360;
                    SetValue(Lightmap1HeightKey, Lm1Height.ToString());
                }

                int intValue;

                if(!int.TryParse(GetValue(NumLightmapsKey), out intValue))
                {
                    HasFourLightmaps = true;
                    SetValue(NumLightmapsKey, 4.ToString());
                }
                else
                {
                    // Any count other than 4 means three lightmaps.
                    HasFourLightmaps = (intValue == 4);
                }

                if(!int.TryParse(GetValue(LightmapOffsetWidthKey), out intValue))
                {
                    LmOffsetsAreFourBytes = true;
                    SetValue(LightmapOffsetWidthKey, 4.ToString());
                }
                else
                {
                    // Any width other than 4 means three-byte offsets.
                    LmOffsetsAreFourBytes = (intValue == 4);
                }

                string strValue = GetValue(IdsAreNewWayKey);

                // Only the exact text "false" selects the old id format; a missing or other value
                // means new format.
                if(strValue == "false")
                    IdsAreNewWay = false;
                else
                    IdsAreNewWay = true;
            }
            else
            {
                // Without a settings file the defaults are written out straight away, creating the
                // file.
                Lm1Width = 936;
                Lm1Height = 360;
                HasFourLightmaps = true;
                LmOffsetsAreFourBytes = true;
                IdsAreNewWay = true;

                SetValue(Lightmap1WidthKey, Lm1Width.ToString());
                SetValue(Lightmap1HeightKey, Lm1Height.ToString());
                SetValue(NumLightmapsKey, 4.ToString());
                SetValue(LightmapOffsetWidthKey, 4.ToString());
                SetValue(IdsAreNewWayKey, "true");
            }


            // Each further lightmap is half the previous size with integer division: 936 gives
            // 468, 234, 117 and 360 gives 180, 90, 45.
            Lm2Width = Lm1Width / 2;
            Lm3Width = Lm2Width / 2;
            Lm4Width = Lm3Width / 2;

            Lm2Height = Lm1Height / 2;
            Lm3Height = Lm2Height / 2;
            Lm4Height = Lm3Height / 2;

            // With three lightmaps the fourth size is still computed but not used as the smallest.
            SmallestLmHeight = HasFourLightmaps ? Lm4Height : Lm3Height;
            SmallestLmWidth = HasFourLightmaps ? Lm4Width : Lm3Width;
        }

        /// <summary>
        /// Gets a settings value.
        /// Returns empty string if the value isn't set.
        /// </summary>
        /// <param name="key">the value to get</param>
        /// <returns>a settings value</returns>
        public static string GetValue(string key)
        {
            string result;
            if(!data.TryGetValue(key, out result))
                return string.Empty;
            return result;
        }

        /// <summary>
        /// Assigns a value to a settings key.
        /// Key will be added if it doesn't exist.
        /// </summary>
        /// <param name="key">the key to assign a value to</param>
        /// <param name="value">the value to assign</param>
        public static void SetValue(string key, string value)
        {
            data[key] = value;
            Save();
        }

        /// <summary>
        /// Gets a settings value for key.
        /// </summary>
        /// <param name="key">key to get value from</param>
        /// <param name="value">value assigned to key (invalid if method returns false)</param>
        /// <returns>did the operation succeed or was the key not set?</returns>
        public static bool TryGetValue(string key, out string value)
        {
            if(!data.TryGetValue(key, out value))
                return false;
            return true;
        }

        /// <summary>
        /// Saves settings to settings.txt
        /// </summary>
        static void Save()
        {
            // Overwrites the whole file from the dictionary, so key order follows the dictionary,
            // not the original file.
            using(StreamWriter wr = new StreamWriter("settings.txt", false))
            {
                foreach(KeyValuePair<string, string> entry in data)
                {
                    wr.Write(entry.Key);
                    wr.Write('=');
                    wr.Write(entry.Value);
                    wr.WriteLine();
                }
            }
        }

        /// <summary>
        /// Gets max province number based off settings file.
        /// 
        /// If this method has already been called (and included an int number) it returns the same number as previous time.
        /// 
        /// If setting doesn't exist (or can't be read) a user prompt appears and the value is saved.
        /// </summary>
        /// <returns></returns>
        public static int QueryMaxProvinceNumber()
        {
            if(maxProvNumber != null)
                return maxProvNumber.Value;

            int maxNumber;
            // A stored value of zero or below is treated as unset and the user is asked again.
            if(!int.TryParse(GetValue(MaxProvinceNumberKey), out maxNumber) || maxNumber <= 0)
            {
                while(true)
                {
                    Console.WriteLine("What is the max province number?");
                    Console.WriteLine("(HoIDD 1.0-1.3a, HoIDDA 1.0-1.2: 2608)");
                    Console.WriteLine("(Victoria 1.0-?, VR 1.0-1.1: 2864)");
                    Console.WriteLine("(CK 1.0-?, CKDV 1.0-?: 1004");

                    // As with the stored value, zero or below is no valid answer.
                    if(int.TryParse(Console.ReadLine(), out maxNumber) && maxNumber > 0)
                        break;

                    Console.WriteLine("Invalid number, try again!");
                }

                maxProvNumber = maxNumber;
                SetValue(MaxProvinceNumberKey, maxNumber.ToString());
                return maxProvNumber.Value;
            }
            else
            {
                maxProvNumber = maxNumber;
            }

            return maxNumber;
        }

        /// <summary>
        /// Gets or sets path to the game folder via settings.
        /// </summary>
        public static string GamePath
        {
            get
            {
                string value;
                if(!Settings.TryGetValue(GamePathKey, out value))
                {
                    // A missing path is stored as empty so the key appears in the file for the
                    // user to fill in.
                    Settings.SetValue(GamePathKey, string.Empty);
                    return string.Empty;
                }
                else
                    return value;
            }
            set
            {
                Settings.SetValue(GamePathKey, value);
            }
        }
    }
}
