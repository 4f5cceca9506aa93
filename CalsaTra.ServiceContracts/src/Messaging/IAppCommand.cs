namespace CalsaTra.ServiceContracts.Messaging
{
    /// <summary>
    /// An app message whose reply carries no data.
    /// </summary>
    public interface IAppCommand : IAppMessage
    {
    }
}
