/*
 * Adds CAN FD data-phase bit rate and timing to the classic CAN settings, plus casts from the base
 * config type.
 */
namespace TorvoTo.InterfaceDrivers.Common
{
    public class CanFDInterfaceConfig: CanInterfaceConfig
    {
        public FDType FDType { get; set; }
        public int DataPhaseBaudRate { get; set; }
        public int Tseg1_FD { get; set; }
        public int Tseg2_FD { get; set; }
        public int SynchronizationJumpWidth_FD { get; set; }
    }

    public static class Extensions
    {
        /// <summary>
        /// Uses 'as', so a config of another type yields null rather than throwing.
        /// </summary>
        public static CanFDInterfaceConfig AsCanFDConfig(this InterfaceConfigBase config) => config as CanFDInterfaceConfig;
        public static CanInterfaceConfig AsCanConfig(this InterfaceConfigBase config) => config as CanInterfaceConfig;
    }
}
