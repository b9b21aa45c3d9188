// Plain stand-in for BepInEx's chainloader, written for this project with only the member the
// Map Maker mod reads. Not BepInEx itself.
using System.Collections.Generic;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>
        /// The loaded plugins by GUID. A plugin lists itself when it is made; a host or a test may
        /// add entries (such as ModNet or ModsMenu) or set a new dictionary.
        /// </summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; set; } = new Dictionary<string, PluginInfo>();
    }
}
