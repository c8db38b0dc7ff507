/*
 * Holds the configuration and running state of one CAN channel as bindable properties, each setter
 * storing its value through ModelBase's OnPropertyChanged. Data moves in two directions.
 * ApplyResponse copies a read-configuration response from the device into the properties.
 * CreateCanChannelConfigurationRequest and CreateCanEchoConfigurationRequest package the current
 * values into outgoing request messages. The channel ID is set once in the constructor and cannot
 * change afterwards, so each instance stands for exactly one channel.
 */
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.RequestMessages;
using TorvoTo._1000baseT1.Api.ResponseMessages;

namespace TorvoTo._1000baseT1.Api.Contexts
{
    public class CanChannelContext : ModelBase, IResponseApplicable
    {
        //Running
        private bool _ChannelRunning;
        //ProtocolType
        private CanProtocolType _Protocol;
        //Configurable Properties
        private bool _AutoStart;
        private bool _SilentMode;
        private SamplePoint _ArbitrationSamplePoint;
        private CanArbitrationBaudRate _ArbitrationBaudRate;
        private byte _ArbitrationSJW;
        private SamplePoint _DataSamplePoint;
        private CanDataBaudRate _DataBaudRate;
        private byte _DataSJW;
        private bool _RXEcho;
        private bool _TXEcho;

        //Constructor
        public CanChannelContext(CanChannelID channelID)
        {
            // The ID is the only value the context needs from outside at creation, and every other
            // property starts at its type's default until a response is applied or a setter is
            // called.
            _ChannelID = channelID;
        }
        //Readonly Properties
        private readonly CanChannelID _ChannelID;

        //Readonly Properties
        public CanChannelID ChannelID { get { return _ChannelID; } }
        /// <summary>
        /// Neither ApplyResponse nor either request message touches the running flag, so within
        /// this class it changes only when this setter is called from outside.
        /// </summary>
        public bool ChannelRunning { 
            get { return _ChannelRunning; } 
            set { OnPropertyChanged(ref _ChannelRunning, value); } 
        }
        public CanProtocolType Protocol
        {
            get
            {
                return _Protocol;
            }
            set
            {
                OnPropertyChanged(ref _Protocol, value);
                // ISOCANFDMODE is computed from Protocol and has no backing field, so its change
                // notification must be raised here by hand. Without this call, anything bound to
                // ISOCANFDMODE would keep showing the old mode after the protocol changes.
                InvokePropertyChanged(nameof(ISOCANFDMODE));
            }
        }
        public bool AutoStart
        {
            get
            {
                return _AutoStart;
            }
            set
            {
                OnPropertyChanged(ref _AutoStart, value);
            }
        }
        public bool SilentMode
        {
            get
            {
                return _SilentMode;
            }
            set
            {
                OnPropertyChanged(ref _SilentMode, value);
            }
        }
        public SamplePoint ArbitrationSamplePoint
        {
            get
            {
                return _ArbitrationSamplePoint;
            }
            set
            {
                OnPropertyChanged(ref _ArbitrationSamplePoint, value);
            }
        }
        public CanArbitrationBaudRate ArbitrationBaudRate
        {
            get
            {
                return _ArbitrationBaudRate;
            }
            set
            {
                OnPropertyChanged(ref _ArbitrationBaudRate, value);
            }
        }
        /// <summary>
        /// The SJW values are stored as raw bytes with no range check here, so any value from 0 to
        /// 255 is accepted and passed on unchanged.
        /// </summary>
        public byte ArbitrationSJW
        {
            get
            {
                return _ArbitrationSJW;
            }
            set
            {
                OnPropertyChanged(ref _ArbitrationSJW, value);
            }
        }
        public SamplePoint DataSamplePoint
        {
            get
            {
                return _DataSamplePoint;
            }
            set
            {
                OnPropertyChanged(ref _DataSamplePoint, value);
            }
        }
        public CanDataBaudRate DataBaudRate
        {
            get
            {
                return _DataBaudRate;
            }
            set
            {
                OnPropertyChanged(ref _DataBaudRate, value);
            }
        }
        public byte DataSJW
        {
            get
            {
                return _DataSJW;
            }
            set
            {
                OnPropertyChanged(ref _DataSJW, value);
            }
        }
        public bool RXEcho
        {
            get
            {
                return _RXEcho;
            }
            set
            {
                OnPropertyChanged(ref _RXEcho, value);
            }
        }
        public bool TXEcho
        {
            get
            {
                return _TXEcho;
            }
            set
            {
                OnPropertyChanged(ref _TXEcho, value);
            }
        }

        /// <summary>
        /// This is true only for CanProtocolType.ISOCANFD, and false for every other protocol
        /// value.
        /// </summary>
        public bool ISOCANFDMODE
        {
            get
            {
                return Protocol == CanProtocolType.ISOCANFD;
            }
        }
        //Methods

        public CanChannelConfigurationRequestMessage CreateCanChannelConfigurationRequest(bool save)
        {
            // Everything the device needs to set up the channel is copied here except the two echo
            // flags, which travel separately in CreateCanEchoConfigurationRequest. The save
            // argument is passed through untouched as the message's Save flag.
            return new CanChannelConfigurationRequestMessage
            {
                Save = save,
                CanChannelID = ChannelID,
                Protocol = Protocol,
                AutoStart = AutoStart,
                SilentMode = SilentMode,
                ArbitrationSamplePoint = ArbitrationSamplePoint,
                ArbitrationBaudRate = ArbitrationBaudRate,
                ArbitrationSJW = ArbitrationSJW,
                DataSamplePoint = DataSamplePoint,
                DataBaudRate = DataBaudRate,
                DataSJW = DataSJW
            };
        }

        /// <summary>
        /// Unlike the configuration request, this message carries only the two echo flags and no
        /// channel ID.
        /// </summary>
        public CanEchoConfigurationRequestMessage CreateCanEchoConfigurationRequest()
        {
            return new CanEchoConfigurationRequestMessage
            {
                TXEcho = TXEcho,
                RXEcho = RXEcho
            };
        }

        /// <summary>
        /// Only a CanReadConfigurationResponseMessage is applied, and any other response type is
        /// ignored without error. ChannelID and ChannelRunning are never changed here. Because the
        /// values go through the property setters, assigning Protocol also raises the ISOCANFDMODE
        /// notification.
        /// </summary>
        public void ApplyResponse(ResponseMessage response)
        {
            if (response is CanReadConfigurationResponseMessage data)
            {
                Protocol = data.Protocol;
                AutoStart = data.AutoStart;
                SilentMode = data.SilentMode;
                ArbitrationSamplePoint = data.ArbitrationSamplePoint;
                ArbitrationBaudRate = data.ArbitrationBaudRate;
                ArbitrationSJW = data.ArbitrationSJW;
                DataSamplePoint = data.DataSamplePoint;
                DataBaudRate = data.DataBaudRate;
                DataSJW = data.DataSJW;
                RXEcho = data.RXEcho;
                TXEcho = data.TXEcho;
            }
        }
    }
}
