using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    //--- Conecta un contrato con su servidor de aplicaciones por net.tcp ---
    public class ServiceWrapper<T>
    {
        private T channel;

        //----------------------------------------------------------------------
        #region ServiceWrapper
        /// <summary>
        /// El servicio escucha en net.tcp://servidor:puerto/ con el nombre del contrato.
        /// </summary>
        public ServiceWrapper(String servidor, String puerto)
        {
            // net.tcp da la sesión que el contrato exige
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name);
            channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }

        public T Channel
        {
            get { return channel; }
        }
        #endregion ServiceWrapper
        //----------------------------------------------------------------------
    }
}
