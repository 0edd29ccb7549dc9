using System.IO;
using System.Linq;
using Telvovio.DocConv.Common;
using Telvovio.ToPDF.Support;
using Xunit;

namespace Telvovio.Support.PDFCreator.Tests
{
    /// <summary>
    /// These tests need pdftotext and a LibreOffice program at
    /// /usr/lib/libreoffice/program/soffice, because that path is what the registry value points
    /// to.
    /// </summary>
    public class GOpenOfficeTests
    {
        private static IGExternalConverter Initialised(string libreOfficeVersion, out bool initialised, out string errorText)
        {
            // A null version writes no registry key at all, which is the not-installed case.
            // Otherwise the Path value sits under a key named by the version.
            return GTestEnvironment.Initialised(new GOpenOffice(), libreOfficeVersion == null ? null : @"SOFTWARE\LibreOffice\LibreOffice\" + libreOfficeVersion,
                "Path", "/usr/lib/libreoffice/program/soffice", out initialised, out errorText);
        }

        [Fact]
        public void Initialise_AcceptsSupportedLibreOfficeOnly()
        {
            Initialised("7.4", out bool initialised, out string errorText);
            Assert.True(initialised, errorText);

            Initialised("6.0", out initialised, out errorText);
            Assert.False(initialised);
            // StartsWith leaves room for text after the version sentence.
            Assert.StartsWith("LibreOffice version 6.0 is not supported.", errorText);

            Initialised(null, out initialised, out errorText);
            Assert.False(initialised);
            Assert.Equal("LibreOffice is not installed.", errorText);
        }

        [Fact]
        public void ToPdf_ConvertsSupportedDocumentsToPdfA1()
        {
            IGExternalConverter converter = Initialised("7.4", out _, out _);
            string html = GSupportCommon.CreateTempFilePath(".html", null);
            File.WriteAllText(html, "<html><body><p>Hello from Telvovio</p></body></html>");
            // The output path is passed by ref, so the result is read from pdf after the call
            // rather than from the name given.
            string pdf = html;
            Assert.True(converter.ToPdf(html, ref pdf, out string errorText), errorText);

            string content = File.ReadAllText(pdf);
            Assert.StartsWith("%PDF", content);
            // The PDF/A part number is found by reading the whole file as text, so the metadata
            // has to be stored uncompressed.
            Assert.Contains("<pdfaid:part>1</pdfaid:part>", content);
            Assert.Contains("Hello from Telvovio", GTestEnvironment.PdfToText(pdf));

            // what IsSupportedType accepts converts; a fragment of a listed type is not accepted
            string htm = Path.ChangeExtension(html, ".htm");
            File.Copy(html, htm);
            Assert.True(converter.IsSupportedType(".htm"));
            Assert.True(converter.ToPdf(htm, ref pdf, out errorText), errorText);
            Assert.Contains("Hello from Telvovio", GTestEnvironment.PdfToText(pdf));
            // ".do" is a prefix of a listed extension, so this checks that matching is on the
            // whole extension.
            Assert.False(converter.IsSupportedType(".do"));
        }

        [Fact]
        public void ToPdf_ConvertsEachTifPageToAPdfPage()
        {
            IGExternalConverter converter = Initialised("7.4", out _, out _);
            string tif = GSupportCommon.CreateTempFilePath(".tif", null);
            using (var writer = new BinaryWriter(File.Create(tif)))
            {
                // two uncompressed 8x8 RGB pages: a header, then each page's directory of 9 entries and its 192 bytes of pixels
                writer.Write(new byte[] { 0x49, 0x49, 42, 0, 8, 0, 0, 0 });
                // Each page takes 306 bytes: a 2-byte count, 9 entries of 12 bytes, a 4-byte next
                // offset (114 so far), then 192 pixel bytes. So page 0 starts at 8 and page 1 at
                // 314.
                for (uint page = 0, directory = 8; page < 2; page++, directory += 306)
                {
                    var entries = new (ushort tag, ushort type, uint value)[] { (256, 3, 8), (257, 3, 8), (258, 3, 8), (259, 3, 1), (262, 3, 2), (273, 4, directory + 114), (277, 3, 3), (278, 3, 8), (279, 4, 192) };
                    writer.Write((ushort)entries.Length);
                    foreach (var entry in entries)
                    {
                        writer.Write(entry.tag);
                        writer.Write(entry.type);
                        // This writes an int, 4 bytes, as the count of each entry.
                        writer.Write(1);
                        writer.Write(entry.value);
                    }
                    // The last page links to 0, which ends the chain.
                    writer.Write(page == 0 ? directory + 306 : 0);
                    // The pages are filled with 0 and 200, so they differ.
                    writer.Write(Enumerable.Repeat((byte)(page * 200), 192).ToArray());
                }
            }
            string pdf = tif;
            Assert.True(converter.ToPdf(tif, ref pdf, out string errorText), errorText);
            // pdftotext ends every page with a form feed, so two pages give two.
            Assert.Equal(2, GTestEnvironment.PdfToText(pdf).Count(character => character == '\f'));
        }
    }
}
