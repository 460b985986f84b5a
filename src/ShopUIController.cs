using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using System;

// ----------------------------------------------------------------------
public class ShopUIController : SlidingPanelUIController
{
    //------------------------------------------------------------
    public class Closed : MessageBase {};
    public class ArrangeActiveStateMessage : MessageBase {};

    //------------------------------------------------------------  
    [Injection] PurchaseItemUIController popUp = null;
    [Injection] WebModule webModule = null;
    [Injection] BackgroundController backgroundController = null;

    //
    [SceneInjection("UIRoot", "ShopUI_Panel")]                           UIPanel panel = null;
    [SceneInjection("UIRoot", "ShopUI_Panel", "Window")]                 GameObject panelWindow = null;
    [SceneInjection("UIRoot", "ShopUI_Panel", "Background_Sprite")]      UISprite panelBackgroundSprite = null;
    [SceneInjection("UIRoot", "ShopUI_Panel", "Cash_Panel")]             UIScrollView scrollView_1 = null;
    [SceneInjection("UIRoot", "ShopUI_Panel", "Premium_Panel")]          UIScrollView scrollView_2 = null;
    [SceneInjection("UIRoot", "ShopUI_Panel", "Mileage_Panel")]          UIScrollView scrollView_3 = null;
    [SceneInjection("UIRoot", "ShopUI_Panel", "Toggle1_Premium")]      UIToggle toggle_1 = null;
    [SceneInjection("UIRoot", "ShopUI_Panel", "Toggle2_Cash")]           UIToggle toggle_2 = null;
    [SceneInjection("UIRoot", "ShopUI_Panel", "Toggle3_Mileage")]        UIToggle toggle_3 = null;
    [SceneInjection("UIRoot", "ShopUI_Panel", "PremiumContents")]      GameObject scrollViewContents_1 = null;
    [SceneInjection("UIRoot", "ShopUI_Panel", "CashContents")]           GameObject scrollViewContents_2 = null;
    [SceneInjection("UIRoot", "ShopUI_Panel", "MileageContents")]        GameObject scrollViewContents_3 = null;
    [SceneInjection("UIRoot", "ShopUI_Panel", "Cash_Grid")]              UIGrid grid_1 = null;
    [SceneInjection("UIRoot", "ShopUI_Panel", "Premium_Grid")]           UIGrid grid_2 = null;
    [SceneInjection("UIRoot", "ShopUI_Panel", "Mileage_Grid")]           UIGrid grid_3 = null;

    //
    [SceneInjection("UIRoot", "ShopUI_Panel", "MyGemCount_Label")]       UILabel myGemCountText = null;
    [SceneInjection("UIRoot", "ShopUI_Panel", "MyMileageCount_Label")]   UILabel myMileageCountText = null;    

    //
    [SceneInjection("UIRoot", "ShopUI_Panel", "Banner_Texture")] UITexture bannerTexture = null;

    //
    private int m_selectedTabID = 0;

    //
    private List<UIShopListCustomCell> m_shopContents_cash = new List<UIShopListCustomCell>();
    private List<UIShopListCustomCell> m_shopContents_premium = new List<UIShopListCustomCell>();        
    private List<UIShopListCustomCell> m_shopContents_mileage = new List<UIShopListCustomCell>();

    //
    private UIObjectsInitializer m_initializer = new UIObjectsInitializer();

    //
    private ShopUIController.DownloadState m_downloadState = DownloadState.Idle;
    private Color m_defaultPurchaseBtnColor = ColorEx.FromInt(46, 64, 74);
    private Color m_onPressedPurchaseBtnColor = Color.black;

    //
    public enum DownloadState 
    {
        Idle = 0,
        Progressing,
        Complete,
    }



    //------------------------------------------------------------
    private Texture m_defaultTexture = null;

    //------------------------------------------------------------
    private UISprite m_myPremiumIcon = null;

    // ------------------------------------------------------------
    GameObject CreateCellObject(string cellName, string instanceName)
    {
        return Helper.SpawnPooledPrefabObject("UI", cellName, instanceName);
    }

    // ------------------------------------------------------------
    void DestroyCellObject(GameObject cellObject)
    {
        Helper.DespawnPooledPrefabObject("UI", cellObject);        
    }

    // ------------------------------------------------------------    
    public override void Update()
    {
        base.Update();

        if (m_initializer.IsInitReady(scrollView_3))
        {
            m_initializer.UpdateScrollView(scrollView_3, grid_3);
        }

        if (m_initializer.IsInitReady(scrollView_1))
        {
            m_initializer.UpdateScrollView(scrollView_1, grid_1);
        }
        if (m_initializer.IsInitReady(scrollView_2))
        {
            m_initializer.UpdateScrollView(scrollView_2, grid_2);
        }
    }

    // ------------------------------------------------------------
    public override void OnRegistered()
    {
        // The banner stays hidden until either the default texture or a downloaded one is assigned
        // to it.
        InitSlidingPanel("ShopUI", panelWindow, panelBackgroundSprite, true);

        bannerTexture.gameObject.SetActive(false);
        DownloadBannerImage();
    }    

    // ------------------------------------------------------------
    protected override void OnFinishPanelInnerTween()
    {
        base.OnFinishPanelInnerTween();

        // Dispatched with a zero delay rather than directly, so the tab arrangement runs after the
        // inner tween's own completion work has finished.
        GameSystem.ReserveDispatch(0.0f, new ArrangeActiveStateMessage());
    }
    
    protected override void OnFinishPanelOuterTween()
    {
        base.OnFinishPanelOuterTween();

        GameSystem.Dispatch(new Closed());
    }

    // Special back closing   
    protected override bool ClosePanel()
    {        
        // While the purchase popup is showing, a back-close is refused so the popup closes first
        // and the shop stays open.
        if (UIELayerManager.GetVisible("PurchaseItemUI"))
        {
            return false;
        }

        return base.ClosePanel();
    }
    
    // ------------------------------------------------------------
    // Event Handlers <MessagePassing EventHandlers> ------------ 
    // ------------------------------------------------------------
    [Handler]
    public void OnArrangeActiveState(ArrangeActiveStateMessage _param)
    {
        scrollViewContents_1.SetActive(this.m_selectedTabID == 0);
        // Moving the contents back by 10000 undoes the offset OpenShop adds; OpenShop and this
        // handler must stay paired, or each open drifts the lists another 10000 units sideways.
        scrollViewContents_1.transform.localPosition = new Vector3(scrollViewContents_1.transform.localPosition.x - 10000f, scrollViewContents_1.transform.localPosition.y, scrollViewContents_1.transform.localPosition.z);

        scrollViewContents_2.SetActive(this.m_selectedTabID == 1);
        scrollViewContents_2.transform.localPosition = new Vector3(scrollViewContents_2.transform.localPosition.x - 10000f, scrollViewContents_2.transform.localPosition.y, scrollViewContents_2.transform.localPosition.z);

        scrollViewContents_3.SetActive(this.m_selectedTabID == 2);
        scrollViewContents_3.transform.localPosition = new Vector3(scrollViewContents_3.transform.localPosition.x - 10000f, scrollViewContents_3.transform.localPosition.y, scrollViewContents_3.transform.localPosition.z);

        // Only tab IDs 0 to 2 have a toggle; any other value leaves every toggle off and every
        // contents object inactive.
        if ( this.m_selectedTabID >= 0 && this.m_selectedTabID <= 2 )
        {
            if (m_selectedTabID == 0)
            {
                toggle_1.value = true;
            }
            else if (m_selectedTabID == 1)
            {
                toggle_2.value = true;
            }
            else if (m_selectedTabID == 2)
            {
                toggle_3.value = true;
            }
        }        
    }
    
    // ------------------------------------------------------------
    [Handler("ShopUI")]
    void Handler_ShopUIController_Layer_Enabled(UIELayerManager.Showed _param)
    {
        if (_param.Visible)
        {            
            OpenShop(0);
            
            SetDefaultBanner();
            DownloadBannerImage();
        }
        else
        {   
            RemoveAllCells();

            // Cached costumes are released on hide together with the cells, so they are only kept
            // while the shop is visible.
            backgroundController.RemoveCachedCostumes("ShopUI");    
        }
    }

    // ------------------------------------------------------------
    [Handler("Shop_Panel/Buy_Button")]
    void Handler_ShopUI_CashPanel_BuyButton_Pressed(UIEEventDispatcher.Pressed _eventData)
    {
        UIEEventDispatcher currentSender = _eventData.Second as UIEEventDispatcher;
        
        UIShopListCustomCell parentShopCell = currentSender.FindParentComponent<UIShopListCustomCell>();
        if (parentShopCell == null)
        {
            return;
        }

        // A press darkens the buy button and releasing it restores the default color; both colors
        // are set in code, not on the prefab.
        if (_eventData.Enabled == true)
        {
            parentShopCell.Price.color = m_onPressedPurchaseBtnColor;
        }
        else
        {
            parentShopCell.Price.color = m_defaultPurchaseBtnColor;
        }
    }

    // ------------------------------------------------------------
    [Handler("Shop_Panel/Buy_Button")]
    void Handler_ShopUI_CashPanel_BuyButton(UIEEventDispatcher.Clicked eventData)
    {   
        MasterAudio.PlaySound("ButtonPressed");

        UIEEventDispatcher currentSender = eventData.Second as UIEEventDispatcher;
        
        UIShopListCustomCell parentShopCell = currentSender.FindParentComponent<UIShopListCustomCell>();
        if ( parentShopCell == null )
        {
            return;
        }

        PurchaseItemUIController.RequestOpen msg = new PurchaseItemUIController.RequestOpen();
        // The popup gets the item info cached on the cell, so the purchase uses the data the cell
        // was built from.
        msg.itemInfo = parentShopCell.CellInfo;
        GameSystem.Dispatch(msg);
    }
    
    // ------------------------------------------------------------
    [Handler("ShopUI_Panel/Exit_Button")]    
    void Handler_ShopUI_Panel_ExitButton(UIEEventDispatcher.Clicked eventData)
    {  
        ClosePanel();     
    }
    
    // ------------------------------------------------------------
    [Handler]
    void Handler_ParseController_PurchasedCash(ParseController.CashPurchased _msg)
    {
        if (_msg.isServerContactSucceeded == false)
        {
            return;
        }
        
        //
        var parsedData = _msg.productId;

        //
        myGemCountText.text = Helper.CommaString( WaterToss.Model.gameInfo.cash );
        myMileageCountText.text = Helper.CommaString(WaterToss.Model.gameInfo.mileage);
        
        //
        string productCodename = parsedData;

        if (WaterToss.Model.shopInfo.items.ContainsKey(productCodename))
        {
            UpdateCells(productCodename);
        }
    }
    
    // ------------------------------------------------------------
    [Handler]
    void Handler_ParseController_PurchasedItem(ParseController.ItemPurchased _msg)
    {
        if (_msg.isServerContactSucceeded == false)
        {
            return;
        }
        
        //
        var parsedData = _msg.productId;

        //
        myGemCountText.text = Helper.CommaString(WaterToss.Model.gameInfo.cash);
        myMileageCountText.text = Helper.CommaString(WaterToss.Model.gameInfo.mileage);
        
        //
        string productCodename = parsedData;

        if (WaterToss.Model.shopInfo.items.ContainsKey(productCodename))
        {
            UpdateCells(productCodename);
        }
    }

    // ------------------------------------------------------------
    // </MessagePassing EventHandlers> ---------------------------
    // ------------------------------------------------------------

    //
    void InitCashItems()
    {
        Transform r = grid_1.transform;
        // Category 0 items fill grid_1; the premium list fills grid_2 and category 2 fills grid_3,
        // matching scrollView_1 to 3 in Update.
        List<ShopItemInfo> datas = WaterToss.Model.shopInfo.GetItemListFromCategory(0) as List<ShopItemInfo>;
        this.CreateShopCells( this.m_shopContents_cash, r, datas );
        this.m_initializer.InitReady(scrollView_1);
    }

    //
    void InitPremiumItem()
    {        
        Transform r = grid_2.transform;
        List<ShopItemInfo> datas = WaterToss.Model.shopInfo.PaymentItemList;
        this.CreateShopCells( this.m_shopContents_premium, r, datas );
        this.m_initializer.InitReady(scrollView_2);
    }

    //
    void InitMileageItem()
    {        
        Transform r = grid_3.transform;
        List<ShopItemInfo> datas = WaterToss.Model.shopInfo.GetItemListFromCategory(2) as List<ShopItemInfo>;
        this.CreateShopCells( this.m_shopContents_mileage, r, datas );
        this.m_initializer.InitReady(scrollView_3);
    }

    //
    void CreateShopCells(List<UIShopListCustomCell> _cachingContainer_cs, Transform r, List<ShopItemInfo> datas_im)
    {
        int cnt = datas_im.Count;
        // One shared localized string is used as the initial name label for every cell.
        string arg = WaterToss.Model.strings.Format(1678130381u, new object[0]);

        for ( int i = 0 ; i < cnt ; i++ )
        {
            //
            ShopItemInfo data = datas_im[i];
            
            //
            GameObject cellObject = this.GetCellObjectFromType( data );
            // A failed spawn stops the whole loop, so the rest of this list gets no cells; cells
            // already made stay in the list.
            if ( cellObject == null ) 
            {
                Debug.Log("ShopUIController - CreateShopCells >> No Instances");
                break;
            }
            
            //
            var cell = cellObject.GetComponent<UIShopListCustomCell>();
            cell.transform.parent = r;
            cell.transform.localScale = Vector3.one;
            cell.transform.localPosition = Vector3.zero;
            // The name is the 1-based index padded to four digits, e.g. the 12th item becomes
            // "0012", so it sorts the same way as the list.
            cell.name = string.Format("{0:0000}", (i+1) );
            cell.Title.text = arg;
            cellObject.SetActive(true);

            cell.CellInfo = data;

            _cachingContainer_cs.Add( cell );
        }
    }

    // 
    GameObject GetCellObjectFromType(ShopItemInfo _info)
    {
        //
        GameObject cell = null;

        // Which prefab is spawned is chosen from the item's category and currency, not from the
        // tab being filled. A category other than "mileage" or "cash" uses the KRW gem cell only
        // when the currency is exactly "KRW" and the dollar gem cell for any other currency.
        if (_info.Purchase == "mileage")
        {
            cell = Helper.SpawnPooledPrefabObject("UI", "ShopList_Mileage_Cell", "ShopUIController.InitMileageItem()");
        }
        else if (_info.Purchase == "cash")
        {
            cell = Helper.SpawnPooledPrefabObject("UI", "ShopList_Premium_Cell", "ShopUIController.InitPremiumItem()");
        }
        else
        {
            if (_info.Currency == "KRW")
            {
                cell = Helper.SpawnPooledPrefabObject("UI", "ShopList_Gem_Cell", "ShopUIController.InitCashItems()");
            }
            else
            {
                cell = Helper.SpawnPooledPrefabObject("UI", "ShopList_Gem_Dollar_Cell", "ShopUIController.InitCashItems()");
            }
        }

        //
        return cell;
    }
    
    // ------------------------------------------------------------
    void RemoveAllCells()
    {
        for (int i = 0; i < m_shopContents_cash.Count; ++i)
        {
            // Each cell is disposed before it goes back to the pool, so a reused instance does not
            // keep its old state.
            m_shopContents_cash[i].Dispose();
            this.DestroyCellObject(m_shopContents_cash[i].gameObject);
        }
        m_shopContents_cash.Clear();

        for (int i = 0; i < m_shopContents_premium.Count; ++i)
        {
            m_shopContents_premium[i].Dispose();
            this.DestroyCellObject(m_shopContents_premium[i].gameObject);
        }
        m_shopContents_premium.Clear();

        for (int i = 0; i < m_shopContents_mileage.Count; ++i)
        {
            m_shopContents_mileage[i].Dispose();
            this.DestroyCellObject(m_shopContents_mileage[i].gameObject);
        }
        m_shopContents_mileage.Clear();
    }
    
    // ------------------------------------------------------------
    [Handler("Popup_Panel/Ok_OpenCashShop_Button")]
    private void Handler_OkButton(UIEEventDispatcher.Clicked _)
    {
        // The popup is closed before the shop is opened or switched, so ClosePanel is not blocked
        // by a visible purchase popup.
        popUp.ForceClosePanel();

        // If the shop is closed it opens straight on tab 1; if it is already open, only the
        // visible tab is switched.
        if (panel.gameObject.activeSelf == false)
        {
            OpenShop(1);
        }
        else
        {
            toggle_2.value = true;
            // Toggling tab 2's contents off and on again makes it refresh even when it was already
            // active.
            scrollViewContents_3.SetActive(false);
            scrollViewContents_1.SetActive(false);
            scrollViewContents_2.SetActive(false);
            scrollViewContents_2.SetActive(true);
        }
    }

    //
    void OpenShop(int tabID)
    {
        this.m_selectedTabID = tabID;
        BeginPanelInnerTween(true, true, 1500.0f);
        // The contents are pushed 10000 units off to the side and switched on so all three grids
        // can lay out their cells while hidden; OnArrangeActiveState shifts them back after the
        // slide-in tween ends.
        scrollViewContents_1.transform.localPosition = new Vector3(scrollViewContents_1.transform.localPosition.x + 10000f, scrollViewContents_1.transform.localPosition.y, scrollViewContents_1.transform.localPosition.z);
        scrollViewContents_1.SetActive(true);
        scrollViewContents_2.transform.localPosition = new Vector3(scrollViewContents_2.transform.localPosition.x + 10000f, scrollViewContents_2.transform.localPosition.y, scrollViewContents_2.transform.localPosition.z);
        scrollViewContents_2.SetActive(true);
        scrollViewContents_3.transform.localPosition = new Vector3(scrollViewContents_3.transform.localPosition.x + 10000f, scrollViewContents_3.transform.localPosition.y, scrollViewContents_3.transform.localPosition.z);
        scrollViewContents_3.SetActive(true);

        // Each Init call appends to its cell list, so the lists must be emptied by RemoveAllCells
        // on hide before the shop opens again, or cells would be doubled.
        this.InitMileageItem();
        this.InitCashItems();
        this.InitPremiumItem();

        //
        myGemCountText.text = Helper.CommaString(WaterToss.Model.gameInfo.cash);
        myMileageCountText.text = Helper.CommaString(WaterToss.Model.gameInfo.mileage);
        
        //
        this.toggle_1.value = false;
        this.toggle_2.value = false;
        this.toggle_3.value = false;

        //
        this.scrollView_3.GetComponent<global::UIPanel>().Refresh();
        this.scrollView_2.GetComponent<global::UIPanel>().Refresh();
        this.scrollView_1.GetComponent<global::UIPanel>().Refresh();

        //
        m_initializer.UpdateScrollView(scrollView_3, grid_3);
        m_initializer.UpdateScrollView(scrollView_2, grid_2);
        m_initializer.UpdateScrollView(scrollView_1, grid_1);

        //
        m_initializer.InitReady(scrollView_3);
        m_initializer.InitReady(scrollView_2);
        m_initializer.InitReady(scrollView_1);

        //
        panel.gameObject.SetActive(false);// for Update panel
        panel.gameObject.SetActive(true);
    }

    // ------------------------------------------------------------
    private void UpdateCells(string _productCodename)
    {
        string productCodename = _productCodename;

        // The three lists are merged so a product can be found whatever tab it sits on. Find
        // returns only the first cell whose Id matches.
        List<UIShopListCustomCell> mergedCells = new List<UIShopListCustomCell>();
        mergedCells.AddRange(m_shopContents_premium);
        mergedCells.AddRange(m_shopContents_cash);
        mergedCells.AddRange(m_shopContents_mileage);
        
        UIShopListCustomCell targetCell = mergedCells.Find(
            delegate (UIShopListCustomCell eachCell) {
                return (eachCell.CellInfo.Id == productCodename);
            }
        );
        if (targetCell == null)
        {
            return;
        }

        targetCell.UpdateCellState();


        // Buying an "unlimit" item also refreshes the other cells that share its base item type.
        // For example, "coin_unlimit" yields the base token "coin", and every cell whose Type is
        // exactly "coin" gets refreshed.
        if ( targetCell.CellInfo.Type.Contains("unlimit") == true )
        {
            string[] tokens = targetCell.CellInfo.Type.Split('_');
            List<UIShopListCustomCell> clonedCells = mergedCells.FindAll(
                delegate (UIShopListCustomCell eachCell) {
                    return eachCell.CellInfo.Type == tokens[0];
                }
            );
            foreach (var eachCell in clonedCells)
            {
                eachCell.UpdateCellState();
            }
        }
    }
    
    // ------------------------------------------------------------
    void SetDefaultBanner()
    {
        // Once the downloaded banner has been applied, the default banner is never loaded again.
        if (m_downloadState == DownloadState.Complete)
        {
            return;
        }

        // The default texture is loaded only once and then reused until a download replaces it.
        if (m_defaultTexture != null)
        {
            return;
        }

        m_defaultTexture = Resources.Load("DefaultBanner") as Texture;

        //
        bannerTexture.mainTexture = m_defaultTexture;

		bannerTexture.gameObject.SetActive(true);
    }

    // ------------------------------------------------------------
    void DownloadBannerImage()
    {
        // It would be executed once.
        if (m_downloadState != DownloadState.Idle)
        {
            return;
        }
            
        //
        m_downloadState = DownloadState.Progressing;
        webModule.Download(LocaleConfig.shopPromotionBannerPath, DownloadBannerImage_Callback);
    }    
    
    // ------------------------------------------------------------
    void DownloadBannerImage_Callback(bool _isSucceed, WWW _http)
    {
        //
        var texture = _http.textureNonReadable;
        if (_isSucceed == false)
        {
            // A failure puts the state back to Idle, so the next time the shop is shown it tries
            // the download again.
            m_downloadState = DownloadState.Idle;
            return;
        }

        //
        if (m_defaultTexture != null)
        {
            // The default banner is unloaded only after a successful download, so it stays visible
            // until the new texture can take its place.
            Resources.UnloadAsset(m_defaultTexture);            
            m_defaultTexture = null;
        }

        //
        bannerTexture.mainTexture = texture;
        bannerTexture.gameObject.SetActive(true);
        
        //
        m_downloadState = DownloadState.Complete;
    }
}
