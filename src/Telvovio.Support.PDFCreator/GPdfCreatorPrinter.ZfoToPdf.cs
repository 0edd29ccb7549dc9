using System;


using System.IO;
using System.Runtime.InteropServices;
using System.Drawing.Printing;

using Telvovio.ToPDF.Support;
using Telvovio.DocConv.Common;

namespace Telvovio.Support.PDFCreator
{
    public partial class GPdfCreatorPrinter : GConversionPlugin, IGExternalConverter
    {
        #region IGExternalConverter

        /// <summary>
        /// The two newer converters are tried first. This PDFCreator path, with FormFiller as the
        /// last fallback, runs only when both fail. errorText from those attempts is cleared below.
        /// </summary>
        public bool zfo2pdf(string sourceFilename, ref string destFile, out string errorText)
        {
            #region TryGen

            if (zfo2pdf_NEW_2(sourceFilename, ref destFile, out errorText))
                return true;

            if (zfo2pdf_NEW(sourceFilename, ref destFile, out errorText))
                return true;

            #endregion

            m_oLog.WriteLn("--------------------------");
            m_oLog.WriteLn("GPdfCreatorPrinter.zfo2pdf");

            errorText = string.Empty;
            FileInfo oSrcFileInfo;

            try
            {
                // A .ISDS file is renamed, not copied, to .zfo in the same directory. It no longer
                // exists under its old name. File.Move throws if the .zfo already exists, and that
                // ends in the outer catch.
                if (Path.GetExtension(sourceFilename).ToUpper() == ".ISDS")
                {
                    var fnZfo = Path.Combine(Path.GetDirectoryName(sourceFilename), Path.GetFileNameWithoutExtension(sourceFilename) + ".zfo");
                    File.Move(sourceFilename, fnZfo);
                    sourceFilename = fnZfo;
                }

                oSrcFileInfo = new FileInfo(sourceFilename);

                this.m_sInputFile = oSrcFileInfo.FullName;

                bool converted = false;
                if (!NewPdfCreator)
                {
                    #region Set default printer

                    m_oLog.WriteLn("Set default printer Win32");
                    GPrintCommon.TrySetDefaultPrinter(PDFCreatorPrinterName);

                    if (!RunAndSettingsPDFCreator(oSrcFileInfo, destFile, true, ref errorText))
                    {
                        m_oLog.WriteLn("Failed to set PDFCreator", true);
                        return false;
                    }

                    m_oLog.WriteLn("Set default printer PdfCreator");
                    m_oCreator.cDefaultPrinter = PDFCreatorPrinterName;

                    #endregion
                }

                try
                {
                    if (!NewPdfCreator)
                    {
                        #region Try print

                        m_oLog.WriteLn("SendFileToPrinterBg.");
                        SendFileToPrinterBg();
                        var oStartTime = DateTime.Now;
                        var timeOut = GetTimeoutForPdfCreatorWait();
                        m_oLog.WriteLn($"PdfCreator: Wait for job. Current job count: {m_oCreator.cCountOfPrintjobs}");
                        // This loop spins without sleeping until one job is queued or the timeout
                        // in milliseconds passes. It breaks instead of throwing, so jobInQueue
                        // decides what follows.
                        while (m_oCreator.cCountOfPrintjobs != 1)
                        {
                            if (DateTime.Now.Subtract(oStartTime).TotalMilliseconds > timeOut)
                            {
                                break;
                            }
                        }
                        m_oLog.WriteLn($"PdfCreator - jobs in queue {m_oCreator.cCountOfPrintjobs}");

                        bool jobInQueue = m_oCreator.cCountOfPrintjobs == 1;
                        if (!jobInQueue)
                        {
                            m_oLog.WriteLn("PdfCreator: cannot print. ");
                            converted = false;
                        }

                        #endregion

                        #region Start PdfCreator printer

                        if (jobInQueue)
                        {
                            m_oLog.WriteLn("PdfCreator: documents are in queue. ");
                            m_oCreator.cPrinterStop = false;
                            m_oLog.WriteLn("PDFCreator printer was started.");

                            while (m_oCreator.cCountOfPrintjobs != 0)
                            {
                                // The limit counts from oStartTime, so time spent waiting for the
                                // job to enter the queue is included.
                                WaitForPrinting("PDFCreator: the documents in the queue were not converted.", oStartTime);
                            }

                            m_oLog.WriteLn("PdfCreator: all files were converted.");
                            destFile = Path.GetDirectoryName(sourceFilename) + "\\" + Path.GetFileNameWithoutExtension(destFile) + ".pdf";
                            m_oLog.WriteLn(string.Format("converted file: {0} ", destFile));

                            converted = true;
                        }

                        #endregion
                    }
                    else
                    {
                        using (var pdfCreator = new PdfCreator3(m_oLog))
                        {
                            converted = this.PrintViaPdfCreator2(pdfCreator, oSrcFileInfo, sourceFilename, ref destFile, out errorText);
                        }
                    }
                }
                catch (Exception oFirstExc)
                {
                    // The first attempt's exception is only logged. converted stays false and the
                    // FormFiller fallback runs.
                    m_oLog.WriteLn("PdfCreator: First attempt failed: " + oFirstExc.Message);
                }


                // Fallback to Form filler
                if (!converted)
                {
                    // Cleared so an error left by the first attempt does not make a successful
                    // fallback return false.
                    errorText = string.Empty;
                    GZfoToPdfConverter zfoConv = new GZfoToPdfConverter(null);
                    string parameters  = string.Format(" -pt  \"{0}\"", oSrcFileInfo.FullName);
                    // "Filler" is appended without a separator. Example: an install dir of C:\X\
                    // gives C:\X\Filler\Filler602.exe.
                    string ffLauncher = Path.Combine(zfoConv.GetFormFillerInstallDir(ref errorText) + "Filler", "Filler602.exe");

                    m_oLog.WriteLn("FormFiller path: " + ffLauncher);
                    m_oLog.WriteLn("Starting FormFiller process with params: " + parameters);

                    var pi = new PROCESS_INFORMATION();
                    int win32ErrorCode = -1;
                    var timeoutStartTime = DateTime.Now;

                    // pi receives the process id that the finally block uses to kill FormFiller.
                    bool success = new GProcessImpersonation(m_oLog).Launch($"\"{ffLauncher}\" {parameters}", true, ref win32ErrorCode, ref pi);
                    if (!success)
                    {
                        throw new Exception("Failed to start FormFiller process - Win32Error: " + win32ErrorCode);
                    }

                    try
                    {
                        m_oLog.WriteLn("FormFiller process started.");

                        string autosaveDir = "";
                        var autosaveDirPath = GetAutosaveDirectory(out autosaveDir, out _, out _, out _);
                        if (string.IsNullOrEmpty(autosaveDirPath))
                        {
                            m_oLog.WriteLn("Autosave directory not defined");
                            if (NewPdfCreator)
                            {
                                destFile = Path.GetDirectoryName(sourceFilename) + "\\" + Path.GetFileNameWithoutExtension(destFile) + ".pdf";

                                using (var pdfCreator = new PdfCreator3(m_oLog))
                                {
                                    var result = pdfCreator.PrintToPdf(oSrcFileInfo, ref destFile, RemainingTimeout, out errorText);
                                    if (result)
                                    {
                                        m_oLog.WriteLn("PDF printed.");
                                    }
                                    else
                                    {
                                        m_oLog.WriteLn($"PDF NOT printed. Error: {errorText}");
                                    }
                                }
                            }
                            else
                            {
                                var timeout = 20000;

                                var oStart = DateTime.Now;
                                m_oLog.WriteLn("Set default printer Win32");
                                GPrintCommon.TrySetDefaultPrinter(PDFCreatorPrinterName);
                                m_oLog.WriteLn("Set default printer PdfCreator");
                                m_oCreator.cDefaultPrinter = PDFCreatorPrinterName;

                                while (m_oCreator.cCountOfPrintjobs != 1)
                                {
                                    // While waiting for the job, this looks for a
                                    // TFormDangerDialog window and clicks its "Ano" button with
                                    // BM_CLICK. There is no sleep between polls.
                                    var hparent = Win32.FindWindow("TFormDangerDialog", "Bezpečnostní upozornění");

                                    var hwnd = Win32.FindWindowEx((IntPtr)hparent, IntPtr.Zero, "TButton", "Ano");

                                    if (hwnd != IntPtr.Zero)
                                    {
                                        Win32.SendMessage((int)hwnd, Win32.BM_CLICK, 0, (int)IntPtr.Zero);
                                    }

                                    // Integer division: 20000 / 1000 gives a 20 s limit.
                                    if (DateTime.Now.Subtract(oStart).TotalSeconds > timeout / 1000)
                                    {
                                        throw new Exception("FormFiller did not send document to printer.");
                                    }
                                }

                                m_oLog.WriteLn("PdfCreator: documents are in queue.");
                                m_oCreator.cPrinterStop = false;
                                m_oLog.WriteLn("PDFCreator printer was started.");

                                while (m_oCreator.cCountOfPrintjobs != 0)
                                {
                                    WaitForPrinting("PDFCreator: the documents in the queue were not converted.", oStart);
                                }
                                m_oLog.WriteLn("PdfCreator: all files were converted.");

                                destFile = Path.GetDirectoryName(sourceFilename) + "\\" + Path.GetFileNameWithoutExtension(destFile) + ".pdf";
                                m_oLog.WriteLn(string.Format("converted file: {0} ", destFile));
                            }

                        }
                        else
                        {
                            m_oLog.WriteLn($"Autosave directory defined: {autosaveDirPath}");
                            // The PdfCreator3 flow keeps the source extension in the name (a.zfo
                            // gives a.zfo.pdf). The old one drops it (a.zfo gives a.pdf).
                            var filenamePdf = Path.Combine(autosaveDirPath, (NewPdfCreator ? oSrcFileInfo.Name : Path.GetFileNameWithoutExtension(oSrcFileInfo.Name))+ ".pdf");

                            var oStart = DateTime.Now;
                            // Spins for up to 20 s until the file exists. It checks only that the
                            // file exists, not that writing has finished.
                            while (!File.Exists(filenamePdf))
                            {
                                if (DateTime.Now.Subtract(oStart).TotalSeconds > 20)
                                {
                                    throw new Exception("FormFiller did not send document to printer.");
                                }
                            }
                            destFile = filenamePdf;
                            m_oLog.WriteLn(string.Format("converted file: {0} ", destFile));
                        }

                    }
                    finally
                    {
                        // Close FormFiller
                        m_oLog.WriteLn("FormFiller TryKillProcess.");
                        // FormFiller is killed whenever it was launched, on success as well as on
                        // failure.
                        bool killed = GProcessCommon.TryKillProcess((int)pi.dwProcessId);
                        m_oLog.WriteLn($"FormFiller process was {(killed ? "" : "NOT ")}killed.");
                    }

                }
                return string.IsNullOrEmpty(errorText);
            }
            catch (Exception oExc)
            {
                m_oLog.WriteLn(oExc.Message, true);
                errorText = oExc.Message;
                return false;
            }
            finally
            {
                m_oLog.WriteLn("--------------");
                m_oLog.WriteLn("finally block:");

                Done(true);
            }
            
        }

        #endregion
    }
}
