namespace DalvaRen
{
    /// <summary>
    /// UI sounds; AudioManager.FireEvent plays sounds[0..3] in this order.
    /// </summary>
    public enum SoundEvent
    {
        TabSelect,
        PageSelect,
        ItemHover,
        ItemSelect
    }
}
