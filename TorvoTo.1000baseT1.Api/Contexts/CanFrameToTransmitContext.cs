/*
 * Holds the user's draft of one CAN or CAN FD frame as bindable properties and turns it into a
 * send request. Setters of properties that other values are derived from also raise notifications
 * for TxMaxCanID, TxMaxDLC, TXISOCANFDMODE and TxDataIsEnabled, so dependent bindings refresh.
 * Setting DLC resizes the byte collection to match. CreateCanSendMessageRequest masks out the
 * flags that do not apply to the selected protocol.
 */
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.RequestMessages;
using System.Collections.ObjectModel;
using System.Linq;

namespace TorvoTo._1000baseT1.Api.Contexts
{
    public class CanFrameToTransmitContext : ModelBase
    {
        private bool _RTR;
        private bool _BRS;
        private FrameIdType _TxFrameIdType;
        private CanProtocolType _TXProtocol;
        private uint _CanID;
        private byte _DLC;
        private ObservableCollection<ByteWrapper> _FrameToTransmitData;

        public bool RTR
        {
            get
            {
                return _RTR;
            }
            set
            {
                OnPropertyChanged(ref _RTR, value);
                InvokePropertyChanged(nameof(TxDataIsEnabled));
            }
        }
		
        public bool BRS
        {
            get
            {
                return _BRS;
            }
            set
            {
                OnPropertyChanged(ref _BRS, value);
            }
        }
        public FrameIdType TxFrameIdType
        {
            get
            {
                return _TxFrameIdType;
            }
            set
            {
                OnPropertyChanged(ref _TxFrameIdType, value);
                InvokePropertyChanged(nameof(TxMaxCanID));
            }
        }
        public uint CanID
        {
            get
            {
                return _CanID;
            }
            set
            {
                // The value is not checked against TxMaxCanID here, so a large extended ID keeps
                // its value even after switching to a standard ID.
                OnPropertyChanged(ref _CanID, value);
            }
        }
        public int TxMaxCanID
        {
            get
            {
                // These are the largest 29-bit and 11-bit CAN identifiers. For example, a standard
                // ID tops out at 0x7FF, which is 2047.
                return (TxFrameIdType == FrameIdType.ExtendedID) ? 0x1FFFFFFF : 0x7FF;
            }
        }
        public CanProtocolType TXProtocol
        {
            get
            {
                return _TXProtocol;
            }
            set
            {
                OnPropertyChanged(ref _TXProtocol, value);
                InvokePropertyChanged(nameof(TxMaxDLC));
                InvokePropertyChanged(nameof(TXISOCANFDMODE));
                InvokePropertyChanged(nameof(TxDataIsEnabled));
            }
        }

        public bool TXISOCANFDMODE
        {
            get
            {
                return TXProtocol == CanProtocolType.ISOCANFD;
            }
        }

        public bool TxDataIsEnabled
        {
            get
            {
                // In ISO CAN FD mode data entry is always enabled. In classic mode it is disabled
                // only for remote frames, so classic mode with RTR true gives false.
                return TXISOCANFDMODE || !RTR;
            }
        }
        public byte DLC
        {
            get
            {
                return _DLC;
            }
            set
            {
                // DLC is used directly as a byte count rather than as an encoded length code, so a
                // value of 12 yields 12 data bytes. It is not limited to TxMaxDLC here.
                OnPropertyChanged(ref _DLC, value);

                // Bytes are removed from the end, so shrinking the length from 8 to 3 keeps the
                // first three entered bytes. Growing the length appends new default-constructed
                // ByteWrapper entries.
                while (FrameToTransmitData.Count > value)
                {
                    FrameToTransmitData.RemoveAt(FrameToTransmitData.Count - 1);
                }
                while (FrameToTransmitData.Count < value)
                {
                    FrameToTransmitData.Add(new ByteWrapper());
                }
            }
        }
        public int TxMaxDLC
        {
            get
            {
                return TXProtocol == CanProtocolType.ISOCANFD ? 64 : 8;
            }
        }
        public ObservableCollection<ByteWrapper> FrameToTransmitData
        {
            get
            {
                return _FrameToTransmitData;
            }
            set
            {
                _FrameToTransmitData = value;
            }
        }

        public CanSendMessageRequestMessage CreateCanSendMessageRequest(CanChannelID channelID)
        {
            return new CanSendMessageRequestMessage()
            {
                CanChannelID = channelID,
                FDF = TXProtocol == CanProtocolType.ISOCANFD,
                BRS = BRS && TXISOCANFDMODE,
                RTR = RTR && !TXISOCANFDMODE,
                ExtendedIDUsed = TxFrameIdType == FrameIdType.ExtendedID,
                CanID = CanID,
                FrameData = FrameToTransmitData.Select(x => x.Byte).ToList()
            };
        }

        public CanFrameToTransmitContext()
        {
            // The collection must exist before DLC is first set, because the DLC setter reads and
            // resizes it.
            FrameToTransmitData = new ObservableCollection<ByteWrapper>();
        }
    }
}
