using Telvovio.ToPDF.Support;
using Telvovio.DocConv.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Telvovio.General;
using System.Timers;

namespace Telvovio.Support.PDFCreator
{
    public partial class GPdfCreatorPrinter : GConversionPlugin, IGExternalConverter
    {
        /// <summary>
        /// Called on a dedicated STA thread from PrintHtmlFromWebBrowser, because WebBrowser is an
        /// ActiveX control.
        /// </summary>
        private void InitializeBrowser()
        {
            m_oBrowser = new WebBrowser();
            m_oBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            m_oBrowser.Location = new System.Drawing.Point(329, 16);
            m_oBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            m_oBrowser.Name = "l_oBrowser";
            m_oBrowser.Size = new System.Drawing.Size(250, 250);
            m_oBrowser.TabIndex = 2;
        }

        private void InitializeForm()
        {
            m_oForm = new Form();
            m_oForm.Size = new System.Drawing.Size( 10, 10 );
            m_oForm.Controls.Add(m_oBrowser);
        }

        /// <summary>
        /// Clicks the "&amp;Tisk" button of the TFormUpdateDialog window. If that window is not
        /// found, it clicks "&amp;Print" of the English Print dialog instead. m_bPrintPushed is set
        /// only when a button was found and clicked.
        /// </summary>
        private void PushZfoAktualizaceStornoButton(object state)
        {
            int handle = Win32.FindWindow("TFormUpdateDialog", "Aktualizace formuláře");

            m_oLog.WriteLn("print dialog 'Tisk' " + (handle == 0 ? "NOT found" : "found"));

            IntPtr buttonHandle = Win32.FindWindowEx(new IntPtr(handle), IntPtr.Zero, "Button", "&Tisk");

            if (handle == 0)
            {
                handle = Win32.FindWindow("#32770", "Print");
                m_oLog.WriteLn("print dialog 'Print' " + (handle == 0 ? "NOT found" : "found"));
                buttonHandle = Win32.FindWindowEx(new IntPtr(handle), IntPtr.Zero, "Button", "&Print");
            }

            if (buttonHandle != IntPtr.Zero)
            {
                Win32.SendMessage((int)buttonHandle, Win32.BM_CLICK, 0x00, (int)IntPtr.Zero);
                Thread.Sleep(200);
                m_bPrintPushed = true;
            }
        }

        /// <summary>
        /// Fills in and confirms the save dialog, trying the Czech title first and then the English
        /// one. The file name box is reached through a chain of nested child windows. If any link
        /// in the chain is missing, the later lookups get a zero handle.
        /// </summary>
        private bool HandleSaveAsDialog(string outputFilePath)
        {
            int handle = Win32.FindWindow("#32770", "Uložit výstup tisku jako");
            if (handle == 0)
            {
                handle = Win32.FindWindow("#32770", "Save print output as");
                if (handle == 0)
                {
                    m_oLog.WriteLn("Microsoft XPS Document Writer save as dialog not found");
                    return false;
                }
            }

            m_oLog.WriteLn("print dialog 'Tisk' " + (handle == 0 ? "NOT found" : "found"));
            IntPtr editHandle = Win32.FindWindowEx(new IntPtr(handle), IntPtr.Zero, "DUIViewWndClassName", "");
            editHandle = Win32.FindWindowEx(editHandle, IntPtr.Zero, "DirectUIHWND", "");
            editHandle = Win32.FindWindowEx(editHandle, IntPtr.Zero, "FloatNotifySink", "");
            editHandle = Win32.FindWindowEx(editHandle, IntPtr.Zero, "ComboBox", "");
            editHandle = Win32.FindWindowEx(editHandle, IntPtr.Zero, "Edit", "");

            // 0x0C is WM_SETTEXT, which writes outputFilePath into the file name box.
            Win32.SendMessage((int)editHandle, 0x0C, 0x00, outputFilePath);

            IntPtr buttonHandle = Win32.FindWindowEx(new IntPtr(handle), IntPtr.Zero, "Button", "&Uložit");
            if (buttonHandle == IntPtr.Zero)
            {
                buttonHandle = Win32.FindWindowEx(new IntPtr(handle), IntPtr.Zero, "Button", "&Save");
            }

            if (buttonHandle == IntPtr.Zero)
            {
                return false;
            }

            int result = Win32.SendMessage((int)buttonHandle, Win32.BM_CLICK, 0x00, (int)IntPtr.Zero);
            Thread.Sleep(200);            

            // Success is judged only by SendMessage returning 0 for the click.
            return result == 0;
        }

        /// <summary>
        /// Tries the Czech "Tisk" print dialog first, then the English "Print" dialog.
        /// m_bPrintPushed is set only after a click was sent.
        /// </summary>
        private void PushPrintButton(object state)
        {
            int handle = Win32.FindWindow( "#32770", "Tisk" );
            
            m_oLog.WriteLn("print dialog 'Tisk' " + (handle == 0 ? "NOT found" : "found"));

            IntPtr buttonHandle = Win32.FindWindowEx( new IntPtr( handle ), IntPtr.Zero, "Button", "&Tisk" );

            if (handle == 0)
            {
                handle = Win32.FindWindow("#32770", "Print");
                m_oLog.WriteLn("print dialog 'Print' " + (handle == 0 ? "NOT found" : "found"));
                buttonHandle = Win32.FindWindowEx(new IntPtr(handle), IntPtr.Zero, "Button", "&Print");
            }

            if (buttonHandle != IntPtr.Zero)
            {
                Win32.SendMessage( ( int )buttonHandle, Win32.BM_CLICK, 0x00, ( int )IntPtr.Zero );
                Thread.Sleep(200);
                m_bPrintPushed = true;
            }
        }

        /// <summary>
        /// Opens the print dialog through rundll32 with mshtml.dll,PrintHTML, and lets the 200 ms
        /// timer click Print. If no click happens within 5000 ms, it throws GException, so it never
        /// returns false. When impersonate is true and the impersonated launch fails, the process
        /// is started normally instead.
        /// </summary>
        private bool PrintHtml(string sourceFilePath, ref string destFile, out string errorText, bool impersonate)
        {
            errorText = "";

            PROCESS_INFORMATION processInfo = new PROCESS_INFORMATION();
            int result = -1;

            var system = Environment.GetFolderPath(Environment.SpecialFolder.System);

            if (impersonate)
            {
                m_oLog.WriteLn("starting impersonated print process");

                var processImpersonation = new GProcessImpersonation(m_oLog);
                bool created = processImpersonation.Launch(
                        string.Format("\"{0}\" {1}", 
                        system + "\\rundll32.exe",
                        system + "\\mshtml.dll,PrintHTML \"" + sourceFilePath + "\""),
                        true,
                        ref result, 
                        ref processInfo);

                if (!created)
                {
                    m_oLog.WriteLn("starting print process");

                    using (var printProcess = new Process())
                    {
                        printProcess.StartInfo.FileName = system + "\\rundll32.exe";
                        printProcess.StartInfo.Arguments = system + "\\mshtml.dll,PrintHTML \"" + sourceFilePath + "\"";
                        // Disposing the Process object only frees the handle; the started rundll32
                        // keeps running.
                        printProcess.Start();
                    }
                }
            }
            else
            {
                m_oLog.WriteLn("starting print process");

                using (var printProcess = new Process())
                {
                    printProcess.StartInfo.FileName = system + "\\rundll32.exe";
                    printProcess.StartInfo.Arguments = system + "\\mshtml.dll,PrintHTML \"" + sourceFilePath + "\"";
                    printProcess.Start();
                }
            }

            m_oPrintPushTimerStart = DateTime.Now;
            m_oPushPrintTimer = new System.Timers.Timer(200);
            m_oPushPrintTimer.Elapsed += new ElapsedEventHandler(m_oPushPrintTimer_Elapsed);
            m_oPushPrintTimer.Start();

            // Spins without sleeping until the timer handler sets m_bPrintPushed or 5000 ms pass.
            while (!m_bPrintPushed)
            {
                TimeSpan diference = DateTime.Now.Subtract(m_oPrintPushTimerStart);
                if (diference.TotalMilliseconds > 5000)
                {
                    break;
                }
            }

            m_oPushPrintTimer.Stop();

            m_oLog.WriteLn(m_oLogText.ToString());

            if (!m_bPrintPushed)
                throw new GException(
                    GResources.GetResourceText(29550007)
                );

            return true;
        }

        /// <summary>
        /// Runs on a thread-pool thread every 200 ms and tries both dialogs on each tick.
        /// </summary>
        private void m_oPushPrintTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            PushPrintButton(null);
            PushZfoAktualizaceStornoButton(null);
        }

        private void PrintOnStaThread(string htmlPath)
        {
            using (var browser = new WebBrowser())
            {
                browser.Navigate(htmlPath);

                // Pumps messages until the page has fully loaded, because navigation only
                // progresses while messages are processed.
                while (browser.ReadyState != WebBrowserReadyState.Complete)
                    Application.DoEvents();

                dynamic activeX = browser.ActiveXInstance;

                activeX.ExecWB(6, 2, (short)2);
            }
        }

        /// <summary>
        /// The browser and the form are built on separate STA threads, and each thread is joined
        /// before the objects are used. ShowDialog blocks until Browser_DocumentCompleted prints
        /// and closes the form.
        /// </summary>
        private bool PrintHtmlFromWebBrowser(string sourceFilePath, ref string destFile, out string errorText)
        {
            errorText = "";

            try
            {
                m_oLog.WriteLn("InitializeBrowser");
                Thread browserThread = new Thread(new ThreadStart(InitializeBrowser));
                m_oLog.WriteLn("SetApartmentState");
                browserThread.SetApartmentState(ApartmentState.STA);
                m_oLog.WriteLn("Start");
                browserThread.Start();
                m_oLog.WriteLn("Join");
                browserThread.Join();
                m_oLog.WriteLn("Joined");

                m_oLog.WriteLn("InitializeForm");
                Thread formThread = new Thread(new ThreadStart(InitializeForm));
                m_oLog.WriteLn("SetApartmentState");
                formThread.SetApartmentState(ApartmentState.STA);
                m_oLog.WriteLn("Start");
                formThread.Start();
                m_oLog.WriteLn("Join");
                formThread.Join();
                m_oLog.WriteLn("Joined");

                m_oLog.WriteLn("Url");
                m_oBrowser.Url = new Uri(string.Format("file:///{0}", sourceFilePath.Replace(" ", "%20")));
                // Navigation completes inside the ShowDialog message loop, so the handler attached
                // here still receives DocumentCompleted.
                m_oBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(Browser_DocumentCompleted);
                m_oLog.WriteLn("ShowDialog");
                m_oForm.ShowDialog();

                return true;
            }
            catch (Exception ex)
            {
                m_oLog.WriteLn("Failed to print from web browser: " + ex.Message, true);
                errorText = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The mshtml path is tried only when printing through the web browser fails. This method
        /// never returns false; it either returns true or throws.
        /// </summary>
        private bool SendHtmlToPrinter(string sourceFilePath, ref string destFile, out string errorText)
        {
            m_oLog.WriteLn("Trying to print from web browser.");

            if (!PrintHtmlFromWebBrowser(sourceFilePath, ref destFile, out errorText))
            {
                m_oLog.WriteLn("Trying to print from mshtml.");
                if (!PrintHtml(sourceFilePath, ref destFile, out errorText, false))
                {
                    throw new Exception("Failed to print from web browser: " + errorText);
                }
            }

            return true;
        }

        /// <summary>
        /// The html is printed to the PDFCreator printer, using either the COM interface (when
        /// NewPdfCreator is false) or PdfCreator3. destFile is rebuilt in the source folder with a
        /// .pdf extension: source "C:\in\doc.html" and destFile "out.xyz" give "C:\in\out.pdf". The
        /// result is true only when errorText ends up empty. Done(true) always runs.
        /// </summary>
        private bool html2pdf( string sourceFilePath, ref string destFile, out string errorText )
        {
            m_oLog.WriteLn("--------------------------");
            m_oLog.WriteLn("GPdfCreatorPrinter.html2pdf");           

            string defaultPrinter = string.Empty;
            errorText = string.Empty;
            try
            {
                FileInfo inputFileInfo = new FileInfo( sourceFilePath );

                if (!NewPdfCreator)
                {
                    // running and setting PDFCreator
                    if (!RunAndSettingsPDFCreator(inputFileInfo, destFile, true, ref errorText))
                    {
                        m_oLog.WriteLn("Failed to set PDFCreator", true);
                        return false;
                    }

                    // Both html printing paths print to the default printer, so PDFCreator must be
                    // the default before sending.
                    m_oCreator.cDefaultPrinter = PDFCreatorPrinterName;
                    m_oLog.WriteLn("PDFCreator active printer is: " + PDFCreatorPrinterName);

                    SendHtmlToPrinter(sourceFilePath, ref destFile, out errorText);

                    m_oLog.WriteLn("Waiting for print job");
                    // Waits until exactly one job is in the queue.
                    while (m_oCreator.cCountOfPrintjobs != 1)
                    {
                        WaitForPrinting("PDFCreator: the document did not come to the queue.");
                    }

                    m_oLog.WriteLn("PdfCreator: documents are in queue.");

                    // starting printer
                    m_oCreator.cPrinterStop = false;
                    m_oLog.WriteLn("PDFCreator printer was started.");

                    // check queue of documents to convert
                    while (m_oCreator.cCountOfPrintjobs != 0)
                    {
                        WaitForPrinting("PDFCreator: the documents in the queue were not converted.");
                    }
                    m_oLog.WriteLn("PdfCreator: all files were converted.");
                    // export to pdf file is done, now rename to standard output file

                    destFile = Path.GetDirectoryName( sourceFilePath ) + "\\" + Path.GetFileNameWithoutExtension( destFile ) + ".pdf";

                    m_oTimerError.Stop();

                    errorText = m_sError;
                }
                else
                {
                    // The current default printer is remembered so it can be restored after
                    // printing.
                    defaultPrinter = GetDefaultPrinter();

                    m_oLog.WriteLn("Default printer: " + defaultPrinter);

                    try
                    {   m_oLog.WriteLn("TrySetDefaultPrinter");
                        // A failure here is ignored, and the html then goes to whatever printer is
                        // the default.
                        GPrintCommon.TrySetDefaultPrinter(PDFCreatorPrinterName);
                        m_oLog.WriteLn("TrySetDefaultPrinter success");
                    }
                    catch
                    { }

                    SendHtmlToPrinter(sourceFilePath, ref destFile, out errorText);

                    destFile = Path.GetDirectoryName(sourceFilePath) + "\\" + Path.GetFileNameWithoutExtension(destFile) + ".pdf";

                    using (var pdfCreator = new PdfCreator3(m_oLog))
                    {
                        m_oLog.WriteLn("PrintToPdf");
                        pdfCreator.PrintToPdf(inputFileInfo, ref destFile, RemainingTimeout, out errorText);
                    }
                    // The default is restored only if one was read earlier.
                    if (!string.IsNullOrEmpty(defaultPrinter))
                    {
                        try
                        {
                            m_oLog.WriteLn("TrySetDefaultPrinter");
                            GPrintCommon.TrySetDefaultPrinter(defaultPrinter);
                        }
                        catch
                        {
                        }
                    }
                }

                m_oLog.WriteLn("errorText: " + errorText);
                return string.IsNullOrEmpty(errorText);
            }
            catch ( Exception e )
            {
              m_oLog.WriteLn(e.Message, true);
              errorText = e.Message;
              if (!string.IsNullOrEmpty(defaultPrinter))
                  GPrintCommon.TrySetDefaultPrinter(defaultPrinter);
              return false;
            }
            finally
            {
                Done( true );
            }
        }

        /// <summary>
        /// Closing the form ends the ShowDialog call in PrintHtmlFromWebBrowser.
        /// </summary>
        private void Browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            Thread.Sleep(500); //wait to avoid printing just part of the document
            m_oBrowser.Print();
            m_oForm.Close();
        }
    }
}
