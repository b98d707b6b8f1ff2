/*
 * Tests drive TalvaZa's Recognizer and the ExtendedBarcodes program against images built on the
 * fly: a PNG holding a Code 128 barcode beside a QR code, and a hand-written multi-page TIFF. The
 * helpers write these under random names in the temp folder. RunProgram captures what the program
 * prints by swapping Console.Out around a call to its entry point. Each test checks an answer
 * string: "OK : 0" followed by the decoded texts, or a prefix beginning with "ERR:".
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using TalvaZa;
using Xunit;
using ZXing;

namespace TalvaZa.Tests {

    public class RecognizerTests {

        // 700x250: a Code 128 barcode at the left, a QR code at x=400.
        static string MakeImage(string file) {
            using (var img = new Bitmap(700, 250))
            using (var g = Graphics.FromImage(img)) {
                g.Clear(Color.White);
                // The 300x150 Code 128 at (20,50) spans x 20 to 320, and the 200x200 QR at
                // (400,25) spans x 400 to 600, so a vertical cut between 320 and 400 separates
                // them.
                g.DrawImage(new BarcodeWriter { Format = BarcodeFormat.CODE_128, Options = { Width = 300, Height = 150 } }.Write("CODE128-TEXT"), 20, 50);
                g.DrawImage(new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = { Width = 200, Height = 200 } }.Write("QR text"), 400, 25);
                img.Save(file, ImageFormat.Png);
            }
            return file;
        }

        // An uncompressed 8-bit grey TIFF, a page per bitmap.
        static string MakeTiff(string file, params Bitmap[] pages) {
            using (var w = new BinaryWriter(File.Create(file))) {
                // "II" little-endian byte order and the TIFF magic 42; the offset of the first
                // page's entries follows.
                w.Write(new byte[] { 73, 73, 42, 0 });
                foreach (var page in pages) {
                    // The 4 bytes written next serve as the header's first-entries offset for page
                    // one, and as the previous page's next-page link after that. For a 300x150
                    // first page, data is 8, size is 45000 and its entries start at 45008.
                    int data = (int)w.BaseStream.Position + 4, size = page.Width * page.Height;
                    w.Write(data + size); // where this page's entries start
                    for (int y = 0; y < page.Height; ++y) {
                        for (int x = 0; x < page.Width; ++x) {
                            // Only the red channel is written as the grey value, which is enough
                            // for the black-and-white barcode bitmaps.
                            w.Write(page.GetPixel(x, y).R);
                        }
                    }
                    // Pairs of TIFF tag and value: width, height, 8 bits per sample, no
                    // compression, black-is-zero, strip offset, one sample per pixel, the whole
                    // page as one strip, and strip byte count.
                    int[] tags = { 256, page.Width, 257, page.Height, 258, 8, 259, 1, 262, 1, 273, data, 277, 1, 278, page.Height, 279, size };
                    w.Write((short)(tags.Length / 2));
                    for (int i = 0; i < tags.Length; i += 2) {
                        w.Write((short)tags[i]);
                        // Type 4 (LONG) with a count of 1 makes each entry 12 bytes.
                        w.Write((short)4);
                        w.Write(1);
                        w.Write(tags[i + 1]);
                    }
                }
                // A zero next-page offset ends the chain of pages.
                w.Write(0);
            }
            return file;
        }

        static string TempFile() {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
        }

        static string RunProgram(params string[] args) {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try {
                // The entry point is static, so the target is null; args is passed as its single
                // string[] parameter.
                Assembly.Load("ExtendedBarcodes").EntryPoint.Invoke(null, new object[] { args });
            } finally {
                // Restoring in finally keeps later tests printing to the real console even if the
                // program throws.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void ProgramPrintsEveryBarcodeAndWritesPageFile() {
            string file = MakeImage(TempFile());
            string output = RunProgram(file, "0", "0");
            Assert.StartsWith("OK : 0\r\n", output);
            Assert.Contains("CODE128-TEXT", output);
            Assert.Contains("QR text", output);
            // The program also writes its answer to the input path plus "-0.bc", without the
            // trailing line end the console output has.
            Assert.Equal(output.TrimEnd(), File.ReadAllText(file + "-0.bc"));
        }

        [Fact]
        public void ProgramReportsMissingFile() {
            Assert.StartsWith("ERR: FileNotFound", RunProgram(TempFile()));
        }

        [Fact]
        public void TypeBitsChooseTheTypesRead() {
            string file = MakeImage(TempFile());
            Assert.Null(Recognizer.BarcodeTypesFromBCEX(0));
            // Bit 31 alone yields only the QR text, and bit 29 alone finds nothing in this image.
            Assert.Equal("OK : 0\r\nQR text", Recognizer.Decode(file, 0, 0, 0, 0, 1L << 31));
            Assert.StartsWith("ERR: NoBarcodesFound", Recognizer.Decode(file, 0, 0, 0, 0, 1L << 29));
        }

        [Fact]
        public void RegionLimitsWhatIsRead() {
            string file = MakeImage(TempFile());
            // Zero width and height read the whole image, as the earlier test shows; 350 wide
            // keeps only the Code 128 at x 20 to 320.
            Assert.Equal("OK : 0\r\nCODE128-TEXT", Recognizer.Decode(file, 0, 0, 350, 250));
            // The region runs past the 700-pixel edge and covers only x 600 to 700, which lies
            // beyond the QR code; this gives no barcodes rather than an error.
            Assert.StartsWith("ERR: NoBarcodesFound", Recognizer.Decode(file, 600, 0, 300, 250));
        }

        [Fact]
        public void PageNumberChoosesThePageRead() {
            string file = MakeTiff(TempFile() + ".tif",
                new BarcodeWriter { Format = BarcodeFormat.CODE_128, Options = { Width = 300, Height = 150 } }.Write("CODE128-TEXT"),
                new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = { Width = 200, Height = 200 } }.Write("QR text"));
            // Pages count from zero, so page 1 is the QR page, and page 2 does not exist.
            Assert.Equal("OK : 0\r\nQR text", Recognizer.Decode(file, 0, 0, 0, 0, 0, 1));
            Assert.Equal("OK : 0\r\nQR text", Recognizer.Decode(file, 0, 0, 200, 200, 0, 1));
            Assert.StartsWith("ERR: NoBarcodesFound", Recognizer.Decode(file, 0, 0, 0, 0, 0, 2));
        }

        [Fact]
        public void FileThatIsNotAnImageRaisesBarcodeException() {
            string file = TempFile();
            File.WriteAllText(file, "not an image");
            Assert.StartsWith("ERR: BarcodeException", Recognizer.Decode(file, 0, 0, 0, 0));
        }

        [Fact]
        public void HostDecodesRegionOfItsFile() {
            string folder = Recognizer.DecoderPath();
            Directory.CreateDirectory(folder);
            MakeImage(Path.Combine(folder, "8.png"));
            // The image is read from 8.png in the decoder folder, and the region keeps only the QR
            // code; the same answer is also written to result.txt.
            string answer = Recognizer.ExternalDecode(0, 8, 1, 0, 400, 300, 250, 0);
            Assert.Equal("OK : 0\r\nQR text", answer);
            Assert.Equal(answer, File.ReadAllText(Path.Combine(folder, "result.txt")));
        }

        [Fact]
        public void ListingsNameExtensionsAndTypes() {
            Assert.Equal("bmp\r\npng\r\ntif\r\njpg\r\npdf", Recognizer.SupportedExtns());
            Assert.Equal("0=QRCode\r\n1=PDF417\r\n2=Code39\r\n3=Code39Extended\r\n4=Code128\r\n5=UpcSupplemental5", Recognizer.SupportedBarcodeTypes());
        }
    }
}
