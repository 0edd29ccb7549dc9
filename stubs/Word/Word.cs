// Stand-in for Microsoft.Office.Interop.Word, Word's interop assembly, which no package registry serves.
// It holds only what GPdfCreatorPrinter's doc2pdf, Image2pdf and ClearWordObjects call. Word is a Windows
// program reached through COM, which Mono can't activate: creating ApplicationClass fails here as it does
// on a machine without Word, with COM's "class not registered".
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public enum WdPrintOutRange
    {
        wdPrintAllDocument = 0,
    }

    public enum WdPrintOutItem
    {
        wdPrintDocumentContent = 0,
    }

    public enum WdPrintOutPages
    {
        wdPrintAllPages = 0,
    }

    public interface _Document
    {
        void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    public interface Document : _Document
    {
        InlineShapes InlineShapes { get; }
        Shapes Shapes { get; }
    }

    public interface InlineShapes
    {
        object AddPicture(string FileName, ref object LinkToFile, ref object SaveWithDocument, ref object Range);
    }

    public interface Shapes
    {
        object AddPicture(string FileName, ref object LinkToFile, ref object SaveWithDocument, ref object Left, ref object Top, ref object Width, ref object Height, ref object Anchor);
    }

    public interface Documents : IEnumerable
    {
        Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible);
        Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles, ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument, ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible);
    }

    public interface Window
    {
        string Caption { get; }
    }

    public class ApplicationClass
    {
        public ApplicationClass()
        {
            throw new COMException("Microsoft Word (Word.Application) is not registered: class not registered", unchecked((int)0x80040154));
        }

        /// <summary>
        /// Documents and ActiveWindow are never set, so they read null, unlike Word's.
        /// </summary>
        public Documents Documents { get; }
        public Window ActiveWindow { get; }
        public string ActivePrinter { get; set; }

        /// <summary>
        /// Does nothing, unlike Word's PrintOut, which prints the document to ActivePrinter.
        /// </summary>
        public void PrintOut(ref object Background, ref object Append, ref object Range, ref object OutputFileName, ref object From, ref object To, ref object Item, ref object Copies, ref object Pages, ref object PageType, ref object PrintToFile, ref object Collate, ref object FileName, ref object ActivePrinterMacGX, ref object ManualDuplexPrint, ref object PrintZoomColumn, ref object PrintZoomRow, ref object PrintZoomPaperWidth, ref object PrintZoomPaperHeight)
        {
        }

        /// <summary>
        /// Does nothing, unlike Word's Quit, which closes Word.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
        }
    }
}
