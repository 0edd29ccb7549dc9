using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Telvovio.Support.PDFCreator
{
    /// <summary>
    /// Wraps a PDFCreator job queue and a PDFCreator object, both created through COM late binding.
    /// Init runs once per instance, and later calls reuse the same two objects.
    /// </summary>
    public class PdfCreator2 : IDisposable
    {
        public static string PdfCreator2Clsid = "69189C58-70C4-4DF2-B94D-5D786E9AD513";
        public static string PdfCreator2QueueClsid = "66A9CAB1-404A-4918-8DE2-29C26B9B271E";

        private dynamic m_oQueue = null;
        private dynamic m_PdfCreatorObj = null;
        bool m_bInitialized = false;

        /// <summary>
        /// Init PdfCreator
        /// </summary>
        public void Init()
        {
            if (!m_bInitialized)
            {
                Type type = Type.GetTypeFromProgID("PDFCreator.JobQueue");
                m_oQueue = Activator.CreateInstance(type);
                m_PdfCreatorObj = Activator.CreateInstance(Type.GetTypeFromCLSID(new System.Guid(PdfCreator2Clsid)));

                // Any exception from Initialize is swallowed, so the instance is marked
                // initialized whether or not the queue accepted it.
                try { m_oQueue.Initialize(); } catch { }
                m_bInitialized = true;
            }
        }

        /// <summary>
        /// Release queue
        /// </summary>
        public void Dispose()
        {
            // The queue gets ReleaseCom before its reference is dropped. The PDFCreator object is
            // only dereferenced.
            Release();
            m_oQueue = null;
            m_PdfCreatorObj = null;
        }

        /// <summary>
        /// Release queue
        /// </summary>
        public void Release()
        {
            if (m_oQueue != null)
            {
                try { m_oQueue.ReleaseCom(); } catch { }
            }
        }

        public bool HasJobInQueue()
        {
            if (!m_bInitialized)
                Init();

            // The return value of WaitForJob is not used; NextJob alone decides. If NextJob
            // throws, the queue counts as empty.
            m_oQueue.WaitForJob(20);
            try
            {
                if (m_oQueue.NextJob == null)
                    return false;
            }
            catch (Exception) { return false; }

            return true;
        }


        /// <summary>
        /// This method never throws: it returns false and err holds the message. destFile is passed
        /// by ref but is not reassigned here.
        /// </summary>
        public bool PrintToPdf(FileInfo inputFile, ref string destFile, out string err)
        {
            err = "";
            bool success = false;

            try
            {
                if (!m_bInitialized)
                    Init();
                m_PdfCreatorObj.PrintFileSwitchingPrinters(inputFile.FullName, true);

                m_oQueue.WaitForJob(20);

                try
                {
                    if (m_oQueue.NextJob == null)
                        throw new Exception("No job in PdfCreator queue.");
                }
                catch (Exception ex)
                {
                    throw new Exception("No job in PdfCreator queue. " + ex.Message);
                }

                var currJob = m_oQueue.NextJob;

                // select profile
                currJob.SetProfileByGuid("PdfaGuid");

                // The output format falls back from PdfA1B to PdfA to Pdf. outFormat records the
                // one that was accepted, because it also names the extension searched for below.
                string outFormat = "PdfA1B";
                // pdfa
                try { currJob.SetProfileSetting("OutputFormat", outFormat); }
                catch
                {
                    try { currJob.SetProfileSetting("OutputFormat", "PdfA"); outFormat = "PdfA"; }
                    catch
                    {
                        try { currJob.SetProfileSetting("OutputFormat", "Pdf"); outFormat = "Pdf"; }
                        catch (Exception ex)
                        {
                            throw new Exception("Failed to set output format: " + ex.Message, ex);
                        }
                    }
                }

                // odmitnout priradit jakoukoliv defaultni akci main konverzi
                currJob.SetProfileSetting("OpenViewer", "false");
                currJob.SetProfileSetting("OpenWithPdfArchitect", "false");
                currJob.SetProfileSetting("ShowProgress", "false");

                currJob.ConvertTo(destFile);

                // the exact output file name can be changed - let's solve it!!
                if (!File.Exists(destFile))
                {
                    // Possibly rename:
                    string tempFile = Path.Combine(Path.GetDirectoryName(destFile), Path.GetFileNameWithoutExtension(destFile) + "." + outFormat);
                    // ConvertTo may write destFile's base name with the format as its extension,
                    // e.g. out.pdf arrives as out.PdfA1B. That file is copied to destFile and then
                    // deleted. File.Copy does not overwrite, but destFile is known not to exist at
                    // this point.
                    if (File.Exists(tempFile))
                    {
                        File.Copy(tempFile, destFile);
                        File.Delete(tempFile);
                    }
                    else
                    {
                        throw new Exception("Temp file not created.");
                    }
                }


                success = true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
            }

            return success;
        }

    }


}
