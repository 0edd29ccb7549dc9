using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Telvovio.DocConv.Common;
using Telvovio.ToPDF.Support;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telvovio.Support.PDFCreator.Tests
{
    /// <summary>
    /// the tests' own registry (MONO_REGISTRY_PATH and HOME from test.runsettings), their files and the tools they check with
    /// </summary>
    internal static class GTestEnvironment
    {
        /// <summary>
        /// empties the tests' registry and forgets GPdfCreatorPrinter's cached install check
        /// </summary>
        private static void ResetRegistry()
        {
            // Without the variable, deleting the store would hit the machine's own registry.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")))
            {
                throw new InvalidOperationException("MONO_REGISTRY_PATH is not set: the tests run with tests/test.runsettings, not on the machine's registry");
            }
            // Mono's emulated registry keeps the keys it has opened, deleted ones too: it forgets them with their files
            foreach (string cache in new[] { "key_to_handler", "dir_to_handler" })
            {
                ((Hashtable)typeof(Registry).Assembly.GetType("Microsoft.Win32.KeyHandler").GetField(cache, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            }
            // HOME/.mono/registry is removed too, since Mono's emulated registry stores user keys
            // there.
            foreach (string store in new[] { Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), Environment.GetEnvironmentVariable("HOME") + "/.mono/registry" })
            {
                if (Directory.Exists(store))
                {
                    Directory.Delete(store, true);
                }
            }
            // Null means unchecked, so the next Initialise reads the registry again instead of
            // using an earlier test's answer.
            typeof(GPdfCreatorPrinter).GetField("m_IsInstalled", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// the converter initialised as the host does, on an emptied registry that holds only the value given (nothing for a null key)
        /// </summary>
        internal static IGExternalConverter Initialised(IGExternalConverter converter, string key, string name, string value, out bool initialised, out string errorText)
        {
            ResetRegistry();
            if (key != null)
            {
                // Install checks read LocalMachine, so the value is placed there.
                using (RegistryKey created = Registry.LocalMachine.CreateSubKey(key))
                {
                    created.SetValue(name, value);
                }
            }
            initialised = converter.Initialise(out errorText, new GDocConvLog());
            return converter;
        }

        internal static string PdfToText(string pdf)
        {
            // "-" sends the text to standard output.
            var info = new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(info))
            {
                return process.StandardOutput.ReadToEnd();
            }
        }

        /// <summary>
        /// a copy of sleep running under the name given
        /// </summary>
        internal static Process StartFakeProcess(string name)
        {
            // A fresh directory per call lets the file carry the exact process name.
            string program = Path.Combine(GTempFiles.CreateTempDirectory(), name);
            File.Copy("/bin/sleep", program);
            // 30 seconds keeps the process alive beyond the test that kills it.
            Process process = Process.Start(program, "30");
            // The pause gives the process time to appear before it is counted.
            Thread.Sleep(200);
            return process;
        }
    }
}
