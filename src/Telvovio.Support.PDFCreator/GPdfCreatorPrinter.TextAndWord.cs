using Telvovio.DocConv.Common;
using Telvovio.General;
using Telvovio.ToPDF.Support;
using Microsoft.Office.Interop.Word;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
namespace Telvovio.Support.PDFCreator
{
    public partial class GPdfCreatorPrinter : GConversionPlugin, IGExternalConverter
    {
        // =================================================================================================
        // METHODS
        public bool txt2pdf(string sourceFilename, ref string destFile, out string errorText)
        {
            // txt2pdf sends a file to the PDFCreator printer and waits for the conversion. On
            // success destFile is the PDF path in the source file's directory. Done(true) runs on
            // every exit path, including the early returns.
            m_oLog.WriteLn("--------------------------", LogSeverity.Debug);
            m_oLog.WriteLn("GPdfCreatorPrinter.txt2pdf", LogSeverity.Debug);
            errorText = string.Empty;
            try
            {
                FileInfo oInputFile = new FileInfo(sourceFilename);
                if (!NewPdfCreator)
                {
                    if (!RunAndSettingsPDFCreator(oInputFile, destFile, true, ref errorText))
                    {
                        m_oLog.WriteLn("Failed to set PDFCreator", true);
                        return false;
                    }
                    m_oCreator.cDefaultPrinter = PDFCreatorPrinterName;
                    m_oLog.WriteLn("PDFCreator active printer is: " + PDFCreatorPrinterName, LogSeverity.Debug);
                    SendFileToPrinter(oInputFile.FullName);
                    // The printer stays stopped until exactly one job is queued. Only then is it
                    // started, and the loop below waits for the queue to empty. Either wait throws
                    // once WaitForPrinting's limit passes.
                    while (m_oCreator.cCountOfPrintjobs != 1)
                    {
                        WaitForPrinting("PDFCreator: the document did not come to the queue.");
                    }
                    m_oLog.WriteLn("PdfCreator: documents are in queue.", LogSeverity.Debug);
                    // Clearing cPrinterStop is what releases the queued job for conversion. Before
                    // this the job only sits in the queue.
                    m_oCreator.cPrinterStop = false;
                    m_oLog.WriteLn("PDFCreator printer was started.", LogSeverity.Debug);
                    while (m_oCreator.cCountOfPrintjobs != 0)
                    {
                        WaitForPrinting("PDFCreator: the documents in the queue were not converted.");
                    }
                    m_oLog.WriteLn("PdfCreator: all files were converted.", LogSeverity.Debug);
                    // The PDF is expected next to the source, named after destFile. Example:
                    // source C:\in\a.txt with destFile D:\out\b.doc gives C:\in\b.pdf.
                    destFile = Path.GetDirectoryName(sourceFilename) + "\\" + Path.GetFileNameWithoutExtension(destFile) + ".pdf";

                    m_oTimerError.Stop();
                    // In this branch success is decided by m_sError, read after the error timer is
                    // stopped so it no longer changes.
                    errorText = m_sError;
                }
                else
                {
                    using (var creator = new PdfCreator3(m_oLog))
                    {
                        PrintViaPdfCreator2(creator, oInputFile, sourceFilename, ref destFile, out errorText);
                    }
                }
                return string.IsNullOrEmpty(errorText);
            }
            catch (Exception exception)
            {
                m_oLog.WriteLn(exception.Message, true);
                errorText = exception.Message;
                return false;
            }
            finally
            {
                Done(true);
            }
        }
        /// <summary>
        /// an Excel workbook goes the way of .ods spreadsheets: PDFCreator prints it through the application registered for it
        /// </summary>
        public bool xls2pdf(string sourceFilename, ref string destFile, out string errorText)
        {
            m_oLog.WriteLn("--------------------------", LogSeverity.Debug);
            m_oLog.WriteLn("GPdfCreatorPrinter.xls2pdf", LogSeverity.Debug);
            return txt2pdf(sourceFilename, ref destFile, out errorText);
        }
        private void CheckOperationStartTime()
        {
            // Only the first call sets the start. All later waits in the same operation measure
            // from that one moment.
            if (m_OperationStartTime == null)
                m_OperationStartTime = DateTime.Now;
        }
        /// <summary>
        /// a step of a wait on the printing: 100 ms, then errorText thrown once the conversion's Timeout, and at least 20 s,
        /// have passed since the wait's start (the operation's start if none is given)
        /// </summary>
        private void WaitForPrinting(string errorText, DateTime? since = null)
        {
            CheckOperationStartTime();
            // The limit is in seconds and never below 20. Example: Timeout 5 gives 20 s, Timeout
            // 60 gives 60 s. It is measured from `since`, or from the operation start. A wait
            // begun late in the operation therefore gets less of its own time.
            if (DateTime.Now.Subtract(since ?? m_OperationStartTime.Value).TotalSeconds > Math.Max(Timeout, 20))
            {
                throw new Exception(errorText);
            }
            System.Threading.Thread.Sleep(100);
        }
        private bool PrintViaPdfCreator2(PdfCreator3 pdfCreator, FileInfo inputFile, string sourceFileName, ref string destFile, out string errorText)
        {
            try
            {
                CheckOperationStartTime();
                // destFile is rewritten into the source directory before printing. PrintToPdf may
                // change it again through the ref.
                destFile = Path.GetDirectoryName(sourceFileName) + "\\" + Path.GetFileNameWithoutExtension(destFile) + ".pdf";
                pdfCreator.ImpersonatePrinting = true;
                return pdfCreator.PrintToPdf(inputFile, ref destFile, RemainingTimeout, out errorText);
            }
            catch (Exception ex)
            {
                // Reached only after an exception, so errorText holds its message.
                errorText = ex.Message;
            }

            return string.IsNullOrEmpty(errorText);
        }

        public bool doc2pdf(string sourceFilename, ref string destFile, out string errorText)
        {
            m_oLog.WriteLn("--------------------------", LogSeverity.Debug);
            m_oLog.WriteLn("GPdfCreatorPrinter.doc2pdf", LogSeverity.Debug);
            string sVersion = "";
            GSystemInformation sysInfo = new GSystemInformation(m_oLog);
            // Word is checked before either PDFCreator flow. The PdfCreator3 flow, which returns
            // before Word is created, also fails here when Word is missing.
            if (sysInfo.IsOfficeProductInstalled(OfficeProduct.MSWord, out sVersion))
                m_oLog.WriteLn("Word version: " + sVersion, LogSeverity.Debug);
            else
            {
                m_oLog.WriteLn("Word is not installed", true);
                errorText = GResources.GetResourceText(29550005);
                return false;
            }

            ApplicationClass oWordApp = null;
            object confirmConversions = false;
            object readOnly = false;
            object missing = Type.Missing;
            errorText = string.Empty;
            try
            {
                FileInfo oInputFile;
                oInputFile = new FileInfo(sourceFilename);
                if (!NewPdfCreator)
                {
                    if (!RunAndSettingsPDFCreator(oInputFile, destFile, true, ref errorText))
                    {
                        m_oLog.WriteLn("Failed to set PDFCreator", true);
                        return false;
                    }
                }
                else
                {
                    using (var creator = new PdfCreator3(m_oLog))
                    {
                        // This return means the Word automation below runs only when the old
                        // PDFCreator was set up above.
                        return PrintViaPdfCreator2(creator, oInputFile, sourceFilename, ref destFile, out errorText);
                    }
                }

                oWordApp = new ApplicationClass();
                m_oLog.WriteLn("Word object was created.", LogSeverity.Debug);

                m_oLog.WriteLn("Word set print all document.", LogSeverity.Debug);

                // Word must print to the PDFCreator printer. It is set before the document is
                // opened so PrintOut uses it.
                oWordApp.ActivePrinter = PDFCreatorPrinterName;
                m_oLog.WriteLn("Word: activate printer is " + oWordApp.ActivePrinter, LogSeverity.Debug);
                object fileName = oInputFile.FullName;
                #region Open

                Document doc = oWordApp.Documents.Open(ref fileName, ref confirmConversions, ref readOnly, ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);

                #endregion
                if (doc == null)
                {
                    errorText = GResources.GetResourceText(29550008);
                    m_oLog.WriteLn(errorText, true);
                    return false;
                }

                m_oLog.WriteLn($"Word document was opened. Intput file name: {fileName}", LogSeverity.Debug);
                m_oLog.WriteLn("Word: Caption active window: " + oWordApp.ActiveWindow.Caption.ToString(), LogSeverity.Debug);

                #region PRINT
                object background = true;
                object append = true;


                object range = WdPrintOutRange.wdPrintAllDocument;             //print all document

                object item = WdPrintOutItem.wdPrintDocumentContent;             //print document content
                object copies = 1;
                object pageType = WdPrintOutPages.wdPrintAllPages;                //print all pages
                object printToFile = false;

                // background is true, so PrintOut can return before spooling ends. That is why the
                // job queue is polled afterwards.
                oWordApp.PrintOut(ref background, ref append, ref range, ref missing, ref missing, ref missing, ref item,
                    ref copies, ref missing, ref pageType, ref printToFile,
                    ref missing, ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing);

                m_oLog.WriteLn("Word: document was sent printOut.", LogSeverity.Debug);


                if (NewPdfCreator)
                {
                    destFile = Path.GetDirectoryName(sourceFilename) + "\\" + Path.GetFileNameWithoutExtension(destFile) + ".pdf";
                    using (var creator = new PdfCreator3(m_oLog))
                    {
                        if (creator.PrintToPdf(oInputFile, ref destFile, RemainingTimeout, out errorText))
                            m_oLog.WriteLn("PDF printed.", LogSeverity.Debug);
                        else
                            m_oLog.WriteLn("PDF NOT printed. Error: " + errorText, LogSeverity.Debug);
                    }
                }
                else
                {
                    while (m_oCreator.cCountOfPrintjobs != 1)
                    {
                        WaitForPrinting("PDFCreator: the document did not come to the queue.");
                    }
                    m_oLog.WriteLn("PdfCreator: documents are in queue.", LogSeverity.Debug);
                    m_oCreator.cPrinterStop = false;
                    m_oLog.WriteLn("PDFCreator printer was started.", LogSeverity.Debug);
                    while (m_oCreator.cCountOfPrintjobs != 0)
                    {
                        WaitForPrinting("PDFCreator: the documents in the queue were not converted.");
                    }
                    m_oLog.WriteLn("PdfCreator: all files were converted. ", LogSeverity.Debug);
                }
                #endregion

                destFile = Path.GetDirectoryName(sourceFilename) + "\\" + Path.GetFileNameWithoutExtension(destFile) + ".pdf";
                return string.IsNullOrEmpty(errorText);
            }
            catch (Exception exception)
            {
                m_oLog.WriteLn(exception.Message, true);
                errorText = exception.Message;
                return false;
            }
            finally
            {
                // Cleanup has its own try so a failure here is only logged and cannot replace the
                // result or exception of the conversion.
                try
                {
                    Done(true);
                    m_oLog.WriteLn("--------------", LogSeverity.Debug);
                    m_oLog.WriteLn("finally block:", LogSeverity.Debug);
                    ClearWordObjects(oWordApp);
                }
                catch (Exception e)
                {
                    m_oLog.WriteLn("finally block failed: " + e.Message, LogSeverity.Debug);
                }
            }
        }
        /// <summary>
        /// Closes every open document without saving and releases each COM object. It then restores
        /// the printer and quits Word. Restore and quit each have their own try, so Word is still
        /// quit when restoring the printer fails.
        /// </summary>
        private void ClearWordObjects(ApplicationClass wordApp)
        {
            if (wordApp != null && wordApp.Documents != null)
            {
                foreach (Document document in wordApp.Documents)
                {
                    ((_Document)document).Close(ref FALSE, ref l_oUnknown, ref l_oUnknown);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(document);
                    m_oLog.WriteLn("word document object clear", LogSeverity.Debug);
                }
            }
            if (wordApp != null)
            {
                try
                {
                    // The printer is restored only when a default printer name is known.
                    if (!string.IsNullOrEmpty(DefaultPrinterName) && !string.IsNullOrEmpty(wordApp.ActivePrinter))
                    {
                        wordApp.ActivePrinter = DefaultPrinterName;
                        m_oLog.WriteLn("Default printer was set back.", LogSeverity.Debug);
                    }
                }
                catch (Exception e)
                {
                    m_oLog.WriteLn("Setting back the default printer failed. Description: " + e.Message, true);
                }

                try
                {
                    wordApp.Quit(ref FALSE, ref l_oUnknown, ref l_oUnknown);
                    m_oLog.WriteLn("Word application exited.", LogSeverity.Debug);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(wordApp);
                    wordApp = null;
                }
                catch (Exception e)
                {
                    m_oLog.WriteLn("Word application exit failed. Description: " + e.Message, true);
                }
            }
        }
    }
}
