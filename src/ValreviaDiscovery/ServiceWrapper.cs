using System.ServiceModel;

namespace ValreviaDiscovery
{
    /// <summary>
    /// Opens a net.tcp channel to the service of contract T at net.tcp://server:port/T. The
    /// contract requires a session, so the binding is net.tcp; the proxy it returns also
    /// implements IClientChannel.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string server, string port)
        {
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + server + ":" + port + "/" + typeof(T).Name)).CreateChannel();
        }
    }
}
