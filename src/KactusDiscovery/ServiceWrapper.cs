using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel to the application server's service T, published at
    /// net.tcp://{valueA}:{valueB}/{name of T}: valueA is the host, valueB the TCP port.
    /// NetTcp, because the contracts require a session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
