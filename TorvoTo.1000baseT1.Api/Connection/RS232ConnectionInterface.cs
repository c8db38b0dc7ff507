/*
 * Connection interface registered for InterfaceType.RS232 through its attribute. It lists the
 * system's serial ports as RS232 ports, holds a baud rate, and copies that rate into the selected
 * port just before connecting. GetParameters and SetParameters save and restore the selected port
 * name and baud rate through the serializable nested class.
 */
using TorvoTo._1000baseT1.Api.Connection;
using TorvoTo._1000baseT1.Api.Connection.Ports;
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;
using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Threading.Tasks;

namespace TorvoTo._1000baseT1.Api.Connection
{
    /// <summary>
    /// Interface base class for RS232 connections.
    /// </summary>
    [ConnectionInterfaceBase.ConnectionInterface(InterfaceType.RS232)]
    public class RS232ConnectionInterface : ConnectionInterfaceBase
    {
        #region members

        /// <summary>
        /// Starts at the enum's default from EnumUtils; the setter goes through OnPropertyChanged,
        /// so the Connector's handler for BaudRate is notified.
        /// </summary>
        RS232BaudRate baudRate;

        #endregion members

        #region properties

        /// <summary>
        /// Contains the value of the serial baud rate.
        /// </summary>
        public RS232BaudRate BaudRate
        {
            get => this.baudRate;
            set => OnPropertyChanged(ref this.baudRate, value);
        }

        #endregion properties

        #region ctors

        /// <summary>
        /// Instantiates a new <see cref="RS232ConnectionInterface"/> object.
        /// </summary>
        public RS232ConnectionInterface()
        {
            this.baudRate = EnumUtils.GetDefaultValue<RS232BaudRate>();
        }

        #endregion ctors

        #region public methods

        public override async Task<bool> Connect()
        {
            // The rate is copied at connect time, so a change made after selecting a port still
            // applies; a null or non-RS232 selection returns false without calling the base.
            if (SelectedConnection is RS232 rs232)
            {
                rs232.BaudRate = this.BaudRate;
            }
            else
            {
                return false;
            }

            return await base.Connect();
        }

        public RS232ConnectionInterfaceParameters GetParameters()
        {
            return new RS232ConnectionInterfaceParameters()
            {
                SelectedPortName = SelectedConnection?.PortName ?? string.Empty,
                BaudRate = this.BaudRate,
            };
        }

        public void SetParameters(RS232ConnectionInterfaceParameters parameters)
        {
            // The port is matched by name; if no available port has the saved name, the selection
            // stays as it was but the baud rate is still applied.
            foreach (IPort port in AvailableConnections)
            {
                if (port.PortName == parameters.SelectedPortName)
                {
                    SelectedConnection = port;
                    break;
                }
            }
            this.BaudRate = parameters.BaudRate;
        }

        public override string ToString()
        {
            // The result is the interface type, an underscore, then the baud rate's display name.
            return $"{InterfaceType.RS232}_{this.BaudRate.GetDisplayName()}";
        }

        #endregion public methods

        #region protected methods

        protected override ObservableCollection<IPort> CollectAvailableConnections()
        {
            ObservableCollection<IPort> ports = new();

            // Creates a new RS232 port for each name SerialPort.GetPortNames reports at call time;
            // if there are no ports, the collection is empty.
            foreach (string portname in SerialPort.GetPortNames())
            {
                RS232 rs232 = new RS232(portname);
                ports.Add(rs232);
            }

            return ports;
        }

        #endregion protected methods

        /// <summary>
        /// Plain data holder for GetParameters and SetParameters; marked Serializable so the
        /// settings can be stored.
        /// </summary>
        [Serializable]
        public class RS232ConnectionInterfaceParameters
        {
            string selectedPortName;
            RS232BaudRate baudRate;

            public string SelectedPortName
            {
                get => this.selectedPortName;
                set => this.selectedPortName = value;
            }

            public RS232BaudRate BaudRate
            {
                get => this.baudRate;
                set => this.baudRate = value;
            }
        }
    }
}
