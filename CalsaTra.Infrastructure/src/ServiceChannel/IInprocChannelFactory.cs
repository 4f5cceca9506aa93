namespace CalsaTra.Infrastructure.ServiceChannel
{
    public interface IInprocChannelFactory
    {
        /// <summary>
        /// The callback overload serves contracts that call back into the client. The endpoint is a
        /// name such as "CalsaTra/AlwaysOnVpnService".
        /// </summary>
        SafeChannel<T> Create<T>(string endpoint, object callback) where T : class;
        SafeChannel<T> Create<T>(string endpoint) where T : class;
    }
}
