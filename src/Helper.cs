using UnityEngine;
using System;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using PathologicalGames;

/// <summary>
/// Helper.cs
/// 도우미
/// </summary>
class Helper
{
    /// <summary>
    /// html 에서 무시할 단어를 가진 문자열 (정규식)
    /// </summary>
    private const string IgnorePattern = "(?:[<>/,=:{}'\"])";

    /// <summary>
    /// html encoding 할 문자
    /// </summary>
    static char[] encodeChars = new char[]
    {
        '#', '&', '<', '>', '\'', '"'
    };

    /// <summary>
    /// html decoding 할 문자
    /// </summary>
    static string[] encodeCodes = new string[]
    {
        "#35", "#38", "#60", "#62", "#39", "#34"
    };

    /// <summary>
    /// 콤마표시 숫자로 리턴
    /// </summary>
    /// <param name="value">int type</param>
    /// <returns>STR with comma</returns>
    public static string CommaString( int value )
    {
        // "n0" groups digits with the current culture's separator and drops decimals, so 1234567
        // gives "1,234,567" under an English culture.
        return string.Format("{0:n0}", value);
    }

    /// <summary>
    /// 특수기호 무시
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static string IgnoreSpecialCharacters( string str )
    {
        // Each single character matched by IgnorePattern is removed, so "a=<b>" becomes "ab". A
        // null str makes Replace throw.
        Regex rx = new Regex(IgnorePattern, 
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        string result = rx.Replace(str, string.Empty);
        return result;
    }

    /// <summary>
    /// 특정 기호들만 변경되도록 문자열을 escaping 한다.
    /// </summary>
    /// <param name="s">string</param>
    /// <returns>Escaped String</returns>
    public static string Escape( string s )
    {
        // encodeChars and encodeCodes are paired by index, so both arrays must keep the same
        // length and order. For example, "a<b" becomes "a#60b".
        StringBuilder sb = new StringBuilder(string.Empty);
        for( int i = 0; i < s.Length; i++ )
        {
            bool found = false;
            for( int j = 0; j < encodeCodes.Length; j++ )
            {
                // '#' is itself encoded, so a literal "#60" in the input is written as "#3560" and
                // comes back from Unescape unchanged.
                if( s[i] == encodeChars[j] )
                {
                    sb.Append(encodeCodes[j]);
                    found = true;
                    break;
                }
            }
            if( found != true )
            {
                sb.Append(s[i]);
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Typically, to unescape, if you have an escaped text,
    /// you want to convert the escaped text back to its original form.
    /// </summary>
    /// <param name="s">String</param>
    /// <returns>Unescaped String</returns>
    public static string Unescape( string s )
    {
        StringBuilder sb = new StringBuilder(string.Empty);
        char[] array = s.ToCharArray();
        for( int i = 0; i < array.Length; )
        {
            // Codes are always three characters long, so a '#' in the last two positions cannot
            // start one and is copied as is; "ab#6" comes back unchanged.
            if( array[i] == '#' && i + 2 < array.Length )
            {
                StringBuilder charSb = new StringBuilder(string.Empty);
                charSb.Append(array[i++]);
                charSb.Append(array[i++]);
                charSb.Append(array[i++]);
                String key = charSb.ToString();

                bool found = false;
                for( int j = 0; j < encodeCodes.Length; j++ )
                {
                    if( encodeCodes[j] == key )
                    {
                        sb.Append(encodeChars[j]);
                        found = true;
                        break;
                    }
                }
                // An unknown three-character run is kept whole and scanning resumes after it, so a
                // '#' inside it, as in "#9#35", is not decoded.
                if( found != true )
                {
                    sb.Append(key);
                }
            }
            else
            {
                sb.Append(array[i++]);
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Prefab 을 씬에 생성한다.
    /// </summary>
    /// <returns></returns>
    public static GameObject SpawnPooledPrefabObject( string poolName, string prefabName, string caller )
    {
        GameObject prefab = Melvezo.Repository.Find<GameObject>(prefabName);
        // A missing prefab is logged under the caller's name and gives null instead of a spawned
        // object.
        if( prefab == null )
        {
            Debug.LogError(string.Format(caller + " : prefab {0} not found",prefabName));
            return null;
        }
        var pool = PoolManager.Pools[poolName];
        // The spawned instance is activated explicitly, so callers always receive an active
        // object.
        Transform trans = pool.Spawn(prefab.transform);
        trans.gameObject.SetActive(true);
        return trans.gameObject;
    }

    /// <summary>
    /// Prefab 을 씬에서 제거한다.
    /// </summary>
    /// <returns></returns>
    public static void DespawnPooledPrefabObject( string poolname, GameObject obj )
    {
        var pool = PoolManager.Pools[poolname];
        // The object is moved back under the pool's transform before it is despawned.
        obj.transform.parent = pool.transform;
        pool.Despawn(obj.transform);
    }

    /// <summary>
    /// 현재 UTC 시간을 받는다.
    /// 입력된 utc 시간 사이에 있는지 체크한다.
    /// </summary>
    /// <param name="startutc"></param>
    /// <param name="endUtc"></param>
    /// <returns></returns>
    public static bool IsNowInTime( DateTime startutc, DateTime endUtc )
    {
        DateTime currentUTC = DateTime.UtcNow;

        // Both bounds are exclusive, and DateTime comparison ignores Kind, so both arguments must
        // already be UTC.
        if( (startutc < currentUTC) && (endUtc > currentUTC) )
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Base64 인코딩
    /// </summary>
    public static string Base64Encode( string s )
    {
        // Null or empty input gives an empty string, and so does any failure, so callers cannot
        // tell the two apart. "abc" encodes to "YWJj".
        if( string.IsNullOrEmpty(s) )
            return string.Empty;

        byte[] bytes = null;

        try
        {
            bytes = System.Text.Encoding.UTF8.GetBytes(s);
        }
        catch( Exception e )
        {
            Debug.Log("Catched Exception : Base64Encode -> " + e);
            return string.Empty;
        }
        
        return Convert.ToBase64String(bytes);
    }

    /// <summary>
    /// Base64 디코딩
    /// </summary>
    public static string Base64Decode( string s )
    {
        if( string.IsNullOrEmpty(s) )
            return string.Empty;

        byte[] bytes = null;

        try
        {
            // Malformed Base64 throws FormatException here. It is logged and turned into an empty
            // string, which IAPInfo treats as a missing value.
            bytes = System.Convert.FromBase64String(s);
        }
        catch( Exception e )
        {
            Debug.Log("Catched Exception : Base64Decode -> " + e);
            return string.Empty;
        }

        return System.Text.Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// 파일을 iCloud 에 백업하지 못하게 하는 플래그를 설정한다.
    /// </summary>
    public static void SetNoBackupFlag( string filepath )
    {
    }

    /// <summary>
    /// "NotFound" 텍스쳐를  리턴한다.
    /// </summary>
    public static Texture NotFoundTexture()
    {
        return Melvezo.Repository.Find<Texture>("NotFound");
    }

    /// <summary>
    /// Transform 을 초기값으로 교체
    /// </summary>
    public static void InitTransformValue( Transform transform )
    {
        // Local values are reset, not world values, so the result is relative to the current
        // parent.
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// 단말기에 부여된 고유 아이디
    /// </summary>
    public static string MakeDeviceId()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    /// <summary>
    /// UserCounter 용 단말기 모델명 + OS 명
    /// Editor 에서는 PC 로 강제 설정
    /// </summary>
    public static string MakeDeviceString()
    {
        // In the editor the device string is always "PC"; elsewhere it is the model and the OS
        // joined by '_'.
        string temp = "PC";
        string tempStr =
            (Application.isEditor) ? temp : SystemInfo.deviceModel + "_" + SystemInfo.operatingSystem;
        return tempStr;
    }
}
