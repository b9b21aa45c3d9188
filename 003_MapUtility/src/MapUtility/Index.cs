/*
 * Draws river tiles for the visible part of the map. The constructor loads a tile sheet and reads
 * 336960 tile numbers from a table. DrawRivers turns the view rectangle into a range of grid
 * cells, crops each non-zero cell's tile from the sheet once, and caches it by cell.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CoreLib;
using System.IO;
using System.Windows.Threading;

namespace MapUtility
{
	public class Index
	{
		#region ctor
		public Index()
		{
			rivers = new BitmapImage(new Uri("map/tiles.bmp", UriKind.RelativeOrAbsolute));
			// Counts the 32-pixel tiles across and down the sheet, used later to turn a tile
			// number into a crop position.
			TilesSize = new Size(rivers.PixelWidth / 32.0, rivers.PixelHeight / 32.0);

			int length = tiles.Length;
			using (var binary = new BinaryReader(new FileStream("map\\index.tbl", FileMode.Open, FileAccess.Read)))
			{
				for (int x = 0; x < length; x++)
				{
					tiles[x] = binary.ReadInt32();
				}
			}
		}
		#endregion

		#region DrawRiver;
		private static Int32Rect ToCrop = new Int32Rect(0, 0, 32, 32);
		private static Rect small = new Rect(0, 0, 32, 32);
		private static Rect large = new Rect(0, 0, 32, 32);

		private int[] tiles = new int[336960];

		private BitmapImage rivers;
		private Dictionary<Point, CroppedBitmap> Final = new Dictionary<Point, CroppedBitmap>(700);
		private Size TilesSize;

		public void DrawRivers(Rect Boundaries, DrawingContext g, int zoom)
		{
			switch (zoom)
			{
				case 3:
					zoom = 4;
					break;
				case 4:
					zoom = 8;
					break;
			}
			// Zoom 3 and 4 become divisors 4 and 8, so a tile is drawn 32/zoom pixels wide; e.g.
			// zoom 4 draws 4px tiles, and a left edge of 100 gives cell 24 after the one-cell
			// margin.
			int left = (int)Boundaries.Left / (32 / zoom) - 1;
			int right = (int)Boundaries.Right / (32 / zoom) + 1;
			int top = (int)Boundaries.Top / (32 / zoom) - 1;
			int bottom = (int)Boundaries.Bottom / (32 / zoom) + 1;

			if (left < 0)
				left = 0;
			if (right > Settings.Lm1Width)
				right = Settings.Lm1Width;
			if (top < 0)
				top = 0;
			if (bottom > Settings.Lm1Height)
				bottom = Settings.Lm1Height;

			small.Height = small.Width = 32 / zoom;

			for (int x = left; x < right; x++)
			{
				for (int y = top; y < bottom; y++)
				{
					// Cells are stored column by column, Lm1Height entries per column; a value of
					// zero means no river in that cell.
					int tileNum = x * Settings.Lm1Height + y;
					if (tiles[tileNum] == 0) continue;

					var p = new Point(x, y);
					if (!Final.ContainsKey(p))
					{
						// Example: with 16 tiles per sheet row, tile 35 is cropped from column 3,
						// row 2, i.e. at (96, 64).
						ToCrop.X = 32 * (int)(tiles[tileNum] % TilesSize.Width);
						ToCrop.Y = (int)(tiles[tileNum] / TilesSize.Width) * 32;

						var final = new CroppedBitmap(rivers, ToCrop);
						Final.Add(p, final);
					}
					if (Final.ContainsKey(p))
					{
						g.DrawImage(Final[p], new Rect(p.X * 32 / zoom, p.Y * 32 / zoom, 32 / zoom, 32 / zoom));
					}
				}
			}
		}
		#endregion
	}
}
