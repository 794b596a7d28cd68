using ProtoBuf;

namespace DalvaRen.Engine3D
{
    /// <summary>
    /// A named preset of the shape editor, kept in setting.cfg.
    /// </summary>
    [ProtoContract]
    public class RecordedPattern3D
    {
        [ProtoMember(1)]
        public string name { get; set; }
        [ProtoMember(2)]
        public Pattern3D p3D = new Pattern3D();

        public RecordedPattern3D()
        { }

        public RecordedPattern3D(string name)
        {
            this.name = name;
        }
    }
}
