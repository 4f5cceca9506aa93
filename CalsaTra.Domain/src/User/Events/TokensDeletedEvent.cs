namespace CalsaTra.Domain.User.Events
{
    /// <summary>
    /// The stored API tokens are gone, whoever removed them.
    /// </summary>
    public class TokensDeletedEvent
    {
    }
}
