/*
 * Signature for FrameReceived handlers, called with one received frame.
 */
namespace TorvoTo.InterfaceDrivers.Common
{
    public delegate void FrameReceivedDelegate(FrameBase frame);
}
