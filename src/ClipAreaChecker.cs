using UnityEngine;
using System.Collections.Generic;
using WaterToss;

/// <summary>
/// Asks each cell of a scroll list to refresh, which is how cells start loading images when
/// visible.
/// </summary>
public class ClipAreaChecker
{
    #region Properties

    public UIScrollView ScrollView { get; set; }
    public UIGrid Grid { get; set; }
    public Vector3 LastPos { get; set; }
    
    #endregion
    
    public void UpdateInClipArea<T>(List<T> customCells)
    {
        // Both ScrollView and Grid must be set even though only the cells are used; otherwise
        // nothing updates.
        if (ScrollView == null)
        {
            Debug.LogWarning("ClipAreaChecker - ScrollView Is Null!");
            return;
        }
        if (Grid == null)
        {
            Debug.LogWarning("ClipAreaChecker - Grid Is Null!");
            return;
        }
        
        for (int i = 0; i < customCells.Count; i++)
        {
            // Items that are not UIBaseCustomCell are skipped without error.
            UIBaseCustomCell uiBaseCustomCell = customCells[i] as UIBaseCustomCell;
            
            if (uiBaseCustomCell != null)
            {
                uiBaseCustomCell.UpdateInClipArea();
            }
        }
    }
}
