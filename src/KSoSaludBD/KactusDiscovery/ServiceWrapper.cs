namespace KactusDiscovery
{
    /// <summary>
    /// Abre el canal WCF (net.tcp) hacia el servicio del back end de Kactus
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Canal creado por la fábrica; es también un IClientChannel
        /// </summary>
        public T Channel { get; private set; }

        /// <param name="pServidor">Servidor con su puerto (host:puerto)</param>
        /// <param name="pServicio">Nombre del servicio</param>
        public ServiceWrapper(string pServidor, string pServicio)
        {
            // With no security, this binding has to match the server's. The test server also opens
            // with SecurityMode.None.
            System.ServiceModel.NetTcpBinding binding =
                new System.ServiceModel.NetTcpBinding(System.ServiceModel.SecurityMode.None);
            System.ServiceModel.ChannelFactory<T> factory = new System.ServiceModel.ChannelFactory<T>(binding,
                new System.ServiceModel.EndpointAddress("net.tcp://" + pServidor + "/" + pServicio));
            // The factory is not kept. WCF opens the channel on its first call.
            Channel = factory.CreateChannel();
        }
    }
}
