/*
 * Declares device-level response types with no payload fields. Each is an empty subclass of
 * ResponseMessage, so parsing is whatever the base provides, and the distinct type lets callers
 * tell the acknowledgements apart.
 */
namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    public class BootUpResponseMessage : ResponseMessage
    { }

    public class WriteDeviceConfigurationResponseMessage : ResponseMessage
    { }

    public class SaveDeviceConfigurationResponseMessage : ResponseMessage
    { }

    public class LoadDeviceConfigurationResponseMessage : ResponseMessage
    { }

    public class DefaultDeviceConfigurationResponseMessage : ResponseMessage
    { }

    public class T1_100TestModeResponseMessage : ResponseMessage
    { }

    public class T1_1000TestModeResponseMessage : ResponseMessage
    { }

    public class CanWriteRxIDResponseMessage : ResponseMessage
    { }

    public class CanWriteTxIDResponseMessage : ResponseMessage
    { }

    public class RestartBootResponseMessage : ResponseMessage
    { }

}
