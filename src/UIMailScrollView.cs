using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using WaterToss;

public class UIMailScrollView : UIBaseScrollView
{
	public class ScrollItem : BaseScrollItem{
		public Mail Mail;
	};

	/// <summary>
	/// Unread mail comes first (non-message mail counts as unread), then the later ExpireTime.
	/// Assumes every item is a ScrollItem with a non-null Mail.
	/// </summary>
	public class Comparer : IComparer<BaseScrollItem>{
		int IComparer<BaseScrollItem>.Compare(BaseScrollItem _x, BaseScrollItem _y){
			var x = _x as ScrollItem;
			var y = _y as ScrollItem;

			var x2 = x.Mail as MessageMail;
			var y2 = y.Mail as MessageMail;
			bool xhasRead = false;
			bool yhasRead = false;

			if(x2 != null) xhasRead = x2.HasRead;
			if(y2 != null) yhasRead = y2.HasRead;

			if(xhasRead != yhasRead)
				return xhasRead.CompareTo(yhasRead);

			return y.Mail.ExpireTime.CompareTo (x.Mail.ExpireTime);
		}
	};

	private MapController m_mapControler;

	// マルチ選択（選択マスク）のリソース確保用
	Dictionary<Mail, bool> m_checkedMask = new Dictionary<Mail, bool>();

	public UIMailScrollView()
	{
	}

	public void Init(UIScrollView scrollView, UIPanel panel, UIGrid grid, UIWidget root, MapController pMapControler)
	{
		base.Init(scrollView, panel, grid, root);
		m_mapControler = pMapControler;
	}

	public override void Clear()
	{
		base.Clear();

		// Runs after base.Clear has emptied Items, so only the mask dictionary is cleared here.
		UncheckAll();
	}

	protected override void ConfigureCell(BaseScrollItem _item)
	{
		var item = _item.CellCustomComponent as UITicketListCustomCell;

		// convert data.
		var customInfo = _item as ScrollItem;

        if (item != null)
		{
			Mail mail = customInfo.Mail;
			HeartMail heart = mail as HeartMail;
			if(heart != null)
			{
				item.SetHeartMail(heart);
			}
			else
			{
				PermitRequestMail request = mail as PermitRequestMail;
				if(request != null)
				{
					// Needs the map controller passed to the Init overload; the base Init leaves
					// it unset.
					MapController.Stage stage = m_mapControler.GetStage(request.StageID);
					item.SetPermitRequestMail(request, stage);
				}
				else
				{
					MessageMail message = mail as MessageMail;
					if(message != null)
					{
                        item.SetMessageMail(message);
                    }
				}
			}

            if (customInfo.Mail.Sender != null)
            {
                item.UpdateLoadedImage(customInfo.Mail.Sender.GetProfileTexture());
            }
			item.ShowSeperateCellLine(Items[0] != customInfo);

			// マルチ選択（選択マスク）の表示反映
			if( m_checkedMask.ContainsKey( mail ) )
			{
				item.heartToggler.value = true;	//	ON
			}
			else
			{
				item.heartToggler.value = false;	//	OFF
			}

		}
	}

	protected override GameObject InstantiateCell()
	{
		var image = Melvezo.Repository.Instantiate ("TicketList_Cell") as GameObject;
		return image;
	}

	protected override BaseScrollItem InstantiateScrollItem()
	{
		return new ScrollItem();
	}

	protected override void LinkScrollItems()
	{
		var list = Model.userInfo.Mails;

		for (int i = 0; i < Items.Count; ++i)
		{
			var item = Items[i] as ScrollItem;
			// Assumes Inbox has at least Items.Count entries, which holds when it is unchanged
			// since GetItemCount.
			if(item != null)
				item.Mail = list[i];
		}
	}

	protected override IComparer<BaseScrollItem> SortComparer()
	{
		return new Comparer();
	}

	protected override int GetItemCount()
	{
		var list = Model.userInfo.Mails;
		return list.Count;
	}

	//マルチ選択（選択マスク）取得
	public List<Mail>	CheckedMails(){
		// A copy, so callers may check or uncheck mail while iterating it.
		return new List<Mail> (m_checkedMask.Keys);
	}

	// マルチ選択（選択マスク）操作
	public void CheckAll(){
		// Updates the visible cells directly, because ConfigureCell only runs on refresh or
		// scroll.
		foreach (ScrollItem item in Items) {
			UITicketListCustomCell cell = item.CellCustomComponent as UITicketListCustomCell;
			if(cell != null){
				cell.heartToggler.value = true;				
			}
			Check (item.Mail, true);
		}
	}

	public void UncheckAll(){
		foreach (ScrollItem item in Items) {
			UITicketListCustomCell cell = item.CellCustomComponent as UITicketListCustomCell;
			if(cell != null){
				cell.heartToggler.value = false;				
			}
		}
		m_checkedMask.Clear ();
	}

	public void Check(Mail _mail, bool _check){
		if (_mail == null)
			return;

		if (_check) {
			// A mail that is already checked stays a single entry.
			m_checkedMask.AddIfNotExist (_mail, true);
		} else {
			if( m_checkedMask.ContainsKey(_mail) ) m_checkedMask.Remove (_mail);
		}
	}

}
