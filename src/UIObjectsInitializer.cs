using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One-shot layout helper for a screen: the panel is refreshed once (UpdatePanel), and a scroll
/// view marked with InitReady after its cells were made is laid out once on a later frame
/// (UpdateScrollView), when the new cells are in place.
/// </summary>
public class UIObjectsInitializer
{
    /// <summary>
    /// True once UpdatePanel has run.
    /// </summary>
    public bool Initialized { get; private set; }

    HashSet<UIScrollView> readyScrollViews = new HashSet<UIScrollView>();

    public void UpdatePanel(GameObject panelObject)
    {
        foreach (var panel in panelObject.GetComponentsInChildren<UIPanel>(true))
        {
            panel.Refresh();
        }
        Initialized = true;
    }

    public void InitReady(UIScrollView scrollView)
    {
        readyScrollViews.Add(scrollView);
    }

    public bool IsInitReady(UIScrollView scrollView)
    {
        return readyScrollViews.Contains(scrollView);
    }

    public void UpdateScrollView(UIScrollView scrollView, UIGrid grid)
    {
        UpdateScrollView(scrollView, grid, null, true);
    }

    public void UpdateScrollView(UIScrollView scrollView, UIGrid grid, UIPanel panel)
    {
        UpdateScrollView(scrollView, grid, panel, true);
    }

    /// <summary>
    /// Lays the grid out, puts the view back at its start unless resetPosition is false, and
    /// refreshes the panel; the view is no longer marked ready.
    /// </summary>
    public void UpdateScrollView(UIScrollView scrollView, UIGrid grid, UIPanel panel, bool resetPosition)
    {
        grid.Reposition();
        if (resetPosition)
        {
            scrollView.ResetPosition();
        }
        if (panel != null)
        {
            panel.Refresh();
        }
        readyScrollViews.Remove(scrollView);
    }
}
