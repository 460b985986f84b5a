using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using WaterToss;
using static WaterToss.GameData;

/// <summary>
/// Pages costumes in rows of three, sorted by ModelID; a page holds as many 175-high rows as fit
/// strictly inside 600.
/// </summary>
public class UICostumePage : UIBasePage
{
	const int	CostumeHeight		= 175;
	const int	CostumePerPage		= 9;
	const int	CostumeImagePageHeight = 600;

	private Dictionary<int, List<Nana>> m_CostumePageIndices = new Dictionary<int, List<Nana>>();

	public UICostumePage()
		:base()
	{
		m_CollectionPageHeight = CostumeImagePageHeight;
	}

	public override void Init(UIGrid grid, UIEButtonForm prev, UIEButtonForm first, UIEButtonForm next, UIEButtonForm last, UILabel label)
	{
		base.Init(grid, prev, first, next, last, label);

		// Always at least 1, since the index is seeded with page 1 even when the table is empty.
		m_MaxPage = m_CostumePageIndices.Count;
	}

	protected override void MakePageIndices()
	{
		base.MakePageIndices();

		MakeCostumePageIndices();
	}

	protected override int GetCellHeight(int cnt)
	{
		return CostumeHeight;
	}

	protected override void SetPage(int page)
	{
		base.SetPage(page);

		ClearPage();

		SetCostumePage(page);

		RefreshGrid();
	}

	private void MakeCostumePageIndices()
	{
		List<Nana> sortedList = Model.gameData.dictPlant.Select(item=>item.Value).ToList();
		sortedList.Sort((x, y) => {return x.sorting - y.sorting;});

		int setCount = sortedList.Count;
		int pageCount = 1;

		int remainHeight = m_CollectionPageHeight;

		m_CostumePageIndices.Clear();
		m_CostumePageIndices.Add(pageCount, new List<Nana>());

		for (int n = 0; n < setCount; n += 3)
		{
			int height = GetCellHeight(1);


			// 600 gives 3 rows per page (600>175, 425>175, 250>175, 75 fails), i.e. 9 costumes,
			// matching CostumePerPage.
			if(remainHeight > height)
			{
				remainHeight -= height;
			}
			else
			{
				++pageCount;
				m_CostumePageIndices.Add(pageCount, new List<Nana>());

				remainHeight = m_CollectionPageHeight - height;
			}

			// The last row may hold only 1 or 2 costumes.
			int rowCount = Mathf.Min(3, setCount - n);
			foreach (var elem in sortedList.GetRange(n, rowCount))
			{
				m_CostumePageIndices[pageCount].Add(elem);
			}

		}
			
	}

	private void SetCostumePage(int page)
	{
		var costumeList = m_CostumePageIndices[page];
		var costumeCount = costumeList.Count;

		for(int n = 0; n < costumeCount; n += 3)
		{
			var cell = CreateCellObject ("NanaSet_Cell", "CollectionUIController.InitNanaCostumes()");
			if (cell == null)
			{
				Debug.Log("CollectionUIController - InitNanaCostumes >> No Instances");
				break;
			}

			var item = cell.GetComponent<UINanaSetCell>();
				
			item.transform.parent = m_Attach;
			item.transform.localScale = Vector3.one;
			item.transform.localPosition = Vector3.zero;
			item.transform.name = string.Format ("{0:0000}", n+1);

			cell.SetActive(true);

			// True for the final row of the page; the cell is told whether another row follows.
			bool isBottom = (costumeCount - 3) - n <= 0;
			// 1-based global number of the row's first costume, e.g. page 2, n 3 gives 9 + 4 = 13.
			int nanaBaseIndex = (page-1) * CostumePerPage + (n+1);

			item.SetNanaInfo(nanaBaseIndex, n, costumeList, !isBottom);

			m_CurrentList.Add(item.gameObject);
		}
	}

}
