/*
 * MFA screens: Setup members cover app and SMS enrollment, and Login members cover app, SMS and
 * recovery-code sign-in.
 */
namespace CalsaTra.Mfa
{
    public enum MfaScreenType
    {
        SetupChooseMethod,
        SetupAppIntro,
        SetupAppScanCode,
        SetupAppVerify,
        SetupRecoveryCodes,
        SetupSmsPhoneNumber,
        SetupSmsVerify,
        LoginApp,
        LoginSms,
        LoginRecoveryCode
    }
}
