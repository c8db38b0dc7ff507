using TorvoTo._1000baseT1.Api;
using TorvoTo._1000baseT1.Api.Contexts;
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.RequestMessages;
using TorvoTo._1000baseT1.Api.ResponseMessages;
using TorvoTo.InterfaceDrivers.Common;

namespace SmartGate2.Tests;

public class CanChannelTests
{
    private static readonly CanChannelRequestMessage Start = CanChannelRequestMessage.CreateCanStartChannelRequest(CanChannelID.CAN1);
    private static readonly CanChannelRequestMessage Stop = CanChannelRequestMessage.CreateCanStopChannelRequest(CanChannelID.CAN1);

    [Fact]
    public void ConfigurationFromTheContextIsReadBackIntoAnother()
    {
        using var host = new Host(InterfaceType.CAN);
        host.ResetChannel();
        var context = new CanChannelContext(CanChannelID.CAN1)
        {
            Protocol = CanProtocolType.ISOCANFD, AutoStart = true, ArbitrationBaudRate = CanArbitrationBaudRate.CAN_250K,
            ArbitrationSamplePoint = SamplePoint.Percent75, ArbitrationSJW = 4, DataBaudRate = CanDataBaudRate.CAN_4M,
            DataSamplePoint = SamplePoint.Percent70, DataSJW = 3,
        };

        // The device turns rates and sample points into time quanta registers, each stored one
        // less than its value, so the read-back has to convert them back exactly for
        // Assert.Equivalent to match every property.
        host.Request<CanChannelIDResponseMessage>(context.CreateCanChannelConfigurationRequest(false));
        var read = host.Request<CanReadConfigurationResponseMessage>(CanChannelRequestMessage.CreateCanReadConfigurationRequest(CanChannelID.CAN1));
        var applied = new CanChannelContext(CanChannelID.CAN1);
        applied.ApplyResponse(read);

        Assert.Equivalent(context, applied);
        // Leaves the default configuration for the next test, because the device is shared.
        host.ResetChannel();
    }

    [Fact]
    public void RxAndTxIdsAreWrittenAndReadBack()
    {
        // RS232 is used because the device takes requests on the bus at its Tx ID word and answers
        // at its Rx ID word, so changing them would cut off a host on the CAN link.
        using var host = new Host(InterfaceType.RS232);
        host.Request(new CanWriteRxIDRequestMessage { CanRxID = 0x1234567, ExtendedIDUsed = true, CanFDFrameUsed = true });
        host.Request(new CanWriteTxIDRequestMessage { CanTxID = 0x2AB, BitRateSwitch = true });

        var rx = host.Request<CanReadRxIDResponseMessage>(new CanReadRxIDRequestMessage());
        Assert.Equal((0x1234567u, true, true), (rx.CanRxID, rx.ExtendedIDUsed, rx.CanFDFrameUsed));
        var tx = host.Request<CanReadTxIDResponseMessage>(new CanReadTxIDRequestMessage());
        Assert.Equal((0x2ABu, false, false, true), (tx.CanTxID, tx.ExtendedIDUsed, tx.CanFDFrameUsed, tx.BitRateSwitch));
        // Requests with default properties overwrite the ID words set above.
        host.Request(new CanWriteRxIDRequestMessage());
        host.Request(new CanWriteTxIDRequestMessage());
    }

    [Fact]
    public void FrameFromTheContextIsAcknowledgedAndEchoed()
    {
        using var host = new Host(InterfaceType.CAN);
        host.ResetChannel();
        // TX echo sets bit 1 of the device's echo byte, and only then does a sent frame come back
        // as a second message.
        host.Request(new CanEchoConfigurationRequestMessage { CanChannelID = CanChannelID.CAN1, TXEcho = true });
        host.Request(Start);
        var frame = new CanFrameToTransmitContext { CanID = 0x456, DLC = 3 };
        for (int i = 0; i < frame.DLC; i++)
            frame.FrameToTransmitData[i].Byte = (byte)(0x10 * (i + 1));

        host.Request<CanChannelIDResponseMessage>(frame.CreateCanSendMessageRequest(CanChannelID.CAN1));
        // The echo arrives under the CanSendMessage ID after the channel ID acknowledgment, and
        // the API reads it as a received-message response with Direction Tx.
        var echo = Assert.IsType<CanReceivedMessageResponseMessage>(host.Next());

        Assert.Equal((MessageID.CanSendMessage, Direction.Tx, 0x456u, false), (echo.ID, echo.Direction, echo.CanID, echo.ExtendedIDUsed));
        Assert.Equal(new byte[] { 0x10, 0x20, 0x30 }, echo.FrameData);
        host.Request(Stop);
    }

    [Fact]
    public void FrameFromKvaserChannel1IsReportedAsReceived()
    {
        using var host = new Host(InterfaceType.CAN);
        host.ResetChannel();
        host.Request(new CanEchoConfigurationRequestMessage { CanChannelID = CanChannelID.CAN1, RXEcho = true });
        host.Request(Start);

        // Its extended ID does not match the device's Tx ID word, so while CAN1 runs with RX echo
        // the frame is reported over the link of the last request.
        using (var node = new BusNode(new CanInterfaceConfig()))
            node.Channel.TransmitFrame(new CanFrame(0x1ABCDE, new byte[] { 9, 8 }, 0) { IsExtended = true });
        var received = Assert.IsType<CanReceivedMessageResponseMessage>(host.Next());

        Assert.Equal((MessageID.CanReceivedMessage, Direction.Rx, 0x1ABCDEu, true), (received.ID, received.Direction, received.CanID, received.ExtendedIDUsed));
        Assert.Equal(new byte[] { 9, 8 }, received.FrameData);
        host.Request(Stop);
    }

    [Fact]
    public void FrameWithNobodyOnTheBusGivesAnAcknowledgeErrorOverRs232()
    {
        using var host = new Host(InterfaceType.RS232);
        host.ResetChannel();
        host.Request(Start);

        // Over RS232 the device first acknowledges the request, then reports the failed frame as a
        // CanErrorFrame instead of an echo.
        host.Request<CanChannelIDResponseMessage>(new CanSendMessageRequestMessage { CanChannelID = CanChannelID.CAN1, CanID = 0x77, FrameData = new() { 1 } });

        Assert.Equal(CanFrameErrorType.AcknowledgeError, Assert.IsType<CanErrorFrameResponseMessage>(host.Next()).FrameErrorType);
        host.Request(Stop);
    }
}
