namespace CalsaTra.ServiceContracts.Messaging
{
    /// <summary>
    /// An app message the service answers with a <typeparamref name="TResponse"/>.
    /// </summary>
    public interface IAppQueryRequest<TResponse> : IAppMessage
    {
    }
}
