namespace DalvaRen.UI
{
    /// <summary>
    /// One entry of the file browser's tile view: a file or a folder.
    /// </summary>
    public interface IFileItem
    {
        void Select();

        void Unselect();
    }
}
