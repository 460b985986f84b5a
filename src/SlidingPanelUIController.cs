using UnityEngine;
using System;

/// <summary>
/// Base for panels that slide in and out, blocking input while a tween runs and optionally closing
/// by background tap or Escape.
/// </summary>
public class SlidingPanelUIController : Melvezo.Module
{
    // 멤버 변수

    GameObject  openPanel;
    UIWidget    backgroundSlidingPanel;

    private bool _isSliding = false;
    protected bool IsSliding
    {
        get
        {
            return _isSliding;
        }
        private set
        {
            _isSliding = value;
        }
    }

    string      layerName = string.Empty;
    protected string LayerName
    {
        get
        {
            return layerName;
        }
    }

    private bool _canCloseBack;
    protected bool CloseBackEnabled
    {
        get
        {
            return _canCloseBack;
        }
        set
        {
            _canCloseBack = value;
        }
    }

    public override void Update()
    {
        base.Update();
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
    }

    public override void OnRegistered()
    {
        base.OnRegistered();
    }

    public override void OnUnregistering()
    {
        base.OnUnregistering();
    }

    //  public methods
    public void InitSlidingPanel(string layerName , GameObject openPanel, UIWidget slidingPanel = null, bool resoundCloseBack = true)
    {
        this.layerName = layerName;
        this.openPanel = openPanel;
        this.backgroundSlidingPanel = slidingPanel;
        CloseBackEnabled = resoundCloseBack;
    }

    #region SlidingPanel Action Methods

    protected virtual void BeginPanelInnerTween( bool shouldResoundAudio = true , bool shouldTweenBackground = true , float slidingSpeed = 1500f)
    {
        // InputBlock stays visible until OnFinishPanelInnerTween, so taps during the slide are
        // ignored.
        UIELayerManager.SetVisible("InputBlock", true);

        if (shouldResoundAudio)
        {
            MasterAudio.PlaySound("SelectStage_Beep");
        }
        
        InnerTween(slidingSpeed, shouldTweenBackground);
    }

    protected virtual void OnFinishPanelInnerTween()
    {
        UIELayerManager.SetVisible("InputBlock", false);
        IsSliding = false;

    }

    /// <summary>
    /// Hides the layer only when the slide-out finishes; shouldResoundAudio is passed on as the
    /// background flag, so false also skips moving the background.
    /// </summary>
    protected virtual void BeginPanelOuterTween(bool shouldResoundAudio = true , float slidingSpeed = 1500f)
    {
        UIELayerManager.SetVisible("InputBlock", true);

        // banner 리로드 멈추기 
        Melvezo.GameSystem.Dispatch(new Melvezo.WebModule.StopAllDownload());

        OuterTween(slidingSpeed, shouldResoundAudio);

    }

    protected virtual void OnFinishPanelOuterTween()
    {
        UIELayerManager.SetVisible("InputBlock", false);
        // An empty layer name leaves layer visibility to the caller.
        if (!string.IsNullOrEmpty(layerName))
        {
            UIELayerManager.SetVisible(layerName, false);
        }

        IsSliding = false;
    }
    #endregion

    /// <summary>
    /// Returning false lets the Escape and background-tap events go to other handlers.
    /// </summary>
    protected virtual bool ClosePanel()
    {
        if (!CanCloseBack()) return false;

        MasterAudio.PlaySound("Popup_Closed");
        BeginPanelOuterTween();
        return true;
    }

    [Melvezo.Handler("SlidingPanel/Background_Input")]
    public bool Handler_Background_Input(UIEEventDispatcher.Clicked e)
    {
        return ClosePanel();
    }

    [Melvezo.Handler(KeyCode.Escape)]
    public bool Handler_KeyPressed_Down_Escape(Melvezo.InputModule.KeyDowned e)
    {
        return ClosePanel();
    }

    #region  Inner Method

    private void InnerTween(float tweenSpeed, bool shouldTweenbackground)
    {
        InnerPanel(openPanel, tweenSpeed);

        if (shouldTweenbackground)
        {
            InnerBackground(backgroundSlidingPanel);
        }

        IsSliding = true;
    }

    private void OuterTween(float tweenSpeed, bool shouldTweenbackground)
    {
        OuterPanel(openPanel, tweenSpeed);

        if (shouldTweenbackground)
        {
            OuterBackground(backgroundSlidingPanel);
        }

        IsSliding = true;
    }

    /// <summary>
    /// Closing needs the option enabled, a named visible layer and no slide in progress, so a
    /// repeated Escape does not start a second out tween.
    /// </summary>
    protected bool CanCloseBack()
    {
        if (CloseBackEnabled == false)
        {
            return false;
        }
        
        if (string.IsNullOrEmpty(layerName))
        {
            return false;
        }
        if (UIELayerManager.GetVisible(layerName) == false)
        {
            return false;
        }
        
        if (IsSliding)
        {
            return false;
        }
        return true;
    }


    private void InnerPanel(GameObject panel, float tweenSpeed)
    {
        TweenPosition tweenPosition = TweenMaker.PanelInner(panel, Vector3.zero, tweenSpeed);
        // The final true registers the callback as one-shot so reused tweens do not fire old
        // finish handlers.
        EventDelegate.Add(tweenPosition.onFinished, new EventDelegate.Callback(OnFinishPanelInnerTween), true);
    }

    private void InnerBackground(UIWidget backgroundSlidingPanelWidget)
    {
        // 투명도 조절없이 자리 이동만 있어서... OnFinishPanelInnerTween() 호출 하지 않는다.
        if (backgroundSlidingPanelWidget != null)
        {
            TweenMaker.BackgroundInner(backgroundSlidingPanelWidget);
        }    
    }

    private void OuterPanel(GameObject panel, float tweenSpeed)
    {
        TweenPosition tweenPosition = TweenMaker.PanelOuter(panel, Vector3.zero, tweenSpeed);
        EventDelegate.Add(tweenPosition.onFinished, new EventDelegate.Callback(OnFinishPanelOuterTween), true);
    }
    
    private void OuterBackground(UIWidget backgroundSlidingPanelWidget)
    {
        if (backgroundSlidingPanelWidget != null)
        {
            TweenMaker.BackgroundOuter(backgroundSlidingPanelWidget);
        }
    }
    #endregion
}
