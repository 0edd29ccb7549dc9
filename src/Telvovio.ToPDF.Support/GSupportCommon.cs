/*
 * File helpers for the conversion steps: waiting until an output PDF is complete, deleting without
 * throwing, and making GUID-named paths, empty files and folders in the temp folder.
 */
using System;
using System.IO;
using System.Threading;
using Telvovio.DocConv.Common;

namespace Telvovio.ToPDF.Support
{
    public static class GSupportCommon
    {
        /// <summary>
        /// waits until the file exists and can be opened for reading; false once timeoutSec have passed since since
        /// </summary>
        public static bool CheckPdfCreated(string path, int timeoutSec, DateTime since, GDocConvLog log)
        {
            while (true)
            {
                try
                {
                    // FileShare.None opens only when no other handle is open, so a PDF still being
                    // written counts as not yet created.
                    using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        return true;
                    }
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                // The deadline counts from since, not from the call: with since 25 s ago and
                // timeoutSec 30, about 5 s remain.
                if (DateTime.Now.Subtract(since).TotalSeconds > timeoutSec)
                {
                    log?.WriteLn("PDF {0} not created in {1} s", path, timeoutSec);
                    return false;
                }
                // Polls every 100 ms.
                Thread.Sleep(100);
            }
        }

        public static bool TryDeleteFile(string path, GDocConvLog log)
        {
            try
            {
                // A file that doesn't exist still gives true, as File.Delete doesn't throw for it;
                // a missing folder does throw and gives false.
                File.Delete(path);
                return true;
            }
            catch (Exception ex)
            {
                log?.WriteLn("File " + path + " not deleted: " + ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// a new unused path in the temp folder
        /// </summary>
        public static string CreateTempFilePath(string extension, GDocConvLog log)
        {
            // The 32 hex digits of Guid format N make the name unique. extension needs its own
            // dot, as in ".pdf", and no file is created.
            return Path.Combine(GTempFiles.GetTempDirectory(), Guid.NewGuid().ToString("N") + extension);
        }
    }

    public static class GTempFiles
    {
        public static string GetTempDirectory()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// creates an empty file in dir and returns its path
        /// </summary>
        public static string CreateTempFile(string dir, string extension)
        {
            string path = Path.Combine(dir, Guid.NewGuid().ToString("N") + extension);
            // Dispose closes the handle that File.Create opens, so others can open the empty file
            // at once.
            File.Create(path).Dispose();
            return path;
        }

        public static string CreateTempDirectory()
        {
            return Directory.CreateDirectory(Path.Combine(GetTempDirectory(), Guid.NewGuid().ToString("N"))).FullName;
        }
    }
}
