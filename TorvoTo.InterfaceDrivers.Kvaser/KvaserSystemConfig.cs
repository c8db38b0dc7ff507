namespace TorvoTo.InterfaceDrivers.Kvaser
{
    /// <summary>
    /// Plain settings holder; the ranges documented below are not checked by these setters.
    /// </summary>
    public class KvaserSystemConfig
    {
        /// <summary>
        /// between -1 and 9999. If negative value USB throttle is ignored
        /// </summary>
        public int UsbThrottle { get; set; }

        /// <summary>
        /// wait time (milliseconds) after data transmit, to prevent device lockup on serveral drivers (between 0 and 65535)
        /// </summary>
        public ushort TxWaitCount { get; set; }

    }
}
