using Melvezo;

/// <summary>
/// Build and store constants of this build (global service, English). Every server setting points
/// at this machine.
/// </summary>
public static class LocaleConfig
{
	public static readonly bool IS_TEST_MODE = false;

	/// <summary>
	/// Of these service flags only the global one is true.
	/// </summary>
	public static readonly bool IsGlobalServiceBuild = true;
	public static readonly bool IsKoreaServiceBuild = false;
	public static readonly bool IsKoreaMobileBuild = false;
	public static readonly bool IsNXLiveServiceBuild = false;

	public static readonly bool useEula = true;

	public static readonly string STORE_URL = "http://localhost/store/ringtoss";
	public static readonly string clientStoreURL = "http://localhost/store/ringtoss";
	public static readonly string shopPromotionBannerPath = "http://localhost/banner/shop_promotion.png";

	public static readonly string parseAppID = "local-app";
	public static readonly string parseDotnetKey = "local-dotnet-key";

	public static readonly string GooglePlayPublicKey = "local-google-play-key";

	public static bool m_isEnglishLocale
	{
		// True only when the Locale setting is exactly "EN"; the comparison is case-sensitive.
		get { return GameSystem.config["Locale"] == "EN"; }
	}
}
