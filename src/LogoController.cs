using Melvezo;
using MiniJSON;
using UnityEngine;


/// <summary>
/// Module with no behaviour beyond registration.
/// </summary>
public class LogoController:Module
{
	public LogoController()
	{
	}
}
