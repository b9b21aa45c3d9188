/*
 * Names the four lightmaps that can be loaded, numbered from zero.
 */
namespace MapUtility
{
	public enum LightmapOptions
	{
		LightMap1 = 0,
		LightMap2 = 1,
		LightMap3 = 2,
		LightMap4 = 3,
	}
}
