namespace CalsaTra.Domain.User
{
    /// <summary>
    /// A one-time secret for a third-party sign-in: its hash goes out first, the secret itself
    /// proves the exchange later.
    /// </summary>
    public interface IOAuthSecret
    {
        byte[] Secret { get; }
        byte[] SecretHash { get; }
    }

    /// <summary>
    /// Creates a new secret for each third-party sign-in.
    /// </summary>
    public interface IOAuthSecretFactory
    {
        IOAuthSecret Create();
    }
}
