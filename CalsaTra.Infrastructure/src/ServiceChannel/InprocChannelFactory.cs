using System.ServiceModel;

namespace CalsaTra.Infrastructure.ServiceChannel
{
    public class InprocChannelFactory : IInprocChannelFactory
    {
        public SafeChannel<T> Create<T>(string endpoint, object callback) where T : class
        {
            // The callback object is wrapped in an InstanceContext so the service can call it back
            // over the same duplex channel; the callback object must implement the contract's
            // callback interface.
            var duplexChannelFactory = new DuplexChannelFactory<T>(
                new InstanceContext(callback),
                new NetNamedPipeBinding(),
                GetEndPointAddress(endpoint)
            );

            return new SafeChannel<T>(duplexChannelFactory.CreateChannel());
        }

        public SafeChannel<T> Create<T>(string endpoint) where T : class
        {
            // Neither factory is kept or closed here; only the channel it creates is handed back
            // inside the SafeChannel.
            var channelFactory = new ChannelFactory<T>(
                new NetNamedPipeBinding(),
                GetEndPointAddress(endpoint)
            );

            return new SafeChannel<T>(channelFactory.CreateChannel());
        }

        private static EndpointAddress GetEndPointAddress(string endpointName)
        {
            return new EndpointAddress($"net.pipe://localhost/{endpointName}");
        }
    }
}
