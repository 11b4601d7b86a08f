using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel to the application server's service T, published at
    /// net.tcp://{host}:{port}/{name of T}.
    /// NetTcp, because the contracts require a session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
