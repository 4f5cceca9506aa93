/*
 * Loads a fresh authenticator secret each time the screen activates, shows it in groups for
 * reading, and on Next hands it to the verify step by event before navigating there. The secret is
 * reset to null at the start of each load, which keeps Next disabled until the service answers. An
 * expired setup token sends the user back to sign-in, marked as a timeout. Other service errors
 * show an error dialog and leave Next disabled.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Authentication.Events;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Dialogs;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain2.Exceptions;
using CalsaTra.Domain2.User;
using CalsaTra.Domain2.User.Exceptions;
using CalsaTra.Mfa.Enable.Events;
using CalsaTra.Resources;

namespace CalsaTra.Mfa.Enable;

/// <summary>
/// Fetches a new authenticator secret on every visit and shows it for the user to add to the app.
/// </summary>
public class EnableMfaAppScanCodeViewModel : B2BMfaScreen
{
    private const int GroupLength = 4;

    private readonly IUser _user;
    private readonly IDialogs _dialogs;

    private string? _totpSecret;

    public override MfaScreenType MfaScreenType { get; } = MfaScreenType.SetupAppScanCode;
    protected override AnalyticEventBase ShowWindowAnalyticsEvent => new ShowMfaQrCodeScreen();

    public EnableMfaAppScanCodeViewModel(IUser user, IDialogs dialogs, IEvents events, ILog log, IAnalytics analytics)
        : base(events, log, analytics)
    {
        _user = user;
        _dialogs = dialogs;

        DisplayName = string.Format(Texts.AccessibilityMfaSetupTemplate, Texts.Enable2faAppScanCodeTitle);
    }

    public string? TotpSecret
    {
        get => _totpSecret;
        private set
        {
            // Set returns true only when the value changed, so dependents are refreshed only then.
            // TotpSecretWithSpaces and CanNext are computed from the field and raise no notice of
            // their own.
            if (Set(ref _totpSecret, value))
            {
                NotifyOfPropertyChange(nameof(TotpSecretWithSpaces));
                NotifyOfPropertyChange(nameof(CanNext));
            }
        }
    }

    /// <summary>
    /// The secret in groups of four, e.g. "ABCD EFGH IJ", easier to type by hand.
    /// </summary>
    public string? TotpSecretWithSpaces => _totpSecret == null
        ? null
        : string.Join(" ", Enumerable.Range(0, (_totpSecret.Length + GroupLength - 1) / GroupLength)
            .Select(i => _totpSecret.Substring(i * GroupLength, Math.Min(GroupLength, _totpSecret.Length - i * GroupLength))));

    public bool CanNext => _totpSecret != null;

    public async Task Next()
    {
        // The secret is published before the navigation, so the verify screen already holds it
        // when it opens. The field is non-null whenever CanNext is true.
        await Events.Publish(new TotpSecretReceivedEvent(_totpSecret!));
        await Events.Publish(new GoToMfaSetupAppVerifyCmd());
    }

    protected override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);

        // Not awaited, so the screen shows while the secret loads and an error dialog does not
        // hold up the navigation.
        _ = LoadTotpSecret();
    }

    private async Task LoadTotpSecret()
    {
        // Clears the secret from an earlier visit first, so the old key is not shown and Next
        // stays disabled while the new one loads.
        TotpSecret = null;
        try
        {
            TotpSecret = await _user.GetTotpSecret();
        }
        catch (InvalidMultiFactorSetupTokenException)
        {
            // This call is not awaited, so the catch block returns without waiting for the
            // navigation.
            Events.PublishAndForget(new GoToSelectedLoginFromMfaCmd(isMfaTimeout: true));
        }
        catch (RemoteErrorException ex)
        {
            await _dialogs.ShowError(() => Texts.ErrorUnableToSetup2fa, description: ex.GetTranslatedMessageExpression());
        }
        catch (DomainException ex)
        {
            await _dialogs.ShowErrorDefaultDescription(() => Texts.ErrorUnableToSetup2fa, ex: ex);
        }
    }
}
