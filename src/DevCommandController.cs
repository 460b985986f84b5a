using Melvezo;

using static WaterToss.Model;

/// <summary>
/// Debug key and button handlers. Most of the key handlers only act when the build is not flagged
/// retail.
/// </summary>
public class DevCommandController : Module
{
    [Injection]
    WaterTossController tossCtrl;
    [Injection]
    AchievementController achvCtrl;

    public DevCommandController()
        :base()
    {}

    public override void Update()
    {
    }

    [SceneInjection("UIRoot", "MainMenu_Panel", "B01_Button", "Label")]
    UILabel B01BtnLabel;
    [SceneInjection("UIRoot", "MainMenu_Panel", "Number_PopupList")]
    UIPopupList numberText;

    public override void OnRegistered()
    {}

    [Handler(UnityEngine.KeyCode.F7)]
    public void Handler_F7(Melvezo.InputModule.KeyDowned message)
    {
    }

    [Handler(UnityEngine.KeyCode.F8)]
    public void Handler_F8(Melvezo.InputModule.KeyDowned message)
    {
        if (!GameSystem.config.GetBool("Retail"))
            waterTank.Reset();
    }

    [Handler(UnityEngine.KeyCode.F9)]
    public void Handler_F9(Melvezo.InputModule.KeyDowned message)
    {
    }

    [Handler(UnityEngine.KeyCode.F11)]
    public void Hander_F11(Melvezo.InputModule.KeyDowned message)
    {
        if (!GameSystem.config.GetBool("Retail"))
            waterTank.IsAirBlobFlowHandling = pumpButton.Push();
    }

    [Handler(UnityEngine.KeyCode.F11)]
    public void Hander_F11(Melvezo.InputModule.KeyUpped message)
    {
        if (!GameSystem.config.GetBool("Retail"))
            pumpButton.Release();
    }

    [Handler(UnityEngine.KeyCode.F12)]
    public void Handler_F12(Melvezo.InputModule.KeyDowned message)
    {
        if (!UnityEngine.Application.isEditor)
            return;

        // Finds the first unused numbered name, so existing captures are never overwritten.
        ResourcesEx.AssureDirectory("Screenshot/");

        int cnt = 0;
        string fileName;
        while (true)
        {
            // D03 pads to three digits, e.g. Capture007.png; past 999 names simply grow longer.
            fileName = string.Format("Screenshot/Capture{0:D03}.png", cnt++);
            if (!(System.IO.File.Exists(fileName)))
                break;
        }

        UnityEngine.Application.CaptureScreenshot(fileName);

        UnityEngine.Debug.Log("Screenshot Captured: " + fileName);
    }

    [Handler(UnityEngine.KeyCode.T)]
    public void Handler_T(Melvezo.InputModule.KeyDowned message)
    {
    }

    [Handler("UI_Panel/RightAction1_Button")]
    public void Handler_UI_Panel_WaterJet_Button(UIEEventDispatcher.Clicked message)
    {
    }

    [Handler("UI_Panel/RightAction2_Button")]
    public void Handler_UI_Panel_WaterJet2_Button(UIEEventDispatcher.Clicked message)
    {
    }

    [Handler("UI_Panel/RightAction3_Button")]
    public void Handler_UI_Panel_WaterJet3_Button(UIEEventDispatcher.Clicked message)
    {
    }

    [Handler("MainMenu_Panel/B01_Button")]
    public void Handler_UI_Panel_Action4_Button(UIEEventDispatcher.Clicked message)
    {
        if (!ApplicationEx.IsDevelopBuild)
            return;

        B01BtnLabel.text = NativeCall.IsMusicActive().ToString();
    }

    [Handler("MainMenu_Panel/B02_Button")]
    public void Handler_UI_Panel_Action3_Button(UIEEventDispatcher.Clicked message)
    {
    }

    [Handler("MainMenu_Panel/B05_Button")]
    public void Handler_B05_Button(UIEEventDispatcher.Clicked message)
    {
        tossCtrl.ForceClearStage();
        UIELayerManager.SetVisible("MainMenu", false);
    }

    [Handler("MainMenu_Panel/B06_Button")]
    public void Handler_B06_Button(UIEEventDispatcher.Clicked message)
    {
        stageInfo.RemainTime = 5f;
    }

    [Handler("MainMenu_Panel/B07_Button")]
    public void Handler_B07_Button(UIEEventDispatcher.Clicked message)
    {
        gameInfo.heartAmount += 5;
    }

    [Handler("MainMenu_Panel/B35_Button")]
    public void Handler_B35_Button(UIEEventDispatcher.Clicked message)
    {
        // Falls back to an offset of 1 when the popup text does not parse.
        int offset = numberText.value.ToInt(1);
        ForceAdvanceStage((int)gameInfo.currentStage + offset);
    }

    [Handler("MainMenu_Panel/B36_Button")]
    public void Handler_B36_Button(UIEEventDispatcher.Clicked message)
    {
        ForceAdvanceStage((int)gameInfo.maxStage);
    }

    [Handler]
    public void Handler(MainMenuController.DragValueChanged message)
    {
        UpdateWaterObjectDrag();
    }

    void UpdateWaterObjectDrag()
    {
        for (int i = 0; i < waterTank.tokenInfos.Count; ++i)
        {
            WaterTank.TokenInfo tokenInfo = waterTank.tokenInfos[i];
            tokenInfo.rigidbody.drag = FluidOption.Drag;
            tokenInfo.rigidbody.angularDrag = FluidOption.AngularDrag;
        }
    }

    /// <summary>
    /// The stage is set before clear records are generated, so regions, achievements and the save
    /// all see the new stage.
    /// </summary>
    void ForceAdvanceStage(int stage)
    {
        gameInfo.ForceSetNextStage(stage);
        gameInfo.ForceGenerateClearRecord();

        var mapCtrl = GameSystem.FindModule<MapController>();
        if (mapCtrl != null)
            mapCtrl.UpdateAllRegions();
        achvCtrl.CheckAll();
        GameSystem.Dispatch(new StorageController.RequestSave { force = true });
    }
}
