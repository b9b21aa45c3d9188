/*
 * Abstract base for a pixel buffer of fixed width and height. It wraps the subclass's LoadPicture
 * in a Cached<Bitmap>. Dispose disposes that bitmap only when IsLoaded reports true, and frees the
 * GCHandle only when it is allocated. The finalizer calls Dispose too.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;

namespace CoreLib.Graphics
{
	//This takes all of the common pointer handling and allows one to access it via a common interface
	public abstract class ImageData
	{
		readonly int width, height, size;
		protected GCHandle Bitmaphandle;
		protected IntPtr BitmapPointer;
		public Cached<Bitmap> InternalBitmap;
		bool disposed;

		public int Width { get { return width; } }
		public int Height { get { return height; } }
		public int Size { get { return size; } }

		public abstract int PixelWidth { get; }
		public abstract ColorType ColorType { get; }
		public abstract PixelFormat PixelFormat { get; }

		public void Dispose()
		{
			if (!disposed)
			{
				// The flag is set before freeing anything, so a second call, such as the finalizer
				// after an explicit Dispose, skips both frees.
				disposed = true;
				if (InternalBitmap.IsLoaded)
				{
					InternalBitmap.Data.Dispose();
				}
				if (Bitmaphandle.IsAllocated)
					Bitmaphandle.Free();
			}
			GC.SuppressFinalize(this);
		}

		~ImageData()
		{
			Dispose();
		}

		protected ImageData(int width, int height)
		{
			this.width = width;
			this.height = height;
			// Size is a pixel count, not bytes. For example, 4 x 3 gives 12.
			this.size = width * height;
			this.InternalBitmap = new Cached<Bitmap>(LoadPicture);
		}

		protected abstract Bitmap LoadPicture();

		public ImageData<T> CastAs<T>() where T : struct, IColorData
		{
			// Throws InvalidCastException when the runtime type is not ImageData<T>.
			return (ImageData<T>)this;
		}

		[DebuggerHidden]
		public static ImageData<T> Make<T>(int width, int height) where T : struct, IColorData
		{
			return new ImageData<T>(width, height);
		}
	}
}
