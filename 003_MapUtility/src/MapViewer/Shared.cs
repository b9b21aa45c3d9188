/*
 * Holds constants shared across the viewer, such as the export folder name.
 */
namespace MapViewer
{
	public static class Shared
	{

		public const string ExportedMapsDirectory = "exported maps";

		public const string ProductName = "MapViewer";

	}
}
