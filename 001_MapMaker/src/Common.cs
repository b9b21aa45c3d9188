/*
 * Static helpers for point arithmetic, and for scaling points between chip indices and pixel
 * positions by the configured chip width.
 */
using System.Drawing;

#pragma warning disable 1591
namespace MapMaker
{
    class Common
    {
        /// <summary>
        /// ポイントをオフセット
        /// </summary>
        /// <param name="i_poiPoint">オフセットするポイント</param>
        /// <param name="i_intX">X方向のオフセット値</param>
        /// <param name="i_intY">Y方向のオフセット値</param>
        public static Point OffsetEX(Point i_poiPoint, int i_intX, int i_intY)
        {
            return new Point(i_poiPoint.X + i_intX, i_poiPoint.Y + i_intY);
        }

        /// <summary>
        /// クライアント座標を配置座標に変換する
        /// </summary>
        /// <returns>配置座標</returns>
        public static Point ToTilePosition(Point i_poiPoint)
        {
            // Both axes are scaled by intChipWidth, so chips are treated as square; with a width
            // of 32, (2,3) becomes (64,96).
            return new Point(i_poiPoint.X * Program.sysSystem.intChipWidth, i_poiPoint.Y * Program.sysSystem.intChipWidth);
        }

        /// <summary>
        /// 配置座標を配列番号座標に変換する
        /// </summary>
        /// <returns>配列番号座標</returns>
        public static Point ToClientCrd(Point i_poiPoint)
        {
            // Integer division truncates toward zero, so with a width of 32, (70,95) becomes
            // (2,2).
            return new Point(i_poiPoint.X / Program.sysSystem.intChipWidth, i_poiPoint.Y / Program.sysSystem.intChipWidth);
        }
    }
}
