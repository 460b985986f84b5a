/*
 * Lists friends to send hearts or permits to, built on the base scroll view. SetData stores the
 * friend list, the already-sent ids, the mode and the used-permit ids; it must run before
 * GetItemCount or LinkScrollItems read the friend list. Items are linked to the friend at their
 * index and sorted by name. ConfigureCell then picks each row's state from the stored data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Melvezo;
using WaterToss;
using static WaterToss.Model;

public class UISendTicketScrollView : UIBaseScrollView
{
	/// <summary>
	/// Scroll item carrying the friend shown in its row.
	/// </summary>
	public class ScrollItem : UIBaseScrollView.BaseScrollItem
	{
		public Person friend;
	}
	
	/// <summary>
	/// Orders rows by Name using the culture-sensitive string comparison. Both items must be
	/// ScrollItem with a friend set.
	/// </summary>
	public class Comparer : IComparer<BaseScrollItem>
	{
		int IComparer<BaseScrollItem>.Compare(BaseScrollItem obj1, BaseScrollItem obj2)
		{
			ScrollItem item1 = obj1 as ScrollItem;
			ScrollItem item2 = obj2 as ScrollItem;
			return item1.friend.Name.CompareTo(item2.friend.Name);
		}
	}
	
	private List<Person> _friends;
	
	private ReadOnlyCollection<string> _sentFriendIds;
	private SendTicketUIController.Type _stampType = SendTicketUIController.Type.Heart;
	private List<string> _usedPermitFriendIds;
	
	private string _ticketMessage = string.Empty;
	private string _permitMessage = string.Empty;
	
	protected override void ConfigureCell(UIBaseScrollView.BaseScrollItem baseItem)
	{
		var cell = baseItem.CellCustomComponent as UISendTicketListCustomCell;
		var item = baseItem as UISendTicketScrollView.ScrollItem;
	
		if (cell != null)
		{
			cell.stampType = _stampType;
			cell.person = item.friend;
			cell.stampLabel.text = _ticketMessage;
			cell.permitLabel.text = _permitMessage;
			cell.UpdateLoadedImage(item.friend.GetProfileTexture());
		
			// Both buttons and the stamp are hidden first, so a reused cell keeps nothing from its
			// previous friend before ShowState enables one.
			cell.sendTicketButton.gameObject.SetActive(false);
			cell.permitButton.gameObject.SetActive(false);
			cell.s_sentFriend.gameObject.SetActive(false);
			
			// Ids in the sent list show the stamp in either mode.
			if (_sentFriendIds.Contains(cell.person.Id))
			{
				cell.ShowState(UISendTicketListCustomCell.State.Stamp);
			}
			else if (_stampType == SendTicketUIController.Type.Heart)
			{
				var sentTime = userInfo.GetHeartSentTime(cell.person.Id);
				if (sentTime.HasValue == false)
				{
					cell.ShowState(UISendTicketListCustomCell.State.Button);
				}
				else
				{
					// Whole minutes, truncated: with a limit of 60, a send 59.9 minutes ago gives
					// 59 and still shows the stamp, while 60 or more shows the button again.
					var elapsedMinute = (int)DateTime.UtcNow.Subtract(sentTime.Value).TotalMinutes;
					if (elapsedMinute < serverInfo.HeartSendLimitMinutes)
					{
						cell.ShowState(UISendTicketListCustomCell.State.Stamp);
					}
					else
					{
						cell.ShowState(UISendTicketListCustomCell.State.Button);
					}
				}
			}
			else if (_stampType == SendTicketUIController.Type.Permits)
			{
				// A null used-permit list puts every friend on the button.
				if (_usedPermitFriendIds == null)
				{
					cell.ShowState(UISendTicketListCustomCell.State.Button);
				}
				else if (_usedPermitFriendIds.Contains(cell.person.Id) == false)
				{
					cell.ShowState(UISendTicketListCustomCell.State.Button);
				}
				else
				{
					cell.ShowState(UISendTicketListCustomCell.State.Stamp);
				}
			}
			
			// The separator is hidden only on the first item, compared by reference.
			cell.ShowSeperateCellLine(Items[0] != item);
		}
	}
	
	protected override GameObject InstantiateCell()
	{
		return Repository.Instantiate("SendTicketList_Cell") as GameObject;
	}

	protected override BaseScrollItem InstantiateScrollItem()
	{
		return new ScrollItem();
	}

	protected override void LinkScrollItems()
	{
		// Pairs the i-th used item with the i-th friend, so Items must not be longer than
		// _friends.
		for (var i = 0; i < Items.Count; ++i)
		{
			if (Items[i] is ScrollItem == false)
			    continue;
			var item = (ScrollItem)Items[i];
			item.friend = _friends[i];
		}
	}

	protected override IComparer<BaseScrollItem> SortComparer()
	{
		return new Comparer();
	}

	protected override int GetItemCount()
	{
		return _friends.Count;
	}
	
	public void SetData(List<Person> friends, ReadOnlyCollection<string> sentFriends, SendTicketUIController.Type stampType, List<string> usedPermitFriends)
	{
		_friends = friends;
		_sentFriendIds = sentFriends;
		_stampType = stampType;
		if (stampType == SendTicketUIController.Type.Heart)
		{
			// Only the message for the chosen mode is set; the other keeps its earlier value.
			_ticketMessage = strings.Format(3269716198);
			_usedPermitFriendIds = null;
		}
		else
		{
			_permitMessage = strings.Format(2860931561);
			_usedPermitFriendIds = usedPermitFriends;
		}
	}
}
