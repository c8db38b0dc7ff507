using System;
using System.Linq;

using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;

namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    public class CanReceivedMessageResponseMessage : CanChannelIDResponseMessage
    {
        /// <summary>
        /// Frame type direction.
        /// 
        /// Transmit = Message was sent to the adpater.
        /// Receive = Message was received by the adapter.
        /// </summary>
        public Direction Direction { get; private set; }

        /// <summary>
        /// CAN FD format is used.
        /// </summary>
        public bool FDF { get; private set; }

        /// <summary>
        /// error frame detected (sender is error active)
        /// </summary>
        public bool ESI { get; private set; }

        /// <summary>
        /// bit rate switching has been used
        /// </summary>
        public bool BRS { get; private set; }

        /// <summary>
        /// remote transmission request CAN Std Only
        /// </summary>
        public bool RTR { get; private set; }

        /// <summary>
        /// Indicates if the ID type is extended.
        /// </summary>
        public bool ExtendedIDUsed { get; private set; }

        /// <summary>
        /// Time from power on.
        /// </summary>
        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// CAN ID
        /// </summary>
        public uint CanID { get; private set; }

        /// <summary>
        /// Data length.
        /// </summary>
        public byte DLC { get; private set; }
        
        /// <summary>
        /// Frame data.
        /// </summary>
        public byte[] FrameData { get; private set; }

        protected override void ExtractValues()
        {
            base.ExtractValues();

            // Only CanReceivedMessage is Rx; every other ID sharing this class is Tx.
            Direction = ID == MessageID.CanReceivedMessage ? Direction.Rx : Direction.Tx;

            // Byte 1 must exist before the flags are read. The full length is only known once
            // ExtendedIDUsed is decoded.
            CheckDataLengthAtLeast(2);
            var frameSpecification = Data[1];
            FDF = frameSpecification.GetBit(4);
            ESI = frameSpecification.GetBit(3);
            BRS = frameSpecification.GetBit(2);
            RTR = frameSpecification.GetBit(1);
            ExtendedIDUsed = frameSpecification.GetBit(0);

            CheckDataLengthAtLeast(10);
            // Bytes 2-9 hold a counter in 10 ns units. Dividing by 10 gives 100 ns ticks counted
            // from DateTime.MinValue.
            Timestamp = new DateTime(BitConverter.ToInt64(Data, 2) / 10);

            int dlcPosition = 0;
            // Extended IDs occupy bytes 10-13 with the DLC at 14. Standard IDs occupy 10-11 with
            // the DLC at 12.
            if (ExtendedIDUsed)
            {
                CheckDataLengthAtLeast(15);
                CanID = BitConverter.ToUInt32(Data, 10);
                dlcPosition = 14;
            }
            else
            {
                CheckDataLengthAtLeast(13);
                CanID = BitConverter.ToUInt16(Data, 10);
                dlcPosition = 12;
            }

            DLC = Data[dlcPosition];
            // DLC is treated as a plain byte count. An extended frame with DLC 4 must be exactly
            // 19 bytes.
            CheckDataLength(dlcPosition + 1 + DLC);
            // The exact length check above makes this exactly DLC bytes.
            FrameData = Data.Skip(dlcPosition + 1).ToArray();
        }
    }
}
