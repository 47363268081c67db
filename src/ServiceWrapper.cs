using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the net.tcp channel to the application server at net.tcp://host:port/.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            // Data packets travel whole, so the message quotas are raised to the largest size.
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
            ChannelFactory<T> factory = new ChannelFactory<T>(binding, new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            Channel = factory.CreateChannel();
        }
    }
}
