using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Windows.Forms;
using Telvovio.ToPDF.Support;
using Telvovio.DocConv.Common;
using Telvovio.General;
using Microsoft.Win32.SafeHandles;
using System.Security.Principal;
using System.Xml.XPath;
using Timer = System.Threading.Timer;

namespace Telvovio.Support.PDFCreator
{
    public partial class GPdfCreatorPrinter : GConversionPlugin, IGExternalConverter
    {
        /// <summary>
        /// Runs on the background thread started by SendFileToPrinter. The timer calls
        /// PushZfoButton from 500 ms on while printing and is stopped in finally, even if
        /// cPrintFile throws. A new timer repeats every 100 ms, a reused one every 50 ms.
        /// </summary>
        private void SendFileToPrinterBg()
        {
            if (m_oTimerZfoClick == null)
            {
                m_oTimerZfoClick = new Timer(PushZfoButton, null, 500, 100);
            }
            else
            {
                m_oTimerZfoClick.Change(500, 50);
            }                       

            try
            {
                m_oCreator.cPrintFile(m_sInputFile);
            }
            finally
            {
                m_oTimerZfoClick.Change(-1, -1);
            }
        }
    
        /// <summary>
        /// Waits up to 10 s for the print thread, then aborts it and allows 2 s more. An aborted
        /// send counts as failed when no job is queued: for the new PdfCreator with pdfCreator2,
        /// when its queue has no job; otherwise when the job count is not exactly 1. A thread that
        /// finishes in time is not checked.
        /// </summary>
        private void SendFileToPrinter(string file, PdfCreator3 pdfCreator2 = null)
        {
            m_sInputFile = file;
            Thread thSpawn = new Thread(SendFileToPrinterBg);
            thSpawn.IsBackground = true;
            m_oLog.WriteLn("Thread start", LogSeverity.Info);
            thSpawn.Start();            
            m_oLog.WriteLn("Wait to Join", LogSeverity.Info);
            thSpawn.Join(10000);
            m_oLog.WriteLn(string.Format("Thread alive {0}: ", thSpawn.IsAlive), LogSeverity.Info);            
            if (thSpawn.IsAlive)
            {              
                m_oLog.WriteLn("Thread abort", LogSeverity.Info);
                // Thread.Abort is available only on .NET Framework; .NET Core throws
                // PlatformNotSupportedException.
                thSpawn.Abort();
                m_oLog.WriteLn("Thread join", LogSeverity.Info);
                thSpawn.Join(2000);
                if (NewPdfCreator && pdfCreator2 != null ? !pdfCreator2.HasJobInQueue(true) : m_oCreator.cCountOfPrintjobs != 1)
                    throw new Exception("Failed to send to printer");
            }
            m_oLog.WriteLn("Thread end", LogSeverity.Info);
        }

        /// <summary>
        /// Turns Timeout in seconds into a wait in milliseconds. Below 10 it gives 7000 when
        /// Timeout is over 7, else 5000 (8 gives 7000, 5 and 0 give 5000). From 10 to 19 it gives
        /// 13000, and from 20 upward 15000.
        /// </summary>
        private int GetTimeoutForPdfCreatorWait()
        {
            if (Timeout < 10)
            {
                return Timeout - 7 > 0 ? 7000 : 5000;
            }
            if (Timeout < 20)
            {
                return 13000;
            }
            return 15000;
        }

        /// <summary>
        /// Opens each '\'-separated segment for writing, or creates it, and returns the deepest
        /// key. Empty segments are skipped, so a leading or trailing backslash does no harm.
        /// </summary>
        private Microsoft.Win32.RegistryKey CreateRegistryKey(Microsoft.Win32.RegistryKey parent, string path)
        {
            string[] splitedPath = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < splitedPath.Length; i++)
            {
                RegistryKey subkey = parent.OpenSubKey(splitedPath[i], true);
                if (subkey == null)
                {
                    parent = parent.CreateSubKey(splitedPath[i], RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                else
                {
                    parent = subkey;
                }
            }

            return parent;

        }

        private void SetRegistryValue(RegistryKey parent, string keyPath, string valueName, object value)
        {
            parent = CreateRegistryKey(parent, keyPath);
            // Every value is written as REG_SZ, so an int 1 is stored as the string "1", which is
            // what the readers compare against.
            parent.SetValue(valueName, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Writes to HKLM, then to the user's hive under HKEY_USERS by SID, then to HKCU, each in
        /// the view matching the OS bitness. HKLM gets the directory and an enabled flag only when
        /// localMachineEnable is set; otherwise it gets an empty path and false. The returned
        /// directory and error come from the HKCU write.
        /// </summary>
        private string SetAutosaveDirectory(string dirPath, bool localMachineEnable, bool autosaveEnabled, string saveFilename, out string error)
        { 

            RegistryKey LMregistry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, GSystemInformation.Is64bitOS ? RegistryView.Registry64 : RegistryView.Registry32);
            SetAutosaveDirectory(LMregistry, localMachineEnable ? dirPath : "", localMachineEnable, saveFilename, out error);

            RegistryKey registry = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.Users, GSystemInformation.Is64bitOS ? RegistryView.Registry64 : RegistryView.Registry32);
            m_oLog.WriteLn("current user SID: " + GPdfCreatorPrinter.SID.Value, LogSeverity.Info);
            // Null when the user's hive is not loaded. The next call then fails inside its own
            // try, and its error is overwritten by the HKCU write.
            registry = registry.OpenSubKey(GPdfCreatorPrinter.SID.Value);
            SetAutosaveDirectory(registry, dirPath, autosaveEnabled, saveFilename, out error);

            registry = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, GSystemInformation.Is64bitOS ? RegistryView.Registry64 : RegistryView.Registry32);
            return SetAutosaveDirectory(registry, dirPath, autosaveEnabled, saveFilename, out error);            
        }

        /// <summary>
        /// Old and new PdfCreator keep these settings under different keys and name the directory
        /// value differently. Returns the directory as read back after writing, or "" with error
        /// set on failure.
        /// </summary>
        private string SetAutosaveDirectory(RegistryKey registryBranch, string dirPath, bool autosaveEnabled, string saveFilename, out string error)
        {
            error = "";
            try
            {
                string autoSaveKeyPathString = NewPdfCreator ? @"Software\pdfforge\PDFCreator\Settings\ConversionProfiles\0\AutoSave" : @"Software\PDFCreator\Program\";
                SetRegistryValue(registryBranch, autoSaveKeyPathString, "UseAutosave", autosaveEnabled ? 1 : 0);
                SetRegistryValue(registryBranch, autoSaveKeyPathString, "UseAutosaveDirectory", autosaveEnabled ? 1 : 0);
                SetRegistryValue(registryBranch, autoSaveKeyPathString, "AutosaveFilename", saveFilename);
                SetRegistryValue(registryBranch, autoSaveKeyPathString, NewPdfCreator ? "TargetDirectory" : "AutosaveDirectory", dirPath);

                RegistryKey autoSaveKey = registryBranch.OpenSubKey(autoSaveKeyPathString);
                if (autoSaveKey != null)
                {
                    object result = autoSaveKey.GetValue(NewPdfCreator ? "TargetDirectory" : "AutosaveDirectory");

                    if (result != null)
                    {
                        return result.ToString();
                    }
                }
                else
                    m_oLog.WriteLn("PDFCreator autosave directory key not found", new object[] { true });
                return "";
            }
            catch (Exception ex)
            {
                error = ex.Message;

                m_oLog.WriteLn("Error setting PDFCreator autosave directory: " + ex.Message, new object[] { true });
                return "";
            }
        }

        /// <summary>
        /// Deletes only files created more than a day ago. Subdirectories are left alone.
        /// </summary>
        private void CleanAutosaveDirectory(string dir)
        {            
            if (Directory.Exists(dir))
            {
                string[] files = Directory.GetFiles(dir);
                foreach (var file in files)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    if (fileInfo.CreationTime < DateTime.Now.AddDays(-1))
                    {
                        GSupportCommon.TryDeleteFile(file, null);
                    }
                }
            }
        }

        public static System.Security.Principal.SecurityIdentifier SID
        {
            get
            {
                WindowsIdentity currentUser = System.Security.Principal.WindowsIdentity.GetCurrent();
                return currentUser.User;
            }
        }

        /// <summary>
        /// HKLM is used when it has autosave enabled and a directory. Otherwise HKCU is read and
        /// FromLocalMachine is false, even if HKCU has nothing either.
        /// </summary>
        private string GetAutosaveDirectory(out string error, out bool autosaveEnabled, out string saveFilename, out bool FromLocalMachine)
        {
            FromLocalMachine = true;
            RegistryKey LMregistry = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, GSystemInformation.Is64bitOS ? RegistryView.Registry64 : RegistryView.Registry32);
            string path = GetAutosaveDirectory(LMregistry, out error, out autosaveEnabled, out saveFilename); 
            if (string.IsNullOrEmpty(path) || autosaveEnabled == false)
            {
                RegistryKey CUregistry = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, GSystemInformation.Is64bitOS ? RegistryView.Registry64 : RegistryView.Registry32);
                path = GetAutosaveDirectory(CUregistry, out error, out autosaveEnabled, out saveFilename);
                FromLocalMachine = false;
            }

            return path;
        }

        private string GetPdfCreatorExePath(Microsoft.Win32.RegistryKey registryBranch, out string error, out bool autosaveEnabled, out string saveFilename)
        {
            error = "";
            saveFilename = "";
            try
            {
                string autoSaveKeyPathString = @"Software\PDFCreator\Program\";
                RegistryKey autoSaveKey = registryBranch.OpenSubKey(autoSaveKeyPathString);
                if (autoSaveKey != null)
                {
                    object result = autoSaveKey.GetValue(NewPdfCreator ? "Enabled" : "ApplicationPath");
                    if (result == null)
                    {
                        autosaveEnabled = false;
                        return string.Empty;
                    }

                    if (NewPdfCreator ? result.ToString().ToUpper() != "TRUE" : result.ToString() != "1")
                    {
                        autosaveEnabled = false;
                        return string.Empty;
                    }

                    if (!NewPdfCreator)
                    {
                        result = autoSaveKey.GetValue("UseAutosaveDirectory");
                        if (result == null)
                        {
                            autosaveEnabled = false;
                            return string.Empty;
                        }

                        if (result.ToString() != "1")
                        {
                            autosaveEnabled = false;
                            return string.Empty;
                        }
                    }

                    object autosaveFilename = autoSaveKey.GetValue("AutosaveFilename");
                    if (autosaveFilename != null)
                    {
                        saveFilename = autosaveFilename.ToString();
                    }

                    autosaveEnabled = true;
                    result = autoSaveKey.GetValue(NewPdfCreator ? "TargetDirectory" : "AutosaveDirectory");
                    if (result != null)
                    {
                        string path = result.ToString();
                        m_oLog.WriteLn("Autosave path: " + path, LogSeverity.Info);
                        try
                        {
                            string path_full = System.IO.Path.GetFullPath(path);
                            CleanAutosaveDirectory(path_full);
                            return path;
                        }
                        catch (Exception ex)
                        {
                            m_oLog.WriteLn("Failed to get full path." + ex.Message, LogSeverity.Info);
                            return string.Empty;
                        }
                    }
                }
                else
                    m_oLog.WriteLn("PDFCreator autosave directory key not found for {0}", registryBranch.Name);

                autosaveEnabled = false;
                return string.Empty;
            }
            catch (Exception ex)
            {
                error = ex.Message;

                m_oLog.WriteLn("Error searching for PDFCreator autosave directory", new object[] { true });
                autosaveEnabled = false;
                return "";
            }
        }

        /// <summary>
        /// The new PdfCreator needs Enabled equal to "true" in any case; the old one needs both
        /// UseAutosave and UseAutosaveDirectory equal to "1". Once these pass, autosaveEnabled is
        /// true even when no directory value exists and "" is returned.
        /// </summary>
        private string GetAutosaveDirectory(RegistryKey registryBranch, out string error, out bool autosaveEnabled, out string saveFilename)
        {
            error = "";
            saveFilename = "";
            try
            {
                string autoSaveKeyPathString = NewPdfCreator ? @"Software\pdfforge\PDFCreator\Settings\ConversionProfiles\0\AutoSave" : @"Software\PDFCreator\Program\";
                RegistryKey autoSaveKey = registryBranch.OpenSubKey(autoSaveKeyPathString);
                if (autoSaveKey != null)
                {
                    object result = autoSaveKey.GetValue(NewPdfCreator ? "Enabled" : "UseAutosave");
                    if (result == null)
                    {
                        autosaveEnabled = false;
                        return string.Empty;
                    }

                    if (NewPdfCreator ? result.ToString().ToUpper() != "TRUE" : result.ToString() != "1")
                    {
                        autosaveEnabled = false;
                        return string.Empty;
                    }

                    if (!NewPdfCreator)
                    {
                        result = autoSaveKey.GetValue("UseAutosaveDirectory");
                        if (result == null)
                        {
                            autosaveEnabled = false;
                            return string.Empty;
                        }

                        if (result.ToString() != "1")
                        {
                            autosaveEnabled = false;
                            return string.Empty;
                        }
                    }

                    object autosaveFilename = autoSaveKey.GetValue("AutosaveFilename");
                    if (autosaveFilename != null)
                    {
                        saveFilename = autosaveFilename.ToString();
                    }

                    autosaveEnabled = true;
                    result = autoSaveKey.GetValue(NewPdfCreator ? "TargetDirectory" : "AutosaveDirectory");
                    if (result != null)
                    {
                        string path = result.ToString();
                        m_oLog.WriteLn("Autosave path: " + path, LogSeverity.Info);
                        try
                        {
                            string path_full = System.IO.Path.GetFullPath(path);
                            // Reading the setting also clears files older than a day from that
                            // directory.
                            CleanAutosaveDirectory(path_full);
                            return path;
                        }
                        catch (Exception ex)
                        {
                            m_oLog.WriteLn("Failed to get full path." + ex.Message, LogSeverity.Info);
                            return string.Empty;
                        }
                    }
                }
                else
                    m_oLog.WriteLn("PDFCreator autosave directory key not found for {0}", registryBranch.Name);

                autosaveEnabled = false;
                return string.Empty;
            }
            catch (Exception ex)
            {
                error = ex.Message;

                m_oLog.WriteLn("Error searching for PDFCreator autosave directory", new object[] { true });
                autosaveEnabled = false;
                return "";
            }
        }
        /// <summary>
        /// Prints to the XPS writer and waits for the Filler602 process. It then fills the save
        /// dialog with a temp .oxps path and converts that file with Ghostscript to PDF/A-1b in
        /// destFile. The button timer is stopped before the dialog is handled.
        /// </summary>
        public bool zfo2pdf_NEW_2 (string sourceFilename, ref string destFile, out string errorText)
        {
            errorText = "";
            try
            {
                if (m_oTimerZfoClick == null)
                {
                    m_oTimerZfoClick = new Timer(PushZfoButton, null, 500, 50);
                }
                else
                {
                    m_oTimerZfoClick.Change(500, 50);
                }
                m_oLog.WriteLn("Trying to print via Microsoft XPS Document Writer", LogSeverity.Info);
                string oxpsPdfCreator = GSupportCommon.CreateTempFilePath(".oxps", null);
                GPrintCommon.PrintFile(sourceFilename, "Microsoft XPS Document Writer", m_oLog, 1, false);
                Thread.Sleep(500);
                //hledat okno s "Uložit jako", pak vyplnit cestu a stisknout tlacitko
                bool HasFormFiller;
                do
                {
                    HasFormFiller = Process.GetProcessesByName("Filler602").Length != 0;
                    if (!HasFormFiller)
                        WaitForPrinting("Form Filler did not start.");
                } while (!HasFormFiller);  
                Thread.Sleep(1000);
                m_oTimerZfoClick.Change(-1, -1);
                if(HandleSaveAsDialog(oxpsPdfCreator))
                {
                    if (GGhostScript.XpsToPdf(oxpsPdfCreator, null, destFile, PdfType.ePDF_A_1b, (int)(RemainingTimeout / 1000), m_oLog))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    m_oLog.WriteLn("Failed to handle save dialog", LogSeverity.Info);
                    return false;
                }
                
            }
            catch (Exception ex)
            {
                m_oLog.WriteLn("Failed to convert with XPS Document Writer and Ghostcript", new object[] { true });
                m_oLog.WriteLn(ex);
                m_oTimerZfoClick.Change(-1, -1);
                return false;
            }
        }

        /// <summary>
        /// Makes PdfCreator the default printer and forces autosave, named &lt;Title&gt;, into the
        /// configured directory or a new temp one. It then prints through the form filler and waits
        /// for the PDF. The autosave settings and the default printer are restored in finally
        /// blocks on every path.
        /// </summary>
        public bool zfo2pdf_NEW(string sourceFilename, ref string destFile, out string errorText)
        {
            m_oLog.WriteLn("--------------------------", LogSeverity.Info);
            m_oLog.WriteLn("GPdfCreatorPrinter.zfo2pdf_NEW", LogSeverity.Info);
            errorText = "";

            DateTime dtStart = DateTime.Now;

            string printerDefault = GPrintCommon.TryGetDefaultPrinter(m_oLog);

            try
            {
                if (printerDefault != PDFCreatorPrinterName)
                {
                    m_oLog.WriteLn("Setting default printer", LogSeverity.Info);
                    GPrintCommon.TrySetDefaultPrinter(PDFCreatorPrinterName);
                }

                m_oLog.WriteLn("Getting autosave directory", LogSeverity.Info);
                bool autoSaveEnabled, fromLocalMachine;
                string saveFilename, autoSaveErrorText;
                string path = GetAutosaveDirectory(out autoSaveErrorText, out autoSaveEnabled, out saveFilename, out fromLocalMachine);
                string previousPath = path;

                try
                {
                    if (string.IsNullOrEmpty(path))
                    {
                        m_oLog.WriteLn("Autosave directory not defined", LogSeverity.Info);
                        var tempDir = GTempFiles.CreateTempDirectory();
                        // With no directory configured, a fresh temp directory is used. Afterwards
                        // the previous empty path is written back.
                        path = SetAutosaveDirectory(tempDir, fromLocalMachine, true, "<Title>", out autoSaveErrorText);
                        m_oLog.WriteLn("Autosave directory created at: {0}", path);
                    }
                    else
                    {
                        m_oLog.WriteLn("Autosave directory defined at {0}", path);
                        path = SetAutosaveDirectory(path, fromLocalMachine, true, "<Title>", out autoSaveErrorText);
                    }
                    // Only the error of the last (HKCU) write reaches this check.
                    if (!string.IsNullOrEmpty(autoSaveErrorText))
                        throw new Exception(autoSaveErrorText);

                    GZfoToPdfConverter converter = new GZfoToPdfConverter(null);
                    string args = string.Format(@"/pt ""{0}"" {1}", sourceFilename, PDFCreatorPrinterName);
                    string formFiller = Path.Combine(converter.GetFormFillerInstallDir(ref errorText) + "Filler", "Filler602.exe");//retezec vraci s \ na konci
                    m_oLog.WriteLn("FormFiller path: " + formFiller, LogSeverity.Info);

                    if (m_oTimerZfoClick == null)
                    {
                        m_oTimerZfoClick = new Timer(PushZfoButton, null, 500, 50);
                    }
                    else
                    {
                        m_oTimerZfoClick.Change(500, 50);
                    }
                    int win32ErrorCode = 0;
                    PROCESS_INFORMATION processInfo = new PROCESS_INFORMATION();
                    // Launches in the user's session first. If that fails, the form filler is run
                    // directly, limited to Timeout seconds.
                    if (new GProcessImpersonation(m_oLog).Launch(string.Format(@"""{0}"" {1}", formFiller, args), true, ref win32ErrorCode, ref processInfo))
                    {
                        m_oLog.WriteLn("printed impersonated: " + formFiller, LogSeverity.Info);
                    }
                    else
                    {
                        string output;
                        int exitCode = RunCommand(@"""" + formFiller + @"""", args, Timeout, out output);
                        m_oLog.WriteLn("Result: {0}. Standard output: {1}", exitCode, output);                       
                    }
                    m_oTimerZfoClick.Change(-1, -1);

                    // The file is expected under the source name without its extension:
                    // C:\in\form.zfo gives <path>\form.pdf.
                    string pdfCreatorPdfFilename = Path.Combine(path, Path.GetFileNameWithoutExtension(sourceFilename) + ".pdf");
                    // The wait is capped at 8 s and never below 0. With Timeout 30 and 25 s
                    // already used, the wait is 5 s; with 40 s used, -10 becomes 0.
                    int remainingSeconds = Timeout - (int)(DateTime.Now.Subtract(dtStart)).TotalSeconds;
                    if (!GSupportCommon.CheckPdfCreated(pdfCreatorPdfFilename, Math.Max(remainingSeconds > 8 ? 8 : remainingSeconds, 0), DateTime.Now, m_oLog))
                    {
                        errorText = "PDF not created";
                        m_oLog.WriteLn("PDF not created at path {0} ", pdfCreatorPdfFilename);
                        return false;
                    }
                    Thread.Sleep(400);
                    FileInfo fi = new FileInfo(pdfCreatorPdfFilename);
                    m_oLog.WriteLn("File length check: " + fi.Length.ToString(), LogSeverity.Info);
                    destFile = pdfCreatorPdfFilename;
                    m_oLog.WriteLn(string.Format("converted file: {0} ", destFile), LogSeverity.Info);
                    return true;
                }
                finally
                {
                    m_oLog.WriteLn("Restoring previous PDFCreator settings", LogSeverity.Info);
                    m_oTimerZfoClick?.Change(-1, -1);
                    // Writes back the values read before the run, including autosaveEnabled and
                    // saveFilename.
                    path = SetAutosaveDirectory(previousPath, fromLocalMachine, autoSaveEnabled, saveFilename, out autoSaveErrorText);
                }
            }
            catch (Exception ex)
            {
                errorText = ex.Message;
                m_oLog.WriteLn(ex);

                return false;
            }
            finally
            {
                // Switched back only if it was changed above.
                if (printerDefault != PDFCreatorPrinterName)
                {
                    GPrintCommon.TrySetDefaultPrinter(printerDefault);
                }
            }
        }

        /// <summary>
        /// Waits timeoutSec seconds, then kills the process until it has exited. Output is returned
        /// only for a non-zero exit code, and any failure is wrapped in GException.
        /// </summary>
        private int RunCommand(String cmd, String cmdParams, int timeoutSec, out String output)
        {
            try
            {
                output = "";
                m_oLog.WriteLn("Running process with parameters: " + cmd + " " + cmdParams, LogSeverity.Info);
                int ExitCode = 0;
                using (System.Diagnostics.Process process = new System.Diagnostics.Process())
                {
                    process.StartInfo.FileName = cmd;
                    process.StartInfo.Arguments = cmdParams;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo.CreateNoWindow = true;
                    process.Start();
                    // Reading starts before the wait; otherwise a child that fills the stdout pipe
                    // would block and never exit.
                    var standardOutput = process.StandardOutput.ReadToEndAsync();

                    process.EnableRaisingEvents = true;
                    process.ErrorDataReceived += process_ErrorDataReceived;
                    process.Exited += process_Exited;
                    // With timeoutSec 0 there is no wait at all, and the process is killed at
                    // once.
                    process.WaitForExit(timeoutSec * 1000);
                    while (!process.HasExited)
                    {
                        try
                        {
                            m_oLog.WriteLn("process.Kill:", LogSeverity.Info);
                            process.Kill();
                            process.WaitForExit(1000);
                        }
                        catch { break; }
                    }
                    ExitCode = process.ExitCode;
                    if (ExitCode != 0)
                    {
                        m_oLog.WriteLn("StandardOutput.ReadToEnd:", LogSeverity.Info);
                        output = standardOutput.Result;
                        m_oLog.WriteLn("output: " + output, LogSeverity.Info);
                    }
                }
                return ExitCode;
            }
            catch (Exception ex)
            {
                throw new GException(29500006, 29550023, ex, ex.Message);
            }
        }
    }
}
