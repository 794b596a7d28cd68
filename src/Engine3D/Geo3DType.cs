/*
 * Names the geometry kinds that Pattern3D keeps in its protobuf-serialized geo field; the default
 * value is Default.
 */
namespace DalvaRen.Engine3D
{
    public enum Geo3DType
    {
        Default,
        HCYLINDER,
        VCYLINDER,
        CUBE,
        HALFHCYLINDER,
        HALFVCYLINDER
    }
}
