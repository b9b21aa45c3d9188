/*
 * Layer mask options; values are powers of two, so they combine by OR.
 */
namespace CoreLib.Graphics.Photoshop
{
    public enum LayerMaskFlags
    {
        PosRelLayer = 1,
        LayerMaskDisbled = 2,
        InvertLayerMaskWhenBlending = 4,
    }

}
