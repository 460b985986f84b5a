using System.Text;
using UnityEngine;
using WaterToss;
using static WaterToss.GameData;
using static WaterToss.GameInfo;

/// <summary>
/// The detail screen for one souvenir or costume, shown over the collection list. It is filled from
/// the last RequestCollectionInfoUI message each time its layer is shown.
/// </summary>
public class CollectionInfoUIController : SlidingPanelUIController
{	
	#region Injection & Members
	
	public enum CollectionType
	{
		Stamp,
		Souvenir,
		Costume,
	}
	
	public class RequestCollectionInfoUI : Melvezo.MessageBase
	{
		public CollectionInfoUIController.CollectionType collectionType;
		public Nana nana;
		public WaterToss.GameData.Collection collection;
	}
	
	public class CostumeSelectionChanged : Melvezo.MessageBase
	{
		
	}
	
	private static readonly Color COLLECTION_NOT_CLEAR_COLOR = Melvezo.ColorEx.FromInt( 0, 0, 0, 200 );
	private static readonly Color COLLECTION_NOT_GOT_COLOR = Melvezo.ColorEx.FromInt( 255, 255, 255, 127 );
	private static readonly Color COLLECTION_GOT_COLOR = Color.white;
	private static readonly Color NANA_SELECTED_COLOR = Melvezo.ColorEx.FromInt( 255, 255, 255, 127 );
	private static readonly Color NANA_NOT_SELECTED_COLOR = Color.white;
	private static readonly Color LABEL_COLOR_NORMAL = Melvezo.ColorEx.FromInt( 47, 65, 74 );
	private static readonly Color LABEL_COLOR_HOVER = Color.black;

	[Melvezo.Injection]
	private BackgroundController _backgroundController;

	[Melvezo.SceneInjection( "NanaRoot" )]
	private NanaController _nanaController;	
	
	[Melvezo.SceneInjection( "UIRoot", "CollectionInfoUI_Panel" )]
	private UIPanel		m_panel;
	
	[Melvezo.SceneInjection( "UIRoot", "CollectionInfoUI_Panel", "Window" )]
	private GameObject	m_window;	
	
	[Melvezo.SceneInjection( "UIRoot", "CollectionInfoUI_Panel", "Window", "Title_Label" )]
	private UILabel		m_label_title;

	[Melvezo.SceneInjection( "UIRoot", "CollectionInfoUI_Panel", "Background_Sprite" )]
	private UISprite	m_sprite_background;
	
	[Melvezo.SceneInjection( "UIRoot", "CollectionInfoUI_Panel", "Collection" )]
	private GameObject	m_collectionSet;
	
	[Melvezo.SceneInjection( "UIRoot", "CollectionInfoUI_Panel", "Nana" )]
	private GameObject	m_nana;
	
	// CollectionSet
	
	[Melvezo.SceneInjection( "UIRoot", "CollectionInfoUI_Panel", "Collection", "Collection_Sprite" )]
	private UISprite	m_sprite_collection;
	
	[Melvezo.SceneInjection( "UIRoot", "CollectionInfoUI_Panel", "Collection", "Collection_Name_Label" )]
	private UILabel		m_label_collection_name;
	
	[Melvezo.SceneInjection( "UIRoot", "CollectionInfoUI_Panel", "Collection", "Collection_Count_Label" )]
	private UILabel		m_label_collection_count;

	[Melvezo.SceneInjection( "UIRoot", "CollectionInfoUI_Panel", "Collection", "Collection_Close_Label" )]
	private UILabel		m_label_collection_okay;	
	
	// Nana

	[Melvezo.SceneInjection( "UIRoot", "CollectionInfoUI_Panel", "Nana", "Nana_Costume_Button" )]
	private UIEButtonForm	m_btn_nana_costume;
	
	[Melvezo.SceneInjection( "UIRoot", "CollectionInfoUI_Panel", "Nana", "Nana_Name_Label" )]
	private UILabel			m_label_nana_name;
	
	[Melvezo.SceneInjection( "UIRoot", "CollectionInfoUI_Panel", "Nana", "Nana_Costume_Label" )]
	private UILabel			m_label_nana_costume;

	[Melvezo.SceneInjection( "UIRoot", "CollectionInfoUI_Panel", "Nana", "Nana_Ok_Label" )]
	private UILabel			m_label_nana_okay;

	[Melvezo.SceneInjection( "UIRoot", "CollectionInfoUI_Panel", "Nana", "Nana_Texture" )]
	private UITexture		m_tex_nana_image;
	
	[Melvezo.SceneInjection( "UIRoot", "CollectionInfoUI_Panel", "Nana", "Nana_RotateSlider" )]
	private UISlider		m_slider_nana_rotation;	

	[Melvezo.SceneInjection( "UIRoot", "CollectionInfoUI_Panel", "Nana", "Nana_Buff_Label" )]
	private UILabel		m_label_nana_buff;


	private CollectionInfoUIController.CollectionType m_collectionType;
	private Nana			m_nana_data;
	private WaterToss.GameData.Collection			m_set_data;

	private Vector3			m_saved_nana_position;
	private UISprite 		m_sprite_nana_premium = null;
	#endregion


	#region SlidingPanelUIController
	public override void Update()
	{
	}
	
	public override void OnRegistered()
	{		
		base.OnRegistered();		
		InitSlidingPanel( "CollectionInfoUI", m_window, m_sprite_background, true );		
	}
	#endregion


	#region Handlers
	[Melvezo.Handler]
	void Handler_OpenCollectionInfoUI( CollectionInfoUIController.RequestCollectionInfoUI message )
	{
		m_collectionType = message.collectionType;
		m_nana_data = message.nana;					
		m_set_data = message.collection;
		
		UIELayerManager.SetVisible( "CollectionInfoUI", true );
	}


	[Melvezo.Handler( "CollectionInfoUI" )]
	public void Handler_UIELayerManager_Enabled( UIELayerManager.Showed message )
	{
		if ( message.Visible )
		{					
			InitCollectionInfo();
			BeginPanelInnerTween( true, true );
		}
		else{
			
			// On hide, the preview texture is released from the cache, and the pooled premium
			// effect is returned to its pool. Since the field is then null, the next InitCostume
			// spawns a new one.
			if ( null != m_nana_data )
			{
				m_tex_nana_image.mainTexture = null;
				_backgroundController.RemoveCachedCostume( m_nana_data.resourceName, "CollectionUI" );		
				
				if ( null != m_sprite_nana_premium )
				{
					Helper.DespawnPooledPrefabObject( "UI", m_sprite_nana_premium.gameObject );
					m_sprite_nana_premium = null;
				}					
			}			
		}
	}
		

	[Melvezo.Handler( "CollectionInfoUI_Panel/Exit_Button" )]
	private void Handler_CollectionInfoUI_Panel_ExitButton( UIEEventDispatcher.Clicked message )
	{
		MasterAudio.PlaySound( "Popup_Closed" );
		BeginPanelOuterTween( true );		
	}

	#region CollectionSet
	
	[Melvezo.Handler( "CollectionInfoUI_Panel/Collection_Close_Button" )]
	private void Handler_CollectionInfoUI_Panel_CollectionCloseButton_Pressed( UIEEventDispatcher.Pressed message )
	{
		UpdateLabelColor( m_label_collection_okay, message.Enabled );
	}

	[Melvezo.Handler( "CollectionInfoUI_Panel/Collection_Close_Button" )]
	private void Handler_CollectionInfoUI_Panel_CollectionCloseButton( UIEEventDispatcher.Clicked message )
	{
		MasterAudio.PlaySound( "ButtonPressed" );
		BeginPanelOuterTween( true );		
	}
	#endregion
	

	#region Nana
	[Melvezo.Handler( "CollectionInfoUI_Panel/Nana_Ok_Button" )]
	private void Handler_CollectionInfoUI_Panel_NanaOkButton_Pressed( UIEEventDispatcher.Pressed message )
	{
		UpdateLabelColor( m_label_nana_okay, message.Enabled );
	}

	[Melvezo.Handler( "CollectionInfoUI_Panel/Nana_Ok_Button" )]
	private void Handler_CollectionInfoUI_Panel_NanaOkButton( UIEEventDispatcher.Clicked message )
	{
		MasterAudio.PlaySound( "ButtonPressed" );
		BeginPanelOuterTween( true );
	}
	

	[Melvezo.Handler( "CollectionInfoUI_Panel/Nana_Costume_Button" )]
	private void Handler_CollectionInfoUI_Panel_NanaCostumeButton( UIEEventDispatcher.Clicked message )
	{
		MasterAudio.PlaySound( "ButtonPressed" );

		if ( null == m_nana_data )
			return;

		// Pressing the button while this costume is worn sets selectedCostume back to 0; otherwise
		// this costume is worn. The label is then updated, and other listeners are told the costume
		// changed.
		if ( m_nana_data.id == Model.optionInfo.selectedCostume )
		{
			Model.optionInfo.selectedCostume = 0;
		}
		else{
			Model.optionInfo.selectedCostume = m_nana_data.id;
		}
		
		UpdateCostumeButton();	
		
		Melvezo.GameSystem.Dispatch( new CostumeSelectionChanged(), null );		
		// The choice is kept in the saved options.
		Melvezo.GameSystem.Dispatch( new StorageController.RequestSave() );
	}	
	
	
	[Melvezo.Handler( "CollectionInfoUI_Panel/Nana_RotateSlider" )]
	private void Handler_CollectionInfoUI_Panel_NanaRotateSlider( UIEEventDispatcher.SliderChanged message )
	{
		// Maps the slider's 0..1 to an angle that falls as the value rises: 0.5 gives 180, 0 gives
		// 360, 1 gives 0, so the centred slider shows the default facing.
		float t = 180.0f + 360.0f * -(message.Value - 0.5f);		
		_nanaController.SetAngle( t );
	}	
	#endregion

	#endregion
	

	#region Etc
	public static void FillCollectionDesc( CollectionType c, int idx, GameObject obj )
	{
		if ( null == obj )
			return;
		
		// Stamp has no case here, so nothing is filled for it.
		switch ( c )
		{
		case CollectionType.Souvenir:
			FillSouvenirDesc( idx, obj );
			break;
		
		case CollectionType.Costume:
			FillCostumeDesc( idx, obj );
			break;
		}			
	}
	#endregion
	

	#region Implements
	private void InitCollectionInfo()
	{
		switch ( m_collectionType )
		{
		case CollectionType.Souvenir:
			InitSouvenir();
			break;
		
		case CollectionType.Costume:
			InitCostume();
			break;
		}
	}

	private void InitSouvenir()
	{
		m_slider_nana_rotation.gameObject.SetActive( false );		
		
		m_collectionSet.SetActive( true );
		m_nana.SetActive( false );

		m_sprite_collection.spriteName = m_set_data.spriteName;
		CollectionInfo info;
		if ( Model.gameInfo.collections.TryGetValue( m_set_data.id, out info ) ){
			m_sprite_collection.color = COLLECTION_GOT_COLOR;
			m_label_collection_name.text = m_set_data.name;
			// The count label appears only for duplicates; a single copy shows no "x1".
			if ( 1 < info.Count )
			{
				m_label_collection_count.text = string.Format( "x{0}", info.Count );
				m_label_collection_count.gameObject.SetActive( true );
			}
			else{
				m_label_collection_count.gameObject.SetActive( false );
			}
		}
		else{
			// A souvenir not yet collected looks faded once the player is past its last drop stage,
			// and dark otherwise, along with the "???" name.
			if ( m_set_data.dropEnd < Model.gameInfo.currentStage ){
				m_sprite_collection.color = COLLECTION_NOT_GOT_COLOR;
			}
			else{
				m_sprite_collection.color = COLLECTION_NOT_CLEAR_COLOR;
			}
			
			m_label_collection_name.text = "???";
			m_label_collection_count.gameObject.SetActive( false );
		}		
		
		m_label_title.text = Model.strings.Format( 3159033636u, m_set_data.id );
		// The label is cleared here; for costumes FillCostumeDesc fills it only when the costume
		// has an effect.
		m_label_nana_buff.text = string.Empty;
		
		FillCollectionDesc( m_collectionType, m_set_data.id, m_collectionSet );
	}

	private void InitCostume()
	{
		m_collectionSet.SetActive( false );				
		m_nana.SetActive( true );
				
		if ( null == m_nana_data )
		{
			m_tex_nana_image.gameObject.SetActive( false );
			return;			
		}

		// Update Nana Image
		Texture nanaImage = _backgroundController.GetCostumeTexture( m_nana_data.resourceName, "CollectionUI" );
		// If the texture cannot be loaded, the preview is hidden. A later costume whose texture
		// loads shows it again.
		if ( !nanaImage )
		{
			m_tex_nana_image.gameObject.SetActive( false );
		}
		else{
			m_tex_nana_image.mainTexture = nanaImage;
			m_tex_nana_image.gameObject.SetActive( true );
		}
		
		m_label_nana_name.text = m_nana_data.name;
		
		m_label_title.text = Model.strings.Format( 735318221u, m_nana_data.id );
		
		CostumeInfo info = null;
		Model.gameInfo.costumes.TryGetValue( m_nana_data.id, out info );
				
		bool isRare = m_nana_data.costumeClass == CostumeClassType.Premium;
		
		// The premium effect is spawned only once and kept while the screen is open; it is
		// parented to the preview, so it moves and rotates with it.
		if ( isRare && null == m_sprite_nana_premium )
		{
			GameObject premiumEffect = Helper.SpawnPooledPrefabObject( "UI", "Nana_Premium_Effect_Prefab", "UINanaSetCell" );
			premiumEffect.transform.parent = m_tex_nana_image.transform;
			
			Helper.InitTransformValue( premiumEffect.transform );				
			
			m_sprite_nana_premium = premiumEffect.GetComponent<UISprite>();			
			m_sprite_nana_premium.MakePixelPerfect();
		}
			
		// There are three states. With no inventory entry the preview is darkened. A Known costume
		// is shown half faded. Any other state can be worn and rotated, and the slider is reset to
		// its centre.
		if ( null == info )
		{
			m_tex_nana_image.color = COLLECTION_NOT_CLEAR_COLOR;
			m_btn_nana_costume.enabled = false;
			m_slider_nana_rotation.gameObject.SetActive( false );

			if ( null != m_sprite_nana_premium ){							
				m_sprite_nana_premium.color = COLLECTION_GOT_COLOR;
			}
		}
		else{
			if ( info.state == CostumeInfo.CostumeState.Known )
			{
				m_tex_nana_image.color = COLLECTION_NOT_GOT_COLOR;
				m_btn_nana_costume.enabled = false;
				m_slider_nana_rotation.gameObject.SetActive( false );
				
				if ( null != m_sprite_nana_premium ){							
					m_sprite_nana_premium.color = NANA_SELECTED_COLOR;
				}
			}
			else{
				m_tex_nana_image.color = COLLECTION_GOT_COLOR;
				m_btn_nana_costume.enabled = true;
				
				m_slider_nana_rotation.gameObject.SetActive( true );
				m_slider_nana_rotation.value = 0.5f;			
										
				if ( null != m_sprite_nana_premium ){							
					m_sprite_nana_premium.color = COLLECTION_GOT_COLOR;
				}
			}
		}
	
		// Toggling the effect off and on makes it restart and pick up the colour it was just
		// given.
		if ( null != m_sprite_nana_premium )
		{
			m_sprite_nana_premium.gameObject.SetActive( false );
			m_sprite_nana_premium.gameObject.SetActive( true );
		}
		
		m_label_nana_buff.text = string.Empty;
		
		UpdateCostumeButton();
		
		FillCollectionDesc( CollectionInfoUIController.CollectionType.Costume, m_nana_data.id, m_nana );
	}
	
	
	private void UpdateCostumeButton()
	{
		if ( null == m_nana_data )
			return;		
		
		if ( m_nana_data.id == Model.optionInfo.selectedCostume )
		{
			m_label_nana_costume.text = Model.strings.Format( 2278440417u );
		}
		else{
			m_label_nana_costume.text = Model.strings.Format( 3874799541u );
		}		
	}	
	
	
	private void UpdateLabelColor( UILabel label, bool isHover )
	{
		if ( isHover ){
			label.color = LABEL_COLOR_HOVER;
		}
		else{
			label.color = LABEL_COLOR_NORMAL;
		}
	}
	
	/// <summary>
	/// Drop levels 0 to 4 have text; any other value gives an empty string.
	/// </summary>
	public static string DropLevelDesc( int level )
	{
		switch ( level )
		{
		case 0:
			return Model.strings.Format( 2311405376u );
					
		case 1:
			return Model.strings.Format( 2332952322u );

		case 2:
			return Model.strings.Format( 2083851084u );

		case 3:
			return Model.strings.Format( 2332952110u );

		case 4:
			return Model.strings.Format( 438386496u );
		
		default:
			return string.Empty;
		}		
	}

	private static void FillSouvenirDesc( int itemId, GameObject obj )
	{
		if ( null == obj )
			return;

		UILabel area = Melvezo.GameObjectExtMethod.FindChildComponent<UILabel>( obj, "Collection_Area_Label", false );
		UILabel difficult = Melvezo.GameObjectExtMethod.FindChildComponent<UILabel>( obj, "Collection_Difficult_Label", false );

		if ( null == area || null == difficult )
			return;
		
		WaterToss.GameData.Collection set;
		if ( !Model.gameData.dictCollection.TryGetValue( itemId, out set ) ){
			area.text = string.Empty;
			difficult.text = string.Empty;
			return;
		}
		
		// Shows a stage range such as "3~7", or a single number when dropBegin equals dropEnd.
		if ( set.dropBegin != set.dropEnd )
		{
			area.text = string.Format( "{0}~{1}", set.dropBegin, set.dropEnd );
		}
		else{
			area.text = string.Format( "{0}", set.dropBegin );
		}
		
		difficult.text = DropLevelDesc( set.dropLevel );
	}

	private static void FillCostumeDesc( int costumeId, GameObject obj )
	{
		if ( null == obj )
			return;
		
		UILabel conditionLabel = Melvezo.GameObjectExtMethod.FindChildComponent<UILabel>( obj, "Nana_Condition_Label", false );
		UILabel rateLabel = Melvezo.GameObjectExtMethod.FindChildComponent<UILabel>( obj, "Nana_MyCondition_Label", false );
		
		if ( null == conditionLabel || null == rateLabel )
			return;
		
		// Defaults are set before any lookup fails, so an unowned or unknown costume shows the
		// generic condition text and an empty rate.
		conditionLabel.text = Model.strings.Format( 1894811845u );
		rateLabel.text = string.Empty;
		
		CostumeInfo info;
		if ( !Model.gameInfo.costumes.TryGetValue( costumeId, out info ) )
			return;
		
		Nana nana;
		if ( !Model.gameData.dictPlant.TryGetValue( costumeId, out nana )	)
			return;					
		
		// The condition and progress are those of the achievement that rewards the costume.
		string conditionDesc = AchievementController.GetConditionText( nana.achievement );
		
		string achievementRate;
		int achievementValue;
		AchievementController.GetAchievementRate( nana.achievement, out achievementRate, out achievementValue );
		
		conditionLabel.text = conditionDesc;
		rateLabel.text = achievementRate;		
		
		if ( Model.gameData.HasEffect( costumeId ) )
		{			
			UILabel buffLabel = Melvezo.GameObjectExtMethod.FindChildComponent<UILabel>( obj, "Nana_Buff_Label", false );
			if ( null == buffLabel )
				return;
		
			StringBuilder sb = new StringBuilder();
			// Each effect's description goes on its own line.
			foreach ( BuffEffectType bi in nana.effect )
			{
				sb.AppendLine( BuffEffect.Get( bi ).Description );					
			}			
			
			buffLabel.text = sb.ToString();
		}
	}		
	#endregion
}
