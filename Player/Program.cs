using System;
using System.Collections.Generic;
using System.Globalization;
using Melvezo;
using UnityEngine;

/// <summary>
/// The host's part: plays the Unity player for the game's scripts on the engine stand-in. It builds
/// the placeholder boot scene, adds WaterTossInitialExecution to "Main", runs frames of 1/30 s and
/// reads one command a line from standard input:
///   click PANEL/BUTTON   the NGUI click on that object
///   key KEYCODE          a key down for one frame
///   touch X Y            a touch at a screen point for one frame
///   wait SECONDS         run that long
///   show PATH            print the text of every label under that object
///   quit                 quit the game
/// At the end of input it runs 10 more seconds and quits. The log goes to standard output.
/// </summary>
public static class Program
{
	public const float FrameTime = 1f / 30f;

	public static int Main(string[] args)
	{
		Boot();
		string line;
		while (!Engine.QuitRequested && (line = Console.In.ReadLine()) != null)
			Execute(line);

		if (!Engine.QuitRequested)
		{
			Wait(10f);
			Application.Quit();
		}
		return 0;
	}

	/// <summary>
	/// Builds the boot scene and runs its first frame.
	/// </summary>
	public static GameObject Boot()
	{
		PlaceholderScene.Build(typeof(WaterTossInitialExecution).Assembly);
		GameObject main = new GameObject("Main");
		main.AddComponent<WaterTossInitialExecution>();
		Engine.Frame(FrameTime);
		return main;
	}

	public static void Execute(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return;

		switch (words[0])
		{
			case "click":
				GameObject target = Find(words[1]);
				if (target == null || !UICamera.Click(target))
					Console.WriteLine("click: nothing at " + words[1]);
				Engine.Frame(FrameTime);
				break;
			case "key":
				Input.SetKeyDown((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
				Engine.Frame(FrameTime);
				break;
			case "touch":
				Input.SetTouch(new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)));
				Engine.Frame(FrameTime);
				break;
			case "wait":
				Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
				break;
			case "show":
				foreach (string text in Show(words[1]))
					Console.WriteLine(text);
				break;
			case "quit":
				Application.Quit();
				break;
			default:
				Console.WriteLine("unknown command: " + words[0]);
				break;
		}
	}

	public static void Wait(float seconds)
	{
		for (float t = 0; t < seconds && !Engine.QuitRequested; t += FrameTime)
			Engine.Frame(FrameTime);
	}

	/// <summary>
	/// "name: text" for every label under the object at the path, inactive ones included.
	/// </summary>
	public static List<string> Show(string path)
	{
		List<string> texts = new List<string>();
		GameObject target = Find(path);
		if (target == null)
		{
			texts.Add("show: nothing at " + path);
			return texts;
		}
		foreach (UILabel label in target.GetComponentsInChildren<UILabel>(true))
			texts.Add(label.name + ": " + label.text);
		return texts;
	}

	/// <summary>
	/// The object at the path, an active one where there are several.
	/// </summary>
	public static GameObject Find(string path)
	{
		return GameObjectEx.Find(true, path.Split('/')) ?? GameObjectEx.Find(false, path.Split('/'));
	}
}
