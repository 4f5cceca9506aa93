namespace CalsaTra.Mfa.Enable.Events;

/// <summary>
/// The authenticator secret the user was shown; the code typed next is checked against it.
/// </summary>
public class TotpSecretReceivedEvent
{
    public TotpSecretReceivedEvent(string totpSecret)
    {
        TotpSecret = totpSecret;
    }

    public string TotpSecret { get; }
}
