/*
 * Configures a CAN connection on Kvaser hardware. The properties below hold the protocol,
 * bit-timing and transmit/receive identifier settings, and Connect copies them onto the selected
 * CAN port just before the base class opens it. Bit timing comes from the chosen baud-rate and
 * sample-point enum values through their attributes. These values give the time-segment lengths
 * for the arbitration phase and, for ISO CAN FD, also for the data phase. GetParameters and
 * SetParameters move the same settings to and from a serializable snapshot that refers to a port
 * by name. Available ports are built by enumerating Kvaser interfaces.
 */
using TorvoTo._1000baseT1.Api.Connection.Ports;
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;
using TorvoTo.InterfaceDrivers.Common;
using TorvoTo.InterfaceDrivers.Kvaser;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace TorvoTo._1000baseT1.Api.Connection
{
    /// <summary>
    /// The attribute tags this type with InterfaceType.CAN, so the base class's reflection lookup
    /// maps that interface type to this class.
    /// </summary>
    [ConnectionInterfaceBase.ConnectionInterfaceAttribute(InterfaceType.CAN)]
    public class CANConnectionInterface : ConnectionInterfaceBase
    {
        #region Parameters
        /// <summary>
        /// Each setting starts at its enum's default from EnumUtils and is set through
        /// OnPropertyChanged so bound views see changes; none of them reach the port until Connect
        /// runs.
        /// </summary>
        private CanProtocolType _protocolType = EnumUtils.GetDefaultValue<CanProtocolType>();
        public CanProtocolType ProtocolType { get => _protocolType; set => OnPropertyChanged(ref _protocolType, value); }

        private SamplePoint _arbitrationSamplePoint = EnumUtils.GetDefaultValue<SamplePoint>();
        public SamplePoint ArbitrationSamplePoint { get => _arbitrationSamplePoint; set => OnPropertyChanged(ref _arbitrationSamplePoint, value); }

        private CanArbitrationBaudRate _arbitrationBaudRate = EnumUtils.GetDefaultValue<CanArbitrationBaudRate>();
        public CanArbitrationBaudRate ArbitrationBaudRate { get => _arbitrationBaudRate; set => OnPropertyChanged(ref _arbitrationBaudRate, value); }

        private SamplePoint _dataSamplePoint = EnumUtils.GetDefaultValue<SamplePoint>();
        public SamplePoint DataSamplePoint { get => _dataSamplePoint; set => OnPropertyChanged(ref _dataSamplePoint, value); }

        private CanDataBaudRate _dataBaudRate = EnumUtils.GetDefaultValue<CanDataBaudRate>();
        public CanDataBaudRate DataBaudRate { get => _dataBaudRate; set => OnPropertyChanged(ref _dataBaudRate, value); }

        /// <summary>
        /// Identifiers start from the default constants on CAN; the matching UseExtendedID flag is
        /// passed to the port alongside each one.
        /// </summary>
        private uint _txID = CAN.cDefaultTxId;
        public uint TxID { get => _txID; set => OnPropertyChanged(ref _txID, value); }

        private bool _txUseExtendedID;
        public bool TxUseExtendedID { get => _txUseExtendedID; set => OnPropertyChanged(ref _txUseExtendedID, value); }

        /// <summary>
        /// TxCANFD and RxCANFD are only requests: Connect passes them on when ProtocolType is
        /// ISOCANFD and sends false to the port otherwise.
        /// </summary>
        private bool _txCANFD;
        public bool TxCANFD { get => _txCANFD; set => OnPropertyChanged(ref _txCANFD, value); }

        private uint _rxID = CAN.cDefaultRxId;
        public uint RxID { get => _rxID; set => OnPropertyChanged(ref _rxID, value); }

        private bool _rxUseExtendedID;
        public bool RxUseExtendedID { get => _rxUseExtendedID; set => OnPropertyChanged(ref _rxUseExtendedID, value); }

        private bool _rxCANFD;
        public bool RxCANFD { get => _rxCANFD; set => OnPropertyChanged(ref _rxCANFD, value); }

        /// <summary>
        /// A plain snapshot of the settings plus the port name, marked Serializable so it can be
        /// stored and later replayed through SetParameters.
        /// </summary>
        [Serializable]
        public class CANConnectionInterfaceParameters
        {
            /// <summary>
            /// Holds an empty string when no port was selected at snapshot time.
            /// </summary>
            public string SelectedPortName { get; set; }

            public CanProtocolType ProtocolType { get; set; }

            public SamplePoint ArbitrationSamplePoint { get; set; }

            public CanArbitrationBaudRate ArbitrationBaudRate { get; set; }

            public SamplePoint DataSamplePoint { get; set; }

            public CanDataBaudRate DataBaudRate { get; set; }

            public uint TxID { get; set; }

            public bool TxUseExtendedID { get; set; }

            public bool TxCANFD { get; set; }

            public uint RxID { get; set; }

            public bool RxUseExtendedID { get; set; }

            public bool RxCANFD { get; set; }
        }
        #endregion

        public override async Task<bool> Connect()
        {
            // Returns false without configuring anything when nothing is selected or the selection
            // is not a CAN port.
            if (!(SelectedConnection is CAN can))
            {
                return false;
            }

            // All settings are pushed to the port before base.Connect opens it, so the port gets
            // the values current at this call.
            can.CanInterfaceConfig = CreateCANInterfaceConfig();
            can.TxID = TxID;
            can.TxExtID = TxUseExtendedID;
            can.TxCANFD = ProtocolType == CanProtocolType.ISOCANFD && TxCANFD;

            can.RxID = RxID;
            can.RxExtID = RxUseExtendedID;
            can.RxCANFD = ProtocolType == CanProtocolType.ISOCANFD && RxCANFD;

            return await base.Connect();
        }

        public CANConnectionInterfaceParameters GetParameters() => new()
        {
            SelectedPortName = SelectedConnection?.PortName ?? string.Empty,

            ProtocolType = ProtocolType,
            ArbitrationSamplePoint = ArbitrationSamplePoint,
            ArbitrationBaudRate = ArbitrationBaudRate,
            DataSamplePoint = DataSamplePoint,
            DataBaudRate = DataBaudRate,
            TxID = TxID,
            TxUseExtendedID = TxUseExtendedID,
            TxCANFD = TxCANFD,
            RxID = RxID,
            RxUseExtendedID = RxUseExtendedID,
            RxCANFD = RxCANFD
        };

        /// <summary>
        /// Selects the first available port whose name matches; if none matches, including an empty
        /// stored name, the current selection stays as it was.
        /// </summary>
        public void SetParameters(CANConnectionInterfaceParameters parameters)
        {
            foreach (IPort connection in AvailableConnections)
            {
                if (connection.PortName == parameters.SelectedPortName)
                {
                    SelectedConnection = connection;
                    break;
                }
            }

            // The remaining values are applied whether or not a port matched, each through its
            // property so change notifications fire.
            ProtocolType = parameters.ProtocolType;
            ArbitrationSamplePoint = parameters.ArbitrationSamplePoint;
            ArbitrationBaudRate = parameters.ArbitrationBaudRate;
            DataSamplePoint = parameters.DataSamplePoint;
            DataBaudRate = parameters.DataBaudRate;
            TxID = parameters.TxID;
            TxUseExtendedID = parameters.TxUseExtendedID;
            TxCANFD = parameters.TxCANFD;
            RxID = parameters.RxID;
            RxUseExtendedID = parameters.RxUseExtendedID;
            RxCANFD = parameters.RxCANFD;
        }

        /// <summary>
        /// Gives a short label made of the protocol and arbitration rate enum names joined by a
        /// hyphen.
        /// </summary>
        public override string ToString()
            => $"{ProtocolType}-{ArbitrationBaudRate}";

        protected override ObservableCollection<IPort> CollectAvailableConnections()
        {
            ObservableCollection<IPort> availableConnections = new();

            // Wraps each interface the Kvaser factory reports in a new CAN port; if none are
            // reported, the collection is empty.
            foreach (IInterface iface in KvaserCanInterface.Factory.GetInterfaces())
            {
                CAN can = new(iface as KvaserCanInterface);
                availableConnections.Add(can);
            }

            return availableConnections;
        }

        private CanInterfaceConfig CreateCANInterfaceConfig()
        {
            CanInterfaceConfig canInterfaceConfig;

            // Only ISO CAN FD gets a CanFDInterfaceConfig with its own data-phase timing; classic
            // mode uses the base config type.
            if (ProtocolType == CanProtocolType.ISOCANFD)
            {
                (int dataTseg1, int dataTseg2) = BaudRateToTimeQuanta(DataBaudRate, DataSamplePoint);

                // The data-phase synchronization jump width is set equal to that phase's Tseg2.
                canInterfaceConfig = new CanFDInterfaceConfig
                {
                    FDType = FDType.ISO,
                    DataPhaseBaudRate = (int)DataBaudRate,
                    Tseg1_FD = dataTseg1,
                    Tseg2_FD = dataTseg2,
                    SynchronizationJumpWidth_FD = dataTseg2,
                };
            }
            else
            {
                canInterfaceConfig = new CanInterfaceConfig();
            }

            (int tseg1, int tseg2) = BaudRateToTimeQuanta(ArbitrationBaudRate, ArbitrationSamplePoint);

            // Arbitration timing is applied to both config types, the FD object being used through
            // its base type here.
            canInterfaceConfig.Tseg1 = tseg1;
            canInterfaceConfig.Tseg2 = tseg2;
            canInterfaceConfig.BaudRate = (int)ArbitrationBaudRate;
            // WriteTimeout of 1000 and TxEcho off are fixed values here and are not exposed as
            // settings.
            canInterfaceConfig.WriteTimeout = 1000;
            canInterfaceConfig.TxEcho = false;
            canInterfaceConfig.SynchronizationJumpWidth = tseg2;
            return canInterfaceConfig;
        }

        /// <summary>
        /// Splits one bit into time segments. The baud-rate enum's attribute supplies the quanta
        /// per bit, and the sample-point attribute supplies the fraction of the bit before
        /// sampling. Tseg2 is the part after the sample point, rounded with Math.Round's default
        /// round-to-even rule. Tseg1 is the rest, minus one quantum for the sync segment. For
        /// example, 16 quanta at 0.75 gives tseg2 = round(4) = 4 and tseg1 = 16 - 4 - 1 = 11.
        /// </summary>
        internal static (int, int) BaudRateToTimeQuanta<T>(T baudRate, SamplePoint samplePoint) where T : Enum
        {
            int timeQuantaCount = baudRate.GetAttributeOfType<Utils.CanBaudRatePropertiesAttribute>().TimeQuantaCount;

            double samplePointValue = samplePoint.GetAttributeOfType<Utils.SamplePointPropertiesAttribute>().Value;

            int tseg2 = (int)Math.Round(timeQuantaCount * (1 - samplePointValue));

            int tseg1 = timeQuantaCount - tseg2 - 1;

            return (tseg1, tseg2);
        }
    }
}
