/*
 * Translates between the integer message flags that Canlib reads and writes and the boolean
 * properties of CanFrame and CanFDFrame, with the Flags enum naming the individual bits.
 * ResolveKvaserFlags unpacks received flags, and GetKvaserFlags packs them for outgoing frames.
 */
using Kvaser.CanLib;
using TorvoTo.InterfaceDrivers.Common;
using System;

namespace TorvoTo.InterfaceDrivers.Kvaser
{
    public static class Helper
    {
        [Flags]
        public enum Flags
        {
            RTR = 1,
            STD = 2,
            EXT = 4,
            WAKEUP = 8,
            ERROR_FRAME = 32,
            FDF = 65536,
            BRS = 131072,
            ESI = 262144
        }

        /// <summary>
        /// Classic frames read only the error, extended and remote bits; for example, flags 5
        /// (EXT|RTR) sets IsExtended and IsRemote and leaves IsErrorFrame false.
        /// </summary>
        public static void ResolveKvaserFlags(this CanFrame frame, int flags)
        {
            frame.IsErrorFrame = ((Flags)flags).HasFlag(Flags.ERROR_FRAME);
            frame.IsExtended = ((Flags)flags).HasFlag(Flags.EXT);
            frame.IsRemote = ((Flags)flags).HasFlag(Flags.RTR);
        }

        /// <summary>
        /// FD frames have no remote flag; ESI becomes IsErrorPassive and BRS becomes BitRateSwitch.
        /// </summary>
        public static void ResolveKvaserFlags(this CanFDFrame frame, int flags)
        {
            frame.IsErrorFrame = ((Flags)flags).HasFlag(Flags.ERROR_FRAME);
            frame.IsExtended = ((Flags)flags).HasFlag(Flags.EXT);
            frame.IsErrorPassive = ((Flags)flags).HasFlag(Flags.ESI);
            frame.BitRateSwitch = ((Flags)flags).HasFlag(Flags.BRS);
        }

        public static int GetKvaserFlags(this CanFrame frame)
        {
            int flags = 0;

            if (frame.IsErrorFrame)
                flags |= (int)Flags.ERROR_FRAME;

            if (frame.IsExtended)
                flags |= (int)Flags.EXT;

            if (frame.IsRemote)
                flags |= (int)Flags.RTR;
            return flags;
        }

        /// <summary>
        /// FDF is set unconditionally so that Canlib sends an FD frame; for example, an extended
        /// frame with BitRateSwitch yields 65536|131072|4 = 196612.
        /// </summary>
        public static int GetKvaserFlags(this CanFDFrame frame)
        {
            int flags = (int)Flags.FDF;

            if (frame.BitRateSwitch)
                flags |= (int)Flags.BRS;

            if (frame.IsErrorFrame)
                flags |= (int)Flags.ERROR_FRAME;

            if (frame.IsExtended)
                flags |= (int)Flags.EXT;

            return flags;
        }
    }
}
