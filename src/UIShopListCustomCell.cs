using UnityEngine;
using System;
using Melvezo;
using WaterToss;
using static WaterToss.GameData;

/// <summary>
/// Shop cell that shows one ShopItemInfo, switching between an atlas sprite for items and a texture
/// for costumes, and greying or locking the buy button for sold-out or capped items.
/// </summary>
public class UIShopListCustomCell : UIBaseCustomCell
{
    // Nana 텍스쳐 사이즈
    private const int NANA_TEXTURE_WIDTH = 75;
    private const int NANA_TEXTURE_HEIGHT = 64;

    static readonly Color BLOCK_BACKGROUND_COLOR = Melvezo.ColorEx.FromInt(46, 64, 74);
    static readonly Color BLOCK_MAIN_COLOR = Melvezo.ColorEx.FromInt(195, 73, 76);
    static readonly Color COSTUME_TEXTURE_COLOR = Melvezo.ColorEx.FromInt(0, 0, 0, 255);
    static readonly Color COSTUME_PREMIUM_EFFECT_COLOR = Melvezo.ColorEx.FromInt(255, 255, 255, 255);
        
    #region public, protected
    
    public UIImageButton        AcquireButton;          // 전체 버튼
    public UISprite             ItemImage;              // 오른쪽 텍스처 레이아웃
    public UITexture            CostumeImage;           // 오른쪽 의상 텍스처 레이아웃
    
    public UILabel              Title;                  // 왼쪽 타이틀
    public UILabel              ExplainText;            // 왼쪽 해설 텍스트
    public UILabel              Price;                  // 가격
    public UILabel              Coin;                   // Coin 표시

    public GameObject           SoldOutGameObject;
    
    public GameObject           Enled_Button;
    public UILabel              ContinerText;
    
    #endregion
    
    GameObject EnableIconSprite;
    GameObject DisableIconSprite;
    ShopItemInfo shopItemInfo = null;
    UISprite NanaPremiumEffect_Sprite;
    public ShopItemInfo CellInfo
    {
        get
        {
            return shopItemInfo;
        }
        set
        {
            // Buy_Button must exist as a child; the icon lookups below throw if it is missing.
            GameObject          BuyButton = gameObject.GetChildByName("Buy_Button");
            
            // The icon objects are found once and cached, because SetEnableBuyButton and
            // SetSoldOut toggle them on every assignment.
            if (EnableIconSprite == null)
            {
                EnableIconSprite = BuyButton.GetChildByName("EnableIcon_Sprite");
            }
            
            if (DisableIconSprite == null)
            {
                DisableIconSprite = BuyButton.GetChildByName("DisableIcon_Sprite");
            }
            
            // Stored before any helper runs, since SetPrice, SetText and the Update*State methods
            // read shopItemInfo rather than value.
            shopItemInfo = value;
            
            Coin.gameObject.SetActive(false);
            
            // A null item shows a placeholder title and the "null" sprite and returns before
            // UpdateCellState, which would dereference shopItemInfo.
            if ( value == null)
            {
                SetEnableBuyButton(false);
                SetText(Model.strings.Format(726927545u));
                ExplainText.text = string.Empty;
                SetSprite(true , "null");
                return;
            }

            // 하트 아이템이고, 하트를 5개 이상 가지고 있을때는 AcquireButton을 비활성화 시킨다.
            if (value.Type == "heart" && Model.gameInfo.heartAmount >= 5)
            {
                SetEnableBuyButton(false);
                SetText(value.Name);
                ExplainText.text = Model.strings.Format(759065186u);
                SetPrice(Price);
                
                if (HaveSpriteName(ItemImage , value.ImageKey))
                {
                    SetSprite(true , value.ImageKey);
                }
                else
                {
                    SetSprite(true , "null");
                }
                return;
            }
            else
            {
                SetPrice(Price);
                SetText(value.Name);
                ExplainText.text = string.Empty;
                
                // Costume items name their costume id in ImageKey and draw a texture, so
                // they take a separate setup path.
                if(value.Type == "costume")
                {
                    // Nana Skin 데이터는 UI를 따로 초기화 한다.
                    InitCellWhenCostume();
                }
                else
                {
                    // Nana Skin 데이터가 아니라면.
                    SetEnableBuyButton(true);
                    if (HaveSpriteName(ItemImage , value.ImageKey))
                    {
                        SetSprite(true , value.ImageKey);
                    }
                    else
                    {
                        SetSprite(true , "null");
                    }
                    
                    // The non-costume branch checks unique state here, and UpdateCellState checks
                    // it again below.
                    if (value.Unique)
                    {
                        UpdateUniqueState();
                    }
                }

                if (shopItemInfo.HasSalePeriod)
                {
                    Enled_Button.SetActive(true);
                }
                else
                {
                    Enled_Button.SetActive(false);    
                }
            }
            // Runs last so sold-out and costume ownership override the enabled button set above.
            UpdateCellState();
        }
    }

    // 상점 UI를 초기화 할 때 또는 상점 UI를 싱글톤으로 가지고 있기 때문에 상점UI를 내릴 때 각각 아이템의 상태를 보고 초기화 시켜준다.
    public void UpdateCellState()
    {
        UpdateUniqueState();
        UpdateRelatedUnlimitState();
        UpdateCostumeState();
    }
    
    /// <summary>
    /// Releases the pooled premium effect and costume texture; shopItemInfo must be non-null here
    /// or this throws.
    /// </summary>
    public void Dispose()
    {
        if(shopItemInfo.Type == "costume")
        {
            CostumeImage.mainTexture = null;
            if (NanaPremiumEffect_Sprite)
            {
                Helper.DespawnPooledPrefabObject("UI", NanaPremiumEffect_Sprite.gameObject);
                NanaPremiumEffect_Sprite = null;
            }
        }
    }
    #region Inner Functional

    // 현재 유니크 아이템이 구매되어 있으면 아이템 Cell에 SoldOut을 표시
    void UpdateUniqueState()
    {
        if (shopItemInfo.Unique == false) return;
        // Without item data the id lookup cannot be trusted, so the sold-out state is
        // left as it is.
        if (Model.gameData.dictItem.Count == 0) return;
        
        int itemId = Model.gameData.ItemServerNameToId(shopItemInfo.Type);
        // Counts as sold out only when the item is held with a positive amount, not merely present
        // with zero.
        if (Model.gameInfo.items.ContainsKey(itemId) && Model.gameInfo.items[itemId].Count > 0)
        {
            SetSoldOut(true);
        }
        else
        {
            SetSoldOut(false); 
        }
    }
    
    // 언리미트 아이템이랑 연동하여 보여준다.
    void UpdateRelatedUnlimitState()
    {
        int itemId = Model.gameData.ItemServerNameToId(shopItemInfo.Type);
        // -1 is the not-found result of ItemServerNameToId; such items have no unlimited
        // counterpart.
        if (itemId == -1) return;
        
        if (!Model.gameData.dictItem.ContainsKey(itemId)) return;
        var item = Model.gameData.dictItem[itemId];
        var unlimitedItem = Model.gameInfo.GetUnlimitedItem(item);

        if (unlimitedItem == null) return;
        
        // Owning the unlimited version of an item marks this finite version as sold out, whatever
        // its amount.
        if (Model.gameInfo.items.ContainsKey(unlimitedItem.id))
        {
            SetSoldOut(true);
        }
        else
        {
            SetSoldOut(false);  
        }
    }
    
    // 현재 코스튬을 가지고 있으면 아이템 Cell에 SoldOut을 표시 
    void UpdateCostumeState()
    {
        if (shopItemInfo.Type != "costume") return;

        // Convert.ToInt32 throws for a non-numeric ImageKey, so costume rows must carry a
        // numeric id there.
        int id = Convert.ToInt32(CellInfo.ImageKey);
        
        // Unowned costumes keep whatever button state InitCellWhenCostume set.
        if (!Model.gameInfo.costumes.ContainsKey(id)) return;
        
        if (Model.gameInfo.costumes[id].state == GameInfo.CostumeInfo.CostumeState.Acquired)
        {
            SetSoldOut(true);
        }
        else
        {
            SetSoldOut(false);
        }
    }
    
    void SetSoldOut(bool isActive)
    {
        // Sold out hides the price and shows the Coin label instead, then hides both buy icons
        // after SetEnableBuyButton turned the disabled one on.
        if (isActive == true)
        {
            SetEnableBuyButton(false);
            Title.color = BLOCK_BACKGROUND_COLOR;
            ExplainText.color = BLOCK_BACKGROUND_COLOR;
            Price.gameObject.SetActive(false);
            Coin.gameObject.SetActive(true);
            
            EnableIconSprite.SetActive(false);
            DisableIconSprite.SetActive(false);
        }
        else
        {
            SetEnableBuyButton(true);
            Price.gameObject.SetActive(true);
            Coin.gameObject.SetActive(false); 
        }
    }
    
    /// <summary>
    /// Requires sprite.atlas to be set; a missing atlas throws instead of returning false.
    /// </summary>
    bool HaveSpriteName(UISprite sprite , string spriteName)
    {
        if (sprite.atlas.GetSprite(spriteName) == null) return false;
        
        return true;
    }
    
    void InitCellWhenCostume()
    {
        int id = Convert.ToInt32(shopItemInfo.ImageKey);
        
        if (Model.gameData.dictPlant.ContainsKey(id))
        {
            Nana nanaData = Model.gameData.dictPlant[id];
            
            string spriteName = Model.gameData.dictPlant[id].resourceName;
            
            SetSprite(false,spriteName);
            
            // The premium effect is spawned once per cell and reused until Dispose, so reassigning
            // a cell does not stack effects.
            if (nanaData.costumeClass == CostumeClassType.Premium && NanaPremiumEffect_Sprite == null)
            {
                GameObject NanaPremiumEffect = Helper.SpawnPooledPrefabObject("UI" , "Nana_Premium_Effect_Prefab", "UIShopListCustomCell") as GameObject;
                NanaPremiumEffect.transform.parent = CostumeImage.gameObject.transform;
                Helper.InitTransformValue(NanaPremiumEffect.transform);
                NanaPremiumEffect_Sprite = NanaPremiumEffect.GetComponent<UISprite>();
                // The effect is sized to the costume texture, 75 by 64.
                NanaPremiumEffect_Sprite.width = NANA_TEXTURE_WIDTH;
                NanaPremiumEffect_Sprite.height = NANA_TEXTURE_HEIGHT;
            }
            
            // 코스츔 Cell에 색상조정
            if ( (!Model.gameInfo.costumes.ContainsKey(id) ) == false)
            {
                CostumeImage.color = COSTUME_PREMIUM_EFFECT_COLOR;
                
                UpdateCostumeState();
                if (NanaPremiumEffect_Sprite != null)
                {
                    NanaPremiumEffect_Sprite.color = COSTUME_PREMIUM_EFFECT_COLOR;
                }
            }
            else
            {
                CostumeImage.color = COSTUME_TEXTURE_COLOR;
                SetEnableBuyButton(true);
                // An unowned costume replaces the title with a formatted dollar price string.
                Title.text = Model.strings.Format(168138963u, CellInfo.Price);
               
               if (NanaPremiumEffect_Sprite != null)
               {
                    NanaPremiumEffect_Sprite.color = COSTUME_PREMIUM_EFFECT_COLOR;
               }
            }
        }
        else
        {
            SetEnableBuyButton(false);
            SetSprite(false , "null");
        }     
    }
    
    /// <summary>
    /// "null" is used as a sentinel sprite name meaning placeholder; it always shows the item
    /// sprite and hides the costume texture.
    /// </summary>
    void SetSprite(bool isItem, string spriteName)
    {
        if ( spriteName == "null")
        {
            ItemImage.gameObject.SetActive(true);
            CostumeImage.gameObject.SetActive(false);
            
            ItemImage.spriteName = spriteName;
        }
        else
        {           
            if(isItem == true)
            {
                ItemImage.gameObject.SetActive(true);
                CostumeImage.gameObject.SetActive(false);
        
                ItemImage.spriteName = spriteName;
            }
            else
            {
                ItemImage.gameObject.SetActive(false);
                CostumeImage.gameObject.SetActive(true);
                
                BackgroundController backgroundController = Melvezo.GameSystem.FindModule<BackgroundController>();
                
                if (backgroundController == null)
                {
                    // Without a BackgroundController or a loaded texture, falls back to the
                    // placeholder sprite instead of leaving an empty texture.
                    SetSprite(isItem , "null");
                    return;
                }
                
                Texture texture = backgroundController.GetCostumeTexture(spriteName, "ShopUI");
                
                if (texture == null)
                {
                    SetSprite(isItem , "null");
                }
                else
                {
                    CostumeImage.mainTexture = texture;
                }
            }
        }
    }
    
    void SetEnableBuyButton(bool isActive)
    {
        AcquireButton.isEnabled = isActive;
        
        if (isActive == true)
        {
            Title.color = BLOCK_BACKGROUND_COLOR;
            ExplainText.color = BLOCK_BACKGROUND_COLOR;
            Price.color = BLOCK_BACKGROUND_COLOR;
            Coin.color = BLOCK_BACKGROUND_COLOR;    
            
            EnableIconSprite.SetActive(true);
            DisableIconSprite.SetActive(false);
        }
        else
        {
            Title.color = BLOCK_MAIN_COLOR;
            ExplainText.color = BLOCK_MAIN_COLOR;
            Price.color = BLOCK_MAIN_COLOR;
            Coin.color = BLOCK_MAIN_COLOR;
            
            EnableIconSprite.SetActive(false);
            DisableIconSprite.SetActive(true);
        }
    }
    
    /// <summary>
    /// Prices whose text contains ".99" are printed unformatted to keep the decimals; others use
    /// thousands separators with no decimals, e.g. 12000 shows as "12,000".
    /// </summary>
    void SetPrice(UILabel priceLabel)
    {
        string checkText = shopItemInfo.Price.ToString();

        string format = "{0:n0}";

        if (checkText.Contains(".99"))
        {
            format = "{0}";
        }

        priceLabel.text = string.Format(format,  shopItemInfo.Price);
    }
    
    void SetText(string name)
    {
        // The "x count" suffix appears only for multi-count items that also have a discount, e.g.
        // "Coin x3".
        if(shopItemInfo != null && shopItemInfo.AddCount > 1 && shopItemInfo.DiscountPercent != 0)
        {
            Title.text = String.Format("{0} x{1}" ,name , shopItemInfo.AddCount);
        }
        else
        {
            Title.text = name;
        }
    }
    
    #endregion
}
