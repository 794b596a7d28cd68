namespace DalvaRen.Engine3D
{
    // Pixel format of a TextureData: palette indices (0..3) or packed colours (Color2Int).
    public enum ColorFormat
    {
        Indexed,
        Direct
    }
}
