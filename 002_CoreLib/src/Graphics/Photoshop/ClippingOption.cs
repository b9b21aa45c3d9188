/*
 * Whether a layer is the base of a clipping group or not.
 */
namespace CoreLib.Graphics.Photoshop
{
    public enum ClippingOption
    {
        Base,
        NonBase
    }
}
