/*
 * Backs the serial data-source settings screen. The constructor shows the saved port and baud rate
 * and fills the port list from the system's current serial port names. Update writes the selected
 * port and rate into a settings object without saving it, and DoCmdPreviewPort rescans the ports.
 * Setters notify only when the value changes.
 */
using Component.Comm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RTKBase
{
    public class SerialSourceViewModel : Stylet.Screen
    {
        /// <summary>
        /// 波特率
        /// </summary>
        List<string> _baudRates = new List<string> { "230400", "115200", "57600", "19200", "38400", "9600" };

        public List<string> BaudRates
        {
            get { return _baudRates; }
            set
            {
                if (object.Equals(BaudRates, value))
                    return;

                _baudRates = value;
                NotifyOfPropertyChange(() => BaudRates);
            }
        }

        string _selectedBaudRate = "115200";
        public string SelectedBaudRate
        {
            get { return _selectedBaudRate; }
            set
            {
                if (string.Equals(_selectedBaudRate, value, StringComparison.Ordinal))
                    return;

                _selectedBaudRate = value;
                NotifyOfPropertyChange(() => SelectedBaudRate);
            }
        }

        ObservableCollection<string> _ports = new ObservableCollection<string>();
        public ObservableCollection<string> Ports
        {
            get { return _ports; }
            set
            {
                if (object.Equals(Ports, value))
                    return;

                _ports = value;
                NotifyOfPropertyChange(() => Ports);
            }
        }

        string _selectedPort;
        public string SelectedPort
        {
            get { return _selectedPort; }
            set
            {
                if (string.Equals(_selectedPort, value, StringComparison.Ordinal))
                    return;

                _selectedPort = value;
                NotifyOfPropertyChange(() => SelectedPort);
            }
        }


        /// <summary>
        /// The saved port and rate are selected before the list is filled, so a port that has since
        /// vanished stays selected, and a rate outside BaudRates is still shown. A missing setting
        /// replaces the 115200 default with null.
        /// </summary>
        public SerialSourceViewModel(StyletIoC.IContainer container, RTKBaseSetting setting)
        {
            SelectedPort = setting.BaseSerialPortName;
            SelectedBaudRate = setting.BaseSerialPortBaudRate;

            foreach (string devName in UartAdapter.PortNames)
            {
                Ports.Add(devName);
            }

            DisplayName = "串口数据源";
        }

        public void Update(RTKBaseSetting setting)
        {
            setting.BaseSerialPortName = SelectedPort;
            setting.BaseSerialPortBaudRate = SelectedBaudRate;
        }

        /// <summary>
        /// Rescans and always resets the selection to the first port found, or to an empty string
        /// when none exist, dropping the previous choice.
        /// </summary>
        public void DoCmdPreviewPort()
        {
            Ports.Clear();
            foreach (string devName in UartAdapter.PortNames)
            {
                Ports.Add(devName);
            }
            SelectedPort = Ports.Count > 0 ? Ports[0] : string.Empty;
        }
    }
}
