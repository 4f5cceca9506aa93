namespace CalsaTra.ServiceContracts.Messaging
{
    /// <summary>
    /// A service message that is never replayed to an app that starts later.
    /// </summary>
    public interface INotResendable
    {
    }
}
