/*
 * Holds classic CAN bit timing, sampling, timeout and echo settings on top of the base bit rate
 * and silent flag; it only stores values.
 */
namespace TorvoTo.InterfaceDrivers.Common
{
    public class CanInterfaceConfig : InterfaceConfigBase
    {
        public int Tseg1 { get; set; }
        public int Tseg2 { get; set; }
        public int SampleCount { get; set; }
        public int SynchronizationJumpWidth { get; set; }
        public long ReadTimeout { get; set; }
        public long WriteTimeout { get; set; }
        public bool TxEcho { get; set; }
        public int NoSamp { get; set; }
    }
}
