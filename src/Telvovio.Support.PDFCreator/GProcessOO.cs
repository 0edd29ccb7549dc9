/*
 * Finds, counts and kills running processes named soffice.bin through static helpers that log to
 * one shared static log. Init must run before KillAllProcessOO or IsRunningProcessOpenOffice,
 * because both write to that log. GetAllRunningProcessOO writes nothing to it.
 */
using Telvovio.DocConv.Common;
using System.Diagnostics;

namespace Telvovio.Support.PDFCreator
{
    public class GProcessOO : Process
    {
        #region member

        /// <summary>
        /// proces name of open office is constant independtly on language OO
        /// </summary>
        internal const string ProcessName = "soffice.bin";

        private static GDocConvLog log;
        #endregion member

        #region method
        public static void Init(GDocConvLog dbg)
        {
            log = dbg;
        }

        public static bool KillAllProcessOO()
        {             
            Process[] oProces = Process.GetProcessesByName(ProcessName);
            foreach (Process oP in oProces)
            {
                oP.Kill();
                log.WriteLn("- process Open office was killed! [OK]");
            }

            // The result reflects the lookup, not the kills: two matches return true after two log
            // lines, and no match returns false with nothing logged.
            return (oProces.Length != 0);
        }

        /// <returns>number of open office processes</returns>
        internal static int IsRunningProcessOpenOffice()
        {
            int iRunnigs = 0;

            iRunnigs = Process.GetProcessesByName(ProcessName).Length;
            // A count of zero logs "not running"; any positive count logs the already-running
            // text.
            log.WriteLn(string.Format("- the process open office is {0}: ", iRunnigs > 0 ? "ALLREADY RUNNING!" : "not running"));

            return iRunnigs;
        }

        public static Process[] GetAllRunningProcessOO()
        {
            return Process.GetProcessesByName(ProcessName);
        }

        /// <summary>
        /// Blanks the credential fields and leaves the stream encodings unset on this instance's
        /// StartInfo.
        /// </summary>
        private void InitializeComponent()
        {            
            this.StartInfo.Domain = "";
            this.StartInfo.LoadUserProfile = false;
            this.StartInfo.Password = null;
            this.StartInfo.StandardErrorEncoding = null;
            this.StartInfo.StandardOutputEncoding = null;
            this.StartInfo.UserName = "";
        }
        #endregion method
    }
}
