namespace CalsaTra.Infrastructure.Api.Handlers
{
    /// <summary>
    /// The MFA setup token of the last response that demanded MFA setup; null when there is none.
    /// </summary>
    public class MfaSetupTokenStorage
    {
        public string MfaSetupToken { get; set; }
    }
}
