/*
 * Implements IMfaDisable by asking the user for an email code before a multi-factor method is
 * disabled. Each call first logs an analytics event. For email-code verification it shows a
 * single, reused ReauthenticationViewModel whose submit callback passes the entered code to
 * IUser.DisableMfaMethod. Any other verification type throws NotImplementedException.
 */
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain2.MfaShared;
using CalsaTra.Domain2.Timer;
using CalsaTra.Domain2.User;
using System;
using System.Threading.Tasks;

namespace CalsaTra.Dialogs.Reauthentication;

public class Reauthentication : IMfaDisable
{
    private readonly IEvents _events;
    private readonly IPeriodicTimer _periodicTimer;
    private readonly IDateTime _dateTime;
    private readonly IUser _user;
    private readonly IDialogs _dialogs;
    private readonly ILog _log;
    private readonly IAnalytics _analytics;

    private ReauthenticationViewModel _vm;
    private MfaType _mfaTypeForDisablementWithCode;

    public Reauthentication(IEvents events, IPeriodicTimer periodicTimer, IDateTime dateTime, IUser user, IDialogs dialogs, ILog log, IAnalytics analytics)
    {
        _events = events;
        _periodicTimer = periodicTimer;
        _dateTime = dateTime;
        _user = user;
        _dialogs = dialogs;
        _log = log;
        _analytics = analytics;
    }

    public async Task<bool> DisableMfaMethod(MfaType mfaType, VerificationType verificationType)
    {
        _analytics.Log(new DisableMfa(mfaType));
        switch (verificationType)
        {
            case VerificationType.EmailCode:
                // The view model is created once and its callback reads this field when it runs,
                // so a later call with another MFA type retargets the same dialog.
                _mfaTypeForDisablementWithCode = mfaType;
                _vm ??= new ReauthenticationViewModel(_events, _periodicTimer, _dateTime, _user, _dialogs, _log, _analytics,
                    code => _user.DisableMfaMethod(_mfaTypeForDisablementWithCode, code, verificationType, default));
                // A null dialog result counts as not disabled.
                return await _dialogs.Show(_vm) ?? false;
            case VerificationType.Password:
            default:
                throw new NotImplementedException("Other verification methods besides email code are not implemented.");
        }
    }
}
