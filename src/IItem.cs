using UnityEngine;

namespace DalvaRen
{
    /// <summary>
    /// What the game and save slot grids show: a game or a save slot.
    /// </summary>
    public interface IItem
    {
        string Id { get; }
        string Title { get; }
        Sprite Graphic { get; }
        bool IsRemoveable { get; }
        void Remove();
        long lastTime { get; set; }
    }
}
