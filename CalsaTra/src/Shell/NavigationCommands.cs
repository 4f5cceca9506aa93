namespace CalsaTra.Shell
{
    /// <summary>
    /// Shell shows the window each command names; the commands carry no data.
    /// </summary>
    public class GoToMainCmd
    {
    }

    public class GoToSettingsCmd
    {
    }

    public class GoToLoginCmd
    {
    }

    public class GoToNoInternetCmd
    {
    }

    /// <summary>
    /// Also tells the service the app has started (AppStartMessagingAdapter).
    /// </summary>
    public class GoToLoadingCmd
    {
    }
}
