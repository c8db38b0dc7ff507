/*
 * Wraps a Kvaser CAN driver as a Port. Outgoing messages become one frame whose first data byte is
 * the message ID and whose remaining bytes are the payload, addressed to TxID and built as a
 * classic or FD frame, standard or extended, from the Tx settings. Incoming frames are filtered by
 * RxID, frame kind and extended flag, then split into ID byte and payload and handed to the base
 * OnMessageReceived. Connect opens and then connects the driver, and Disconnect undoes both steps.
 */
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.ResponseMessages;
using TorvoTo._1000baseT1.Api.Utils;
using TorvoTo.InterfaceDrivers.Common;
using TorvoTo.InterfaceDrivers.Kvaser;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace TorvoTo._1000baseT1.Api.Connection.Ports
{
    /// <summary>
    /// A port implementation for a CAN connection.
    /// </summary>
    public class CAN : Port
    {
        #region members

        /// <summary>
        /// Single driver instance used by Connect, Disconnect and InternalSend; its FrameReceived
        /// event is the only source of incoming data.
        /// </summary>
        KvaserCanInterface canInterface;

        /// <summary>
        /// The default receiving ID.
        /// </summary>
        public const uint cDefaultRxId = 801;

        /// <summary>
        /// The default transmitting ID.
        /// </summary>
        public const uint cDefaultTxId = 291;

        /// <summary>
        /// The ID mask.
        /// </summary>
        public const uint cIDMask = 0x7FF;

        /// <summary>
        /// The extended ID mask.
        /// </summary>
        public const uint cExtendedIDMask = 0x1FFFFFFF;

        /// <summary>
        /// Transmit settings are read by InternalSend on every send, so a change applies from the
        /// next message on; the defaults give a standard, classic frame with cDefaultTxId.
        /// </summary>
        uint txId = cDefaultTxId;
        bool txExtID = false;
        bool txCANFD = false;

        /// <summary>
        /// Receive filter: a frame is passed on only if identifier, extended flag and frame kind
        /// all match these three values.
        /// </summary>
        uint rxId = cDefaultRxId;
        bool rxExtID = false;
        bool rxCANFD = false;

        #endregion members

        #region properties

        public uint TxID { get => txId; set => txId = value; }

        public bool TxExtID { get => txExtID; set => txExtID = value; }

        public bool TxCANFD { get => txCANFD; set => txCANFD = value; }

        public uint RxID { get => rxId; set => rxId = value; }

        public bool RxExtID { get => rxExtID; set => rxExtID = value; }

        public bool RxCANFD { get => rxCANFD; set => rxCANFD = value; }


        /// <summary>
        /// Write-only; the value goes straight to the driver's Configuration.
        /// </summary>
        public CanInterfaceConfig CanInterfaceConfig { set => canInterface.Configuration = value; }

        public override string PortName => this.canInterface.Name;
        /// <summary>
        /// Requires both states because Connect performs two steps, open and connect.
        /// </summary>
        public override bool IsConnected => canInterface.IsConnected && canInterface.IsOpen;

        #endregion properties

        #region ctors

        /// <summary>
        /// Instantiates a new instance of the <see cref="CAN"/> class.
        /// </summary>
        public CAN(KvaserCanInterface kvaserCanInterface)
        {
            this.canInterface = kvaserCanInterface;
            // Every frame the driver raises goes through CanInterface_FrameReceived, which applies
            // the Rx filter.
            this.canInterface.FrameReceived += this.CanInterface_FrameReceived;
        }

        #endregion ctors

        #region public methods

        public override Task<bool> Connect()
        {
            // Open must succeed before Connect is tried; if it fails, nothing else has changed and
            // false is returned.
            InterfaceResult result = this.canInterface.Open();
            if (result != InterfaceResult.OK)
            {
                return Task.FromResult(false);
            }

            result = canInterface.Connect();
            if (result != InterfaceResult.OK)
            {
                // Closes again so a failed connect does not leave the driver open.
                this.canInterface.Close();
                return Task.FromResult(false);
            }

            // Raised only on success; the failure paths return without notifying.
            InvokePropertyChanged(nameof(CAN.IsConnected));
            
            return Task.FromResult(true);
        }

        public override void Disconnect()
        {
            // Each step is checked before it runs, so calling Disconnect when already closed does
            // nothing; any exception is swallowed and the finally block still raises the
            // IsConnected change.
            try
            {
                if (this.canInterface is not null)
                {
                    if (canInterface.IsConnected)
                    {
                        this.canInterface.Disconnect();
                    }

                    if (canInterface.IsOpen)
                    {
                        this.canInterface.Close();
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                InvokePropertyChanged(nameof(CAN.IsConnected));
            }
        }

        public override string ToString() => PortName;

        #endregion public methods

        #region protected methods

        /// <summary>
        /// Sends data through this instance.
        /// </summary>
        protected override bool InternalSend(MessageID id, byte[] data)
        {
            // The ID is cast to a byte and inserted before the payload: ID byte 5 with data {0xAA,
            // 0xBB} gives frame data {5, 0xAA, 0xBB}.
            var dataList = data.ToList();
            dataList.Insert(0, (byte)id);

            FrameBase frame;
            // TxCANFD chooses the frame type; in both cases TxID is cast to int and IsExtended is
            // taken from TxExtID.
            if (TxCANFD)
            {
                frame = new CanFDFrame((int)TxID, dataList.ToArray(), 0)
                {
                    IsExtended = TxExtID
                };
            }
            else
            {
                frame = new CanFrame((int)TxID, dataList.ToArray(), 0) 
                {
                    IsExtended = TxExtID 
                };
            }

            // A failed transmit raises TransmittingFailed and returns false.
            if (this.canInterface.TransmitFrame(frame) != InterfaceResult.OK)
            {
                InvokeTransmittingFailed();
                return false;
            }
            return true;
        }

        #endregion protected methods

        #region private methods

        /// <summary>
        /// Invoked when data has been received.
        /// </summary>
        private void CanInterface_FrameReceived(FrameBase frame)
        {
            // Checks run in order: identifier first, then frame kind against RxCANFD together with
            // the extended flag.
            if (frame.Identifier != RxID)
            {
                return;
            }

            // A classic frame is accepted only when RxCANFD is false, and an FD frame only when it
            // is true.
            if (frame is CanFrame canFrame)
            {
                if (RxCANFD || canFrame.IsExtended != RxExtID)
                {
                    return;
                }
            }
            if (frame is CanFDFrame canfdFrame)
            {
                if (RxCANFD == false || canfdFrame.IsExtended != RxExtID)
                {
                    return;
                }
            }

            // The first data byte is the message ID and the rest is the payload: {5, 0xAA} gives
            // ID 5 and data {0xAA}, and a one-byte frame gives an empty payload.
            byte[] data = Array.Empty<byte>();
            MessageID id = (MessageID)frame.Data[0];

            if (frame.Data.Length > 1)
            {
                data = frame.Data.SubArray(1, frame.Data.Length - 1);
            }

            OnMessageReceived(id, data);
        }
        #endregion private methods
    }
}
