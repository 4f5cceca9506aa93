/*
 * Fixed text labels for user actions, kept as constants in the analytics namespace next to
 * Category. They cover app start and onboarding, login through each sign-in route, the main
 * screen, the gateway connection lifecycle, preferences, and two-factor setup, login and removal.
 * Each value is the literal text, so renaming a constant leaves the text unchanged, while editing
 * a value changes the string that every user of that constant gets.
 */
namespace CalsaTra.Domain.Analytics
{
    public static class AppAction
    {
        public const string AppStart = "App start";
        public const string ShowOnboarding = "Show Onboarding";
        public const string EnterOrganizationID = "Enter organization ID";
        /// <summary>
        /// One label per sign-in route: password plus the five third-party providers listed in
        /// AuthenticationProvider.
        /// </summary>
        public const string WithPassword = "Login with password";
        public const string WithGoogle = "Login with Google";
        public const string WithJumpCloud = "Login with JumpCloud";
        public const string WithAzure = "Login with Azure AD";
        public const string WithOkta = "Login with Okta";
        public const string WithOneLogin = "Login with OneLogin";
        public const string ShowMain = "Show main screen";
        public const string ShowNoGateways = "Show no gateways screen";
        public const string ShowLoading = "Show loading screen";
        /// <summary>
        /// Connection lifecycle labels, running from automatic or manual connect through connecting
        /// and connected to a normal or unexplained disconnect.
        /// </summary>
        public const string AutoConnect = "Auto-connect to Gateway";
        public const string Connect = "Connect to Gateway";
        public const string Connecting = "Connecting to Gateway";
        public const string Connected = "Connected to Gateway";
        public const string Disconnect = "Disconnect from Gateway";
        public const string UnknownDisconnect = "Unknown disconnect from Gateway";
        public const string ShowPreferences = "Show Preferences";
        public const string OpenGeneral = "Open General preferences";
        public const string OpenAutoConnect = "Open Auto-connect preferences";
        public const string OpenAccount = "Open Account preferences";
        public const string OpenVpnProtocol = "Open VPN Protocol preferences";
        public const string LaunchApp = "Launch app on login";
        public const string WhenLaunchApp = "When app launches";
        public const string WhenUntrustedWiFi = "When using untrusted WiFi";
        public const string SelectGateway = "Select the Gateway";
        public const string LogOut = "Log out";
        public const string SelectProtocol = "Select VPN Protocol";

        /// <summary>
        /// The two-factor labels use the text 2FA, which matches the text of Category.Mfa.
        /// </summary>
        public const string MfaAuthRequired = "2FA auth required";
        public const string MfaSetupRequired = "2FA setup required";
        public const string OpenMfaMethods = "Open 2FA methods list";
        public const string OpenAuthenticationAppDownload = "Open authentication app download suggestion";
        public const string ShowQrCode = "Show QR Code";
        public const string OpenAuthenticationAppVerification = "Open authentication app verification";
        public const string ShowRecoveryCodes = "Show recovery codes";
        public const string OpenPhoneNumberInput = "Open phone number input";
        public const string OpenPhoneNumberVerification = "Open phone number verification";
        public const string OpenLoginMfaCodePrompt = "Open login with 2FA code prompt";
        public const string EnableMfa = "Enable 2FA";
        public const string EnableAlternativeMfaPrompt = "Enable alternative 2FA method prompt ";
        public const string LoginMfa = "Login with 2FA";
        public const string DisableMfa = "Disable 2FA";
    }
}
