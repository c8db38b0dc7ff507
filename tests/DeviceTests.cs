using TorvoTo._1000baseT1.Api;
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.RequestMessages;
using TorvoTo._1000baseT1.Api.ResponseMessages;

namespace SmartGate2.Tests;

public class DeviceTests
{
    [Fact]
    public void DeviceInformationGivesSerialHardwareAndSoftwareNumbers()
    {
        using var host = new Host(InterfaceType.CAN);
        Assert.Equal("07654321", host.Request<ReadSerialNumberResponseMessage>(new ReadSerialNumberRequestMessage()).SerialNumber);
        Assert.Equal("534700020001", host.Request<ReadHardwareInfoResponseMessage>(new ReadHardwareInfoRequestMessage()).HardwareNumber);
        var software = host.Request<ReadSoftwareInfoResponseMessage>(new ReadSoftwareInfoRequestMessage());
        Assert.Equal((2, 3), (software.Major, software.Minor));
    }

    [Fact]
    public void DeviceConfigurationIsWrittenReadBackSavedAndResetByDefault()
    {
        using var host = new Host(InterfaceType.RS232);
        var written = new WriteDeviceConfigurationRequestMessage
        {
            SpeedSelection = SpeedSelection._100Mbps, MasterSlaveSelection = MasterSlaveSelection.T1SetAsMaster,
            AutoNegotiation = DeviceConfigurationStatus.Enabled, PacketGenerator = DeviceConfigurationStatus.Disabled,
            LegacyMode = DeviceConfigurationStatus.Enabled, UserSwitch = UserSwitch.PacketGenerator,
        };
        // "is var r" always matches; the tuple is boxed to object so Assert.Equal compares the six
        // values of this test with those read.
        object Read() => host.Request<ReadDeviceConfigurationResponseMessage>(new ReadDeviceConfigurationRequestMessage()) is var r
            ? (r.SpeedSelection, r.MasterSlaveSelection, r.AutoNegotiation, r.PacketGenerator, r.LegacyMode, r.UserSwitch) : null!;
        object writtenValues = (written.SpeedSelection, written.MasterSlaveSelection, written.AutoNegotiation, written.PacketGenerator, written.LegacyMode, written.UserSwitch);

        host.Request(written);
        Assert.Equal(writtenValues, Read());
        // Saved before resetting to defaults, so Load can bring the written values back.
        host.Request(new SaveDeviceConfigurationRequestMessage());
        host.Request(new DefaultDeviceConfigurationRequestMessage());
        Assert.Equal((SpeedSelection.SetBySwitch, MasterSlaveSelection.SetBySwitch, DeviceConfigurationStatus.SetBySwitch,
            DeviceConfigurationStatus.SetBySwitch, DeviceConfigurationStatus.SetBySwitch, UserSwitch.Unused), Read());
        host.Request(new LoadDeviceConfigurationRequestMessage());
        Assert.Equal(writtenValues, Read());
        // Defaults again so later tests do not start with this configuration.
        host.Request(new DefaultDeviceConfigurationRequestMessage());
    }

    [Fact]
    public void DiagnosticsReportTheConfiguredStatusAndAHealthyLink()
    {
        using var host = new Host(InterfaceType.CAN);
        host.Request(new WriteDeviceConfigurationRequestMessage
        {
            MasterSlaveSelection = MasterSlaveSelection.T1SetAsMaster, AutoNegotiation = DeviceConfigurationStatus.Enabled,
            PacketGenerator = DeviceConfigurationStatus.Enabled, LegacyMode = DeviceConfigurationStatus.Disabled,
        });
        var status = host.Request<ReadStatusResponseMessage>(new ReadStatusRequestMessage());
        // Master, auto negotiation and packet generator follow the written configuration; legacy
        // mode is off because it was written disabled.
        Assert.Equal((true, true, true, false, true, false), (status.T1IsMaster, status.T1AutoNegotiationEnabled,
            status.T1PacketGeneratorEnabled, status.T1LegacyMode, status.T1_1000LinkUp, status.T1_100LinkUp));
        // After the default reset, master is no longer set.
        host.Request(new DefaultDeviceConfigurationRequestMessage());
        Assert.False(host.Request<ReadStatusResponseMessage>(new ReadStatusRequestMessage()).T1IsMaster);

        Assert.Equal(0x5347, host.Request<ReadT1RegisterResponseMessage>(new ReadT1RegisterRequestMessage { Device = 1, RegisterAddress = 2 }).T1RegisterValue);
        Assert.Equal(0x0201, host.Request<ReadT1000RegisterResponseMessage>(new ReadT1000RegisterRequestMessage { Register = 3 }).T1000RegisterValue);
        Assert.Equal(7, host.Request<ReadSignalQualityIndicatorResponseMessage>(new ReadSignalQualityIndicatorRequestMessage()).SignalQuality);
        var cable = host.Request<ReadCableQualityIndicatorResponseMessage>(new ReadCableQualityIndicatorRequestMessage());
        Assert.Equal((3, 20, false), (cable.InsertionLoss, cable.ReturnLoss, cable.MeasurementFailed));
        var t1 = host.Request<DoCableTestT1ResponseMessage>(new DoCableTestT1RequestMessage());
        Assert.Equal((CableTestResult.Ok, 0), (t1.T1CableTestResult, t1.DistanceToFault));
        var t1000 = host.Request<DoCableTestT1000ResponseMessage>(new DoCableTestT1000RequestMessage());
        Assert.All(new[] { t1000.CableTestResultPairA, t1000.CableTestResultPairB, t1000.CableTestResultPairC, t1000.CableTestResultPairD },
            result => Assert.Equal(CableTestResult.Ok, result));
    }

    [Fact]
    public void T1CableTestFaultGivesTheDistanceToIt()
    {
        const int distance = 1234; // 14 bits: bits 0-5 in byte 0 above the result, bits 6-13 in byte 1
        // For 1234: byte 0 = (1234 & 0x3F) << 2 = 18 << 2 = 72 OR the result, byte 1 = 1234 >> 6 =
        // 19.
        var fault = (DoCableTestT1ResponseMessage)ResponseMessage.Create(MessageID.DoCableTestT1,
            new[] { (byte)(((distance & 0x3F) << 2) | (byte)CableTestResult.OpenCircuit), (byte)(distance >> 6) });
        Assert.Equal((CableTestResult.OpenCircuit, distance), (fault.T1CableTestResult, fault.DistanceToFault));
    }

    [Fact]
    public void DeviceAnswersGeneralErrorForARunningChannelAndAnUnknownMessage()
    {
        using var host = new Host(InterfaceType.CAN);
        host.ResetChannel();
        host.Request(CanChannelRequestMessage.CreateCanStartChannelRequest(CanChannelID.CAN1));
        // CAN1 was started above, so the device refuses this configuration with ChannelIsRunning.
        new CanChannelConfigurationRequestMessage
        {
            CanChannelID = CanChannelID.CAN1, ArbitrationBaudRate = CanArbitrationBaudRate.CAN_1M, DataBaudRate = CanDataBaudRate.CAN_1M,
        }.SendTo(host.Port);
        var running = Assert.IsType<GeneralErrorResponseMessage>(host.Next());
        Assert.Equal((GeneralErrorType.ChannelIsRunning, MessageID.CanChannelConfiguration, CanChannelID.CAN1),
            (running.ErrorType, running.RelatedMessageID, running.RelatedCanChannelID));
        // Stopped so later tests find the channel stopped.
        host.Request(CanChannelRequestMessage.CreateCanStopChannelRequest(CanChannelID.CAN1));

        host.Port.Send((MessageID)0x30, new byte[] { 1 });
        var unknown = Assert.IsType<GeneralErrorResponseMessage>(host.Next());
        // The related channel is null, as this message names no channel.
        Assert.Equal((GeneralErrorType.UnknownMessageID, (MessageID)0x30, null), (unknown.ErrorType, unknown.RelatedMessageID, unknown.RelatedCanChannelID));
    }
}
