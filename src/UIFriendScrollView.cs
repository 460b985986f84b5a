using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WaterToss;

/// <summary>
/// Friends sorted by Name ascending; call SetData before refreshing, since GetItemCount reads
/// the list.
/// </summary>
public class UIFriendScrollView : UIBaseScrollView
{
	public class ScrollItem : BaseScrollItem{
		public Person Person;
	};

	public class Comparer : IComparer<BaseScrollItem>{
		int IComparer<BaseScrollItem>.Compare(BaseScrollItem _x, BaseScrollItem _y){
			var x = _x as ScrollItem;
			var y = _y as ScrollItem;
			return x.Person.Name.CompareTo (y.Person.Name);
		}
	};

	private List<Person> m_Friend;

	private string m_Instruction = string.Empty;

	public UIFriendScrollView()
	{
	}

	protected override void ConfigureCell(BaseScrollItem _item)
	{
		var item = _item.CellCustomComponent as UIFriendListCustomCell;

		// convert data.
		var customInfo = _item as ScrollItem;
		if(item != null)
		{
			item.person = customInfo.Person;
			item.instructionLabel.text = m_Instruction;
			item.UpdateLoadedImage(customInfo.Person.GetProfileTexture());
			// The separator line is hidden only for the first sorted item.
			item.ShowSeperateCellLine(Items[0] != customInfo);
		}
	}

	protected override GameObject InstantiateCell()
	{
		return Melvezo.Repository.Instantiate ("FriendList_Cell") as GameObject;
	}

	protected override BaseScrollItem InstantiateScrollItem()
	{
		return new ScrollItem();
	}

	protected override void LinkScrollItems()
	{
		// Runs before sorting, so item i takes friend i; the order comes only from the comparer.
		for (int i = 0; i < Items.Count; ++i)
		{
			var item = Items[i] as ScrollItem;
			if(item != null)
				item.Person = m_Friend[i];
		}
	}

	protected override IComparer<BaseScrollItem> SortComparer()
	{
		return new Comparer();
	}

	protected override int GetItemCount()
	{
		return m_Friend.Count;
	}

	public void SetData(List<Person> friend)
	{
		m_Friend = friend;
		m_Instruction = Model.strings.Format(1580303u, new object[0]);
	}
}
