/*
 * WPF pack URI strings for icon resources in the CalsaTra assembly: a default icon, three
 * connection states, their update-ready variants, and a warning icon.
 */
namespace CalsaTra.Styles.LogoIcons
{
    public static class LogoIconsPaths
    {
        public const string Default = "/CalsaTra;component/Styles/LogoIcons/app-window.ico";

        /// <summary>
        /// Each UpdateReady path pairs with the plain state path of the same name below.
        /// </summary>
        public const string ConnectedUpdateReady = "/CalsaTra;component/Styles/LogoIcons/logo-connected-updateReady.ico";

        public const string ConnectingUpdateReady = "/CalsaTra;component/Styles/LogoIcons/logo-connecting-updateReady.ico";

        public const string DisconnectedUpdateReady = "/CalsaTra;component/Styles/LogoIcons/logo-disconnected-updateReady.ico";

        public const string Connected = "/CalsaTra;component/Styles/LogoIcons/logo-connected.ico";

        public const string Connecting = "/CalsaTra;component/Styles/LogoIcons/logo-connecting.ico";

        public const string Disconnected = "/CalsaTra;component/Styles/LogoIcons/logo-disconnected.ico";

        public const string Warning = "/CalsaTra;component/Styles/LogoIcons/logo-warning.ico";
    }
}
