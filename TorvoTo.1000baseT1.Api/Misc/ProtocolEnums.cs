/*
 * Holds the value sets for cable test results, CAN frame error kinds, CAN protocol and frame ID
 * types, configuration status, direction and general error codes. It also declares an interface
 * for objects that update themselves from a response message.
 */
using System.ComponentModel.DataAnnotations;

namespace TorvoTo._1000baseT1.Api.Misc
{
    public enum CableTestResult : byte
    {
        Ok = 0x00,
        OpenCircuit = 0x01,
        ShortCircuit = 0x02,
        TestFailed = 0x03,
    }

    public enum CanFrameErrorType : byte
    {
        BitStuffError = 0x00,
        FormError = 0x01,
        AcknowledgeError = 0x02,
        BitError = 0x03,
        CRCError = 0x04,
    }

    public enum CanProtocolType : int
    {
        [Display(Name = "CAN 2.0B")] CAN = 0,

        [Display(Name = "CAN FD")] ISOCANFD = 1
    }

    public enum FrameIdType : int
    {
        [Display(Name = "Standard ID")] StandardID = 0,

        [Display(Name = "Extended ID")] ExtendedID = 1,
    }

    /// <summary>
    /// Zero defers the setting to a switch, 1 disables it and 2 enables it.
    /// </summary>
    public enum DeviceConfigurationStatus : byte
    {
        [Display(Name = "Set By Switch")] SetBySwitch = 0,

        Disabled = 1,
        Enabled = 2
    }

    public enum Direction : int
    {
        Rx = 0,
        Tx = 1,
    }

    /// <summary>
    /// The type is int-backed even though every code fits in a byte. Per their display names, codes
    /// 0xA0 to 0xA4 describe problems with a received frame, and 0xF0 to 0xF4 describe channel or
    /// configuration problems.
    /// </summary>
    public enum GeneralErrorType : int
    {
        [Display(Name = "Incorrect end byte on the protocol")]
        IncorectByte = 0xA0,

        [Display(Name = "Bad checksum on the protocol")]
        BadChecksum = 0xA1,

        [Display(Name = "Unknown message ID")]
        UnknownMessageID = 0xA2,

        [Display(Name = "Too large or incorrect data length")]
        IncorrectDataLength = 0xA3,

        [Display(Name = "Invalid data")]
        InvalidData = 0xA4,

        [Display(Name = "Configuration error")]
        ConfigurationError = 0xF0,

        [Display(Name = "Channel is running, channel should be stopped when it is being configured")]
        ChannelIsRunning = 0xF1,

        [Display(Name = "Invalid channel selected – index out of bounds")]
        InvalidChannel = 0xF2,

        [Display(Name = "Channel is not running")]
        ChannelIsNotRunning = 0xF3,

        [Display(Name = "Hardware FIFO is full")]
        HardwareFIFOIsFull = 0xF4,
    }

    /// <summary>
    /// Implementers take a ResponseMessage and update their own state from it; nothing is returned,
    /// so any failure has to show up in that state or as an exception.
    /// </summary>
    public interface IResponseApplicable
    {
        void ApplyResponse(ResponseMessages.ResponseMessage response);
    }
}
