/*
 * A scroll view that passes wheel events to the parent's TexEditorController instead of scrolling
 * its own content.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DalvaRen.Utils;

namespace DalvaRen.UI
{
    public class ScrollRectWithoutWheel : ScrollRect
    {
        public override void OnScroll(PointerEventData data)
        {
            transform.parent.GetComponent<TexEditorController>().OnScroll(data);
        }
    }
}
