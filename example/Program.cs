// Drives a SmartGate2 as a host does. `dotnet run --project example` connects through the CAN interface
// (the Kvaser driver's channel 0); `dotnet run --project example -- <serial port>` through the RS232 interface.
using System.Collections.Concurrent;
using TorvoTo._1000baseT1.Api;
using TorvoTo._1000baseT1.Api.Connection;
using TorvoTo._1000baseT1.Api.Connection.Ports;
using TorvoTo._1000baseT1.Api.Contexts;
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.RequestMessages;
using TorvoTo._1000baseT1.Api.ResponseMessages;

var connector = new Connector(InterfaceType.RS232, InterfaceType.CAN);
if (args.Length == 0)
{
    connector.SelectInterface(InterfaceType.CAN);
}
else
{
    IConnectionInterface rs232 = connector.SelectInterface(InterfaceType.RS232)!;
    if (!rs232.SelectConnection(args[0]))
    {
        // A port the OS does not list, such as the pseudo-terminal of the device stand-in.
        rs232.AvailableConnections.Add(new RS232(args[0]));
        rs232.SelectConnection(args[0]);
    }
}

IPort? port = connector.SelectedConnectionInterface?.SelectedConnection;
if (port == null || !await connector.Connect())
{
    Console.Error.WriteLine($"Cannot connect through {connector.SelectedConnectionInterface?.InterfaceType} to {port?.PortName ?? "no port"}.");
    return 1;
}
Console.WriteLine($"Connected through {connector.SelectedConnectionInterface!.InterfaceType} to {port.PortName}.");

var channel = new CanChannelContext(CanChannelID.CAN1);
var answers = new BlockingCollection<ResponseMessage>();
port.ResponseMessageReceived += response =>
{
    Console.WriteLine($"  {response.GetType().Name}: "
        + string.Join(", ", response.GetType().GetProperties().Select(p => $"{p.Name}={Show(p.GetValue(response))}")));
    channel.ApplyResponse(response);
    answers.Add(response);
};

Send(new ReadSerialNumberRequestMessage());
Send(new ReadSoftwareInfoRequestMessage());
Send(new ReadStatusRequestMessage());
Send(CanChannelRequestMessage.CreateCanReadConfigurationRequest(CanChannelID.CAN1));
channel.ArbitrationBaudRate = channel.ArbitrationBaudRate == CanArbitrationBaudRate.CAN_250K
    ? CanArbitrationBaudRate.CAN_500K : CanArbitrationBaudRate.CAN_250K;
Send(channel.CreateCanChannelConfigurationRequest(false));
Send(CanChannelRequestMessage.CreateCanReadConfigurationRequest(CanChannelID.CAN1));
channel.TXEcho = true;
Send(channel.CreateCanEchoConfigurationRequest());
Send(CanChannelRequestMessage.CreateCanStartChannelRequest(CanChannelID.CAN1));
var frame = new CanFrameToTransmitContext { CanID = 0x100, DLC = 4 };
for (int i = 0; i < frame.DLC; i++)
    frame.FrameToTransmitData[i].Byte = (byte)(0xA0 + i);
Send(frame.CreateCanSendMessageRequest(CanChannelID.CAN1));
Send(CanChannelRequestMessage.CreateCanStopChannelRequest(CanChannelID.CAN1));

connector.Disconnect();
return 0;

// Sends the request and waits for its answer (or a general error); what else arrives meanwhile is printed too.
void Send(RequestMessage request)
{
    Console.WriteLine($"{request.GetType().Name} ({request.ID})");
    request.SendTo(port);
    while (answers.TryTake(out ResponseMessage? answer, 2000))
    {
        if (answer.ID == request.ID || answer.ID == MessageID.GeneralError)
            return;
    }
    Console.WriteLine("  (no answer)");
}

static string? Show(object? value) => value is byte[] bytes ? BitConverter.ToString(bytes) : value?.ToString();
