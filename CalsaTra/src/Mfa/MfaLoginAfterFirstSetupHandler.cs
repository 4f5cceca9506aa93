using System.Threading.Tasks;
using CalsaTra.Authentication.Events;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Dialogs;
using CalsaTra.Domain2.User;
using CalsaTra.Resources;
using DalnoTro.Utils;

namespace CalsaTra.Mfa;

/// <summary>
/// A sign-in that asked for a first MFA setup ends when the setup does. Once the setup has reached
/// its recovery codes and the user is back at the sign-in screen, tells the user to sign in again,
/// now with the method just set up.
/// </summary>
public class MfaLoginAfterFirstSetupHandler : IListen<MustSetupMfaCmd>, IListen<GoToMfaScreenCmd>, IListen<GoToSelectedLoginFromMfaCmd>
{
    private readonly IDialogs _dialogs;
    private bool _isFirstSetup;
    private bool _isFirstSetupDone;

    public MfaLoginAfterFirstSetupHandler(IDialogs dialogs)
    {
        _dialogs = dialogs;
    }

    public Task Handle(MustSetupMfaCmd e)
    {
        return SyncTask.Run(() => _isFirstSetup = true);
    }

    public Task Handle(GoToMfaScreenCmd e)
    {
        return SyncTask.Run(() => _isFirstSetupDone |= _isFirstSetup && e.MfaScreenType == MfaScreenType.SetupRecoveryCodes);
    }

    public Task Handle(GoToSelectedLoginFromMfaCmd e)
    {
        if (!_isFirstSetupDone)
        {
            return Task.CompletedTask;
        }

        _isFirstSetup = _isFirstSetupDone = false;
        return _dialogs.ShowError(() => Texts.ReAuthenticationRequiredTitle, description: () => Texts.ReAuthenticationRequiredDescription);
    }
}
