namespace CalsaTra.ServiceContracts.Messaging
{
    /// <summary>
    /// A message the service publishes to the apps.
    /// </summary>
    public interface IServiceMessage
    {
    }
}
