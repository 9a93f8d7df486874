/*
 * Extends the shared base configuration with the barcode settings that IConfigBarcode requires,
 * each with a default value.
 */
using ItfTools;

namespace SelvaLia
{
    public class cConfiguration : BaseConfig, IConfigBarcode
    {
        public bool BarcodeEnable { get; set; } = true;
        public string BarcodeBroadcast { get; set; } = "com.scanner.broadcast";
        public string BarcodeData { get; set; } = "data";
    }
}
