namespace Telvovio.Support.PDFCreator
{
    using System;
    using System.Diagnostics;
    using System.Drawing.Printing;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using Telvovio.DocConv.Common;
    using Telvovio.General;
    using Telvovio.ToPDF.Support;

    using g = Telvovio.General;

    public partial class GPdfCreatorPrinter: GConversionPlugin, IGExternalConverter
    {
        #region members

        static string PDFCreatorPrinterName = string.Empty;
        static string DefaultPrinterName = string.Empty;

        #endregion members

        #region private helper methods

        static void ShowMethods(Type type)
        {
            var all = type.GetMethods();
            foreach (MethodInfo mi in all)
            {
                var parameters = mi.GetParameters();
                var parametersString = string.Join(", ", parameters.Select(x => x.ParameterType + " " + x.Name).ToArray());

                Console.WriteLine("{0} {1} ({2})",
                                  mi.ReturnType,
                                  mi.Name,
                                  parametersString);
            }
        }

        /// <summary>
        /// Stops the PDFCreator printer, puts back the default printer recorded in
        /// DefaultPrinterName, closes PDFCreator if it is running, and then releases both COM
        /// objects. It returns false only when both ways of restoring the printer fail, or when an
        /// unexpected exception escapes. A failed release is only logged and does not change the
        /// result.
        /// </summary>
        private bool ClosePDFCreator(ref string errorText)
        {
            try
            {
                if (m_oCreator != null)
                {
                    try
                    {
                        // A failure to stop the printer is added to errorText and logged, and
                        // closing continues.
                        m_oCreator.cPrinterStop = true;
                        m_oLog.WriteLn("PDFCreator printer was stopped.");
                    }
                    catch (Exception ex)
                    {
                        errorText += GResources.GetResourceText(29550019) + ex.Message;
                        m_oLog.WriteLn(errorText, true);
                    }

                    // An empty DefaultPrinterName means no earlier default was recorded, so there
                    // is nothing to restore.
                    if (!string.IsNullOrEmpty(DefaultPrinterName))
                    {
                        try
                        {
                            if (MaSePrepinatTiskarna())
                            {
                                m_oLog.WriteLn("printer will be switched");

                                if (!GPrintCommon.TrySetDefaultPrinter(DefaultPrinterName))
                                    m_oLog.WriteLn("Setting default printer failed. win32api error: " + Marshal.GetLastWin32Error(), true);
                                else
                                    m_oLog.WriteLn("Default printer was set back.");
                            }
                        }
                        catch (Exception ex)
                        {
                            m_oLog.WriteLn("Setting default printer failed. Description: " + ex.Message);

                            //there is window message loop which was not pumping in console process. Using PDFCreator method for setting.
                            try
                            {
                                m_oLog.WriteLn("Setting PDFCreator default printer to: " + DefaultPrinterName);
                                m_oCreator.cDefaultPrinter = DefaultPrinterName;
                            }
                            catch (Exception ex2)
                            {
                                m_oLog.WriteLn("Setting PDFCreator default printer failed. Description: " + ex2.Message, true);
                                // Returning here skips closing PDFCreator and releasing the COM
                                // objects.
                                return false;
                            }
                        }
                    }
                    else
                        m_oLog.WriteLn("PdfCreator default printer was already set.");

                    var closed = false;
                    // The value returned by cClose is only logged; it does not affect the result.
                    if (true == m_oCreator.cProgramIsRunning)
                    {
                        closed = (bool)m_oCreator.cClose();
                        m_oLog.WriteLn("PDFCreator was {0}closed", closed ? "" : "NOT");
                    }
                }
                m_oLog.WriteLn("Waiting 200 ms");
                Thread.Sleep(200);

                try
                {
                    Marshal.ReleaseComObject(m_oCreator);
                    m_oLog.WriteLn("clsPDFCreator COM object released");

                    Marshal.ReleaseComObject(m_pErr);
                    m_oLog.WriteLn("clsPDFCreatorError COM object released");

                    // The fields are cleared only after both releases succeed. If a release
                    // throws, the remaining fields keep their values.
                    m_oCreator = null;
                    m_oLog.WriteLn("clsPDFCreator = null;");

                    m_pErr = null;
                    m_oLog.WriteLn("clsPDFCreatorError = null;");
                }
                catch (Exception ex)
                {
                    m_oLog.WriteLn("Releasing COM object PDFCreator failed. Description: " + ex.Message, true);
                }
                m_oLog.WriteLn("PDFCreator closed");
                return true;
            }
            catch (Exception ex)
            {
                m_oLog.WriteLn("PDFCreator closing failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs cmd and waits for it to exit. The first wait is capped at 10000 ms: a timeoutMs of
        /// 30000 waits 10 s, and 2500 waits 2.5 s. After that, the process gets 3 s more before it
        /// is killed. Any failure is rethrown as GException.
        /// </summary>
        int StartPdfReaderPrintProcess(string cmd, string cmdParams, double timeoutMs)
        {
            int exitCode;
            try
            {
                m_oLog.WriteLn("Running process with parameters:: " + cmd + " " + cmdParams + ", timeout: " + timeoutMs);
                using (Process prProcess = new Process())
                {
                    prProcess.StartInfo.FileName = cmd;
                    prProcess.StartInfo.Arguments = cmdParams;
                    prProcess.StartInfo.CreateNoWindow = true;
                    prProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    prProcess.Start();

                    prProcess.EnableRaisingEvents = true;
                    prProcess.ErrorDataReceived += process_ErrorDataReceived;
                    prProcess.Exited += process_Exited;

                    m_oLog.WriteLn("Waiting for process [{0}] to exit", prProcess.Id);
                    prProcess.WaitForExit(timeoutMs > 10000 ? 10000 : (int)timeoutMs);
                    while (!prProcess.HasExited)
                    {
                        m_oLog.WriteLn("Process has not exited!");
                        // If Kill or HasExited throws, the loop ends instead of retrying.
                        try
                        {
                            Thread.Sleep(3000);
                            if (!prProcess.HasExited)
                            {
                                prProcess.Kill();
                                m_oLog.WriteLn("Process was KILLED");
                            }
                        }
                        catch { break; }
                    }
                    m_oLog.WriteLn("Exit code: " + prProcess.ExitCode);
                    exitCode = prProcess.ExitCode;
                }
            }
            catch (Exception ex)
            {
                throw new GException(29500005, 29550020, ex, ex.Message);
            }
            return exitCode;
        }

        void process_Exited(object sender, EventArgs e)
        {
        }

        void process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            throw new GException(e.Data);
        }

        #endregion private helper methods

        #region PDFCreator event handlers

        void _PDFCreator_eError()
        {
            // The error object is kept in m_pErr, which ClosePDFCreator releases later.
            m_pErr = m_oCreator.cError;
        }

        void _PDFCreator_eReady()
        {
            m_oCreator.cPrinterStop = true;
        }

        #endregion PDFCreator event handlers

        void IGExternalConverter.SetParam(int type, string value)
        {
            // The explicit interface member only forwards to the base implementation.
            base.SetParam(type, value);
        }
    }
}
