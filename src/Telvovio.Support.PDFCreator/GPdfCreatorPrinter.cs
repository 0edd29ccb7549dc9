using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Timers;
using System.Threading;
using System.Reflection;
using Telvovio.ToPDF.Support;
using Word=Microsoft.Office.Interop.Word;
using System.IO;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Security.Principal;
using Telvovio.DocConv.Common;
using Telvovio.General;
using System.Windows.Forms;

namespace Telvovio.Support.PDFCreator
{
    public partial class GPdfCreatorPrinter : GConversionPlugin, IGExternalConverter
    {
        #region Constants

        //type of destination file in pdfCreator
        const int m_cnTypeFilePDF_A = 9;

        #endregion

        #region variables

        dynamic m_pErr;

        /// <summary>
        /// object of PDFCreator object
        /// </summary>
        private dynamic m_oCreator;

        static string m_sPdfCreatorVersion = "";
        static string m_sPdfCreatorExePath = "";
        /// <summary>
        /// The version prefix picks the API. "1.9" and "2" through "5" use PdfCreator3, and
        /// anything else, including the empty string before detection, uses the old COM path with
        /// m_oCreator.
        /// </summary>
        bool NewPdfCreator => m_sPdfCreatorVersion.StartsWith("2") || m_sPdfCreatorVersion.StartsWith("1.9") || m_sPdfCreatorVersion.StartsWith("3") || m_sPdfCreatorVersion.StartsWith("4") || m_sPdfCreatorVersion.StartsWith("5");

        /// <summary>
        /// timer for check the error and kill process
        /// </summary>
        System.Windows.Forms.Timer m_oTimerError;

        /// <summary>
        /// count of seconds for timeout
        /// if 0 -> no limit
        /// </summary>
        int m_nTimeout;

        bool m_bResult;

        string m_sInputFile;
        string m_sOutFile;
        string m_sError = "";

        /// <summary>
        /// true if PDFCreator are installed, null if is not checked
        /// </summary>
        static bool? m_IsInstalled;


        /// <summary>
        /// ToPDF log
        /// </summary>
        GDocConvLog m_oLog = new GDocConvLog("PdfCreator");

        /// <summary>
        /// time of operation start
        ///
        /// it is used for timeout control
        /// </summary>
        DateTime? m_OperationStartTime;

        /// <summary>
        /// Word interop takes optional arguments by ref object, hence Type.Missing and the boxed
        /// booleans.
        /// </summary>
        object l_oUnknown = Type.Missing;
        object TRUE = true;
        object FALSE = false;

        StringBuilder m_oLogText = new StringBuilder();

        #endregion


        #region other variables

        System.Threading.Timer m_oTimerZfoClick;

        private DateTime m_oPrintPushTimerStart;
        private bool m_bPrintPushed = false;
        private System.Timers.Timer m_oPushPrintTimer;

        // WebBrowser need to run in STA thread
        [ThreadStatic]
        private WebBrowser m_oBrowser = null;
        [ThreadStatic]
        private Form m_oForm = null;

        #endregion


        /// <summary>
        /// instance constructor
        /// </summary>
        public GPdfCreatorPrinter()
        {
            // The printer name is read from the registry once for each instance.
            PDFCreatorPrinterName = GetPdfCreatorPrinterName();
        }


        private string GetPdfCreatorPrinterName()
        {
            string resultName = string.Empty;
            // On 64-bit Windows the setting is read from the Wow6432Node path.
            var regKey = Registry.LocalMachine.OpenSubKey(GSystemInformation.Is64bitOS ? @"SOFTWARE\Wow6432Node\Telvovio\2PDFInterface" : @"SOFTWARE\Telvovio\2PDFInterface");
            if (regKey != null)
            {
                // A missing value defaults to "PDFCreator". A non-string value becomes "", and an
                // empty or whitespace-only value also falls back to "PDFCreator".
                string sKeyVal = (regKey.GetValue("SetNamePrinterPDFCreator", "PDFCreator") as string ?? "").Trim();
                regKey.Close();

                resultName = string.IsNullOrEmpty(sKeyVal) ? "PDFCreator" : sKeyVal;
            }
            else
            {
                resultName = "PDFCreator";
            }

            m_oLog.WriteLn("PDFCreator printer name in windows is: " + resultName, LogSeverity.Both);

            return resultName;
        }

        // method created only for logging purpose
        private string GetInternalDefaultPrinter()
        {
            return GPrintCommon.TryGetDefaultPrinter(m_oLog);
        }

        /// <summary>
        /// Defines whether or not the plugin one is to switch the Windows printer to the default printer.
        /// Based on the values ​​that are read from the registry.
        /// </summary>
        /// <returns>true/false</returns>
        private bool MaSePrepinatTiskarna()
        {
            var regKey = Registry.LocalMachine.OpenSubKey(GSystemInformation.Is64bitOS ? @"SOFTWARE\Wow6432Node\Telvovio\2PDFInterface" : @"SOFTWARE\Telvovio\2PDFInterface");
            if (regKey != null) // the key exists
            {
                // Only "FALSE", trimmed and in any case, disables switching. Any other value or a
                // missing key enables it.
                string sKeyVal = (regKey.GetValue("SetPrinterPDFCreator", "true") as string ?? "").ToUpper().Trim();
                regKey.Close();
                if (sKeyVal == "TRUE")
                {
                    return true;
                }
                else if (sKeyVal == "FALSE")
                {
                    return false;
                }
                else // there is a weird value
                {
                    return true;
                }
            }
            else
            {
                return true; // the key was not found, the author said that by default the printer is switched
            }
        }

        /// <summary>
        /// Returns the printer that is set as printer by default
        /// </summary>
        /// <returns></returns>
        private string GetDefaultPrinter()
        {
            m_oLog.WriteLn("Get system default printer", LogSeverity.Both);
            if (MaSePrepinatTiskarna())
            {
                return GetInternalDefaultPrinter();
            }
            // Empty means printer switching is disabled, not that no default printer exists.
            return String.Empty;
        }

        #region IGExternalConverter Members

        /// <summary>
        ///  Initialization plugin code
        /// </summary>
        /// <param name="ErrText">error text</param>
        /// <param name="debug">logging object</param>
        /// <returns>true/false - if is PDFCreator instaled</returns>
        public bool Initialise(out string ErrText, GDocConvLog debug)
        {
            try
            {
                m_oLog = debug;
                m_oLog.Prefix = "PdfCreator";

                m_oLog.WriteLn("------------------------------ PDFCreator ------------------------------", LogSeverity.Info);

                ErrText = "";
                if (m_IsInstalled == null)
                {
                    // m_IsInstalled and the version and exe path are static, so detection runs
                    // once per process and later instances reuse the result.
                    m_IsInstalled = IsPDFCreatorInstalled(out ErrText, out m_sPdfCreatorVersion, out m_sPdfCreatorExePath, m_oLog);
                }
                m_oLog.WriteLn($"{(m_IsInstalled == true ? "Is" : "IS NOT")} installed, version: { m_sPdfCreatorVersion}", LogSeverity.Info);
                // Comparing to true makes a null, meaning not yet checked, count as not installed.
                return m_IsInstalled == true;
            }
            catch (Exception ex)
            {
                // A failure here leaves the cached m_IsInstalled unchanged.
                ErrText = ex.Message;
                return false;
            }
        }

        public bool IsSupportedType(string extens)
        {
            // Entries carry their leading dot and are compared case-insensitively. The empty
            // string and an extension without a dot never match.
            return ("" +
                       ".docx" +
                  "|.doc" +
                  "|.rtf" +
                  "|.xls" +
                  "|.xlsx" +
                  "|.docm" +
                  "|.dotm" +
                  "|.dot" +
                  "|.dotx" +
                  "|.jpg" +
                  "|.jpe" +
                  "|.jpeg" +
                  "|.tif" +
                  "|.tiff" +
                  "|.bmp" +
                  "|.png" +
                  "|.gif" +
                  "|.txt" +
                  "|.html" +
                  "|.htm" +
                  "|.pdf" +
                  "|.eml" +
                  "|.fo" +
                  "|.zfo" +
                  "|.isdoc" +
                  "|.isds" +
                  "|.isdocx" +
                  "|.ods" +
                  "|.odt" +
                  "|.odp" +
                  "|.otp" +
                  "|.ots" +
                  "|.odg" +
                  "|.otg" +
                  "|.xml" +
                  "|.pps" +
                  "|.ppt" +
                  "|.pptx" +
                  "|.msg" +
                  "").Split('|').Contains(extens, StringComparer.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Converts source to pdf
        /// </summary>
        /// <param name="sourcedata">source data</param>
        /// <param name="sourcefilename">filename with extension</param>
        public void ToPdf(byte[] sourcedata, string sourcefilename, out byte[] destdata)
        {
            m_oLog.WriteLn("PDFCreator: this method is not implemented.", true);

            destdata = null;
        }

        public void ToPdf(string sourcefile, string destinfile)
        {
            m_oLog.WriteLn("PDFCreator: this method is not implemented", true);
        }

        /// <summary>
        /// Conversion files to file with extension .pdf
        /// </summary>
        /// <param name="sourcefile">filename or directory name</param>
        /// <param name="destinfile">filename or directory name depends on sourcefine argument</param>
        /// <param name="errortext">ouput: error text</param>
        /// <returns>true/false - conversion was OK/failed</returns>
        public bool ToPdf(string sourcefile, ref string destinfile, out string errortext)
        {

            m_sInputFile = sourcefile;
            m_sOutFile = destinfile;
            errortext = "";

            try
            {
                // Only the old COM path is wrapped in CallWithTimeout. The new path enforces its
                // own limit through RemainingTimeout. Timeout is in seconds, so 30 becomes 30000
                // ms.
                if (Timeout > 0 && !NewPdfCreator)
                {
                    GProcessCommon.CallWithTimeout(ConvertStaticThread, Timeout * 1000, m_oLog); //Timeout is in miliseconds
                }
                else
                {
                    Convert();
                }
                destinfile = m_sOutFile;
                return m_bResult;
            }
            catch (Exception ex)
            {
                m_sError += ex.Message;
                m_oLog.WriteLn("Conversion failed: " + ex.Message, LogSeverity.Both);
                return false;
            }
            finally
            {
                // This runs on every exit, so errortext carries either all2pdf's error text or the
                // exception message appended to it.
                errortext = m_sError;
            }

        }


        private void Convert()
        {
            m_bResult = all2pdf(m_sInputFile, ref m_sOutFile, out m_sError);
        }

        private void ConvertStaticThread()
        {
            // COM and Office interop need an STA thread. Join keeps this call blocking, so
            // CallWithTimeout measures the whole conversion.
            var workerThread = new Thread(Convert);
            workerThread.SetApartmentState(ApartmentState.STA);
            workerThread.Start();
            workerThread.Join();
        }

        /// <summary>
        /// clean resources consumed by conversion plugin
        ///
        /// to make sure convert plugin
        /// </summary>
        public void Done(bool killProcesses)
        {
            try
            {
                // Collecting and waiting for finalizers releases unreferenced COM wrappers before
                // the PDFCreator processes are closed and killed.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                // Cleanup applies only to the old COM path after a creator object exists. For the
                // new path nothing is killed.
                if (!NewPdfCreator && m_oCreator != null)
                {
                    ClosePDFCreator(ref m_sError);

                    m_oLog.WriteLn($"Trying to kill all PDFCreator processes", LogSeverity.Both);
                    GProcessPDFCreator.KillAllProcessPDFCreator(true);
                }

                m_oLog.WriteLn("Cleaned resources remaining after PDFCreator work", LogSeverity.Both);
            }
            catch (Exception ex)
            {
                m_oLog.WriteLn("DONE failed: " + ex.Message, LogSeverity.Both);
                m_sError = ex.Message;
            }
        } //Done

        #endregion

        #region public properties

        /// <summary>
        /// Time in seconds after escaping
        /// 
        /// if 0 -> no timeout
        /// </summary>
        public int Timeout
        {
            get { return m_nTimeout; }
            set { m_nTimeout = value; }
        }

        public double RemainingTimeout
        {
            get
            {
                var operationStartTime = m_OperationStartTime;
                if (operationStartTime == null)
                {
                    // time measuring didn't start yet;
                    return Timeout * 1000;
                }
                // This is the time left in milliseconds. With Timeout 60 and 15 s elapsed it gives
                // 60000 - 15000 = 45000, and it turns negative once the limit has passed.
                return Timeout * 1000 - DateTime.Now.Subtract(operationStartTime.Value).TotalMilliseconds;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// convert input file to .pdf
        /// 
        /// it chooses right conversion method depends on
        /// file extension
        /// </summary>
        /// <param name="destFile"></param>
        public bool all2pdf(string sourceFilename, ref string destFile, out String errorText)
        {
            // record start time for timeout measuring
            m_OperationStartTime = DateTime.Now;

            if (m_IsInstalled == null)
            {
                m_IsInstalled = IsPDFCreatorInstalled(out errorText, out m_sPdfCreatorVersion, out m_sPdfCreatorExePath, m_oLog);
            }
            if (m_IsInstalled == false)
            {
                errorText = "PDFCreator is not installed";
                return false;
            }

            // The new PDFCreator handles every extension through one call. The extension switch
            // below serves only the old path.
            if (NewPdfCreator)
            {
                // The PdfCreator3 instance is disposed as soon as the conversion returns.
                using (var creator = new PdfCreator3(m_oLog))
                {
                    return PrintViaPdfCreator2(creator, new System.IO.FileInfo(sourceFilename), sourceFilename, ref destFile, out errorText);
                }
            }

            // Process tracking is set up only for the old COM path.
            GProcessPDFCreator.Init(m_oLog);

            string sExt = System.IO.Path.GetExtension(sourceFilename);
            switch (sExt.ToLower())
            {
                case ".docx":
                case ".doc":
                case ".docm":
                case ".dotm":
                case ".dot":
                case ".dotx":
                case ".rtf":
                case ".eml":
                    return doc2pdf(sourceFilename, ref destFile, out errorText);
                case ".xls":
                case ".xlsx":
                    return xls2pdf(sourceFilename, ref destFile, out errorText);
                case ".jpg":
                case ".jpeg":
                case ".jpe":
                case ".tif":
                case ".tiff":
                case ".bmp":
                case ".png":
                case ".gif":
                    return Image2pdf(sourceFilename, ref destFile, out errorText);
                case ".htm":
                case ".html":
                    return html2pdf(sourceFilename, ref destFile, out errorText);
                case ".txt":
                case ".ods":
                case ".odt":
                case ".odp":
                case ".otp":
                case ".odg":
                case ".otg":
                case ".ots":
                case ".pps":
                case ".ppt":
                case ".pptx":
                case ".xml":
                case ".msg":
                    return txt2pdf(sourceFilename, ref destFile, out errorText);
                //new formats for ISDOC plugin
                case ".fo":
                case ".zfo":
                case ".isds":
                case ".isdoc":
                case ".isdocx":
                    return zfo2pdf(sourceFilename, ref destFile, out errorText);
                case ".pdf":
                    return pdf2pdfA(sourceFilename, ref destFile, out errorText);

                default:
                    // An empty extension, from a file without one, also ends here.
                    errorText = GResources.GetResourceText(29550004, sExt.ToLower());
                    return false;

            } //switch
        } //all2pdf

        public bool Image2pdf(string sourceFilename, ref string destFile, out string errorText)
        {
            m_oLog.WriteLn("----------------------------", LogSeverity.Info);
            m_oLog.WriteLn("GPdfCreatorPrinter.Image2pdf", LogSeverity.Info);

            // Is MS Word installed ?
            if (new GSystemInformation(m_oLog).IsOfficeProductInstalled(OfficeProduct.MSWord, out string wordVersion))
            {
                m_oLog.WriteLn("Word version: " + wordVersion, LogSeverity.Info);
            }
            else
            {
                m_oLog.WriteLn("Word is not instaled", true);
                errorText = GResources.GetResourceText(29550005);
                return false;
            }

            Word.ApplicationClass wordApp = null;
            Word.Document wordDoc = null;

            errorText = string.Empty;

            try
            {
                FileInfo oFInfo = new System.IO.FileInfo(sourceFilename);

                if (NewPdfCreator == false)
                {
                    // set PdfCreator and run application
                    if (!RunAndSettingsPDFCreator(oFInfo, destFile, true, ref errorText))
                    {
                        m_oLog.WriteLn("Failed to set PDFCreator", true);
                        return false;
                    }
                }

                #region Create Word Document
                // print docx file
                wordApp = new Word.ApplicationClass();
                m_oLog.WriteLn("Word object was created.", LogSeverity.Both);

                // Documents.Add may return null, so it is checked before pictures are added.
                wordDoc = wordApp.Documents.Add(ref l_oUnknown, ref l_oUnknown, ref l_oUnknown, ref l_oUnknown);
                m_oLog.WriteLn("Word empty document was created.", LogSeverity.Both);

                if (wordDoc == null)
                {
                    errorText = GResources.GetResourceText(29550006);
                    return false;
                }

                string fileExtension = Path.GetExtension(sourceFilename).ToLower();

                if (fileExtension == ".tif" || fileExtension == ".tiff")
                {
                    Image fullsizeImage = Image.FromFile(sourceFilename);
                    int count = fullsizeImage.GetFrameCount(System.Drawing.Imaging.FrameDimension.Page);

                    // Frames are walked from last to first because InlineShapes.AddPicture with no
                    // range inserts at the start of the document, so reverse order leaves the
                    // pages in the TIFF's own order.
                    for (int i = count - 1; i >= 0; i--)
                    {
                        fullsizeImage.SelectActiveFrame(System.Drawing.Imaging.FrameDimension.Page, i);
                        // Copying the active frame into a Bitmap gives a single-page image that
                        // Word can load from a file path.
                        Bitmap frame = new Bitmap(fullsizeImage);
                        string sTempPath = GTempFiles.CreateTempFile(GTempFiles.GetTempDirectory(), ".bmp");
                        frame.Save(sTempPath);
                        frame.Dispose();

                        // The TRUE here is SaveWithDocument, so the picture is embedded and the
                        // temp bitmap can be deleted right after. A failed delete is ignored and
                        // leaves the file behind.
                        wordDoc.InlineShapes.AddPicture(sTempPath, ref l_oUnknown, ref TRUE, ref l_oUnknown);
                        try
                        {
                            File.Delete(sTempPath);
                        }
                        catch { }
                    }
                    fullsizeImage.Dispose();
                }
                else
                {
                    // Non-TIFF images are added once as a floating shape, since only TIFF is split
                    // into pages.
                    wordDoc.Shapes.AddPicture(sourceFilename, ref l_oUnknown, ref TRUE, ref l_oUnknown, ref l_oUnknown, ref l_oUnknown, ref l_oUnknown, ref l_oUnknown);
                }

                #endregion

                #region Print Word Document

                // Word prints to the printer name read from the registry in the constructor.
                wordApp.ActivePrinter = PDFCreatorPrinterName;

                m_oLog.WriteLn("Word: activate printer is " + wordApp.ActivePrinter, LogSeverity.Both);

                object pRange = Word.WdPrintOutRange.wdPrintAllDocument;
                object pItem = Word.WdPrintOutItem.wdPrintDocumentContent;
                object pCopies = 1;
                object pPageType = Word.WdPrintOutPages.wdPrintAllPages;
                // The first TRUE is Background, so PrintOut can return before the job is spooled;
                // the polling below, or PrintToPdf on the new path, waits for the result instead.
                // The second TRUE is Append, and FALSE is PrintToFile.
                wordApp.PrintOut(
                    ref TRUE,
                    ref TRUE,
                    ref pRange, ref l_oUnknown,
                    ref l_oUnknown, ref l_oUnknown, ref pItem,
                    ref pCopies, ref l_oUnknown, ref pPageType, ref FALSE, ref l_oUnknown,
                    ref l_oUnknown, ref l_oUnknown, ref l_oUnknown, ref l_oUnknown, ref l_oUnknown, ref l_oUnknown, ref l_oUnknown);

                m_oLog.WriteLn("Word document was sent to printer.", LogSeverity.Both);

                if (NewPdfCreator)
                {
                    // The PDF is placed next to the source, using destFile's base name. For
                    // example, source "in\a.png" with destFile "x.tmp" gives "in\x.pdf".
                    destFile = Path.GetDirectoryName(sourceFilename) + @"\" + Path.GetFileNameWithoutExtension(destFile) + ".pdf";
                    using var pdfcreator = new PdfCreator3(m_oLog);
                    pdfcreator.PrintToPdf(oFInfo, ref destFile, RemainingTimeout, out errorText);
                }
                else
                {
                    // The old PDFCreator is released only once exactly one job is queued. A count
                    // of zero or of two keeps this loop polling every 500 ms.
                    do
                    {
                        m_oLog.WriteLn("PdfCreator: documents are in queue.", LogSeverity.Both);
                        System.Threading.Thread.Sleep(500);
                        WaitForPrinting("PDFCreator: the document did not come to the queue.");
                    }
                    while (m_oCreator.cCountOfPrintjobs != 1);        // wait will stop

                    m_oLog.WriteLn("PDFCreator printer was started.", LogSeverity.Both);

                    // Clearing cPrinterStop lets the stopped printer process the queued job.
                    // Setting it back afterwards leaves the printer stopped for the next
                    // conversion.
                    m_oCreator.cPrinterStop = false;

                    m_oLog.WriteLn("PDFCreator printer was started.", LogSeverity.Both);

                    do
                    {
                        System.Threading.Thread.Sleep(500);
                        WaitForPrinting("PDFCreator: the documents in the queue were not converted.");
                    }
                        // This waits until the queue is empty, which means the single job has been
                        // written to a PDF.
                        while (m_oCreator.cCountOfPrintjobs != 0
                    );

                    m_oLog.WriteLn("PdfCreator: all files were converted. ", LogSeverity.Both);

                    m_oCreator.cPrinterStop = true;
                    destFile = Path.GetDirectoryName(sourceFilename) + @"\" + Path.GetFileNameWithoutExtension(destFile) + ".pdf";
                }

                #endregion
            }
            catch (Exception e)
            {
                m_oLog.WriteLn(e.Message, true);
                errorText = e.Message;
                return false;
            }
            finally
            {
                m_oLog.WriteLn("--------------", LogSeverity.Info);
                m_oLog.WriteLn("finally block:", LogSeverity.Info);
                ClearWordObjects(wordApp);
                // Done runs on success and on failure, so every Image2pdf call tears down the old
                // PDFCreator instance it started.
                Done(true);
            }

            // Success is judged only by an empty errorText. On the new path that text comes from
            // PrintToPdf.
            return String.IsNullOrEmpty(errorText);
        } //Image2Pdf

        #endregion

        #region Timer methods

        private void PushZfoButton(Object state)
        {
            GZfoToPdfConverter.PushFormFillerButtons(state, m_oLog, m_sInputFile);
        }
        #endregion
    } //Class GPdfCreatorPrinter
}
