/*
 * Base of all request messages: a subclass names its MessageID and may override GetBytes, and
 * SendTo passes both to an IPort.
 */
using TorvoTo._1000baseT1.Api.Connection.Ports;

namespace TorvoTo._1000baseT1.Api.RequestMessages
{
    public abstract class RequestMessage
    {
        #region Abstract Public
        public abstract MessageID ID { get; }
        #endregion

        #region Abstract Protected
        /// <summary>
        /// Messages that carry no data inherit this empty payload.
        /// </summary>
        protected virtual byte[] GetBytes() => Array.Empty<byte>();
        #endregion

        #region Ctors
        protected RequestMessage()
        {
        }
        #endregion

        #region Public
        public void SendTo(IPort port)
        {
            // The payload is rebuilt on each call, so property changes made between sends are
            // included.
            port.Send(ID, GetBytes());
        }
        #endregion
    }
}
