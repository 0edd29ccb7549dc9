using Telvovio.DocConv.Common;
using Telvovio.General;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using unoidl.com.sun.star.beans;
using unoidl.com.sun.star.bridge;
using unoidl.com.sun.star.connection;
using unoidl.com.sun.star.frame;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.uno;
using Telvovio.ToPDF.Support;
using Exception = System.Exception;

namespace Telvovio.Support.PDFCreator
{
    /// <summary>
    /// Converts files to PDF by driving a headless OpenOffice or LibreOffice process over UNO
    /// through a named pipe.
    /// </summary>
    public sealed class GOpenOffice : IGExternalConverter
    {
        #region Struct
        /// <summary>
        /// Hides the namespace-level SUPPORTED_TYPE within this class. The trailing '|' produces an
        /// empty entry, which IsSupportedType drops with RemoveEmptyEntries. Keep this list in step
        /// with the case labels in all2PDF.
        /// </summary>
        private struct SUPPORTED_TYPE
        {
            public const string m_csSUPPORTED_TYPES = ".docx|.doc|.rtf|.txt|.xls|.xlsx|.odt|.sxw|.sdw|.vor|.out|.ods|.ots|.sxc|.stc|.xlt|.odp|.otp|.sxi|.sti|.ppt|.pptx|.pps|.odg|.sxd|.std|.sda|.jpg|.jpe|.jpeg|.tif|.tiff|.bmp|.png|.gif|.txt|.html|.htm|.docm|.dotm|.dot|.dotx|";
        }
        #endregion

        #region Attributes
        private const string m_csOpenOffice = "OpenOffice";

        private GDocConvLog m_oLog;
        private int m_nTimeout;
        private string m_sError = "";
        private string[] OORetryContain = new string[] { "failed: 0xc10", "Binary URP bridge" };
        private bool m_bResult;
        /// <summary>
        /// Static, so the AppDomain handlers are hooked once per process rather than once per
        /// instance. The handlers stay bound to the instance that registered them, so they log
        /// through that instance's m_oLog.
        /// </summary>
        private static bool StaticInitializationHandled = false;
        private Process m_StartedProcess;
        private string m_sOutFile;
        private string m_sInputFile;
        #endregion

        #region Constructor
        public GOpenOffice()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// This engine takes no parameters, so every call is accepted and ignored.
        /// </summary>
        public void SetParam(int type, string value)
        {
        }

        /// <summary>
        /// Accepts an OpenOffice install of a supported version and otherwise falls back to
        /// LibreOffice. Any exception becomes false, with its message in ErrText.
        /// </summary>
        public bool Initialise(out string ErrText, GDocConvLog debug)
        {
            m_oLog = debug;
            m_oLog.Prefix = m_csOpenOffice;
            bool supported = true;
            ErrText = string.Empty;

            if (!StaticInitializationHandled)
            {
                // ProcessExit kills the soffice process this instance started. AssemblyResolve
                // looks for missing assemblies in the directory read from the registry.
                AppDomain.CurrentDomain.ProcessExit += StaticDispose;
                AppDomain.CurrentDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                StaticInitializationHandled = true;
            }

            try
            {
                m_oLog.WriteLn("-------------------------------------------------------------------------------------------");
                m_oLog.WriteLn("Telvovio.Support.PDFCreator.dll, class: GOpenOffice, method: IGExternalConverter.Initialise");

                string version = "";
                if (GSupportOpenOffice.IsInstalledOO(out version))
                {
                    m_oLog.WriteLn("OpenOffice version: {0}", version);

                    if (!GSupportOpenOffice.IsSupportedVerOO(version))
                    {
                        ErrText = GResources.GetResourceText(29550002, version, GSupportOpenOffice.GetSupportedVersion());
                        m_oLog.WriteLn(ErrText, true);
                        supported = false;
                    }
                    else
                    {
                        supported = supported && true;
                    }
                }
                else
                {
                    ErrText = GResources.GetResourceText(29550001);
                    m_oLog.WriteLn(ErrText);
                    supported = false;
                }

                if (!supported)
                {
                    m_oLog.WriteLn("checking LibreOffice");
                    // Reset so that the OpenOffice version is not reported as the LibreOffice one.
                    version = "";
                    if (GSupportOpenOffice.IsInstalledLibreOffice(out version))
                    {
                        m_oLog.WriteLn("LibreOffice version: " + version);
                        if (GSupportOpenOffice.IsSupportedVerLibre(version))
                        {
                            // ErrText still holds the OpenOffice message even though the result is
                            // now true, so callers must test the return value, not ErrText.
                            supported = true;
                        }
                        else
                        {
                            ErrText = GResources.GetResourceText(29550021, version) + " - " + GSupportOpenOffice.GetSupportedVersion();
                            m_oLog.WriteLn(ErrText, true);
                            supported = false;
                        }
                    }
                    else
                    {
                        ErrText = GResources.GetResourceText(29550022);
                        m_oLog.WriteLn(ErrText, true);
                        supported = false;
                    }
                }


                return supported;
            }
            catch (Exception e)
            {
                ErrText = e.Message;
                m_oLog.WriteLn(ErrText, true);
                return false;
            }
        }


        private void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            m_oLog.WriteLn("assembly loaded: " + args.LoadedAssembly.GetName().FullName);
        }

        /// <summary>
        /// Runs only after normal probing has failed. It matches a DLL in the registry-given
        /// directory by file name without extension against the requested simple name; version and
        /// culture are not compared. Returning null lets the runtime report the original load
        /// failure.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                m_oLog.WriteLn("trying to resolve assembly: " + args.Name);
                string sGINdir = GExternalInterfaceSupport.GetDirGINfromRegistry();

                FileInfo[] ffiles = new FileInfo[0];
                if (Directory.Exists(sGINdir))
                {
                    DirectoryInfo di = new DirectoryInfo(sGINdir);
                    ffiles = di.GetFiles("*.dll");
                }
                else
                {
                    m_oLog.WriteLn("GIN dir doesn't exist");
                    return null;
                }


                string l_Name = new AssemblyName(args.Name).Name;


                FileInfo ffile = ffiles.FirstOrDefault(fi => Path.GetFileNameWithoutExtension(fi.Name) == l_Name);
                if (ffile != null)
                {
                    m_oLog.WriteLn("Loading assembly: " + ffile.FullName);
                    Assembly fass = null;
                    try
                    {
                        GIOSupport.FileToBytes(ffile.FullName);

                        fass = Assembly.LoadFile(ffile.FullName);
                    }
                    catch (Exception e)
                    {

                        m_oLog.WriteLn("Loading assembly failed! " + e.Message);
                    }

                    return fass;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                // An exception must not escape a resolve handler, so every failure ends as null.
                return null;
            }
        }


        public bool IsSupportedType(string extens)
        {
            // The comparison ignores case, so ".DOCX" matches. The argument must include the
            // leading dot, which is how Path.GetExtension returns it.
            return SUPPORTED_TYPE.m_csSUPPORTED_TYPES.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Contains(extens, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// This overload is not supported by this engine. It only logs and returns null data.
        /// </summary>
        public void ToPdf(byte[] sourcedata, string sourcefilename, out byte[] destdata)
        {
            m_oLog.WriteLn("this method is not supported", true);
            destdata = null;
        }

        public void ToPdf(string sourcefile, string destinfile)
        {
            m_oLog.WriteLn("this method is not supported", true);
        }

        /// <summary>
        /// A positive Timeout runs Convert through CallWithTimeout in milliseconds (30 becomes
        /// 30000); zero or less runs it on the calling thread. Results pass through m_bResult,
        /// m_sOutFile and m_sError, so one instance must not run two conversions at once.
        /// </summary>
        public bool ToPdf(string sourcefile, ref string destinfile, out string errortext)
        {
            m_sInputFile = sourcefile;
            m_sOutFile = destinfile;

            errortext = "";
            try
            {
                if (Timeout > 0)
                {
                    GProcessCommon.CallWithTimeout(Convert, Timeout * 1000, m_oLog);
                }
                else
                    Convert();

                destinfile = m_sOutFile;
                return m_bResult;
            }
            catch (Exception e)
            {
                // Appends rather than replaces, so any text already in m_sError stays in front of
                // the exception message.
                m_sError += e.Message;
                m_oLog.WriteLn("Conversion failed: " + e.Message);
                return false;
            }
            finally
            {
                // Set in finally so that errortext mirrors m_sError on success and failure alike.
                errortext = m_sError;
            }
        }

        private void Convert()
        {
            m_bResult = all2PDF(m_sInputFile, ref m_sOutFile, out m_sError);
        }

        /// <summary>
        /// Nothing is released here. In this class the started soffice process is killed from
        /// StaticDispose at process exit.
        /// </summary>
        public void Done(bool killProcesses)
        {
        }


        /// <summary>
        /// Reuses a still-running process that this instance started. Otherwise it starts
        /// soffice.exe headless, listening on the pipe that CreateComponentLoader resolves, so the
        /// pipe name must match in both places.
        /// </summary>
        private bool StartOpenOffice(out string errortext)
        {
            errortext = string.Empty;
            if (m_StartedProcess != null && !m_StartedProcess.HasExited)
            {
                return true;
            }

            GProcessOO.Init(m_oLog);

            try
            {
                string sArgs1 = " -nodefault -nologo -nofirststartwizard -headless";
                string sArgs2 = " -accept=pipe,name=mojepipe;urp;StarOffice.ServiceManager";
                var psi = new ProcessStartInfo("soffice.exe", sArgs1 + sArgs2);
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                m_StartedProcess = Process.Start(psi);

                m_oLog.WriteLn("OpenOffice process is running.");
                return true;
            }
            catch (Exception e)
            {
                m_oLog.WriteLn("method: StartOpenOffice, Exception: " + e.Message);
                return true;
            }

        }

        /// <summary>
        /// Tries the OpenOffice, OpenOffice.org and LibreOffice UNO keys in that order. Returns the
        /// default value of the first key found, or null if none exists.
        /// </summary>
        private string GetOpenOfficeInstallPath()
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\OpenOffice\\UNO\\InstallPath", false);
            if (rk == null)
            {
                rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\OpenOffice.org\\UNO\\InstallPath", false);
            }
            if (rk == null)
            {
                rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\LibreOffice\\UNO\\InstallPath", false);
            }
            m_oLog.WriteLn(string.Format("InstallPath registry key {0}found", rk == null ? "NOT " : ""));
            if (rk == null)
                return null;
            else
                return (string)rk.GetValue("");
        }

        /// <summary>
        /// Returns null when no install path is found, or when no context is reached after 20
        /// tries. Each NoConnectException is followed by a 100 ms wait (about 2 s in all); any
        /// other exception propagates.
        /// </summary>
        private XComponentLoader CreateComponentLoader()
        {
            XComponentContext ctx = null;

            string path = GetOpenOfficeInstallPath();
            m_oLog.WriteLn("InstallPath: {0}", path);
            if (path == null)
                return null;

            // Must be set before defaultBootstrap_InitialComponentContext so the UNO runtime finds
            // fundamental.ini under the install path. The variable applies to the whole process.
            Environment.SetEnvironmentVariable("URE_BOOTSTRAP", "vnd.sun.star.pathname:" + path + "/fundamental.ini");
            m_oLog.WriteLn("Environment variable was set.");

            m_oLog.WriteLn("defaultBootstrap_InitialComponentContext");
            XComponentContext localContext = uno.util.Bootstrap.defaultBootstrap_InitialComponentContext();

            m_oLog.WriteLn("xLocalContext.getServiceManager");
            XMultiComponentFactory localServiceManager = localContext.getServiceManager();

            m_oLog.WriteLn("xLocalServiceManager.createInstanceWithContext");
            XUnoUrlResolver urlResolver = (XUnoUrlResolver)localServiceManager.createInstanceWithContext("com.sun.star.bridge.UnoUrlResolver", localContext);

            int retries;
            for (retries = 0; retries < 20; retries++)
            {
                try
                {
                    m_oLog.WriteLn("xUrlResolver.resolve");
                    // The pipe name must equal the one in the -accept argument of StartOpenOffice.
                    ctx = (XComponentContext)urlResolver.resolve(
                        "uno:pipe,name=mojepipe;urp;StarOffice.ComponentContext");
                    if (ctx != null)
                        break;
                }
                catch (NoConnectException)
                {
                    Thread.Sleep(100);
                }
            }
            m_oLog.WriteLn(string.Format("- xContext was {0} created", ctx == null ? "NOT" : ""));
            if (ctx == null)
                return null;

            m_oLog.WriteLn("xContext.getServiceManager");
            XMultiServiceFactory xMsf = (XMultiServiceFactory)ctx.getServiceManager();
            m_oLog.WriteLn("xMsf.createInstance");
            object desktop = xMsf.createInstance("com.sun.star.frame.Desktop");

            m_oLog.WriteLn(string.Format("- desktop: {0} ", desktop != null ? "NOT NULL" : "NULL"));

            return (XComponentLoader)desktop;
        }

        /// <summary>
        /// A multi-page TIFF becomes an HTML file with one BMP per page and a page break before
        /// every page after the first, so the office loads all pages. Single-page input is returned
        /// as is and creates no files.
        /// </summary>
        private void PrepareTif(string sourceFilePath, out string newSourceFilePath, out List<string> additionalFiles)
        {
            additionalFiles = new List<string>();
            newSourceFilePath = "";

            var sourceTif = System.Drawing.Image.FromFile(sourceFilePath);
            int pagesCount = sourceTif.GetFrameCount(FrameDimension.Page);
            if (pagesCount == 1)
            {
                sourceTif.Dispose();
                newSourceFilePath = sourceFilePath;
                return;
            }

            var html = new StringBuilder();

            html.AppendLine("<HTML>");

            for (int i = 0; i < pagesCount; i++)
            {
                sourceTif.SelectActiveFrame(FrameDimension.Page, i);

                var page = new System.Drawing.Bitmap(sourceTif);
                // Both the bitmaps and the HTML file use GTempFiles.GetTempDirectory(), because
                // the IMG tags refer to the bitmaps by bare file name.
                var fileName = GTempFiles.CreateTempFile(GTempFiles.GetTempDirectory(), ".bmp");
                page.Save(fileName);
                additionalFiles.Add(fileName);

                html.AppendFormat("<P {0}>", i > 0 ? "style=\"page-break-before: always\"" : "");
                // Each side is clamped on its own, to 700 wide and 1050 high. For example, a 2480
                // x 3508 page is written as 700 x 1050 and a 600 x 3000 page as 600 x 1050.
                html.AppendFormat("<IMG src=\"{0}\" width=\"{1}\" height=\"{2}\"  >", Path.GetFileName(fileName),
                    page.Width > 700 ? 700 : page.Width, page.Height > 1050 ? 1050 : page.Height);
                html.AppendLine("</P>");
                page.Dispose();
            }
            sourceTif.Dispose();
            html.AppendLine("</HTML>");
            var newFile = GTempFiles.CreateTempFile(GTempFiles.GetTempDirectory(), ".html");
            File.WriteAllText(newFile, html.ToString(), Encoding.Unicode);

            newSourceFilePath = newFile;
        }

        /// <summary>
        /// Kills, by id, the soffice process this instance started. An exception, such as one from
        /// a process that has already exited, is swallowed.
        /// </summary>
        private void CloseApp()
        {
            GDocConvLog logMonitor = new GDocConvLog();
            try
            {
                if (m_StartedProcess != null && !m_StartedProcess.HasExited)
                {
                    GProcessCommon.TryToKillProcessById(m_StartedProcess.Id, logMonitor, "soffice.bin");
                }
            }
            catch
            {
                // already exited
            }
        }

        private void StaticDispose(object sender, EventArgs e)
        {
            CloseApp();
        }

        /// <summary>
        /// Tries UNO bootstrap up to 5 times, 1 s apart after UNO exceptions, then falls back to
        /// CreateComponentLoader; any other exception goes to the fallback directly. The PDF always
        /// goes to a new temp path returned through destinationFile, whatever value was passed in.
        /// </summary>
        bool file2pdf(string sourcefilename, ref string destinationFile, out string errortext)
        {
            m_oLog.WriteLn("- -----------------------------");
            m_oLog.WriteLn("- GConverter2PDFWithOO.file2pdf");
            errortext = string.Empty;
            try
            {
                XComponentLoader loader = null;
                try
                {
                    if (!StartOpenOffice(out errortext))
                    {
                        return false;
                    }

                    int retries = 5;
                    for (int currentTry = 0; currentTry < retries; currentTry++)
                    {
                        try
                        {
                            m_oLog.WriteLn("- bootstrap creation");
                            XComponentContext xContext = uno.util.Bootstrap.bootstrap();
                            m_oLog.WriteLn("- bootstrap succeeded");
                            XMultiServiceFactory xRemoteFactory = (XMultiServiceFactory)xContext.getServiceManager();
                            m_oLog.WriteLn("- xRemoteFactory created.");
                            loader = (XComponentLoader)xRemoteFactory.createInstance("com.sun.star.frame.Desktop");
                            break;
                        }
                        catch (unoidl.com.sun.star.uno.Exception e)
                        {
                            m_oLog.WriteLn(e, "- bootstrap failed");
                            Thread.Sleep(1000);
                        }
                    }

                    if (loader == null)
                    {
                        m_oLog.WriteLn("- loader is null, CreateComponentLoader.");
                        loader = CreateComponentLoader();
                    }
                }
                catch (Exception e)
                {
                    m_oLog.WriteLn(e);
                    m_oLog.WriteLn("- CreateComponentLoader.");

                    loader = CreateComponentLoader();
                }

                if (loader != null)
                {
                    m_oLog.WriteLn("- XComponentLoader created.");
                }
                else
                {
                    throw new Exception("XComponentLoader NOT created");
                }

                // Compared without the dot and in lower case.
                var extension = Path.GetExtension(sourcefilename).TrimStart('.').ToLower();
                var tempFile = "";
                var additionalFiles = new List<string>();

                if (extension == "tiff" || extension == "tif")
                {
                    PrepareTif(sourcefilename, out tempFile, out additionalFiles);
                }

                // "_blank" opens the document in a new frame.
                XComponent aDocumentComponent = initDocument(loader,
                                                        PathConverter(string.IsNullOrEmpty(tempFile) ? sourcefilename : tempFile), "_blank");
                m_oLog.WriteLn("- file loaded.");
                if (aDocumentComponent == null)
                {
                    throw new Exception("The document was not loaded.");
                }

                destinationFile = GSupportCommon.CreateTempFilePath(".pdf", m_oLog);
                saveDocument(aDocumentComponent, PathConverter(destinationFile));

                m_oLog.WriteLn("- conversion completed.");

                aDocumentComponent.dispose();
                aDocumentComponent = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                m_oLog.WriteLn("- application OO is closed.");

                // tempFile is empty unless PrepareTif ran, and equals the source for a single-page
                // TIFF. Only a generated HTML file and its page bitmaps are deleted, and this
                // cleanup runs only after a successful save.
                if (tempFile != sourcefilename && File.Exists(tempFile))
                {
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch
                    {
                        // do nothing
                    }

                    foreach (var f in additionalFiles)
                    {
                        try
                        {
                            File.Delete(f);
                        }
                        catch
                        {
                            // do nothing
                        }
                    }
                }
                return true;

            }
            catch (Exception e)
            {
                m_oLog.WriteLn("- Conversion failed - " + e.Message, true);
                errortext = e.Message;
                return false;
            }
        }

        XComponent initDocument(XComponentLoader aLoader, string file, string target)
        {
            // Hidden=true loads the document without showing a window.
            PropertyValue[] propertyValues = new PropertyValue[1];

            propertyValues[0] = new PropertyValue();
            propertyValues[0].Name = "Hidden";
            propertyValues[0].Value.setValue(typeof(System.Boolean), true);
            return aLoader.loadComponentFromURL(file, target, 0, propertyValues);
        }

        private string PathConverter(string fil)
        {
            try
            {
                m_oLog.WriteLn("- temporary file: " + fil);
                fil = fil.Replace(@"\", "/");
                return "file:///" + fil;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        void saveDocument(XComponent xComponent, string fileName)
        {
            try
            {
                m_oLog.WriteLn("new propertyValue");

                PropertyValue[] propSet = new PropertyValue[2];

                propSet[0] = new PropertyValue();
                propSet[0].Name = "FilterName";
                propSet[0].Value = new uno.Any("writer_pdf_Export");

                var p = new PropertyValue[1];
                p[0] = new PropertyValue();
                p[0].Name = "SelectPdfVersion";
                p[0].Value = new uno.Any(1);

                propSet[1] = new PropertyValue();
                propSet[1].Name = "FilterData";
                // FilterData is passed as an Any typed as PropertyValue[], which is why the array
                // type is given explicitly.
                propSet[1].Value = new uno.Any(p.GetType(), p);

                m_oLog.WriteLn(string.Format("storeToURL. filename: {0}", fileName));
                ((XStorable)xComponent).storeToURL(fileName, propSet); ;
            }
            catch (Exception e)
            {
                m_oLog.WriteLn("Saving document as PDF failed:" + e.Message + e.StackTrace, true);
                throw new Exception("Saving document as PDF failed:" + e.Message, e);
            }
        }

        /// <summary>
        /// Dispatches on the extension, ignoring case. An unlisted type returns false, with a
        /// resource text naming the extension.
        /// </summary>
        public bool all2PDF(string sourcefile, ref string destinationfile, out string errorText)
        {
            m_oLog.WriteLn("------------------------------");
            m_oLog.WriteLn("- Converter2PDFWithOO.all2pdf");
            errorText = string.Empty;
            try
            {
                string extension = Path.GetExtension(sourcefile);
                m_oLog.WriteLn("- file type: " + extension);
                switch (extension.ToLower())
                {
                    case ".docx":
                    case ".doc":
                    case ".rtf":
                    case ".txt":
                    case ".xls":
                    case ".xlsx":
                    case ".odt":
                    case ".sxw":
                    case ".sdw":
                    case ".vor":
                    case ".out":
                    case ".ods":
                    case ".ots":
                    case ".sxc":
                    case ".stc":
                    case ".xlt":
                    case ".odp":
                    case ".otp":
                    case ".sxi":
                    case ".sti":
                    case ".ppt":
                    case ".pptx":
                    case ".pps":
                    case ".odg":
                    case ".otg":
                    case ".sxd":
                    case ".std":
                    case ".sda":
                    case ".jpg":
                    case ".jpe":
                    case ".jpeg":
                    case ".tif":
                    case ".tiff":
                    case ".bmp":
                    case ".png":
                    case ".gif":
                    case ".html":
                    case ".htm":
                    case ".docm":
                    case ".dotm":
                    case ".dot":
                    case ".dotx":
                        m_oLog.WriteLn(AssemblyDirectory);
                        return file2pdf(sourcefile, ref destinationfile, out errorText);

                    default:
                        errorText = GResources.GetResourceText(29550004, extension.ToLower());
                        return false;
                }
            }
            catch (Exception e)
            {
                errorText = e.Message;
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Directory of this assembly, taken from CodeBase and unescaped so that %-encoded
        /// characters such as spaces come back as a plain path.
        /// </summary>
        private string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        #region Properties
        /// <summary>
        /// In seconds. Zero or less means ToPdf runs without a limit.
        /// </summary>
        public int Timeout
        {
            get { return m_nTimeout; }
            set { m_nTimeout = value; }
        }
        #endregion
    }
}
