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

    public interface IOAuthSecretFactory
    {
        IOAuthSecret Create();
    }
}
