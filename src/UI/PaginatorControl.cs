/*
 * Lets the gamepad page through the ScrollRectPaginator on the same object. A horizontal paginator
 * uses left/right and any other direction uses up/down. Pages wrap around at both ends, and every
 * page selection plays a sound.
 */
using System;
using HedgehogTeam.EasyTouch;
using UIWidgets;
using UnityEngine;

namespace DalvaRen.UI
{
    [RequireComponent(typeof(ScrollRectPaginator))]
public class PaginatorControl : MonoBehaviour
{
    private ScrollRectPaginator paginator;
    private Func<bool> backKey;
    private Func<bool> forwardKey;

    void Start()
    {
        paginator = GetComponent<ScrollRectPaginator>();
        if (paginator.Direction == PaginatorDirection.Horizontal)
        {
            backKey = ()=> ExtGamepad.Ins.ButtonDown(NesButton.Left);
            forwardKey = ()=> ExtGamepad.Ins.ButtonDown(NesButton.Right);
        }
        else
        {
            backKey = ()=> ExtGamepad.Ins.ButtonDown(NesButton.Up);
            forwardKey = ()=> ExtGamepad.Ins.ButtonDown(NesButton.Down);
        }
        paginator.OnPageSelect.AddListener((index) =>
        {
            AudioManager.Ins.FireEvent(SoundEvent.PageSelect);
        });

    }

    void Update()
    {
        // Back wins when both keys are pressed on the same frame.
        if (backKey())
        {
            if (paginator.CurrentPage > 0)
            {
                paginator.CurrentPage--;
            }
            else
            {
                // Wrap-around example with 3 pages: back from page 0 goes to page 2, and forward
                // from page 2 goes to page 0.
                paginator.CurrentPage = paginator.Pages - 1;
            }
        }
        else if (forwardKey())
        {
            if (paginator.CurrentPage < paginator.Pages - 1)
            {
                paginator.CurrentPage++;
            }
            else
            {
                paginator.CurrentPage = 0;
            }
        }
    }
}
}
