/*
 * Offers serial ports as USB connection choices. CollectAvailableConnections wraps each port name
 * the system reports in an unopened USB port. Connect pushes the chosen baud rate onto the
 * selected port before the base class connects. GetParameters and SetParameters turn the selection
 * and baud rate into a serializable object and back.
 */
using TorvoTo._1000baseT1.Api.Connection.Ports;
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;
using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Threading.Tasks;

namespace TorvoTo._1000baseT1.Api.Connection
{
    [ConnectionInterface(InterfaceType.USB)]
    public class USBConnectionInterface : ConnectionInterfaceBase
    {
        [Serializable]
        public class USBConnectionInterfaceParameters
        {
            public string SelectedPortName { get; set;  }
            public USBBaudRate BaudRate { get; set; }

        }

        #region Properties
        private USBBaudRate _baudRate = EnumUtils.GetDefaultValue<USBBaudRate>();
        public USBBaudRate BaudRate
        {
            get => _baudRate;
            set => this.OnPropertyChanged(ref _baudRate, value);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns false without connecting when the selection is null or not a USB port, since the
        /// type pattern fails in both cases.
        /// </summary>
        public override async Task<bool> Connect()
        {
            //Set the baud rate on the selected port
            if(SelectedConnection is TorvoTo._1000baseT1.Api.Connection.Ports.USB usbPort)
                usbPort.BaudRate = this.BaudRate;
            else return false;

            return await base.Connect();
        }

        /// <summary>
        /// An empty port name stands for no selection.
        /// </summary>
        public USBConnectionInterfaceParameters GetParameters()
        {
            return new USBConnectionInterfaceParameters()
            {
                SelectedPortName = this.SelectedConnection?.PortName ?? string.Empty,
                BaudRate = this.BaudRate
            };
        }

        /// <summary>
        /// Matches by exact port name against the current list. If no port matches, the previous
        /// selection stays, but the baud rate is applied either way.
        /// </summary>
        public void SetParameters(USBConnectionInterfaceParameters parameters)
        {
            foreach(var port in this.AvailableConnections)
            {
                if(port.PortName == parameters.SelectedPortName)
                {
                    this.SelectedConnection = port;
                    break;
                }
            }            

            this.BaudRate = parameters.BaudRate;
        }

        public override string ToString()
        {
            return $"{InterfaceType.USB}, {BaudRate.GetDisplayName()}";
        }
        #endregion

        protected override ObservableCollection<IPort> CollectAvailableConnections()
        {
            var result = new ObservableCollection<IPort>();

            // Port names come from SerialPort.GetPortNames; none of the wrapped ports is opened
            // here.
            foreach(var portName in SerialPort.GetPortNames())
            {
                result.Add(new Ports.USB(portName));
            }

            return result;
        }
    }
}
