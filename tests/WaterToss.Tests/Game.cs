using System;
using System.IO;
using System.Reflection;
using Melvezo;
using UnityEngine;

namespace WaterToss.Tests
{
	/// <summary>
	/// Boots the game the way the Player does, on a fresh engine, framework and model, with its saves
	/// in the given folder (a new one when none is given).
	/// </summary>
	public static class Game
	{
		class Purge : Melvezo.Module
		{
			public override void Update() { GameSystem.UnregisterModule(this); }
		}

		public static string DataFolder { get; private set; }

		public static GameObject Boot(string dataFolder = null)
		{
			Reset();
			foreach (FieldInfo field in typeof(Model).GetFields(BindingFlags.Public | BindingFlags.Static))
				field.SetValue(null, field.FieldType.GetConstructor(Type.EmptyTypes) == null ? null : Activator.CreateInstance(field.FieldType));

			DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("watertoss").FullName;
			Environment.SetEnvironmentVariable("WATERTOSS_DATA", DataFolder);
			return Program.Boot();
		}

		/// <summary>
		/// No module, no scene, no queued message and no billing listener of an earlier boot.
		/// </summary>
		public static void Reset()
		{
			GameSystem.UnregisterAllModules();
			// Unregistered modules leave the list only when an update loop sees a change.
			GameSystem.RegisterModule(new Purge());
			GameSystem.Update();
			Engine.Reset();
			GameSystem.config = new Config();
			GameSystem.syncMessageQueue = new SyncMessageQueue();
			GameSystem.delayedMessageQueue = new DelayedMessageQueue();
			foreach (FieldInfo field in typeof(GoogleIABManager).GetFields(BindingFlags.Public | BindingFlags.Static))
				field.SetValue(null, null);
		}
	}
}
