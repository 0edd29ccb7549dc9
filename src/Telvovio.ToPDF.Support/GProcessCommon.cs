/*
 * Runs work with a deadline and kills processes by id. CallWithTimeout runs an action on a
 * background thread and then, on the caller's thread, either rethrows what the action threw or
 * aborts the thread and throws TimeoutException. The kill helpers catch every failure and return
 * false; the second kills only after matching the process name.
 */
using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using Telvovio.DocConv.Common;

namespace Telvovio.ToPDF.Support
{
    public static class GProcessCommon
    {
        /// <summary>
        /// runs the action on a thread of its own: what it throws is thrown again here,
        /// and a TimeoutException when it runs past ms (the thread is stopped)
        /// </summary>
        public static void CallWithTimeout(Action action, int ms, GDocConvLog log)
        {
            // Set by the worker and read only after Join has returned true, which orders the write
            // before the read.
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            // A background thread that never ends does not keep the process alive.
            thread.IsBackground = true;
            thread.Start();
            if (!thread.Join(ms))
            {
                log?.WriteLn("Operation timed out after " + ms + " ms, stopping it", true);
                thread.Abort();
                throw new TimeoutException("The operation did not finish in " + ms + " ms.");
            }
            if (error != null)
            {
                // ExceptionDispatchInfo rethrows the original exception with its own stack trace,
                // not wrapped in another exception.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public static bool TryKillProcess(int pid)
        {
            try
            {
                // An id with no running process makes GetProcessById throw, which gives false.
                using (Process process = Process.GetProcessById(pid))
                {
                    process.Kill();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// kills the process pid only if its name is processName
        /// </summary>
        public static bool TryToKillProcessById(int pid, GDocConvLog log, string processName)
        {
            try
            {
                using (Process process = Process.GetProcessById(pid))
                {
                    // ProcessName has no .exe, so processName must be given without it; case is
                    // ignored, so "soffice" matches "SOFFICE".
                    if (!string.Equals(process.ProcessName, processName, StringComparison.OrdinalIgnoreCase))
                    {
                        log?.WriteLn("Process {0} is {1}, not {2}: not killed", pid, process.ProcessName, processName);
                        return false;
                    }
                    process.Kill();
                    log?.WriteLn("Process {0} ({1}) killed", pid, processName);
                    return true;
                }
            }
            catch (Exception ex)
            {
                log?.WriteLn("Process " + pid + " not killed: " + ex.Message, true);
                return false;
            }
        }
    }
}
