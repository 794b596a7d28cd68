/*
 * A save-state list slot whose remove button deletes that save through VRUIController.
 */
using UnityEngine;

namespace DalvaRen.UI
{
    public class SaveStateSlotItem : GameSlotItem
    {
        public void OnRemoveClick()
        {
            VRUIController.Ins.RemoveSaveState((SaveConfig)item);
        }
    }
}
