namespace DalvaRen
{
    /// <summary>
    /// Bits of a pad state mask. Bits 0-7 follow the NES shift order the core's Input reads (A
    /// first); the upper-case names are aliases of the same bits.
    /// </summary>
    [System.Flags]
    public enum NesButton
    {
        A = 0x1,
        B = 0x2,
        Select = 0x4,
        Start = 0x8,
        Up = 0x10,
        Down = 0x20,
        Left = 0x40,
        Right = 0x80,
        STICK_LEFTX_0 = 0x100,
        STICK_LEFTX_1 = 0x200,
        STICK_RIGHTX_0 = 0x400,
        STICK_RIGHTX_1 = 0x800,
        STICK_RIGHTY_1 = 0x1000,
        STICK_RIGHTY_0 = 0x2000,
        Back = 0x4000,
        L = 0x8000,
        R = 0x10000,
        Stick1 = 0x20000,
        Stick2 = 0x40000,
        SELECT = Select,
        START = Start,
        UP = Up,
        DOWN = Down,
        LEFT = Left,
        RIGHT = Right,
        F2 = Back,
    }
}
