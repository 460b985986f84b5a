using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using WaterToss;

public class SelectStageUIController : SlidingPanelUIController
{
    
    // ===========================================================
    // Constants
    // ===========================================================
    
    private const float ADDED_DURATION_HANDICAP = 0.3f;
    private const string NOT_TEXT = "-";
    private const string TIME_FORMAT = "{0:00}m {1:00}s";
    private const float START_STAGE_DELAY = 1f;
    
    // ===========================================================
    // Fields
    // ===========================================================
    
    private UIObjectsInitializer m_ObjectInitializer = new UIObjectsInitializer();
    
    private List<WaterToss.UISelectStageRecordCustomCell> m_StageRecordCells = new List<WaterToss.UISelectStageRecordCustomCell>();
    private List<UISelectStageItemCell> m_ItemCells = new List<UISelectStageItemCell>();
    private List<UISprite> m_HitScorePoints = new List<UISprite>();
    private MapUIController.OneLockStageButton m_MapStageLockButton = new MapUIController.OneLockStageButton();
    
    private readonly Color ActiveStageBackgroundColor = Melvezo.ColorEx.FromInt(225, 86, 86);
    
    [Melvezo.Injection]
    private SystemMessageController m_SystemMessageController = null;
    [Melvezo.Injection]
    private ModeController m_ModeController = null;
    [Melvezo.Injection]
    private LoadingController m_LoadingController = null;
    [Melvezo.Injection]
    private BackgroundController m_BackgroundController = null;
    [Melvezo.Injection]
    private MapController m_MapController = null;
    
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel")]
    private UIPanel m_UIPanel = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "Window")]
    private GameObject m_Background = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "Background_Sprite")]    
    private UISprite m_UIBackgroundSprite = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "Window", "Background_Sprite")]    
    private UITicketBackground m_UITicketBackground = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "StageRecordList_ScrollView")]
    private UIScrollView m_RecordsScrollView = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "StageRecordList_ScrollView")]
    private UIPanel m_RecordsScrollPanel = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "StageRecordList_Grid")]
    private UIGrid m_RecordsGrid = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "StageTitle_Label")]
    private UILabel m_UIStageTitle = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "MyRecord_Label")]
    private UILabel m_UIMyRecord = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "Start_Button")]
    private UIImageButton m_UIStartButton = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "BuyHeart_Button")]
    private UIImageButton m_UIBuyHeartButton = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "StageRecord_Indicator")]
    private GameObject m_UIStageRecordIndic = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "No_Have_Records_Label")]
    private UILabel m_UINoHaveRecordsLabel = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "Star1")]
    private UISprite m_Star1 = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "Star2")]
    private UISprite m_Star2 = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "Star3")]
    private UISprite m_Star3 = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "1_Magnet")]
    private UISelectStageItemCell m_UIMagnetCell = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "2_Whirlpool")]
    private UISelectStageItemCell m_UIVortexCell = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "3_Clock")]
    private UISelectStageItemCell m_UITimebonusCell = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "4_GoldDouble")]
    private UISelectStageItemCheckCell m_UIPointbonusCell = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "StageLoading_Sprite")]
    private UISprite m_StageLoading = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "Start_Label")]
    private UILabel m_UIStartGameLabel = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "Heart_Sprite")]
    private UISprite m_UIHeartSprite = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "TextBalloon_Plus5Seconds")]
    private GameObject m_UIPlus5SecondsBalloon = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "TextBalloon_Plus5Seconds", "TextBalloon_Label")]
    private UILabel m_UIPlus5SecondsBalloonLabel = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "Item_Background_Sprite")]
    private UISprite m_UIItemBackgroundSprite = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "Icon_MajorCity_Sprite")]
    private GameObject m_UIMajorCityIcon = null;    
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "Icon_NormalCity_Sprite")]
    private GameObject m_UINormalCityIcon = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "TextBalloon")]    
    private GameObject m_UITutorialBalloon = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "TextBalloon", "TextBalloon_Sprite")]
    private UISprite m_UITutorialBalloonBackground = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "SelectStageUI_Panel", "TextBalloon", "TextBalloon_Label")]    
    private UILabel m_UITutorialBalloonLable = null;
    
    [Melvezo.SceneInjectionAttribute("UIRoot", "MajorCity_Panel")]
    private UIPanel m_UIMajorPanel = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "MajorCity_Panel", "Background_Sprite")]
    private UISprite m_UIBlackBG = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "MajorCity_Panel", "Checkpoint_Sprite")]    
    private UISprite m_UICheckpoint = null;
    [Melvezo.SceneInjectionAttribute("UIRoot", "MajorCity_Panel", "City_Texture")]
    private UITexture m_UIBackgroundImage = null;
    
    private bool m_RequestedFlag = false;
    private int m_StageNumber = 0;
    private bool m_bBossStage = false;
    private bool m_bCubeModeVortex = false;
    
    private ClipAreaChecker m_ClipChecker;
    private Color m_CachedInBackgroundColor;
    private Color m_CachedOutBackgroundColor;
    private bool m_bScoreAchieved = false;
    private bool m_StageStarted = false;
    
    private bool InStageStarted
    {
        get { return m_StageStarted; }
        set { m_StageStarted = value; }
    }
    
    
    
    private int StageNumber
    {
        get
        {
            return m_StageNumber;
        }
        set
        {
            m_StageNumber = value;
            
            m_UIStageTitle.text = MapController.GetStageName(m_StageNumber);
            
            Melvezo.ReadOnlyDictionary<int, StageRecord> stageRecordDic = WaterToss.Model.gameInfo.clearRecords;
            if(stageRecordDic.ContainsKey(value))
            {
                StageRecord stageRecord = stageRecordDic[value];
                
                // ClearTime in seconds is split into whole minutes and seconds, e.g. 125.7 gives 2
                // and 5, shown as "02m 05s".
                int minute = Mathf.FloorToInt(stageRecord.Score/60f);                
                int second = Mathf.FloorToInt(stageRecord.Score - (minute*60));
                
                m_UIMyRecord.text = string.Format(TIME_FORMAT, minute, second);
                
                SetStarCount(stageRecord.Star);
            }
            else
            {
                // With no record, the time shows NOT_TEXT and no stars are lit.
                m_UIMyRecord.text = NOT_TEXT;
                
                SetStarCount(0);
            }
        }
    }
    
    // ===========================================================
    // Methods for/from SuperClass/Interfaces
    // ===========================================================
    
    public override void Update()
    {
        base.Update();
        
        // stage연관 이미지들을 로딩하고나서~ 로딩이 끝나면
        if(!m_ObjectInitializer.Initialized)
        {
            m_ObjectInitializer.UpdatePanel(m_UIPanel.gameObject);
        }
        else if(m_ObjectInitializer.IsInitReady(m_RecordsScrollView))
        {
            m_ObjectInitializer.UpdateScrollView(m_RecordsScrollView, m_RecordsGrid, m_RecordsScrollPanel);
            
            m_ClipChecker.LastPos = m_RecordsScrollView.transform.localPosition;
            
            UpdateClipArea();
        }
    }    
    
    public override void OnRegistered()
    {
        base.OnRegistered();
        
        InitSlidingPanel("SelectStageUI", m_Background, m_UIBackgroundSprite, true);
        InitClipAreaChecker();
        
        // This order fixes the indices: index 3 is the PointBonus cell used by
        // OpenDescriptionBalloon.
        m_ItemCells.Add(m_UIMagnetCell);
        m_ItemCells.Add(m_UIVortexCell);
        m_ItemCells.Add(m_UITimebonusCell);
        m_ItemCells.Add(m_UIPointbonusCell);
        
        m_HitScorePoints.Add(m_Star1);
        m_HitScorePoints.Add(m_Star2);
        m_HitScorePoints.Add(m_Star3);
        
        // The default colors are cached here because activable major-city stages overwrite them
        // with ActiveStageBackgroundColor.
        m_CachedInBackgroundColor = m_UITicketBackground.Color;
        m_CachedOutBackgroundColor = m_UIItemBackgroundSprite.color;
        
        m_UITutorialBalloon.SetActive(false);
    }        
    
    // ===========================================================
    // Methods
    // ===========================================================
    [Melvezo.Handler] void Handler_SelectStageUIController(SelectStageUIController.SelectStage e)
    {
        StageNumber = e.m_Stage;
        
        m_bBossStage = e.m_bBossStage;
        // This flag both shows the +5 seconds balloon and is passed to StartStage as
        // m_bCubeModeVortex.
        m_bCubeModeVortex = e.m_bPlus5SecondIsOn;
        
        // Side stages share one loaded state, so they are checked with IsSideStageLoaded and not
        // by stage number.
        if( Model.gameData.IsSideStageNumber(StageNumber) )
        {
            m_RequestedFlag = m_LoadingController.IsSideStageLoaded();
        }
        else
        {
            m_RequestedFlag = m_LoadingController.IsStageLoaded(StageNumber);
        }
        
        // 요청만 한다.. Handler_LoadingController_StageLoaded에서 값 변화를 받는다.
        if( m_RequestedFlag == false )
        {            
            m_LoadingController.LoadStage(StageNumber);
        }
        
        // 로딩이끝나지 않아도 섣불리 in하지말고.
        SetUIButtonState();
        
        m_UIPlus5SecondsBalloon.SetActive(e.m_bPlus5SecondIsOn);
        m_UIPlus5SecondsBalloonLabel.text = Model.strings.Format(5565379u, 3);
        
        UIELayerManager.SetVisible("SelectStageUI", true);
    }
    
    [Melvezo.Handler] public void Handler_LoadingController_StageLoaded(LoadingController.StageLoaded e)
    {
        // Loads that finish while the panel is hidden are ignored; SelectStage reads the loaded
        // state again the next time the panel opens.
        if(m_UIPanel.gameObject.activeSelf == false)
            return;
        
        // 로딩이 끝난 스테이지가 요청한 스테이지라면~
        if(StageNumber == e.m_Stage)
        {
            m_RequestedFlag = true;
            
            SetUIButtonState();
        }
    }
    
    [Melvezo.Handler("SelectStageUI")]    
    void Handler_SelectStageUI_Layer_Enabled(UIELayerManager.Showed e)
    {        
        if(e.Visible)
        {
            WaterToss.GameData.City city = Model.gameData.cityList.Find( (a) => { return a.stage == StageNumber && a.isMajorCity; });
            
            // 지도칸도 보여지고있고, 올바른 메이저 시티가 보여지는 조건일때만 메이저도시 연출
            if(UIELayerManager.GetVisible("Map") && city != null && city.hasCostume == true)
            {
                m_Background.SetActive(false);
                
                m_UIPanel.StartCoroutine(Coroutine_EnterMajorCity(city));
            }
            else
            {
                m_Background.SetActive(true);
                
                BeginPanelInnerTween(true, false);
            }
            
            m_UIStageRecordIndic.SetActive(false);
            // 스텟 버튼 상태, 아이템 개수, 아이템 버튼 2종
            UpdateItemInfoes();
            SetUIButtonState();            
            
            // 정보 갱신
            if(Model.userInfo.FacebookLoggedIn == false)
            {
                InitStageRecordsResources();
            }
            else
            {
                LoadStageRecords();
            }
            
            m_ObjectInitializer.InitReady(m_RecordsScrollView);
            
            InStageStarted = false;
        }
        else
        {
            // On hide, the scroll position is reset and the record cells are destroyed; they are
            // built again the next time the panel is shown.
            m_RecordsScrollView.ResetPosition();
            
            RemoveAllCells();            
        }
    }    
    
    [Melvezo.HandlerAttribute("SelectStageUI_Panel/Start_Button")]
    void Handler_SelectStageUI_Panel_GameStartButton(UIEEventDispatcher.Clicked e)
    {
        // SpendHeart decides whether the game starts; when no heart can be spent the click does
        // nothing, with no sound or vibration.
        if(Model.gameInfo.SpendHeart() == false)
            return;
        
        Vibration.Play(6);
        
        MasterAudio.PlaySound("ButtonPressed");
        
        StartGame();
        
        MasterAudio.PlaySound("StageStartUI_Airplane");
        
    }    
    
    [Melvezo.HandlerAttribute("SelectStageUI_Panel/BuyHeart_Button")]
    void Handler_SelectStageUI_Panel_BuyHeartButton(UIEEventDispatcher.Clicked e)
    {   
        ShopItemInfo shopItem = Model.shopInfo.HeartItem;
        
        if(Model.shopInfo.CheckAvailableProduct(shopItem) == false)
            return;
        
        MasterAudio.PlaySound("ButtonPressed");
        
        // 팝업띄우기
        PurchaseItemUIController.RequestOpen open = new PurchaseItemUIController.RequestOpen();
        open.itemInfo = shopItem;
        
        GameSystem.Dispatch(open);
    }
    
    [Melvezo.Handler] void Handler_Model_GameInfo_CreatedHeart(WaterToss.GameInfo.HeartCreated e)
    {
        SetUIButtonState();
    }
    
    [Melvezo.HandlerAttribute("SelectStageUI_Panel/Exit_Button")]
    void Handler_SelectStageUI_Panel_ExitButton(UIEEventDispatcher.Clicked e)
    {   
        ClosePanel();
    }
    
    [Melvezo.HandlerAttribute("SelectStageUI_Panel/ItemAdd_Button")]
    void Handler_SelectStageUI_Panel_ItemButton(UIEEventDispatcher.Clicked e)
    {
        UIEEventDispatcher button = e.Second as UIEEventDispatcher;
        
        UISelectStageItemCell cell = Melvezo.ComponentExtMethod.FindParentComponent<UISelectStageItemCell>(button);
        
        if(cell == null)
            return;
        
        MasterAudio.PlaySound("ButtonPressed");
        
        // 팝업띄우기
        PurchaseItemUIController.RequestOpen open = new PurchaseItemUIController.RequestOpen();
        open.itemInfo = cell.itemInfo;
        
        GameSystem.Dispatch(open);
    }
    
    [Melvezo.HandlerAttribute("SelectStageUI_Panel/Toggle_Button")]
    void Handler_SelectStageUI_Panel_ToggleButton(UIEEventDispatcher.StateChanged e)
    {
        UIEEventDispatcher button = e.Second as UIEEventDispatcher;
        
        UISelectStageItemCell cell = Melvezo.ComponentExtMethod.FindParentComponent<UISelectStageItemCheckCell>(button);
        
        if(cell == null)
            return;
        
        MasterAudio.PlaySound("ButtonPressed");
    }
    
    [Melvezo.Handler] void Handler_ParseController_GetStageRecords(ParseController.GetStageRecords e)
    {
        m_UIStageRecordIndic.gameObject.SetActive(false);
        
        // Results that arrive after the panel was hidden are dropped, but the loading indicator is
        // always turned off.
        if(e.isServerContactSucceeded == true && m_UIPanel.gameObject.activeSelf == true)
        {
            InitStageRecordsResources();
            
            m_ObjectInitializer.InitReady(m_RecordsScrollView);
        }
    }
    
    [Melvezo.Handler] void Handler_ParseController_ItemPurchased(ParseController.ItemPurchased e)
    {
        if(m_UIPanel.gameObject.activeSelf == false)
            return;
        
        if(e.isServerContactSucceeded)
        {
            if(e.isHeartItem)
            {
                SetUIButtonState();
            }
            else
            {
                UpdateItemInfoes();
            }
        }
    }
    
    [Melvezo.Handler] void Handler_SelectStageUI_CustomCell_DownloadImage(Person.ProfileLoaded e)
    {
        for(int i =0 ; i < m_StageRecordCells.Count; i++)
        {
            WaterToss.UISelectStageRecordCustomCell cell = m_StageRecordCells[i];
            
            if(cell.record.Id == e.Person.Id)
            {
                cell.UpdateLoadedImage(e.Person.GetProfileTexture());
            }
        }
    }

    [Melvezo.Handler] void Handler_WaterTossController(WaterTossController.StageStarted e)
    {
        UIELayerManager.SetVisible("MajorCity", false);
    }
    
    [Melvezo.Handler] void Handler_AchievementController_AchievementUnlocked(AchievementController.AchievementUnlocked e)
    {
        // Reaching the PointBonus score achievement marks the tutorial balloon to show on the next
        // panel slide-in; after that it is cleared so it shows only once.
        if(e.rewardType == WaterToss.GameData.RewardType.Item && e.rewardId == Model.gameData.itemStarBonus.id)
        {
            m_bScoreAchieved = true;
        }
    }
    
    // ===========================================================
    // Methods 
    // ===========================================================
    private void OpenDescriptionBalloon()
    {
        m_UITutorialBalloon.SetActive(true);
        
        // The balloon background is 35 units taller than the label text.
        m_UITutorialBalloonBackground.height = (int)(m_UITutorialBalloonLable.localSize.y + 35);
        
        // The balloon points at the fourth item cell (PointBonus, by the order in OnRegistered),
        // 80 units above it; it is hidden when the outer tween ends.
        Vector3 startPos = m_ItemCells[3].transform.localPosition;
        startPos.y += 80;
        
        TweenMaker.TutorialPointInner(m_UITutorialBalloon, startPos);
        var tween = TweenMaker.TutorialPointOuter(m_UITutorialBalloon, 3f);
        EventDelegate.Add(tween.onFinished, delegate {m_UITutorialBalloon.SetActive(false);}, true);
        
        m_UITutorialBalloonBackground.alpha = 1f;
    }
    
    protected override void BeginPanelInnerTween(bool setEnabled = true, bool affect3rdPosition = true, float extraMoveY = 1500f)
    {
        base.BeginPanelInnerTween(setEnabled, affect3rdPosition, extraMoveY);
        
        WaterToss.GameData.City city = Model.gameData.cityList.Find( (a) => { return a.stage == StageNumber && a.isMajorCity; });
        
        // 컬러를 바꿀지 말지 여부를 정해야함~
        if(city != null && city.hasCostume == true)
        {
            // Activable major-city stages get the red ticket and item backgrounds; all others get
            // back the cached defaults.
            m_UITicketBackground.Color = ActiveStageBackgroundColor; 
            m_UIItemBackgroundSprite.color = ActiveStageBackgroundColor;            
        }
        else
        {
            m_UITicketBackground.Color = m_CachedInBackgroundColor; 
            m_UIItemBackgroundSprite.color = m_CachedOutBackgroundColor;
        }
        
        m_UITicketBackground.Refresh();
        
        m_UINormalCityIcon.SetActive(true);      
        m_UIMajorCityIcon.SetActive(false);
        
        if(!InStageStarted)
        {
            TweenMaker.BackgroundInner(m_UIBackgroundSprite);
        }
        
        if(m_bScoreAchieved == true)
        {
            OpenDescriptionBalloon();
            
            m_bScoreAchieved = false;
        }
    }
    
    protected override void BeginPanelOuterTween(bool setEnabled = true, float extraMoveY = 1500f)
    {
        base.BeginPanelOuterTween(setEnabled, extraMoveY);
        
        if(!InStageStarted)
        {
            TweenMaker.BackgroundOuter(m_UIBackgroundSprite);
            TweenMaker.BackgroundOuter(m_UIBackgroundImage);
        }
    }
    
    protected override void OnFinishPanelOuterTween()
    {
        base.OnFinishPanelOuterTween();
        
        if(!InStageStarted)
        {
            UIELayerManager.SetVisible("MajorCity", false);
        }
        
        // InStageStarted is set only by StartGame and cleared each time the layer is shown, so
        // closing the panel any other way sends SelectionCanceled.
        if(InStageStarted)
        {            
            StartStage startMessage = new StartStage();
            
            startMessage.m_Stage = StageNumber;                        
            startMessage.m_bBossStage = m_bBossStage;
            startMessage.m_bCubeModeVortex = m_bCubeModeVortex;
            startMessage.m_CheckedItems = GetCheckedItems();
            
            // Boss stages start at once; other stages wait START_STAGE_DELAY (1s) after the panel
            // has slid out.
            if(m_bBossStage)
            {
                GameSystem.ReserveDispatch(0f, startMessage);
            }
            else
            {
                GameSystem.ReserveDispatch(START_STAGE_DELAY, startMessage);
            }
        }
        else
        {
            GameSystem.Dispatch(new SelectionCanceled());
        }
    }
    
    protected override bool ClosePanel()
    {
        // The panel stays open while the purchase popup is visible, so the exit button does
        // nothing then.
        if(UIELayerManager.GetVisible("PurchaseItemUI") == true)
        {
            return false;
        }
        else
        {
            return base.ClosePanel();
        }        
    }
    
    protected void InitStageRecordsResources()
    {
        Dictionary<int, List<StageConciseRecord>> recordsDic = Model.userInfo.friendsStageClear;
     
        bool haveMyRecord = Model.gameInfo.clearRecords.ContainsKey(StageNumber);
        bool haveFriendsRecord = recordsDic.ContainsKey(StageNumber);
        
        if(!haveFriendsRecord && !haveMyRecord)
        {
            ShowNoHaveLabel(true);
            return;
        }
        
        List<StageConciseRecord> allData = new List<StageConciseRecord>();
        
        // Friends' records and one's own record are merged into one list, which is then sorted by
        // Rank.
        if(haveFriendsRecord)
        {
            allData.AddRange(recordsDic[StageNumber]);
        }
        if(haveMyRecord)
        {            
            StageConciseRecord record = StageConciseRecord.From(Model.gameInfo.clearRecords[StageNumber]);
            allData.Add(record);
        }
        
        CreateTableViewCellsFromRecordsInfo(allData);
    }
    
    protected void InitClipAreaChecker()
    {
        m_ClipChecker = new ClipAreaChecker();
        
        // 리스트 상자
        m_ClipChecker.ScrollView = m_RecordsScrollView;
        
        // 스크롤뷰그리드
        m_ClipChecker.Grid = m_RecordsGrid;
        
        // 시작 위치 적용(스크롤 초기적용)
        Vector3 scrollPos = m_RecordsScrollView.transform.localPosition;
        // The scroll start is set half the view width to the left so that the clip check begins at
        // the left edge of the view.
        scrollPos.x = -m_RecordsScrollPanel.GetViewSize().x/ 2;
        
        m_ClipChecker.LastPos = scrollPos;
    }
    
    private void CreateTableViewCellsFromRecordsInfo(List<StageConciseRecord> records)
    {
        // 1. 모든 셀을 지운다.
        RemoveAllCells();
        
        // 2. 새로 셀을 생성한다.
        Transform trs = m_RecordsGrid.transform;
        
        // 오름차순 정렬
        records.Sort((x, y) => x.Score.CompareTo(y.Score));
        
        // At most five cells are made, ranked 1..5 by list position and not by the stored Rank
        // value. The four-digit suffix keeps the grid's name-sorted order the same as rank order,
        // e.g. index 3 gets "0003".
        for(int i = 0; i < Math.Min(5, records.Count); i++)
        {
            GameObject go = Repository.Instantiate("StageRecord_Cell") as GameObject;
            
            // If a cell cannot be created, the loop stops and keeps the cells made so far; with
            // none, the empty label shows.
            if(go == null)
            {
                UnityEngine.Debug.Log("SelectStageUIController - CreateTableViewCellsFromRecordsInfo >> No Instances");
                break;
            }
            
            WaterToss.UISelectStageRecordCustomCell crr = go.GetComponent<WaterToss.UISelectStageRecordCustomCell>();
            
            crr.transform.parent = trs;
            crr.transform.localScale = Vector3.one;
            crr.transform.localPosition = Vector3.zero;
            
            crr.gameObject.SetActive(true);
            
            crr.record = records[i];
            crr.rank = i + 1;
            crr.transform.name += string.Format("{0:0000}", i);
            
            m_StageRecordCells.Add(crr);
        }
        
        if(m_StageRecordCells.Count <= 0)
        {
            ShowNoHaveLabel(true);
        }
        else
        {
            ShowNoHaveLabel(false);
        }
    }
    
    private void RemoveAllCells()
    {
        for(int i =0 ; i < m_StageRecordCells.Count; i++)
        {
            UnityEngine.Object.Destroy(m_StageRecordCells[i].gameObject);
        }
        
        m_StageRecordCells.Clear();
    }
    
    
    private void LoadStageRecords()
    {        
        bool haveFriends = Model.userInfo.ActiveFriends.Count > 0;
        bool haveMyRecord = Model.gameInfo.clearRecords.ContainsKey(StageNumber);
        
        // With no friends and no record of one's own there is nothing to query, so the empty label
        // shows and no loading indicator appears.
        if(!haveFriends && !haveMyRecord)
        {
            ShowNoHaveLabel(true);
            return;
        }
        
        // UI 초기화 후,이벤트 들어옴, 데이타 정제후 다시 UI Update    
        ShowNoHaveLabel(false);
        m_UIStageRecordIndic.SetActive(true);
        
        List<string> friendUids = Model.userInfo.ActiveFriends.Select(b => b.FacebookId).ToList();
        // When no friend uids remain, a successful GetStageRecords is dispatched locally so that
        // the same handler builds the list from the local record alone.
        if (friendUids.Count <= 0)
        {
            ParseController.GetStageRecords invalidParseMsg = new ParseController.GetStageRecords();
            invalidParseMsg.isServerContactSucceeded = true;
            
            GameSystem.Dispatch(invalidParseMsg);
        }
        else
        {
            Cloud.QueryFriendsStageClear.CallAsync(StageNumber, friendUids);
        }
    }
    
    private void ShowNoHaveLabel(bool active)
    {
        m_UINoHaveRecordsLabel.gameObject.SetActive(active);
    }
    
    private void UpdateItemInfoes()
    {
        // 현재스테이지에 등장하는 아이템은 아이템이 없으면 치명적인 상태다.!
        if(Model.shopInfo.items.Count == 0)
        {
            for(int i =0 ; i < m_ItemCells.Count; i++)
            {    
                UISelectStageItemCell cell = m_ItemCells[i];
                
                cell.UseIsLocked = true;
            }
            
            return;
        }        
        
        for(int i =0; i < m_ItemCells.Count; i++)
        {
            UISelectStageItemCell cell = m_ItemCells[i];
            WaterToss.GameData.Item item = null;
            
            switch(cell.type)
            {
            case GameItemType.Magnet: item = Model.gameData.itemMagnet; break;
            case GameItemType.Vortex: item = Model.gameData.itemVortex; break;
            case GameItemType.TimeBonus: item = Model.gameData.itemTime; break;
            case GameItemType.PointBonus: item = Model.gameData.itemStarBonus; break;                
            }
            
            if(item == null)
            {
                cell.UseIsLocked = true;
                continue;
            }
            
            // If an unlimited version of the item is held, its metadata is used to find the shop
            // entry and the count.
            WaterToss.GameData.Item unlimitedItem = Model.gameInfo.GetUnlimitedItem(item);
            
            if(unlimitedItem != null)
            {
                item = unlimitedItem;
            }                
            
            ShopItemInfo itemInfo = Model.shopInfo.FindByType(item.nameForServer);
            
            // 이런 경우가 있어서는 안된다.
            if(itemInfo == null)
            {
                cell.UseIsLocked = true;
                continue;
            }                
            
            // 아이템 겟
            cell.itemInfo = itemInfo;
            cell.inventoryItem = item;
            // A cell is valid only when its item is unlocked; when no shop entry or item is found,
            // it stays invalid.
            cell.UseIsLocked = !Model.gameInfo.IsItemUnlocked(item);            
            cell.ItemCount = Model.gameInfo.GetItemCount(item);
        }
    }
    
    private void StartGame()
    {
        GameSystem.Dispatch(new StorageController.RequestSave());
        
        // This has to be set before BeginPanelOuterTween: the outer tween and
        // OnFinishPanelOuterTween read it to skip the background fade and to send StartStage
        // instead of SelectionCanceled.
        InStageStarted = true;
        
        BeginPanelOuterTween(false);
        
        // Outside game mode the fade is reserved for one second later and the map buttons are
        // locked meanwhile; in game mode both fades are dispatched at once and nothing is locked.
        if(!m_ModeController.CurrentState.Equals(ModeController.State.Game))
        {
            GameSystem.Dispatch(new TransitionController.TriviaFadeInOutRequest(){FadeTime = 1.2f, TableKey = StageNumber});
            
            TransitionController.FadeInOutRequest fadeEffect = new TransitionController.FadeInOutRequest();
            fadeEffect.FadeTime = 1.2f;
            
            GameSystem.ReserveDispatch(1f, fadeEffect);
            
            m_MapStageLockButton.Lock("Game Start");
            
            // The map stage buttons unlock after the reserved fade has ended plus a margin: 1s
            // delay + 1.2s fade + 0.5s = 2.7s after the start.
            m_MapStageLockButton.Unlock(1f + fadeEffect.FadeTime + 0.5f, "Game Start");
        }
        else
        {
            GameSystem.Dispatch(new TransitionController.TriviaFadeInOutRequest(){FadeTime = 1.2f, TableKey = StageNumber});
            GameSystem.Dispatch(new TransitionController.FadeInOutRequest(){FadeTime = 1.2f});                         
        }
        
        PrepareStartStage select = new PrepareStartStage();
        
        GameSystem.Dispatch(select);
    }
    
    private void UpdateClipArea()
    {
        // 커스텀 셀에 대한 cull
        m_ClipChecker.UpdateInClipArea<WaterToss.UISelectStageRecordCustomCell>(m_StageRecordCells);
    }
    
    private void SetStarCount(int count)
    {
        int maxScoreCount = m_HitScorePoints.Count;
        
        for(int i = 0 ; i < maxScoreCount; i++)
        {
            // The first count stars are lit; counts above the star total light all of them and
            // counts of zero or less light none.
            if(i < count)
            {
                m_HitScorePoints[i].gameObject.SetActive(true);
            }
            else
            {
                m_HitScorePoints[i].gameObject.SetActive(false);
            }
        }
    }
    
    private void SetUIButtonState()
    {
        bool haveHeart = Model.gameInfo.heartAmount > 0;
        
        // The start and buy-heart buttons appear only once the stage has loaded, and exactly one
        // of them then shows, depending on whether at least one heart is left; until then only the
        // loading sprite shows.
        m_UIStartButton.gameObject.SetActive(haveHeart && m_RequestedFlag);
        m_UIBuyHeartButton.gameObject.SetActive(!haveHeart && m_RequestedFlag);
        m_StageLoading.gameObject.SetActive(!m_RequestedFlag);
            
        MapController.Stage a = m_MapController.GetStage(StageNumber);
        
        if(a != null)
        {
            // Only Normal, Major and Pinball kinds set the start label; for any other kind the
            // label keeps its previous text.
            if(a.stageSetup.stageKind == MapStageSetup.StageKind.Normal || a.stageSetup.stageKind == MapStageSetup.StageKind.Major)
            {
                m_UIStartGameLabel.text = Model.strings.Format(2001593419u);
            }
            else if(a.stageSetup.stageKind == MapStageSetup.StageKind.Pinball)
            {
                m_UIStartGameLabel.text = Model.strings.Format(2062775928u);
            }
                  
            Bounds textSize = m_UIStartGameLabel.CalculateBounds();
            
            // The heart icon is placed 29 units left of the label's left edge so it moves with the
            // width of the localized text; the button offset tween then takes the new position as
            // its target.
            m_UIHeartSprite.transform.localPosition = new Vector3(textSize.min.x - 29, m_UIHeartSprite.transform.localPosition.y, m_UIHeartSprite.transform.localPosition.z);
            
            
            UIButtonOffset2 buttonOffset = m_UIHeartSprite.transform.parent.GetComponent<UIButtonOffset2>();
            buttonOffset.RefreshTweenTarget();
        }
    }
    
    private IEnumerator Coroutine_EnterMajorCity(WaterToss.GameData.City city)
    {
        UIELayerManager.SetVisible("MajorCity", true);
        
        m_UIBlackBG.gameObject.SetActive(true);
        m_UICheckpoint.gameObject.SetActive(false);
        m_UIBackgroundImage.gameObject.SetActive(false);
        
        // The selection background is made fully transparent so that only the black MajorCity
        // panel is seen during the intro; BackgroundInner fades it back in when the panel tween
        // starts.
        Color SelectStageBackgroundSpriteColor = m_UIBackgroundSprite.color;
        SelectStageBackgroundSpriteColor.a = 0;
        m_UIBackgroundSprite.color = SelectStageBackgroundSpriteColor;
        
        float startTime = Time.time;
        float endTime = startTime + 1f;        
        
        // Fade-in of the major-city backdrop over one second: the black sprite's RGB goes from 1
        // to 0 linearly, e.g. at 0.25s it is 0.75 grey, at 1s fully black. Alpha stays at 1
        // throughout.
        while(Time.time < endTime)
        {
            float elapsedTime = Time.time - startTime;
            float posRatio = Mathf.Clamp01(elapsedTime / 1f);
            
            float colorRatio = 1 -posRatio;
            m_UIBlackBG.color = new Color(colorRatio, colorRatio, colorRatio, 1);
        
            yield return null;
        }
        
        // 스카이 라인을 위해 0.7초 기다림
        MasterAudio.PlaySound("Map_Start");
        
        yield return new WaitForSeconds(0.7f);
        
        m_UICheckpoint.gameObject.SetActive(true);
        m_UICheckpoint.color = Color.white;
        m_UICheckpoint.transform.localScale = Vector3.one;
        
        GameSystem.Dispatch(new MajorCityCheckpoint(){m_Idx = StageNumber});
        
        Texture2D tex = m_BackgroundController.FindBackgroundTexture(StageNumber);
            
        if(tex != null)
        {
            m_UIBackgroundImage.mainTexture = tex;
            m_UIBackgroundImage.gameObject.SetActive(true);
            m_UIBackgroundImage.color = Color.black;
        }
            
        
        float startCheckpoint = Time.time;
        float endCheckpoint = startCheckpoint + 2f;        
        
        while(Time.time < endCheckpoint)
        {
            float elapsedTime = Time.time - startCheckpoint;
            
            float progress = Mathf.Clamp01(elapsedTime / 2f);
            // The background only starts to appear in the second half of the two-second checkpoint
            // phase: progress*4-2 is clamped, so it is 0 until progress 0.5 (1s), 0.5 at progress
            // 0.625 (1.25s), and 1 from progress 0.75 (1.5s) on. The checkpoint fades out at the
            // same rate while it grows to 1.4x scale.
            float backgroundProgress = Mathf.Clamp01(progress * 4 - 2);

            m_UICheckpoint.color = new Color(1f, 1f, 1f, 1f - backgroundProgress);
            m_UICheckpoint.transform.localScale = new Vector3(1f + progress*0.4f, 1f + progress*0.4f, 1f);
            
            // The city texture is only shown when FindBackgroundTexture returned one; without it
            // only the checkpoint animates.
            if(m_UIBackgroundImage.gameObject.activeSelf)
            {
                m_UIBackgroundImage.color = new Color(backgroundProgress, backgroundProgress, backgroundProgress, 1f);
            }
        
            yield return null;
        }
        

        m_UIBlackBG.gameObject.SetActive(false);
        
        yield return new WaitForSeconds(1f);
        
        // The selection window was hidden when the intro began and is only brought back after the
        // intro ends, so the panel tween starts once the city backdrop is fully shown.
        m_Background.SetActive(true);
        
        BeginPanelInnerTween(true, false);
        
        m_UIMajorCityIcon.SetActive(true);
        m_UINormalCityIcon.SetActive(false);      
        
        GameSystem.Dispatch(new MajorCityNanaSequence());
        
        yield return null;
    }
    
    private List<GameItemType> GetCheckedItems()
    {
        List<GameItemType> checkedItems = new List<GameItemType>();
        foreach(var element in m_ItemCells)
        {
            // Only check cells (the PointBonus cell) can be toggled; other item cells never add to
            // the list.
            UISelectStageItemCheckCell cell = element as UISelectStageItemCheckCell;
            if(cell != null)
            {
                if(cell.useCheck.value)
                    checkedItems.Add(cell.type);
            }
        }
        
        return checkedItems;
    }

    //------------------------------------------------------
    public class QueryUseItems : MessageBase
    {
        public List<string> Runes;       
    }

    public class PrepareStartStage : MessageBase
    {
        public int Stage;
    }
    
    public class SelectStage : MessageBase
    {
        public int m_Stage;
        
        // 보상진행
        public bool m_bBossStage;
        
        // 타이머 추가 연출
        public bool m_bPlus5SecondIsOn;
    }
    
    public class StartStage : MessageBase
    {
        public int m_Stage;
        
        // 보상진행
        public bool m_bBossStage;
        
        public bool m_bCubeModeVortex;
        
        public List<GameItemType> m_CheckedItems;
    }
    
    
    public class MajorCityCheckpoint : MessageBase
    {
        public int m_Idx;
    }
    public class MajorCityNanaSequence : MessageBase
    {
    }
    
    public class SelectionCanceled : MessageBase
    {
    }
    
    public class FailedUseItemPopup : MessageBase
    {
    }
}
