using Telvovio.DocConv.Common;
using Telvovio.General;
using Telvovio.ToPDF.Support;
using Telvovio.ToPDF.Support.Schedule;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Telvovio.Support.PDFCreator
{
    /// <summary>
    /// Convertor for ToPDF (launch PdfCreator directly)
    /// </summary>
    public partial class GPdfCreatorPrinter : GConversionPlugin, IGExternalConverter
    {
        /// <summary>
        /// Tries the Foxit reader first. If its print run fails, it falls back to Acrobat Reader
        /// when that is installed. Returns false with errorText set instead of throwing, because
        /// any exception is caught below.
        /// </summary>
        private bool ConvertByFoxit(string sourceFilename, ref string destFile, out string errorText)
        {
            try
            {
                string value;
                bool foxitReaderInstalled = new GSystemInformation(m_oLog).IsFoxitReaderInstalled(out value);
                if (foxitReaderInstalled)
                {
                    m_oLog.WriteLn("Foxit Reader INSTALLED");
                    // IsFoxitReaderInstalled returns a folder, so the executable name is appended
                    // to build the path that gets launched.
                    value += @"\FoxitReader.exe";
                    if (!pdf2pdfA(sourceFilename, PdfReaderType.FoxitReader, value, ref destFile, out errorText))
                    {
                        m_oLog.WriteLn("Conversion by Foxit failed.");
                        if (new GSystemInformation(m_oLog).IsAcrobatReaderInstalled(out string verRes, out value))
                        {
                            m_oLog.WriteLn("Acrobat Reader path: " + value);
                            // An unparseable version leaves acrobatVersion at 0, which passes the
                            // check below.
                            int.TryParse(verRes, out int acrobatVersion);
                            // Versions above 11 are rejected. The exception is caught below and
                            // becomes a false result whose errorText is the message.
                            if (acrobatVersion > 11)
                                throw new Exception(string.Format("Incorrect version '{0}' of Adobe Reader installed .", verRes));
                            return pdf2pdfA(sourceFilename, PdfReaderType.AdobeReader, value, ref destFile, out errorText);
                        }
                        else
                        {
                            // errorText still holds what the failed Foxit attempt set.
                            m_oLog.WriteLn("Acrobat Reader not installed." + value);
                            return false;
                        }
                    }
                    else
                    {
                        m_oLog.WriteLn("Converted by Foxit Reader");
                        return true;
                    }
                }
                else
                {
                    errorText = GResources.GetResourceText(29550024);
                    m_oLog.WriteLn("Foxit Reader NOT INSTALLED");
                    return false;
                }
            }
            catch (Exception e)
            {
                m_oLog.WriteLn(e.Message, true);
                errorText = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Adobe-only path, with the same version limit of 11 as the Foxit fallback. Any exception
        /// becomes a false result with its message in errorText.
        /// </summary>
        private bool ConvertByAdobeReader(string sourceFilename, ref string destFile, out string errorText)
        {
            try
            {
                errorText = "";
                string value;
                bool acrobatReaderInstalled = new GSystemInformation(m_oLog).IsAcrobatReaderInstalled(out value, out string readerPath);
                if (acrobatReaderInstalled)
                {
                    m_oLog.WriteLn("Acrobat Reader path: " + readerPath);
                    int.TryParse(value, out int acrobatVersion);
                    if (acrobatVersion > 11)
                        throw new Exception(string.Format("Incorrect version '{0}' of Adobe Reader installed .", value));
                    return pdf2pdfA(sourceFilename, PdfReaderType.AdobeReader, readerPath, ref destFile, out errorText);
                }
                else
                {
                    m_oLog.WriteLn("Acrobat Reader not installed." + readerPath);
                    errorText = GResources.GetResourceText(29550011);
                    return false;
                }
            }
            catch (Exception e)
            {
                m_oLog.WriteLn(e.Message, true);
                errorText = e.Message;
                return false;
            }
        }

        /// <summary>
        /// A ConvertEngine parameter matching one of the two engine names selects that engine
        /// alone. A missing or unmatched value falls through to Adobe first, then Foxit.
        /// </summary>
        public bool pdf2pdfA(string sourceFilename, ref string destFile, out string errorText)
        {
            try
            {
                errorText = "";
                string convertEngine = "";
                //read convert engine from additional parameters
                if (m_AdditionalParams.TryGetValue(GConParams.ParametersEnum.ConvertEngine, out convertEngine))
                {
                    if (convertEngine == GConvertor.ConverEngineTypeEnum.PdfCreatorByFoxit.ToString())
                        return ConvertByFoxit(sourceFilename, ref destFile, out errorText);

                    if (convertEngine == GConvertor.ConverEngineTypeEnum.PdfCreator.ToString())
                        return ConvertByAdobeReader(sourceFilename, ref destFile, out errorText);
                }
                
                //else try Acrobat Reader...if not, use Foxit
                if (!ConvertByAdobeReader(sourceFilename, ref destFile, out errorText))
                {
                    // The Foxit attempt overwrites the errorText from the failed Adobe attempt.
                    return ConvertByFoxit(sourceFilename, ref destFile, out errorText);
                }

                return true;
            }
            catch (Exception e)
            {
                m_oLog.WriteLn(e.Message, true);
                errorText = e.Message;
                return false;
            }
        }

        /// <summary>
        /// The current default is recorded in DefaultPrinterName before any change. Names are
        /// compared case-insensitively. A true result from TrySetDefaultPrinter is not trusted
        /// alone; the default is read back to confirm it.
        /// </summary>
        private bool TrySetPdfCreatorAsDefault(out string errText)
        {
            errText = "";
            DefaultPrinterName = GPrintCommon.TryGetDefaultPrinter(m_oLog);
            if (DefaultPrinterName.ToUpper() != PDFCreatorPrinterName.ToUpper())
            {
                m_oLog.WriteLn("Set default printer Win32");
                string errTxt = "Failed to set PDFCreator as default printer.";
                if (GPrintCommon.TrySetDefaultPrinter(PDFCreatorPrinterName))
                {
                    if (GPrintCommon.TryGetDefaultPrinter(m_oLog).ToUpper() != PDFCreatorPrinterName.ToUpper())
                    {
                        m_oLog.WriteLn(errTxt, true);
                        errText = errTxt;
                        return false;
                    }
                    else return true;
                }
                else
                {
                    m_oLog.WriteLn(errTxt, true);
                    errText = errTxt;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Order matters: configure PDFCreator, make it the default printer, launch the reader to
        /// print, then wait for the PDF. The wait goes through the job queue or through the
        /// autosave directory. The reader process is killed and Done(true) is called on every exit
        /// path.
        /// </summary>
        private bool pdf2pdfA(string sourceFilename, PdfReaderType reader, string readerPath, ref string destFile, out string errorText)
        {
            int res = 0, resReader = 0;
            this.CheckOperationStartTime();
            errorText = string.Empty;
            PROCESS_INFORMATION clsProcessInfo = new PROCESS_INFORMATION();
            try
            {
                string readerParams = "";
                // The Foxit arguments name the PDFCreator printer. The Adobe arguments name none,
                // so that job depends on PDFCreator being the default printer, which is set
                // further down.
                if (reader == PdfReaderType.FoxitReader)
                    readerParams = string.Format(@" -t ""{0}"" PDFCreator", sourceFilename);
                else if (reader == PdfReaderType.AdobeReader)
                    readerParams = string.Format(@" /n /t ""{0}""", sourceFilename);

                FileInfo fiSourceFile = new FileInfo(sourceFilename);
                var destSourceFolder = GetAutosaveDirectory(out _, out _, out _, out _);
                // With no autosave directory, the old COM API is told to autosave next to the
                // source file (changeAutosave true). Otherwise the existing autosave settings are
                // kept.
                if (string.IsNullOrEmpty(destSourceFolder))
                {
                    if (!NewPdfCreator && !RunAndSettingsPDFCreator(fiSourceFile, destFile, true, ref errorText))
                    {
                        m_oLog.WriteLn("Failed to set PDFCreator: " + errorText, true);
                        return false;
                    }
                }
                else
                {
                    if (!NewPdfCreator)
                    {
                        if (!RunAndSettingsPDFCreator(fiSourceFile, destFile, false, ref errorText))
                        {
                            m_oLog.WriteLn("Failed to set PDFCreator: " + errorText, true);
                            return false;
                        }

                        // Output will be picked up from the autosave directory rather than by
                        // counting jobs, so the printer is released right away.
                        m_oCreator.cPrinterStop = false;
                    }
                }
                if (!TrySetPdfCreatorAsDefault(out errorText)) return false;
                try
                {
                    try
                    {
                        // When Launch returns false, StartPdfReaderPrintProcess is tried with the
                        // remaining time. A nonzero result there is not treated as an error at
                        // this point.
                        if (!new GProcessImpersonation(m_oLog).Launch(string.Format("\"{0}\" {1}", readerPath, readerParams), false, ref resReader, ref clsProcessInfo))
                        {
                            if (StartPdfReaderPrintProcess(readerPath, readerParams, RemainingTimeout) == 0)
                            {
                                m_oLog.WriteLn(string.Format("{0} process started.", reader.ToString()));
                            }
                        }
                        else
                        {
                            m_oLog.WriteLn(string.Format("{0} process started.", reader.ToString()));
                        }
                    }
                    catch (Exception ex)
                    {
                        // After an exception, Launch is retried once, but this path always throws
                        // so that the outer catch runs the explicit-printer launch.
                        if (new GProcessImpersonation(m_oLog).Launch(string.Format("\"{0}\" {1}", readerPath, readerParams), false, ref res, ref clsProcessInfo))
                        {
                            m_oLog.WriteLn(string.Format("{0} process started.", reader.ToString()));
                        }
                        m_oLog.WriteLn(ex);
                        throw new Exception(string.Format("Failed to start {0} process - Win32Error: {1}", reader.ToString(), -1));
                    }
                }
                catch
                {
                    // Kills whatever reader instance was started. clsProcessInfo is then reset, so
                    // the finally block kills only the relaunched process.
                    if (clsProcessInfo.dwProcessId > 0U)
                    {
                        m_oLog.WriteLn(string.Format("Trying to kill {0} process [id={1}].", reader.ToString(), clsProcessInfo.dwProcessId));
                        bool readerKilled = GProcessCommon.TryKillProcess((int)clsProcessInfo.dwProcessId);
                        m_oLog.WriteLn(string.Format("{0} process was {1}killed.", reader.ToString(), readerKilled ? "" : "NOT "));
                    }
                    // This command line names the PDFCreator printer explicitly (passed twice)
                    // with port pdfcmon, so it does not depend on the default printer.
                    string printParams = string.Format("/s /o /h /t \"{0}\" \"{1}\" \"{1}\" \"pdfcmon\" ", sourceFilename, PDFCreatorPrinterName);
                    m_oLog.WriteLn("process parameters: " + printParams);
                    clsProcessInfo = new PROCESS_INFORMATION();
                    int printRes = -1;
                    if (new GProcessImpersonation(m_oLog).Launch(string.Format("\"{0}\" {1}", readerPath, printParams), false, ref printRes, ref clsProcessInfo))
                    {
                        m_oLog.WriteLn(string.Format("{0} process started.", reader.ToString()));
                    }
                    else
                    {
                        throw new Exception(string.Format("Failed to start {0} process - Win32Error: {1}", reader.ToString(), printRes));
                    }
                }

                if (string.IsNullOrEmpty(destSourceFolder))
                {
                    if (NewPdfCreator)
                    {
                        // Output lands in the source folder under the base name of destFile.
                        // Example: source C:\in\a.doc with destFile x.tmp gives C:\in\x.pdf.
                        destFile = Path.GetDirectoryName(sourceFilename) + "\\" + Path.GetFileNameWithoutExtension(destFile) + ".pdf";
                        using (var pdfCreator = new PdfCreator3(m_oLog))
                            pdfCreator.PrintToPdf(fiSourceFile, ref destFile, RemainingTimeout, out errorText);
                    }
                    else
                    {
                        // Uses a floor of 20000 ms. The time is measured from the operation start,
                        // not from the start of this loop.
                        double timeoutMs = RemainingTimeout > 20000.0 ? RemainingTimeout : 20000;
                        //wait until the document is in the PdfCreator queue
                        while (m_oCreator.cCountOfPrintjobs != 1)
                        {
                            TimeSpan timeFromOperationStartTime = DateTime.Now.Subtract(this.m_OperationStartTime.Value);
                            if (timeFromOperationStartTime.TotalMilliseconds > timeoutMs)
                            {
                                throw new Exception(string.Format("{0} did not send document to printer.", reader.ToString()));
                            }
                        }
                        m_oLog.WriteLn("PdfCreator: documents are in queue.");
                        m_oCreator.cPrinterStop = false;
                        m_oLog.WriteLn("PDFCreator printer was started.");
                        // WaitForPrinting runs at least once, even if the queue empties straight
                        // away.
                        do
                        {
                            WaitForPrinting("PDFCreator: the documents in the queue were not converted.");
                        }
                        while (m_oCreator.cCountOfPrintjobs != 0);
                        m_oLog.WriteLn("PdfCreator: all files were converted.");
                        // Matches the AutosaveFilename and AutosaveDirectory set by
                        // RunAndSettingsPDFCreator with changeAutosave true.
                        destFile = Path.GetDirectoryName(sourceFilename) + "\\" + Path.GetFileNameWithoutExtension(destFile) + ".pdf";
                        m_oLog.WriteLn(String.Format("converted file: {0} ", destFile));
                    }
                }
                else
                {
                    m_oLog.WriteLn("Autosave directory defined in '{0}'", destSourceFolder);
                    // The new PDFCreator keeps the full source name, while the old one uses the
                    // base name plus .pdf. Example: a.tmp is looked for as a.tmp in the first case
                    // and a.pdf in the second.
                    var acrobatResultFilename = Path.Combine(destSourceFolder, NewPdfCreator ? fiSourceFile.Name : Path.GetFileNameWithoutExtension(fiSourceFile.Name) + ".pdf");
                    m_oLog.WriteLn("Searching for file: " + acrobatResultFilename);
                    // Floor of 20 in the unit CheckPdfCreated takes. The time is counted from
                    // m_OperationStartTime.
                    var timeoutForPdfCreator = Timeout > 20 ? Timeout : 20;
                    if (GSupportCommon.CheckPdfCreated(acrobatResultFilename, timeoutForPdfCreator, m_OperationStartTime.Value, m_oLog))
                    {
                        destFile = acrobatResultFilename;
                        m_oLog.WriteLn("Converted file found. Length: " + new FileInfo(destFile).Length);
                    }
                    else
                        throw new Exception(string.Format("Pdf reader [{0}] did not send document to printer.", reader));
                }
                // PrintToPdf can report an error through errorText without throwing, so success
                // also requires errorText to be empty.
                return string.IsNullOrEmpty(errorText);
            }
            catch (Exception ex2)
            {
                m_oLog.WriteLn(ex2.Message, true);
                errorText = ex2.Message;
                return false;
            }
            finally
            {
                // Cleanup failures are only logged, so they never replace the result or the
                // exception being returned.
                try
                {
                    if (clsProcessInfo.dwProcessId > 0U)
                    {
                        m_oLog.WriteLn(string.Format("Trying to kill {0} process [id={1}].", reader.ToString(), clsProcessInfo.dwProcessId));
                        bool processKilled = GProcessCommon.TryKillProcess((int)clsProcessInfo.dwProcessId);

                        m_oLog.WriteLn(string.Format("{0} process was {1}killed.", reader.ToString(), processKilled ? "" : "NOT "));
                    }
                    this.Done(true);
                }
                catch (Exception ex3)
                {
                    this.m_oLog.WriteLn("finally block failed: " + ex3.Message);
                }

                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Matches process names by prefix. Only the first match is killed before returning true.
        /// </summary>
        private static bool KillAdobe(string name)
        {
            foreach (Process clsProcess in Process.GetProcesses().Where((Process clsProcess) => clsProcess.ProcessName.StartsWith(name)))
            {
                clsProcess.Kill();
                return true;
            }
            return false;
        }
    }
}
