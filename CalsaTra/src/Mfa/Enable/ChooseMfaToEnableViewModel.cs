/*
 * Shows the two choices for setting up two-step sign-in and turns the user's pick into a
 * navigation command on the event bus. The app choice leads to the authenticator intro, and the
 * SMS choice leads to phone-number entry. Each choice is logged before its command is published,
 * and the returned task completes when that publish does.
 */
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Resources;

namespace CalsaTra.Mfa.Enable;

/// <summary>
/// First step of forced two-step sign-in setup: the user picks the authenticator app or SMS.
/// </summary>
public class ChooseMfaToEnableViewModel : B2BMfaScreen
{
    public override MfaScreenType MfaScreenType { get; } = MfaScreenType.SetupChooseMethod;
    protected override AnalyticEventBase ShowWindowAnalyticsEvent => new ShowMfaMethodsSelectScreen();

    public ChooseMfaToEnableViewModel(IEvents events, ILog log, IAnalytics analytics) : base(events, log, analytics)
    {
        // The accessibility name wraps this step's title in the shared setup template, as the
        // other setup steps do.
        DisplayName = string.Format(Texts.AccessibilityMfaSetupTemplate, Texts.Enable2faTitleFromLogin);
    }

    public string AppOptionTitle => Texts.Enable2faAppTitle;

    public string SmsOptionTitle => Texts.Enable2faSmsTitle;

    public Task ChooseApp()
    {
        Log.Info("User: Setup 2FA with app");
        return Events.Publish(new GoToMfaSetupAppIntroCmd());
    }

    public Task ChooseSms()
    {
        Log.Info("User: Setup 2FA with SMS");
        return Events.Publish(new GoToMfaSetupSmsPhoneNumberCmd());
    }
}
