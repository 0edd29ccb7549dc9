using System;
using System.Diagnostics;
using Telvovio.DocConv.Common;

namespace Telvovio.Support.PDFCreator
{
    /// <summary>
    /// Static helpers around the PDFCreator processes. Init must supply the log before
    /// KillAllProcessPDFCreator, which writes to it.
    /// </summary>
    public class GProcessPDFCreator : System.Diagnostics.Process
    {
        private const string m_csProcessName = "PDFCreator";

        private static GDocConvLog log;

        public static void Init(GDocConvLog dbg)
        {
            GProcessPDFCreator.log = dbg;
        }
 
        public static bool KillAllProcessPDFCreator(bool afterConversion = false)
        {
            Process[] processes = System.Diagnostics.Process.GetProcessesByName(m_csProcessName);

            foreach (Process process in processes)
            {
                bool processWasKilled = false;
                int attempts = 0;
                // Each process gets up to 10 tries. continue jumps to the loop condition, and
                // since processWasKilled is set the loop ends. A failure is rethrown unless
                // afterConversion is true.
                do
                {
                    try
                    {
                        GC.Collect();
                        System.Threading.Thread.Sleep(100);
                        
                        if (process.HasExited)
                        {
                            log.WriteLn("process already exited");
                            processWasKilled = true;
                            continue;
                        }

                        log.WriteLn("Killing");
                        process.Kill();
                        log.WriteLn("process PDFCreator was killed.");
                        processWasKilled = true;
                    }
                    catch (Exception e)
                    {
                        log.WriteLn(e);

                        if (!afterConversion) throw;
                    }
                }
                while (!processWasKilled && ++attempts < 10);
            }

            // True when any process was found, whether or not every one was killed.
            return processes.Length > 0;
        }

        public static int IsRunningProcessPDFCreator()
        {
            return System.Diagnostics.Process.GetProcessesByName(m_csProcessName).Length;
        }

        public static Process[] GetAllRunningProcessPDFCreator()
        {
            return System.Diagnostics.Process.GetProcessesByName(m_csProcessName);
        }

        public static TimeSpan FindTimeRunningProcess()
        {
            Process[] processes = GetAllRunningProcessPDFCreator();
            // A zero TimeSpan when none runs. Otherwise the age of the first process returned.
            if (processes.Length == 0)
                return DateTime.Now - DateTime.Now;

            return DateTime.Now - processes[0].StartTime;
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.StartInfo.Domain = "";
            this.StartInfo.LoadUserProfile = false;
            this.StartInfo.Password = null;
            this.StartInfo.StandardErrorEncoding = null;
            this.StartInfo.StandardOutputEncoding = null;
            this.StartInfo.UserName = "";
        }
        #endregion
    }
}
