/*
 * Lets the user pick a history entry with a slider and roll back to it. Each enable sets the
 * slider to 0 to Count-1 at the newest entry, or disables both controls when HistoryManager is
 * empty. The button closes the panel and sends the slider value to the Engine as a Rollback
 * command.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalvaRen.UI
{
    public class HistoryController : MonoBehaviour
    {
        public Slider slider;
        public Button button;

        HistoryManager manager;

        void Awake()
        {
            button.onClick.AddListener(OnClick);
        }

        void OnEnable()
        {
            manager = HistoryManager.Ins;
            if (manager.Count > 0)
            {
                slider.interactable = true;
                button.interactable = true;
                slider.minValue = 0;
                slider.maxValue = manager.Count - 1;
                slider.value = manager.Count - 1;
            }
            else
            {
                slider.interactable = false;
                button.interactable = false;
            }
        }

        void OnClick()
        {
            UIController.Ins.DisablePanel();
            Engine.Ins.SetCmd(Engine.CMD.Rollback, slider.value.ToString());
        }
    }
}
