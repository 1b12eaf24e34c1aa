using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string direccion, string servicio)
        {
            // Security must match the server endpoint, and the stub host also opens net.tcp with
            // SecurityMode.None.
            var binding = new NetTcpBinding(SecurityMode.None);
            var factory = new ChannelFactory<T>(binding, new EndpointAddress("net.tcp://" + direccion + "/" + servicio));
            Channel = factory.CreateChannel();
        }
    }
}
