/*
 * Settings shared by every interface type.
 */
namespace TorvoTo.InterfaceDrivers.Common
{
    public class InterfaceConfigBase
    {
        /// <summary>
        /// In bit/s, matching BaudRate._500K.
        /// </summary>
        public int BaudRate { get; set; } = 500000;
        public bool SilentMode { get; set; }
    }
}
