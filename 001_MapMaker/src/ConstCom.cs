/*
 * Holds one shared integer constant, set to 2, for other code to use.
 */
namespace MapMaker
{
    public static class ConstCom
    {
        public const int intDefLayerNum = 2;
    }
}
