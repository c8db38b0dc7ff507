using TorvoTo._1000baseT1.Api.Misc;

namespace TorvoTo._1000baseT1.Api.RequestMessages;

/// <summary>
/// One class serves several commands whose payload is only the channel ID. The message ID alone
/// tells the commands apart.
/// </summary>
public class CanChannelRequestMessage : RequestMessage
{
    /// <summary>
    /// Set once in the constructor, so a message keeps the command it was created for.
    /// </summary>
    private readonly MessageID messageID;

    /// <summary>
    /// Create request to read CAN channel configuration
    /// </summary>
    public static CanChannelRequestMessage CreateCanReadConfigurationRequest(CanChannelID canChannelID)
    {
        return new CanChannelRequestMessage(MessageID.CanReadConfiguration)
            { CanChannelID = canChannelID };
    }

    /// <summary>
    /// Create request to save CAN channel configuration.
    /// </summary>
    public static CanChannelRequestMessage CreateCanSaveConfigurationRequest(CanChannelID canChannelID)
    {
        return new CanChannelRequestMessage(MessageID.CanSaveConfiguration)
            { CanChannelID = canChannelID };
    }

    /// <summary>
    /// Create request to load CAN channel configuration.
    /// </summary>
    public static CanChannelRequestMessage CreateCanLoadConfigurationRequest(CanChannelID canChannelID)
    {
        return new CanChannelRequestMessage(MessageID.CanLoadConfiguration)
            { CanChannelID = canChannelID };
    }

    /// <summary>
    /// Create request to take default CAN channel configuration.
    /// </summary>
    public static CanChannelRequestMessage CreateCanDefaultConfigurationRequest(CanChannelID canChannelID)
    {
        return new CanChannelRequestMessage(MessageID.CanDefaultConfiguration)
            { CanChannelID = canChannelID };
    }

    /// <summary>
    /// Create request to start CAN channel.
    /// </summary>
    public static CanChannelRequestMessage CreateCanStartChannelRequest(CanChannelID canChannelID)
    {
        return new CanChannelRequestMessage(MessageID.CanStartChannel)
            { CanChannelID = canChannelID };
    }

    /// <summary>
    /// Create request to stop CAN channel.
    /// </summary>
    public static CanChannelRequestMessage CreateCanStopChannelRequest(CanChannelID canChannelID)
    {
        return new CanChannelRequestMessage(MessageID.CanStopChannel)
            { CanChannelID = canChannelID };

    }

    /// <summary>
    /// Create request to get timestamp of CAN channel.
    /// </summary>
    public static CanChannelRequestMessage CreateCanGetTimestampRequest(CanChannelID canChannelID)
    {
        return new CanChannelRequestMessage(MessageID.CanGetTimestamp)
            { CanChannelID = canChannelID };

    }

    public override MessageID ID
    {
        get { return messageID; }
    }

    public CanChannelID CanChannelID { get; set; }

    /// <summary>
    /// Any message ID is accepted here. The factory methods above are the ones that pair an ID with
    /// this one-byte payload.
    /// </summary>
    public CanChannelRequestMessage(MessageID id)
    {
        messageID = id;
    }

    protected override byte[] GetBytes()
    {
        // The payload is always exactly one byte: the channel ID cast to byte.
        return new[] { (byte)CanChannelID };
    }
}
