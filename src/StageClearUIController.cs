using System;
using System.Collections;
using UnityEngine;
using Melvezo;
using WaterToss;
using static WaterToss.Model;

using System.Collections.Generic;

/// <summary>
/// Result panel shown after a cleared stage: title, time, stars, earned water, a ranking of up to
/// five records including the player's own, then a stamp and a short panel squash.
/// </summary>
public class StageClearUIController : SlidingPanelUIController
{
    private const float STAMP_SHOW_DELAY        = 0.3f;
    private const float STAMP_SPIN_ANGLE        = 600f;
    private const string RANK_NONE_TEXT         = "-";
    private const string LIMITED_TIME_FORMAT    = "{0:00}m {1:00}s";
    private const string WATER_REMAIN_FORMAT    = "+{0}";

    private const float TICKET_SWING_SCALE_TIME_1   = 0.1f;
    private const float TICKET_SWING_SCALE_TIME_2   = 0.1f;
    private const float TICKET_SWING_SCALE_1        = 0.97f;
    private const float TICKET_SWING_SCALE_2        = 1.0f;
    private const float TICKET_SWING_SCALE_TIME_FS1 = 0.06f;
    private const float TICKET_SWING_SCALE_FS1      = 0.98f;
    private const float TICKET_SWING_SCALE_TIME_FS2 = 0.06f;

    #region Dependency Injections
    [Injection]
    ModeController mc;
    #endregion

    #region Scene Injections
    [SceneInjection("UIRoot", "StageClear_Panel")]
    private UIPanel panelController;
    [SceneInjection("UIRoot", "StageClear_Panel", "Window")]
    private GameObject panelObject;

    [SceneInjection("UIRoot", "StageClear_Panel", "StageRecordList_ScrollView")]
    private UIScrollView scrollView;
    [SceneInjection("UIRoot", "StageClear_Panel", "StageRecordList_Grid")]
	private UIGrid grid;

    [SceneInjection("UIRoot", "StageClear_Panel", "Record_Label")]
    private UILabel recordLabel;
    [SceneInjection("UIRoot", "StageClear_Panel", "StageTitle_Label")]
    private UILabel stageTitleLabel;
    [SceneInjection("UIRoot", "StageClear_Panel", "Mileage_Label")]
    private UILabel waterRemainLabel;
    [SceneInjection("UIRoot", "StageClear_Panel", "Mileage_Accumulated_Label")]
    private UILabel waterAccumulatedLabel;

    [SceneInjection("UIRoot", "StageClear_Panel", "Retry_Button")]
    private UIImageButton retryBtn;
    [SceneInjection("UIRoot", "StageClear_Panel", "NextStage_Button")]
    private UIImageButton nextStageBtn;

    [SceneInjection("UIRoot", "StageClear_Panel", "Stamp_Texture")]
    private UISprite stampSprite;
    [SceneInjection("UIRoot", "StageClear_Panel", "Stamp_Texture")]
    private TweenScale stampTween;

    [SceneInjection("UIRoot", "StageClear_Panel", "Star1")]
    private TweenScale star1Tween;
    [SceneInjection("UIRoot", "StageClear_Panel", "Star2")]
    private TweenScale star2Tween;
    [SceneInjection("UIRoot", "StageClear_Panel", "Star3")]
    private TweenScale star3Tween;
    #endregion

    private UIObjectsInitializer uiObjectsIniter = new UIObjectsInitializer();

	private List<UISelectStageRecordCustomCell> cells = new List<UISelectStageRecordCustomCell>();
    private ClipAreaChecker clipChecker;

    private List<TweenScale> stars = new List<TweenScale>();

    private int ToSceneId;

    #region Game Engine

    public override void Update ()
    {
        base.Update ();

        // Once the scroll view is initialised only the panel is refreshed; before that, each frame
        // waits for it to be ready, then lays out the grid and re-checks which cells sit inside
        // the clip area.
        if(!uiObjectsIniter.Initialized)
        {
            uiObjectsIniter.UpdatePanel(panelController.gameObject);
        }
        else
        {
            if(uiObjectsIniter.IsInitReady(scrollView))
            {
                uiObjectsIniter.UpdateScrollView(scrollView, grid);

                // The checker compares cells against the scroll view's current local position, so
                // it has to be copied every frame before the clip test.
                clipChecker.LastPos = scrollView.transform.localPosition;
                UpdateClipArea();
            }
        }
    }

    #endregion

    #region Module Functions

    public override void OnRegistered()
    {
        base.OnRegistered();

        InitSlidingPanel("StageClearUI", panelObject);
        InitClipAreaChecker();

        // Order matters: index 0 is the first star, and a star score of N shows stars 0 to N-1.
        stars.Add(star1Tween);
        stars.Add(star2Tween);
        stars.Add(star3Tween);
    }

    #endregion

    #region Panel Management

    protected override void OnFinishPanelInnerTween ()
    {
        base.OnFinishPanelInnerTween ();

        // Started on the panel's own MonoBehaviour, since this controller is a module and the
        // stamp has to wait STAMP_SHOW_DELAY seconds after the slide-in ends.
        panelController.StartCoroutine(PrepareStampTweenCoroutine());
    }

    protected override void OnFinishPanelOuterTween ()
    {
        base.OnFinishPanelOuterTween ();

        // The stamp and record cells are cleared here so the next showing starts without a stale
        // stamp or leftover rows.
        stampSprite.gameObject.SetActive(false);

        scrollView.ResetPosition();
        RemoveAllCells();

        // Retry leaves ToSceneId equal to the current stage and reopens it; Next sets it to the
        // current stage plus one, which goes back to the map instead.
        if(ToSceneId != stageInfo.Id)
            mc.Switch(ModeController.State.Map);
        else
        {
            SelectStageUIController.SelectStage req = new SelectStageUIController.SelectStage();
            req.m_Stage = ToSceneId;

            GameSystem.Dispatch(req);
        }
    }

    #endregion

    #region Game Logic

    [Handler("StageClearUI")]
    void Handler_StageClearUI_Layer_Enabled(UIELayerManager.Showed e)
    {
        if(e.Visible)
        {
            // Resources are filled after the slide-in begins; the scroll view is only marked for
            // init, and Update finishes the layout once it reports ready.
            BeginPanelInnerTween(false);
            InitStageClearResources();

            uiObjectsIniter.InitReady(scrollView);
        }
    }

    [Handler]
    void Handler_StageClearUI_CustomCell_DownloadImage(Person.ProfileLoaded e)
    {
        for(int i = 0; i < cells.Count; i++)
        {
            UISelectStageRecordCustomCell cell = cells[i];
            // Profile pictures arrive asynchronously, so every cell for that person is
            // updated; cells removed before the image arrives are simply not matched.
            if(cell.record.Id == e.Person.Id)
            {
                cell.UpdateLoadedImage(e.Person.GetProfileTexture());
            }
        }
    }

    [Handler("StageClear_Panel/Retry_Button")]
    void Handler_StageClearUI_RetryButton(UIEEventDispatcher.Clicked e)
    {
        MasterAudio.PlaySound("ButtonPressed");

        ToSceneId = stageInfo.Id;
        BeginPanelOuterTween();
    }

    [Handler("StageClear_Panel/NextStage_Button")]
    void Handler_StageClearUI_NextStageButton(UIEEventDispatcher.Clicked e)
    {
        Vibration.Play(95);
        MasterAudio.PlaySound("ButtonPressed");

        // Setting ToSceneId before the outer tween matters, because OnFinishPanelOuterTween reads
        // it to choose where to go.
        ToSceneId = stageInfo.Id + 1;
        BeginPanelOuterTween();

        // The fade runs alongside the slide-out, and memory may be freed while the screen is
        // black.
        var trans_req = new TransitionController.FadeInOutRequest();
        trans_req.FadeTime = 1.2f;
        GameSystem.Dispatch(trans_req);
    }

    protected void InitClipAreaChecker()
    {
        clipChecker = new ClipAreaChecker();

        clipChecker.ScrollView = scrollView;
        clipChecker.Grid = grid;
        clipChecker.LastPos = scrollView.transform.localPosition;
    }

    protected void InitStageClearResources()
    {
        // 1. 스테이지 타이틀
        stageTitleLabel.text = strings.Format(3350449509u,
            MapController.GetStageName(stageInfo.Id));

        // 2. 시간 기록 라벨
        UpdateRecordLabel();

        // 4. 별 랭크 점수 표시 부분
        int starRank = stageInfo.StarCount;
        // A star score above three shows all three stars; zero or a negative score hides them all.
        for(int starIdx = 0; starIdx < stars.Count; starIdx++)
        {
            if(starIdx < starRank)
                stars[starIdx].gameObject.SetActive(true);
            else
                stars[starIdx].gameObject.SetActive(false);
        }
        
        // 5. 획득 물방울 수 표시 부분
        waterRemainLabel.text = string.Format(WATER_REMAIN_FORMAT, Helper.CommaString(stageInfo.PreviousHarvestedPoint));
        // Shows the player's total water, not only what this clear earned.
        waterAccumulatedLabel.text = Helper.CommaString(gameInfo.mileage);

        // 6. 레코드 셀 채우기
        CreateTableView();
    }
    
    #region 6. 주변국 기록 테이블 뷰
    private void CreateTableView()
    {
        int stage = stageInfo.Id;
        var stageConciseRecords = userInfo.friendsStageClear; // 로컬 기준 간략한 기록들
        var hasMyRecord = gameInfo.clearRecords.ContainsKey(stage);
        // Friends' records and the player's own record are kept in separate stores and checked
        // separately for this stage.
        var hasOtherRecord = stageConciseRecords.ContainsKey(stage);

        List<StageConciseRecord> record_items = new List<StageConciseRecord>();
        if(hasOtherRecord) // 이미 높은 기록을 가진 유저가 5명 이상일 수 있으므로 -> item_count
            record_items.AddRange(stageConciseRecords[stageInfo.Id]);

        // The stored personal record is listed only when it is strictly faster than this run; on a
        // tie or a slower record, this run's time is listed under the player's own id.
        if(hasMyRecord
            && gameInfo.clearRecords[stage].Score < stageInfo.TimeUsed)
        {
            var myPrevRecord = StageConciseRecord.From(gameInfo.clearRecords[stage]);
            record_items.Add(myPrevRecord);
        }
        else
        {
            var myPrevRecord = new StageConciseRecord();
            myPrevRecord.Id = userInfo.UserId;
            myPrevRecord.Stage = stageInfo.Id;
            myPrevRecord.Score = stageInfo.TimeUsed;
            record_items.Add(myPrevRecord);
        }

        // The list is unsorted here; cell creation sorts it and keeps only the top five.
        CreateTableViewCellsFromRecordsInfo(record_items);

        scrollView.ResetPosition();
    }

    void CreateTableViewCellsFromRecordsInfo(List<StageConciseRecord> record_items)
    {
        RemoveAllCells();

        Transform gridTrans = grid.transform;

        // 기록 정렬 (시간 순)
        record_items.Sort((a, b) => { return a.Score.CompareTo(b.Score); });

        int rankNum = 1;
        // At most five rows. If more than five friends are faster, the player's own row is left
        // off.
        for(int i = 0; i < Math.Min(5, record_items.Count); i++)
        {
            StageConciseRecord record = record_items[i];

            // 1. 셀 찍어내기
            GameObject obj = Repository.Instantiate("StageRecord_Clear_Cell") as GameObject;

            // If a cell fails to load, the rows built so far stay and the rest are skipped.
            if(obj == null)
            {
                Debug.Log("StageClearUIController - CreateTableViewCellsFromRecordsInfo >> No Instances");
                break;
            }

            UISelectStageRecordCustomCell cell = obj.GetComponent<UISelectStageRecordCustomCell>();

            cell.transform.parent = gridTrans;
            cell.transform.localScale = Vector3.one;
            cell.transform.localPosition = Vector3.zero;
            cell.gameObject.SetActive(true);

            // 2. 셀 세팅 (정보 관련)
            cell.record = record;
            cell.rank = rankNum;
            // A zero-padded suffix, such as rank 3 giving "0003", so the cell names sort in rank
            // order.
            cell.transform.name += string.Format("{0:0000}", rankNum);

            cells.Add(cell);

            rankNum++;
        }
    }
    #endregion 6. 주변국 기록 테이블 뷰

    void UpdateRecordLabel()
    {
        // Splits seconds into minutes and whole seconds; for example, 125.7 gives 2 and 5, shown
        // as "02m 05s".
        int record_min = (int)(stageInfo.TimeUsed / 60);
        int record_second = (int)(stageInfo.TimeUsed - (record_min * 60));

        recordLabel.text = string.Format(LIMITED_TIME_FORMAT, record_min, record_second);
    }

    void RemoveAllCells()
    {
        for(int i = 0; i < cells.Count; i++)
            GameObject.Destroy(cells[i].gameObject);

        cells.Clear();
    }

    IEnumerator PrepareStampTweenCoroutine()
    {
        yield return new WaitForSeconds(STAMP_SHOW_DELAY);

        PlayStampTween();
    }

    void PlayStampTween()
    {
        stampTween.ResetToBeginning();

        RandomStampMaker.Instance.ApplyRandomStamp(stampSprite);
        stampSprite.gameObject.SetActive(true);

        // One-shot callback, so repeated plays never stack handlers on the stamp tween.
        EventDelegate.Add(stampTween.onFinished, OnFinishStampTween, true);
        stampTween.PlayForward();
    }

    /// <summary>
    /// When the stamp lands, the panel shrinks to 0.97 and then, in the chained callback, returns
    /// to 1.0 with a sound and a vibration.
    /// </summary>
    void OnFinishStampTween()
    {
        /****************************
         * PANEL SCALE TWEEN
         * 
         * scale -> 인 이벤트 // 1 -> 0.97
         *  -> 아웃 이벤트 // 0.97 -> 1
         */
        TweenScale ts1 = TweenScale.Begin(panelObject, TICKET_SWING_SCALE_TIME_FS1, new Vector3(TICKET_SWING_SCALE_1, TICKET_SWING_SCALE_1, 1f));
        ts1.from = new Vector3(TICKET_SWING_SCALE_2, TICKET_SWING_SCALE_2, 1f);
        ts1.delay = 0f;
        ts1.method = UITweener.Method.EaseIn;

        MasterAudio.PlaySound("Stage_Stamp");
        Vibration.Play(95);

        EventDelegate.Add(ts1.onFinished, OnFinishTicketTween1, true);
    }

    void OnFinishTicketTween1()
    {
        TweenScale ts2 = TweenScale.Begin(panelObject, 
            TICKET_SWING_SCALE_TIME_FS2, new Vector3(TICKET_SWING_SCALE_2, TICKET_SWING_SCALE_2, 1f));
        ts2.from = new Vector3(TICKET_SWING_SCALE_1, TICKET_SWING_SCALE_1, 1f);
        ts2.delay = 0f;
        ts2.method = UITweener.Method.EaseInOut;
    }

    /// <summary>
    /// Like the stamp squash but shallower (0.98). Its second step ends at 0.98 too, so the panel
    /// is left slightly scaled.
    /// </summary>
    void PlaySwingTicketFromStar()
    {
        TweenScale ts1 = TweenScale.Begin(panelObject, 
            TICKET_SWING_SCALE_TIME_FS1, new Vector3(TICKET_SWING_SCALE_FS1, TICKET_SWING_SCALE_FS1, 1f));
        ts1.from = new Vector3(TICKET_SWING_SCALE_2, TICKET_SWING_SCALE_2, 1f);
        ts1.delay = 0f;
        ts1.method = UITweener.Method.EaseIn;

        EventDelegate.Add(ts1.onFinished, OnPlaySwingTicketFromStar, true);
    }

    void OnPlaySwingTicketFromStar()
    {
        TweenScale ts2 = TweenScale.Begin(panelObject, 
            TICKET_SWING_SCALE_TIME_FS2, new Vector3(TICKET_SWING_SCALE_FS1, TICKET_SWING_SCALE_FS1, 1f));
        ts2.from = new Vector3(TICKET_SWING_SCALE_2, TICKET_SWING_SCALE_2, 1f);
        ts2.delay = 0f;
        ts2.method = UITweener.Method.EaseInOut;
    }

    void UpdateClipArea()
    {
        clipChecker.UpdateInClipArea<UISelectStageRecordCustomCell>(cells);
    }

    #endregion
}
