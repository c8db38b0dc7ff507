using TorvoTo._1000baseT1.Api.Connection.Ports;
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace TorvoTo._1000baseT1.Api.Connection
{
    /// <summary>
    /// Class to manage 1000baseT1 connections.
    /// </summary>
    public class Connector : ModelBase
    {
        #region members

        /// <summary>
        /// Holds one interface per InterfaceType and is filled only in the constructor.
        /// </summary>
        private Dictionary<InterfaceType, IConnectionInterface> mConnectionInterfaces;

        /// <summary>
        /// Default interface type
        /// </summary>
        public const InterfaceType cDefaultInterface = InterfaceType.RS232;
        /// <summary>
        /// Set only while Connect awaits, so an overlapping Connect call returns false instead of
        /// opening the port a second time.
        /// </summary>
        private bool mIsConnecting = false;

        private Action<IPort>? mConnected;
        private Action? mDisconnected;

        #endregion members

        #region properties
        /// <summary>
        /// Returns a RS232ConnectionInterface if available, otherwise null.
        /// </summary>
        public RS232ConnectionInterface? RS232ConnectionInterface => GetConnectionInterface(InterfaceType.RS232) as RS232ConnectionInterface;

        /// <summary>
        /// Returns a CANConnectionInterface if available, otherwise null.
        /// </summary>
        public CANConnectionInterface? CANConnectionInterface => GetConnectionInterface(InterfaceType.CAN) as CANConnectionInterface;

        /// <summary>
        /// Checks if any connection interfaces are available.
        /// </summary>
        public bool HasConnectionInterfaces => mConnectionInterfaces.Any();

        /// <summary>
        /// Returns all available connection interfaces.
        /// </summary>
        public IEnumerable<IConnectionInterface> AllConnectionInterfaces => mConnectionInterfaces.Values;

        /// <summary>
        /// Checks if a selected connection interface has a selected connection.
        /// </summary>
        public bool Available => SelectedConnectionInterface?.SelectedConnection != null;

        /// <summary>
        /// Checks if a selected connection interface has a selected and connected connection.
        /// </summary>
        public bool IsConnected => SelectedConnectionInterface?.SelectedConnection?.IsConnected ?? false;

        /// <summary>
        /// Contains the currently selected interface.
        /// </summary>
        public IConnectionInterface? SelectedConnectionInterface => mConnectionInterfaces.Values.FirstOrDefault(x => x.Selected);

        #endregion properties

        #region events

        /// <summary>
        /// Invoked when a connection has been established, passing the connected port.
        /// </summary>
        public event Action<IPort>? Connected
        {
            add => mConnected += value;
            remove => mConnected -= value;
        }

        /// <summary>
        /// Invoked when the connected has been disconnected.
        /// </summary>
        public event Action? Disconnected
        {
            add => mDisconnected += value;
            remove => mDisconnected -= value;
        }

        #endregion events

        #region ctors

        /// <summary>
        /// Instantiates a new <see cref="Connector"/> object and creates a list of <see cref="IConnectionInterface"/> objects depending
        /// on the params in <paramref name="interfaceTypesToCreate"/>. Internal use only types are ignored. The list of available
        /// connection interfaces can be obtained with AllConnectionInterfaces
        /// </summary>
        /// <param name="interfaceTypesToCreate">List of interface types to create</param>
        /// <remarks>The InterfaceType of <see cref="ConnectionInterfaceBase.ConnectionInterfaceAttribute"/> determines
        /// which implementation of IConnectionInterface is instantiated.
        /// </remarks>
        public Connector(params InterfaceType[] interfaceTypesToCreate)
        {
            // Duplicate types, types with no implementation, types whose constructor throws, and
            // types marked for internal use are all skipped without notice, so the dictionary may
            // end up empty.
            this.mConnectionInterfaces = new();

            Dictionary<InterfaceType, Type> availableInterfaceTypes = ConnectionInterfaceBase.GetConnectionInterfaceTypes();

            foreach (InterfaceType interfaceType in interfaceTypesToCreate)
            {
                if (mConnectionInterfaces.ContainsKey(interfaceType))
                {
                    continue;
                }

                if (!availableInterfaceTypes.TryGetValue(interfaceType, out Type? result))
                {
                    continue;
                }

                IConnectionInterface interfaceObj;
                try
                {
                    interfaceObj = (IConnectionInterface)Activator.CreateInstance(result)!;
                }
                catch (Exception)
                {
                    continue;
                }

                // This check runs after construction because the object's own InterfaceType can
                // carry the attribute too. A rejected object is simply dropped.
                if (interfaceType.HasAttribute<Utils.InternalUsageAttribute>() || interfaceObj.InterfaceType.HasAttribute<Utils.InternalUsageAttribute>())
                {
                    continue;
                }

                // Listening for Selected is what keeps at most one interface selected; see
                // Interface_PropertyChanged.
                if (interfaceObj is INotifyPropertyChanged n)
                {
                    n.PropertyChanged += Interface_PropertyChanged;
                }

                // A failed transmit on the selected port of any interface disconnects the whole
                // connector.
                interfaceObj.TransmittingFailed += Disconnect;

                mConnectionInterfaces[interfaceType] = interfaceObj;
            }

            // RS232 is preferred as the initial selection. Otherwise the first interface in the
            // dictionary is selected.
            if (HasConnectionInterfaces)
            {
                if (mConnectionInterfaces.TryGetValue(InterfaceType.RS232, out IConnectionInterface? rs232CI))
                {
                    rs232CI.Selected = true;
                }
                else
                {
                    mConnectionInterfaces.Values.First().Selected = true;
                }
            }
        }
        #endregion ctors

        #region public methods       

        /// <summary>
        /// Checks whether <paramref name="interfaceType"/> is included in the list of allowed ConnectionInterfaces.
        /// </summary>
        /// <param name="interfaceType">The Interface type to be checked.</param>
        /// <returns><see langword="true"/> if <paramref name="interfaceType"/> is allowed, otherwise <see langword="false"/>.</returns>
        public bool HasConnectionInterface(InterfaceType interfaceType) => mConnectionInterfaces.ContainsKey(interfaceType);

        /// <summary>
        /// Selects a connection interface and returns it.
        /// </summary>
        /// <param name="interfaceType">The interface type to select.</param>
        public IConnectionInterface? SelectInterface(InterfaceType interfaceType)
        {
            if (mConnectionInterfaces.TryGetValue(interfaceType, out IConnectionInterface? @interface))
            {
                @interface.Selected = true;
                return @interface;
            }
            return null;
        }

        /// <summary>
        /// Connects to the currently selected connection of the selected interface.
        /// </summary>
        public async Task<bool> Connect()
        {
            if (SelectedConnectionInterface == null || mIsConnecting)
            {
                return false;
            }

            mIsConnecting = true;
            bool isConnect = await SelectedConnectionInterface.Connect();
            mIsConnecting = false;

            // IsConnected and Connected are raised only on success. A failed attempt raises
            // nothing.
            if (isConnect)
            {
                InvokePropertyChanged(nameof(IsConnected));
                mConnected?.Invoke(SelectedConnectionInterface.SelectedConnection!);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Disconnects from the currently selected connection of the selected interface.
        /// </summary>
        public void Disconnect()
        {
            // Returning early here means repeated calls, such as several transmit failures in a
            // row, raise Disconnected only once.
            if (!IsConnected)
            {
                return;
            }
            SelectedConnectionInterface?.Disconnect();
            mDisconnected?.Invoke();
            InvokePropertyChanged(nameof(IsConnected));
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Returns the connection interface of the given <paramref name="interfaceType"/> if available, otherwise null.
        /// </summary>
        /// <param name="interfaceType">The interface type to look up.</param>
        private IConnectionInterface? GetConnectionInterface(InterfaceType interfaceType)
        {
            if (!mConnectionInterfaces.TryGetValue(interfaceType, out var connectionInterface))
            {
                return null;
            }

            return connectionInterface;
        }

        /// <summary>
        /// Invoked if a properties of the connection interface (f.e baudrate) gets changed.
        /// </summary>
        private void Interface_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is not ConnectionInterfaceBase ci)
            {
                return;
            }

            // Dependent properties are raised again so that bindings reading through them refresh.
            switch (e.PropertyName)
            {
                case nameof(RS232ConnectionInterface.BaudRate):
                    InvokePropertyChanged(nameof(RS232ConnectionInterface));
                    InvokePropertyChanged(nameof(SelectedConnectionInterface));
                    break;

                case nameof(ConnectionInterfaceBase.Selected):
                    // Deselection is ignored. Without this, the loop below, which sets Selected to
                    // false on the others, would act again for each of them when it re-enters this
                    // handler.
                    if (!ci.Selected)
                    {
                        break;
                    }

                    // Keeps Selected exclusive: picking one interface clears all others.
                    // Interfaces are compared by InterfaceType, not by reference.
                    foreach (IConnectionInterface connectionInterface in this.mConnectionInterfaces.Values)
                    {
                        if (connectionInterface.InterfaceType != ci.InterfaceType)
                        {
                            connectionInterface.Selected = false;
                        }
                    }
                    InvokePropertyChanged(nameof(RS232ConnectionInterface));
                    InvokePropertyChanged(nameof(SelectedConnectionInterface));
                    InvokePropertyChanged(nameof(Available));

                    break;
            }
        }

        #endregion private methods
    }
}
