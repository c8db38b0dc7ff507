/*
 * Represents a CAN FD frame on top of FrameBase: the constructor sets identifier and payload and
 * passes the raw time on for conversion, and ToString prints them with the extended and error
 * flags.
 */
using System;

namespace TorvoTo.InterfaceDrivers.Common
{
    public class CanFDFrame: FrameBase
    {
        public bool IsExtended { get; set; }
        public bool BitRateSwitch { get; set; }
        //True if Error Passive else error Active
        public bool IsErrorPassive { get; set; }
        /// <summary>
        /// Read-only and true for every instance.
        /// </summary>
        public bool FDF { get => true; }

        public CanFDFrame(int id, byte[] data, long time):base(time)
        {
            Identifier = id;
            Data = data;
        }
        public override string ToString()
        {
            // String.Join needs a non-null Data array here.
            return $"ID: {Identifier}, FrameLength :{FrameLength}, Data: {{{String.Join(",",Data)}}}, Timestamp: {Timestamp},  IsExtended: {IsExtended}, IsErrorFrame: {IsErrorFrame}";
        }
    }
}
