/*
 * Shared enumerations for CAN drivers: CAN FD payload sizes, bit rates for the arbitration and
 * data phases, two sets of status codes, the FD protocol variant and bus state flags. Each numeric
 * value carries its own meaning (bytes, bits per second or a bit mask), so a cast to int gives
 * that number directly.
 */
using System;

namespace TorvoTo.InterfaceDrivers.Common
{
    /// <summary>
    /// Each value is the payload size in bytes; the Display names give the label text for each
    /// choice.
    /// </summary>
    public enum DataLength
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "8")]
        _8 = 8,
        [System.ComponentModel.DataAnnotations.Display(Name = "12")]
        _12 = 12,
        [System.ComponentModel.DataAnnotations.Display(Name = "16")]
        _16 = 16,
        [System.ComponentModel.DataAnnotations.Display(Name = "20")]
        _20 = 20,
        [System.ComponentModel.DataAnnotations.Display(Name = "24")]
        _24 = 24,
        [System.ComponentModel.DataAnnotations.Display(Name = "32")]
        _32 = 32,
        [System.ComponentModel.DataAnnotations.Display(Name = "48")]
        _48 = 48,
        [System.ComponentModel.DataAnnotations.Display(Name = "64")]
        _64 = 64
    }
    /// <summary>
    /// Values are bits per second, so (int)BaudRate._250K is 250000 and can be assigned straight to
    /// InterfaceConfigBase.BaudRate.
    /// </summary>
    public enum BaudRate
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "10K")]
        _10K = 10000,
        [System.ComponentModel.DataAnnotations.Display(Name = "50K")]
        _50K = 50000,
        [System.ComponentModel.DataAnnotations.Display(Name = "100K")]
        _100K = 100000,
        [System.ComponentModel.DataAnnotations.Display(Name = "125K")]
        _125K = 125000,
        [System.ComponentModel.DataAnnotations.Display(Name = "250K")]
        _250K = 250000,
        [System.ComponentModel.DataAnnotations.Display(Name = "500K")]
        _500K = 500000,
        [System.ComponentModel.DataAnnotations.Display(Name = "1M")]
        _1M = 1000000
    }
    /// <summary>
    /// Error codes are zero for success and negative otherwise, unlike InterfaceResult, whose
    /// failures are positive.
    /// </summary>
    public enum InterfaceError
    {
        OK = 0,
        PARAM = -1,
        NOMSG = -2,
        NOTFOUND = -3,
        NOMEM = -4,
        NOCHANNELS = -5,
        INTERRUPTED = -6,
        TIMEOUT = -7,
        NOTINITIALIZED = -8,
        NOHANDLES = -9,
        INVHANDLE = -10,
        INIFILE = -11,
        DRIVER = -12,
        TXBUFOFL = -13,
        RESERVED_1 = -14,
        HARDWARE = -15,
        DYNALOAD = -16,
        DYNALIB = -17,
        DYNAINIT = -18,
        NOT_SUPPORTED = -19,
        RESERVED_5 = -20,
        RESERVED_6 = -21,
        RESERVED_2 = -22,
        DRIVERLOAD = -23,
        DRIVERFAILED = -24,
        NOCONFIGMGR = -25,
        NOCARD = -26,
        RESERVED_7 = -27,
        REGISTRY = -28,
        LICENSE = -29,
        INTERNAL = -30,
        NO_ACCESS = -31,
        NOT_IMPLEMENTED = -32,
        DEVICE_FILE = -33,
        HOST_FILE = -34,
        DISK = -35,
        CRC = -36,
        CONFIG = -37,
        MEMO_FAIL = -38,
        SCRIPT_FAIL = -39,
        SCRIPT_WRONG_VERSION = -40,
        RESERVED = -41,
    };

    /// <summary>
    /// Returned by every IInterface operation; OK is zero and each failure has its own positive
    /// code.
    /// </summary>
    public enum InterfaceResult
    {
        OK = 0x0,
        InterfaceNotPowered = 0x1,
        NotInitialised = 0x2,
        InternalError = 0x3,
        NotFound = 0x4,
        OutOfMemory = 0x5,
        NoAvailableChannels = 0x6,
        Internal3rdPartyDriverError = 0x7,
        FailedToSetBitrate = 0x8,
        Unknown = 0x9,
        InterfaceNotReady = 0xA,
        InterfaceNotConnected = 0xB,
        InterfaceAlreadyConnected = 0xC,
        NoMsg = 0xD,
        ErrorFrame = 0xE,
        ÏnterfaceAlreadyOpened = 0xF,
        InterfaceNotOpened = 0x10
    }

    /// <summary>
    /// Chooses between the ISO and non-ISO CAN FD variants.
    /// </summary>
    public enum FDType
    {
        ISO = 0,
        NONISO = 1
    }

    /// <summary>
    /// Data-phase rates in bits per second, for example _2M is 2000000.
    /// </summary>
    public enum FDBaudRate
    {
        _500K = 500000,
        _1M = 1000000,
        _2M = 2000000,
        _4M = 4000000,
        _8M = 8000000
    }

    public class InterfaceDriversCommonClass
    {
        public InterfaceDriversCommonClass()
        {
        }
    }

    /// <summary>
    /// Members are single bits that can be combined, so one value can report several states at
    /// once.
    /// </summary>
    [Flags]
    public enum InterfaceStateEnum : long
    {
        Error_Passive = 0x01,
        Bus_Off = 0x02,
        Error_Warning = 0x04,
        Error_Active = 0x08,
        Tx_Pending = 0x10,
        Rx_Pending = 0x20,
        Reserved_1 = 0x40,
        TxErr = 0x80,
        RxErr = 0x100,
        Hw_Overrun = 0x200,
        Sw_Overrun = 0x400,
        /// <summary>
        /// 0x600 is Hw_Overrun | Sw_Overrun (0x200 | 0x400), so HasFlag(Overrun) holds only when
        /// both bits are set, while (state &amp; Overrun) != 0 holds for either.
        /// </summary>
        Overrun = 0x600
    }
}
