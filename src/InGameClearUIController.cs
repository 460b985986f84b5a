using UnityEngine;
using Melvezo;
using System.Collections;
using System.Collections.Generic;
using System;
using WaterToss;

/// <summary>
/// Stage-clear banner sequence: the clear logo scales in, then stars, then the friend comparison,
/// then the first-clear heart, each step started from the previous one's finish.
/// </summary>
public class InGameClearUIController:Module
{
	const float	toBallPosY = 0f;
	const float	toFriendPosY = -200f;
	const float	toDownPosY = 0f;
	const float	toHeartPosY = -92f;

	const float delayTime = 0.3f;
	const float delayStarTime = 0.1f;

	const string sf_RecordTimeFormat = "{0:0}:{1:00}";
	
	[Injection]
	MapController _mapController;
	[Injection]
	WebModule           _webModule;

	[SceneInjection("UIRoot","InGameClearUI_Panel")]
	UIPanel InGameClearUI_Panel;
	
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow")]
	GameObject	ClearWindow;
	
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","StageClear_Sprite")]
	UISprite	_missionClearSprite;
	
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","StageClearEffect_Sprite")]
	UISprite	_missionClearEffectSprite;
	
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","FirstClear_Heart_Objects")]
	GameObject	_firstClearHeartObjects;

	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow", "Over_Friend_Objects")]
	GameObject			_overFriendObjects;
	
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow", "FriendRecord_Object")]
	GameObject			_friendRecordObject;
	
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow", "MyRecord_Object")]
	GameObject			_myRecordObject;
	
	
	[SceneInjection("UIRoot", "InGameClearUI_Panel", "ClearWindow", "Stars")]
	GameObject _stars;
	
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","Star1_Sprite")]
	TweenScale _star1Sprite;
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","Star2_Sprite")]
	TweenScale _star2Sprite;
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","Star3_Sprite")]
	TweenScale _star3Sprite;
	
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","Friend_Texture")]
	UITexture			_friendImage;
	
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","MyImage_Texture")]
	UITexture			_myImage;
	
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","FriendNickname_Label")]
	UILabel				_friendID;
	
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","MyNickname_Label")]
	UILabel				_myID;
	
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","FriendRank_Label")]
	UILabel				_friendRank;
	
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","MyRank_Label")]
	UILabel				_myRank;
	
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","FriendTime_Label")]
	UILabel				_friendTime;
	
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","MyTime_Label")]
	UILabel				_myTime;
	
	
	
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","StageClear_Sprite")]
	TweenScale _missionClearScale;

	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","FriendRecord_Object")]
	TweenScale _friendObjectsScale;
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","FriendRecord_Object")]
	TweenPosition _friendObjectsPosition;
	
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","MyRecord_Object")]
	TweenScale _myObjectsScale;
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","MyRecord_Object")]
	TweenPosition _myObjectsPosition;
	
	[SceneInjection("UIRoot","InGameClearUI_Panel","ClearWindow","FirstClear_Heart_Objects")]
	TweenScale _firstClearHeartScale;


	List<TweenScale>	_stars3Animation = new List<TweenScale>(3);

	bool _isFirstClear;
	bool _isOverFriend;

	Person _friendPerson;
	Person _myPerson;

	public override void OnRegistered()
	{
		base.OnRegistered();
		_stars3Animation.Add(_star1Sprite);
		_stars3Animation.Add(_star2Sprite);
		_stars3Animation.Add(_star3Sprite);
	}

	#region Messages
	
	[Handler("InGameClearUI")]
	void Handler_UIELayerManager_Enabled( UIELayerManager.Showed msg )
	{
		if( msg.Visible ) {
			StartClearUI();
		}
		else {
		}
	}

	//게임이 클리어 되었음.
	[Handler]
	void Handler_StageCleared(WaterTossController.StageFinished msg)
	{
		if( msg.isStageCleared )
		{
			_isFirstClear = msg.isCurrentRecord;
			_isOverFriend = msg.isBestRecord;
			// Prepared before the layer is shown, so the Showed handler starts the animation with
			// the stars hidden and the records already filled in.
			PrepareStartClearUI();
			UIELayerManager.SetVisible("InGameClearUI",true);
		}
	}
	
	[Handler]
	void Handler_StageCleanedUp( WaterTossController.StageCleanUp msg )
	{
		ShowStageClearUI();
	}
	#endregion
	
	#region Private internal logic ClearUI

	#region 1. 준비 단계.

	void PrepareStartClearUI()
	{
		PrepareMissionClear();
		PrepareStars();
		// Overwrites the flag from the message with whether a friend record could actually be
		// displayed, so the later animation step skips the comparison when there is nothing to
		// show.
		_isOverFriend = PrepareFriendAndMyRecords();
		PrepareFirstClearHeart(_isOverFriend);
	}
	
	#region 1-1. 미션완료 로고 준비
	
	void PrepareMissionClear()
	{
		//	아무것도 준비할 필요 없음.
	}
	
	#endregion
	
	#region 1-2. 별 준비
	
	void PrepareStars()
	{
		_star1Sprite.gameObject.SetActive(false);
		_star2Sprite.gameObject.SetActive(false);
		_star3Sprite.gameObject.SetActive(false);
	}
	
	#endregion
	
	#region 1-3. 프로필 이미지와 닉네임 준비
	
	bool PrepareFriendAndMyRecords()
	{
		Texture2D emptyTex = Repository.Find("NoImage") as Texture2D;
		_friendImage.mainTexture = emptyTex;
		_myImage.mainTexture = emptyTex;
		
		//준비자체를 안한다.
		_overFriendObjects.SetActive(false);
		_friendRecordObject.SetActive(false);
		_myRecordObject.SetActive(false);

		int stage = Model.stageInfo.Id;
		// Requires a login person, a beaten-friend flag and friend records for this stage;
		// otherwise the comparison stays hidden.
		if( Model.userInfo.Profile==null || !_isOverFriend || !Model.userInfo.friendsStageClear.ContainsKey(stage) )
			return false;
		
		//우선 준비자체는 한다.
		_overFriendObjects.SetActive(true);
		
		float myTime = Model.stageInfo.TimeUsed;
		List<StageConciseRecord> records = Model.userInfo.friendsStageClear[stage];
		int friends = records.Count;
		if( friends <= 0 )
			return false;
		
		List<StageConciseRecord> result = records.FindAll( (StageConciseRecord obj) => {
			// Lower time is better, so these are the friends the player beat.
			return myTime < obj.Score;
		});
		int overCount = result.Count;
		if( overCount == 0 )
			return false;
		
		//가장 근소하게 이겨낸(?) 친구를 찾는다.
		result.Sort( (StageConciseRecord a, StageConciseRecord b)=> {
			return a.Score.CompareTo(b.Score);
		});
		
		// Friends not beaten rank above the player; e.g. 5 friends with 2 beaten gives rank 4, and
		// the shown friend is rank 5.
		int myRank = friends-overCount+1;
		int friendRank = myRank+1;
		StageConciseRecord first = result[0];
		_friendPerson = Model.userInfo.FindFriend( first.Id );
		_friendRank.text = friendRank.ToString();
		_myRank.text = myRank.ToString();
		
		// Whole minutes and seconds, truncated; e.g. 125.7s shows 2:05.
		int friendMin = (int)(first.Score/60f);
		int friendSec = (int)(first.Score-(friendMin*60));
		
		_friendTime.text = string.Format( sf_RecordTimeFormat, friendMin, friendSec );
		
		int myMin = (int)(myTime/60f);
		int mySec = (int)(myTime-(myMin*60));
		_myTime.text = string.Format( sf_RecordTimeFormat, myMin, mySec );
		
		if( _friendPerson == null )
			_friendID.text = "Unknown";
		else
			_friendID.text = _friendPerson.Name;
		
		_myID.text = Model.userInfo.Profile.nickName;
		
		//원래의 위치로 초기화를 한다.
		Vector3 tempPos = _friendRecordObject.transform.localPosition;
		// The position tween moves this object, so it is reset before each showing.
		tempPos.y = 0f;
		_friendRecordObject.transform.localPosition = tempPos;
		
		if( _friendPerson != null )
		{
			Texture2D texture = _friendPerson.GetProfileTexture();
			_friendImage.mainTexture = texture;
		}
		
		_myPerson = Model.userInfo.AddOrUpdatePerson( Model.userInfo.Profile.parseUser );
		Texture2D my = _myPerson.GetProfileTexture();
		_myImage.mainTexture = my;

		return true;
	}

	/// <summary>
	/// Profile textures may arrive after preparation; this swaps them in over the NoImage
	/// placeholder.
	/// </summary>
	[Handler]
	public void Handler_Person_ProfileLoaded( Person.ProfileLoaded msg )
	{
		if( _friendPerson == msg.Person )
		{
			_friendImage.mainTexture = _friendPerson.GetProfileTexture();
		}
		else if( _myPerson == msg.Person )
		{
			_myImage.mainTexture = _myPerson.GetProfileTexture();
		}
	}

	#endregion
	
	#region 1-4. 최초클리어 하트 문구 준비

	void PrepareFirstClearHeart( bool overFriend )
	{
		_firstClearHeartObjects.SetActive( false );
		
		Vector3 tempPos = _firstClearHeartObjects.transform.localPosition;
		if( overFriend )
		{
			// Lowered to sit below the record rows when the friend comparison is shown.
			tempPos.y = toFriendPosY;
		}
		else
		{
			tempPos.y = toDownPosY;
		}
		_firstClearHeartObjects.transform.localPosition = tempPos;
	}
	
	#endregion
	
	#endregion
	
	#region 2. 클리어 배너 연출
	
	void StartClearUI()
	{
		ClearUI_MissionClear();
	}
	
	void ClearUI_MissionClear()
	{
		_missionClearScale.ResetToBeginning();
		_missionClearScale.PlayForward();
		// The final true makes the callback fire once, so repeated showings do not stack it.
		EventDelegate.Add( _missionClearScale.onFinished, ClearUI_ShowStar, true );
	}
	
	void ClearUI_ShowStar()
	{
		// Pinball mode has no stars or friend comparison and goes straight to the first-clear
		// step.
		if( Model.stageInfo.Type == WaterTank.SimulationType.Pinball )
		{
			ClearUI_FirstClear();
			return;
		}
		// Run on the panel because this module is not itself a MonoBehaviour able to host a
		// coroutine.
		InGameClearUI_Panel.StartCoroutine(ClearUI_ShowStarCoroutine());
	}
	
	IEnumerator ClearUI_ShowStarCoroutine()
	{
		//별이 뜨기전에 딜레이
		yield return new WaitForSeconds(delayTime);

		//별은 1,2,3씩 뜨는 형태.
		int cnt = Model.stageInfo.StarCount;
		for( int i=0 ; i<cnt ; ++i )
		{
			yield return new WaitForSeconds(delayStarTime);
			_stars3Animation[i].gameObject.SetActive(true);
			_stars3Animation[i].ResetToBeginning();
			_stars3Animation[i].PlayForward();
			//뜨다가 멈추는 형태.
			yield return new WaitForSeconds( _stars3Animation[i].duration - 0.1f );
			MasterAudio.PlaySound( "Stage_Star" );
			yield return new WaitForSeconds(0.1f);
		}
		
		ClearUI_OverFriend();
		yield return 0;
	}

	void ClearUI_OverFriend()
	{
		if( _isOverFriend == false )
		{
			ClearUI_FirstClear();
		}
		else
		{
			InGameClearUI_Panel.StartCoroutine(ClearUI_OverFriendCoroutine());
		}
	}

	IEnumerator ClearUI_OverFriendCoroutine()
	{
		_friendRecordObject.SetActive(true);
		
		_friendObjectsScale.ResetToBeginning();
		_friendObjectsScale.PlayForward();
		yield return new WaitForSeconds( 0.5f );
		
		_myRecordObject.SetActive(true);
		_friendObjectsPosition.ResetToBeginning();
		_friendObjectsPosition.PlayForward();
		
		_myObjectsScale.ResetToBeginning();
		_myObjectsScale.PlayForward();
		yield return new WaitForSeconds( 0.5f );
		ClearUI_FirstClear();
		yield return 0;
	}
	
	
	void ClearUI_FirstClear()
	{
		//최초 클리어의 경우에는 연출을 해준다.
		if(_isFirstClear==false)
		{
			ClearUI_End();
			return;
		}

		_firstClearHeartObjects.SetActive(true);
		_firstClearHeartScale.ResetToBeginning();
		_firstClearHeartScale.PlayForward();
		EventDelegate.Add( _firstClearHeartScale.onFinished, ClearUI_End, true );
	}
	

	void ClearUI_End()
	{
	}

	#endregion
	
	/// <summary>
	/// Pinball uses its own clear screen; the banner is hidden afterwards in both cases.
	/// </summary>
	void ShowStageClearUI()
	{
		//핀볼일 경우는 UIELayerManager.SetVisible("PinballClearUI",true);이다.
		if( Model.stageInfo.Type == WaterTank.SimulationType.Pinball )
		{
			UIELayerManager.SetVisible("PinballClearUI",true);
		}
		else
		{
			UIELayerManager.SetVisible("StageClearUI",true);
		}
		UIELayerManager.SetVisible("InGameClearUI",false);
	}

	#endregion
}
