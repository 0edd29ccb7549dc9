/*
 * Maps numeric message ids to English texts and formats them with string.Format. GException builds
 * its message from such an id and keeps a separate error code in HResult, and GIOSupport reads a
 * whole file into memory.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Telvovio.General
{
    /// <summary>
    /// texts of the plug-in's messages, by their ids
    /// </summary>
    public static class GResources
    {
        #region members

        /// <summary>
        /// Ids are not consecutive, and a text's placeholders must be matched by the arguments
        /// passed to GetResourceText; for example, 29550002 needs two.
        /// </summary>
        private static readonly Dictionary<int, string> m_oTexts = new Dictionary<int, string>
        {
            { 29550001, "OpenOffice is not installed." },
            { 29550002, "OpenOffice version {0} is not supported. Supported versions: {1}" },
            { 29550004, "The file type {0} is not supported." },
            { 29550005, "Microsoft Word is not installed." },
            { 29550006, "Microsoft Word did not create a new document." },
            { 29550007, "The print dialog was not found: the HTML document was not printed." },
            { 29550008, "Microsoft Word did not open the document." },
            { 29550011, "Adobe Reader is not installed." },
            { 29550012, "PDFCreator is not installed." },
            { 29550013, "The input file {0} does not exist." },
            { 29550014, "The PDFCreator object (clsPDFCreator) could not be created." },
            { 29550015, "The PDFCreator object (clsPDFCreator) was not created." },
            { 29550017, "The PDFCreator error object (clsPDFCreatorError) was not created." },
            { 29550018, "PDFCreator did not start: error {0}: {1}" },
            { 29550019, "The PDFCreator printer was not stopped: " },
            { 29550020, "The PDF reader's print process failed: {0}" },
            { 29550021, "LibreOffice version {0} is not supported." },
            { 29550022, "LibreOffice is not installed." },
            { 29550023, "The process failed: {0}" },
            { 29550024, "Foxit Reader is not installed." },
        };

        #endregion

        #region GetResourceText
        /// <summary>
        /// the message for id, formatted with args
        /// </summary>
        public static string GetResourceText(int id, params object[] args)
        {
            string text;
            // An unknown id does not throw: 29550099 gives "Message 29550099", and any arguments
            // then change nothing, as that text has no placeholders.
            if (!m_oTexts.TryGetValue(id, out text))
            {
                text = "Message " + id;
            }

            // With no arguments the text is returned as stored, keeping a placeholder such as {0};
            // with fewer arguments than placeholders, string.Format throws FormatException.
            return args.Length == 0 ? text : string.Format(text, args);
        }
        #endregion
    }

    public class GException : Exception
    {
        public GException(string message) : base(message)
        {
        }

        /// <summary>
        /// an exception whose message is the text textId, formatted with args
        /// </summary>
        public GException(int errorCode, int textId, Exception inner = null, params object[] args) : base(GResources.GetResourceText(textId, args), inner)
        {
            // The error code and the text id are independent: errorCode becomes HResult, and
            // textId only picks the message.
            HResult = errorCode;
        }
    }

    public static class GIOSupport
    {
        public static byte[] FileToBytes(string path)
        {
            // The whole file is read at once, and a missing file makes File.ReadAllBytes throw.
            return File.ReadAllBytes(path);
        }
    }
}
