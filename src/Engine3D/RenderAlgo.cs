/*
 * Three render algorithm choices, valued 0, 1 and 2 in declaration order.
 */
namespace DalvaRen.Engine3D
{
    public enum RenderAlgo
    {
        GREEDY,
        MARCHING,
        GREEDY_MULTICOLOR
    }
}
