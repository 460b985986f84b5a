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
		// The config is read before anything else; the log line after it already reads its
		// MapList.
		GameSystem.LoadXMLConfig(ConfigPath);
		Debug.Log("WaterTossInitialExecution: config " + ConfigPath + ": " + GameSystem.config.MapList.Count + " keys");

		// The model is set up before the first module is registered.
		WaterToss.Model.Initialize();

		// Framework modules
		Register(new InputModule());
		Register(new FpsModule());
		Register(new WebModule());
		Register(new SceneLoadModule());
		Register(new AudioModule());
		Register(new DLCModule());

		// Services and controllers that the screens inject
		Register(new ModeController());
		Register(new LoadingController());
		Register(new FBController());
		Register(new AdFrescaController());
		Register(new BackgroundController());
		Register(new MapController());
		Register(new GachaController());
		Register(new WaterTossRenderer());
		Register(new SystemMessageController());
		Register(new TransitionController());
		Register(new DebugUIController());
		Register(new StorageController());
		Register(new ParseController());
		Register(new SyncController());
		Register(new LoginController());
		Register(new DelayedRequestController());
		Register(new IAPController());
		Register(new GameCenterController());
		Register(new PopupController());
		Register(new WaterTossController());
		Register(new GameStartUIController());
		Register(new DailyRewardController());
		Register(new AchievementController());
		Register(new IdleMessageController());
		Register(new ReviewEventController());
		Register(new LogoController());

		// In-game screens
		Register(new UIController());
		Register(new StagePresentation());
		Register(new TutorialUIController());
		Register(new InGameClearUIController());
		Register(new StageClearUIController());
		Register(new StageFailedUIController());
		Register(new PinballClearUIController());

		// Map screens (EULAController and AccountDropUIController are registered by LoadingController once their panels load)
		Register(new MapUIController());
		Register(new MapHudController());
		Register(new MapInfoController());
		Register(new MapCloudController());
		Register(new IntroduceUIController());
		Register(new NeedTicketUIController());
		Register(new PurchaseItemUIController());
		Register(new ShopUIController());
		Register(new GachaUIController());
		Register(new DailyGiftUIController());
		Register(new SelectStageUIController());
		Register(new SelectPinballUIController());
		Register(new SettingUIController());
		Register(new CollectionUIController());
		Register(new CollectionInfoUIController());
		Register(new FriendUIController());
		Register(new SendTicketUIController());
		Register(new MailUIController());
		Register(new ReferrerUIController());
		Register(new MainMenuController());
		Register(new DevCommandController());
	}

	/// <summary>
	/// Every registration goes through here, so the boot log lists the modules in registration
	/// order.
	/// </summary>
	private static void Register(IModule module)
	{
		GameSystem.RegisterModule(module);
		Debug.Log("WaterTossInitialExecution: registered " + module.GetType().Name);
	}
}
