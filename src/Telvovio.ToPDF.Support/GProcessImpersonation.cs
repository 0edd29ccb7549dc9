/*
 * Starts a command line as the user of the active console session. It takes that session's user
 * token, makes a primary copy, builds the user's environment block and calls CreateProcessAsUser
 * on the interactive desktop. Launch reports success as a bool with the Win32 error in result,
 * fills info with the new ids, and releases tokens and environment in finally whatever the
 * outcome.
 */
using System;
using System.Runtime.InteropServices;
using Telvovio.DocConv.Common;

namespace Telvovio.ToPDF.Support
{
    [StructLayout(LayoutKind.Sequential)]
    public struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public uint dwProcessId;
        public uint dwThreadId;
    }

    /// <summary>
    /// starts programs in the session of the user logged on at the console (the ToPDF server runs as a service)
    /// </summary>
    public class GProcessImpersonation
    {
        #region Win32

        /// <summary>
        /// Given to the caller as result when the native libraries or functions are missing.
        /// </summary>
        private const int ERROR_CALL_NOT_IMPLEMENTED = 120;
        private const uint MAXIMUM_ALLOWED = 0x02000000;
        /// <summary>
        /// SecurityImpersonation and TokenPrimary are values of the native
        /// SECURITY_IMPERSONATION_LEVEL and TOKEN_TYPE; CreateProcessAsUser needs a primary token.
        /// </summary>
        private const int SecurityImpersonation = 2;
        private const int TokenPrimary = 1;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr token, uint access, IntPtr attributes, int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcessAsUser(IntPtr token, string application, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("user32.dll")]
        private static extern int WaitForInputIdle(IntPtr process, int milliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        #endregion

        private GDocConvLog m_oLog;

        public GProcessImpersonation(GDocConvLog log)
        {
            m_oLog = log;
        }

        /// <summary>
        /// starts the command in the active console user's session without waiting for it to end;
        /// waitForInputIdle waits until it is ready for input. On failure result holds the Win32 error.
        /// </summary>
        public bool Launch(string commandLine, bool waitForInputIdle, ref int result, ref PROCESS_INFORMATION info)
        {
            IntPtr userToken = IntPtr.Zero, primaryToken = IntPtr.Zero, environment = IntPtr.Zero;
            try
            {
                // winsta0\default is the interactive desktop, so the program's windows open where
                // the console user sees them.
                var startupInfo = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), lpDesktop = @"winsta0\default" };
                // The calls stop at the first failure. WTSQueryUserToken needs a caller running as
                // LocalSystem with the TCB privilege, and it fails when no user is logged on at
                // the console.
                if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out userToken)
                    || !DuplicateTokenEx(userToken, MAXIMUM_ALLOWED, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out primaryToken)
                    || !CreateEnvironmentBlock(out environment, primaryToken, false)
                    || !CreateProcessAsUser(primaryToken, null, commandLine, IntPtr.Zero, IntPtr.Zero, false, CREATE_UNICODE_ENVIRONMENT, environment, null, ref startupInfo, out info))
                {
                    // SetLastError on the imports makes this the error of whichever call in the
                    // chain failed.
                    result = Marshal.GetLastWin32Error();
                    m_oLog?.WriteLn("Impersonated start failed, Win32 error " + result, true);
                    return false;
                }
                if (waitForInputIdle)
                {
                    // Waits at most 10 s and ignores the outcome; for a console program or one
                    // without a message queue, it returns at once.
                    WaitForInputIdle(info.hProcess, 10000);
                }
                // Both handles are closed here, so info keeps only usable ids; a caller tracks the
                // process by dwProcessId, for example by passing it to
                // GProcessCommon.TryKillProcess.
                CloseHandle(info.hThread);
                CloseHandle(info.hProcess);
                result = 0;
                return true;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                result = ERROR_CALL_NOT_IMPLEMENTED;
                m_oLog?.WriteLn("Impersonated start is not available here: " + ex.Message, true);
                return false;
            }
            finally
            {
                // Each resource is released only if it was created, so a chain that failed early
                // frees only what it got.
                if (environment != IntPtr.Zero)
                {
                    DestroyEnvironmentBlock(environment);
                }
                if (primaryToken != IntPtr.Zero)
                {
                    CloseHandle(primaryToken);
                }
                if (userToken != IntPtr.Zero)
                {
                    CloseHandle(userToken);
                }
            }
        }
    }
}
