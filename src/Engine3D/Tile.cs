namespace DalvaRen.Engine3D
{
    /// <summary>
    /// One 8x8 tile of a frame: the core's TileData with its pattern bits kept as a RawTile2D.
    /// x, y are screen pixels, y going down.
    /// </summary>
    public class Tile
    {
        public RawTile2D raw = new RawTile2D();
        public int x;
        public int y;
        // Place in the frame's tile list; sprites keep their priority order this way.
        public int order;
        public bool hidden;
        public byte palette;
        public bool isBg;
        // Position of the tile in its shape, which is also its place in the shape's pattern.
        public int index;
        public Shape shape;

        public void Init(ref TileData d, int order)
        {
            raw.InitData(ref d);
            x = d.x;
            y = d.y;
            hidden = d.hidden;
            palette = d.palette;
            isBg = d.isBg;
            this.order = order;
            index = 0;
            shape = null;
        }

        // Colour number 0..3 of pixel (px, py) of raw, py counted from the top, flips applied.
        public static int GetColor(RawTile2D raw, int px, int py)
        {
            var d = new TileData { low = raw.low, high = raw.high, flipX = raw.flipX, flipY = raw.flipY };
            return d.GetColor(px, py);
        }
    }
}
