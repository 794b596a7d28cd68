using UnityEngine;
using UnityEngine.EventSystems;


namespace DalvaRen.UI
{ 
    /// <summary>
    /// A popup that stays selected while shown and hides itself when selection moves elsewhere
    /// while the pointer is not over it.
    /// </summary>
    public class HandlePanelVisibility : MonoBehaviour, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        bool mouseIsOver;

        void OnEnable()
        {
            // Taking selection on enable is what lets a later click outside raise OnDeselect.
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        // click outside
        public void OnDeselect(BaseEventData eventData)
        {
            if (!mouseIsOver)
                gameObject.SetActive(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            mouseIsOver = true;
            // Reselecting on enter and exit keeps the panel as the selected object, so the next
            // outside click still deselects it.
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        // second click. if original deselect in, then the =go= will unavaliable also. then we need enable first. 
        public void OnPointerExit(PointerEventData eventData)
        {
            mouseIsOver = false;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }
}
