using System;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

/// <summary>
/// A layer sorted by Priority under UIELayerManager; the manager writes LayerIndex, ZFrom and ZTo.
/// </summary>
public class UIELayer : MonoBehaviour
  {
  public delegate void EnableDelegate(UIELayer layer, bool enabled);
  public EnableDelegate EnableDlgt;
  public string Name;
  public int Priority;
  public int LayerIndex;
  public float ZFrom;
  public float ZTo;
  public bool SuppressorEnabled=true;
  public int ZSpread=2;

  /// <summary>
  /// EnableDlgt lets one listener observe activation changes; assigning it replaces any earlier
  /// listener.
  /// </summary>
  void OnEnable()
    {
    if( EnableDlgt!=null )
      EnableDlgt(this, true);
    }

  void OnDisable()
    {
    if( EnableDlgt!=null )
      EnableDlgt(this, false);
    }

  void OnDestroy()
    {
    // Removing from the manager list also triggers a Reposition of the remaining layers.
    UIELayerManager.RemoveLayer(this);
    }
  }

/// <summary>
/// Singleton that collects every UIELayer below its own object, orders them and spaces them along
/// Z.
/// </summary>
public class UIELayerManager: MonoBehaviour, IFirstAwake
  {
  public static UIELayerManager Instance;

  public bool RepositionRequest;
  public List<UIELayer> LayerList = new List<UIELayer>();

  public class Showing: MessageBase
    {
    public bool Visible;
    }

  public class Showed: MessageBase
    {
    public bool Visible;
    }

  /// <summary>
  /// Runs through IFirstAwake and also through Awake; Initialze only acts on first call per
  /// instance, so the double path is harmless.
  /// </summary>
  int IFirstAwake.FirstAwakePriority { get { return 3000; } }
  #region API

  void IFirstAwake.FirstAwake()
    {
    if( !enabled )
      return;

    Initialze();
    }

  //============================================================
  void Awake()
    {
    if( !enabled )
      return;

    Initialze();
    }

  //============================================================
  void Start()
    {
    Reposition();
    }

  //============================================================
  void Update()
    {
    // Lets other code ask for a rebuild that runs once on the next frame instead of immediately.
    if( RepositionRequest )
      {
      RepositionRequest=false;
      Reposition();
      }
    }

  //============================================================
  void OnDestroy()
    {
    // Inside the editor Instance is kept after destroy.
    if( !Application.isEditor && Instance==this )
      Instance=null;
    }

  //============================================================
  public static bool GetVisible(string layerName)
    {
    UIELayer layer = Find(layerName);
    if( layer!=null )
      return layer.gameObject.activeSelf;

    Debug.LogError("UIELayerManager.GetVisible(): Can't find layer("+layerName+")");
    return false;
    }

  //============================================================
  public static void SetVisible(string layerName, bool visible)
    {
    UIELayer layer = Find(layerName);
    if( layer==null )
      {
      Debug.LogError("UIELayerManager.SetVisible(): Can't find layer("+layerName+")");
      return;
      }

    if( layer.gameObject.activeSelf==visible )
      return;

    // Showing goes out before the change and Showed after, so listeners can prepare and then
    // react.
    GameSystem.Dispatch(new Showing{Visible=visible}, layerName);
    layer.gameObject.SetActive(visible);
    GameSystem.Dispatch(new Showed{Visible=visible}, layerName);
    }

  //============================================================
  public static void SetAllVisible(bool visible, bool bypassDispatching=false)
    {
    // Requires Instance; skips layers already in the requested state, so no messages go out for
    // them.
    for( int ii=0; ii<Instance.LayerList.Count; ++ii )
      {
      UIELayer layer = Instance.LayerList[ii];
      if( layer.gameObject.activeSelf!=visible )
        {
        if( !bypassDispatching )
          GameSystem.Dispatch(new Showing{Visible=visible}, layer.Name);
        layer.gameObject.SetActive(visible);
        if( !bypassDispatching )
          GameSystem.Dispatch(new Showed{Visible=visible}, layer.Name);
        }
      }
    }

  //============================================================
  public static void ToggleVisible(string layerName)
    {
    // toggle target layer's visibility
    bool visible = GetVisible(layerName);
    SetVisible(layerName, !visible);
    }

  //============================================================
  public static bool IsSuppressed(string layerName)
    {
    string findLayerName = layerName;
    // The local copy is what the lambda captures.
    int layerIndex = Instance.LayerList.FindIndex(ll => ll.Name==findLayerName);
    if( layerIndex==-1 )
      {
      Debug.LogError("UIELayerManager.IsSuppressed(): Can't find layer("+findLayerName+")");
      // An unknown layer counts as suppressed.
      return true;
      }

    // Lower list indices have lower Priority; any active earlier layer with SuppressorEnabled
    // suppresses this one.
    for( int ii=layerIndex-1; ii>=0; --ii )
      {
      UIELayer layerBefore = Instance.LayerList[ii];
      if( layerBefore.gameObject.activeSelf && layerBefore.SuppressorEnabled )
        return true;
      }

    return false;
    }

  //============================================================
  public static GameObject FindGameObject(string layerName)
    {
    string findLayerName=layerName;
    UIELayer layer = Instance.LayerList.Find(ll => ll.Name==findLayerName);
    if( layer!=null )
      return layer.gameObject;

    Debug.LogError("UIELayerManager.FindLayerVisible(): Can't find layer("+findLayerName+")");
    return null;
    }

  //============================================================
  public static void RemoveLayer(UIELayer layer)
    {
    if( Instance==null )
      return;

    // The dying layer is still a child at this point, so the rebuild waits for the next frame.
    if( Instance.LayerList.Remove(layer) )
      Instance.RepositionRequest=true;
    }

  //============================================================
  public static void Reposition()
    {
    if( Instance==null )
      {
      Debug.LogError("UIELayerManager.Reposition(): Not Initialized");
      return;
      }

    List<UIELayer> layerList = Instance.LayerList;
    // The list is rebuilt from the hierarchy on every call, including inactive children, so manual
    // entries are discarded.
    layerList.Clear();
    layerList.AddRange(Instance.gameObject.GetComponentsInChildren<UIELayer>(true));
    // Ascending Priority; the subtraction can overflow for priorities near the int limits.
    layerList.Sort((UIELayer a, UIELayer b) => {return a.Priority-b.Priority; });

    if( layerList.IsEmpty() )
      return;

    int zIndex = 0;
    for( int ii=0; ii<layerList.Count; ++ii )
      {
      UIELayer layer = layerList[ii];

      Transform transform = layer.transform;

      // Each layer takes a block of 2*ZSpread+2 units; with ZSpread 2 the first layer sits at z 3
      // spanning 1..5, the next at z 9 spanning 7..11.
      int z = zIndex+1+layer.ZSpread;
      zIndex += layer.ZSpread*2+1+1;

      transform.localPosition = transform.localPosition.OverrideZ(z);

      layer.LayerIndex = ii;
      layer.ZFrom = z-layer.ZSpread;
      layer.ZTo = z+layer.ZSpread;
      }
    }

  #endregion
  #region Debug

  //============================================================
  public static void Debug_MakeLayerVisible(string layerName)
    {
    string makeLayerName=layerName;

    if( Instance==null )
      return;

    UIELayer layer = Instance.LayerList.Find(ll => ll.Name==makeLayerName);
    if( layer==null )
      return;

    layer.gameObject.SetActive(true);
    }

  #endregion

  //==============================================================
  void Initialze()
    {
    // The first instance wins and builds the layer list; later ones only log a warning.
    if( Instance == null )
      {
      // I want an access from any components!!!
      Instance = this;
      Reposition();
      }
    else if( Instance != this )
      {
      Debug.LogWarning("UIELayerManager: There must be one Singleton");
      }
    }

  static UIELayer Find(string layerName)
    {
    // Returns the first layer with that name; duplicate names make the rest unreachable by name.
    return Instance.LayerList.Find(ll => ll.Name==layerName);
    }
  }
