namespace DalvaRen
{
    /// <summary>
    /// A game profile, built in or imported from a .3dn file.
    /// </summary>
    public interface IProfile
    {
        string Id { get; }
        string Title { get; }
        string GameDev { get; }
        string Des { get; }
        string Maker { get; }
        byte[] Data { get; }
        bool IsBuiltIn { get; }
    }
}
