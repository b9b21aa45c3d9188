/*
 * Colour channels use ids 0 to 2; mask channels use negative ids.
 */
namespace CoreLib.Graphics.Photoshop
{
    public enum ChannelType
    {
        Red = 0,
        Green = 1,
        Blue = 2,
        TransparencyMask = -1,
        UserSupplied = -2 // see layer mask
    }
}
