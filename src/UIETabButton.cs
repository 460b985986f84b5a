using Melvezo;
using UnityEngine;

//============================================================
public class UIETabButton:MonoBehaviour
  {
  public UIETab  TargetTab;

  //============================================================
  void Awake()
    {
    // Checks only that a UIButton is present; the click itself is received through OnClick.
    UIButton button = GetComponent<UIButton>();
    if( button==null )
      {
      Debug.LogError("UIETabButton.Awake(): Can't fine the Button: "+name);
      return;
      }
    }

  //============================================================
  void OnClick()
    {
    if( TargetTab!=null )
      TargetTab.Activate();
    }
  }
