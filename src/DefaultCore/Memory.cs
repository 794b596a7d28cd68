/*
 * Holds two 8 KB RAM areas and a write-disable flag, clears them on Reset, and writes or reads
 * them as raw bytes for save states.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace DalvaRen.DefaultCore
{
    /// <summary>
    /// These IL2CPP options drop null and array bounds checks for this class, so indexes into the
    /// arrays must stay within 0-8191.
    /// </summary>
    [Unity.IL2CPP.CompilerServices.Il2CppSetOption(Unity.IL2CPP.CompilerServices.Option.NullChecks, false)]
    [Unity.IL2CPP.CompilerServices.Il2CppSetOption(Unity.IL2CPP.CompilerServices.Option.ArrayBoundsChecks, false)]
    public class Memory
    {
        public bool isWRamDisable;

        public byte[] scratchRam;

        public byte[] saveRam;

        public Memory()
        {
            scratchRam = new byte[8192];
            saveRam = new byte[8192];
            isWRamDisable = false;
        }

        public void Reset()
        {
            for (int i = 0; i < scratchRam.Length; i++)
            {
                scratchRam[i] = 0x00;
            }

            for (int i = 0; i < saveRam.Length; i++)
            {
                saveRam[i] = 0x00;
            }
            isWRamDisable = false;
        }

        public void SaveState(BinaryWriter writer)
        {
            writer.Write(isWRamDisable);
            // Byte arrays are written without a length prefix, so LoadState reads exactly the
            // current array lengths back in the same order.
            writer.Write(scratchRam);
            writer.Write(saveRam);
        }

        public void LoadState(BinaryReader reader)
        {
            isWRamDisable = reader.ReadBoolean();
            reader.Read(scratchRam, 0, scratchRam.Length);
            reader.Read(saveRam, 0, saveRam.Length);
        }
    }
}
