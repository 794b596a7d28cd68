/*
 * Declares the interface an emulator core presents to a host and the types passed across it:
 * packed tile records, per-region timing, video dimensions and delegates marked for native calls.
 * The host registers input, mouse and render delegates through the interface. The render delegate
 * receives a tile array with a count, a palette and two mask values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DalvaRen
{
    /// <summary>
    /// Pack = 1 removes padding between fields, so the struct's size is the sum of its field sizes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TileData
    {
        /// <summary>
        /// low and high are two bit planes of an 8x8 tile, one bit per pixel, with bit index row *
        /// 8 + (7 - column).
        /// </summary>
        public long low;
        public long high;
        public short x;
        public short y;
        public int index;
        public bool flipX;
        public bool flipY;
        public bool hidden;
        public byte palette;
        public bool isBg;

        public bool IsEmpty()
        {
            // Both planes zero means every pixel yields color 0.
            return low == 0 && high == 0;
        }

        public byte GetColor(int x, int y)
        {
            // For x in 0..7, ~x & 7 equals 7 - x, so x = 2 mirrors to 5.
            x = flipX ? ~x & 7 : x;
            y = flipY ? ~y & 7 : y;
            // With y = 1 and x = 2, c = 8 | 5 = 13. The high plane gives bit 1 and the low plane
            // gives bit 0, so the result is 0 to 3.
            int c = (y << 3) | ((~x) & 7);
            return (byte)(((high >> c) & 1) << 1 | ((low >> c) & 1));
        }
    }

    public class TVInfo
    {
        public readonly float CyclesPerScanline;
        public readonly int ScanlinesOfVBLANK;
        public readonly int ScanlinesPerFrame;
        public readonly float Fps;
        public TVType Type;
        public readonly int CyclePerFrame;

        public TVInfo(TVType type, float cyclePerScanline, int scanlinePerFrame, int scanlinesOfVBLANK, float fps)
        {
            Type = type;
            CyclesPerScanline = cyclePerScanline;
            ScanlinesPerFrame = scanlinePerFrame;
            // The cast truncates: PAL gives 319.6875 * 312 = 99742.5, stored as 99742, and NTSC
            // gives 341 * 262 = 89342.
            CyclePerFrame = (int)(CyclesPerScanline * ScanlinesPerFrame);
            ScanlinesOfVBLANK = scanlinesOfVBLANK;
            Fps = fps;
        }

        /// <summary>
        /// MULTI reuses the NTSC figures and DENDY reuses the PAL figures.
        /// </summary>
        public static Dictionary<TVType, TVInfo> RegionInfos = new Dictionary<TVType, TVInfo>
        {
            { TVType.NTSC, new TVInfo(TVType.NTSC, 341f, 262, 240, 60f) },
            { TVType.PAL, new TVInfo(TVType.PAL, 319.6875f, 312, 239, 50f) },
            { TVType.MULTI, new TVInfo(TVType.MULTI, 341f, 262, 240, 60f) },
            { TVType.DENDY, new TVInfo(TVType.DENDY, 319.6875f, 312, 239, 50f) }
        };
    }

    public interface ICore
    {
        string Name { get; }
        void SetInputStateCallback(InputStateCallback callback);
        void SetMousePosCallback(MousePosCallback callback);
        void SetRenderVideoCallback(RenderVideoCallback callback);
        void GetVideoInfo(ref VideoInfo info);
        void Init();
        void DeInit();
        void SetSpeed(float speed);
        void SetTVMode(TVType tvMode);
        void RunFrame(int inputs = 0);
        int FrameCounter { get; set; }
        int ReadAudioData(float[] data, bool stereo = false);
        void Reset();
        bool LoadRom(byte[] data, string romName, out TVType region);
        void CloseRom();
        void SetInputType(InputType port1, InputType port2);
        byte PeekMemory(ushort address);
        void WriteMemory(ushort address, byte value);
        byte[] SaveState();
        int LoadState(byte[] data, out string romName, long index = 0);
    }

    public enum InputType
    {
        Gamepad,
        Zapper,
    }

    /// <summary>
    /// Cdecl lets these delegates be marshalled as native function pointers.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void MousePosCallback(ref int x, ref int y);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int InputStateCallback(int index);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RenderVideoCallback(TileData[] data, int count, byte[] palette, int maskX, int maskY);

    public enum TVType
    {
        NTSC,
        PAL,
        MULTI,
        DENDY
    }

    public struct VideoInfo
    {
        public int width;
        public int height;
        public int spCount;
    }
}
