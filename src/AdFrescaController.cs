using Melvezo;

/// <summary>
/// Loads and shows AdFresca pages through the AdFresca plug-in.
/// </summary>
public class AdFrescaController : Melvezo.Module
{
    /// <summary>
    /// Pages, by the AdFresca event index they are loaded under.
    /// </summary>
    public enum Page
    {
        MileageVoucherHelp = 1,
    }

    public class RequestPageLoad : MessageBase
    {
        public Page page;
        // Shows the page as soon as it is loaded; otherwise RequestPageShow shows it.
        public bool showOnLoad;
    }

    public class RequestPageShow : MessageBase {}

    [Handler]
    void Handler_AdFrescaController_RequestPageLoad(RequestPageLoad message)
    {
        AdFresca.Plugin.Instance.Load((int)message.page);

        if (message.showOnLoad)
            AdFresca.Plugin.Instance.Show();
    }

    [Handler]
    void Handler_AdFrescaController_RequestPageShow(RequestPageShow message)
    {
        AdFresca.Plugin.Instance.Show();
    }
}
