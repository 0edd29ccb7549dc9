using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using Telvovio.ToPDF.Support;

namespace Telvovio.Support.PDFCreator
{
    public class GSupportOpenOffice
    {
        /// <summary>
        /// Versions must match exactly, so "3.2.1" does not match "3.2".
        /// </summary>
        static private string[] m_oSupportVerOO = { "3.1", "3.1.1", "3.2", "3.2.1", "3.3", "4.0.1" };
        static private string[] m_oSupportVerLibre = { "6.1", "6.2", "6.3", "6.4", "7.0", "7.1", "7.2", "7.3", "7.4", "7.5", "7.6", "24.2", "24.8", "25.2" };

        static public bool IsSupportedVerOO(string ver)
        {
            foreach (string ver1 in m_oSupportVerOO)
            {
                if (ver == ver1) return true;
            }

            return false;
        }

        static public bool IsSupportedVerLibre(string ver)
        {
            foreach (string ver1 in m_oSupportVerLibre)
            {
                if (ver == ver1) return true;
            }

            return false;
        }

        private static string GetLibreOfficeProgramDirPath(RegistryKey regKey, string libreVersion)
        {
            try
            {
                var regVerKey = regKey.OpenSubKey(libreVersion);
                // Uses the directory of the "Path" value. A missing key or value gives an empty
                // string.
                return Path.GetDirectoryName(regVerKey.GetValue("Path").ToString());
            }
            catch
            {
                return String.Empty;
            }
        }

        private static void SetLibreEnviromentVariables(string programDir)
        {
            Environment.SetEnvironmentVariable("UNO_PATH", programDir, EnvironmentVariableTarget.Process);
            string pathValue = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process);
            // Changes apply to the current process only. The directory is appended only when ";" +
            // dir is not yet in PATH. A dir standing first in PATH has no leading ";" and is
            // appended again.
            if (!pathValue.Contains(";" + programDir))
            {
                pathValue = Environment.GetEnvironmentVariable("PATH") + ";" + programDir;
                Environment.SetEnvironmentVariable("PATH", pathValue, EnvironmentVariableTarget.Process);
            }
        }

        /// <summary>
        /// Detect whether the current system had installed Libre Office.
        /// </summary>
        /// <returns>True means the Libre Office installed successfully, otherwise false.</returns>        
        public static bool IsInstalledLibreOffice(out string version)
        {
            version = "";

            try
            {
                //Check for the Libre Office SDK installed.
                var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, GSystemInformation.Is64bitOS ? RegistryView.Registry64 : RegistryView.Registry32);

                //For the registry settings of the LibreOffice
                var libreOfficeKey = localKey.OpenSubKey(GSystemInformation.Is64bitOS ? @"SOFTWARE\Wow6432Node\LibreOffice\LibreOffice\" : @"SOFTWARE\LibreOffice\LibreOffice\");
                // On 64-bit, the Wow6432Node path is tried first in the 64-bit view, then the
                // native path.
                if (libreOfficeKey == null)
                {
                    libreOfficeKey = localKey.OpenSubKey(@"SOFTWARE\LibreOffice\LibreOffice\");
                }

                if (libreOfficeKey != null)
                {
                    // The first subkey name is taken as the version. With no subkeys the indexer
                    // throws, and the catch returns false.
                    version = libreOfficeKey.GetSubKeyNames()[0];
                }
                else//Check for the current user.
                {
                    var currentUserKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, GSystemInformation.Is64bitOS ? RegistryView.Registry64 : RegistryView.Registry32);

                    //For the registry settings of the LIbre Office
                    libreOfficeKey = currentUserKey.OpenSubKey(GSystemInformation.Is64bitOS ? @"SOFTWARE\Wow6432Node\LibreOffice\LibreOffice\" : @"SOFTWARE\LibreOffice\LibreOffice\");

                    if (libreOfficeKey == null)
                    {
                        libreOfficeKey = currentUserKey.OpenSubKey(@"SOFTWARE\LibreOffice\LibreOffice\");
                    }

                    if (libreOfficeKey != null)
                    {
                        version = libreOfficeKey.GetSubKeyNames()[0];
                    }
                }

                // The UNO_PATH and PATH variables are set only for versions starting with "5".
                if (libreOfficeKey != null && version.StartsWith("5"))
                {
                    SetLibreEnviromentVariables(GetLibreOfficeProgramDirPath(libreOfficeKey, version));
                }

                return libreOfficeKey != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Detect whether the current system had installed Open Office.
        /// </summary>
        /// <returns>True means the OpenOffice installed successfully, otherwise false.</returns>
        public static bool IsInstalledOO(out string version)
        {
            version = "";
            RegistryKey keyHklm = null;
            // Unlike the LibreOffice check, this uses the process's default registry view. Order:
            // HKLM then HKCU under OpenOffice.org, then the same under OpenOffice. A key with no
            // subkeys still returns true, with version "".
            keyHklm = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(GSystemInformation.Is64bitOS ? @"SOFTWARE\Wow6432Node\OpenOffice.org\OpenOffice.org\" : @"SOFTWARE\OpenOffice.org\OpenOffice.org\");
            if (keyHklm != null)
                version = keyHklm.GetSubKeyNames().FirstOrDefault() ?? "";
            else
            {
                keyHklm = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GSystemInformation.Is64bitOS ? @"SOFTWARE\Wow6432Node\OpenOffice.org\OpenOffice.org\" : @"SOFTWARE\OpenOffice.org\OpenOffice.org\");
                if (keyHklm != null)
                    version = keyHklm.GetSubKeyNames().FirstOrDefault() ?? "";
                else
                {
                    keyHklm = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(GSystemInformation.Is64bitOS ? @"SOFTWARE\Wow6432Node\OpenOffice\OpenOffice\" : @"SOFTWARE\OpenOffice\OpenOffice\");
                    if (keyHklm != null)
                        version = keyHklm.GetSubKeyNames().FirstOrDefault() ?? "";
                    else
                    {
                        keyHklm = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GSystemInformation.Is64bitOS ? @"SOFTWARE\Wow6432Node\OpenOffice\OpenOffice\" : @"SOFTWARE\OpenOffice\OpenOffice\");
                        if (keyHklm != null)
                            version = keyHklm.GetSubKeyNames().FirstOrDefault() ?? "";
                    }
                }
            }

            return keyHklm != null;
        }

        public static string GetSupportedVersion()
        {
            // Lists only the OpenOffice versions, not the LibreOffice ones.
            return string.Join(", ", m_oSupportVerOO);
        }        
    }
}
