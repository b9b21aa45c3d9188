using System;
using Newtonsoft.Json;

namespace MapMaker
{
    /// <summary>
    /// One hex of a map in axial coordinates; remove takes the hex out of the room instead of
    /// adding or changing it.
    /// </summary>
    [Serializable]
    public class HexEntry
    {
        public int q;
        public int r;
        public float height;
        public string type;                      // JSON enum name, e.g. "Over"
        public string tile;                      // Tilesets/Defaults/<Terrain>/<Model>
        public bool remove;                      // remove this hex from the room.
        /// <summary>
        /// Matches the type name in any letter case, so a null type is never impassable.
        /// </summary>
        [JsonIgnore] public bool Impassable => string.Equals(type, "Impassable", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// One placed prop; dx and dz offset it within its hex, rot turns it in degrees.
    /// </summary>
    [Serializable]
    public class PropEntry
    {
        public string name;                      // Tilesets/Defaults/<Terrain>/Fixed/<name>
        public int q;
        public int r;
        public float rot;                        // degrees, about world up
        public float scale;
        public float dx;                         // where it stands inside the hex
        public float dz;
    }

    [Serializable]
    public class Spot
    {
        public int q;
        public int r;
    }
}
