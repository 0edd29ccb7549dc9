using System.Threading.Tasks;
using Microsoft.Win32;
using Telvovio.DocConv.Common;
using Telvovio.ToPDF.Support.Schedule;
using Xunit;

namespace Telvovio.Support.PDFCreator.Tests
{
    public class GPdfCreatorPrinterTests
    {
        private static IGExternalConverter Initialised(string pdfCreatorVersion, out bool initialised, out string errorText)
        {
            // The version is stored as ApplicationVersion under a fixed key, and null leaves the
            // registry empty.
            return GTestEnvironment.Initialised(new GPdfCreatorPrinter(), pdfCreatorVersion == null ? null : @"SOFTWARE\pdfforge\PDFCreator\Program",
                "ApplicationVersion", pdfCreatorVersion, out initialised, out errorText);
        }

        /// <summary>
        /// Every conversion here is expected to fail, and the error text is what gets compared.
        /// </summary>
        private static string ToPdf(IGExternalConverter converter, string file)
        {
            string destination = file + ".pdf";
            Assert.False(converter.ToPdf(file, ref destination, out string errorText));
            return errorText;
        }

        [Fact]
        public void Initialise_AnswersFromPdfCreatorsRegistration()
        {
            Initialised(null, out bool initialised, out string errorText);
            Assert.False(initialised);
            Assert.Equal("PDFCreator is not installed.", errorText);

            Initialised("3.5.1", out initialised, out errorText);
            Assert.True(initialised);
        }

        [Fact]
        public void IsSupportedType_AcceptsListedTypesOnly()
        {
            IGExternalConverter converter = new GPdfCreatorPrinter();
            Assert.True(converter.IsSupportedType(".xlsx"));
            Assert.False(converter.IsSupportedType(".exe"));
        }

        [Fact]
        public void ToPdf_WithoutPdfCreator_AnswersNotInstalled()
        {
            // This message has no full stop, unlike the one Initialise gives.
            Assert.Equal("PDFCreator is not installed", ToPdf(Initialised(null, out _, out _), "/tmp/a.docx"));
        }

        [Fact]
        public void ToPdf_WithPdfCreator3_AnswersWithItsJobQueuesError()
        {
            // PdfCreator3 creates PDFCreator.JobQueue through COM, which Mono does not activate
            Assert.Equal("Unmanaged activation is not supported", ToPdf(Initialised("3.5.1", out _, out _), "/tmp/a.docx"));

            // a second converter goes by the version that the first one's install check found
            IGExternalConverter second = new GPdfCreatorPrinter();
            // Nothing resets the registry or the static install cache here, so this converter
            // finds what the first one left.
            Assert.True(second.Initialise(out _, new GDocConvLog()));
            Assert.Equal("Unmanaged activation is not supported", ToPdf(second, "/tmp/a.docx"));
        }

        [Fact]
        public async Task ToPdf_WithPdfCreator1_ChecksEachBranchsProgram()
        {
            IGExternalConverter converter = Initialised("1.7.3", out _, out _);
            Assert.Equal("Microsoft Word is not installed.", ToPdf(converter, "/tmp/a.docx"));

            // The engine parameter chooses which reader prints PDF input.
            converter.SetParam((int)GConParams.ParametersEnum.ConvertEngine, "PdfCreatorByFoxit");
            Assert.Equal("Foxit Reader is not installed.", ToPdf(converter, "/tmp/a.pdf"));
            converter.SetParam((int)GConParams.ParametersEnum.ConvertEngine, "PdfCreator");
            Assert.Equal("Adobe Reader is not installed.", ToPdf(converter, "/tmp/a.pdf"));

            Assert.Equal("The file type .xyz is not supported.", ToPdf(converter, "/tmp/a.xyz"));

            // Form Filler's printing through the registered printto program gives up when Filler602 does not start
            using (RegistryKey type = Registry.ClassesRoot.CreateSubKey(".zfo"))
            using (RegistryKey command = Registry.ClassesRoot.CreateSubKey(@"Zfo\shell\printto\command"))
            {
                type.SetValue("", "Zfo");
                // /bin/true exits at once, so Filler602 is never seen to start.
                command.SetValue("", "/bin/true %1 %2");
            }
            Task<string> zfo = Task.Run(() => ToPdf(converter, "/tmp/a.zfo"));
            // The 60-second bound makes a hang fail the test instead of blocking the run.
            Assert.Same(zfo, await Task.WhenAny(zfo, Task.Delay(60000)));
            Assert.Equal("The input file a.zfo does not exist.", await zfo);
        }

        [Fact]
        public void ToPdf_WithTimeout_AnswersThroughCallWithTimeout()
        {
            IGExternalConverter converter = Initialised("1.7.3", out _, out _);
            // Any timeout sends the call through CallWithTimeout, and the error still has to come
            // back unchanged.
            converter.Timeout = 30;
            Assert.Equal("Microsoft Word is not installed.", ToPdf(converter, "/tmp/a.docx"));
        }
    }
}
