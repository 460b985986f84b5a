using UnityEngine;
using Melvezo;

/// <summary>
/// The boot scene's main component: reads the config, sets up the model and registers the game's
/// modules, each after the modules its [Injection] fields need.
/// </summary>
public class WaterTossInitialExecution : InitialExecution
{
	public const string ConfigPath = "WaterTossConfig";

	public override void Awake()
	{
		base.Awake();
		Debug.Log("WaterTossInitialExecution: Awaked");
	}

	protected override void Start()
	{
		base.Start();
		Debug.Log("WaterTossInitialExecution: Started");
	}

	protected override void InitializeModule()
	{
		GameSystem.LoadXMLConfig(ConfigPath);
		Debug.Log("WaterTossInitialExecution: config " + ConfigPath + ": " + GameSystem.config.MapList.Count + " keys");

		Register(new AudioModule());
	}

	private static void Register(IModule module)
	{
		GameSystem.RegisterModule(module);
		Debug.Log("WaterTossInitialExecution: registered " + module.GetType().Name);
	}
}
