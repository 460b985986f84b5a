using UnityEngine;
using System;
using Melvezo;
using System.Collections.Generic;
using System.Linq;

public class NeedTicketUIController : SlidingPanelUIController
{
	public class OpenNeedTicketUI : MessageBase
	{
		public int m_currentStage;
		public DateTime m_receivedTimeFromServer;
		public DateTime m_elapsedTimeForTimer;
		public List<object> m_itemObtainDataList;
		public int m_permittedStage;
	}

	public class Permitted : MessageBase
	{

	}

	private static readonly Color OnColor = Melvezo.ColorEx.FromInt(82, 126, 132);
	private static readonly Color OffColor = Melvezo.ColorEx.FromInt(222, 194, 100);
	private const int permitCount = 3;

	public class CollectionGuideAfterClosed : MessageBase
	{

	}

	private class PermitUIItem
	{
		public UILabel m_timerLabel;
		public UILabel m_depermitLabel;
		public UILabel m_nameLabel;
		public UISprite m_portraitSprite;
		public UITexture m_portraitTexture;
	}

	[Injection]
	private MapController mapController = null;
	[Injection]
	private WebModule webModule = null;
	[Injection]
	private SystemMessageController systemMessageController = null;

	[SceneInjection("UIRoot", "NeedTicketUI_Panel")]
	private UIPanel m_panel = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "Window")]
	private GameObject m_windowRoot = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionTop_Label")]
	private UILabel m_descriptionTopLabel = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionBottom_Label")]
	private UILabel m_descriptionBottomLabel = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "Request_Button")]
	private UIEButtonForm m_requestButtonMessage = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "Request_Button", "Indicator_Sprite")]
	private UISprite m_indicatorSprite = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "Request_Button", "Indicator_Failed_Sprite")]
	private UISprite m_indicatorFailedSprite = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "Buy_Button")]
	private UIImageButton m_buyButton = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "Buy_Button", "Buy_Button_Label")]
	private UILabel m_buyButtonLabel= null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "Continue_Button")]
	private UIImageButton m_goButton = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "CostIcon_Label")]
	private UILabel m_costLabel= null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "CostIcon_Sprite")]
	private UISprite m_costSprite= null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "FreeIcon_EnableLine_Sprite")]
	private UISprite m_priceSeparatorSprite = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "Event_Sprite")]
	private UISprite m_eventIconSprite = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "FreeIcon_Label")]
	private UILabel m_freeLabel = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "Stamp_Sprite")]
	private UISprite m_stampSprite = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_1st_Label")]
	private UILabel m_permit1stLabel = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_1st_State_Label")]
	private UILabel m_permit1stStateLabel = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_1st_Id_Label")]
	private UILabel m_permit1stIdLabel = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_1st_Portrait_Sprite")]
	private UISprite m_permit1stPortraitSprite = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_1st_Portrait_Texture")]
	private UITexture m_permit1stPortraitTexture = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_2nd_Label")]
	private UILabel m_permit2ndLabel = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_2nd_State_Label")]
	private UILabel m_permit2ndStateLabel = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_2nd_Id_Label")]
	private UILabel m_permit2ndIdLabel = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_2nd_Portrait_Sprite")]
	private UISprite m_permit2ndPortraitSprite = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_2nd_Portrait_Texture")]
	private UITexture m_permit2ndPortraitTexture = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_3rd_Label")]
	private UILabel m_permit3rdLabel = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_3rd_State_Label")]
	private UILabel m_permit3rdStateLabel = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_3rd_Id_Label")]
	private UILabel m_permit3rdIdLabel = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_3rd_Portrait_Sprite")]
	private UISprite m_permit3rdPortraitSprite = null;
	[SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_3rd_Portrait_Texture")]
	private UITexture m_permit3rdPortraitTexture = null;

	private int m_currentStage;
	private List<PermitUIItem> m_permitUis = new List<PermitUIItem>();
	private MapUIController.OneLockStageButton m_stageLocker = new MapUIController.OneLockStageButton();
	private List<KeyValuePair<Person, int>> m_friendList;
	private List<object> m_itemObtainDataList;
	private MapController.Stage m_stageInfo;
	private int m_permittedStage;
	private int m_permitUICount;
	private float m_sumElapsedTime;
	private DateTime m_elapsedTimeForTimer;
	private DateTime m_receivedTimeFromServer;

	/// <summary>
	/// Runs only while the panel is shown. The permit slots are redrawn once per minute, not every
	/// frame.
	/// </summary>
	public override void Update()
	{
		if(m_panel.gameObject.activeSelf == false)
			return;

		m_sumElapsedTime += Time.deltaTime;
		if(m_sumElapsedTime >= 60.0f)
		{
			// Subtracting 60 keeps the leftover fraction, so the minute ticks do not drift.
			// Resetting to zero would lose it.
			m_sumElapsedTime -= 60.0f;
			m_elapsedTimeForTimer = m_elapsedTimeForTimer.AddSeconds(60.0);
			UpdateTimeInfo();
		}
	}

	public override void OnRegistered()
	{
		base.OnRegistered();

		// The last argument is true here, while the clear screen passes false. NeedTicketUI is the
		// layer name that the "NeedTicketUI" handlers listen on.
		InitSlidingPanel("NeedTicketUI", m_windowRoot, null, true);

		var item1 = new PermitUIItem { m_timerLabel = m_permit1stLabel, m_depermitLabel = m_permit1stStateLabel, m_nameLabel = m_permit1stIdLabel, m_portraitSprite = m_permit1stPortraitSprite, m_portraitTexture = m_permit1stPortraitTexture };
		var item2 = new PermitUIItem { m_timerLabel = m_permit2ndLabel, m_depermitLabel = m_permit2ndStateLabel, m_nameLabel = m_permit2ndIdLabel, m_portraitSprite = m_permit2ndPortraitSprite, m_portraitTexture = m_permit2ndPortraitTexture };
		var item3 = new PermitUIItem { m_timerLabel = m_permit3rdLabel, m_depermitLabel = m_permit3rdStateLabel, m_nameLabel = m_permit3rdIdLabel, m_portraitSprite = m_permit3rdPortraitSprite, m_portraitTexture = m_permit3rdPortraitTexture };
		// The list order is the slot index that UpdateTimeInfo and the profile handler use: index
		// 0 is the first permit and index 2 the third. Keep exactly permitCount entries.
		m_permitUis.Add(item1);
		m_permitUis.Add(item2);
		m_permitUis.Add(item3);
	}

	protected override void OnFinishPanelOuterTween()
	{
		base.OnFinishPanelOuterTween();

		// The guide message is sent only for stages that are not in openGuideStages.
		if(false == WaterToss.Model.gameInfo.openGuideStages.Contains(m_currentStage))
		{
			GameSystem.Dispatch(new CollectionGuideAfterClosed());
		}
	}

	protected override bool ClosePanel()
	{
		// Unlock only when the base class actually closed the panel. This keeps each Lock from the
		// show handler paired with one Unlock.
		if(!base.ClosePanel()) return false;

		m_stageLocker.Unlock(0.5f, "TicketPoint UI Closed");

		return true;
	}

	[Handler]
	private void Handler_NeedTicketUIController_OpenNeedTicket(OpenNeedTicketUI e)
	{
		m_currentStage = e.m_currentStage;
		m_receivedTimeFromServer = e.m_receivedTimeFromServer;
		m_elapsedTimeForTimer = e.m_elapsedTimeForTimer;
		m_itemObtainDataList = e.m_itemObtainDataList;
		m_permittedStage = e.m_permittedStage;

		UIELayerManager.SetVisible("NeedTicketUI", true);
	}

	[Handler("NeedTicketUI")]
	private void Handler_FriendUI_Layer_Enabled(UIELayerManager.Showed e)
	{
		if(e.Visible == true)
		{
			// The stage locker is held for as long as the panel is open. ClosePanel releases it
			// after a 0.5 second delay.
			m_stageLocker.Lock("TicketPoint UI Open");

			// The order matters. SetTicketInfo runs UpdateTimeInfo, which sets m_permitUICount,
			// and SetDescriptions and IsContinue both read that count.
			InitVariables();
			SetTicketInfo();
			SetDescriptions();
			UpdateButtonState(IsContinue());

			BeginPanelInnerTween((m_windowRoot != null), true, 1500.0f);
		}
	}

	[Handler("NeedTicketUI_Panel/Request_Button")]
	private void Handler_NeedTicketUI_Panel_RequestButton(UIEEventDispatcher.Clicked e)
	{
		m_indicatorSprite.gameObject.SetActive(false);
		m_indicatorFailedSprite.gameObject.SetActive(false);

		var evt = new SendTicketUIController.OpenSendTicketUI { type = SendTicketUIController.Type.Permits, permitsData = m_itemObtainDataList };
		GameSystem.Dispatch(evt);
	}

	[Handler("NeedTicketUI_Panel/Buy_Button")]
	private void Handler_NeedTicketUI_Panel_BuyButton(UIEEventDispatcher.Clicked e)
	{
		PurchaseItemUIController.RequestOpen requset = new PurchaseItemUIController.RequestOpen();
		requset.itemInfo = WaterToss.Model.shopInfo.PermitItem;
		MasterAudio.PlaySound("ButtonPressed");
		GameSystem.Dispatch(requset);
	}

	[Handler("NeedTicketUI_Panel/Continue_Button")]
	private void Handler_NeedTicketUI_Panel_ContinueButton(UIEEventDispatcher.Clicked e)
	{
		GameSystem.Dispatch(new Permitted());
	}

	[Handler("NeedTicketUI_Panel/Exit_Button")]
	private void Handler_NeedTicketUI_Panel_ExitButton(UIEEventDispatcher.Clicked e)
	{
		// While Continue is visible, the stage is already open, so closing the window counts as
		// permitting it.
		if(m_goButton.gameObject.activeSelf == true)
		{
			GameSystem.Dispatch(new Permitted());
		}
		else
		{
			ClosePanel();
		}	
	}

	[Handler]
	private void Handler_ParseController_ItemPurchased(ParseController.ItemPurchased e)
	{
		// Purchases started from other screens are ignored.
		if(e.isPermitItem == false)
			return;

		if(e.isServerContactSucceeded == true)
		{
			GameSystem.Dispatch(new Permitted());
		}
	}

	[Handler]
	private void Handler_NeedTicketController_Permitted(Permitted m)
	{
		// A save is requested before the panel closes, on every path that grants the stage.
		GameSystem.Dispatch(new StorageController.RequestSave());
		ClosePanel();
	}

	[Handler]
	public void Handler_Person_ProfileLoaded(Person.ProfileLoaded e)
	{
		if(UIELayerManager.GetVisible("NeedTicketUI") == false || m_friendList == null)
			return;

		// Friend list position i matches permit slot i, because UpdatePermitFromTicket fills slot
		// i from m_friendList[i]. Friends past the third slot have no portrait.
		for(int i = 0; i < m_friendList.Count; i++)
		{
			if(m_friendList[i].Key == e.Person)
			{
				if(i < m_permitUis.Count)
				{
					m_permitUis[i].m_portraitTexture.mainTexture = e.Person.GetProfileTexture();
				}

				break;
			}
		}
	}

	/// <summary>
	/// Early priority sets the waiting indicator before other handlers of the request run.
	/// </summary>
	[Handler(HandlerPriority.Early)]
	private void Handler_DelayedRequestController_RequestPermits(DelayedRequestController.RequestPermits e)
	{
		// The request button stays disabled until PermitsResponsed arrives.
		m_requestButtonMessage.enabled = false;
		m_indicatorSprite.gameObject.SetActive(true);
		m_indicatorFailedSprite.gameObject.SetActive(false);
	}

	[Handler]
	private void Handler_DelayedRequestController_PermitsResponsed(DelayedRequestController.PermitsResponsed e)
	{
		m_requestButtonMessage.enabled = true;
		m_indicatorSprite.gameObject.SetActive(false);

		if(e.Success == true)
		{
			// IDs already in the list are skipped, so a repeated response adds no duplicates.
			foreach(string itemObtainId in e.Permits)
			{
				if(m_itemObtainDataList.Contains(itemObtainId) == false)
				{
					m_itemObtainDataList.Add(itemObtainId);
				}
			}
		}
		else
		{
			m_indicatorFailedSprite.gameObject.SetActive(true);
		}
	}

	private void InitVariables()
	{
		m_sumElapsedTime = 0.0f;
		m_indicatorSprite.gameObject.SetActive(false);
	    m_indicatorFailedSprite.gameObject.SetActive(false);
	}

	private void SetDescriptions()
	{
        // Descriptions and wait times describe the next stage, currentStage + 1, which is the
        // stage that is locked.
        MapController.Stage stageInfo = mapController.GetStage(m_currentStage+1);
        // Fractional hours are truncated. For example, a wait of 4h30m is shown as 4.
        int watingHour = (int)MapController.PermitWaitingTime.TotalHours;
        string eventTitle = stageInfo.city.name;
		if(IsContinue())
		{
            m_descriptionTopLabel.text = WaterToss.Model.strings.Format(2134870247, eventTitle);
            m_descriptionBottomLabel.text = WaterToss.Model.strings.Format(1672255635);
		}
		else
		{
            m_descriptionTopLabel.text = WaterToss.Model.strings.Format(2527633527, eventTitle, watingHour);		
            // Shows how many permits are still missing. For example, 3 - 1 = 2.
            m_descriptionBottomLabel.text = WaterToss.Model.strings.Format(2903207860, (permitCount - m_permitUICount));
		}
	}

	private void SetTicketInfo()
	{
		m_stageInfo = mapController.GetStage(m_currentStage + 1);

		ShopItemInfo ticketItemInfo = WaterToss.Model.shopInfo.PermitItem;

		if(ticketItemInfo != null)
		{
			// The price is looked up per stage and may differ from the shop item's price.
			int myPrice = WaterToss.Model.shopInfo.GetPermitPrice(m_currentStage);

			m_freeLabel.gameObject.SetActive(myPrice == 0);
			m_priceSeparatorSprite.gameObject.SetActive(myPrice == 0);
			m_eventIconSprite.gameObject.SetActive(myPrice == 0);

			// At a price of 0, the cost label keeps the regular price and the free label shows 0,
			// with the separator sprite between them.
			if(myPrice == 0)
			{
				m_costLabel.text = ticketItemInfo.Price.ToString();
				m_freeLabel.text = myPrice.ToString();
			}
			else
			{
				m_costLabel.text = myPrice.ToString();
			}

			// This must run after the labels above are set, because the layout measures their
			// current widths.
			RepositionBuyButtonLabels();
		}
		else
		{
			m_freeLabel.gameObject.SetActive(false);
			m_priceSeparatorSprite.gameObject.SetActive(false);
			m_eventIconSprite.gameObject.SetActive(false);
		}

		// The friends who permitted this gate, as the last QueryStagePermitted reply listed them.
		m_friendList = WaterToss.Model.userInfo.stagePermitTable.ToList();
		
		UpdateTimeInfo();
	}

	private void UpdateTimeInfo()
	{
		DateTime currentTime = m_elapsedTimeForTimer;
		TimeSpan offsetTime = MapController.PermitWaitingTime;
		// At most three friends are used, one per slot.
		int friendListCount = Mathf.Min(m_friendList.Count, permitCount);

		// The wait starts at permitCount times the wait and shrinks by one wait each pass. Because
		// the loop runs from index 2 down, slot i opens at received + (i + 1) × wait. With a 4h
		// wait, slots 0, 1 and 2 open at 4h, 8h and 12h.
		TimeSpan depermitTime = new TimeSpan();
		for( int i=0;i<permitCount;++i )
		{
			depermitTime += offsetTime;
		}

		m_permitUICount = 0;
		for( int i=permitCount-1;i>=0;--i )
		{
			// Friends fill the lowest slots first. With 2 friends, slots 0 and 1 are tickets and
			// only slot 2 depends on time.
			if( friendListCount > i )
			{
				UpdatePermitFromTicket( i );
				m_permitUICount++;
			}
			else
			{
				// On the stage that is already permitted, every time slot shows as granted. These
				// slots are not counted, so IsContinue checks the stage match separately.
				if( m_currentStage == m_permittedStage )
				{
					UpdatePermitFromTime( i );
				}
				else
				{
					// The remaining wait is measured from the server receive time to
					// m_elapsedTimeForTimer. A value of zero or less means the slot is open.
					TimeSpan timeSpan = (m_receivedTimeFromServer + depermitTime) - currentTime;
					if( timeSpan <= TimeSpan.Zero )
					{
						UpdatePermitFromTime( i );
						m_permitUICount++;
					}
					else
					{
						UpdateDepermit( i, timeSpan );
					}
				}
			}

			depermitTime -= offsetTime;
		}		
	}

	private void UpdatePermitFromTicket(int index)
	{
		PermitUIItem ui = m_permitUis[index];
		ui.m_nameLabel.gameObject.SetActive(true);
		ui.m_portraitTexture.gameObject.SetActive(true);
		ui.m_depermitLabel.gameObject.SetActive(false);
		ui.m_timerLabel.color = OnColor;
		ui.m_timerLabel.text = WaterToss.Model.strings.Format(1414804502, index + 1);

		// Valid only while index < min(friend count, 3), which the caller guarantees.
		Person person = m_friendList[index].Key;

		if(person != null)
		{
			ui.m_nameLabel.text = person.Name;
			ui.m_portraitTexture.mainTexture = person.GetProfileTexture();
		}
		else
		{
			ui.m_nameLabel.text = string.Empty;
		}
	}

	private void UpdatePermitFromTime(int index)
	{
		PermitUIItem ui = m_permitUis[index];
		ui.m_nameLabel.gameObject.SetActive(false);
		ui.m_portraitSprite.gameObject.SetActive(false);
		ui.m_depermitLabel.gameObject.SetActive(true);
		ui.m_timerLabel.color = OnColor;
		ui.m_timerLabel.text = WaterToss.Model.strings.Format(1414804502, index+1);
		ui.m_depermitLabel.color = OnColor;
		ui.m_depermitLabel.text = WaterToss.Model.strings.Format(630093276);
	}

	private void UpdateDepermit(int index, TimeSpan depermitTime)
	{
		PermitUIItem ui = m_permitUis[index];
		ui.m_nameLabel.gameObject.SetActive(false);
		ui.m_portraitSprite.gameObject.SetActive(false);
		ui.m_depermitLabel.gameObject.SetActive(true);
		ui.m_timerLabel.color = OffColor;
		ui.m_timerLabel.text = WaterToss.Model.strings.Format(2737774716, index+1);
		ui.m_depermitLabel.color = OffColor;

		if(Mathf.CeilToInt((float)depermitTime.Days) >= 1)
		{
			// Days is already whole, so ceiling it has no effect. The hours part is
			// ceil(TotalHours) % 24. For example, 1 day 5.5h gives TotalHours 29.5, which rounds
			// up to 30 and shows as 1 day 6 hours.
			ui.m_depermitLabel.text = WaterToss.Model.strings.Format(600637342, Mathf.CeilToInt((float)depermitTime.Days), Mathf.CeilToInt((float)depermitTime.TotalHours)%24);
		}
		else
		{
			// Under one day, the hours are rounded up. For example, 2h10m shows as 3.
			if(Mathf.CeilToInt((float)depermitTime.TotalHours) >= 1)
			{
				ui.m_depermitLabel.text = WaterToss.Model.strings.Format(3489772758, Mathf.CeilToInt((float)depermitTime.TotalHours));
			}
			else
			{
				// Reached only when TotalHours rounds up below 1, which means no time is left.
				// Minutes are rounded up as well.
				ui.m_depermitLabel.text = WaterToss.Model.strings.Format(454663877, Mathf.CeilToInt((float)depermitTime.TotalMinutes));
			}
		}
	}

	private void UpdateButtonState(bool isContinue)
	{
		if(isContinue)
		{
			m_buyButton.gameObject.SetActive(false);
			m_requestButtonMessage.gameObject.SetActive(false);

			m_goButton.gameObject.SetActive(true);

			m_stampSprite.gameObject.SetActive(true);
			// The stamp shows only in the continue state, and a random stamp is applied each time
			// it is shown.
			RandomStampMaker.Instance.ApplyRandomStamp(m_stampSprite);
		}
		else
		{
			m_buyButton.gameObject.SetActive(true);
			m_requestButtonMessage.gameObject.SetActive(true);

			m_goButton.gameObject.SetActive(false);

			m_stampSprite.gameObject.SetActive(false);
		}
	}

	private bool IsContinue()
	{
		// The stage is open when all three slots are granted, or when it is the already permitted
		// stage.
		return m_permitUICount == permitCount || m_permittedStage == m_currentStage;
	}

	private void RepositionBuyButtonLabels()
	{
		float gap = 10.0f;
		float gap2 = 10.0f;
		float gap3 = 10.0f;

		// The widths are laid out left to right: buy label, gap, cost icon, gap, price, then the
		// gap and free label when shown. The row is centered on x = 0. For example, widths 80, 30
		// and 40 with no free label give a total of 170, so items sit at -85, 5 and 45.
		float buyWidth = m_buyButtonLabel.localSize.x;
		float goldWidth = m_costSprite.localSize.x;
		float priceWidth = m_costLabel.localSize.x;

		float eventIconWidth = 0.0f;
		float eventPriceWidth = 0.0f;

		// The free label adds width only while it is active, which is when the price is 0.
		if(m_freeLabel.gameObject.activeSelf)
		{
			eventIconWidth = m_freeLabel.localSize.x;
			eventPriceWidth = gap3;
		}

		float totalWidth = buyWidth;
		totalWidth += gap;
		totalWidth += goldWidth;
		totalWidth += gap2;
		totalWidth += priceWidth;
		totalWidth += eventPriceWidth;
		totalWidth += eventIconWidth;

		float offsetX = 0.0f;
		offsetX = (-totalWidth/2.0f);

		SetLocalPositionX(m_buyButtonLabel.transform, offsetX);
		offsetX += buyWidth;

		offsetX += gap;
		SetLocalPositionX(m_costSprite.transform, offsetX);
		offsetX += goldWidth;

		offsetX += gap2;
		// The separator is centered in the gap before the price label.
		SetLocalPositionX(m_priceSeparatorSprite.transform, offsetX - gap2/2.0f);

		SetLocalPositionX(m_costLabel.transform, offsetX);
		offsetX += priceWidth + eventPriceWidth;

		SetLocalPositionX(m_freeLabel.transform, offsetX);
	}

	private void SetLocalPositionX(Transform transform, float x)
	{
		Vector3 localPosition = transform.localPosition;
		localPosition.x = x;
		transform.localPosition = localPosition;
	}
}
