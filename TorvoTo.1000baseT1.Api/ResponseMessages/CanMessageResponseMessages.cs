/*
 * Declares the CAN channel response types that carry no fields of their own. Each is an empty
 * subclass of CanChannelIDResponseMessage, so all parsing comes from that base, and the type only
 * tells one response kind from another.
 */
using TorvoTo._1000baseT1.Api.Misc;

namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    public class CanChannelConfigurationResponseMessage : CanChannelIDResponseMessage
    { }

    public class CanWriteConfigTimeQuantaResponseMessage : CanChannelIDResponseMessage
    { }

    public class CanSaveConfigurationResponseMessage : CanChannelIDResponseMessage
    { }

    public class CanLoadConfigurationResponseMessage : CanChannelIDResponseMessage
    { }

    public class CanDefaultConfigurationResponseMessage : CanChannelIDResponseMessage
    { }

    public class CanEchoConfigurationResponseMessage : CanChannelIDResponseMessage
    { }

    public class CanStartChannelResponseMessage : CanChannelIDResponseMessage
    { }

    public class CanStopChannelResponseMessage : CanChannelIDResponseMessage
    { }

    public class CanSendMessageResponseMessage : CanChannelIDResponseMessage
    { }
}
