/*
 * Two selection modes, Tile and Shape3D, valued 0 and 1 by order.
 */
namespace DalvaRen.Engine3D
{
    public enum SelectionMode
    {
        Tile,
        Shape3D
    }
}
