using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Telvovio.DocConv.Common;

namespace Telvovio.ToPDF.Support
{
    /// <summary>
    /// Windows' printers and print queues (winspool)
    /// </summary>
    public static class GPrintCommon
    {
        /// <summary>
        /// winspool values: the purge command for SetPrinter and the administer access right for
        /// OpenPrinter.
        /// </summary>
        private const int PRINTER_CONTROL_PURGE = 3;
        private const int PRINTER_ACCESS_ADMINISTER = 4;

        /// <summary>
        /// Sequential layout matching the native PRINTER_DEFAULTS. pDatatype and pDevMode left as
        /// zero are passed as null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PRINTER_DEFAULTS
        {
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public int DesiredAccess;
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDefaultPrinter(string name);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string name, out IntPtr printer, ref PRINTER_DEFAULTS defaults);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool SetPrinter(IntPtr printer, int level, IntPtr info, int command);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr printer);

        /// <summary>
        /// the default printer's name, "" when it can't be read
        /// </summary>
        public static string TryGetDefaultPrinter(GDocConvLog log)
        {
            try
            {
                return new PrinterSettings().PrinterName ?? "";
            }
            catch (Exception ex)
            {
                log?.WriteLn("Default printer can't be read: " + ex.Message, true);
                return "";
            }
        }

        public static bool TrySetDefaultPrinter(string printer)
        {
            try
            {
                // Only a missing DLL or entry point becomes false here. Any other failure is
                // SetDefaultPrinter's own false, with the reason in the last Win32 error.
                return SetDefaultPrinter(printer);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// purges the printer's jobs (a purge needs the printer opened to administer it)
        /// </summary>
        public static void ClearPrintQueue(string printer)
        {
            var defaults = new PRINTER_DEFAULTS { DesiredAccess = PRINTER_ACCESS_ADMINISTER };
            if (!OpenPrinter(printer, out IntPtr handle, ref defaults))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            try
            {
                // Level 0 with no info buffer and the purge command deletes every job. The handle
                // is closed in finally even if this throws.
                if (!SetPrinter(handle, 0, IntPtr.Zero, PRINTER_CONTROL_PURGE))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                ClosePrinter(handle);
            }
        }

        /// <summary>
        /// prints the file on the printer through the shell's printto verb registered for its type,
        /// waiting at most timeoutSec; impersonate starts it in the logged-on user's session
        /// </summary>
        public static void PrintFile(string file, string printer, GDocConvLog log, int timeoutSec, bool impersonate)
        {
            string command;
            // Resolves the extension to its ProgID through the default value of HKCR\.ext, then
            // reads HKCR\ProgID\shell\printto\command.
            using (RegistryKey type = Registry.ClassesRoot.OpenSubKey(Path.GetExtension(file)))
            using (RegistryKey verb = type == null ? null : Registry.ClassesRoot.OpenSubKey(type.GetValue("") + @"\shell\printto\command"))
            {
                command = verb?.GetValue("") as string;
            }
            if (command == null)
            {
                throw new InvalidOperationException("No program is registered to print " + Path.GetExtension(file) + " files (printto).");
            }
            // The file and printer are substituted without added quotes, so any quoting must come
            // from the registered command, e.g. "app.exe" /pt "%1" "%2".
            command = command.Replace("%1", file).Replace("%2", printer);
            log?.WriteLn("Printing: " + command);

            var processInfo = new PROCESS_INFORMATION();
            int result = 0;
            // A successful impersonated launch returns without waiting. If the launch fails, the
            // process is started normally below.
            if (impersonate && new GProcessImpersonation(log).Launch(command, true, ref result, ref processInfo))
            {
                return;
            }

            // A quoted program name ends after its closing quote: "C:\A B\x.exe" /p f gives C:\A
            // B\x.exe with arguments " /p f". An unquoted name ends at the first space, or is the
            // whole string if there is none.
            int programEnd = command.StartsWith("\"") ? command.IndexOf('"', 1) + 1 : command.IndexOf(' ') < 0 ? command.Length : command.IndexOf(' ');
            using (var process = Process.Start(new ProcessStartInfo(command.Substring(0, programEnd).Trim('"'), command.Substring(programEnd)) { UseShellExecute = false, CreateNoWindow = true }))
            {
                // A process still running after timeoutSec is neither killed nor reported. A
                // timeout of 0 returns at once.
                process.WaitForExit(timeoutSec * 1000);
            }
        }
    }
}
