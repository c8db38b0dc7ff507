using System.Collections.Concurrent;
using SmartGate2Stub;
using TorvoTo._1000baseT1.Api.Connection;
using TorvoTo._1000baseT1.Api.Connection.Ports;
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.RequestMessages;
using TorvoTo._1000baseT1.Api.ResponseMessages;
using TorvoTo.InterfaceDrivers.Common;
using TorvoTo.InterfaceDrivers.Kvaser;

namespace SmartGate2.Tests;

/// <summary>A host joined to the SmartGate2 stand-in as a program joins it: Connector, interface, port.</summary>
public sealed class Host : IDisposable
{
    public static readonly PseudoTerminal Terminal = new(SmartGate2Device.Instance);

    // SerialPort raises DataReceived on the thread pool, where the test thread and the test host's own loop
    // each hold a thread: more threads keep a late event from passing the RS232 port's 500 ms idle reset.
    static Host()
    {
        ThreadPool.GetMinThreads(out int workers, out int completionPorts);
        ThreadPool.SetMinThreads(workers + 4, completionPorts);
    }

    private readonly BlockingCollection<ResponseMessage> responses = new();

    public Connector Connector { get; } = new(InterfaceType.RS232, InterfaceType.CAN);

    public IPort Port { get; }

    public Host(InterfaceType link)
    {
        IConnectionInterface connectionInterface = Connector.SelectInterface(link)!;
        if (link == InterfaceType.RS232)
        {
            connectionInterface.AvailableConnections.Add(new RS232(Terminal.Path));
            connectionInterface.SelectConnection(Terminal.Path);
        }
        Port = connectionInterface.SelectedConnection!;
        Port.ResponseMessageReceived += responses.Add;
        Assert.True(Connector.Connect().Result);
    }

    public ResponseMessage Next()
        => responses.TryTake(out ResponseMessage? response, 3000) ? response : throw new TimeoutException("No response arrived.");

    public bool Silent() => !responses.TryTake(out _, 300);

    /// <summary>Sends the request and gives its answer, which carries the request's message ID.</summary>
    public ResponseMessage Request(RequestMessage request)
    {
        request.SendTo(Port);
        ResponseMessage response = Next();
        Assert.Equal(request.ID, response.ID);
        return response;
    }

    public T Request<T>(RequestMessage request) where T : ResponseMessage => Assert.IsType<T>(Request(request));

    /// <summary>Stops CAN1 and gives it its default configuration.</summary>
    public void ResetChannel()
    {
        Request(CanChannelRequestMessage.CreateCanStopChannelRequest(CanChannelID.CAN1));
        Request(CanChannelRequestMessage.CreateCanDefaultConfigurationRequest(CanChannelID.CAN1));
    }

    public void Dispose() => Connector.Disconnect();
}

/// <summary>Another node on the virtual bus: Kvaser channel 1, connected.</summary>
public sealed class BusNode : IDisposable
{
    public IInterface Channel { get; } = new KvaserInterfaceFactory().GetInterfaces().Last();

    public BusNode(InterfaceConfigBase configuration)
    {
        Channel.Configuration = configuration;
        Channel.Open();
        Channel.Connect();
    }

    public void Dispose()
    {
        Channel.Disconnect();
        Channel.Close();
    }
}
