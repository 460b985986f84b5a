using UnityEngine;
using Melvezo;
using WaterToss;

/// <summary>
/// Shows login failure banners and a loading indicator that blocks the Escape key while it is
/// visible.
/// </summary>
public class SystemMessageController : Module
{
    #region Scene Injections
    [SceneInjection("SystemMessage_Panel", "Message_Marker")]
    private Transform systemMessageMarker;
    [SceneInjection("SystemMessage_Panel", "Message_Label")]
    private UILabel systemMessageLabel;

    // for waiting progress
    [SceneInjection("SystemMessage_Panel", "WaitingIndicator_Marker")]
    private GameObject waitingIndicatorObject;
    [SceneInjection("SystemMessage_Panel", "Description_Label")]
    private UILabel descLabel;
    #endregion

    private bool bShouldDisplay = true;

    #region Public Properties
    public bool DisplaySystemMessage
    {
        get { return bShouldDisplay; }
        set { bShouldDisplay = value; }
    }
    #endregion

    #region Game Engine
    public override void Update()
    {

    }
    #endregion

    #region Module Functions
    public override void OnRegistered()
    {
        systemMessageMarker.gameObject.SetActive(false);
        waitingIndicatorObject.gameObject.SetActive(false);

        // Retail builds never show system message banners, though the loading indicator still
        // works.
        if(GameSystem.config.GetBool("Retail"))
            DisplaySystemMessage = false;
    }
    #endregion

    #region Public Functions
    public void ShowWaitingIndicator(bool show, bool showDesc = false)
    {
        waitingIndicatorObject.SetActive(show);

        if(show)
        {
            // The description label is changed only when showing; hiding leaves its state until
            // the next show.
            descLabel.gameObject.SetActive(showDesc);
        }
    }

    public bool IsIndicating()
    {
        return waitingIndicatorObject.gameObject.activeSelf;
    }
    #endregion

    #region Class & Handler
    public class ShowLoadingIndicator : MessageBase
    {
        public bool IsBlocking;
        public bool ShowingDesc;
    }

    [Handler(KeyCode.Escape, HandlerPriority.VeryEarly)]
    public bool Handler_KeyPressed_Down_Escape(InputModule.KeyDowned e)
    {
        // Returning true consumes Escape at very-early priority while loading, so no later handler
        // acts on it.
        if(IsIndicating())
            return true;

        return false;
    }

    [Handler]
    public void Handler_ShowIndicator(ShowLoadingIndicator e)
    {
        ShowWaitingIndicator(e.IsBlocking, e.ShowingDesc);
    }

    /// <summary>
    /// Both this handler and the next react to the same failed-login event; each starts a banner
    /// tween on the same marker, so the later one overwrites the text.
    /// </summary>
    [Handler]
    public void Handler(LoginController.LoginFinished e)
    {
        if(e.Succeeded == false)
        {
            string msg = Model.strings.Format(1269094717u);
            
            ShowSystemMessage(msg);
        }
    }

    [Handler]
    public void Handler_DidFinishLogin(LoginController.LoginFinished e)
    {
        if(e.Succeeded == false)
        {
            string msg = Model.strings.Format(1287723315u);

            ShowSystemMessage(msg);
        }
    }
    #endregion

    #region Private Functions
    void ShowSystemMessage(string msg)
    {
        if(bShouldDisplay == false)
            return;

        systemMessageLabel.text = msg;
        systemMessageMarker.gameObject.SetActive(true);

        // The banner drops from y=300 to -100 in 0.4s, stays 3s, then rises back; the marker stays
        // active while off-screen.
        var tween = TweenPosition.Begin(systemMessageMarker.gameObject, 0.4f, new Vector3(0, -100f, 0));
        tween.from = new Vector3(0, 300f, 0);
        tween.delay = 0f;
        tween.method = UITweener.Method.EaseOut;
        EventDelegate.Add(tween.onFinished, () => {
            var tween2 = TweenPosition.Begin(systemMessageMarker.gameObject, 0.4f, new Vector3(0, 300f, 0));
            tween2.delay = 3f;
            tween2.method = UITweener.Method.EaseIn;
        }, true);
    }
    #endregion
}
