/*
 * Checks the image and colour helpers: ImageData over RGB, ARGB and grayscale pixels, its
 * conversion to and from System.Drawing bitmaps, colour equality across types, pixel regions and
 * palette matching. Each test builds small images or regions by hand, so exact coordinates and
 * channel values can be asserted.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using CoreLib.Graphics;
using Xunit;
using Region = CoreLib.Graphics.Region;

namespace CoreLib.Tests
{
    public class GraphicsTests
    {
        [Fact]
        public void ImageData_IndexesFillsCopiesAndConvertsPixels()
        {
            var image = new ImageData<RgbData>(4, 3);
            // The arguments are x, y, width and height: the fill covers x 1–3 and y 1–2 of the 4 ×
            // 3 image, so (3, 2) is red and (0, 1) stays black.
            image.FillRectangle(1, 1, 3, 2, RgbData.Red);
            Assert.Equal(RgbData.Red, image[3, 2]);
            Assert.Equal(new RgbData(0, 0, 0), image[0, 1]);
            Assert.True(image.AllIsSameInside(1, 1, 3, 2));
            Assert.False(image.AllIsSameInside(0, 0, 2, 2));
            // A fill that overhangs the right edge is refused instead of wrapping into the next row.
            Assert.Throws<ArgumentOutOfRangeException>(() => image.FillRectangle(2, 0, 3, 1, RgbData.Blue));
            // The refused fill left no partly painted pixels behind.
            Assert.Equal(new RgbData(0, 0, 0), image[0, 1]);

            var copy = new ImageData<RgbData>(2, 2);
            // Copies the 2 × 2 block that starts at (2, 1), all red, to the copy's origin.
            ImageData<RgbData>.Copy(image, 2, 1, copy, 0, 0, 2, 2);
            Assert.True(copy.AllIsSameInside(0, 0, 2, 2));
            Assert.Equal(RgbData.Red, copy[1, 1]);
            // A block at x 3 with width 2 would reach x 4, past the 4-pixel width, so the copy is
            // refused.
            Assert.Throws<ArgumentException>(() => ImageData<RgbData>.Copy(image, 3, 0, copy, 0, 0, 2, 2));

            // The clone has its own pixels: recolouring the original leaves the clone red.
            var clone = image.Clone();
            image.ConvertColor(RgbData.Red, RgbData.Blue);
            Assert.Equal(RgbData.Blue, image[1, 1]);
            Assert.Equal(RgbData.Red, clone[1, 1]);
        }

        [Fact]
        public void ImageData_RgbAndGrayscaleGoToAndFromBitmapsOfAnyWidth()
        {
            // At 24 bits a row of 5 pixels is 15 bytes, and bitmap rows are padded to a multiple
            // of four, so this checks that the padding is skipped.
            var bitmap = new Bitmap(5, 2, PixelFormat.Format24bppRgb);
            bitmap.SetPixel(1, 0, Color.FromArgb(1, 2, 3));
            bitmap.SetPixel(4, 1, Color.FromArgb(10, 20, 30));
            var rgb = ImageData<RgbData>.ToData(bitmap);
            Assert.Equal(new RgbData(1, 2, 3), rgb[1, 0]);
            Assert.Equal(new RgbData(10, 20, 30), rgb[4, 1]);
            Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), rgb.InternalBitmap.Data.GetPixel(4, 1).ToArgb());
            // A 24-bit bitmap cannot be read as ARGB data; the pixel formats must match.
            Assert.Throws<ArgumentException>(() => ImageData<ArgbData>.ToData(bitmap));

            var gray = new ImageData<GrayscaleData>(5, 2);
            gray[4, 1] = 200;
            gray[0, 1] = 7;
            Bitmap grayBitmap = gray.InternalBitmap;
            // Grayscale goes out as an 8-bit indexed bitmap and comes back with the same
            // strengths.
            Assert.Equal(PixelFormat.Format8bppIndexed, grayBitmap.PixelFormat);
            var back = ImageData<GrayscaleData>.ToData(grayBitmap);
            Assert.Equal(200, back[4, 1].Strength);
            Assert.Equal(7, back[0, 1].Strength);
        }

        [Fact]
        public void ImageData_ArgbKeepsTransparencyAndSharesPixelsWithItsBitmap()
        {
            var source = new Bitmap(3, 2, PixelFormat.Format32bppArgb);
            source.SetPixel(0, 0, Color.FromArgb(255, 0, 0));
            var argb = ImageData<ArgbData>.ToData(source);
            // Three-argument Color.FromArgb is fully opaque, so alpha reads 255, while pixels
            // never set in a new 32bpp bitmap read alpha 0.
            Assert.Equal(new ArgbData(255, 255, 0, 0), argb[0, 0]);
            Assert.Equal(0, argb[2, 1].A);
            // The area from (1, 0) with size 2 × 2 misses the opaque pixel at (0, 0).
            Assert.True(argb.RegionIsTransparent(1, 0, 2, 2));
            Assert.False(argb.RegionIsTransparent());

            // For ARGB data the bitmap shares its pixels, so later edits through argb show in
            // shown without building it again.
            Bitmap shown = argb.InternalBitmap;
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), shown.GetPixel(0, 0));
            argb.MakeTransparent(new ArgbData(255, 255, 0, 0));
            Assert.True(argb.RegionIsTransparent());
            Assert.Equal(0, shown.GetPixel(0, 0).A);
            argb.FillRectangle(1, 1, 2, 1, new ArgbData(128, 1, 2, 3));
            Assert.Equal(Color.FromArgb(128, 1, 2, 3), shown.GetPixel(2, 1));
            // Disposes the data, which shares its pixels with shown.
            argb.Dispose();
        }

        [Fact]
        public void ColorData_ConvertsAndComparesAcrossTypes()
        {
            // The conversion from RgbData sets alpha to 255.
            ArgbData fromRgb = new RgbData(1, 2, 3);
            Assert.Equal(new ArgbData(255, 1, 2, 3), fromRgb);
            Assert.True(new RgbData(1, 2, 3).Equals(fromRgb));
            // Alpha counts: the same colour with alpha 0 is not equal to the RGB pixel.
            Assert.False(new RgbData(1, 2, 3).Equals(new ArgbData(0, 1, 2, 3)));
            // Equals(object) is stricter than the typed overloads: a boxed RgbData never equals an
            // ArgbData.
            Assert.False(fromRgb.Equals((object)new RgbData(1, 2, 3)));
            // A gray ARGB pixel equals a GrayscaleData only when it is fully opaque; alpha 254
            // fails.
            Assert.True(new ArgbData(255, 7, 7, 7).Equals(new GrayscaleData(7)));
            Assert.False(new ArgbData(254, 7, 7, 7).Equals(new GrayscaleData(7)));
            // Alpha plays no part in the strength: R 100, G 200, B 50 give 153.
            Assert.Equal(153, new ArgbData(0, 100, 200, 50).ToGrayscale().Strength);
            Assert.Equal(new RgbData(1, 2, 3), new ArgbData(0, 1, 2, 3).ToRgb());
            Assert.Equal(PixelFormat.Format32bppArgb, ArgbData.Transparent.Format);
        }

        [Fact]
        public void Region_BoundsWidenAndAdjacencyFindsNeighbours()
        {
            // The bounds grow to cover both points on row 5: x 0 to 100 is width 101 and height 1;
            // adding (0, 5) twice still counts it once in the area.
            var region = new Region();
            region.Add(100, 5);
            region.Add(0, 5);
            region.Add(0, 5);
            Assert.Equal(new Rectangle(0, 5, 101, 1), region.Bounds);
            Assert.Equal(2, region.Area);

            var left = new Region();
            left.Add(10, 0);
            left.Add(0, 0);
            var right = new Region();
            right.Add(11, 0);
            var far = new Region();
            far.Add(13, 0);
            var diagonal = new Region();
            diagonal.Add(11, 1);
            // Adjacency is four-way and holds both ways: (10, 0) touches (11, 0), but (11, 1)
            // diagonally and (13, 0) two cells off do not.
            Assert.True(left.IsAdjacentTo(right));
            Assert.True(right.IsAdjacentTo(left));
            Assert.False(left.IsAdjacentTo(far));
            Assert.False(left.IsAdjacentTo(diagonal));
            Assert.False(left.OverlapsWith(right));
            // The sum joins both regions, so it overlaps right.
            Assert.True((left + right).OverlapsWith(right));
            Assert.True(left.HitTest(10, 0));
            // HitTest checks only the points added; (5, 0) lies between them but was never added.
            Assert.False(left.HitTest(5, 0));
        }

        [Fact]
        public void NearestColorFinder_PicksTheClosestPaletteEntry()
        {
            var finder = new NearestColorFinder(new[] { Color.Black, Color.White, Color.FromArgb(255, 0, 0) });
            // (200, 30, 30) is nearer red than black or white, so index 2 comes back.
            Assert.Equal(2, finder.GetNearestColorByIndex(Color.FromArgb(200, 30, 30)));
            Assert.Equal(Color.White, finder.GetNearestColor(Color.FromArgb(200, 200, 200)));
            // An exact match returns its own index.
            Assert.Equal(0, finder.GetNearestColorByIndex(Color.FromArgb(0, 0, 0)));
        }
    }
}
