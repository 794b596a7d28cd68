using ProtoBuf;

namespace DalvaRen.Engine3D
{
    /// <summary>
    /// The header of a .3dn file: the same tags as GameProfile's members 7 to 11, so reading a
    /// whole profile into it skips the patterns, scripts and settings.
    /// </summary>
    [ProtoContract]
    public class MetaProfile
    {
        [ProtoMember(7)]
        public string Id { get; set; }
        [ProtoMember(8)]
        public string Title { get; set; }
        [ProtoMember(9)]
        public string Maker { get; set; }
        [ProtoMember(10)]
        public string GameDev { get; set; }
        [ProtoMember(11)]
        public string Des { get; set; }
    }
}
