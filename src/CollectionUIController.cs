using System;
using System.Collections.Generic;
using UnityEngine;
using WaterToss;

/// <summary>
/// The collection screen, with souvenir, costume and stamp tabs. The souvenir and costume tabs page
/// through shared navigation buttons; stamp cells are pooled and rebuilt on each opening.
/// </summary>
public class CollectionUIController : SlidingPanelUIController
{
	#region Injection & Members
	private const int NUM_STAMP_COLORS = 4;

	public class ArrangeActiveStateMessage : Melvezo.MessageBase
	{	
	}

	[Melvezo.Injection]
	private MapController			_mapController;
	
	[Melvezo.Injection]
	private BackgroundController	_backgroundController;

	[Melvezo.SceneInjection( "UIRoot", "CollectionUI_Panel" )]
	private UIPanel	m_panel;
	
	[Melvezo.SceneInjection( "UIRoot", "CollectionUI_Panel", "Window" )]
	private GameObject	m_window;

	[Melvezo.SceneInjection( "UIRoot", "CollectionUI_Panel", "Background_Sprite" )]
	private UISprite m_sprite_background;
		
	[Melvezo.SceneInjection( "UIRoot", "CollectionUI_Panel", "Toggle1_Collection" )]
	private UIToggle	m_toggle_collection;

	[Melvezo.SceneInjection( "UIRoot", "CollectionUI_Panel", "Toggle2_Nana" )]
	private UIToggle	m_toggle_nana;

	[Melvezo.SceneInjection( "UIRoot", "CollectionUI_Panel", "Toggle3_Stamp" )]
	private UIToggle	m_toggle_stamp;

	[Melvezo.SceneInjection( "UIRoot", "CollectionUI_Panel", "CollectionContents" )]
	private GameObject	m_collection;
		
	[Melvezo.SceneInjection( "UIRoot", "CollectionUI_Panel", "NanaContents" )]
	private GameObject	m_nana;

	[Melvezo.SceneInjection( "UIRoot", "CollectionUI_Panel", "StampContents" )]
	private GameObject	m_stamp;
	
	[Melvezo.SceneInjection( "UIRoot", "CollectionUI_Panel", "Stamp_Panel" )]
	private UIScrollView	m_stampView;

	[Melvezo.SceneInjection( "UIRoot", "CollectionUI_Panel", "Stamp_Grid" )]
	private UIGrid m_stampGrid;	
	
	[Melvezo.SceneInjection( "UIRoot", "CollectionUI_Panel", "Collection_Grid" )]
	private UIGrid	m_collectionSetGrid;

	[Melvezo.SceneInjection( "UIRoot", "CollectionUI_Panel", "Nana_Grid" )]
	private UIGrid m_costumeGrid;
	
	[Melvezo.SceneInjection( "UIRoot", "CollectionUI_Panel", "Rewind_Button" )]
	private UIEButtonForm	m_btn_nav_rewind;

	[Melvezo.SceneInjection( "UIRoot", "CollectionUI_Panel", "Left_Button" )]
	private UIEButtonForm	m_btn_nav_left;
	
	[Melvezo.SceneInjection( "UIRoot", "CollectionUI_Panel", "Right_Button" )]
	private UIEButtonForm	m_btn_nav_right;
	
	[Melvezo.SceneInjection( "UIRoot", "CollectionUI_Panel", "Forward_Button" )]
	private UIEButtonForm	m_btn_nav_forward;
	
	[Melvezo.SceneInjection( "UIRoot", "CollectionUI_Panel", "Page_Label" )]
	private UILabel	m_label_page;
	
	
	private UIObjectsInitializer m_objectsInitializer = new UIObjectsInitializer();	
	private UICollectionSetPage m_pageSouvenir = new UICollectionSetPage();
	private UICostumePage m_pageCostume = new UICostumePage();
		
	
	private List< UIStampCell > m_cells = new List< UIStampCell >();
	#endregion


	#region Private Funcs
	private GameObject CreateCellObject( string prefabPath, string logTag )
	{
		return Helper.SpawnPooledPrefabObject( "UI", prefabPath, logTag );
	}

	private void DestroyCellObject( GameObject obj )
	{
		Helper.DespawnPooledPrefabObject( "UI", obj );
	}
	#endregion
	
	#region SlidingPanelUIController
	public override void Update()
	{
		base.Update();
				
		if ( !m_objectsInitializer.Initialized ){
			m_objectsInitializer.UpdatePanel( m_panel.gameObject );
		}
		
		// The stamp scroll view is refreshed every frame once it has been marked ready at opening.
		if ( m_objectsInitializer.IsInitReady( m_stampView ) ){
			m_objectsInitializer.UpdateScrollView( m_stampView, m_stampGrid );
		}
	}
	
	public override void OnRegistered()
	{		
		base.OnRegistered();		
		InitSlidingPanel( "CollectionUI", m_window, m_sprite_background, true );
		
		m_pageSouvenir.Init( m_collectionSetGrid, m_btn_nav_rewind, m_btn_nav_left, m_btn_nav_right, m_btn_nav_forward, m_label_page );
		m_pageCostume.Init( m_costumeGrid, m_btn_nav_rewind, m_btn_nav_left, m_btn_nav_right, m_btn_nav_forward, m_label_page );
	}
	
	protected override void OnFinishPanelInnerTween()
	{
		base.OnFinishPanelInnerTween();
		
		// Deferred through a zero-delay dispatch, so the tabs are put back after the opening tween
		// has finished.
		Melvezo.GameSystem.ReserveDispatch( 0f, new ArrangeActiveStateMessage() );
	}
	
	protected override void OnFinishPanelOuterTween()
	{
		base.OnFinishPanelOuterTween();
	}
	
	protected override bool ClosePanel()
	{
		// The panel stays open while the detail screen is up, so the exit button only closes the
		// detail screen on top.
		if ( UIELayerManager.GetVisible( "CollectionInfoUI" ) ){
			return false;
		}
		
		return base.ClosePanel();
	}
	#endregion
	
	#region Handlers
	
	[Melvezo.Handler( "CollectionUI" )]
	private void Handler_CollectionUIController_Layer_Enabled( UIELayerManager.Showed message )	
	{		
		if ( message.Visible )
		{
			BeginPanelInnerTween( true, true );				
			
			// Each opening starts on the first tab.
			m_toggle_collection.value = true;
			
			// Each tab is moved 10000 units to the side and turned on, so its cells can lay out
			// while active without being seen; OnArrangeActiveState moves them back and hides the
			// tabs not selected.
			m_collection.transform.localPosition = new Vector3( m_collection.transform.localPosition.x + 10000.0f, m_collection.transform.localPosition.y, m_collection.transform.localPosition.z );
			m_collection.SetActive( true );

			m_nana.transform.localPosition = new Vector3( m_nana.transform.localPosition.x + 10000.0f, m_nana.transform.localPosition.y, m_nana.transform.localPosition.z );
			m_nana.SetActive( true );

			m_stamp.transform.localPosition = new Vector3( m_stamp.transform.localPosition.x + 10000.0f, m_stamp.transform.localPosition.y, m_stamp.transform.localPosition.z );
			m_stamp.SetActive( true );
						
			PrepareCollectionSets();
			PrepareNanaCostumes();
			PrepareStamps();
			
			m_stampView.GetComponent< UIPanel >().Refresh();
			m_objectsInitializer.UpdateScrollView( m_stampView, m_stampGrid );			
			m_objectsInitializer.InitReady( m_stampView );
			
			// Turning the panel off and on again makes it rebuild with the cells that were just
			// created.
			m_panel.gameObject.SetActive( false );
			m_panel.gameObject.SetActive( true );
		}
		else{
			RemoveAllCells();			
			// Closing returns every stamp cell to the pool and drops the cached costume textures,
			// so opening again builds everything from scratch.
			_backgroundController.RemoveCachedCostumes( "CollectionUI" );
		}
	}
	
	[Melvezo.Handler( "CollectionUI_Panel/Exit_Button" )]
	private void Handler_CollectionUI_Panel_ExitButton( UIEEventDispatcher.Clicked message )
	{
		ClosePanel();
	}

	#region Toggle
	[Melvezo.Handler( "CollectionUI_Panel/Toggle1_Collection" )]
	private void Handler_CollectionUI_Panel_Toggle1_Collection( UIEEventDispatcher.StateChanged message )
	{		
		if ( message.Value )
		{
			m_pageSouvenir.ShowCurrentPage();
		}		
	}

	[Melvezo.Handler( "CollectionUI_Panel/Toggle2_Nana" )]
	private void Handler_CollectionUI_Panel_Toggle2_Nana( UIEEventDispatcher.StateChanged message )
	{
		if ( message.Value )
		{
			m_pageCostume.ShowCurrentPage();
		}
	}
	
	[Melvezo.Handler( "CollectionUI_Panel/Toggle3_Stamp" )]
	private void Handler_CollectionUI_Panel_Toggle3_Stamp( UIEEventDispatcher.StateChanged message )
	{
		if ( message.Value )
		{		
			m_objectsInitializer.UpdateScrollView( m_stampView, m_stampGrid );
		}		
	}
	#endregion

	// Collection
	#region CollectionSet
	[Melvezo.Handler( "CollectionUI_Panel/Collection" )]
	private void Handler_CollectionUI_Panel_Collection_Clicked( UIEEventDispatcher.Clicked message )
	{
		UIEEventDispatcher uiEDispatcher = message.Second as UIEEventDispatcher;
		
		// Only clicks from a collection cell open the detail screen; other senders are ignored.
		UICollectionCell uiCell = uiEDispatcher.GetComponent< UICollectionCell >();
		if ( null == uiCell )
			return;

		CollectionInfoUIController.RequestCollectionInfoUI msg = new CollectionInfoUIController.RequestCollectionInfoUI();
		
		msg.collectionType = CollectionInfoUIController.CollectionType.Souvenir;
		msg.collection = uiCell.col;
		
		Melvezo.GameSystem.Dispatch( msg );		
	}
	
	[Melvezo.Handler( "CollectionUI_Panel/Rewind_Button" )]
	private void Handler_CollectionUI_Panel_CollectionSet_Rewind_Button( UIEEventDispatcher.Clicked message )
	{
		// The navigation buttons are shared by both paged tabs; if the souvenir tab is inactive,
		// they page the costume list, even when the stamp tab is showing.
		if ( m_collection.activeSelf ){
			m_pageSouvenir.Rewind();
		}
		else{
			m_pageCostume.Rewind();	
		}
	}

	[Melvezo.Handler( "CollectionUI_Panel/Left_Button" )]
	private void Handler_CollectionUI_Panel_CollectionSet_Left_Button( UIEEventDispatcher.Clicked message )
	{
		if ( m_collection.activeSelf ){
			m_pageSouvenir.Left();
		}
		else{
			m_pageCostume.Left();
		}
	}

	[Melvezo.Handler( "CollectionUI_Panel/Right_Button" )]
	private void Handler_CollectionUI_Panel_CollectionSet_Right_Button( UIEEventDispatcher.Clicked message )
	{
		if ( m_collection.activeSelf ){
			m_pageSouvenir.Right();
		}
		else{
			m_pageCostume.Right();
		}
	}

	[Melvezo.Handler( "CollectionUI_Panel/Forward_Button" )]
	private void Handler_CollectionUI_Panel_CollectionSet_Forward_Button( UIEEventDispatcher.Clicked message )
	{
		if ( m_collection.activeSelf ){
			m_pageSouvenir.Forward();
		}
		else{
			m_pageCostume.Forward();
		}
	}
	#endregion
	
	
	// Nana
	[Melvezo.Handler( "CollectionUI_Panel/Nana" )]
	private void Handler_CollectionUI_Panel_Nana_Clicked( UIEEventDispatcher.Clicked message )
	{
		UIEEventDispatcher uiEDispatcher = message.Second as UIEEventDispatcher;
		
		UINanaCell uiCell = uiEDispatcher.GetComponent< UINanaCell >();
		if ( null == uiCell )
			return;

		CollectionInfoUIController.RequestCollectionInfoUI msg = new CollectionInfoUIController.RequestCollectionInfoUI();
		
		msg.collectionType = CollectionInfoUIController.CollectionType.Costume;
		msg.nana = uiCell.nana;
		
		Melvezo.GameSystem.Dispatch( msg );		
	}
	// End of Nana
	#endregion

	#region Implements
	private void PrepareStamps()
	{
		Transform stampInstanceParent = m_stampGrid.transform;	
		List< WaterToss.GameData.City > infos = Model.gameData.cityList;
		
		int saved = UnityEngine.Random.seed;		
		int pos = 0;
		int prevRandom = -1;
		
		// Walks the areas from last to first, so the stamp for index 0 is placed last; pos counts
		// only the stamps that are shown, starting at 1.
		for ( int i=(infos.Count-1); 0<=i; --i )
		{
			WaterToss.GameData.City info = infos[ i ];
			
			//	has visited: major cities before the current stage
			if ( !info.isMajorCity || Model.gameInfo.currentStage <= info.stage )
				continue;
			
			++pos;
			
			GameObject obj = CreateCellObject( "Stamp_Cell", "CollectionUIController.InitStamps()" );
			if ( null == obj ){
				Debug.Log( "CollectionUIController - InitStamps >> No Instances" );
				break;
			}		
			
			UIStampCell child = obj.GetComponent< UIStampCell >();
						
			child.transform.parent = stampInstanceParent;
			child.transform.localScale = Vector3.one;
			child.transform.localPosition = Vector3.zero;
			// The zero-padded name such as "0007" keeps the cells in creation order when they are
			// sorted by name.
			child.transform.name = string.Format( "{0:0000}", pos );			
			
			// Only the area at index 0 is passed with the last argument false.
			bool sticky = i == 0;
			obj.SetActive( true );
			
			// Seeds the global random generator from the list index alone, so a given area always
			// gets the same stamp colour each time the screen opens. Example: i = 0 gives hash 0.
			int hash = i.GetHashCode();
			hash += (hash>>6);
			hash ^= (hash<<4);
			hash ^= (i>>7);
				
			UnityEngine.Random.seed = hash;				
				
			// When two shown stamps in a row draw the same colour, the next one in the cycle is
			// used instead, so neighbours never match. Example: previous 3 and a new draw of 3
			// gives (3+1)%4 = 0.
			int newRandom = UnityEngine.Random.Range( 0, NUM_STAMP_COLORS );
			if ( prevRandom == newRandom ){
				prevRandom = (newRandom+1)%NUM_STAMP_COLORS;				
			}
			else{
				prevRandom = newRandom;
			}			
						
			child.SetStampInfo( pos, info, prevRandom, !sticky );

			m_cells.Add( child );							
		}
		
		// Puts back the seed saved before the loop, so other code's random sequence is not left
		// fixed to the last stamp's seed.
		UnityEngine.Random.seed = saved;		
		
		m_objectsInitializer.UpdateScrollView( m_stampView, m_stampGrid );
	}
	
	private void PrepareCollectionSets()
	{
		m_pageSouvenir.ShowCurrentPage();
	}

	private void PrepareNanaCostumes()
	{
	}
	
	private void RemoveAllCells()
	{
		for ( int i=0; i<m_cells.Count; ++i ){
			DestroyCellObject( m_cells[ i ].gameObject );
		}
		
		m_cells.Clear();	
	}
		
	[Melvezo.Handler]
	public void OnArrangeActiveState( ArrangeActiveStateMessage message ){
		m_collection.SetActive( m_toggle_collection.value );
		// Undoes the +10000 offset from opening. Each shift must run exactly once per opening, or
		// the tab stays off to the side.
		m_collection.transform.localPosition = new Vector3( m_collection.transform.localPosition.x - 10000.0f, m_collection.transform.localPosition.y, m_collection.transform.localPosition.z );
		
		m_nana.SetActive( m_toggle_nana.value );
		m_nana.transform.localPosition = new Vector3( m_nana.transform.localPosition.x - 10000.0f, m_nana.transform.localPosition.y, m_nana.transform.localPosition.z );
		
		m_stamp.SetActive( m_toggle_stamp.value );
		m_stamp.transform.localPosition = new Vector3( m_stamp.transform.localPosition.x - 10000.0f, m_stamp.transform.localPosition.y, m_stamp.transform.localPosition.z );
	}

	#endregion
}
