using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MapMaker.Tests
{
    /// <summary>The editor's jobs, each done from its windows as a user does it.</summary>
    public class EditorTests
    {
        static Point[] Positions(Layer l, int x, int y) => l.celCells[x, y].tilTiles.Select(t => t.poiPosition).ToArray();

        [Fact]
        public void StartsWithItsChipWindowAndDrawsAStampOfThePickedChips()
        {
            using (var ed = new Editor(Editor.MakeSheet()))
            {
                Assert.True(ed.Ui(() => ed.Chips.Visible && ed.Chips.tbcTabs.TabCount == 1));
                Assert.Equal(Editor.ChipColor(2, 1), ed.Screen(ed.Palette, Editor.Cell(2, 1)));
                ed.Pick(1, 1, 2, 3);
                ed.Drag(ed.Main.picMapMain, MouseButtons.Left, Editor.Cell(4, 5));
                var layer = ed.Main.mapMap.lyrLayers[0];
                Assert.Same(layer, ed.Main.lyrActive);
                Assert.Equal(new[] { new Point(1, 1) }, Positions(layer, 4, 5));
                Assert.Equal(new[] { new Point(2, 3) }, Positions(layer, 5, 7));
                Assert.Equal(6, Enumerable.Range(0, 25).Sum(x => Enumerable.Range(0, 25).Sum(y => layer.celCells[x, y].tilTiles.Count)));
                Assert.Same(ed.Palette.mciImg, layer.celCells[4, 5].tilTiles[0].mciMapChipsImg);
            }
        }
    }
}
