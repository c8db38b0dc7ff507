/*
 * Base class for ports. It holds the delegates behind the two events, routes Send to the
 * subclass's InternalSend, and gives subclasses helpers to raise those events. Raw received bytes
 * are turned into a ResponseMessage through ResponseMessage.Create before subscribers see them.
 */
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.ResponseMessages;
using System;
using System.Threading.Tasks;

namespace TorvoTo._1000baseT1.Api.Connection.Ports
{
    /// <summary>
    /// Base class for a port.
    /// </summary>
    public abstract class Port : ModelBase, IPort
    {
        #region members

        Action<ResponseMessage>? msgCallback;
        Action? failedTransmitCallback;

        #endregion members

        #region properties
        public abstract bool IsConnected { get; }
        public abstract string PortName { get; }
        #endregion properties

        #region events
        public event Action<ResponseMessage> ResponseMessageReceived
        {
            add => msgCallback += value;
            remove => msgCallback -= value;
        }

        public event Action TransmittingFailed
        {
            add => failedTransmitCallback += value;
            remove => failedTransmitCallback -= value;
        }

        #endregion events

        #region public methods

        public abstract Task<bool> Connect();

        public abstract void Disconnect();

        /// <summary>
        /// The bool returned by InternalSend is dropped; callers learn of a failure only if the
        /// subclass raises TransmittingFailed.
        /// </summary>
        public void Send(MessageID id, byte[] data)
        {
            InternalSend(id, data);
        }

        #endregion public methods

        #region protected methods

        protected abstract bool InternalSend(MessageID id, byte[] data);

        /// <summary>
        /// When there are no subscribers, the ?. skips the call, so no ResponseMessage is created.
        /// </summary>
        protected void OnMessageReceived(MessageID messageID, byte[] messageData)
        {
            msgCallback?.Invoke(ResponseMessage.Create(messageID, messageData));
        }
        protected void InvokeTransmittingFailed()
        {
            failedTransmitCallback?.Invoke();
        }
        #endregion protected methods
    }
}
