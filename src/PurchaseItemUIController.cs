using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using Melvezo;
using static WaterToss.Model;
using static WaterToss.GameData;
using WaterToss;
using WaterToss.Protocol;

/// <summary>
/// Shop pop-up for one item: fills picture, name, description and up to four price options, then
/// routes a press to a gacha draw, an app-store purchase or a server item purchase once the server
/// confirms it is online.
/// </summary>
public class PurchaseItemUIController : SlidingPanelUIController
{
	private const int kNoImagePaddingX = -60;
	private const int kActivePaddingx = 12;
	private const int kButtonCount = 4;
	
	public class RequestOpen : MessageBase
	{
		public ShopItemInfo itemInfo;
	}
	
	public class Closed : MessageBase {}

	public class QueryPurchaseCash : MessageBase
	{
		public string itemId;
		public string request_id;
		public string signature;
		public string signedData;
	}

	public class IsPurchaseItemPopup : MessageBase
	{
		public string itemId;
	}
	
	public class FinishPurchaseCashPopup : MessageBase
	{
		public bool success;
		public PurchaseCode failedCode;
		public string itemIdentifier;
	}
	
	public class FinishPurchaseItemPopup : MessageBase
	{
		public bool HasSpace;
		public bool HaveAlready;
		public string gachaSubject;
	}
	
	public class FinishPurchaseHeartPopup : MessageBase
	{
		public bool HasSpace;
		public bool HaveAlready;
	}

	public class CannotUseShopPopup : MessageBase {}

	public class PurchaseButtonPressed : MessageBase
	{
		public ShopItemInfo info;
	}
	
	public class TryGacha : MessageBase
	{
		public string identifier;
	}
	
	[Injection] SystemMessageController systemMessageController;
	[Injection] BackgroundController backgroundController;
	[Injection] GachaController gachaController;
	
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Window")] 
	GameObject	SelectItemUI_Window_GameObject;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Background_Sprite")]
	UISprite	PurchaseItemUI_Background_Sprite;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Icon_Sprite")]
	UISprite	Icon_Sprite;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Costume_Texture")]
	UITexture	Costume_Texture;
	
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "ItemTitle_Label")]
	UILabel		ItemTitle_Label;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "ItemDescription_Label")]
	UILabel		ItemDescription_Label;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Purchase_Button")]
	UIEButtonForm	Purchase_Button_FormButton;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Purchase_MoveObject")]
	Transform		Purchase_Button_MoveObject;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSub1_Button")]
	UIEButtonForm	PurchaseSub1_Button_FormButton;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSub1_MoveObject")]
	Transform		PurchaseSub1_Button_MoveObject;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSub2_Button")]
	UIEButtonForm	PurchaseSub2_Button_FormButton;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSub2_MoveObject")]
	Transform		PurchaseSub2_Button_MoveObject;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSub3_Button")]
	UIEButtonForm	PurchaseSub3_Button_FormButton;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSub3_MoveObject")]
	Transform		PurchaseSub3_Button_MoveObject;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSub4_Button")]
	UIEButtonForm	PurchaseSub4_Button_FormButton;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseSub4_MoveObject")]
	Transform		PurchaseSub4_Button_MoveObject;

	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseCount_Label")]
	UILabel		PurchaseCount_Label;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchasePrice_Label")]
	UILabel		PurchasePrice_Label;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "FailedReason_Label")]
	UILabel		FailedReason_Label;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Purchase_Gem_Sprite")]
	UISprite	Purchase_Gem_Sprite;
	
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseCountSub1_Label")]
	UILabel		PurchaseCountSub1_Label;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseCountSub2_Label")]
	UILabel		PurchaseCountSub2_Label;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseCountSub3_Label")]
	UILabel		PurchaseCountSub3_Label;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchaseCountSub4_Label")]
	UILabel		PurchaseCountSub4_Label;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchasePriceSub1_Label")]
	UILabel		PurchasePriceSub1_Label;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchasePriceSub2_Label")]
	UILabel		PurchasePriceSub2_Label;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchasePriceSub3_Label")]
	UILabel		PurchasePriceSub3_Label;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "PurchasePriceSub4_Label")]
	UILabel		PurchasePriceSub4_Label;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Purchase_Gem_Sub1_Sprite")]
	UISprite	Purchase_Gem_Sub1_Sprite;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Purchase_Gem_Sub2_Sprite")]
	UISprite	Purchase_Gem_Sub2_Sprite;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Purchase_Gem_Sub3_Sprite")]
	UISprite	Purchase_Gem_Sub3_Sprite;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "Purchase_Gem_Sub4_Sprite")]
	UISprite	Purchase_Gem_Sub4_Sprite;

	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "LimitedEdition")]
	GameObject	limitedTitle;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "BuffInfo")]
	GameObject	IconBuffInfo;
	[SceneInjection("UIRoot", "PurchaseItemUI_Panel", "BuffInfo", "Nana_Buff_Label")]
	UILabel Nana_Buff_Label;

	private List<ShopItemInfo> shopItemInfoList = new List<ShopItemInfo>();
	private static readonly Color kColorA = ColorEx.FromInt(0,0,0,255);
	private static readonly Color kColorB = ColorEx.FromInt(255,255,255,255);

	private List<UIEButtonForm> buttonList = new List<UIEButtonForm>();
	
	private ShopItemInfo targetInfo = null;
	private ShopItemInfo purchaseInfo = null;
	
	private UISprite premiumEffect = null;
	
	public override void OnRegistered ()
	{
		base.OnRegistered ();
		InitSlidingPanel("PurchaseItemUI", SelectItemUI_Window_GameObject, PurchaseItemUI_Background_Sprite);
		
		buttonList.Add(PurchaseSub1_Button_FormButton);
		buttonList.Add(PurchaseSub2_Button_FormButton);
		buttonList.Add(PurchaseSub3_Button_FormButton);
		buttonList.Add(PurchaseSub4_Button_FormButton);
	}
	
	[Handler]
	void Handler_SelectStageUIController_OpenPurchaseItem(RequestOpen req)
	{
		targetInfo = req.itemInfo;
		UIELayerManager.SetVisible("PurchaseItemUI", true);
	}
	
	public void OpenPanel()
	{
		UpdateShopItemInfo();
		BeginPanelInnerTween();
	}
	
	[Handler("PurchaseItemUI")]
	void Handler_PurchaseItemUI_Layer_Enabled(UIELayerManager.Showed req)
	{
		if( req.Visible )
		{
			OpenPanel();
		}
		else
		{
			// Cleanup on hide applies only to costumes, because only costumes load a cached
			// texture and may spawn the premium effect. targetInfo must be set before the layer
			// hides.
			if( targetInfo.Type == "costume" )
			{
				int nanaId = Convert.ToInt32(targetInfo.ImageKey);
				if( Model.gameData.dictPlant.ContainsKey(nanaId) )
				{
					string spriteName = Model.gameData.dictPlant[nanaId].resourceName;
					backgroundController.RemoveCachedCostume(spriteName, "PurchaseItemUI");
				}
				
				if( premiumEffect )
				{
					Helper.DespawnPooledPrefabObject("UI", premiumEffect.cachedGameObject);
					premiumEffect = null;
				}
			}
		}
	}
	
	[Handler("PurchaseItemUI_Panel/Purchase_Button")]
	void Handler_SelectItemUI_Panel_PurchaseButton(UIEEventDispatcher.Clicked req)
	{
		PurchaseItem(-1);
		MasterAudio.PlaySound("ButtonPressed");
	}
	
	[Handler("PurchaseItemUI_Panel/PurchaseSub1_Button")]
	void Handler_PurchaseItemUI_Panel_PurchaseSub1Button(UIEEventDispatcher.Clicked req)
	{
		PurchaseItem(0);
		MasterAudio.PlaySound("ButtonPressed");
	}
	
	[Handler("PurchaseItemUI_Panel/PurchaseSub2_Button")]
	void Handler_PurchaseItemUI_Panel_PurchaseSub2Button(UIEEventDispatcher.Clicked req)
	{
		PurchaseItem(1);
		MasterAudio.PlaySound("ButtonPressed");
	}
	
	[Handler("PurchaseItemUI_Panel/PurchaseSub3_Button")]
	void Handler_PurchaseItemUI_Panel_PurchaseSub3Button(UIEEventDispatcher.Clicked req)
	{
		PurchaseItem(2);
		MasterAudio.PlaySound("ButtonPressed");
	}
	
	[Handler("PurchaseItemUI_Panel/PurchaseSub4_Button")]
	void Handler_PurchaseItemUI_Panel_PurchaseSub4Button(UIEEventDispatcher.Clicked req)
	{
		PurchaseItem(3);
		MasterAudio.PlaySound("ButtonPressed");
	}
	
	[Handler("PurchaseItemUI_Panel/Exit_Button")]
	void Handler_PurchaseItemUI_Panel_ExitButton(UIEEventDispatcher.Clicked req)
	{
		MasterAudio.PlaySound("Popup_Closed");
		BeginPanelOuterTween();
	}
	
	[Handler]
	void Handler_ParseController_PurchasedCash(IAPController.Purchased message)
	{
		systemMessageController.ShowWaitingIndicator(false, false);
		
		if( message.isSucceed )
		{
			BeginPanelOuterTween();
		}
		
		FinishPurchaseCashPopup msg = new FinishPurchaseCashPopup();
		msg.success = message.isSucceed;
		msg.failedCode = message.code;
		// Reports targetInfo, not purchaseInfo. Cash items always use the main button, so the two
		// match.
		msg.itemIdentifier = targetInfo.Id;
		
		GameSystem.Dispatch(msg);
	}
	
	[Handler]
	void Handler_ParseController_PurchasedItem(ParseController.ItemPurchased message)
	{
		systemMessageController.ShowWaitingIndicator(false, false);
		
		if( message.isServerContactSucceeded )
		{
			BeginPanelOuterTween();
		}
		
		if( message.isHeartItem )	// 하트
		{
			FinishPurchaseHeartPopup msg = new FinishPurchaseHeartPopup();
			msg.HasSpace = message.isServerContactSucceeded;
			// Code -1 on failure is reported as already owned, and any other failure as no space.
			msg.HaveAlready = !message.isServerContactSucceeded && message.parseErrorCode == -1;

			GameSystem.Dispatch(msg);
		}
		else
		{
			FinishPurchaseItemPopup msg = new FinishPurchaseItemPopup();
			msg.HasSpace = message.isServerContactSucceeded;
			msg.HaveAlready = !message.isServerContactSucceeded && message.parseErrorCode == -1;
			msg.gachaSubject = message.productId;

			GameSystem.Dispatch(msg);
		}
	}
	
	[Handler]
	void Handler_IAPController_PurchaseResponse(IAPController.PurchaseResponse message)
	{
		// In the editor there is no store signature, so placeholder values are sent and the success
		// flag is not checked.
		if(Application.isEditor)
		{
			RequestPurchaseCash(message.productId, "-", "-");
		}
		else
		{
			// A failed response ends the flow here, so only the indicator is cleared.
			if( message.isSucceed == false )
			{
				systemMessageController.ShowWaitingIndicator(false, false);
				return ;
			}
			
			RequestPurchaseCash( message.productId, message.signature, message.originalJson );
		}
	}
	
	protected override void OnFinishPanelOuterTween ()
	{
		base.OnFinishPanelOuterTween ();
		GameSystem.Dispatch(new Closed());
	}
	
	public void ForceClosePanel()
	{
		BeginPanelOuterTween();
	}

	void UpdateShopItemInfo()
	{
		SetPurchaseItemInfo(targetInfo);
		
		// Without an item or a login, SetButtonWithItemInfo disables the button and shows a reason
		// instead of a price.
		if( targetInfo == null || Model.userInfo.IsOnline == false)
		{
			ShowButtonWithItemCount(1);
			SetButtonWithItemInfo(targetInfo, false, Purchase_Button_MoveObject, Purchase_Button_FormButton, PurchaseCount_Label, PurchasePrice_Label, Purchase_Gem_Sprite);
			return ;
		}
		
		// Gacha entries skip the price list and use only the main button. It is enabled from the
		// gacha controller's state, and the count text is cleared because a draw has no quantity.
		if( targetInfo.Id.Contains("gacha") )
		{
			ShowButtonWithItemCount(1);
			SetButtonWithItemInfo(targetInfo, false, Purchase_Button_MoveObject, Purchase_Button_FormButton, PurchaseCount_Label, PurchasePrice_Label, Purchase_Gem_Sprite);
			PurchaseCount_Label.text = string.Empty;
			MoveButtonDescription(Purchase_Button_MoveObject, PurchaseCount_Label, PurchasePrice_Label, null);

			if( targetInfo.Id.Contains("gacha01") )
			{
				Purchase_Button_FormButton.enabled = gachaController.IsEnableNormalGacha;
			}
			else if( targetInfo.Id.Contains("gacha02") )
			{
				Purchase_Button_FormButton.enabled = gachaController.IsEnableMileageGacha();
			}
			return;
		}
		
		shopItemInfoList = Model.shopInfo.GetItemList(targetInfo.Type, targetInfo.Purchase, targetInfo.ImageKey);
		int itemCount = shopItemInfoList.Count;
		
		// Cash items and single-entry lists use the main button only. The sub-button path also
		// needs itemCount above 1 for the mapping in PurchaseItem to hold.
		if( itemCount <= 1 || targetInfo.Type == "cash")
		{
			ShowButtonWithItemCount(1);
			SetButtonWithItemInfo(targetInfo, false, Purchase_Button_MoveObject, Purchase_Button_FormButton, PurchaseCount_Label, PurchasePrice_Label, Purchase_Gem_Sprite);
			return ;
		}
	
		ShowButtonWithItemCount(itemCount);
		
		// The list fills the sub buttons from the bottom up, so its last entry always lands on
		// Sub4. With three entries, Sub1 gets null and is hidden by ShowButtonWithItemCount.
		ShopItemInfo purchase4 = (itemCount >= 1) ? shopItemInfoList[itemCount-1] : null;
		SetButtonWithItemInfo(purchase4, true, PurchaseSub4_Button_MoveObject, PurchaseSub4_Button_FormButton, PurchaseCountSub4_Label, PurchasePriceSub4_Label, Purchase_Gem_Sub4_Sprite);

		ShopItemInfo purchase3 = (itemCount >= 2) ? shopItemInfoList[itemCount-2] : null;
		SetButtonWithItemInfo(purchase3, true, PurchaseSub3_Button_MoveObject, PurchaseSub3_Button_FormButton, PurchaseCountSub3_Label, PurchasePriceSub3_Label, Purchase_Gem_Sub3_Sprite);

		ShopItemInfo purchase2 = (itemCount >= 3) ? shopItemInfoList[itemCount-3] : null;
		SetButtonWithItemInfo(purchase2, true, PurchaseSub2_Button_MoveObject, PurchaseSub2_Button_FormButton, PurchaseCountSub2_Label, PurchasePriceSub2_Label, Purchase_Gem_Sub2_Sprite);
		
		ShopItemInfo purchase1 = (itemCount >= 4) ? shopItemInfoList[itemCount-4] : null;
		SetButtonWithItemInfo(purchase1, true, PurchaseSub1_Button_MoveObject, PurchaseSub1_Button_FormButton, PurchaseCountSub1_Label, PurchasePriceSub1_Label, Purchase_Gem_Sub1_Sprite);
	}
	
	private void RequestPurchaseCash(string receipt, string signature, string signedData)
	{
		QueryPurchaseCash msg = new QueryPurchaseCash();
		msg.itemId = targetInfo.Id;
		msg.request_id = receipt;
		msg.signature = signature;
		msg.signedData = signedData;
		GameSystem.Dispatch(msg);
	}

	void SetSprite(bool isIcon, string name)
	{
		// The string "null" is the fallback name used when there is no picture. The texture branch
		// falls back to it if the costume texture cannot be loaded.
		if( name == "null" || isIcon)
		{
			Icon_Sprite.cachedGameObject.SetActive(true);
			Costume_Texture.cachedGameObject.SetActive(false);
			
			Icon_Sprite.spriteName = name;
			Icon_Sprite.MakePixelPerfect();
		}
		else
		{
			Icon_Sprite.cachedGameObject.SetActive(false);
			Costume_Texture.cachedGameObject.SetActive(true);
			
			Texture t = backgroundController.GetCostumeTexture(name, "PurchaseItemUI");
			if( t == null )
			{
				SetSprite(isIcon, "null");
			}
			else
			{
				Costume_Texture.mainTexture = t;
			}
		}
	}
	
	private void ShowButtonWithItemCount(int itemCount)
	{
		if( itemCount <= 1 )
		{
			Purchase_Button_FormButton.gameObject.SetActive(true);
			PurchaseSub1_Button_FormButton.gameObject.SetActive(false);
			PurchaseSub2_Button_FormButton.gameObject.SetActive(false);
			PurchaseSub3_Button_FormButton.gameObject.SetActive(false);
			PurchaseSub4_Button_FormButton.gameObject.SetActive(false);
		}
		else
		{
			Purchase_Button_FormButton.gameObject.SetActive(false);
			
			int count = buttonList.Count;
			// Activates buttons from the end of buttonList, so with 2 items Sub4 and Sub3 show and
			// Sub1 and Sub2 hide, matching the layout in UpdateShopItemInfo.
			for(int i=0; i<count; ++i)
			{
				if( i < itemCount)
				{
					buttonList[count-i-1].gameObject.SetActive(true);
				}
				else
				{
					buttonList[count-i-1].gameObject.SetActive(false);
				}
			}
		}
	}
	
	private void SetPurchaseItemInfo(ShopItemInfo target)
	{
		Dictionary<string, ShopItemInfo> itemInfo = Model.shopInfo.items;
		
		// Unknown items get placeholder text and the fallback icon. The buff and limited-edition
		// widgets are not updated on this path.
		if( target == null|| itemInfo.ContainsKey(target.Id) == false)
		{
			ItemTitle_Label.text = Model.strings.Format(2044347955u);
			ItemDescription_Label.text = Model.strings.Format(1826107001u);
			
			SetSprite(true, "null");
			return ;
		}

		ItemTitle_Label.text = target.Name;
		ItemDescription_Label.text = target.Description;
		
		Nana_Buff_Label.text = string.Empty;
		IconBuffInfo.SetActive(false);

		if( target.Type == "costume")
		{
			int nanaID = Convert.ToInt32(target.ImageKey);
			
			if( Model.gameData.dictPlant.ContainsKey(nanaID) )
			{
				Nana targetNana = Model.gameData.dictPlant[nanaID];
				string spriteName = targetNana.resourceName;
				SetSprite(false, spriteName);

				if( targetNana.costumeClass == CostumeClassType.Premium )
				{
					GameObject obj = Helper.SpawnPooledPrefabObject("UI", "Nana_Premium_Effect_Prefab", "PurchaseItemUIController");
					obj.transform.parent = Costume_Texture.cachedTransform;
					Helper.InitTransformValue(obj.transform);
					premiumEffect = obj.GetComponent<UISprite>();
					premiumEffect.MakePixelPerfect();

					// Toggling off and on restarts the pooled effect, which may come back from the
					// pool still in its old state.
					premiumEffect.cachedGameObject.SetActive(false);
					premiumEffect.cachedGameObject.SetActive(true);
				}

				if( IsCostumeAcquired(nanaID) == false )
				{
					Costume_Texture.color = kColorA;
					// An unowned costume is drawn in the dark tint, and its title and description
					// are replaced with localized text built from the price.
					ItemTitle_Label.text = Model.strings.Format(168138963u, targetInfo.Price);
					ItemDescription_Label.text = Model.strings.Format(1068180574u);
				}
				else
				{
					Costume_Texture.color = kColorB;
				}
				
				if( Model.gameData.HasEffect(nanaID) )
				{
					StringBuilder builder = new StringBuilder();

					foreach( BuffEffectType type in targetNana.effect )
					{
						builder.AppendLine(BuffEffect.Get(type).Description);
					}
					Nana_Buff_Label.text = builder.ToString();

					IconBuffInfo.SetActive(true);
				}
			}
		}
		else
		{
			if( HaveSpriteName(Icon_Sprite, target.ImageKey ))
			{
				SetSprite(true, target.ImageKey);
			}
			else
			{
				SetSprite(true, "null");
			}
		}
		
		if( target.HasSalePeriod )
		{
			limitedTitle.SetActive(true);
		}
		else
		{
			limitedTitle.SetActive(false);
		}
	}

	private bool IsCostumeAcquired(int costumeId)
	{
		GameInfo.CostumeInfo costumeInfo;
		return Model.gameInfo.costumes.TryGetValue(costumeId, out costumeInfo)
			&& costumeInfo.state == GameInfo.CostumeInfo.CostumeState.Acquired;
	}

	private bool HaveSpriteName(UISprite atlas, string name)
	{
		if( atlas.atlas.GetSprite(name) == null )
		{
			return false;
		}
		return true;
	}
	
	private void SetButtonWithItemInfo(ShopItemInfo info, bool isSubButton, Transform moveTransform, UIEButtonForm button, UILabel itemCountLabel, UILabel itemPriceLable, UISprite gemSprite )
	{
		FailedReason_Label.cachedGameObject.SetActive(false);
		gemSprite.cachedGameObject.SetActive(false);
		button.enabled = true;
		
		if( info ==  null || Model.shopInfo.items.ContainsKey(info.Id) == false)
		{
			button.enabled = false;
			FailedReason_Label.cachedGameObject.SetActive(true);
			FailedReason_Label.text = Model.strings.Format(4170508130u);
			itemCountLabel.text = string.Empty;
			itemPriceLable.text = string.Empty;
			MoveButtonDescription(moveTransform, itemCountLabel, itemPriceLable, null);
			return ;
		}
		
		if( Model.userInfo.IsOnline == false )
		{
			button.enabled = false;
			FailedReason_Label.cachedGameObject.SetActive(true);
			FailedReason_Label.text = Model.strings.Format(708657833u);
			itemCountLabel.text = string.Empty;
			itemPriceLable.text = string.Empty;
			MoveButtonDescription(moveTransform, itemCountLabel, itemPriceLable, null);
			return ;
		}
		
		if( info.Type == "costume")
		{
			int nanaID = Convert.ToInt32(info.ImageKey);
			// Costume options stay disabled until the costume is owned.
			if( IsCostumeAcquired(nanaID) == false)
			{
				button.enabled = false;
			}
		}
		
		string purchaseIcon = null;
		string count = null;
		
		if( info.Purchase == "mileage" )
		{
			count = string.Empty;
			purchaseIcon = Model.strings.Format(2331905640u);
		}
		else if( info.Purchase == "cash" )
		{
			count = string.Empty;
			purchaseIcon = string.Empty;
			gemSprite.cachedGameObject.SetActive(true);
		}
		else 
		{
			count = Model.strings.PricePrefix;
			purchaseIcon = string.Empty;
		}
		
		float price = info.Price;
		if( info.Type == "permit" )
		{
			// Permit price depends on the ticket points up to the current stage.
			price = Model.shopInfo.GetPermitPrice(Model.gameInfo.currentStage);
		}
		
		string format = "{0}{1:n0}{2}";
		// Prices ending in .99 are printed as they are. "{1:n0}" would round 0.99 up to "1".
		if( price.ToString().Contains(".99") )
		{
			format = "{0}{1}{2}";
		}
		
		if( info.Type.Contains("unlimit") )
		{
			itemCountLabel.text = Model.strings.Format(2410977946u);
			itemPriceLable.text = string.Format(format, count, price, purchaseIcon);
		}
		else
		{
			if(info.AddCount <= 0)
			{
				itemCountLabel.text = string.Empty;
				itemPriceLable.text = string.Format(format, count, price, purchaseIcon);
			}
			else
			{
				itemCountLabel.text = Model.strings.Format(2102645470u, info.AddCount);
				itemPriceLable.text = string.Format(format, count, price, purchaseIcon);
			}
		}
		
		if( gemSprite.cachedGameObject.activeSelf )
		{
			MoveButtonDescription(moveTransform, itemCountLabel, itemPriceLable, gemSprite);
		}
		else
		{
			MoveButtonDescription(moveTransform, itemCountLabel, itemPriceLable, null);
		}
	}
	
	private void MoveButtonDescription(Transform moveTransform, UILabel countLabel, UILabel priceLabel, UISprite gemSprite)
	{
		// Centres the label group by half the width difference. The gem sprite's width is
		// subtracted so the icon is included in the centring.
		Vector2 size = countLabel.printedSize - priceLabel.printedSize;

		if( gemSprite != null )
		{
			size.x -= gemSprite.width;
			priceLabel.leftAnchor.absolute = kActivePaddingx;
		}
		else
		{
			priceLabel.leftAnchor.absolute = kNoImagePaddingX;
		}

		moveTransform.localPosition = size / 2.0f;	
	}
	
	private void PurchaseItem(int buttonNumber)
	{
		if( Model.userInfo.IsOnline == false)
		{
			PopupController.NotLoggedIn req = new PopupController.NotLoggedIn();
			GameSystem.Dispatch(req);
			return ;
		}
		
		
		systemMessageController.ShowWaitingIndicator(true, false);
		if( buttonNumber < 0)
		{
			purchaseInfo = targetInfo;
		}
		else
		{
			int itemCount = shopItemInfoList.Count;
			// Maps a button index back to the list, which fills the right-most buttons. With
			// kButtonCount 4 and 2 items, buttons 2 and 3 map to entries 0 and 1. The button index
			// must be one that ShowButtonWithItemCount left active, or the index goes negative.
			purchaseInfo = shopItemInfoList[buttonNumber - (kButtonCount - itemCount)];
		}
		
		PurchaseButtonPressed msg = new PurchaseButtonPressed();
		msg.info = this.purchaseInfo;
		GameSystem.Dispatch(msg);
		
		// The purchase itself continues in the handler for the online check. The handler name
		// routes that reply to this panel's "PurchaseItemUI" handler. The waiting indicator stays
		// up until a result handler clears it.
		Cloud.Call call = Cloud.IsOnline.CallAsync();
		call.handler = "PurchaseItemUI";
	}
	
	[Handler("PurchaseItemUI")]
	void Handler_ParseController_PreparePurchaseChecked(Cloud.IsOnline.Response message)
	{
		if( message.exception )
		{
			GameSystem.Dispatch(new CannotUseShopPopup());
			systemMessageController.ShowWaitingIndicator(false, false);
			return;
		}
		
		// purchaseInfo is set in PurchaseItem before the online check, so the reply acts on the
		// option that was pressed.
		if( purchaseInfo.Id.Contains("gacha") )
		{
			TryGacha msg = new TryGacha();
			msg.identifier = purchaseInfo.Id;
			GameSystem.Dispatch(msg);
		}
		else
		{
			// A store identifier means a real-money app-store purchase. Otherwise the item is
			// bought on the server with in-game currency.
			if ( string.IsNullOrEmpty( purchaseInfo.StoreId ) == false )
			{
				IAPController.PurchaseRequest message1 = new IAPController.PurchaseRequest();
				message1.productId = purchaseInfo.StoreId;
				GameSystem.Dispatch(message1);
			}
			else 
			{
				Cloud.PurchaseItem.CallAsync(purchaseInfo.Id);
			}
		}
	}
}
