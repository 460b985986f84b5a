using UnityEngine;

public class MapSideStageSetup : MonoBehaviour
{
	public enum PathKind
	{
		DoNotNeedTicket,
		NeedTicket,
	}

	/// <summary>
	/// Static, so it is shared by every side stage: whichever instance reads ParentStage first sets it.
	/// </summary>
	public static MapStageSetup MAP_STAGE;
	public int ParentIndex;

	private MapStageSetup m_ParentStage;

	public Vector3 ImageLocalPosition_mainimg2Path = Vector3.zero;

	private GameObject TargetPath;

	public MapStageSetup ParentStage
	{
		get
		{
			if ( m_ParentStage == null )
			{
				m_ParentStage = gameObject.transform.parent.GetComponent<MapStageSetup>();
			}

			if ( MAP_STAGE == null )
			{
				MAP_STAGE = m_ParentStage;
			}
			
			return m_ParentStage;
		}
	}

	public GameObject RouteStage1ToStage2
	{
		get
		{
			return TargetPath;
		}
	}

	private GameObject SearchChildByName( GameObject obj, string name )
	{
		if ( obj.name == name )
		{
			return obj;
		}
		else
		{
			Transform found_child = obj.transform;
			for( int i = 0; i < found_child.childCount; i++ )
			{
				Transform child = found_child.GetChild( i );
				GameObject grandChild = SearchChildByName( child.gameObject, name );
				if( grandChild != null )
				{
					return grandChild;
				}
			}
			
			return null;
		}
	}

	private void UpdatePathToNextStage()
	{
		if( gameObject == null )
		{
			return;
		}

		if( gameObject.transform == null )
		{
			return;
		}

		if( gameObject.transform.parent == null )
		{
			return;
		}

		// The first call only finds and caches the "Path" child; hiding it waits for a later call.
		if( TargetPath == null )
		{
			TargetPath = SearchChildByName( gameObject, "Path" );
			return;
		}
		
		if( TargetPath == null )
		{
			return;
		}

		// In a player build the helper path is hidden; in the editor it stays visible.
		if( !Application.isEditor && Application.isPlaying )
		{
			TargetPath.SetActive( false );
			return;
		}
	}

	void Start()
	{

	}

	public void UpdateInfo()
	{
		UpdatePathToNextStage();
	}

	public Vector3 ImageLocalPosition_Cell
	{
		get
		{
			return new Vector3( 0, -0.0125f, 0 );
		}
	}
}
