namespace CalsaTra.ServiceContracts.Messaging
{
    /// <summary>
    /// A message the app sends to the service.
    /// </summary>
    public interface IAppMessage
    {
    }
}
