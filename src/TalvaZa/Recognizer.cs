/*
 * Reads barcodes from image files with Spire.Barcode and reports them as text whose first line is
 * "OK : 0" or "ERR: " plus a response code name. DecoderPath picks a per-process temp folder, and
 * ExternalDecode looks in that folder for a file named from a numeric id and an extension index,
 * so DecoderPath must run first to set tempFolder. Decode checks that the file exists and turns a
 * bit mask into barcode types. DecodeImage then picks the page, checks the region, rotates and
 * crops as asked. ScanForBarcodes scans the result and, when nothing is found, rotates it 90
 * degrees for one more try.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Spire.Barcode;



namespace TalvaZa {

#pragma warning disable CS1591

    public static class Recognizer {

        /// <summary>
        /// Set once by DecoderPath to a GUID-named path under the system temp path; only the path
        /// string is built here, no folder is created.
        /// </summary>
        static string tempFolder;
        /// <summary>
        /// Holds the string most recently returned by ExternalDecode.
        /// </summary>
        static string LastDecodeResult;

        /// <summary>
        /// Member order gives the numeric extension ids used by ExternalDecode's extnId; last is a
        /// sentinel whose value (5) is the count looped over by SupportedExtns.
        /// </summary>
        enum SuportedFileExtns {
            bmp, png, tif, jpg, pdf, last
        }

        /// <summary>
        /// Fail formats the member name, not its number, so messages read like "ERR: FileNotFound".
        /// </summary>
        enum ResponseCodes {
            Ok = 0,
            FileNotFound,
            DimensionsBeyondImageRange,
            NoBarcodesFound,
            BarcodeException
        }


        /// <summary>
        /// Only bits 31 to 28 count: 31 adds QRCode, 30 PDF417, 29 both Code39 variants, 28
        /// Code128. For example, mask 0xC0000000 yields QRCode and PDF417. Null is returned when
        /// none of these bits is set, and ScanForBarcodes takes null to mean scan without a type
        /// filter.
        /// </summary>
        public static IEnumerable<BarCodeType> BarcodeTypesFromBCEX(long BarcodeOptions) {
            List<BarCodeType> result = new List<BarCodeType>();
            if ((BarcodeOptions & (1L << 31)) > 0) {
                result.Add(BarCodeType.QRCode);
            }
            if ((BarcodeOptions & (1L << 30)) > 0) {
                result.Add(BarCodeType.PDF417);
            }
            if ((BarcodeOptions & (1L << 29)) > 0) {
                result.Add(BarCodeType.Code39);
                result.Add(BarCodeType.Code39Extended);
            }
            if ((BarcodeOptions & (1L << 28)) > 0) {
                result.Add(BarCodeType.Code128);
            }
            if (result.Count <= 0) {
                return null;
            }
            return result;
        }

        /// <summary>
        /// Produces "ERR: &lt;code name&gt;" and the message, separated by CRLF.
        /// </summary>
        static string Fail(ResponseCodes code, string message) {
            return string.Format("ERR: {0}\r\n{1}", code, message);
        }

        static string OK(string content) {
            return "OK : 0\r\n" + content;
        }



        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static string DecoderPath() {
            if(tempFolder == null) {
                tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            }
            return tempFolder;
        }



        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static string SupportedExtns() {
            string str = "";
            // Yields "bmp", "png", "tif", "jpg", "pdf" joined by CRLF, with no trailing separator.
            for(int i = 0; i < (int)SuportedFileExtns.last; ++i) {
                string extn = ((SuportedFileExtns)i).ToString();
                str += i > 0 ? ("\r\n" + extn) : extn;
            }
            return str;
        }

        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static string SupportedBarcodeTypes()   {
            string str = "";
            bool first = true;
            // Enum.ToString returns plain digits for an integer that isn't a defined member, so
            // the equality test skips gaps in BarCodeType's values; each kept entry reads
            // "value=name".
            for(int i = 0; i <= (int)BarCodeType.UpcSupplemental5; ++i) {
                string name = ((BarCodeType)i).ToString();
                if(!name.Equals(i.ToString())) {
                    string entry = string.Format("{0}={1}", i, name);
                    str += first ? entry : ("\r\n" + entry);
                    first = false;
                }
            }
            return str;
        }


        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static string ExternalDecode(long barcodeTypes, int fileId, int extnId, int top, int left, int width, int height, int pageNo) {
            // For example, fileId 7 and extnId 1 give "7.png"; an extnId outside the enum formats
            // as its number.
            string filename = Path.Combine(tempFolder, string.Format("{0}.{1}", fileId, ((SuportedFileExtns)extnId).ToString()));
            // Rotation is off and no .bc file is written; the same text is also saved as
            // result.txt in the temp folder, replacing any earlier one.
            LastDecodeResult = Decode(filename, left, top, width, height, barcodeTypes, pageNo, false, false);
            File.WriteAllText(Path.Combine(tempFolder, "result.txt"), LastDecodeResult);
            return LastDecodeResult;
        }

        static void log(string msg) {
        }


        /// <summary>
        /// A width of 0 (after DecodeImage takes absolute values) scans the whole page; exceptions
        /// from loading or scanning are caught and turned into a BarcodeException response.
        /// </summary>
        public static string Decode(string filename, int left, int top, int width, int height, long barcodeTypes = 0, int pageNumber = 0, bool rotated = false, bool outputResultFile = false) {
            string result = "";
            if (!File.Exists(filename)) {
                result = "File <'" + filename + "'> does not exist";
                result = Fail(ResponseCodes.FileNotFound, result);
            } else {
                try {
                    Rectangle region = new Rectangle(left, top, width, height);
                    var barcodeStrings = DecodeImage(filename, pageNumber, region, BarcodeTypesFromBCEX(barcodeTypes), rotated);
                    if (barcodeStrings == null || barcodeStrings.Length == 0) {
                        result = Fail(ResponseCodes.NoBarcodesFound, "No barcodes recognized in '" + filename + "'");
                    } else {
                        result = OK(string.Join("\r\n", barcodeStrings));
                    }
                } catch (Exception ex) {
                    result = "File:" + filename + " raised exception " + ex.Message;
                    log(result);
                    result = Fail(ResponseCodes.BarcodeException, result);
                }
            }
            if (outputResultFile) {
                OutputResult(filename, pageNumber, result);
            }
            return result;
        }

        /// <summary>
        /// Swaps the axes, so (10,20,100,50) becomes (20,10,50,100), letting a region given for the
        /// rotated image be checked against the unrotated size.
        /// </summary>
        static Rectangle TransposeOrientation(Rectangle region) {
            return new Rectangle() { X = region.Top, Y = region.Left, Width = region.Height, Height = region.Width };
        }

        static bool RegionOutsideImageBounds(int width, int height, Rectangle region, bool rotated) {
            var orientationTransformed = TransposeOrientation(region);
            if (rotated == false) {
                orientationTransformed = region;
            }
            // Only the right and bottom edges are compared. For example, a 200x100 image with
            // region (150,0,100,50) gives 250 > 200, so DecodeImage returns null and Decode
            // reports NoBarcodesFound.
            return (width < (orientationTransformed.Left + orientationTransformed.Width) ||
            height < (orientationTransformed.Top + orientationTransformed.Height));
        }

        static string[] DecodeImage(string filename, int pageNo, Rectangle region, IEnumerable<BarCodeType> barcodeTypes = null, bool rotated = false) {
            // Negative sizes become positive before the bounds check and the crop.
            region.Width = Math.Abs(region.Width);
            region.Height = Math.Abs(region.Height);
            using (Image img = Image.FromFile(filename)) {
                // A page number at or past the frame count skips decoding and falls through to
                // return null.
                if (img.GetFrameCount(FrameDimension.Page) > pageNo) {
                    img.SelectActiveFrame(FrameDimension.Page, pageNo);
                    if (RegionOutsideImageBounds(img.Width, img.Height, region, rotated)) {
                        return null;
                    }
                    using (MemoryStream ms = new MemoryStream()) {
                        // Re-encoding the selected frame as BMP in memory gives a separate Bitmap,
                        // so later rotation and cloning work on that copy and not on the loaded
                        // file image.
                        img.Save(ms, ImageFormat.Bmp);
                        using (Bitmap bmpInput = (Bitmap)Image.FromStream(ms)) {
                            if (rotated) {
                                // Rotation comes before cropping, so the region coordinates refer
                                // to the rotated image.
                                bmpInput.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            }
                            if (region.Width == 0) {
                                // Passing rotated as the final flag means an image that was
                                // already rotated gets no second, retry rotation.
                                return ScanForBarcodes(barcodeTypes, bmpInput, rotated);
                            } else {
                                // The cropped area is converted to 1-bit-per-pixel indexed format
                                // before scanning.
                                using (Bitmap bmp = bmpInput.Clone(region, PixelFormat.Format1bppIndexed)) {
                                    return ScanForBarcodes(barcodeTypes, bmp, rotated);
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// With final false and no results, bmp is rotated 90 degrees in place and scanned once
        /// more with final true, so the recursion goes at most one level deep.
        /// </summary>
        static string[] ScanForBarcodes(IEnumerable<BarCodeType> barcodeTypes, Bitmap bmp, bool final = false) {
            List<string> output = new List<string>();
            if (barcodeTypes == null) {
                var codes = BarcodeScanner.Scan(bmp);
                output.AddRange(codes);
            } else {
                foreach (var b in barcodeTypes) {
                    var codes = BarcodeScanner.Scan(bmp, b);
                    output.AddRange(codes);
                }
            }
            if (final || output.Count > 0) {
                return output.ToArray();
            } else { //if none found then rotate and try again. 
                bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                return ScanForBarcodes(barcodeTypes, bmp, true);
            }
        }


        /// <summary>
        /// Writes beside the source file, for example "scan.tif" page 0 becomes "scan.tif-0.bc".
        /// </summary>
        static void OutputResult(string filename, int pageNumber, string barcodestr) {
            File.WriteAllText(filename + string.Format("-{0}.bc", pageNumber), barcodestr);
        }
    }

#pragma warning restore CS1591

}
