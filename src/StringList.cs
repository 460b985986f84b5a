using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A list of names kept as an asset and loaded with Resources.Load.
/// </summary>
public class StringList : ScriptableObject
{
	public List<string> strList = new List<string>();
}
