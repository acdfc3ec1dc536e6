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

        /// <param name="valueA">Nombre del endpoint cliente en la configuración</param>
        /// <param name="valueB">Dirección del servicio</param>
        public ServiceWrapper(String valueA, String valueB)
        {
            Channel = new ChannelFactory<T>(valueA, new EndpointAddress(valueB)).CreateChannel();
        }
    }
}
