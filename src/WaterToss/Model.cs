/*
 * Keeps the game's shared state as static objects that any code reaches through Model. Initialize
 * must run before that state is relied on. It initialises user and option info, builds the
 * localization from the configured locale, and then loads saved game data and both storages.
 */
namespace WaterToss
{
    public class Model
    {
        public static GameData gameData = new GameData();
        public static UserInfo userInfo = new UserInfo();
        public static GameInfo gameInfo = new GameInfo();
        public static StageInfo stageInfo = new StageInfo();
        public static OptionInfo optionInfo = new OptionInfo();
        public static ServerInfo serverInfo = new ServerInfo();
        public static ShopInfo shopInfo = new ShopInfo();
        public static IAPInfo iapInfo = new IAPInfo();
        public static Storage storage = new Storage();
        public static IAPStorage iapStorage = new IAPStorage();
        public static Gyro gyro = new Gyro();
        public static WaterTank waterTank = new WaterTank();
        public static PumpButton pumpButton = new PumpButton();
        
        public static Localization strings;

        public static void Initialize()
        {
            userInfo.Initialize();
            optionInfo.Initialize();

            // The "Locale" config value must exactly match a CultureType name, or Enum.Parse
            // throws and the loads below never run.
            Localization.CultureType cultureType = (Localization.CultureType)System.Enum.Parse(typeof(Localization.CultureType), Melvezo.GameSystem.config["Locale"]);
            strings = new Localization(cultureType);

            gameData.Load();
            storage.Load();
            iapStorage.Load();
        }
    }
}
