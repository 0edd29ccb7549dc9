using System;
using System.Linq;
using System.Threading;

using Telvovio.DocConv.Common;

namespace Telvovio.Support.PDFCreator
{
    /// <summary>
    /// je třída která řeší problém s detekcí okna ke kterému se getSaveToPDF nemůže "dostat".
    /// to spočívá v tom že když je zavolána metoda asynchronně, je neidentifikovatelné.
    /// protože noví je to v samostatném threadu..
    /// - po otestování bylo zjištěno že metoda FindWindow tohoto okna nenindí. ('Chyby během exportu PDF)'
    /// -> zavolat okno externě jako nezávislé na processu
    /// spusť jako nezávislý thread a zkus další volání tohoto okna
    /// </summary>
    internal class TimerForOpenOffice: IDisposable
    {
        #region member
        private GDocConvLog log = null;

        private System.Threading.Timer m_oTimer = null;

        #endregion member

        #region method
        public void Dispose()
        {
            if (m_oTimer != null)
            {
                // The callback may already have disposed this timer; disposing it again is
                // harmless.
                m_oTimer.Dispose();
                m_oTimer = null;
            }
        }

        public TimerForOpenOffice(GDocConvLog dbg)
        {
            log = dbg;
        }

        internal void RunTimer()
        {
            int iEndCount = 50;
            int iDuration = 200;

            TimerStateOO oTimerState = new TimerStateOO();
            oTimerState.EndCount = iEndCount;
            // Due time 0 runs the first check at once, then every 200 ms, so the search gives up
            // after about 50 × 200 ms = 10 s.
            m_oTimer = new System.Threading.Timer(DoTestWarningOODialog, oTimerState, 0,iDuration);
            oTimerState.Timer = m_oTimer;
            // Blocks the caller, polling every 100 ms, until the callback clears Timer on finding
            // the dialog or on the last tick.
            while (oTimerState.Timer != null)
                Thread.Sleep(100);
            log.WriteLn("- timer was terminated");
        }

        internal void StopTimer()
        {            
            m_oTimer.Dispose();
            m_oTimer = null;
            log.WriteLn("- timer was stopped.");
        }

        /// <summary>
        /// this windows is executed as OLE -> OLE server is initializad to separated process soffice.bin
        /// or ( "soffice --convert-to pdf:writer_pdf_Export --outdir..")
        /// </summary>
        /// <returns></returns>       
        private bool FindWarningWindow()
        {
            int iHwnd = 0;
            // Matches by class and exact title, so a dialog titled in another UI language is not
            // found.
            iHwnd = Win32.FindWindow("SALSUBFRAME", "Chyby během exportu PDF");
            log.WriteLn(string.Format("- handle: {0}",iHwnd));

            if (iHwnd == 0)
            {
                log.WriteLn("- Window handle not found. [FALSE]");
                return false;
            }

            if (Win32.SendMessage(iHwnd, PDFCreatorConstant.WM_CLOSE, 0, 0) == 0)
            {
                log.WriteLn("- Warning dialog was closed [OK]");
            }
            else
            {
                log.WriteLn("- Warning dialog wasn't closed [FALSE]");
            }

            // Returns true once the window exists, even if WM_CLOSE failed, so the timer stops
            // after the first sighting.
            return true;
        }

        private void DoTestWarningOODialog(Object state)
        {
            TimerStateOO oState = (TimerStateOO)state;
            oState.Count++;            

            log.WriteLn(string.Format("Actual state timer is {0}: {1}",oState.EndCount, oState.Count));

            // Count starts at 0 and rises by one, so it reaches EndCount exactly. The last tick
            // stops without searching.
            if ((oState.Count == oState.EndCount) || FindWarningWindow())
            {
                if (oState.Timer != null)
                {
                    log.WriteLn("- timer was stoped.");
                    oState.Timer.Dispose();

                    oState.Timer = null;
                }
            }
        }

        #endregion method
    }

    #region oTimerState
    internal class TimerStateOO
    {
        private int count;
        private int endCount;
        private System.Threading.Timer timer;

        internal int Count
        {
            set { count = value; }
            get { return count; }
        }

        internal int EndCount
        {
            set { endCount = value; }
            get { return endCount; }
        }

        internal System.Threading.Timer Timer
        {
            set { timer = value; }
            get { return timer; }
        }
    }
    #endregion oTimerState
}
