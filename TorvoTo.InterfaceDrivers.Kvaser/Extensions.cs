/*
 * Converts between this driver's common types and Canlib values: status codes become
 * InterfaceResult values, BaudRate members become Canlib bit-rate constants, and InterfaceError
 * codes become Canlib's error text.
 */
using Kvaser.CanLib;
using TorvoTo.InterfaceDrivers.Common;
using System;

namespace TorvoTo.InterfaceDrivers.Kvaser
{
    public static class Extensions
    {

        /// <summary>
        /// Only canOK and canERR_NOMSG keep a distinct meaning; every other status collapses into
        /// Internal3rdPartyDriverError, so callers lose the specific Canlib code.
        /// </summary>
        public static InterfaceResult ResultTranslator(this Canlib.canStatus status)
        {
            switch (status)
            {
                case Canlib.canStatus.canOK:
                    return InterfaceResult.OK;
                case Canlib.canStatus.canERR_NOMSG:
                    return InterfaceResult.NoMsg;
                default:
                    return InterfaceResult.Internal3rdPartyDriverError;
            }
        }

        /// <summary>
        /// Maps each listed BaudRate to Canlib's predefined bit-rate constant, for example _500K to
        /// canBITRATE_500K; any other value throws.
        /// </summary>
        public static int KvaserValue(this BaudRate baudRate)
        {
            switch (baudRate)
            {
                case BaudRate._125K:
                    return Canlib.canBITRATE_125K;
                case BaudRate._250K:
                    return Canlib.canBITRATE_250K;
                case BaudRate._500K:
                    return Canlib.canBITRATE_500K;
                case BaudRate._1M:
                    return Canlib.canBITRATE_1M;
                case BaudRate._10K:
                    return Canlib.canBITRATE_10K;
                case BaudRate._50K:
                    return Canlib.canBITRATE_50K;
                case BaudRate._100K:
                    return Canlib.canBITRATE_100K;
                default:
                    throw new Exception($"Value {baudRate} is not valid.");
            }
        }

        /// <summary>
        /// Casts the code straight to canStatus, so this relies on InterfaceError values equalling
        /// Canlib status numbers, as the casts from canStatus to InterfaceError elsewhere in the
        /// driver assume.
        /// </summary>
        public static string ResultMessage(this InterfaceError error)
        {
            Canlib.canGetErrorText((Canlib.canStatus)error, out string text);
            return text;
        }

    }
}
