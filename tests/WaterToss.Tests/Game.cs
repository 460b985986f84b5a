using Melvezo;
using UnityEngine;

namespace WaterToss.Tests
{
	/// <summary>
	/// Boots the game the way the Player does, on a fresh engine and framework state.
	/// </summary>
	public static class Game
	{
		public static GameObject Boot()
		{
			GameSystem.UnregisterAllModules();
			GameSystem.Update();
			Engine.Reset();
			GameSystem.config = new Config();
			return Program.Boot();
		}
	}
}
