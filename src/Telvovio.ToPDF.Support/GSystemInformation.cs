using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Telvovio.DocConv.Common;

namespace Telvovio.ToPDF.Support
{
    public enum OfficeProduct
    {
        MSWord,
    }

    /// <summary>
    /// what is installed, from the programs' registrations in the registry
    /// </summary>
    public class GSystemInformation
    {
        private GDocConvLog m_oLog;

        public GSystemInformation(GDocConvLog log)
        {
            m_oLog = log;
        }

        /// <summary>
        /// The 64-bit OS check decides whether OpenSoftwareKey looks in Wow6432Node first.
        /// </summary>
        public static bool Is64bitOS => Environment.Is64BitOperatingSystem;

        /// <summary>
        /// the key SOFTWARE\[Wow6432Node\]subPath of the local machine, null when it's missing
        /// </summary>
        internal static RegistryKey OpenSoftwareKey(string subPath)
        {
            // The 32-bit view under Wow6432Node is preferred, and the native key is used only when
            // that one is missing. The caller must dispose the returned key.
            return (Is64bitOS ? Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\" + subPath) : null)
                ?? Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + subPath);
        }

        /// <summary>
        /// the value name of key's subkey subPath, null when either is missing
        /// </summary>
        private static object GetSubKeyValue(RegistryKey key, string subPath, string name)
        {
            using (RegistryKey subKey = key.OpenSubKey(subPath))
            {
                return subKey?.GetValue(name);
            }
        }

        /// <summary>
        /// a version key's number (0 for a name that is none), so that 11.0 comes after 9.0
        /// </summary>
        private static double VersionNumber(string name)
        {
            // Invariant culture makes "16.0" parse the same under a comma-decimal locale. Sorting
            // by number puts 16.0 before 9.0 where string order would not. Non-numeric names
            // become 0 and sort last.
            return double.TryParse(name, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number) ? number : 0;
        }

        /// <summary>
        /// the newest version of the product that is registered under SOFTWARE\Microsoft\Office\version\product\InstallRoot
        /// </summary>
        public bool IsOfficeProductInstalled(OfficeProduct product, out string version)
        {
            // Only MSWord is mapped to another name. Any other member would use its enum name as
            // the key.
            string application = product == OfficeProduct.MSWord ? "Word" : product.ToString();
            using (RegistryKey office = OpenSoftwareKey(@"Microsoft\Office"))
            {
                // A version counts only if product\InstallRoot has a Path value: with Word under
                // both 14.0 and 16.0, the result is "16.0". The result is "" when the Office key
                // is missing.
                version = office?.GetSubKeyNames()
                    .Where(name => GetSubKeyValue(office, name + @"\" + application + @"\InstallRoot", "Path") != null)
                    .OrderByDescending(VersionNumber)
                    .FirstOrDefault() ?? "";
            }
            m_oLog?.WriteLn("{0} version: '{1}'", application, version);
            return version != "";
        }

        /// <summary>
        /// Foxit Reader's folder, from SOFTWARE\Foxit Software\Foxit Reader's InstallPath
        /// </summary>
        public bool IsFoxitReaderInstalled(out string installDir)
        {
            using (RegistryKey foxit = OpenSoftwareKey(@"Foxit Software\Foxit Reader"))
            {
                // Trailing backslashes are trimmed. A missing key or value gives "".
                installDir = (foxit?.GetValue("InstallPath") as string ?? "").TrimEnd('\\');
            }
            return installDir != "";
        }

        /// <summary>
        /// the newest Adobe Reader registered under SOFTWARE\Adobe\Acrobat Reader\version\InstallPath: its major version and AcroRd32.exe
        /// </summary>
        public bool IsAcrobatReaderInstalled(out string majorVersion, out string readerExePath)
        {
            majorVersion = "";
            readerExePath = "";
            using (RegistryKey reader = OpenSoftwareKey(@"Adobe\Acrobat Reader"))
            {
                // Checked newest first. The first version whose InstallPath default value is
                // non-empty wins, and its major version is the text before the first dot, e.g.
                // "11.0" gives "11".
                foreach (string version in reader?.GetSubKeyNames().OrderByDescending(VersionNumber) ?? Enumerable.Empty<string>())
                {
                    string installPath = GetSubKeyValue(reader, version + @"\InstallPath", "") as string;
                    if (!string.IsNullOrEmpty(installPath))
                    {
                        majorVersion = version.Split('.')[0];
                        readerExePath = Path.Combine(installPath, "AcroRd32.exe");
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
