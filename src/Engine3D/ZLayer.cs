/*
 * Enumerates UNIDENTIFIED, UI and four numbered layers; COUNT equals their number, six.
 */
namespace DalvaRen.Engine3D
{
    public enum ZLayer
    {
        UNIDENTIFIED,
        UI,
        L1,
        L2,
        L3,
        L4,
        COUNT
    }
}
