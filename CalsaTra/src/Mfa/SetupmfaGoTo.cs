/*
 * Names every multi-factor screen and defines the navigation command that targets one; each
 * subclass fixes its target, so callers pass no argument.
 */
namespace CalsaTra.Mfa;

/// <summary>
/// Seven setup screens followed by three login screens; the SMS login view model sends only when a
/// command carries its own value.
/// </summary>
public enum MfaScreenType
{
    SetupChooseMethod,
    SetupSmsPhoneNumber,
    SetupSmsVerify,
    SetupAppIntro,
    SetupAppScanCode,
    SetupAppVerify,
    SetupRecoveryCodes,

    LoginRecoveryCode,
    LoginApp,
    LoginSms
}

/// <summary>
/// Carries only the target screen; listeners compare it with their own screen type.
/// </summary>
public class GoToMfaScreenCmd
{
    public GoToMfaScreenCmd(MfaScreenType mfaScreenType)
    {
        MfaScreenType = mfaScreenType;
    }

    public MfaScreenType MfaScreenType { get; }
}

public class GoToMfaSetupChooseMethodCmd : GoToMfaScreenCmd
{
    public GoToMfaSetupChooseMethodCmd() : base(MfaScreenType.SetupChooseMethod)
    {
    }
}

public class GoToMfaSetupAppIntroCmd : GoToMfaScreenCmd
{
    public GoToMfaSetupAppIntroCmd() : base(MfaScreenType.SetupAppIntro)
    {
    }
}

public class GoToMfaSetupSmsPhoneNumberCmd : GoToMfaScreenCmd
{
    public GoToMfaSetupSmsPhoneNumberCmd() : base(MfaScreenType.SetupSmsPhoneNumber)
    {
    }
}

public class GoToMfaSetupAppVerifyCmd : GoToMfaScreenCmd
{
    public GoToMfaSetupAppVerifyCmd() : base(MfaScreenType.SetupAppVerify)
    {
    }
}

public class GoToMfaLoginSmsCmd : GoToMfaScreenCmd
{
    public GoToMfaLoginSmsCmd() : base(MfaScreenType.LoginSms)
    {
    }
}

public class GoToMfaLoginRecoveryCodeCmd : GoToMfaScreenCmd
{
    public GoToMfaLoginRecoveryCodeCmd() : base(MfaScreenType.LoginRecoveryCode)
    {
    }
}
