using Melvezo;
using UnityEngine;

/// <summary> UIETab
/// </summary>
public class UIETab : MonoBehaviour
{
    public string TabName;

    // 텝이 달려있는 부모 오브젝트를 받아 TabName으로 텝을 고른다.
    public static void Activate(GameObject parent, string tabName)
    { 
        // Only direct children are searched; the first matching TabName wins.
        Transform parentT = parent.transform;
        for( int ii=0; ii<parentT.childCount; ++ii )
        {
            Transform tabT = parentT.GetChild(ii);

            UIETab tab = tabT.GetComponent<UIETab>();
            if( tab == null )
                continue;

            if( tab.TabName == tabName )
            {
                tab.Activate();
                return;
            }
        }
        // Reached only when no child has that TabName.
        Debug.LogError("UIETab.Activate(): No Such Tab: "+tabName);
    }

    public void Activate()
    { 
        // Turns this tab on, then every sibling carrying UIETab off; siblings without one are left
        // alone.
        gameObject.SetActive(true);

        Transform parentT = transform.parent;
        for( int ii=0; ii<parentT.childCount; ++ii )
        {
            Transform tabT = parentT.GetChild(ii);

            UIETab tab = tabT.GetComponent<UIETab>();
            if( tab == null )
                continue;

            if(tab == this)
                continue;

            tab.gameObject.SetActive(false);
        }
    }
}
