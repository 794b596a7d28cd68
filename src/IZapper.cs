namespace DalvaRen
{
    /// <summary>
    /// A light gun: State holds the trigger bit, GetMousePos the aimed screen pixel.
    /// </summary>
    public interface IZapper
    {
        int State { get; }
        void GetMousePos(ref int x, ref int y);
    }
}
