// Stand-in for Brarovo.Data.PortWriterDriverSettings of the maker's data model: settings of a printer
// driver that writes raw bytes to a COM or LPT port.
namespace Brarovo.Data
{
    public class PortWriterDriverSettings : DeviceSettings
    {
        public string PortType { get; set; }

        public int PortNumber { get; set; }

        public int BaudRate { get; set; }

        public SerialPortFlowControl FlowControl { get; set; }
    }
}
