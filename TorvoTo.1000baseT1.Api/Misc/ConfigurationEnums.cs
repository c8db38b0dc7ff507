/*
 * Defines the option sets used to configure the device and its CAN channel. Each member has an
 * explicit numeric value, so the stored number stays fixed if members are reordered. Display
 * attributes give each option the name shown to users. The CAN timing enums also carry a separate
 * protocol index and further attribute values, so a rate's numeric value and the code tied to it
 * through ProtocolValue are not the same number.
 */
using System.ComponentModel.DataAnnotations;

namespace TorvoTo._1000baseT1.Api.Misc
{
    /// <summary>
    /// Value 0 is the "Set By Switch" choice here and in MasterSlaveSelection; values 1 and 2
    /// choose a fixed setting.
    /// </summary>
    public enum SpeedSelection : byte
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "Set By Switch")]
        SetBySwitch = 0x00,

        [System.ComponentModel.DataAnnotations.Display(Name = "100 Mbps")] _100Mbps = 0x01,

        [System.ComponentModel.DataAnnotations.Display(Name = "1000 Mbps")]
        _1000Mbps = 0x02,
    }

    public enum MasterSlaveSelection : byte
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "Set By Switch")]
        SetBySwitch = 0x00,

        [System.ComponentModel.DataAnnotations.Display(Name = "T1 Set As Slave")]
        T1SetAsSlave = 0x01,

        [System.ComponentModel.DataAnnotations.Display(Name = "T1 Set As Master")]
        T1SetAsMaster = 0x02,
    }

    /// <summary>
    /// Zero leaves the user switch unused; 1 and 2 give it a legacy-mode or packet-generator role.
    /// </summary>
    public enum UserSwitch : byte
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "Unused")]
        Unused = 0x00,

        [System.ComponentModel.DataAnnotations.Display(Name = "Legacy Mode")]
        LegacyMode = 0x01,

        [System.ComponentModel.DataAnnotations.Display(Name = "Packet Generator")]
        PacketGenerator = 0x02,
    }

    /// <summary>
    /// Values run without gaps from 0, normal operation, to 6; the display name of TestMode6
    /// describes a scrambler bypass and not a numbered mode.
    /// </summary>
    public enum TestMode100 : byte
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "Normal Operation")]
        NoMode = 0x00,

        [System.ComponentModel.DataAnnotations.Display(Name = "Test Mode 1")]
        TestMode1 = 0x01,

        [System.ComponentModel.DataAnnotations.Display(Name = "Test Mode 2")]
        TestMode2 = 0x02,

        [System.ComponentModel.DataAnnotations.Display(Name = "Test Mode 3")]
        TestMode3 = 0x03,

        [System.ComponentModel.DataAnnotations.Display(Name = "Test Mode 4")]
        TestMode4 = 0x04,

        [System.ComponentModel.DataAnnotations.Display(Name = "Test Mode 5")]
        TestMode5 = 0x05,

        [System.ComponentModel.DataAnnotations.Display(Name = "Scrambler and Descrambler Bypassed")]
        TestMode6 = 0x06,
    }

    /// <summary>
    /// There is no member for 3, so casting 3 to this enum gives a value that is not defined; the
    /// numbered modes are 1, 2 and 4 to 7.
    /// </summary>
    public enum TestMode1000 : byte
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "Normal Operation")]
        NoMode = 0x00,

        [System.ComponentModel.DataAnnotations.Display(Name = "Test Mode 1")]
        TestMode1 = 0x01,

        [System.ComponentModel.DataAnnotations.Display(Name = "Test Mode 2")]
        TestMode2 = 0x02,

        [System.ComponentModel.DataAnnotations.Display(Name = "Test Mode 4")]
        TestMode4 = 0x04,

        [System.ComponentModel.DataAnnotations.Display(Name = "Test Mode 5")]
        TestMode5 = 0x05,

        [System.ComponentModel.DataAnnotations.Display(Name = "Test Mode 6")]
        TestMode6 = 0x06,

        [System.ComponentModel.DataAnnotations.Display(Name = "Test Mode 7")]
        TestMode7 = 0x07,
    }

    /// <summary>
    /// Unknown (254) and All (255) are marked for internal use and sit well apart from the real
    /// interface types RS232 (0) and CAN (1); the DefaultValue attribute names Unknown as the
    /// default.
    /// </summary>
    [System.ComponentModel.DefaultValue(InterfaceType.Unknown)]
    public enum InterfaceType : int
    {
        [Utils.InternalUsage] Unknown = 254,
        [Utils.InternalUsage] All = 255,
        RS232 = 0,
        CAN = 1,
    }

    /// <summary>
    /// Each member's value is the rate in bits per second, so casting to int yields the rate
    /// directly, e.g. RS232_921600 gives 921600.
    /// </summary>
    [System.ComponentModel.DefaultValue(RS232BaudRate.RS232_115200)]
    public enum RS232BaudRate : int
    {
        [Display(Name = "19200")] RS232_19200 = 19200,

        [Display(Name = "115200")] RS232_115200 = 115200,

        [Display(Name = "230400")] RS232_230400 = 230400,

        [Display(Name = "460800")] RS232_460800 = 460800,

        [Display(Name = "921600")] RS232_921600 = 921600,
    }

    /// <summary>
    /// The member value is the rate in bits per second, while ProtocolValue assigns the index 0 to
    /// 3; for example, CAN_500K is 500000 but has protocol value 2. All four rates carry
    /// CanBaudRateProperties(40).
    /// </summary>
    [System.ComponentModel.DefaultValue(CanArbitrationBaudRate.CAN_500K)]
    public enum CanArbitrationBaudRate : int
    {
        [Display(Name = "125K")]
        [Utils.ProtocolValue(0)]
        [Utils.CanBaudRateProperties(40)]
        CAN_125K = 125000,

        [Display(Name = "250K")]
        [Utils.ProtocolValue(1)]
        [Utils.CanBaudRateProperties(40)]
        CAN_250K = 250000,

        [Display(Name = "500K")]
        [Utils.ProtocolValue(2)]
        [Utils.CanBaudRateProperties(40)]
        CAN_500K = 500000,

        [Display(Name = "1M")]
        [Utils.ProtocolValue(3)]
        [Utils.CanBaudRateProperties(40)]
        CAN_1M = 1000000,
    }

    /// <summary>
    /// ProtocolValue again runs from 0 to 3, starting at 1M. The CanBaudRateProperties argument
    /// falls from 40 to 20 and then to 10 as the rate climbs to 4M and 8M. Unlike the arbitration
    /// rate, this enum has no DefaultValue attribute.
    /// </summary>
    public enum CanDataBaudRate : int
    {
        [Display(Name = "1M")]
        [Utils.ProtocolValue(0)]
        [Utils.CanBaudRateProperties(40)]
        CAN_1M = 1000000,

        [Display(Name = "2M")]
        [Utils.ProtocolValue(1)]
        [Utils.CanBaudRateProperties(40)]
        CAN_2M = 2000000,

        [Display(Name = "4M")]
        [Utils.ProtocolValue(2)]
        [Utils.CanBaudRateProperties(20)]
        CAN_4M = 4000000,

        [Display(Name = "8M")]
        [Utils.ProtocolValue(3)]
        [Utils.CanBaudRateProperties(10)]
        CAN_8M = 8000000,
    }

    /// <summary>
    /// The member value equals its ProtocolValue, and SamplePointProperties holds the fraction
    /// behind the display name. The fractions run from 0.6 to 0.9 in steps of 0.025, e.g.
    /// Percent72_5 is 5 and 0.725. Display names use a comma as the decimal separator.
    /// </summary>
    public enum SamplePoint : int
    {
        [Display(Name = "60%")]
        [Utils.ProtocolValue(0)]
        [Utils.SamplePointProperties(0.6)]
        Percent60 = 0,

        [Display(Name = "62,5%")]
        [Utils.ProtocolValue(1)]
        [Utils.SamplePointProperties(0.625)]
        Percent62_5 = 1,

        [Display(Name = "65%")]
        [Utils.ProtocolValue(2)]
        [Utils.SamplePointProperties(0.65)]
        Percent65 = 2,

        [Display(Name = "67,5%")]
        [Utils.ProtocolValue(3)]
        [Utils.SamplePointProperties(0.675)]
        Percent67_5 = 3,

        [Display(Name = "70%")]
        [Utils.ProtocolValue(4)]
        [Utils.SamplePointProperties(0.7)]
        Percent70 = 4,

        [Display(Name = "72,5%")]
        [Utils.ProtocolValue(5)]
        [Utils.SamplePointProperties(0.725)]
        Percent72_5 = 5,

        [Display(Name = "75%")]
        [Utils.ProtocolValue(6)]
        [Utils.SamplePointProperties(0.75)]
        Percent75 = 6,

        [Display(Name = "77,5%")]
        [Utils.ProtocolValue(7)]
        [Utils.SamplePointProperties(0.775)]
        Percent77_5 = 7,

        [Display(Name = "80%")]
        [Utils.ProtocolValue(8)]
        [Utils.SamplePointProperties(0.8)]
        Percent80 = 8,

        [Display(Name = "82,5%")]
        [Utils.ProtocolValue(9)]
        [Utils.SamplePointProperties(0.825)]
        Percent82_5 = 9,

        [Display(Name = "85%")]
        [Utils.ProtocolValue(10)]
        [Utils.SamplePointProperties(0.85)]
        Percent85 = 10,

        [Display(Name = "87,5%")]
        [Utils.ProtocolValue(11)]
        [Utils.SamplePointProperties(0.875)]
        Percent87_5 = 11,

        [Display(Name = "90%")]
        [Utils.ProtocolValue(12)]
        [Utils.SamplePointProperties(0.9)]
        Percent90 = 12,
    }

    /// <summary>
    /// Only one channel is defined, with ID 0.
    /// </summary>
    public enum CanChannelID : byte
    {
        CAN1 = 0x00
    }
}
