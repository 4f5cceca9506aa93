using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain.Localization;
using CalsaTra.Localization;
using CalsaTra.Mfa.Enable.Events;
using CalsaTra.Resources;
using DalnoTro.Utils;

namespace CalsaTra.Mfa.Enable;

/// <summary>
/// Number step of SMS setup: the dialing code is preselected from the machine's region, and the
/// full number goes to the verify step, which sends the text.
/// </summary>
public class EnableMfaSmsPhoneNumberViewModel : B2BMfaScreen, IListen<InvalidPhoneNumberEvent>
{
    private readonly IRegionAndLanguageHelper _regionAndLanguageHelper;

    private PhoneCode? _selectedPhoneCode;
    private string? _phoneNumber;

    public override MfaScreenType MfaScreenType { get; } = MfaScreenType.SetupSmsPhoneNumber;
    protected override AnalyticEventBase ShowWindowAnalyticsEvent => new ShowMfaPhoneInputScreen();

    public EnableMfaSmsPhoneNumberViewModel(
        IRegionAndLanguageHelper regionAndLanguageHelper,
        IEvents events,
        ILog log,
        IAnalytics analytics) : base(events, log, analytics)
    {
        _regionAndLanguageHelper = regionAndLanguageHelper;

        DisplayName = string.Format(Texts.AccessibilityMfaSetupTemplate, Texts.Enable2faSmsPhoneNumberTitle);
    }

    public List<PhoneCode> PhoneCodes => PhoneCode.All;

    public PhoneCode? SelectedPhoneCode
    {
        get => _selectedPhoneCode;
        set
        {
            if (Set(ref _selectedPhoneCode, value))
            {
                NotifyOfPropertyChange(nameof(CanSendCode));
            }
        }
    }

    public string? PhoneNumber
    {
        get => _phoneNumber;
        set
        {
            ClearSinglePropertyError();
            if (Set(ref _phoneNumber, value))
            {
                NotifyOfPropertyChange(nameof(CanSendCode));
            }
        }
    }

    public bool CanSendCode => _selectedPhoneCode != null && !string.IsNullOrWhiteSpace(_phoneNumber);

    /// <summary>
    /// Moves to the verify step first, so that a rejected number can bring the user back here.
    /// </summary>
    public async Task SendCode()
    {
        var phoneNumber = "+" + _selectedPhoneCode!.Code + new string(_phoneNumber!.Where(char.IsDigit).ToArray());
        Log.Info("User: Send SMS code for 2FA setup");

        await Events.Publish(new GoToMfaScreenCmd(MfaScreenType.SetupSmsVerify));
        await Events.Publish(new PhoneNumberEnteredEvent(phoneNumber));
    }

    public Task Handle(InvalidPhoneNumberEvent e)
    {
        return SyncTask.Run(() => SetSinglePropertyError(e.Message, nameof(PhoneNumber)));
    }

    protected override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // Preselected once; a code the user picked is kept on later visits.
        if (SelectedPhoneCode == null)
        {
            var regionCode = _regionAndLanguageHelper.GetMachineCountryOrRegion(SysGeoType.GeoIso2, Log.Warn);
            SelectedPhoneCode = PhoneCodes.FirstOrDefault(c => c.RegionCode == regionCode);
        }

        await base.OnActivateAsync(cancellationToken);
    }
}
