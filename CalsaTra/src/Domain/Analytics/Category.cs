/*
 * Fixed text names for analytics categories, kept beside AppAction; each value is the literal
 * label text.
 */
namespace CalsaTra.Domain.Analytics
{
    public static class Category
    {
        public const string App = "App";
        public const string Onboarding = "Onboarding";
        public const string Login = "Login";
        public const string Main = "Main";
        public const string VPN = "VPN";
        public const string Preferences = "Preferences";
        public const string General = "General";
        public const string AutoConnect = "Auto-connect";
        public const string Account = "Account";
        public const string VPNProtocol = "VPN Protocol";
        /// <summary>
        /// The member is named Mfa, but its text is 2FA.
        /// </summary>
        public const string Mfa = "2FA";
    }
}
