// Stand-in for Unity's UnityEngine.EventSystems: the event system keeps the selection, and each frame turns the
// pointer stand-in's click into pointer down/up/click events that reach the handler interfaces, as the input module does.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class BaseEventData
    {
        protected readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public bool used { get; private set; }
        public void Use() { used = true; }
        public GameObject selectedObject
        {
            get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
            set { m_EventSystem?.SetSelectedGameObject(value, this); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public Camera pressEventCamera { get; set; }
        public Camera enterEventCamera { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerEnter { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public Vector3 worldPosition;
        public Vector2 screenPosition;
        /// <summary>
        /// Only gameObject is checked here; Unity's isValid also needs a non-null module.
        /// </summary>
        public bool isValid { get { return gameObject != null; } }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        /// <summary>
        /// Raycast adds nothing and eventCamera gives null in this stub; in Unity both are abstract
        /// and each raycaster supplies them.
        /// </summary>
        public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
        public virtual Camera eventCamera { get { return null; } }
    }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected, Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel }

    /// <summary>
    /// Entries for Drag, Drop, Scroll, Move, BeginDrag, EndDrag, Cancel and the other types not
    /// implemented here never fire, unlike Unity's EventTrigger, which handles them all.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, ISubmitHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
        private List<Entry> m_Delegates;
        public List<Entry> triggers { get { return m_Delegates ?? (m_Delegates = new List<Entry>()); } set { m_Delegates = value; } }
        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var e in triggers.ToArray())
            {
                if (e.eventID == id) e.callback?.Invoke(eventData);
            }
        }
        public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
        public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
        public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
        public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
        public virtual void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
        public virtual void OnSelect(BaseEventData eventData) { Execute(EventTriggerType.Select, eventData); }
        public virtual void OnDeselect(BaseEventData eventData) { Execute(EventTriggerType.Deselect, eventData); }
        public virtual void OnSubmit(BaseEventData eventData) { Execute(EventTriggerType.Submit, eventData); }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            bool any = false;
            foreach (var c in target.GetComponents<Component>())
            {
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled))
                {
                    // A handler that throws ends the loop and reaches the caller here; Unity
                    // catches and logs the exception and goes on.
                    functor(h, eventData);
                    any = true;
                }
            }
            return any;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                foreach (var c in t.gameObject.GetComponents<Component>())
                {
                    if (c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)) return t.gameObject;
                }
            }
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var go = GetEventHandler<T>(root);
            if (go != null) Execute(go, eventData, functor);
            return go;
        }
    }

    public class BaseInputModule : UIBehaviour { }

    public class StandaloneInputModule : BaseInputModule { }

    /// <summary>
    /// Keeps the selected object and, in Update, sends the pointer events of the frame's click (the pointer stand-in's
    /// `click NAME`) to the active object of that name: enter, down (after dropping a selection it does not hold),
    /// up, click, then selection of the object that handles ISelectHandler, as Unity's input module does.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static EventSystem s_Current;
        public static EventSystem current { get { return s_Current; } set { s_Current = value; } }
        public GameObject firstSelectedGameObject;
        public int pixelDragThreshold = 10;
        public bool sendNavigationEvents = true;
        private GameObject m_Selected;
        /// <summary>The selected object; null once it is destroyed.</summary>
        public GameObject currentSelectedGameObject { get { return m_Selected ? m_Selected : null; } private set { m_Selected = value; } }
        public bool alreadySelecting { get; private set; }
        private GameObject hovered;

        protected override void Awake() { if (s_Current == null) s_Current = this; }
        /// <summary>
        /// The last system enabled becomes current, and disabling it leaves current null; Unity
        /// keeps a list, keeps the first enabled one current and falls back to the next.
        /// </summary>
        protected override void OnEnable() { s_Current = this; }
        protected override void OnDisable() { if (s_Current == this) s_Current = null; }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A nested call returns silently here, where Unity logs an error.
            if (alreadySelecting || ReferenceEquals(selected, currentSelectedGameObject)) return;
            alreadySelecting = true;
            var old = currentSelectedGameObject;
            // Set before the deselect event, so OnDeselect already sees the new selection; Unity
            // sends deselect while the old object is still selected.
            currentSelectedGameObject = selected;
            ExecuteEvents.Execute<IDeselectHandler>(old, pointer, (h, d) => h.OnDeselect(d));
            ExecuteEvents.Execute<ISelectHandler>(selected, pointer, (h, d) => h.OnSelect(d));
            alreadySelecting = false;
        }

        /// <summary>The UI object under the pointer this frame: the click target when it is an active UI object.</summary>
        public static GameObject PointerTarget()
        {
            var go = Input.pointerObject;
            return go != null && go.transform is RectTransform ? go : null;
        }

        public bool IsPointerOverGameObject() { return PointerTarget() != null; }

        public bool IsPointerOverGameObject(int pointerId) { return IsPointerOverGameObject(); }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            var go = PointerTarget();
            // Only the pointer target is reported, with no raycaster asked; Unity gathers and
            // sorts the hits of every active raycaster.
            if (go != null) raycastResults.Add(new RaycastResult { gameObject = go, screenPosition = eventData.position });
        }

        protected virtual void Update()
        {
            if (current != this) return;
            var target = PointerTarget();
            if (target == null)
            {
                if (hovered != null)
                {
                    ExecuteEvents.ExecuteHierarchy<IPointerExitHandler>(hovered, new PointerEventData(this), (h, d) => h.OnPointerExit((PointerEventData)d));
                    hovered = null;
                }
                return;
            }
            Click(target, Input.pointerButton == 1 ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left);
        }

        /// <summary>One press and release of the pointer on target.</summary>
        public void Click(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            var ped = new PointerEventData(this) { button = button, position = Input.mousePosition, pointerEnter = target, clickCount = 1 };
            ped.pointerCurrentRaycast = new RaycastResult { gameObject = target };
            if (hovered != target)
            {
                if (hovered != null) ExecuteEvents.ExecuteHierarchy<IPointerExitHandler>(hovered, ped, (h, d) => h.OnPointerExit((PointerEventData)d));
                ExecuteEvents.ExecuteHierarchy<IPointerEnterHandler>(target, ped, (h, d) => h.OnPointerEnter((PointerEventData)d));
                hovered = target;
            }
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(target) != currentSelectedGameObject) SetSelectedGameObject(null, ped);
            var press = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(target, ped, (h, d) => h.OnPointerDown((PointerEventData)d));
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            ped.pointerPress = press ?? clickHandler;
            ExecuteEvents.ExecuteHierarchy<IPointerUpHandler>(target, ped, (h, d) => h.OnPointerUp((PointerEventData)d));
            // Sent on every click, without Unity's check that the release lands on the pressed
            // object.
            if (clickHandler != null) ExecuteEvents.Execute<IPointerClickHandler>(clickHandler, ped, (h, d) => h.OnPointerClick((PointerEventData)d));
            var sel = ExecuteEvents.GetEventHandler<ISelectHandler>(target);
            // Unity's input module does not select here; selection comes from handlers such as
            // Selectable.OnPointerDown.
            if (sel != null) SetSelectedGameObject(sel, ped);
        }
    }
}
