namespace DalvaRen
{
    /// <summary>
    /// A source of pad input: Process reads the device, State is the NesButton mask.
    /// </summary>
    public interface INespad3D
    {
        int State { get; }
        void Process();
        bool Pressed(NesButton button);
    }
}
