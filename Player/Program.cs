using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Melvezo;
using UnityEngine;
using WaterToss;

/// <summary>
/// The host's part: plays the Unity player for the game's scripts on the engine stand-in. It builds
/// the placeholder boot scene, adds WaterTossInitialExecution to "Main", runs frames of 1/30 s and
/// reads one command a line from standard input:
///   click PANEL/BUTTON   the NGUI click on that object
///   key KEYCODE          a key down for one frame
///   touch X Y            a touch at a screen point for one frame
///   wait SECONDS         run that long
///   show PATH            print the text of every label under that object
///   type PATH TEXT       set the text of that UIInput as typing does (TEXT: the rest of the line after
///                        the one blank after PATH, blanks kept)
///   submit PATH          the keyboard's Done on that UIInput
///   slide PATH VALUE     set the value (0 to 1) of that UISlider
///   player NAME [SETTING=VALUE ...]
///                        end the game and start it again as the device NAME (saves in player-NAME
///                        under the data folder, the settings set for it); the server stand-in stays
///   quit                 quit the game
/// At the end of input it runs 10 more seconds and quits. The log goes to standard output.
/// </summary>
public static class Program
{
	public const float FrameTime = 1f / 30f;

	class Purge : Melvezo.Module
	{
		public override void Update() { GameSystem.UnregisterModule(this); }
	}

	// The data folder the devices' folders are made in, taken at the first `player`.
	static string dataRoot;
	// The settings given to each device, and their values before any device set them.
	static readonly Dictionary<string, Dictionary<string, string>> devices = new Dictionary<string, Dictionary<string, string>>();
	static readonly Dictionary<string, string> hostSettings = new Dictionary<string, string>();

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

	/// <summary>
	/// No module, no scene, no queued message, no billing listener and no Facebook session of an
	/// earlier boot.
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
		foreach (FieldInfo field in typeof(FB).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
			field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
	}

	/// <summary>
	/// Boots again on a fresh engine, framework and model, with the saves in the folder; the server
	/// stand-in keeps what it holds.
	/// </summary>
	public static GameObject Restart(string dataFolder)
	{
		Reset();
		foreach (FieldInfo field in typeof(Model).GetFields(BindingFlags.Public | BindingFlags.Static))
			field.SetValue(null, field.FieldType.GetConstructor(Type.EmptyTypes) == null ? null : Activator.CreateInstance(field.FieldType));
		Environment.SetEnvironmentVariable("WATERTOSS_DATA", dataFolder);
		return Boot();
	}

	/// <summary>
	/// Ends the running game and starts it again as the device: its saves in player-NAME under the
	/// data folder, its settings (kept for its next starts) set and other devices' ones undone.
	/// </summary>
	public static GameObject StartDevice(string name, string settings)
	{
		dataRoot = dataRoot ?? Application.persistentDataPath;
		if (!devices.ContainsKey(name))
			devices[name] = new Dictionary<string, string>();
		// A value runs to the next SETTING= or the end of the line.
		foreach (Match setting in Regex.Matches(settings, @"(\w+)=(.*?)(?=\s+\w+=|\s*$)"))
		{
			if (!hostSettings.ContainsKey(setting.Groups[1].Value))
				hostSettings[setting.Groups[1].Value] = Environment.GetEnvironmentVariable(setting.Groups[1].Value);
			devices[name][setting.Groups[1].Value] = setting.Groups[2].Value;
		}
		foreach (var setting in hostSettings)
			Environment.SetEnvironmentVariable(setting.Key, devices[name].ContainsKey(setting.Key) ? devices[name][setting.Key] : setting.Value);
		Application.Quit();
		return Restart(Path.Combine(dataRoot, "player-" + name));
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
			case "type":
				UIInput typed = Find<UIInput>(words[0], words[1]);
				if (typed != null)
					typed.value = Rest(line, 2);
				Engine.Frame(FrameTime);
				break;
			case "submit":
				UIInput submitted = Find<UIInput>(words[0], words[1]);
				if (submitted != null)
					submitted.Submit();
				Engine.Frame(FrameTime);
				break;
			case "slide":
				UISlider slider = Find<UISlider>(words[0], words[1]);
				if (slider != null)
					slider.value = float.Parse(words[2], CultureInfo.InvariantCulture);
				Engine.Frame(FrameTime);
				break;
			case "player":
				StartDevice(words[1], Rest(line, 2));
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

	// The line after its first words and the one blank after them, blanks kept.
	static string Rest(string line, int words)
	{
		Match rest = Regex.Match(line, @"^\s*(\S+\s+){" + (words - 1) + @"}\S+\s?(.*)$");
		return rest.Success ? rest.Groups[2].Value : "";
	}

	// The widget at the path where a touch reaches it (shown, its collider on, as a click needs);
	// else null, with a word on the command.
	static T Find<T>(string command, string path) where T : Component
	{
		GameObject target = Find(path);
		T component = target == null ? null : target.GetComponent<T>();
		Collider collider = component == null ? null : target.GetComponent<Collider>();
		if (component == null)
			Console.WriteLine(command + ": no " + typeof(T).Name + " at " + path);
		else if (!target.activeInHierarchy || (collider != null && !collider.enabled))
		{
			Console.WriteLine(command + ": " + path + " takes no touch");
			return null;
		}
		return component;
	}

	/// <summary>
	/// The object at the path, an active one where there are several.
	/// </summary>
	public static GameObject Find(string path)
	{
		return GameObjectEx.Find(true, path.Split('/')) ?? GameObjectEx.Find(false, path.Split('/'));
	}
}
