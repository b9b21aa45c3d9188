using System.Drawing;
using Xunit;

namespace MapMaker.Tests
{
    /// <summary>The rules the editor's jobs rest on: chip rectangles, coordinates, flex quarters.</summary>
    public class RulesTests
    {
        public RulesTests() => Program.sysSystem = new SystemMain(32, 25, 25);

        [Fact]
        public void RectAngleSnapsItsCornersOutToWholeChips()
        {
            var r = new RectAngle(new Point(100, 70), new Point(40, 5));
            Assert.Equal(new Point(40, 5), r.poiLUCrd);
            Assert.Equal(new Point(1, 0), r.poiLUTile);
            Assert.Equal(new Point(3, 2), r.poiRBTile);
            Assert.Equal(new Rectangle(32, 0, 96, 96), r.ToRectangle());
            Assert.Equal(new Size(3, 3), r.sizSizeTile);
            // A point is one chip, and a point left of or above the origin lies in chip -1.
            Assert.Equal(new Size(32, 32), new RectAngle(new Point(-5, 31), new Point(-5, 31)).sizSize);
            Assert.Equal(new Point(-1, 0), new RectAngle(new Point(-5, 31), new Point(-5, 31)).poiLUTile);
            // InPoint takes the snapped edges, both ends inclusive; InPointStandard the raw corners.
            Assert.True(r.InPoint(new Point(128, 96)));
            Assert.False(r.InPoint(new Point(129, 50)));
            Assert.False(r.InPointStandard(new Point(101, 50)));
            // Equal or crossing rectangles overlap; ones touching at an edge do not.
            Assert.True(r.Overlap(new RectAngle(new Point(100, 70), new Point(40, 5))));
            Assert.True(r.Overlap(new RectAngle(new Point(0, 40), new Point(200, 40))));
            Assert.False(r.Overlap(new RectAngle(new Point(128, 0), new Point(200, 90))));
        }

        [Fact]
        public void FlexElementIsTheHalfChipQuarterHoldingItsPoint()
        {
            Assert.Equal(new Rectangle(48, 64, 16, 16), new FlexElement(new Point(50, 70)).ToRectangle());
            Assert.Equal(new Rectangle(0, 80, 16, 16), new FlexElement(new Point(15, 95)).ToRectangle());
            Assert.Equal(new Point(70, 25), Common.OffsetEX(new Point(5, 5), 65, 20));
        }

        static MapChipsImg Sheet() => new MapChipsImg(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "images/mapchips.png"));

        static Layer With(MapChipsImg img, params (int x, int y)[] cells)
        {
            var l = new Layer(new Size(5, 5));
            foreach (var (x, y) in cells)
                l.celCells[x, y].tilTiles.Add(new Tile(img, Point.Empty) { mciFlexMapChipsImg = img });
            return l;
        }

        [Fact]
        public void EachFlexQuarterIsChosenByItsTwoSidesAndTheirCorner()
        {
            var img = Sheet();
            var size = new Size(5, 5);
            // The top-left quarter's variant is its source row: 0 alone, 1 up, 2 left, 3 both sides
            // without the corner, 4 all three.
            int LU(Layer l) => CopyFlexTileController.getLUFlexTile(l, img, 2, 2).ToRectangle().Y / 32;
            Assert.Equal(0, LU(With(img, (2, 2), (3, 2), (2, 3))));
            Assert.Equal(1, LU(With(img, (2, 2), (2, 1))));
            Assert.Equal(2, LU(With(img, (2, 2), (1, 2))));
            Assert.Equal(3, LU(With(img, (2, 2), (1, 2), (2, 1))));
            Assert.Equal(4, LU(With(img, (2, 2), (1, 2), (2, 1), (1, 1))));
            // A neighbour marked for erasing, or from another sheet, does not join.
            var l = With(img, (2, 2), (1, 2));
            l.celCells[1, 2].tilTiles[0].bolPreDeleteFlg = true;
            Assert.Equal(0, LU(l));
            Assert.Equal(0, LU(With(Sheet(), (1, 2))));
            // The other quarters look right and down, and take the right and lower half of the row.
            var b = With(img, (2, 2), (3, 2), (2, 3), (3, 3));
            Assert.Equal(new Rectangle(16, 4 * 32 + 16, 16, 16), CopyFlexTileController.getRBFlexTile(b, img, 2, 2, size).ToRectangle());
            Assert.Equal(new Rectangle(16, 2 * 32, 16, 16), CopyFlexTileController.getRUFlexTile(b, img, 2, 2, size).ToRectangle());
            Assert.Equal(new Rectangle(0, 1 * 32 + 16, 16, 16), CopyFlexTileController.getLBFlexTile(b, img, 2, 2, size).ToRectangle());
            // At the edge of the layer the cell stands in for the missing neighbours.
            Assert.Equal(4 * 32 + 16, CopyFlexTileController.getRBFlexTile(With(img, (4, 4)), img, 4, 4, size).ToRectangle().Y);
        }
    }
}
