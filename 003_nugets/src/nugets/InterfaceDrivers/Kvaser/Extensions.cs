using Kvaser.CanLib;
using TorvoTo.InterfaceDrivers.Common;
using System;

namespace TorvoTo.InterfaceDrivers.Kvaser
{
    public static class Extensions
    {

        public static InterfaceResult ResultTranslator(this Canlib.canStatus status)
        {
            switch (status)
            {
                case Canlib.canStatus.canOK:
                    return InterfaceResult.Success;
                case Canlib.canStatus.canERR_NOMSG:
                    return InterfaceResult.NoResult;
                default:
                    return InterfaceResult.Failure;
            }
        }

        public static int KvaserValue(this BaudRate baudRate)
        {
            switch (baudRate)
            {
                case BaudRate.baudRate_125Kb:
                    return Canlib.canBITRATE_125K;
                case BaudRate.baudRate_250Kb:
                    return Canlib.canBITRATE_250K;
                case BaudRate.baudRate_500Kb:
                    return Canlib.canBITRATE_500K;
                case BaudRate.baudRate_1Mb:
                    return Canlib.canBITRATE_1M;
                case BaudRate.baudRate_10Kb:
                    return Canlib.canBITRATE_10K;
                case BaudRate.baudRate_50Kb:
                    return Canlib.canBITRATE_50K;
                case BaudRate.baudRate_100Kb:
                    return Canlib.canBITRATE_100K;
                default:
                    throw new Exception($"Value {baudRate} is not valid.");
            }
        }

    }
}
