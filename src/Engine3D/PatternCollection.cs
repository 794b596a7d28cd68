namespace DalvaRen.Engine3D
{
    /// <summary>
    /// Listed for Lua only (LuaConfig); no file calls a member of it.
    /// </summary>
    public class PatternCollection
    {
    }
}
