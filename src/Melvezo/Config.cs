using System;
using System.Collections.Generic;
using UnityEngine;


namespace Melvezo
{
///<summary>
/// Config
///</summary>
public class Config
  {
  /// <summary>
  /// All values are stored as strings and parsed on every read.
  /// </summary>
  public Dictionary<string,string> MapList = new Dictionary<string,string>();

  #region API

  //============================================================
  public bool Add(string key, string value)
    {
    return MapList.AddOrUpdate(key, value);
    }

  //============================================================
  public bool Rename(string findKey, string newKey)
    {
    return MapList.Rename(findKey, newKey);
    }

  //============================================================
  public bool Remove(string key)
    {
    return MapList.Remove(key);
    }

  //============================================================
  public bool Contain(string key)
    {
    return MapList.ContainsKey(key);
    }

  //============================================================
  public bool IsBool(string key)
    {
    return StringExtMethod.IsBoolString(MapList.GetOrDefault(key));
    }

  //============================================================
  public bool GetBool(string key)
    {
    string value = MapList.GetOrDefault(key);
    // The no-default getters throw for a missing key; the overloads below return the default
    // instead.
    if( value==null )
      throw new Exception("No Such Key: "+key);

    // Only "True" and "true" read as true; any other string, including "TRUE" or "1", reads as
    // false.
    return (value=="True" || value=="true");
    }

  //============================================================
  public int GetInt(string key)
    {
    string value = MapList.GetOrDefault(key);
    if( value==null )
      throw new Exception("No Such Key: "+key);

    // Parsing uses the current culture and throws on malformed text, even in the default-taking
    // overload.
    return int.Parse(value);
    }

  //============================================================
  public float GetFloat(string key)
    {
    string value = MapList.GetOrDefault(key);
    if( value==null )
      throw new Exception("No Such Key: "+key);

    return float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
    }

  //============================================================
  public bool GetBool(string key, bool defValue)
    {
    string value = MapList.GetOrDefault(key);
    if( value==null )
      return defValue;
    return (value=="True" || value=="true");
    }

  //============================================================
  public int GetInt(string key, int defValue)
    {
    string value = MapList.GetOrDefault(key);
    if( value==null )
      return defValue;
    return int.Parse(value);
    }

  //============================================================
  public float GetFloat(string key, float defValue)
    {
    string value = MapList.GetOrDefault(key);
    if( value==null )
      return defValue;
    return float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
    }

  //============================================================
  public void MergeTo(Config target, bool overWrite=true)
    {
    // When overWrite is false, keys the target already has keep their values.
    foreach( var pair in MapList )
      if( overWrite || !target.MapList.ContainsKey(pair.Key) )
        target.MapList.AddOrUpdate(pair.Key, pair.Value);
    }

  //============================================================
  public void Dump()
    {
    System.Text.StringBuilder builder = new System.Text.StringBuilder();

    builder.AppendLine(this.GetType().Name+".Dump():");
    foreach( var pair in MapList )
      builder.AppendLine(pair.Key+" / "+pair.Value);

    Debug.Log(builder.ToString());
    }

  //============================================================
  public bool SetBool(string key, bool value)
    {
    return MapList.AddOrUpdate(key, value? "True": "False");
    }

  //============================================================
  public bool ToggleBool(string key)
    {
    // Throws for a missing key; stores the result as "True" or "False".
    var value = !GetBool(key);
    MapList.AddOrUpdate(key, value? "True": "False");
    return value;
    }

  //============================================================
  public bool ToggleBool(string key, bool defValue)
    {
    var value = !GetBool(key, defValue);
    MapList.AddOrUpdate(key, value? "True": "False");
    return value;
    }

  //============================================================
  public string this[string key]
    {
    // Returns null for a missing key rather than throwing.
    get { return MapList.GetOrDefault(key); }
    set { MapList.AddOrUpdate(key, value); }
    }
  #endregion
  }
}
