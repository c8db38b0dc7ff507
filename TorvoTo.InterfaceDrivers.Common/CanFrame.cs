/*
 * Represents a classic CAN frame: the constructor sets identifier and payload and hands the time
 * to FrameBase, and ToString adds the remote and extended flags.
 */
using System;

namespace TorvoTo.InterfaceDrivers.Common
{
    public class CanFrame: FrameBase
    {
        public bool IsRemote { get; set; }
        public bool IsExtended { get; set; }

        public CanFrame(int id, byte[] data, long time) : base(time)
        {
            Identifier = id;
            Data = data;
        }

        public override string ToString()
        {
            // Data must be non-null, or String.Join throws.
            return $"ID: {Identifier}, FrameLength :{FrameLength}, Data: {{{String.Join(",", Data)}}}, Timestamp: {Timestamp}, IsRemote: {IsRemote}, IsExtended: {IsExtended}, IsErrorFrame: {IsErrorFrame}";
        }
    }
}
