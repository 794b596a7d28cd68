/*
 * Fixed mapping: Reset shows the first 32 KB of program and the first 8 KB of character data.
 */
using System.Runtime.CompilerServices;


namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper0 : Mapper
    {
        public Mapper0(Core core) : base(core) { }
        public override void Reset()
        {
            base.Reset();

            Switch32kPrg(0);
            Switch8kChr(0);
        }
    }
}
