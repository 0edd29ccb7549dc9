using System.Threading;
using Telvovio.DocConv.Common;

namespace Telvovio.Support.PDFCreator
{
    /// <summary>
    /// State shared between RunTimer and the timer callbacks. Count is incremented on each tick,
    /// and EndCount is the tick on which the run ends.
    /// </summary>
    internal class TimerState
    {
        int count;
        internal int Count
        {
            get { return count; }
            set { count = value; }
        }

        int endCount;
        internal int EndCount
        {
            get { return endCount; }
            set { endCount = value; }
        }

        Timer timer;
        internal Timer Timer
        {
            get { return timer; }
            set { timer = value; }
        }

        bool m_btestProcessPDFCreator;
        internal bool testProcessPDFCreator
        {
            get { return m_btestProcessPDFCreator; }
            set { m_btestProcessPDFCreator = value; }
        }


        bool m_btestIsClosePDFCreator;
        internal bool testIsClosePDFCreator
        {
            get { return m_btestIsClosePDFCreator; }
            set { m_btestIsClosePDFCreator = value; }
        }

        int m_nStoptimeprocess;
        internal int stoptimeprocess
        {
            get { return m_nStoptimeprocess; }
            set { m_nStoptimeprocess = value; }
        }
    }


    internal class TimerForPDFCreator
    {
        private static GDocConvLog log;

        public static void Init(GDocConvLog dbg)
        {
            TimerForPDFCreator.log = dbg;
        }

        //INFO: Wait for PDFCreator
        private static System.Threading.Timer m_oTimer;

        /// <summary>
        /// Timer for PDFCreator. Count is 7 sec.
        /// </summary>
        internal static void RunTimer()
        {
            log.WriteLn("- method: " + nameof(RunTimer));

            TimerState ts = new TimerState();
            ts.EndCount = 7; //7
            ts.stoptimeprocess = 0;

            // The timer fires at once and then every second on thread-pool threads, while this
            // thread polls ts.Timer.
            m_oTimer = new Timer(new TimerCallback(TimerForPDFCreator.DoWork), ts, 0, 1000);

            // These fields are assigned after the timer has started. A callback that runs first
            // sees ts.Timer as null and the test flags as false, and it only counts.
            ts.Timer = m_oTimer;
            ts.testProcessPDFCreator = false;
            ts.testIsClosePDFCreator = true;

            // Returns once a callback disposes and clears ts.Timer. Ticks fall at 0, 1, … s, so
            // Count reaches 7 at about 6 s.
            while (ts.Timer != null)
            {
                System.Threading.Thread.Sleep(100);
            }

            log.WriteLn("- timer byl ukoncen");
        }

        internal static void DoWork(object state)
        {
            TimerState ts = (TimerState)state;

            ts.Count++;
            log.WriteLn($"Aktualni stav timeru je {ts.EndCount}: {ts.Count}");
            
            // RunTimer sets testProcessPDFCreator to false, so for its runs this first check is
            // always false.
            bool bOK = (ts.testProcessPDFCreator
                && (GProcessPDFCreator.IsRunningProcessPDFCreator() > 0)
                && !(ts.stoptimeprocess > (int)GProcessPDFCreator.FindTimeRunningProcess().TotalMinutes));

            log.WriteLn($"Timer bOk je: [{bOK}], stop time process: [{ts.stoptimeprocess}] <= process time run: [{(int)GProcessPDFCreator.FindTimeRunningProcess().TotalMinutes}]");

            if (!bOK)
            {
                // Only on the last tick: kills PDFCreator processes if any are running. bOK is
                // true only if the kill reports success.
                bOK = (ts.testIsClosePDFCreator
                    && ts.Count == ts.EndCount
                    && GProcessPDFCreator.IsRunningProcessPDFCreator() > 0
                    && GProcessPDFCreator.KillAllProcessPDFCreator());
            }

            // Both operands are plain bools, so the non-short-circuit | gives the same result as
            // ||.
            if (ts.Count == ts.EndCount | bOK)
            {
                if (ts.Timer != null)
                {
                    log.WriteLn(string.Format("- timer je zastaven vlivem: [{0}]",
                        (bOK ? "Čas žitota běhu procesu překročil definovany čas [bOK = true]!" : "Timer doběhl do konce!")));

                    ts.Timer.Dispose();
                    ts.Timer = null;

                    return;
                }
            }
        }

        /// <summary>
        /// RunTimer's wait loop watches ts.Timer, which this method does not clear.
        /// </summary>
        internal static void StopTimer()
        {
            if (m_oTimer != null)
            {
                m_oTimer.Dispose();
                m_oTimer = null;

                log.WriteLn("- timer byl zastaven.");
            }
        }
    }
}
