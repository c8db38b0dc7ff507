/*
 * Turns a received message ID and its payload into a typed response object. Create picks the
 * subclass, either by a special rule for CanSendMessage or through the
 * RelatedResponseMessageTypeAttribute on the ID, and caches the type for each ID. Setting Data
 * then runs the subclass's ExtractValues, so parsing and length checks happen during Create.
 * Subclasses use the CheckDataLength helpers to reject payloads of the wrong size.
 */
using System.Data;
using TorvoTo._1000baseT1.Api.Utils;

namespace TorvoTo._1000baseT1.Api.ResponseMessages;

public class ResponseMessage
{
    private static readonly Dictionary<MessageID, Type> cIdToMessageTypeDictionary = new();

    private byte[] mData;

    public static ResponseMessage Create(MessageID messageID, byte[] messageData)
    {
        ResponseMessage message;
        // A CanSendMessage reply of exactly one byte becomes a CanChannelIDResponseMessage. Any
        // other length is built as the CanReceivedMessage type, while ID keeps the CanSendMessage
        // value.
        if (messageID == MessageID.CanSendMessage)
            message = messageData.Length == 1 ? new CanChannelIDResponseMessage() : CreateMessageFromID(MessageID.CanReceivedMessage);
        else
            message = CreateMessageFromID(messageID);

        // ID is set before Data because assigning Data parses it at once.
        message.ID = messageID;
        message.Data = messageData;

        return message;
    }

    private static ResponseMessage CreateMessageFromID(MessageID id)
    {
        if (!cIdToMessageTypeDictionary.TryGetValue(id, out var type))
        {
            var attribute = id.GetAttributeOfType<RelatedResponseMessageTypeAttribute>();
            if (attribute != null)
            {
                type = attribute.Type;
                cIdToMessageTypeDictionary[id] = type;
            }
            else
            {
                // IDs without the attribute get a plain ResponseMessage and are not cached, so the
                // attribute lookup repeats for them each time.
                return new();
            }
        }

        return (ResponseMessage)Activator.CreateInstance(type)!;
    }

    public MessageID ID { get; private set; }

    public byte[] Data
    {
        get => mData;
        private set
        {
            mData = value;
            ExtractValues();
        }
    }

    protected ResponseMessage()
    {
    }

    /// <summary>
    /// Read datafields to get specific information from this response message.
    /// In its base class no additional fields are generated, so nothing to do here.
    /// </summary>
    protected virtual void ExtractValues()
    {
    }

    protected void CheckDataLength(int expectedDataLength)
    {
        if (Data.Length != expectedDataLength)
            throw new DataException($"Data length must be {expectedDataLength} but is {Data.Length}.");
    }

    protected void CheckDataLength(int minExpectedDataLength, int maxExpectedDataLength)
    {
        if ((Data.Length < minExpectedDataLength) || (Data.Length > maxExpectedDataLength))
            throw new DataException($"Data length must be between {minExpectedDataLength} and {maxExpectedDataLength} but is {Data.Length}.");
    }

    protected void CheckDataLengthAtLeast(int minExpectedDataLength)
    {
        if (Data.Length < minExpectedDataLength)
            throw new DataException($"Data length must be at least {minExpectedDataLength} but is {Data.Length}.");
    }
}
