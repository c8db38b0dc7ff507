using TorvoTo._1000baseT1.Api.ResponseMessages;
using System;
using System.Threading.Tasks;

namespace TorvoTo._1000baseT1.Api.Connection.Ports
{
    /// <summary>
    /// Interface for defining a port connection.
    /// </summary>
    public interface IPort
    {
        #region properties
        /// <summary>
        /// Connector reads this for its own IsConnected and to decide whether Disconnect does
        /// anything. ConnectionInterfaceBase keeps its port list unchanged while the selected port
        /// reports true.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Used to find a port again after the port list is rebuilt and to restore a saved
        /// selection.
        /// </summary>
        string PortName { get; }
        #endregion properties

        #region events

        /// <summary>
        /// Invoked when transmitting data has failed.
        /// </summary>
        event Action TransmittingFailed;

        /// <summary>
        /// Invoked when a response message has been received.
        /// </summary>
        event Action<ResponseMessage> ResponseMessageReceived;
        #endregion events

        #region methods

        /// <summary>
        /// Connects to the defined interface.
        /// </summary>
        Task<bool> Connect();

        /// <summary>
        /// Disconnects from the defined interface.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Sends data with the given ID over the defined interface.
        /// </summary>
        void Send(MessageID id, byte[] data);

        /// <summary>
        /// Sends an empty data packet over the defined interface.
        /// </summary>
        public void Send(MessageID id) => Send(id, Array.Empty<byte>());

        #endregion methods
    }
}
