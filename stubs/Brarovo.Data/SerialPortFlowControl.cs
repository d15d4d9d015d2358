// Stand-in for Brarovo.Data.SerialPortFlowControl of the maker's data model: a Java-style enum whose
// constant name travels in _Value (the printer writers switch on "NONE" / "HARDWARE").
namespace Brarovo.Data
{
    public sealed class SerialPortFlowControl
    {
        public static readonly SerialPortFlowControl NONE = new SerialPortFlowControl("NONE");
        public static readonly SerialPortFlowControl HARDWARE = new SerialPortFlowControl("HARDWARE");

        public readonly string _Value;

        private SerialPortFlowControl(string value)
        {
            _Value = value;
        }
    }
}
