/*
 * Shows the intro to authenticator setup. Its only action publishes a command that moves the flow
 * to the scan-code step, which fetches a new secret.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Resources;

namespace CalsaTra.Mfa.Enable;

/// <summary>
/// Tells the user to get an authenticator app before the setup key is shown.
/// </summary>
public class EnableMfaAppIntroViewModel : B2BMfaScreen
{
    public override MfaScreenType MfaScreenType { get; } = MfaScreenType.SetupAppIntro;
    protected override AnalyticEventBase ShowWindowAnalyticsEvent => new ShowMfaTotpAppDownloadScreen();

    public EnableMfaAppIntroViewModel(IEvents events, ILog log, IAnalytics analytics) : base(events, log, analytics)
    {
        DisplayName = string.Format(Texts.AccessibilityMfaSetupTemplate, Texts.Enable2faAppIntroTitle);
    }

    /// <summary>
    /// This step goes through the generic screen command with a screen type, while the choice step
    /// before it uses a dedicated command.
    /// </summary>
    public Task Next() => Events.Publish(new GoToMfaScreenCmd(MfaScreenType.SetupAppScanCode));
}
