namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Creates the sessionful channel to the application server at net.tcp://{valueA}/{valueB},
    /// where valueA is the server's host:port and valueB the service's path.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
