/*
 * Mirrors the debug log into an NGUI text list on the same game object. At start it subscribes to
 * the log-added and log-cleared events, then copies the lines already held, so the list begins
 * with the existing history.
 */
using UnityEngine;
using LitJson;
using Digit64 = System.Int64;

/*********************
* NGUI Message Test Output 
*/
public class DebugSystemNGUITextListView : MonoBehaviour
{
    // NGUI가 붙어있는지 테스트
    private UITextList CurTextList = null;
    private UILabel CurLabel = null;


    void Start()
    {
        CurTextList = GetComponent<UITextList>();

        if (CurTextList != null)
        {
            CurLabel = CurTextList.textLabel;

            if (CurLabel != null)
            {
                // Events are hooked only when the list has a text label; the existing lines below
                // are copied either way.
                Melvezo.DebugSystem.LogAdded += new Melvezo.DebugSystem.LogAdded_Handler(DebugSystem_LogAdded);
                Melvezo.DebugSystem.LogCleared += new System.Action(DebugSystem_LogCleared);
            }

            foreach (string Line in Melvezo.DebugSystem.Instance.Logs)
            {
                CurTextList.Add(Line);
            }
        }
    }


    void DebugSystem_LogAdded(string CurText)
    {
        CurTextList.Add(CurText);
    }


    void DebugSystem_LogCleared()
    {
        CurTextList.Clear();
    }


    void OnDestroy()
    {
        // A freshly built delegate still removes the earlier one, because delegates compare equal
        // by target and method. Without this, the static events would keep calling into this
        // component after it is destroyed.
        Melvezo.DebugSystem.LogAdded -= new Melvezo.DebugSystem.LogAdded_Handler(DebugSystem_LogAdded);
        Melvezo.DebugSystem.LogCleared -= new System.Action(DebugSystem_LogCleared);
    }
}
