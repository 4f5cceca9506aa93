namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// What the push-notification client needs to connect: the broker address and its
    /// credentials.
    /// </summary>
    public class NotificationTokens
    {
        public string Endpoint { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
