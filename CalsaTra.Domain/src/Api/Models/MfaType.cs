namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// The lower-case name is the wire value of the method.
    /// </summary>
    public enum MfaType
    {
        Unknown = -1,
        Totp = 0,
        Sms = 1,
        Recovery = 2
    }
}
