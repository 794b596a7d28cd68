 /*
  * Pads the trailing margin of a GameTileView's layout so the last page spans as many blocks as a
  * full page. Start splits a symmetric margin into four sides, records the original trailing
  * margin and computes the padding. The padding is recomputed whenever the ScrollRect or the
  * Container resizes, or when BlocksPerPage changes. OnDestroy removes the resize listeners.
  */
 using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

namespace DalvaRen.UI
{
using System.Collections;

/// <summary>
/// GridView with pagination.
/// </summary>
public class PaginatorFix : MonoBehaviour
{
    /// <summary>
    /// ListView component.
    /// </summary>
    public GameTileView ListView;

    [SerializeField]
    private int blocksPerPage = 4;


    /// <summary>
    /// Blocks (columns for vertical setup, rows for horizontal setup) per page.
    /// </summary>
    public int BlocksPerPage
    {
        get
        {
            return blocksPerPage;
        }

        set
        {
            blocksPerPage = value;
            // Changing the page size recomputes the padding right away.
            UpdateMargin();
        }
    }

    private ScrollRectPaginator Paginator;

    private EasyLayoutNS.EasyLayout Layout;

    private float defaultMargin;

    protected void Start()
    {
        Paginator = GetComponent<ScrollRectPaginator>();

        ListView.Init();

        Layout = ListView.Layout;

        // Symmetric layouts derive all sides from Margin. Turning that off keeps the same values
        // but allows the trailing side alone to be changed.
        if (Layout.Symmetric)
        {
            var m = Layout.Margin;

            Layout.Symmetric = false;

            Layout.MarginLeft = m.x;
            Layout.MarginRight = m.x;
            Layout.MarginTop = m.y;
            Layout.MarginBottom = m.y;
        }

        // The base margin that padding is added to. Each recalculation starts from it, so padding
        // never piles up.
        defaultMargin = ListView.IsHorizontal() ? Layout.MarginRight : Layout.MarginBottom;

        UpdateMargin();

        AddListeners();
    }

    protected void OnDestroy()
    {
        RemoveListeners();
    }

    private void AddListeners()
    {
        if (ListView == null)
        {
            return;
        }

        if (ListView.ScrollRect != null)
        {
            ListView.ScrollRect
                .GetOrAddComponent<ResizeListener>()
                .OnResize.AddListener(UpdateMargin);
        }

        if (ListView.Container != null)
        {
            var resize = ListView.Container.GetOrAddComponent<ResizeListener>();

            if (resize != null)
            {
                resize.OnResize.AddListener(UpdateMargin);
            }
        }
    }

    private void RemoveListeners()
    {
        if (ListView == null)
        {
            return;
        }

        if (ListView.ScrollRect != null)
        {
            var resize = ListView.ScrollRect.GetComponent<ResizeListener>();
            if (resize != null)
            {
                resize.OnResize.RemoveListener(UpdateMargin);
            }
        }

        if (ListView.Container != null)
        {
            var resize = ListView.Container.GetComponent<ResizeListener>();
            if (resize != null)
            {
                resize.OnResize.RemoveListener(UpdateMargin);
            }
        }
    }

    private void UpdateMargin()
    {
        StartCoroutine(CoUpdateMargin());
    }

    private IEnumerator CoUpdateMargin()
    {
        yield return null;
        yield return null;

        var itemSize = (ListView.DefaultItem.transform as RectTransform).rect.size;
        var itemsPerBlock = ListView.GetItemsPerBlock();
        var itemsPerPage = itemsPerBlock * BlocksPerPage;
        // Worked example: 3 items per block and 4 blocks per page give 12 items per page. With 17
        // items the remainder is 5, so floor((12 - 5) / 3) = 2 blocks of padding. With 24 or 0
        // items the remainder is 0, which is treated as a full page, so no padding is added.
        var itemsAdditional = ListView.GetItemsCount() % itemsPerPage;

        if (itemsAdditional == 0)
        {
            itemsAdditional = itemsPerPage;
        }

        var blocksAdditional = Mathf.FloorToInt((itemsPerPage - itemsAdditional) / itemsPerBlock);

        if (ListView.IsHorizontal())
        {
            // A horizontal list pads its right margin by item widths plus x spacing. Otherwise the
            // bottom margin is padded by item heights plus y spacing.
            float height = blocksAdditional * itemSize.x;
            
            if (blocksAdditional > 0)
            {
                height += blocksAdditional * Layout.Spacing.x;
            }

            Layout.MarginRight = height + defaultMargin;
        }
        else
        {
            float height = blocksAdditional * itemSize.y;
            
            if (blocksAdditional > 0)
            {
                height += blocksAdditional * Layout.Spacing.y;
            }

            Layout.MarginBottom = height + defaultMargin;
        }
    }
}
}
