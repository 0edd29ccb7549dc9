using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Telvovio.DocConv.Common;
using Telvovio.General;
using Telvovio.ToPDF.Support;
using Xunit;

namespace Telvovio.Support.PDFCreator.Tests
{
    public class GSupportTests
    {
        [Fact]
        public void ProcessHelpers_CountAndKillTheirPrograms()
        {
            // Init comes first because both helpers log through the log given here.
            GProcessPDFCreator.Init(new GDocConvLog());
            using (Process pdfCreator = GTestEnvironment.StartFakeProcess("PDFCreator"))
            {
                // A count of exactly 1 assumes no real PDFCreator is running.
                Assert.Equal(1, GProcessPDFCreator.IsRunningProcessPDFCreator());
                Assert.True(GProcessPDFCreator.KillAllProcessPDFCreator(true));
                // Waiting for exit shows the kill actually ended the process.
                Assert.True(pdfCreator.WaitForExit(5000));
            }

            GProcessOO.Init(new GDocConvLog());
            using (Process office = GTestEnvironment.StartFakeProcess("soffice.bin"))
            {
                Assert.Single(GProcessOO.GetAllRunningProcessOO());
                Assert.True(GProcessOO.KillAllProcessOO());
                Assert.True(office.WaitForExit(5000));
            }
        }

        [Fact]
        public void CallWithTimeout_RethrowsTheActionsExceptionAndStopsALateOne()
        {
            // The action's own exception type comes back, not a wrapper.
            Assert.Throws<InvalidOperationException>(() => GProcessCommon.CallWithTimeout(() => throw new InvalidOperationException(), 5000, null));
            // The action sleeps 5000 ms against a limit of 200 ms.
            Assert.Throws<TimeoutException>(() => GProcessCommon.CallWithTimeout(() => Thread.Sleep(5000), 200, null));
        }

        [Fact]
        public void CheckPdfCreated_WaitsForTheFileUntilItsTimeIsUp()
        {
            string pdf = GSupportCommon.CreateTempFilePath(".pdf", null);
            Task.Run(() =>
            {
                // The file appears only after 300 ms, so the check has to wait for it.
                Thread.Sleep(300);
                File.WriteAllText(pdf, "%PDF");
            });
            Assert.True(GSupportCommon.CheckPdfCreated(pdf, 10, DateTime.Now, null));
            // A file that never appears gives false once the time of 1 has run out.
            Assert.False(GSupportCommon.CheckPdfCreated(pdf + ".missing", 1, DateTime.Now, null));
        }

        [Fact]
        public void GException_TakesItsMessageFromTheTextId()
        {
            Assert.Equal("The input file a.doc does not exist.", new GException(29500001, 29550013, null, "a.doc").Message);
        }

        [Fact]
        public void GDocConvLog_WritesATextWithoutArgumentsAsItIs()
        {
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            // string.Format would throw on these braces, so a text without arguments must not be
            // formatted.
            new GDocConvLog("Test").WriteLn("{not a format}");
            Trace.Listeners.Remove(listener);
            Assert.Contains("[Test] INFO: {not a format}", writer.ToString());
        }
    }
}
