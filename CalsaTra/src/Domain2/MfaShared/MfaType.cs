/*
 * Multi-factor kinds; Unknown is -1, so default(MfaType) is Totp.
 */
namespace CalsaTra.Domain2.MfaShared
{
    public enum MfaType
    {
        Unknown = -1,
        Totp = 0,
        Sms = 1,
        Recovery = 2
    }
}
