namespace CalsaTra.ServiceContracts.Messaging
{
    /// <summary>
    /// An app command whose reply waits for the user, so it is sent without the usual timeout.
    /// </summary>
    public interface IWaitsForUserInteraction
    {
    }
}
