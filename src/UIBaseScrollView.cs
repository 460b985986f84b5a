using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Recycles a fixed set of view cells over a longer item list: items outside the visible band are
/// parked on empty placeholder objects and swap cells with visible items as the view scrolls.
/// </summary>
public abstract class UIBaseScrollView
{
	public class BaseScrollItem{
		public string Name; // name of each item supposed to be unique. 
		public GameObject Cell;
		public WaterToss.UIBaseCustomCell CellCustomComponent; // used to dynamically allocate.
	};

	protected UIScrollView m_ScrollView;
	protected UIPanel m_Panel;
	protected Transform m_ContentTransform;
	protected UIGrid m_Grid;
	protected UIWidget m_Root;

	protected int m_MaxCellCount = 12;
	protected int m_TopCellIndex = 0;

	private float m_PosY;
	private float m_RootOffset;

	//NOTICE: an instance of item should be stored to corresponding cell in view when refreshed.
	//		  when scroll event comes, items are re-ordered so as to make manageable between cell size and item size.
	//		  this will refresh item belonging order from top index item.
	//		  item index is basically recognized by cell object's name.
	private List<BaseScrollItem> m_Items = new List<BaseScrollItem>();
	public List<BaseScrollItem> Items{
		get{
			return m_Items;
		}
	}
	private List<GameObject> m_BaseList = new List<GameObject>();
	private List<GameObject> m_CellList = new List<GameObject>();

	protected UIBaseScrollView()
	{

	}

	/// <summary>
	/// Raises the init event. this will make linkage of scroll view with UIs.
	/// </summary>
	/// <param name="scrollView">Scroll view.</param>
	/// <param name="panel">Panel.</param>
	/// <param name="grid">Grid.</param>
	/// <param name="root">Root.</param>
	public virtual void Init(UIScrollView scrollView, UIPanel panel, UIGrid grid, UIWidget root)
	{
		m_ScrollView = scrollView;
		m_Panel = panel;
		m_ContentTransform = scrollView.transform;
		m_Grid = grid;
		m_Root = root;

		// Enough real cells to cover the clip height, plus 4 spare rows so edges stay filled while
		// scrolling.
		m_MaxCellCount = Mathf.CeilToInt(m_Panel.baseClipRegion.w / m_Grid.cellHeight) + 4;

		// Half the parent's local Y, negated; RepositionScrollItems adds it into the row position
		// test.
		m_RootOffset = - (root.transform.parent.transform.localPosition.y /2);
	}

	/// <summary>
	/// Releases all resources those are attached to a scroll view.
	/// </summary>
	public virtual void Clear()
	{
		for(int i = 0; i < m_CellList.Count; i++)
		{
			Object.Destroy(m_CellList[i]);
		}
		
		for(int i = 0; i < m_BaseList.Count; i++)
		{
			Object.Destroy(m_BaseList[i]);
		}
		
		m_CellList.Clear();
		m_BaseList.Clear();
		m_Items.Clear();
	}

	// make scroll view - initial set after data exported.
	public void RefreshScrollView()
	{
		PrepareCells();

		int emptyIndex = 0;
		int viewCellIndex = 0;

		//NOTICE: this routine will allocate item to view cell.
		for(int i = 0; i < m_Items.Count; i++)
		{
			BaseScrollItem item = m_Items[i];
			// The first m_MaxCellCount-1 items and the very last item get real cells; everything
			// else gets a placeholder. This uses m_MaxCellCount real cells only when there are
			// more items than cells.
			if(i < m_MaxCellCount - 1 || i == (m_Items.Count - 1))
			{
				AllocateCell(item, m_CellList[viewCellIndex++]);
			}
			else
			{
				AllocateCell(item, m_BaseList[emptyIndex++]);
			}

			ConfigureCell(item);

			// allocate item to each grid cell in view.
			GameObject cell = item.Cell;
			cell.SetActive(true);
			Transform trans = cell.transform;
			// Placeholders and reused cells are reparented and reset only once.
			if(trans.parent != m_Grid.transform)
			{
				trans.parent = m_Grid.transform;
				trans.localScale = Vector3.one;
				trans.localPosition = Vector3.zero;
			}
		}

		// set up scroll view at right.
		m_Panel.Refresh();
		m_Panel.SetDirty();

		// Matches the layout above, where visible real cells begin at item 1 for repositioning
		// purposes.
		m_TopCellIndex = 1;
	}

	public bool Scrolled()
	{
		//NOTICE: Vector3 == operator approximates.
		if(m_PosY != m_ContentTransform.localPosition.y || m_ScrollView.currentMomentum != Vector3.zero)
			return true;

		return false;
	}

	public void UpdateScroll()
	{
		bool scrolled = Scrolled();
		m_PosY = m_ContentTransform.localPosition.y;

		if(scrolled)
			RepositionScrollItems();
	}

	public void RepositionScrollItems()
	{
		// When every item already has a real cell, there is nothing to swap.
		if(m_Items.Count <= m_MaxCellCount)
			return;
		
		float halfGap = m_Grid.cellHeight * 0.5f;
		float rootPos = m_Root.height * 0.5f + m_Grid.cellHeight;

		int refIndex = 1;
		for(int i = 1; i < m_Items.Count - 1; i++)
		{
			float addY = m_RootOffset + m_PosY - (m_Grid.cellHeight * i);
			float upper = addY + halfGap;
			float lower = addY - halfGap;

			if(lower <= rootPos && rootPos <= upper)
			{
				refIndex = i;
				break;
			}
		}

		// for fit the bottom position.
		refIndex = Mathf.Min(refIndex, m_Items.Count - (m_MaxCellCount-1));

		if(m_TopCellIndex == refIndex)
			return;

		// Getting Index range of visible Cells.
		int	start = 0;
		int	end = 1;
		int	bottomStart = 1;

		if(m_TopCellIndex <= refIndex)
		{
			// Scrolling down: up to m_MaxCellCount-2 items leaving the top hand their cells to
			// items entering at the bottom. A bigger jump is capped so only that many swaps
			// happen.
			start = Mathf.Min(refIndex - m_TopCellIndex , m_MaxCellCount - 2); // sibling count in top screen.
			end = m_TopCellIndex;
			bottomStart = refIndex + (m_MaxCellCount - 2) - start;
		}
		else
		{
			start = Mathf.Min(m_TopCellIndex - refIndex , m_MaxCellCount - 2); // sibling count in bottom screen.
			end = m_TopCellIndex + (m_MaxCellCount - 2) - start;
			bottomStart = refIndex;
		}

		// update view alloc index.
		for(int i = 0; i < start; i++)
		{
			// Swap cells: the incoming item takes the real cell and is reconfigured; the outgoing
			// item gets the placeholder.
			var pos = m_Items[end + i];
			var under = m_Items[bottomStart + i];

			var tmp = under.Cell;
			AllocateCell(under, pos.Cell);
			AllocateCell(pos, tmp);
			ConfigureCell(under);
		}

		m_TopCellIndex = refIndex;

		m_Grid.repositionNow = true;

		m_Panel.Refresh();
		m_Panel.SetDirty();
	}

	protected void AllocateCell(BaseScrollItem item, GameObject cell)
	{
		item.Cell = cell;
		item.Cell.name = item.Name;

		item.CellCustomComponent = cell.GetComponent<WaterToss.UIBaseCustomCell>();
	}

	protected void PrepareCells()
	{
		// Items are reused, but re-linked and re-sorted on every refresh, so the data order can
		// change between refreshes.
		int itemCount = GetItemCount();
		int cellCount = Mathf.Min(itemCount, m_MaxCellCount);

		PrepareCell(cellCount);
		PrepareEmptyCell(itemCount - cellCount);
		PrepareScrollItem(itemCount);
	}

	protected void PrepareCell(int cellCount)
	{
		if(m_CellList.Count > cellCount)
		{
			for(int i = m_CellList.Count - 1; i >= cellCount; --i)
			{
				Object.Destroy(m_CellList[i]);
				m_CellList.RemoveAt(i);
			}
		}
		else
		{
			for (int i = m_CellList.Count; i < cellCount; ++i)
			{
				var newCell = InstantiateCell();
				m_CellList.Add(newCell);
			}
		}
	}

	protected void PrepareEmptyCell(int count)
	{
		if(m_BaseList.Count > count)
		{
			for(int i = m_BaseList.Count - 1; i >= count; --i)
			{
				Object.Destroy(m_BaseList[i]);
				m_BaseList.RemoveAt(i);
			}
		}
		else
		{
			for (int i = m_BaseList.Count; i < count; ++i)
			{
				var newCell = new GameObject();
				m_BaseList.Add(newCell);
			}
		}
	}

	protected void PrepareScrollItem(int count)
	{
		// if m_Items are pre-allocated then just reset source data.
		if(m_Items.Count > count)
		{
			for(int i = m_Items.Count - 1; i >= count; --i)
			{
				m_Items.RemoveAt(i);
			}
		}
		else
		{
			for (int i = m_Items.Count; i < count; ++i)
			{
				var newInst = InstantiateScrollItem();
				m_Items.Add(newInst);
			}
		}

		LinkScrollItems();
		m_Items.Sort(SortComparer());

		for(int i = 0; i < m_Items.Count; i++)
			m_Items[i].Name = string.Format( "{0:0000}", i);
	}

	// scroll item instantiate 
	protected abstract GameObject InstantiateCell();

	// instantiate target scroll item for each scroll view.
	// this will create emptied instance of BaseScrollItem.
	protected abstract BaseScrollItem InstantiateScrollItem();

	// this function does actual connection between data and item.
	protected abstract void LinkScrollItems();

	// will dispatch comparer on Dictionary Data.
	protected abstract IComparer<BaseScrollItem> SortComparer();

	// configure cell got data from scroll item.
	protected abstract void ConfigureCell(BaseScrollItem item);

	// get count of item from a source data.
	protected abstract int GetItemCount();

}
