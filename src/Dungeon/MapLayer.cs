namespace Dungeon
{
	// Layer arguments of TileManager.InitializeLevel for roads: the values a dungeon passes (DungeonData.cs)
	public static class MapLayer
	{
		/// <summary>
		/// Compile-time constants: callers embed these values when they are built.
		/// </summary>
		public const int LEVEL = 2;
		public const int BLOB = 0;
	}
}
