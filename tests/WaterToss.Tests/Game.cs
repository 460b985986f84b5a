using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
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
		public static string DataFolder { get; private set; }

		public static GameObject Boot(string dataFolder = null)
		{
			DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("watertoss").FullName;
			return Program.Restart(DataFolder);
		}

		/// <summary>
		/// Boots on the saved files of the folder (a first start's EULA saved as accepted) and runs on
		/// to the map, with the log-in's own popups (welcome, daily reward) closed.
		/// </summary>
		public static void BootOnMap(string dataFolder)
		{
			if (!File.Exists(Path.Combine(dataFolder, "WaterTossStorage.xml")))
			{
				Boot(dataFolder);
				Model.userInfo.EulaAcceptTime = DateTime.UtcNow;
				Model.storage.Save();
			}
			Boot(dataFolder);
			for (float t = 0; t < 15f && !ModeController.State.Map.Equals(GameSystem.FindModule<ModeController>().CurrentState); t += 0.5f)
				Program.Wait(0.5f);
			for (int i = 0; i < 4; i++)
			{
				Program.Wait(0.5f);
				GameSystem.Dispatch(new PopupController.ClosePopupFromOutside { ClearQueue = true });
			}
			Program.Wait(1f);
		}

		/// <summary>
		/// Runs frames until the condition holds, for at most 15 seconds; replies come from worker threads.
		/// </summary>
		public static void WaitFor(Func<bool> condition)
		{
			var clock = Stopwatch.StartNew();
			while (!condition() && clock.Elapsed.TotalSeconds < 15)
			{
				Program.Wait(Program.FrameTime);
				Thread.Sleep(1);
			}
			Xunit.Assert.True(condition());
		}

		/// <summary>
		/// What the action printed.
		/// </summary>
		public static string Output(Action action)
		{
			TextWriter stdout = Console.Out;
			var captured = new StringWriter();
			Console.SetOut(captured);
			try { action(); }
			finally { Console.SetOut(stdout); }
			return captured.ToString();
		}

		/// <summary>
		/// The stage's scene, loaded as the engine loads it: its root under 3DRoot/StageRoot, to which
		/// a test adds the level design that the placeholder scene does not hold.
		/// </summary>
		public static Transform MakeStage(int number)
		{
			Application.LoadLevelAdditive(string.Format("Stage{0:D03}", number));
			return GameObjectEx.Find(false, "3DRoot", "StageRoot", string.Format("Stage{0:D03}", number)).transform;
		}

		public static WaterToken AddToken(Transform parent, string name, Vector3 position, WaterToken.FluidAffected affected, bool body)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.transform.localPosition = position;
			go.AddComponent<SphereCollider>().radius = 0.2f;
			if (body)
				go.AddComponent<Rigidbody>();
			WaterToken token = go.AddComponent<WaterToken>();
			token.affected = affected;
			return token;
		}

		/// <summary>A stage whose red ring already sits in its red pole's area: it clears by its
		/// own rule once the clear check runs.</summary>
		public static void MakeClearableStage(int number)
		{
			Transform stage = MakeStage(number);
			WaterToken pole = AddToken(stage, "Pole", new Vector3(1f, 1f, 0f), WaterToken.FluidAffected.None, false);
			pole.isGoalOriented = true;
			pole.containsN = true;
			pole.goalAmount = 1;
			pole.hasAreas = true;
			pole.color = WaterToken.ColorType.Red;
			GameObject area = new GameObject("Area");
			area.transform.SetParent(pole.transform, false);
			BoxCollider trigger = area.AddComponent<BoxCollider>();
			trigger.isTrigger = true;
			trigger.size = Vector3.one;
			area.AddComponent<WaterTokenArea>();
			WaterToken ring = AddToken(stage, "Ring", new Vector3(1f, 1f, 0f), WaterToken.FluidAffected.Torrus, true);
			ring.color = WaterToken.ColorType.Red;
			ring.GetComponent<Rigidbody>().isKinematic = true;
		}
	}
}
