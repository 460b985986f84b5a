/*
 * Declares a class that only holds a public integer, PlayerNumber, with no behavior.
 */
using UnityEngine;
using Parse;

class Rebuild{

	/// <summary>
	/// Starts at 0 until assigned, and the class does not check its range.
	/// </summary>
	public int PlayerNumber;
}
