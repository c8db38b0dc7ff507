namespace TorvoTo._1000baseT1.Api;

/// <summary>
/// Each value is the one-byte message ID used on the wire, so it must fit 0x00-0xFF, and no two
/// names should share a value.
/// </summary>
public enum MessageID : byte
{
    /// <summary>
    /// BootUp and RestartBoot have no RelatedResponseMessageType, so no typed response is linked to
    /// them.
    /// </summary>
    BootUp = 0x01,
    /// <summary>
    /// RelatedResponseMessageType links a request ID to the response class that carries its answer.
    /// IDs without it, such as the Write, Save, Load and Default commands, have no typed response
    /// linked.
    /// </summary>
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.ReadSerialNumberResponseMessage))]
    ReadSerialNumber = 0x11,                    //Read serial number 
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.ReadHardwareInfoResponseMessage))]
    ReadHWInfo = 0x12,                          //Read hardware info

    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.ReadSoftwareInfoResponseMessage))]
    ReadSWInfo = 0x13,                          //Read software info
    WriteDeviceConfiguration = 0x14,            //Write device configuration
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.ReadDeviceConfigurationResponseMessage))]
    ReadDeviceConfiguration = 0x15,             //Read device configuration
    SaveDeviceConfiguration = 0x16,             //Save device configuration to flash
    LoadDeviceConfiguration = 0x17,             //Load device configuration from flash
    DefaultDeviceConfiguration = 0x18,          //Device configuration to default

    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.ReadStatusResponseMessage))]
    ReadStatus = 0x20,                          //Read status
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.ReadT1RegisterResponseMessage))]
    ReadT1Register = 0x21,                      //Read T1 register
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.ReadT1000RegisterResponseMessage))]
    ReadT1000Register = 0x22,                   //Read T1000 register
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.ReadSignalQualityIndicatorResponseMessage))]
    ReadSQI = 0x23,                             //Read signal quality indicator 0 - 250

    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.ReadCableQualityIndicatorResponseMessage))]
    ReadCQI = 0x24,                             //Read cable quality indicator 0 - 7
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.DoCableTestT1ResponseMessage))]
    DoCableTestT1 = 0x25,                       //Do cable test T1
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.DoCableTestT1000ResponseMessage))]
    DoCableTestT1000 = 0x26,                    //Do cable test T1000

    T1_100TestMode = 0x27,                      //100BASE-T1 test mode
    T1_1000TestMode = 0x28,                     //1000BASE-T1 test mode

    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.CanReadRxIDResponseMessage))]
    CanReadRxID = 0x50,                         //Read rx id CAN
    CanWriteRxID = 0x51,                        //Write rx id
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.CanReadTxIDResponseMessage))]
    CanReadTxID = 0x52,                         //Read tx id
    CanWriteTxID = 0x53,                        //Write tx id

    /// <summary>
    /// Most CAN configuration and channel commands share CanChannelIDResponseMessage, so their
    /// answers carry the same shape and are told apart only by ID.
    /// </summary>
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.CanChannelIDResponseMessage))]
    CanChannelConfiguration = 0x60,             //Setting the parameter CAN baud rate
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.CanChannelIDResponseMessage))]
    CanWriteConfigTimeQuanta = 0x61,            //Write configuration time quanta
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.CanReadConfigurationResponseMessage))]
    CanReadConfiguration = 0x62,                //Read configuration

    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.CanChannelIDResponseMessage))]
    CanSaveConfiguration = 0x63,                //Save configuration to flash
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.CanChannelIDResponseMessage))]
    CanLoadConfiguration = 0x64,                //Load configuration from flash
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.CanChannelIDResponseMessage))]
    CanDefaultConfiguration = 0x65,             //Configuration to default
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.CanChannelIDResponseMessage))]
    CanEchoConfiguration = 0x66,                //Echo configuration

    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.CanChannelIDResponseMessage))]
    CanStartChannel = 0x67,                     //Start channel
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.CanChannelIDResponseMessage))]
    CanStopChannel = 0x68,                      //Stop channel
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.CanGetTimestampResponseMessage))]
    CanGetTimestamp = 0x69,                     //Get timestamp

    /// <summary>
    /// Sending has no linked response type, while the received-frame ID 0x6B has its own response
    /// class.
    /// </summary>
    CanSendMessage = 0x6A,                      //Send a CAN message 
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.CanReceivedMessageResponseMessage))]
    CanReceivedMessage = 0x6B,                  //Received CAN message

    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.CanErrorFrameResponseMessage))]
    CanErrorFrame = 0x6C,                       //CAN error frame

    RestartBoot = 0xFE,
    /// <summary>
    /// GeneralError takes the highest byte value and links to GeneralErrorResponseMessage, whose
    /// error codes are listed in GeneralErrorType.
    /// </summary>
    [Utils.RelatedResponseMessageType(typeof(ResponseMessages.GeneralErrorResponseMessage))]
    GeneralError = 0xFF,
}
