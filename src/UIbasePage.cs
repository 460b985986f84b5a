using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base for paged grids: subclasses build their page index in MakePageIndices during Init and set
/// m_MaxPage after base.Init returns, since base.Init resets it to 1.
/// </summary>
public class UIBasePage
{
	private UIGrid m_Grid;
	private UIEButtonForm m_PreBtn;
	private UIEButtonForm m_FirstBtn;
	private UIEButtonForm m_NextBtn;
	private UIEButtonForm m_LastBtn;
	private UILabel m_PageLabel;

	protected Transform m_Attach;
	protected int m_CollectionPageHeight = 100;

	protected int m_CurrentPage = 1;
	protected int m_MaxPage = 1;

	protected List<GameObject> m_CurrentList = new List<GameObject>();

	public UIBasePage()
	{
	}

	public virtual void Init(UIGrid grid, UIEButtonForm prev, UIEButtonForm first, UIEButtonForm next, UIEButtonForm last, UILabel label)
	{
		m_Grid = grid;
		m_PreBtn = prev;
		m_FirstBtn = first;
		m_NextBtn = next;
		m_LastBtn = last;
		m_PageLabel = label;
		m_Attach = grid.transform;

		// Runs before the page counters are reset, so subclasses must not rely on m_CurrentPage or
		// m_MaxPage while building indices.
		MakePageIndices();

		m_CurrentPage = 1;
		m_MaxPage = 1;
	}

	protected virtual void SetPage(int page)
	{
		m_CurrentPage = page;
		UpdateUIState(page);
	}
		
	public void ShowCurrentPage()
	{
		SetPage(m_CurrentPage);
	}

	public void Rewind()
	{
		// Skips the rebuild when already on the first page.
		if(m_CurrentPage == 1)
			return;

		SetPage(1);
	}

	public void Left()
	{
		if(m_CurrentPage == 1)
			return;

		// Pages are 1-based; the guard above keeps this from going below 1.
		m_CurrentPage--;

		SetPage(m_CurrentPage);
	}

	public void Right()
	{
		// Uses equality rather than >=, so m_MaxPage must be at least 1 and m_CurrentPage must
		// never exceed it.
		if(m_CurrentPage == m_MaxPage)
			return;

		m_CurrentPage++;

		SetPage(m_CurrentPage);
	}

	public void Forward()
	{
		if (m_CurrentPage == m_MaxPage)
			return;

		SetPage(m_MaxPage);
	}

	protected virtual void MakePageIndices()
	{

	}

	protected virtual int GetCellHeight(int cellCount)
	{
		return 0;
	}

	protected GameObject CreateCellObject(string name, string extra)
	{
		return Helper.SpawnPooledPrefabObject("UI", name, extra);
	}

	protected void DestroyCellObject(GameObject go)
	{
		Helper.DespawnPooledPrefabObject("UI", go);
	}

	protected void UpdateUIState(int page)
	{
		// With a single page both flags are false, so all four navigation buttons are disabled.
		bool firstPrev = !(page == 1);
		bool lastPrev = page != m_MaxPage;

		m_PreBtn.enabled = firstPrev;
		m_FirstBtn.enabled = firstPrev;
		m_NextBtn.enabled = lastPrev;
		m_LastBtn.enabled = lastPrev;

		m_PageLabel.text = string.Format("{0}/{1}", page, m_MaxPage);
	}

	/// <summary>
	/// Toggling the grid off and on before the reposition forces NGUI to pick up the cells spawned
	/// this frame.
	/// </summary>
	protected void RefreshGrid()
	{
		m_Grid.gameObject.SetActive(false);
		m_Grid.gameObject.SetActive(true);
		m_Grid.repositionNow = true;
	}

	protected void ClearPage()
	{
		foreach(var g in m_CurrentList)
		{
			DestroyCellObject(g.gameObject);
		}

		m_CurrentList.Clear();
	}

	protected void InitCellObject(GameObject g, Transform trans)
	{
		g.transform.parent = trans;
		g.transform.localScale = Vector3.one;
		g.transform.localPosition = Vector3.zero;
	}

}
