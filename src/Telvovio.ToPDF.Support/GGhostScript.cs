/*
 * Converts an XPS file to PDF, optionally PDF/A-1b, by running Ghostscript's gxps as a hidden
 * child process with a time limit.
 */
using System;
using System.Diagnostics;
using System.IO;
using Telvovio.DocConv.Common;

namespace Telvovio.ToPDF.Support
{
    public enum PdfType
    {
        ePDF_A_1b,
    }

    public static class GGhostScript
    {
        /// <summary>
        /// writes pdfFile from xpsFile with Ghostscript's gxps (from gsDirectory, or from PATH when null)
        /// </summary>
        public static bool XpsToPdf(string xpsFile, string gsDirectory, string pdfFile, PdfType pdfType, int timeoutSec, GDocConvLog log)
        {
            // With no directory, the bare name is looked up through PATH when the process starts.
            string gxps = gsDirectory == null ? "gxps" : Path.Combine(gsDirectory, "gxps");
            // -dNOPAUSE and -dBATCH let gxps finish without prompts; the PDF/A switches are added
            // only for ePDF_A_1b and carry their own trailing space before -sOutputFile.
            string arguments = string.Format("-sDEVICE=pdfwrite -dNOPAUSE -dBATCH -dSAFER {0}-sOutputFile=\"{1}\" \"{2}\"",
                pdfType == PdfType.ePDF_A_1b ? "-dPDFA=1 -dPDFACompatibilityPolicy=1 " : "", pdfFile, xpsFile);
            try
            {
                log?.WriteLn("Running " + gxps + " " + arguments);
                using (var process = Process.Start(new ProcessStartInfo(gxps, arguments) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    // timeoutSec is in seconds, so 60 waits 60000 ms before the process is killed.
                    if (!process.WaitForExit(timeoutSec * 1000))
                    {
                        process.Kill();
                        log?.WriteLn("gxps did not finish in " + timeoutSec + " s", true);
                        return false;
                    }
                    // Success needs both a zero exit code and the output file on disk.
                    return process.ExitCode == 0 && File.Exists(pdfFile);
                }
            }
            catch (Exception ex)
            {
                log?.WriteLn(ex, "gxps failed");
                return false;
            }
        }
    }
}
