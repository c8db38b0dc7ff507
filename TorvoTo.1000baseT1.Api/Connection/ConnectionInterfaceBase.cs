/*
 * Base for connection interfaces that own a list of discovered ports and one selected port. The
 * derived class collects the list at construction and on each refresh, and the selection is kept
 * within that list. Transmit failures of the selected port are re-raised as this object's own
 * TransmittingFailed event. Connect and Disconnect act on whichever port is selected. Reflection
 * over the attribute declared here maps each InterfaceType to a concrete implementation.
 */
using TorvoTo._1000baseT1.Api.Connection.Ports;
using TorvoTo._1000baseT1.Api.Misc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace TorvoTo._1000baseT1.Api.Connection
{
    public abstract class ConnectionInterfaceBase : ModelBase, IConnectionInterface
    {
        #region Properties
        private bool _selected;
        public bool Selected { get => _selected; set => OnPropertyChanged(ref _selected, value); }

        private ObservableCollection<IPort> _availableConnections;
        /// <summary>
        /// The setter is private; the list is replaced only by RefreshAvailableConnections, which
        /// raises the change notification itself.
        /// </summary>
        public ObservableCollection<IPort> AvailableConnections { get => _availableConnections; private set => _availableConnections = value; }

        private IPort _selectedConnection;
        public IPort SelectedConnection
        {
            get => _selectedConnection;
            set
            {
                // In case the specified connection "value" is not found in the available conection, return.
                if (value != null && !AvailableConnections.Contains(value))
                {
                    return;
                }

                // Detaching from the old port first means that assigning the same port again
                // leaves exactly one handler, and a replaced port no longer forwards failures
                // here.
                if (_selectedConnection != null)
                {
                    _selectedConnection.TransmittingFailed -= OnTransmittingFailed;
                }

                _selectedConnection = value;

                if (value != null)
                {
                    value.TransmittingFailed += OnTransmittingFailed;
                }

                // Raised on every accepted assignment, even when the value did not change.
                InvokePropertyChanged(nameof(SelectedConnection));
            }
        }

        /// <summary>
        /// Forwarded from whichever port is selected when it reports the failure.
        /// </summary>
        public event Action TransmittingFailed;
        #endregion

        /// <summary>
        /// Scans the assembly that declares IConnectionInterface for concrete implementers that
        /// carry the attribute; if two share an InterfaceType, the first one returned by GetTypes
        /// is kept and the rest are skipped.
        /// </summary>
        internal static Dictionary<InterfaceType, Type> GetConnectionInterfaceTypes()
        {
            Dictionary<InterfaceType, Type> connectionInterfaceTypes = new();

            Type connectionInterfaceType = typeof(IConnectionInterface);

            foreach (Type type in connectionInterfaceType.Assembly.GetTypes().Where(t => connectionInterfaceType.IsAssignableFrom(t) && !t.IsAbstract))
            {
                if (type.GetCustomAttribute<ConnectionInterfaceAttribute>() is ConnectionInterfaceAttribute attribute && !connectionInterfaceTypes.ContainsKey(attribute.InterfaceType))
                {
                    connectionInterfaceTypes.Add(attribute.InterfaceType, type);
                }
            }

            return connectionInterfaceTypes;
        }

        public virtual InterfaceType InterfaceType
        {
            get
            {
                // The attribute is read by reflection on the runtime type at each access; types
                // without it report Unknown.
                ConnectionInterfaceAttribute attribute = GetType().GetCustomAttribute<ConnectionInterfaceAttribute>();

                if (attribute == null)
                {
                    return InterfaceType.Unknown;
                }
                else
                {
                    return attribute.InterfaceType;
                }
            }
        }

        public class ConnectionInterfaceAttribute : Attribute
        {
            private readonly InterfaceType _interfaceType;

            public InterfaceType InterfaceType => _interfaceType;

            public ConnectionInterfaceAttribute(InterfaceType interfaceType)
            {
                _interfaceType = interfaceType;
            }
        }

        public ConnectionInterfaceBase()
        {
            // CollectAvailableConnections runs here, during base construction and before the
            // derived constructor body; derived field initializers have already run.
            RefreshAvailableConnections();
        }

        protected abstract ObservableCollection<IPort> CollectAvailableConnections();

        public void RefreshAvailableConnections()
        {
            IPort activeCon = SelectedConnection;

            // If there is an active connection, do not re-initialize the collection and return.
            if (activeCon?.IsConnected ?? false)
            {
                return;
            }

            AvailableConnections = CollectAvailableConnections();

            InvokePropertyChanged(nameof(AvailableConnections));

            if (activeCon == null)
            {
                SelectedConnection = AvailableConnections.FirstOrDefault();
            }
            else
            {
                // After collection the ports are new objects, so the old choice is matched by
                // PortName. If it is gone, the first port is taken, or null when the list is
                // empty.
                IPort sameConnection = AvailableConnections.FirstOrDefault(x => x.PortName == activeCon.PortName);

                SelectedConnection = sameConnection ?? AvailableConnections.FirstOrDefault();
            }
        }

        public bool SelectConnection(string connectionPortName)
        {
            // Returns false and keeps the current selection when no port has that name.
            IPort connection = AvailableConnections.FirstOrDefault(x => x.PortName == connectionPortName);

            if (connection != null)
            {
                SelectedConnection = connection;

                return true;
            }

            return false;
        }

        public virtual async Task<bool> Connect()
        {
            // With no selected port this returns false without attempting a connection.
            bool isConnected = SelectedConnection != null;

            if (isConnected)
            {
                isConnected = await SelectedConnection.Connect();
            }

            return isConnected;
        }

        public void Disconnect()
        {
            SelectedConnection?.Disconnect();
        }

        private void OnTransmittingFailed()
        {
            TransmittingFailed?.Invoke();
        }
    }
}
