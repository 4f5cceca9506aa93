namespace CalsaTra.Infrastructure.Api.Models
{
    /// <summary>
    /// The secret a new authenticator app is set up with.
    /// </summary>
    public class TotpSetup
    {
        public string Token { get; set; }
    }
}
