using Melvezo;
using UnityEngine;

/// <summary>
/// Turns NGUI widget callbacks on this object into GameSystem messages, each addressed by a path
/// built once in Start.
/// </summary>
public class UIEEventDispatcher : MonoBehaviour
  {
  public const char PathSeparatorC = '/';

  public string  Base;
  public bool    DebugLogEnabled;
  public bool    PrependPanelPathEnabled = true;
  string         Path;

  #region UI Event Message

  public class Submitted : MessageBase
    {
    }

  //============================================================
  public class Clicked : MessageBase
    {
    }

  //============================================================
  public class DoubleClicked : MessageBase
    {
    }

  //============================================================
  public class Hovered : MessageBase
    {
    public bool Enabled;
    }

  //============================================================
  public class Pressed : MessageBase
    {
    public bool Enabled;
    }

  //============================================================
  public class Selected : MessageBase
    {
    public bool Enabled;
    }

  //============================================================
  public class Scrolled : MessageBase
    {
    public float Delta;
    }

  //============================================================
  public class Dragged : MessageBase
    {
    public Vector2 Delta;
    }

  //============================================================
  public class Dropped : MessageBase
    {
    public GameObject DragAndDropItem;
    }

  //============================================================
  public class StringInputted : MessageBase
    {
    public string Input;
    }

  //============================================================
  public class KeyInputted : MessageBase
    {
    public KeyCode Key;
    }

  //============================================================
  public class SliderChanged : MessageBase
    {
    public float Value;
    }

  //============================================================
  public class StateChanged : MessageBase
    {
    public bool Value;
    }

  //============================================================
  public class PopupListChanged : MessageBase
    {
    public string Value;
    }

  //============================================================
  public class InputChanged : MessageBase
    {
    public string Value;
    }

  //============================================================
  public class InputSubmited : MessageBase
    {
    public string Text;
    }

  #endregion

  //============================================================
  void Start()
    {
    // Path falls back to the object name when Base is empty; with a parent UIPanel named "Shop"
    // and object "Buy" it becomes "Shop/Buy".
    Path = Melvezo.StringExtMethod.IsNullOrEmpty(Base)? gameObject.name: Base;

    if( PrependPanelPathEnabled )
      {
      // Only the nearest UIPanel is prepended, so nested panels add one segment, not a full chain.
      UIPanel panel = this.FindParentComponent<UIPanel>();
      if( panel!=null )
        Path = panel.name+PathSeparatorC+Path;
      }

    // Handlers are added in Start and removed in OnDestroy; messages sent before Start carry a
    // null Path.
    RegisterComponentEventHandler(false);
    }

  //============================================================
  void OnSubmit()
    {
    if( DebugLogEnabled )
      UnityEngine.Debug.Log("UIEEventDispatcher.OnSubmit(): "+Path);

    // The same Path is shared by every message type, so listeners tell events apart by message
    // class, not by address.
    GameSystem.Dispatch(new Submitted(), Path, this);
    }

  //============================================================
  void OnClick()
    {
    if( DebugLogEnabled )
      UnityEngine.Debug.Log("UIEEventDispatcher.OnClick(): "+Path);

    GameSystem.Dispatch(new Clicked(), Path, this);
    }

  //============================================================
  void OnDoubleClick()
    {
    if( DebugLogEnabled )
      UnityEngine.Debug.Log("UIEEventDispatcher.OnDoubleClick(): "+Path);

    GameSystem.Dispatch(new DoubleClicked(), Path, this);
    }

  //============================================================
  void OnHover(bool isOver)
    {
    if( DebugLogEnabled )
      UnityEngine.Debug.Log("UIEEventDispatcher.OnHover(): "+Path);

    // NGUI sends OnHover for both enter and leave; Enabled distinguishes them.
    GameSystem.Dispatch(new Hovered{ Enabled=isOver }, Path, this);
    }

  //============================================================
  void OnPress(bool isPressed)
    {
    if( DebugLogEnabled )
      UnityEngine.Debug.Log("UIEEventDispatcher.OnPress(): "+Path);

    // Sent on both press and release; Enabled is true only on press.
    GameSystem.Dispatch(new Pressed{ Enabled=isPressed }, Path, this);
    }

  //============================================================
  void OnSelect(bool selected)
    {
    if( DebugLogEnabled )
      UnityEngine.Debug.Log("UIEEventDispatcher.OnSelect(): "+Path);

    GameSystem.Dispatch(new Selected{ Enabled=selected }, Path, this);
    }

  //============================================================
  void OnScroll(float delta)
    {
    if( DebugLogEnabled )
      UnityEngine.Debug.Log("UIEEventDispatcher.OnScroll(): "+Path);

    GameSystem.Dispatch(new Scrolled{ Delta=delta }, Path, this);
    }

  //============================================================
  void OnDrag(Vector2 delta)
    {
    if( DebugLogEnabled )
      UnityEngine.Debug.Log("UIEEventDispatcher.OnDrag(): "+Path);

    GameSystem.Dispatch(new Dragged{ Delta=delta }, Path, this);
    }

  //============================================================
  void OnDrop(GameObject go)
    {
    if( DebugLogEnabled )
      UnityEngine.Debug.Log("UIEEventDispatcher.OnDrop(): "+Path);

    GameSystem.Dispatch(new Dropped{ DragAndDropItem=go }, Path, this);
    }

  //============================================================
  void OnInput(string input)
    {
    if( DebugLogEnabled )
      UnityEngine.Debug.Log("UIEEventDispatcher.OnInput(): "+Path);

    GameSystem.Dispatch(new StringInputted{ Input=input }, Path, this);
    }

  //============================================================
  void OnKey(KeyCode key)
    {
    if( DebugLogEnabled )
      UnityEngine.Debug.Log("UIEEventDispatcher.OnKey(): "+Path);

    GameSystem.Dispatch(new KeyInputted{ Key=key }, Path, this);
    }

  //============================================================
  void OnDestroy()
    {
    RegisterComponentEventHandler(true);
    }

  //============================================================
  void Slider_OnChange()
    {
    if( DebugLogEnabled )
      UnityEngine.Debug.Log("UIEEventDispatcher.Slider_OnChange(): "+Path);

    // UIProgressBar.current is only set by NGUI while it runs onChange, so this value is read
    // inside the callback only.
    GameSystem.Dispatch(new SliderChanged{ Value=UIProgressBar.current.value }, Path, this);
    }

  //============================================================
  void Toggle_OnChange()
    {
    if( DebugLogEnabled )
      UnityEngine.Debug.Log("UIEEventDispatcher.Toggle_OnChange(): "+Path);

    // UIToggle.current is valid only during the toggle's onChange callback.
    GameSystem.Dispatch(new StateChanged{ Value=UIToggle.current.value }, Path, this);
    }

  //============================================================
  void PopupList_OnChange()
    {
    if( DebugLogEnabled )
      UnityEngine.Debug.Log("UIEEventDispatcher.PopupList_OnChange(): "+Path);

    GameSystem.Dispatch(new PopupListChanged{ Value=UIPopupList.current.value }, Path, this);
    }

  //============================================================
  void Input_OnChange()
    {
    if( DebugLogEnabled )
      UnityEngine.Debug.Log("UIEEventDispatcher.Input_OnChange(): "+Path);

    GameSystem.Dispatch(new InputChanged{ Value=UIInput.current.value }, Path, this);
    }

  //============================================================
  void Input_OnSubmit()
    {
    if( DebugLogEnabled )
      UnityEngine.Debug.Log("UIEEventDispatcher.Input_OnSubmit(): "+Path);

    // Reads the input's value at submit time; the message field is named Text, unlike the Value in
    // InputChanged.
    GameSystem.Dispatch(new InputSubmited{ Text=UIInput.current.value }, Path, this);
    }

  //============================================================
  void RegisterComponentEventHandler(bool unregister)
    {
    UISlider slider = GetComponent<UISlider>();
    if( slider!=null )
      {
      if( unregister )
        EventDelegate.Remove(slider.onChange, Slider_OnChange);
      else
        EventDelegate.Add(slider.onChange, Slider_OnChange);
      }

    UIToggle toggle = GetComponent<UIToggle>();
    if( toggle!=null )
      {
      if( unregister )
        EventDelegate.Remove(toggle.onChange, Toggle_OnChange);
      else
        EventDelegate.Add(toggle.onChange, Toggle_OnChange);
      }

    UIPopupList popupList = GetComponent<UIPopupList>();
    if( popupList!=null )
      {
      if( unregister )
        EventDelegate.Remove(popupList.onChange, PopupList_OnChange);
      else
        EventDelegate.Add(popupList.onChange, PopupList_OnChange);
      }

    // UIInput forwards two events, so both delegates are added or removed together to keep them in
    // step.
    UIInput input = GetComponent<UIInput>();
    if( input!=null )
      {
      if( unregister )
        {
        EventDelegate.Remove(input.onChange,   Input_OnChange);
        EventDelegate.Remove(input.onSubmit,   Input_OnSubmit);
        }
      else
        {
        EventDelegate.Add(input.onChange, Input_OnChange);
        EventDelegate.Add(input.onSubmit, Input_OnSubmit);
        }
      }
    }
  }
