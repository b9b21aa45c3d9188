/*
 * Settings come from settings.txt in the folder Isolated.Run is given: on a first run the defaults
 * are written there, and an edited file is read back on the next run, with the smallest lightmap
 * size derived from the first one.
 */
using System;
using System.IO;
using Xunit;

namespace MapUtility.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void WritesDefaultsOnFirstRunAndReadsThemBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "maputility-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Isolated.Run(dir, () =>
            {
                Assert.Equal(936, Settings.Lm1Width);
                Assert.Equal(360, Settings.Lm1Height);
                Assert.True(Settings.HasFourLightmaps);
                Assert.True(Settings.LmOffsetsAreFourBytes);
                Assert.True(Settings.IdsAreNewWay);
                // With four lightmaps the smallest is the first divided by 8: 936 / 8 = 117 and
                // 360 / 8 = 45.
                Assert.Equal(117, Settings.SmallestLmWidth);
                Assert.Equal(45, Settings.SmallestLmHeight);
                Assert.Equal("", Settings.GamePath);
            });
            string file = Path.Combine(dir, "settings.txt");
            Assert.Equal(new[] { "Lightmap1Width=936", "Lightmap1Height=360", "NumLightmaps=4", "LightmapOffsetWidth=4", "IdsAreNewWay=true", "GamePath=" },
                File.ReadAllLines(file));

            File.WriteAllText(file, File.ReadAllText(file).Replace("=936", "=100").Replace("NumLightmaps=4", "NumLightmaps=3"));
            Isolated.Run(dir, () =>
            {
                Assert.Equal(100, Settings.Lm1Width);
                Assert.False(Settings.HasFourLightmaps);
                // With three it is divided by 4: 100 / 4 = 25, and the untouched height gives 360
                // / 4 = 90.
                Assert.Equal(25, Settings.SmallestLmWidth);
                Assert.Equal(90, Settings.SmallestLmHeight);
                Assert.True(Settings.IdsAreNewWay);
            });
        }
    }
}
