using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using WaterToss;
using static WaterToss.GameData;

/// <summary>
/// Shows a prize draw: cycles random collections, then lands on the awarded item or collection.
/// </summary>
public class GachaUIController : SlidingPanelUIController
{
    public class OpenGachaWindow : MessageBase
    {
        public string PrizeType;
        public string PrizeId;
        public int PrizeAmount;
    }
    public class CloseGachaWindow : MessageBase {}

    [Injection]
    GachaController m_GachaController;

    [SceneInjection("UIRoot", "GachaUI_Panel")]
    UIPanel GachaUI_Panel;
    [SceneInjection("UIRoot", "GachaUI_Panel", "Window")]
    GameObject GachaUI_Panel_window;
    [SceneInjection("UIRoot", "GachaUI_Panel", "Background_Sprite")]
    UISprite GachaUI_Panel_BackgroundSprite;

    [SceneInjection("UIRoot", "GachaUI_Panel", "Detail_Button")]
    UIEButtonForm GachaUI_Panel_DetailButton;
    [SceneInjection("UIRoot", "GachaUI_Panel", "Close_Button")]
    UIEButtonForm GachaUI_Panel_CloseButton;
    [SceneInjection("UIRoot", "GachaUI_Panel", "Collection_Sprite")]
    UISprite GachaUI_Panel_CollectionSprite;
    [SceneInjection("UIRoot", "GachaUI_Panel", "ItemImage_Sprite")]
    UISprite GachaUI_Panel_ItemImageSprite;
    [SceneInjection("UIRoot", "GachaUI_Panel", "Collection_Name_Label")]
    UILabel GachaUI_Panel_CollectionNameLabel;
    [SceneInjection("UIRoot", "GachaUI_Panel", "Level_Label")]
    UILabel GachaUI_Panel_LevelLabel;

    private Collection finalCollection;
    private Item finalItem;

    public override void OnRegistered()
    {
        base.OnRegistered();

        InitSlidingPanel("GachaUI", GachaUI_Panel_window, GachaUI_Panel_BackgroundSprite, false);
    }

	protected override bool ClosePanel()
	{
		// Generic close is blocked so the draw cannot be dismissed mid-animation; only the close
		// button closes it.
		return false;
	}

    [Handler]
    public void Handler_GachaUI_OpenGachaWindow(OpenGachaWindow message)
    {
        // Both results are cleared first so a failed lookup cannot show the previous draw's prize.
        this.finalItem = null;
        this.finalCollection = null;

        if (message.PrizeType == "item")
        {
            int itemId = Model.gameData.ItemServerNameToId(message.PrizeId);
            if (Model.gameData.dictItem.ContainsKey(itemId))
            {
                this.finalItem = Model.gameData.dictItem[itemId];
                UIELayerManager.SetVisible("GachaUI", true);
            }
            else
            {
                UnityEngine.Debug.LogError("Unknown Item ID: " + message.PrizeId);
            }
        }
        else if (message.PrizeType == "collection")
        {
            // Collection prizes carry a numeric id; a non-numeric id throws here instead of
            // logging.
            int collectionId = System.Convert.ToInt32(message.PrizeId);
            if (Model.gameData.dictCollection.TryGetValue(collectionId, out this.finalCollection))
            {
                UIELayerManager.SetVisible("GachaUI", true);
            }
            else
            {
                UnityEngine.Debug.LogError("Unknown Collection ID: " + message.PrizeId);
            }
        }
        else
        {
            UnityEngine.Debug.LogError("Unknown Gacha Prize Type: " + message.PrizeType);
        }
    }

    [Handler("GachaUI_Panel/Close_Button")]
    void Handler_GachaUI_Panel_CloseButton(UIEEventDispatcher.Clicked clicked)
    {
        CloseGachaPanel();
    }

    [Handler("GachaUI_Panel/Detail_Button")]
    void Handler_GachaUI_Panel_DetailButton(UIEEventDispatcher.Clicked clicked)
    {
        if (this.finalCollection != null)
        {
			CollectionInfoUIController.RequestCollectionInfoUI message
				= new CollectionInfoUIController.RequestCollectionInfoUI();
			message.collectionType = CollectionInfoUIController.CollectionType.Souvenir;
			message.collection = this.finalCollection;

            GameSystem.Dispatch(message);
        }
    }

    #region UI Methods

    [Handler("GachaUI")]
    void Handler_GachaUIController_Layer_Enabled(UIELayerManager.Showed message)
    {
        if (message.Visible)
        {
            BeginPanelInnerTween(true, true);
            // Buttons stay disabled until the animation ends and enables the ones that fit the
            // prize.
            this.GachaUI_Panel_DetailButton.enabled = false;
            this.GachaUI_Panel_CloseButton.enabled = false;

            // Runs on the background sprite's MonoBehaviour, since this controller is not one
            // itself.
            GachaUI_Panel_BackgroundSprite.StartCoroutine(Coroutine_Gacha(this.finalCollection, this.finalItem));
		}
	}

    private void SetCollection(Collection col)
    {
        if (col == null)
        {
            return;
        }

        GachaUI_Panel_CollectionSprite.gameObject.SetActive(true);
        GachaUI_Panel_ItemImageSprite.gameObject.SetActive(false);
        this.GachaUI_Panel_CollectionSprite.spriteName = col.spriteName;

        GachaUI_Panel_CollectionNameLabel.text = col.name;
        GachaUI_Panel_LevelLabel.text = Model.strings.Format("Common/Level_C", 
								  CollectionInfoUIController.DropLevelDesc(col.dropLevel));
    }

    private void SetItem(Item item)
    {
        if (item == null)
        {
            return;
        }

        GachaUI_Panel_CollectionSprite.gameObject.SetActive(false);
        GachaUI_Panel_ItemImageSprite.gameObject.SetActive(true);
        this.GachaUI_Panel_ItemImageSprite.spriteName = item.spriteName;

        GachaUI_Panel_CollectionNameLabel.text = item.name;
        GachaUI_Panel_LevelLabel.text = string.Empty;
    }

    private IEnumerator Coroutine_Gacha(Collection toShow, Item item)
    {
        //draw random collections
        Collection[] masterData =
            Model.gameData.dictCollection.Values.ToArray();

        // 18 ticks of 1/6 second give about a three-second roll before the result.
        for (int i = 0; i < 18; ++i)
        {
            MasterAudio.PlaySound("Effect_GachaRollingTick");
            // Needs at least one collection in master data; an empty table makes the index
            // invalid.
            Collection col = masterData[UnityEngine.Random.Range(0, masterData.Length)];

            this.SetCollection(col);
            yield return new WaitForSeconds(0.16666667f);
        }

        //show
        MasterAudio.PlaySound("Effect_GachaPicked");
        if (toShow != null) //collection
        {
            this.SetCollection(toShow);
            // Detail is enabled only for collections, since only they have an info screen.
            this.GachaUI_Panel_DetailButton.enabled = true;
            this.GachaUI_Panel_CloseButton.enabled = true;
        }
        else if (item != null)    //item
        {
            this.SetItem(item);
            this.GachaUI_Panel_CloseButton.enabled = true;
        }
        yield return null;
	}

    void CloseGachaPanel()
    {
        // Notifies listeners before the slide-out begins.
        GameSystem.Dispatch(new CloseGachaWindow());
        BeginPanelOuterTween(true);
    }

    #endregion //UI Method
}
