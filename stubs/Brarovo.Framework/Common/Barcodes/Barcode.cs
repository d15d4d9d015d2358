// Stand-in for Brarovo.Framework.Common.Barcodes.Barcode of the maker's framework: a parsed barcode.
namespace Brarovo.Framework.Common.Barcodes
{
    public class Barcode
    {
        public string Text { get; set; }
    }
}
