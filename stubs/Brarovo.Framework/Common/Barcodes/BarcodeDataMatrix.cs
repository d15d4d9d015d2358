// Stand-in for Brarovo.Framework.Common.Barcodes.BarcodeDataMatrix of the maker's framework:
// a DataMatrix commodity mark (GTIN and serial number).
namespace Brarovo.Framework.Common.Barcodes
{
    public class BarcodeDataMatrix : Barcode
    {
        public string Gtin { get; set; }

        public string SerialNumber { get; set; }
    }
}
