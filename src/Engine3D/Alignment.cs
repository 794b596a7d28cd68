/*
 * Three placement choices; COUNT, the fourth value, equals three.
 */
namespace DalvaRen.Engine3D
{
    public enum Alignment
    {
        FRONT,
        CENTER,
        BACK,
        COUNT
    }
}
