// Stand-in for Brarovo.Data.DeviceSettings of the maker's data model: the settings every device driver
// gets, here only the name of the Cash Server's (Java-side) driver.
namespace Brarovo.Data
{
    public class DeviceSettings
    {
        public string JavaDriver { get; set; }
    }
}
