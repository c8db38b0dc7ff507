/*
 * Describes one kind of link to the device: its interface type, the ports it can use and which one
 * is selected, connect and disconnect calls, and an event raised when transmitting fails.
 */
using TorvoTo._1000baseT1.Api.Connection.Ports;
using TorvoTo._1000baseT1.Api.Misc;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace TorvoTo._1000baseT1.Api.Connection;

public interface IConnectionInterface
{
    InterfaceType InterfaceType { get; }

    bool Selected { get; set; }

    ObservableCollection<IPort> AvailableConnections { get; }

    IPort? SelectedConnection { get; set; }

    event Action TransmittingFailed;

    Task<bool> Connect();

    void Disconnect();

    /// <summary>
    /// Refreshes AvailableConnections; since it is an ObservableCollection, anything bound to it is
    /// told when ports are added or removed.
    /// </summary>
    void RefreshAvailableConnections();

    /// <summary>
    /// Picks a port by its name; the bool result says whether the selection was made.
    /// </summary>
    bool SelectConnection(string connectionPortName);
}
