namespace DalvaRen.Engine3D
{
    public static class PaletteIndex
    {
        // Rows of the palette texture: 4 background and 4 sprite palettes.
        public const int TableCount = 8;
    }
}
