// Replacement for the CLI-UNO bridge (cli_uretypes, cli_oootypes, cli_cppuhelper), which no package registry
// serves and whose LibreOffice build is Windows-only. It holds the types GOpenOffice uses and hands the work on
// to the LibreOffice on PATH: a stored document is converted by 'soffice --headless --convert-to', each
// conversion with a LibreOffice profile of its own.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using unoidl.com.sun.star.beans;
using unoidl.com.sun.star.bridge;
using unoidl.com.sun.star.frame;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.uno;

namespace uno
{
    public struct Any
    {
        public Type Type { get; private set; }
        public object Value { get; private set; }

        public Any(object value) : this(value?.GetType(), value)
        {
        }

        public Any(Type type, object value)
        {
            Type = type;
            Value = value;
        }

        public void setValue(Type type, object value)
        {
            Type = type;
            Value = value;
        }
    }
}

namespace uno.util
{
    public static class Bootstrap
    {
        /// <summary>
        /// the office that a UNO context reaches: LibreOffice's soffice on PATH
        /// </summary>
        public static XComponentContext bootstrap()
        {
            // Starts and connects to no office, unlike UNO's bootstrap, which launches soffice and
            // connects to it.
            return new GUnoOffice();
        }

        public static XComponentContext defaultBootstrap_InitialComponentContext()
        {
            return bootstrap();
        }
    }

    internal class GUnoOffice : XComponentContext, XMultiComponentFactory, XMultiServiceFactory, XUnoUrlResolver, XComponentLoader
    {
        public XMultiComponentFactory getServiceManager()
        {
            return this;
        }

        public object createInstanceWithContext(string serviceName, XComponentContext context)
        {
            return createInstance(serviceName);
        }

        public object createInstance(string serviceName)
        {
            if (serviceName == "com.sun.star.frame.Desktop" || serviceName == "com.sun.star.bridge.UnoUrlResolver")
            {
                return this;
            }
            throw new unoidl.com.sun.star.uno.Exception("unknown service " + serviceName);
        }

        public object resolve(string url)
        {
            // Ignores url and always succeeds, unlike the UNO resolver, which connects there and
            // throws NoConnectException when no office listens.
            return this;
        }

        public XComponent loadComponentFromURL(string url, string target, int searchFlags, PropertyValue[] arguments)
        {
            string path = Uri.UnescapeDataString(url.Substring("file://".Length));
            if (!File.Exists(path))
            {
                throw new unoidl.com.sun.star.uno.Exception("Unsupported URL <" + url + ">: the file does not exist");
            }
            return new GUnoDocument(Path.GetFullPath(path));
        }
    }

    internal class GUnoDocument : XComponent, XStorable
    {
        private const string m_csOffice = "soffice";
        private readonly string m_sPath;

        internal GUnoDocument(string path)
        {
            m_sPath = path;
        }

        /// <summary>
        /// Does nothing, unlike UNO's dispose, which closes the loaded document.
        /// </summary>
        public void dispose()
        {
        }

        /// <summary>
        /// converts the document with soffice --convert-to ext:FilterName:FilterData (as LibreOffice's JSON filter options)
        /// </summary>
        public void storeToURL(string url, PropertyValue[] arguments)
        {
            // Each call runs a new soffice process on the stored file, unlike UNO, which stores
            // the document already loaded in the office.
            string target = Uri.UnescapeDataString(url.Substring("file://".Length));
            string filter = (string)arguments.First(p => p.Name == "FilterName").Value.Value;
            var filterData = arguments.FirstOrDefault(p => p.Name == "FilterData")?.Value.Value as PropertyValue[] ?? new PropertyValue[0];
            string options = string.Join(",", filterData.Select(p => string.Format("\\\"{0}\\\":{{\\\"type\\\":\\\"{1}\\\",\\\"value\\\":\\\"{2}\\\"}}",
                p.Name, p.Value.Value is int ? "long" : p.Value.Value is bool ? "boolean" : "string", p.Value.Value is bool ? p.Value.Value.ToString().ToLower() : p.Value.Value)));
            // writer_pdf_Export exports a Writer text document, so an HTML page is loaded as one, not as a Writer/Web page
            string importFilter = filter.StartsWith("writer_pdf") && new[] { ".htm", ".html" }.Contains(Path.GetExtension(m_sPath).ToLower()) ? "--infilter=\"HTML (StarWriter)\" " : "";
            string work = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string output = Path.Combine(work, Path.GetFileNameWithoutExtension(m_sPath) + ".pdf");
            try
            {
                var info = new ProcessStartInfo(m_csOffice, string.Format("--headless --norestore \"-env:UserInstallation={0}\" {1}--convert-to \"{2}:{3}:{{{4}}}\" --outdir \"{5}\" \"{6}\"",
                    new Uri(Path.Combine(work, "profile")).AbsoluteUri, importFilter, Path.GetExtension(target).TrimStart('.'), filter, options, work, m_sPath));
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                info.RedirectStandardError = true;
                using (var process = Process.Start(info))
                {
                    string messages = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0 || !File.Exists(output))
                    {
                        throw new unoidl.com.sun.star.uno.Exception("soffice did not store " + m_sPath + " to " + target + ": " + messages);
                    }
                }
                File.Copy(output, target, true);
            }
            catch (Win32Exception e)
            {
                throw new unoidl.com.sun.star.uno.Exception("soffice can't be started: " + e.Message);
            }
            finally
            {
                try
                {
                    Directory.Delete(work, true);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
