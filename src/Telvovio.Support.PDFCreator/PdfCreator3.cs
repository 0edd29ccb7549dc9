using System;
using System.Collections.Generic;
using Telvovio.DocConv.Common;
using Telvovio.ToPDF.Support;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Threading;

namespace Telvovio.Support.PDFCreator
{
    /// <summary>
    /// Drives PDFCreator over COM within a time budget set per PrintToPdf call. It first prints
    /// through the shell printto verb with the default profile. Only if that returns false does it
    /// settle the queue and retry with the PDF/A profile.
    /// </summary>
    public class PdfCreator3 : IDisposable
    {
        #region Variables

        public bool UseCmdForPrinting = false;
        public bool ImpersonatePrinting = false;

        DateTime? m_OperationStartTime = null;

        dynamic m_oQueue;
        dynamic m_PdfCreator;

        GDocConvLog m_Log;

        #region Timeout

        double TimeoutMs { get; set; }

        /// <summary>
        /// Gets remaining timeout in seconds
        /// </summary>
        public int RemainingTimeout_S
        {
            get
            {
                // Truncates toward zero: 14 999 ms left gives 14 s. After the timeout has passed,
                // the result is negative.
                return (int) (RemainingTimeout_Ms / 1000);
            }
        }

        /// <summary>
        /// Gets remaining timeout in milliseconds
        /// </summary>
        public double RemainingTimeout_Ms
        {
            get
            {
                // Until PrintToPdf records a start time, the whole TimeoutMs is reported.
                if (!m_OperationStartTime.HasValue)
                    return TimeoutMs;

                // With TimeoutMs 60 000 and 45 000 ms elapsed, this gives 15 000.
                return (TimeoutMs - DateTime.Now.Subtract(m_OperationStartTime.Value).TotalMilliseconds);
            }
        }

        #endregion

        #endregion

        #region Constructor

        public PdfCreator3(GDocConvLog log)
        {
            m_Log = log;
        }

        #endregion

        #region Public Methods

        bool m_bInitialized = false;

        public void Init()
        {
            if(!m_bInitialized)
                {
                // Runs pending finalizers, including those of dropped COM wrappers from an earlier
                // run, before new COM instances are created.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                Type queueType = Type.GetTypeFromProgID("PDFCreator.JobQueue");
                if (queueType == null)
                    throw new Exception("Failed to get PDFCreator Queue type");

                m_oQueue = Activator.CreateInstance(queueType);

                if (m_oQueue == null)
                    throw new Exception("Failed to create instance of PDFCreator Queue");

                Type type = Type.GetTypeFromProgID("PDFCreator.PdfCreatorObj");
                if (type == null)
                    throw new Exception("Failed to get PDFCreator Object type");

                m_PdfCreator = Activator.CreateInstance(type);

                if (m_oQueue == null)
                    throw new Exception("Failed to create instance of PDFCreator Object");

                if (m_PdfCreator.IsInstanceRunning)
                    m_Log.WriteLn("PDFCreator instance already running", LogSeverity.Debug);

                // An exception from Initialize is only logged as "already initialized" and is not
                // propagated.
                try
                {
                    m_oQueue.Initialize();
                    m_Log.WriteLn("Queue initialized", LogSeverity.Debug);
                }
                catch
                {
                    m_Log.WriteLn("Queue already initialized", LogSeverity.Debug);
                }

                m_Log.WriteLn("PDFCreator initialized", LogSeverity.Debug);

                m_bInitialized = true;
            }

            }

        public void Dispose()
        {
            Release();
            m_oQueue = null;

            return;
        }

        public void Release()
        {
            // m_oQueue is cleared only when ReleaseCom succeeds. If it throws, the reference stays
            // set.
            if (m_oQueue != null)
                {
                try
                {
                    m_oQueue.ReleaseCom();
                    m_oQueue = null;
                }
                catch(Exception ex)
                {
                    m_Log.WriteLn(ex);
                }
            }

            if (m_PdfCreator != null)
            {
                    m_PdfCreator = null;
            }

            return;
        }

        /// <summary>
        /// Checks PdfCreator queue if it contains a job. Optionally waits for a job before checking
        /// </summary>
        /// <returns>TRUE if there is a job in PdfCreator queue, FALSE if queue is empty</returns>
        public bool HasJobInQueue(bool waitForJob = true)
        {
            // PrintToPdf2 clears m_bInitialized on every exit, so a call after it creates fresh
            // COM objects here.
            if(!m_bInitialized)
                Init();

            if (waitForJob)
            {
                m_Log.WriteLn("waiting for job", LogSeverity.Debug);
                m_oQueue.WaitForJob(20);
                m_Log.WriteLn("all jobs done", LogSeverity.Debug);
            }

            try
            {
                m_Log.WriteLn("Checking queue", LogSeverity.Debug);
                // NextJob is read only when Count reports jobs. Any exception is logged and counts
                // as an empty queue.
                if (m_oQueue.Count > 0 && m_oQueue.NextJob != null)
                    return true;
                else
                    m_Log.WriteLn("no jobs in queue", LogSeverity.Debug);

                return false;
            }
            catch (Exception ex)
            {
                m_Log.WriteLn(ex);
                return false;
            }
        }

        /// <summary>
        /// Prints a file using PDFCreator printer and converts the print job to outputFilePath.
        /// </summary>
        private bool PrintToPdf2(string filePath, string outputFilePath)
        {
            // The finally below always releases the COM objects and clears the flag, so this
            // method leaves the instance uninitialized.
            Init();

            try
            {
                GPrintCommon.PrintFile(filePath, "PDFCreator", m_Log, RemainingTimeout_S, ImpersonatePrinting);
                

                // A job that does not arrive within the remaining seconds returns false, which
                // lets PrintToPdf try its fallback path.
                if (!m_oQueue.WaitForJob(RemainingTimeout_S))
                    {
                    m_Log.WriteLn("Print job didn't arrive to queue", LogSeverity.Debug);
                    return false;
                    }

                dynamic pdfJobObj = m_oQueue.NextJob;
                pdfJobObj.SetProfileByGuid("DefaultGuid");
                pdfJobObj.ConvertTo(outputFilePath);

                // Only a false return leads to the fallback. An exception from this method goes
                // straight to PrintToPdf's catch, and the fallback is skipped.
                if (!pdfJobObj.IsFinished || !pdfJobObj.IsSuccessful)
                {
                    m_Log.WriteLn("Print job not finished succesfully", LogSeverity.Debug);
                    return false;
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                Release();
                m_bInitialized = false;
            }
        }

        /// <summary>
        /// Prints a file using PDFCreator printer and converts the print job to PDF/A (or PDF) output in destFile.
        /// </summary>
        /// <returns>TRUE if the file was converted, FALSE otherwise (err holds the error message)</returns>
        public bool PrintToPdf(FileInfo inputFile, ref string destFile, double timeoutMs, out string err)
        {
            // The start time and timeout are reset on every call. All later waits draw on this
            // single budget.
            m_OperationStartTime = DateTime.Now;
            TimeoutMs = timeoutMs;
            err = "";

            bool bRes = false;

            try
            {
                if (!PrintToPdf2(inputFile.FullName, destFile))
                {
                    // PrintToPdf2 has released everything by now, so Init must run again before
                    // the queue is used.
                    if (!m_bInitialized)
                        Init();

                    if (HasJobInQueue(false))
                    {
                        m_Log.WriteLn("There are unfinished jobs in PDFCreator Queue, waiting for finish", LogSeverity.Debug);

                        // Waits at most 15 s, or the remaining seconds if fewer. Unfinished jobs
                        // are then cleared so they cannot be taken for this file's job.
                        if (m_oQueue.WaitForJobs(10, (RemainingTimeout_S > 15) ? 15 : RemainingTimeout_S))
                        {
                            m_Log.WriteLn("All previous jobs finished succesfully", LogSeverity.Debug);
                        }
                        else
                        {
                            m_Log.WriteLn("Failed to finish all jobs. Force clean of queue", LogSeverity.Debug);
                            m_oQueue.Clear();
                        }
                    }

                    // ImpersonatePrinting takes precedence over UseCmdForPrinting. Without either
                    // flag, PrintFileSwitchingPrinters is used.
                    if (UseCmdForPrinting || ImpersonatePrinting)
                    {
                        if (ImpersonatePrinting)
                            GPrintCommon.PrintFile(inputFile.FullName, "PDFCreator", m_Log, RemainingTimeout_S, ImpersonatePrinting);
                        else
                            m_PdfCreator.PrintFile(inputFile.FullName);
                    }
                    else
                    {
                        m_PdfCreator.PrintFileSwitchingPrinters(inputFile.FullName, true);
                    }
                    

                    m_Log.WriteLn("File printed, waiting for job", LogSeverity.Debug);

                    // The same 15-second cap applies. Here a job that does not arrive is an error,
                    // not a false return.
                    if (m_oQueue.WaitForJob((RemainingTimeout_S > 15) ? 15 : RemainingTimeout_S))
                    {
                        m_Log.WriteLn("Print job arrived into queue", LogSeverity.Debug);
                    }
                    else
                        throw new Exception("Print job didn't arrive to queue");

                    try
                    {
                        if (m_oQueue.NextJob == null)
                            throw new Exception("No job in PdfCreator queue.");
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("No job in PdfCreator queue. " + ex.Message);
                    }

                    dynamic pdfJobObj = m_oQueue.NextJob;

                    DateTime start = DateTime.Now;
                    m_Log.WriteLn("Print job: {0}, {1}, {2}, {3}", LogSeverity.Debug, pdfJobObj.PrintJobInfo.PrintJobName, pdfJobObj.PrintJobInfo.Subject, pdfJobObj.PrintJobInfo.PrintJobAuthor, pdfJobObj.PrintJobInfo.Keywords);

                    // Skips other jobs by matching PrintJobName case-insensitively against the
                    // file name with or without its extension: Report.docx matches "REPORT" or
                    // "report.docx". Elapsed time is compared with a remaining time that shrinks
                    // as it runs, so with 10 s left when the loop starts, it gives up after about
                    // 5 s.
                    while ((pdfJobObj.PrintJobInfo.PrintJobName.ToUpper() != Path.GetFileNameWithoutExtension(inputFile.FullName).ToUpper()) && (pdfJobObj.PrintJobInfo.PrintJobName.ToUpper() != Path.GetFileName(inputFile.FullName).ToUpper()))
                    {
                        if (DateTime.Now.Subtract(start).TotalMilliseconds > RemainingTimeout_Ms) throw new Exception("Correct print job did not come");

                        Thread.Sleep(100);

                        pdfJobObj = m_oQueue.NextJob;
                    }

                    pdfJobObj.SetProfileByGuid("PdfaGuid");
                    // outputFormat names the extension looked for below if destFile is missing
                    // after conversion.
                    string outputFormat = "PdfA1B";

                    try //Try PDF/A1-B output format
                    {
                        pdfJobObj.SetProfileSetting("OutputFormat", outputFormat);
                    }
                    catch
                    {
                        try //Try PDF/A output format
                        {
                            pdfJobObj.SetProfileSetting("OutputFormat", "PdfA");
                            outputFormat = "PdfA";
                        }
                        catch 
                        {
                            try //Try PDF output format
                            {
                                pdfJobObj.SetProfileSetting("OutputFormat", "Pdf");
                                outputFormat = "Pdf";
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Failed to set output format: " + ex.Message, ex);
                            }
                        }
                    }

                    // Each of these settings is optional. A profile that rejects one does not stop
                    // the conversion.
                    try
                    {
                        pdfJobObj.SetProfileSetting("OpenViewer", "false");
                    }
                    catch { }

                    try
                    {
                        pdfJobObj.SetProfileSetting("OpenWithPdfArchitect", "false");
                    }
                    catch { }

                    try
                    {
                        pdfJobObj.SetProfileSetting("ShowProgress", "false");
                    }
                    catch { }


                    m_Log.WriteLn("Converting to {0}", destFile);
                    pdfJobObj.ConvertTo(destFile);


                    // Polls every 100 ms. When the budget runs out the loop just exits, and
                    // IsSuccessful decides the outcome.
                    while (!(pdfJobObj.IsFinished)) //Wait for job to be finished
                    {
                        System.Threading.Thread.Sleep(100);

                        if (RemainingTimeout_Ms <= 0) //Check if we are not after timeout (Stuck)
                            break;
                    }


                    if (pdfJobObj.IsSuccessful == true)
                    {
                        m_Log.WriteLn("Print job SUCCESSFUL", LogSeverity.Debug);

                        // For example, destFile C:\out\a.pdf with format PdfA is looked for as
                        // C:\out\a.PdfA.
                        if (!File.Exists(destFile)) //Be sure the output file exists, sometimes the output file has a different extension
                        {
                            String tempFile = Path.Combine(Path.GetDirectoryName(destFile), Path.GetFileNameWithoutExtension(destFile) + "." + outputFormat);
                            if(File.Exists(tempFile)) //Try to find file with output format extension
                            {
                                File.Copy(tempFile, destFile);
                                File.Delete(tempFile); 
                            }
                            else
                            {
                                throw new Exception("Temp file not created.");
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Print job was not successful");
                    }

                    bRes = true;

                }
                else
                {


                    // The default-profile conversion succeeded, so the PDF/A path is not needed.
                    bRes = true;

                }
            }
            catch (Exception ex)
            {
                // Every failure in this method ends here: it is logged, copied to err, and the
                // method returns false.
                m_Log.WriteLn("Failed to print to PDF: {0}", ex.Message);
                err = ex.Message;
            }


            return bRes;
        }

        #endregion
    }
}
