using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using TorvoTo._1000baseT1.Api;
using TorvoTo._1000baseT1.Api.Connection;
using TorvoTo._1000baseT1.Api.Connection.Ports;
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.RequestMessages;
using TorvoTo._1000baseT1.Api.ResponseMessages;
using TorvoTo.InterfaceDrivers.Common;
using TorvoTo.InterfaceDrivers.Kvaser;

namespace SmartGate2.Tests;

public class ConnectionTests
{
    [Fact]
    public async Task ConnectorSelectsAnInterfaceAndConnectsToTheCanStandIn()
    {
        var connector = new Connector(InterfaceType.RS232, InterfaceType.CAN);
        Assert.Equal(new[] { InterfaceType.RS232, InterfaceType.CAN }, connector.AllConnectionInterfaces.Select(i => i.InterfaceType));
        // Before any selection, the first interface given to the constructor is the selected one.
        Assert.Same(connector.RS232ConnectionInterface, connector.SelectedConnectionInterface);

        connector.SelectInterface(InterfaceType.CAN);
        Assert.False(connector.RS232ConnectionInterface!.Selected);
        Assert.Same(connector.CANConnectionInterface, connector.SelectedConnectionInterface);

        IPort? connected = null;
        bool disconnected = false;
        connector.Connected += port => connected = port;
        connector.Disconnected += () => disconnected = true;
        Assert.True(await connector.Connect());
        Assert.True(connector.IsConnected);
        Assert.Same(connector.CANConnectionInterface!.SelectedConnection, connected);
        connector.Disconnect();
        Assert.True(disconnected);
        Assert.False(connector.IsConnected);
    }

    [Fact]
    public void CanParametersSetOnAnotherInterfaceAreTheSame()
    {
        var source = new CANConnectionInterface
        {
            ProtocolType = CanProtocolType.ISOCANFD, ArbitrationBaudRate = CanArbitrationBaudRate.CAN_250K,
            ArbitrationSamplePoint = SamplePoint.Percent75, DataBaudRate = CanDataBaudRate.CAN_4M, DataSamplePoint = SamplePoint.Percent70,
            TxID = 0x1AB, TxUseExtendedID = true, TxCANFD = true, RxID = 0x2CD, RxUseExtendedID = true, RxCANFD = true,
        };
        // Index 1 needs at least two available CAN ports, and the target must select the port of
        // the same name from the copied parameters.
        source.SelectConnection(source.AvailableConnections[1].PortName);
        var target = new CANConnectionInterface();

        target.SetParameters(source.GetParameters());

        Assert.Equivalent(source.GetParameters(), target.GetParameters());
        Assert.Equal(source.AvailableConnections[1].PortName, target.SelectedConnection.PortName);
    }

    [Theory]
    [InlineData(InterfaceType.RS232)]
    [InlineData(InterfaceType.CAN)]
    public void RequestIsAnsweredOverTheLink(InterfaceType link)
    {
        using var host = new Host(link);
        var first = host.Request<CanGetTimestampResponseMessage>(CanChannelRequestMessage.CreateCanGetTimestampRequest(CanChannelID.CAN1));
        var second = host.Request<CanGetTimestampResponseMessage>(CanChannelRequestMessage.CreateCanGetTimestampRequest(CanChannelID.CAN1));
        // The device puts channel 0 in front of the timestamp, and the API reads that as CAN1.
        Assert.Equal(CanChannelID.CAN1, second.CanChannelID);
        // The timestamp is the virtual bus time in microseconds times 100, so the second must be
        // strictly later; two reads at the same bus time would fail.
        Assert.True(second.Timestamp > first.Timestamp);
    }

    [Fact]
    public void Rs232DropsACorruptFrameAndKeepsAFrameInTwoPiecesAfterOtherBytes()
    {
        using var host = new Host(InterfaceType.RS232);

        WriteCorruptFrameThenFrameInTwoPieces();

        // The corrupt frame fails its checksum, and 0xAA 0x55 come before any start byte, so only
        // the intact frame (data 10 20 30 40) gets through, shown by the API as 40302010.
        Assert.Equal("40302010", Assert.IsType<ReadSerialNumberResponseMessage>(host.Next()).SerialNumber);
        Assert.True(host.Silent());
    }

    [Fact]
    public async Task UsbDropsACorruptFrameAndKeepsAFrameInTwoPiecesAfterOtherBytes()
    {
        // A USB port opened on the pseudo-terminal directly, without a Host, so its responses are
        // collected here.
        var usb = new USB(Host.Terminal.Path) { BaudRate = USBBaudRate.USB_115200 };
        var responses = new BlockingCollection<ResponseMessage>();
        usb.ResponseMessageReceived += responses.Add;
        Assert.True(await usb.Connect());

        WriteCorruptFrameThenFrameInTwoPieces();

        Assert.True(responses.TryTake(out ResponseMessage? response, 3000));
        Assert.Equal("40302010", Assert.IsType<ReadSerialNumberResponseMessage>(response).SerialNumber);
        // Nothing more within 300 ms shows that the corrupt frame gave no response.
        Assert.False(responses.TryTake(out _, 300));
        usb.Disconnect();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task SerialPortReconnectedQuicklyOrConnectedTwiceTakesEachFrameOnce(bool usb)
    {
        Port port = usb
            ? new USB(Host.Terminal.Path) { BaudRate = USBBaudRate.USB_115200 }
            : new RS232(Host.Terminal.Path) { BaudRate = RS232BaudRate.RS232_115200 };
        var responses = new BlockingCollection<ResponseMessage>();
        port.ResponseMessageReceived += responses.Add;
        Assert.True(await port.Connect());
        Assert.False(await port.Connect());
        // 300 quick reconnects; a reader left over from an earlier connection would also take
        // frames and break the count below.
        for (int i = 0; i < 300; i++)
        {
            port.Disconnect();
            Assert.True(await port.Connect());
        }

        // The checksum is the message ID plus the length 4 plus the data sum 1+2+3+4=10, kept to
        // one byte.
        byte[] frame = { 0x02, (byte)MessageID.ReadSerialNumber, 4, 0, 1, 2, 3, 4, (byte)((byte)MessageID.ReadSerialNumber + 4 + 10), 0x03 };
        // One byte per write makes the port build each frame from many reads.
        for (int i = 0; i < 50; i++)
            foreach (byte b in frame)
                Host.Terminal.Write(new[] { b });

        var received = new List<ResponseMessage>();
        while (responses.TryTake(out ResponseMessage? response, 500))
            received.Add(response);
        port.Disconnect();
        // A frame taken twice or lost changes the count of 50.
        Assert.Equal(50, received.Count);
        Assert.All(received, r => Assert.Equal("04030201", Assert.IsType<ReadSerialNumberResponseMessage>(r).SerialNumber));
    }

    [Fact]
    public async Task RefreshWithNoPortLeftDropsTheVanishedSelection()
    {
        var ports = new FoundPorts();
        ports.Found.Add(new RS232(Host.Terminal.Path));
        ports.RefreshAvailableConnections();
        Assert.Equal(Host.Terminal.Path, ports.SelectedConnection?.PortName);

        ports.Found.Clear();
        // Emptying Found and refreshing must drop the selection of the port that vanished, so
        // Connect fails with nothing selected.
        ports.RefreshAvailableConnections();

        Assert.Null(ports.SelectedConnection);
        Assert.False(await ports.Connect());
    }

    /// <summary>A connection interface whose ports are those the test puts in Found.</summary>
    private sealed class FoundPorts : ConnectionInterfaceBase
    {
        public List<IPort> Found { get; } = new();

        /// <summary>
        /// The ObservableCollection constructor copies Found, so changes to Found appear only after
        /// the next refresh.
        /// </summary>
        protected override ObservableCollection<IPort> CollectAvailableConnections() => new(Found);
    }

    /// <summary>
    /// 450 ms after connecting: a frame with a data byte changed on the line, other bytes and the start of a frame,
    /// which ends inside its header; its rest comes 100 ms later.
    /// </summary>
    private static void WriteCorruptFrameThenFrameInTwoPieces()
    {
        byte[] data = { 0x10, 0x20, 0x30, 0x40 };
        // Worked through: ID + 4 + (0x10+0x20+0x30+0x40 = 0xA0), kept to one byte. Setting byte 5
        // from 0x20 to 0x21 raises the data sum by one, so the stored checksum is off by one.
        byte checksum = (byte)((byte)MessageID.ReadSerialNumber + data.Length + data.Sum(b => b));
        byte[] frame = new byte[] { 0x02, (byte)MessageID.ReadSerialNumber, 4, 0 }.Concat(data).Append(checksum).Append((byte)0x03).ToArray();
        byte[] corrupt = frame.ToArray();
        corrupt[5] = 0x21;

        Thread.Sleep(450);
        // frame[..2] holds only the start byte and the message ID, so this write ends inside the
        // header, and the rest follows 100 ms later.
        Host.Terminal.Write(corrupt.Concat(new byte[] { 0xAA, 0x55 }).Concat(frame[..2]).ToArray());
        Thread.Sleep(100);
        Host.Terminal.Write(frame[2..]);
    }

    [Fact]
    public async Task CanPortTakesTheComputedTimeQuantaAndIgnoresFramesNotMeantForItOrEmpty()
    {
        var connector = new Connector(InterfaceType.CAN);
        CANConnectionInterface can = connector.CANConnectionInterface!;
        can.ProtocolType = CanProtocolType.ISOCANFD;
        can.RxCANFD = true;
        can.ArbitrationBaudRate = CanArbitrationBaudRate.CAN_250K;
        can.ArbitrationSamplePoint = SamplePoint.Percent75;
        can.DataBaudRate = CanDataBaudRate.CAN_4M;
        can.DataSamplePoint = SamplePoint.Percent70;
        // Building the port on the first Kvaser interface lets the test read back the
        // configuration that Connect gave that interface.
        var kvaser = (KvaserCanInterface)new KvaserInterfaceFactory().GetInterfaces().First();
        var port = new CAN(kvaser);
        can.AvailableConnections.Add(port);
        can.SelectedConnection = port;
        var responses = new BlockingCollection<ResponseMessage>();
        port.ResponseMessageReceived += responses.Add;
        Assert.True(await connector.Connect());

        // 40 time quanta at 75 % for 250K, 20 at 70 % for 4M: tseg2 = quanta * (1 - sample point), tseg1 = quanta - tseg2 - 1
        var configuration = Assert.IsType<CanFDInterfaceConfig>(kvaser.Configuration);
        Assert.Equal(FDType.ISO, configuration.FDType);
        Assert.Equal((250_000, 29, 10), (configuration.BaudRate, configuration.Tseg1, configuration.Tseg2));
        Assert.Equal((4_000_000, 13, 6), (configuration.DataPhaseBaudRate, configuration.Tseg1_FD, configuration.Tseg2_FD));

        using (var node = new BusNode(new CanFDInterfaceConfig { DataPhaseBaudRate = 4_000_000 }))
        {
            // The test expects only the last frame to be taken: the first carries the Rx ID plus
            // one, the second is a classic frame while RxCANFD is set, and the third is empty.
            node.Channel.TransmitFrame(new CanFDFrame((int)CAN.cDefaultRxId + 1, new byte[] { 0x11, 1, 2, 3, 4 }, 0));
            node.Channel.TransmitFrame(new CanFrame((int)CAN.cDefaultRxId, new byte[] { 0x11, 5, 6, 7, 8 }, 0));
            node.Channel.TransmitFrame(new CanFDFrame((int)CAN.cDefaultRxId, Array.Empty<byte>(), 0));
            node.Channel.TransmitFrame(new CanFDFrame((int)CAN.cDefaultRxId, new byte[] { 0x11, 9, 10, 11, 12 }, 0));
        }

        // Data 0x11, 9, 10, 11, 12 is read as message ID 0x11 followed by four data bytes, which
        // the API gives as serial number 0C0B0A09.
        Assert.True(responses.TryTake(out ResponseMessage? response, 3000));
        Assert.Equal("0C0B0A09", Assert.IsType<ReadSerialNumberResponseMessage>(response).SerialNumber);
        connector.Disconnect();
    }
}
