/*
 * Declares the parameterless requests for device information, configuration, quality and cable
 * diagnostics, CAN ID reads and boot restart. None overrides GetBytes, so each payload comes from
 * RequestMessage unchanged. The only thing that tells these requests apart is the MessageID each
 * returns.
 */
namespace TorvoTo._1000baseT1.Api.RequestMessages
{
    public class ReadSerialNumberRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.ReadSerialNumber;
    }

    public class ReadHardwareInfoRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.ReadHWInfo;
    }

    public class ReadSoftwareInfoRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.ReadSWInfo;
    }

    public class ReadDeviceConfigurationRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.ReadDeviceConfiguration;
    }

    public class SaveDeviceConfigurationRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.SaveDeviceConfiguration;
    }

    public class LoadDeviceConfigurationRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.LoadDeviceConfiguration;
    }

    public class DefaultDeviceConfigurationRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.DefaultDeviceConfiguration;
    }

    public class ReadStatusRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.ReadStatus;
    }

    public class ReadSignalQualityIndicatorRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.ReadSQI;
    }

    public class ReadCableQualityIndicatorRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.ReadCQI;
    }

    /// <summary>
    /// The T1 and T1000 cable tests are separate commands with separate IDs; a caller picks one by
    /// the link type to test.
    /// </summary>
    public class DoCableTestT1RequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.DoCableTestT1;
    }

    public class DoCableTestT1000RequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.DoCableTestT1000;
    }

    /// <summary>
    /// The CAN RX and TX ID reads carry no channel byte, unlike the per-channel requests built on
    /// CanChannelIDRequestMessage, so they derive straight from RequestMessage.
    /// </summary>
    public class CanReadRxIDRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.CanReadRxID;
    }

    public class CanReadTxIDRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.CanReadTxID;
    }

    public class RestartBootRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.RestartBoot;
    }
}
