/*
 * Holds an image as a flat byte buffer whose size follows from width, height and a per-format byte
 * count per pixel; the constructor picks that count through FindWidth and allocates the buffer,
 * and SetPixelHelper copies one pixel's bytes into it through Kernel.CopyMemory.
 */
namespace CoreLib.Graphics.Experimental
{
    using System;
    using System.Drawing.Imaging;
    using CoreLib.Interop.Win32;

    public partial class ImageData
    {
        #region Properties
        private readonly int width;
        private readonly int height;
        private readonly PixelType format;
        
		
		/// <summary>
		/// Width * Height * PixelWidth bytes, e.g. 120 for a 10 by 4 Rgb24bpp image.
		/// </summary>
		public byte[] data;
		
        public int Width
        {
            get { return width; }
        }
        
        public int Height
        {
            get { return height; }
        }
        
        public int Area
        {
            get { return width * height; }
        }
        
        public PixelType Format
        {
            get { return format; }
        }        

        private readonly int pixelWidth;
        public int PixelWidth
        {
            get { return pixelWidth; }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Defaults to three bytes per pixel (Rgb24bpp).
        /// </summary>
        public ImageData(int width, int height)
            : this(width, height, PixelType.Rgb24bpp) { }
        
        public ImageData(int width, int height, PixelType format)
        {
            this.width = width;
            this.height = height;
            this.format = format;

            pixelWidth = FindWidth(format);

            data = new byte[width * height * pixelWidth];
        }
        #endregion



        public void SetPixel(int x, int y, IColorData color )
        {
            if (color.Format != this.Format) return;
        }

        #region Implementation
        /// <summary>
        /// Copies exactly PixelWidth bytes from source to the address GetPixelStart gives for (x,
        /// y); source must point to at least that many bytes.
        /// </summary>
        unsafe private void SetPixelHelper(int x, int y, byte* source)
        {
            Kernel.CopyMemory(new IntPtr(GetPixelStart(x, y)), new IntPtr(source), this.PixelWidth);
        }

        private static int FindWidth(PixelType format)
        {
            switch (format)
            {
                case PixelType.Grayscale8bbp:
                    return 1;

                case PixelType.Rgb24bpp:
                    return 3;

                case PixelType.Argb32bbp:
                    return 4;

                default:
                    // Any other format value throws, so construction fails before the buffer is
                    // allocated.
                    throw new IndexOutOfRangeException("format");
            }
        }
        #endregion
    }
}
