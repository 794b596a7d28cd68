using System.Collections.Generic;

namespace DalvaRen.Engine3D
{
    /// <summary>
    /// Finds a frame's tiles by exact screen position, background and sprite tiles apart. Where
    /// tiles overlap, the first one added is kept.
    /// </summary>
    public class TileGrid
    {
        readonly Dictionary<long, Tile> tiles = new Dictionary<long, Tile>();

        static long Key(int x, int y, bool bg) => ((long)(x & 0xffff) << 17) | (long)((y & 0xffff) << 1) | (bg ? 1L : 0L);

        public void Clear() => tiles.Clear();

        public void Add(Tile tile)
        {
            long k = Key(tile.x, tile.y, tile.isBg);
            if (!tiles.ContainsKey(k)) tiles[k] = tile;
        }

        public Tile Get(int x, int y, bool bg)
        {
            tiles.TryGetValue(Key(x, y, bg), out var tile);
            return tile;
        }
    }
}
