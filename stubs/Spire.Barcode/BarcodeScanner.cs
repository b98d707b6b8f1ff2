// Stand-in for the Spire.Barcode package, which no registry here serves: only what
// TalvaZa's Recognizer calls, handing the decoding on to the ZXing.Net package.
using System.Drawing;
using System.Linq;
using ZXing;

namespace Spire.Barcode {

    public enum BarCodeType {
        QRCode, PDF417, Code39, Code39Extended, Code128, UpcSupplemental5
    }

    public static class BarcodeScanner {

        static readonly BarcodeFormat[] Formats = {
            BarcodeFormat.QR_CODE, BarcodeFormat.PDF_417, BarcodeFormat.CODE_39,
            BarcodeFormat.CODE_39, BarcodeFormat.CODE_128, BarcodeFormat.UPC_EAN_EXTENSION
        };

        public static string[] Scan(Bitmap bmp) {
            return Read(new BarcodeReader(), bmp);
        }

        public static string[] Scan(Bitmap bmp, BarCodeType type) {
            var reader = new BarcodeReader();
            reader.Options.PossibleFormats = new[] { Formats[(int)type] };
            reader.Options.UseCode39ExtendedMode = type == BarCodeType.Code39Extended;
            return Read(reader, bmp);
        }

        static string[] Read(BarcodeReader reader, Bitmap bmp) {
            var results = reader.DecodeMultiple(bmp);
            return results == null ? new string[0] : results.Select(r => r.Text).ToArray();
        }
    }
}
