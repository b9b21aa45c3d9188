/*
 * Experimental colour data contract: a defined size plus a pixel layout.
 */
namespace CoreLib.Graphics.Experimental
{
    public interface IColorData : IDefinedSize
    {
        PixelType Format { get; } 

    }
}
