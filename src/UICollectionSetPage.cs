using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Melvezo;
using WaterToss;
using static WaterToss.GameData;

/// <summary>
/// Packs collection sets onto pages by pixel height, then adds one extra final page listing
/// collections that have no nonzero amount, if there are any.
/// </summary>
public class UICollectionSetPage : UIBasePage
{
	const int	CollectionHeight		= 90;
	const int	CollectionHeightGap		= 30;
	const int	CollectionStartGap		= 40;
	const int	CollectionHeaderHeight	= 85;
	const int	CollectionPageHeight	= 600;

	private Dictionary<int, List<CollectionSet>> m_CollectionSetPageIndices = new Dictionary<int, List<CollectionSet>>();
	private List<Collection> 	 m_SortedCollection = new List<Collection>();

	public UICollectionSetPage()
		:base()
	{
		m_CollectionPageHeight = CollectionPageHeight;
	}

	public override void Init(UIGrid grid, UIEButtonForm prev, UIEButtonForm first, UIEButtonForm next, UIEButtonForm last, UILabel label)
	{
		base.Init(grid, prev, first, next, last, label);

		// One page per index entry; the index always has at least page 1, even if empty.
		m_MaxPage = m_CollectionSetPageIndices.Count;

		if (m_SortedCollection.Count > 0) m_MaxPage++;
	}

	protected override void SetPage(int page)
	{
		base.SetPage(page);

		ClearPage();

		// The last page is the single-collection page only when that list is non-empty; otherwise
		// the last page is an ordinary set page.
		if (m_MaxPage == page && m_SortedCollection.Count > 0)
		{
			SetSingleCollectionPage();
		}
		else
		{
			SetCollectionSetPage(page);
		}

		RefreshGrid();
	}

	protected override void MakePageIndices()
	{
		base.MakePageIndices();

		MakeCollectionPageIndices();

		MakeSingleCollectionPageIndex();
	}

	/// <summary>
	/// Example: 7 collections in rows of 5 gives cnt 2, so 2*90 + 1*30 + 85 = 295.
	/// </summary>
	protected override int GetCellHeight(int cnt)
	{
		int height = cnt * CollectionHeight;
		height += (cnt-1) * CollectionHeightGap;	
		height += CollectionHeaderHeight;
		return height;
	}

	#region CollectionPageIndices
	private void MakeCollectionPageIndices()
	{
		var dict = Model.gameData.dictCollectionSet;

		Func<KeyValuePair<int, CollectionSet>, CollectionSet> convertFunc = item => item.Value;
		var sortedList = dict.Select(convertFunc).ToList();
		// Subtraction comparer; it assumes keys are small enough not to overflow int.
		Comparison<CollectionSet> comparer = (x, y) => {return x.id - y.id;};
		sortedList.Sort(comparer);
			

		int setCount = sortedList.Count;
		int pageCount = 1;

		int remainHeight = m_CollectionPageHeight;

		m_CollectionSetPageIndices.Clear();
		m_CollectionSetPageIndices.Add(pageCount, new List<CollectionSet>());

		for (int n = 0; n < setCount; ++n)
		{
			var elem = sortedList[n];

			// Rows of 5, rounded up: 1-5 IDs give 1 row, 6 gives 2. Zero IDs also give 1 row (-1/5
			// truncates to 0).
			int cnt = (elem.collectionList.Count - 1) / 5 + 1;
			int height = GetCellHeight(cnt);

			
			// Strict >, so a set that exactly fills the remaining height moves to a new page. A
			// set taller than a whole page still gets its own page, leaving remainHeight negative
			// so the next set also starts a new page.
			if(remainHeight > height)
			{
				//1Page内の余白
				if(remainHeight != m_CollectionPageHeight)
					remainHeight-= CollectionStartGap;
				
				remainHeight -= height;
			}
			else
			{
				++pageCount;
				m_CollectionSetPageIndices.Add(pageCount, new List<CollectionSet>());
				
				// The start gap is not subtracted for the first set on a page.
				remainHeight = m_CollectionPageHeight - height;
			}

			m_CollectionSetPageIndices[pageCount].Add(elem);
		}
	}

	private void MakeSingleCollectionPageIndex()
	{
		m_SortedCollection.Clear();

		foreach(var c in Model.gameData.dictCollection)
		{
			var coll = c.Value;

			//獲得していないコレクションのインデックスを足す
			bool exist = false;
			// A collection in any set is excluded; only collections whose set ids are all zero are
			// listed.
			for(int i = 0 ; i < coll.setId.Length ; ++i)
			{
				if(coll.setId[i] != 0)
				{
					exist = true;
					break;
				}
			}
			if(exist)
				continue;

			m_SortedCollection.Add(coll);
		}
	}
	#endregion

	#region Set Page
	private void SetCollectionSetPage(int page)
	{
		var setList = m_CollectionSetPageIndices[page];
		var setCount = setList.Count;

		for(int n = 0; n < setCount; ++n)
		{
			var setInfo = setList[n];

			// One cell per row of 5 IDs; the cell receives the start index i and reads from there.
			for(int i = 0 ; i < setInfo.collectionList.Count ; i += 5)
			{
				var cell = CreateCellObject ("CollectionSet_Cell", "CollectionUIController.InitCollectionSets()");
				if (cell == null)
				{
					Debug.Log("CollectionUIController - InitCollectionSets >> No Instances");
					break;
				}

				var item = cell.GetComponent<UICollectionSetCell>();

				item.transform.parent = m_Attach;
				item.transform.localScale = Vector3.one;
				item.transform.localPosition = Vector3.zero;
				// Names sort by set then row so the grid keeps order, e.g. "0001_0005".
				item.transform.name = string.Format ("{0:0000}_{1:0000}", n, i);

				cell.SetActive(true);
				item.SetCollectionSetInfo(setInfo, setInfo.collectionList, i);

				m_CurrentList.Add(item.gameObject);
			}

			// One padding child per set position, reused across pages by name and never despawned
			// by ClearPage, which separates consecutive sets in the grid.
			string name = string.Format ("{0:0000}_padding", n);
			var pad = m_Attach.FindChild(name);
			if (pad == null)
			{
				var padding = new GameObject(name);
				m_Attach.AttachChild(padding.transform, false);
			}

		}
	}

	private void SetSingleCollectionPage()
	{
		for(int i = 0 ; i < m_SortedCollection.Count ; i += 5)
		{
			var cell = CreateCellObject ("CollectionSet_Cell", "CollectionUIController.InitCollectionSets()");
			if (cell == null)
			{
				Debug.Log("CollectionUIController - InitCollectionSets >> No Instances");
				break;
			}

			var item = cell.GetComponent<UICollectionSetCell>();

			item.transform.parent = m_Attach;
			item.transform.localScale = Vector3.one;
			item.transform.localPosition = Vector3.zero;
			// Prefix 0000 keeps these cells sorted in index order.
			item.transform.name = string.Format ("0000_{0:0000}", i);

			cell.SetActive(true);
			item.SetCollectionSetInfo(null, m_SortedCollection, i);

			m_CurrentList.Add(item.gameObject);
		}
	}
	#endregion
}
