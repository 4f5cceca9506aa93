namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// Says whether a verification code is an e-mailed code or the account password.
    /// </summary>
    public enum VerificationType
    {
        EmailCode,
        Password
    }
}
