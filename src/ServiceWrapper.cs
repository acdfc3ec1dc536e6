using System;

using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal WCF del contrato T con el endpoint de la configuración y la dirección dadas
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Proxy WCF del cliente; implementa IClientChannel
        /// </summary>
        public T Channel { get; private set; }

        /// <param name="endpointName">Nombre del endpoint cliente en la configuración</param>
        /// <param name="address">Dirección del servicio</param>
        public ServiceWrapper(String endpointName, String address)
        {
            Channel = new ChannelFactory<T>(endpointName, new EndpointAddress(address)).CreateChannel();
        }
    }
}
