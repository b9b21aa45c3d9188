/*
 * Stores an image as one T struct per pixel in a row-major array and offers pixel access,
 * rectangle fills, region tests and block copies over it. Color type, GDI+ pixel format and bytes
 * per pixel come from a static default T, so every ImageData<T> of one T shares them, along with a
 * grey palette built once. LoadPicture and GetView wrap the pixels in System.Drawing bitmaps by
 * pinning the array, leaving Bitmaphandle allocated where the bitmap reads the array directly;
 * ToData copies a bitmap's pixels in.
 */
using System;
using System.Linq;

namespace CoreLib.Graphics
{
    using System.Diagnostics;
    using System.Drawing.Imaging;

    /// <summary>
    /// See http://www.w3schools.com/gdiplus/gdiplus_imagingoverview.asp
    /// </summary>
    public class ImageData<T> : ImageData, ICloneable<ImageData<T>> where T : struct, IColorData
    {
        /// <summary>
        /// Index is y * Width + x: in a 10-wide image, pixel (3, 2) is element 23; length is Width
        /// * Height.
        /// </summary>
        protected T[] data;

        /// <summary>
        /// Read only through ColorType, Format and DataLength, which the instance and static
        /// properties below all forward to.
        /// </summary>
        static T model;

        [DebuggerHidden]
        static ImageData()
        {
            model = default(T);

            // Builds an inverted grey ramp shared by every ImageData<T> with the same T: index 0
            // is white (255) and index 255 is black (0).
            // A throwaway 8bpp indexed bitmap is created only to get a ColorPalette instance to
            // fill.
            var gray = new System.Drawing.Bitmap(1,1,PixelFormat.Format8bppIndexed);
            grayPalette = gray.Palette;

            for (int i = 0; i < 256; i++)
            {
                int x = 255 - i;
                grayPalette.Entries[i] = System.Drawing.Color.FromArgb(255, x, x, x);
            }

        }

        #region Properties
        public sealed override ColorType ColorType
        {
            [DebuggerHidden]
            get { return model.ColorType; }
        }

        public sealed override PixelFormat PixelFormat
        {
            [DebuggerHidden]
            get { return model.Format; }
        }

        public sealed override int PixelWidth
        {
            [DebuggerHidden]
            get { return model.DataLength; }
        }

        public static ColorType ColorFormat
        {
            [DebuggerHidden]
            get { return model.ColorType; }
        }

        public static PixelFormat PixelType
        {
            [DebuggerHidden]
            get { return model.Format; }
        }

        public static int PixelSize
        {
            [DebuggerHidden]
            get { return model.DataLength; }
        }

        /// <summary>
        /// Only the flat index is bounds-checked: in a 10-wide image, [12, 0] reaches element 12,
        /// which is pixel (2, 1).
        /// </summary>
        public T this[int x, int y]
        {
            [DebuggerHidden]
            get { return data[y * Width + x]; }
            [DebuggerHidden]
            set
            {
                data[y * Width + x] = value;
            }
        }

        public T this[int position]
        {
            [DebuggerHidden]
            get { return data[position]; }
            [DebuggerHidden]
            set
            {
                data[position] = value;
            }
        }
        #endregion

        [Obsolete]
        [DebuggerHidden]
        public void SetPixel(int x, int y, T color)
        {
            this[x,y] = color;
        }

        [DebuggerHidden]
        [Obsolete]
        public T GetPixel(int x, int y)
        {
            return this[x, y];
        }

        public ImageData(int width, int height)
            : base(width, height)
        {
            this.data = new T[width * height];
        }

        /// <summary>
        /// Compares every pixel of the rectangle with its top-left one via Equals; a zero width or
        /// height still reads that corner and returns true, and the rectangle is not clipped to the
        /// image.
        /// </summary>
        [DebuggerHidden]
        public bool AllIsSameInside(int x, int y, int width, int height)
        {
            var self = data[y * this.Width + x];
            for (int i = x; i < width + x; i++)
            {
                for (int j = y; j < height + y; j++)
                {
                    if (!data[j * this.Width + i].Equals(self)) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Visits every point column by column (x outer, y inner), calling worker Width * Height
        /// times.
        /// </summary>
        [DebuggerHidden]
        protected void DoForEachPoint(Action<int,int> worker)
        {
            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    worker(x,y);
                }
            }
        }

        /// <summary>
        /// Tests the given array, not this image's pixels, indexing it with this image's Width, so
        /// array needs at least Width * Height elements; each matching point is added to a new
        /// Region.
        /// </summary>
        [DebuggerHidden]
        public Region GetRegionWith(T color, T[] array)
        {
            Region r = new Region();
            DoForEachPoint((x,y) => { if (array[y*Width+x].Equals(color)) r.Add(x, y); });
            return r;
        }

        /// <summary>
        /// Rewrites matching pixels in place in one pass over the flat array; action receives the
        /// old value.
        /// </summary>
        public void DoForAllWhere(Func<T,bool> test, Func<T,T> action)
        {
            for (int i = 0; i < data.Length; i++)
            {
                if (test(data[i]))
                {
                    data[i] = action(data[i]);
                }
            }
        }

        public void ConvertColor(T oldColor, T newColor)
        {
            DoForAllWhere(color => color.Equals(oldColor), color => newColor);
        }

        [DebuggerHidden]
        public void FillRectangle(int x, int y, int width, int height, T color)
        {
            // A single pixel skips the range check and goes through the indexer, whose only guard
            // is the array bound.
            if (width == 1 && height == 1)
            {
                this[x,y] = color;
            }
            else
            {
                // The whole rectangle must lie inside the image: on a 5-wide image, x = 2 allows a
                // width of up to 3, since 2 + 3 = 5.
                if (x < 0 || y < 0 || x + width > Width || y + height > Height) throw new ArgumentOutOfRangeException();
                for (int j = y; j < height + y; j++)
                {
                    for (int i = 0; i < width; i++)
                    {
                        // Each row j is written from offset j * Width + x across width elements.
                        data[j * this.Width + x + i] = color;
                    }
                }
            }
        }

        /// <summary>
        /// Pins the pixel array and stores its start in BitmapPointer before choosing how to build
        /// the bitmap.
        /// </summary>
        protected override System.Drawing.Bitmap LoadPicture()
        {

            this.Bitmaphandle = System.Runtime.InteropServices.GCHandle.Alloc(
                this.data,
                System.Runtime.InteropServices.GCHandleType.Pinned
                );

            this.BitmapPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(this.data, 0);

            System.Drawing.Bitmap map;
            if (this.PixelWidth == 4)
            {
                // 32bpp rows need no padding, so the bitmap works on this image's own pixels, which
                // stay pinned until Dispose: later changes to the data show in the bitmap.
                map = new System.Drawing.Bitmap(
                    this.Width,
                    this.Height,
                    this.Width * this.PixelWidth,
                    this.PixelFormat,
                    this.BitmapPointer
                    );
            }
            else
            {
                // GDI+ pads each row to 4 bytes (and libgdiplus reads wrapped 24bpp memory as
                // 32bpp), so the rows are copied into a bitmap of its own.
                map = new System.Drawing.Bitmap(this.Width, this.Height, this.PixelFormat);
                // Rows are copied one by one because the destination stride can exceed the tight
                // row length: a 5-pixel 24bpp row holds 15 bytes, but its stride is 16.
                var bits = map.LockBits(new System.Drawing.Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, this.PixelFormat);
                for (int j = 0; j < Height; j++)
                    CoreLib.Interop.Win32.Kernel.CopyMemory(bits.Scan0 + j * bits.Stride, this.BitmapPointer + j * Width * PixelWidth, Width * PixelWidth);
                map.UnlockBits(bits);
                this.Bitmaphandle.Free();
            }

            // Grayscale images get the shared inverted ramp, so a pixel value of 0 shows as white.
            if (this.ColorType == ColorType.Grayscale) map.Palette = grayPalette;

            return map;
            
        }

        #region ICloneable<ImageData<T>> Members

        /// <summary>
        /// Builds a fresh image of the same size and copies the pixels one by one through the
        /// indexers; only the size and pixel values carry over.
        /// </summary>
        public ImageData<T> Clone()
        {
            var copy = new ImageData<T>(Width, Height);
            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    copy[x, y] = this[x, y];
                }
            }
            return copy;
        }

        #endregion

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion


        public System.Drawing.Bitmap GetView(int x, int y, int width, int height)
        {
            // Rejects negative origins and rectangles that reach past the right or bottom edge.
            if (x < 0 || y < 0 || width > this.Width || height > this.Height) throw new ArgumentOutOfRangeException();
            if (x + width > this.Width || y + height > this.Height) throw new ArgumentOutOfRangeException();

            // The view shares this image's pixels, so they stay pinned until Dispose.
            if (!this.Bitmaphandle.IsAllocated)
                this.Bitmaphandle = System.Runtime.InteropServices.GCHandle.Alloc(this.data, System.Runtime.InteropServices.GCHandleType.Pinned);
            // The index counts elements, not bytes, so the pointer lands on pixel (x, y).
            var ptr = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(this.data, this.Width * y + x);

            // Argb and any unlisted color type keep 32bpp ARGB; Rgb maps to 24bpp, and DuoColor
            // and Grayscale map to 8bpp indexed.
            PixelFormat format = PixelFormat.Format32bppArgb;

            switch (this.ColorType)
            {
                case ColorType.Argb: break;
                case ColorType.Rgb: format = PixelFormat.Format24bppRgb; break;
                case ColorType.DuoColor:
                case ColorType.Grayscale:
                    format = PixelFormat.Format8bppIndexed;
                    break;
                default:
                    break;
            }



            // The stride is the full source row, Width * PixelWidth bytes, so each view row begins
            // one whole image row after the previous one.
            var map = new System.Drawing.Bitmap(width, height, this.Width * this.PixelWidth, format, ptr);

            // Only Grayscale gets the grey ramp; a DuoColor view keeps the bitmap's default
            // palette.
            if (this.ColorType == ColorType.Grayscale)
            {
                map.Palette = grayPalette;
            }           

            return map;
        }

        #region Static methods

        /// <summary>
        /// Shared by all ImageData&lt;T&gt; of one T and filled by the static constructor.
        /// </summary>
        static ColorPalette grayPalette;

        /// <summary>
        /// Copies a width by height block into a new flat row-major array, one Array.Copy per row:
        /// from a 10-wide image with origin (2, 1), width 3 and height 2, rows start at elements 12
        /// and 22 and land at 0 and 3.
        /// </summary>
        public static void Copy(ImageData<T> original, int xOrig, int yOrig, int width, int height, out T[] copy)
        {
            if (width <= 0 || height <= 0) throw new ArgumentOutOfRangeException("Less than zero");
            if (xOrig + width > original.Width || yOrig + height > original.Height)
                throw new ArgumentOutOfRangeException("Too large");

            copy = new T[width * height];

            for (int i = 0; i < height; i++)
            {
                Array.Copy(original.data, (i + yOrig) * original.Width + xOrig, copy, i * width, width);
            }
        }

        /// <summary>
        /// Writes into a 2D array indexed [x, y], with no range checks beyond those of the arrays
        /// and indexers.
        /// </summary>
        public static void Copy(ImageData<T> original, int xOrig, int yOrig, T[,] copy, int xCopy, int yCopy, int width, int height)
        {
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    copy[i + xCopy, j + yCopy] = original[i + xOrig, j + yOrig];
                }
            }
        }

        /// <summary>
        /// Checks both rectangles before copying, so an out-of-range request throws
        /// ArgumentException with nothing copied.
        /// </summary>
        public static void Copy(ImageData<T> original, int xOrig, int yOrig, ImageData<T> copy, int xCopy, int yCopy, int width, int height)
        {
            if (xOrig < 0 || yOrig < 0 || xCopy < 0 || yCopy < 0 || width < 1 || height < 1)
                throw new ArgumentException("Lower bound");

            if (xOrig + width > original.Width || yOrig + height > original.Height 
                || xCopy + width > copy.Width || yCopy + height > copy.Height)
                throw new ArgumentException("Upper bound");

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    copy[i + xCopy, j + yCopy] = original[i + xOrig, j + yOrig];
                }
            }
        }

        public static void Copy(ImageData<T> original, ImageData<T> copy, int xCopy, int yCopy, int width, int height)
        {
            Copy(original, 0, 0, copy, xCopy, yCopy, width, height);
        }


        public static void Copy(ImageData<T> original, int xOrig, int yOrig, ImageData<T> copy, int width, int height)
        {
            Copy(original, xOrig, yOrig, copy, 0, 0, width, height);
        }

        public static void Copy(ImageData<T> original, ImageData<T> copy, int width, int height)
        {
            Copy(original, 0, 0, copy, 0, 0, width, height);
        }

        /// <summary>
        /// Reads the 2D source from [0, 0] as [x, y] into the image at (xCopy, yCopy), with no
        /// range checks of its own.
        /// </summary>
        public static void Copy(T[,] original, ImageData<T> copy, int xCopy, int yCopy, int width, int height)
        {
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    copy[i + xCopy, j + yCopy] = original[i, j];
                }
            }
        }
        #endregion

        [DebuggerHidden]
        public static ImageData<T> ToData(System.Drawing.Bitmap b)
        {
            // The bitmap's pixel format must equal T's exactly; no conversion is done.
            if (b.PixelFormat != model.Format) throw new ArgumentException("bitmap must be " + ImageData<T>.model.Format.ToString());
            var bits = b.LockBits(new System.Drawing.Rectangle(0, 0, b.Width, b.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, b.PixelFormat);
            var image = new ImageData<T>(b.Width, b.Height);

            IntPtr originalPixels = bits.Scan0;
            // The new image's array is pinned only for the copy and released before returning.
            var imageHandle = System.Runtime.InteropServices.GCHandle.Alloc(
                image.data, System.Runtime.InteropServices.GCHandleType.Pinned);

            var pixelsArray = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(image.data, 0);

            // Copies row by row, as the bitmap's rows are padded to bits.Stride bytes.
            for (int j = 0; j < b.Height; j++)
                CoreLib.Interop.Win32.Kernel.CopyMemory(pixelsArray + j * b.Width * image.PixelWidth, originalPixels + j * bits.Stride, b.Width * image.PixelWidth);
            b.UnlockBits(bits);         
            imageHandle.Free();
            return image;
        }

        public bool RegionIsTransparent(int x, int y, int width, int height)
        {
            // Non-Argb images never count as transparent.
            if (this.ColorType != ColorType.Argb) return false;

            // Alpha is read through an ArgbData view from CastAs; every pixel in the rectangle
            // needs A equal to 0, and an empty rectangle returns true.
            var argb = this.CastAs<ArgbData>();
            for (int i = x; i < x + width; i++)
            {
                for (int j = y; j < y + height; j++)
                {
                    if (argb[i, j].A != 0) return false;
                }
            }
            return true;
        }

        public bool RegionIsTransparent()
        {
            if (this.ColorType != ColorType.Argb) return false;

            var argb = this.CastAs<ArgbData>();
            // All runs over the whole array, so an empty image gives true.
            return argb.data.All(color => color.A == 0);
        }

        public void MakeTransparent(ArgbData color)
        {
            // Only Argb images change; the given color is replaced with ArgbData.Transparent
            // through ConvertColor.
            if (this.ColorType != ColorType.Argb) return;

            var argb = this.CastAs<ArgbData>();
            argb.ConvertColor(color, ArgbData.Transparent);
        }
    }
}
