/*
 * drives one external converter from the command line: the first argument picks OpenOffice or the
 * PDF creator printer, which is initialised with a log and optionally given an engine and timeout.
 * The source's extension is then checked, a PDF is written beside the source, and Done ends the
 * run. The exit code is 0 only when conversion succeeds.
 */
using System;
using System.Diagnostics;
using System.IO;
using Telvovio.DocConv.Common;
using Telvovio.ToPDF.Support.Schedule;

namespace Telvovio.Support.PDFCreator.Example
{
    /// <summary>
    /// does the ToPDF host's part for one file:
    /// Telvovio.Support.PDFCreator.Example.exe PdfCreator|OpenOffice sourceFile [PdfCreator|PdfCreatorByFoxit] [timeoutSeconds]
    /// </summary>
    internal static class GExample
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2 || (args[0] != "PdfCreator" && args[0] != "OpenOffice"))
            {
                Console.WriteLine("usage: Telvovio.Support.PDFCreator.Example.exe PdfCreator|OpenOffice sourceFile [PdfCreator|PdfCreatorByFoxit] [timeoutSeconds]");
                return 1;
            }
            // lets Trace output written during the run appear on the console.
            Trace.Listeners.Add(new ConsoleTraceListener());

            IGExternalConverter converter = args[0] == "OpenOffice" ? new GOpenOffice() : new GPdfCreatorPrinter();
            bool initialised = converter.Initialise(out string errorText, new GDocConvLog());
            Console.WriteLine("Initialise: {0} {1}", initialised, errorText);
            if (!initialised)
            {
                return 1;
            }
            if (args.Length > 2)
            {
                converter.SetParam((int)GConParams.ParametersEnum.ConvertEngine, args[2]);
            }
            converter.Timeout = args.Length > 3 ? int.Parse(args[3]) : 0;

            // makes the path absolute, so the derived destination does not depend on the working
            // folder.
            string source = Path.GetFullPath(args[1]);
            if (!converter.IsSupportedType(Path.GetExtension(source)))
            {
                Console.WriteLine("{0} does not convert {1} files.", args[0], Path.GetExtension(source));
                return 1;
            }
            // for example, docs\a.docx becomes docs\a.pdf.
            string destination = Path.ChangeExtension(source, ".pdf");
            // the destination is passed by ref, so the converter may change it, and the next line
            // prints the returned value.
            bool converted = converter.ToPdf(source, ref destination, out errorText);
            Console.WriteLine(converted ? "PDF: " + destination : "Error: " + errorText);
            // runs whether or not conversion succeeded.
            converter.Done(true);
            return converted ? 0 : 1;
        }
    }
}
