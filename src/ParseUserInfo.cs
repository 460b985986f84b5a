using UnityEngine;
using System.Collections.Generic;
using Melvezo;

/// <summary>
/// Collection fields without a setter are read-only through this wrapper.
/// </summary>
public class ParseUserInfo : ParseClassBase
{
	private Parse.ParseUser _parseUser;

	public ParseUserInfo( Parse.ParseObject parseObject ) : base( parseObject )
	{
		// The cast yields null when the record is a plain ParseObject rather than a ParseUser; the
		// wrapper still works through parseObj in that case.
		_parseUser = parseObject as Parse.ParseUser;

		// The picture link is built once here and again only when facebookId is set to a non-empty
		// value, so clearing the id leaves the old link in place.
		string fbId = facebookId;
		if( string.IsNullOrEmpty( fbId ) == false )
			pictureUrl = FBController.FullPictureUrl( fbId, 120, 120 );
		else
			pictureUrl = string.Empty;
	}

	public Parse.ParseUser parseUser{ get{ return _parseUser; } set{ _parseUser = value; }}

	string _pictureUrl;
	public string pictureUrl {
		get{ return _pictureUrl; }
		set{ _pictureUrl = value; }
	}

#region Parse.ParseUser

	public string usrId {
		get{ return parseObj.GetOrDefault<string>( "Id" ); }
	}

	public string nickName {
		get{ return parseObj.GetOrDefault<string>( "Name" ); }
		set{ parseObj[ "Name" ] = value; }
	}

	public string unescapedNickName {
		get{
			string nName = nickName;
			// An empty or missing name falls back to the default nickname; a stored name is
			// unescaped before display.
			string name = string.IsNullOrEmpty( nName ) ? WaterToss.Model.userInfo.DefaultNickname : Helper.Unescape( nName );
			return name;
		}
	}

	public List<object> friendList {
		get{ return parseObj.GetOrDefault<List<object>>( "Friends" ); }
		set{ parseObj[ "Friends" ] = value; }
	}

	public List<object> ignoredFriendList {
		get{ return parseObj.GetOrDefault<List<object>>( "IgnoredFriends" ); }
		set{ parseObj[ "IgnoredFriends" ] = value; }
	}

	public Dictionary<string, object> heartSentTimes {
		get{ return parseObj.GetOrDefault<Dictionary<string, object>>( "HeartSentTime" ); }
		set{ parseObj[ "HeartSentTime" ] = value; }
	}

	public Dictionary<string, object> items {
		get{ return parseObj.GetOrDefault<Dictionary<string, object>>( "Items" ); }
		set{ parseObj[ "Items" ] = value; }
	}

	public string facebookId {
		get{ return parseObj.GetOrDefault<string>( "FacebookId" ); }
		set{
			parseObj[ "FacebookId" ] = value;
			if( string.IsNullOrEmpty( value ) == false )
				pictureUrl = FBController.FullPictureUrl( value, 120, 120 );
		}
	}

	public bool hasNickName {
		get{
			string nName = nickName;
			return string.IsNullOrEmpty( nName ) == false;
		}
	}

	public Dictionary<string, object> maxStage {
		get{ return parseObj.GetOrDefault<Dictionary<string, object>>( "MaxStage" ); }
		set{ parseObj[ "MaxStage" ] = value; }
	}

	public Dictionary<string, object> achievements {
		get{ return parseObj.GetOrDefault<Dictionary<string, object>>( "Achievement" ); }
	}

	public Dictionary<string, object> collections {
		get{ return parseObj.GetOrDefault<Dictionary<string, object>>( "Collection" ); }
	}

	public Dictionary<string, object> costumes {
		get{ return parseObj.GetOrDefault<Dictionary<string, object>>( "Costume" ); }
	}

	public Dictionary<string, object> miscs {
		get{ return parseObj.GetOrDefault<Dictionary<string, object>>( "Misc" ); }
	}

	public List<object> eventsFlags {
		get{ return parseObj.GetOrDefault<List<object>>( "Events" ); }
	}

	/// <summary>
	/// Missing numeric fields read as 0 through GetOrDefault, so a new account shows zero currency
	/// and counters.
	/// </summary>
	public int dailyCombo {
		get{ return parseObj.GetOrDefault<int>( "DailyCombo" ); }
	}

	public int accPlayDay {
		get{ return parseObj.GetOrDefault<int>( "AccPlayDay" ); }
	}

	public int cash {
		get{ return parseObj.GetOrDefault<int>( "Cash" ); }
	}

	public int gold {
		get{ return parseObj.GetOrDefault<int>( "Gold" ); }
	}

	public int mileage {
		get{ return parseObj.GetOrDefault<int>( "Mileage" ); }
	}

	public int accMileage {
		get{ return parseObj.GetOrDefault<int>( "AccMileage" ); }
	}

	/// <summary>
	/// Unlike the other fields this uses Get, not GetOrDefault, so a record with no block time does
	/// not fall back to a default value.
	/// </summary>
	public System.DateTime blockTime {
		get{ return parseObj.Get<System.DateTime>( "BlockTime" ); }
	}

	public string blockReason {
		get{ return parseObj.GetOrDefault<string>( "BlockReason" ); }
	}

	public Dictionary<string, object> permits {
		get{ return parseObj.GetOrDefault<Dictionary<string, object>>( "Permits" ); }
	}

	public string referer {
		get{ return parseObj.GetOrDefault<string>( "Referer" ); }
	}

	/// <summary>
	/// Only the exact marker "-" means no referrer, so a null or empty referer still counts as
	/// having one.
	/// </summary>
	public bool HasReferrer(){
		if( referer == "-" )
			return false;
		return true;
	}

#endregion
}
