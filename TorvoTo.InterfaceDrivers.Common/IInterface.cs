/*
 * Contract for one driver channel: open, close, connect, disconnect and transmit calls report
 * through InterfaceResult, and received frames arrive through the FrameReceived event.
 */
namespace TorvoTo.InterfaceDrivers.Common
{
    public interface IInterface
    {
        event FrameReceivedDelegate FrameReceived;
        bool IsConnected { get; }
        bool IsOpen { get; }
        string Name { get; }
        int ChannelID { get; }
        long SerialNumber { get; }
        /// <summary>
        /// Typed as the base config; the As* extensions cast it to the CAN or CAN FD form.
        /// </summary>
        InterfaceConfigBase Configuration { get ; set ; }

        InterfaceResult Open();
        InterfaceResult Close();
        InterfaceResult Connect();
        InterfaceResult Disconnect();
        InterfaceResult TransmitFrame(FrameBase frame, bool ignoreWriteSync = false);
        InterfaceResult TransmitWriteSync();
    }
}
