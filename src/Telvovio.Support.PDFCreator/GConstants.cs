/*
 * Holds the fixed values for the PDF creator: the file extensions it recognises, both as one
 * pipe-separated list and as separate named constants, plus one Win32 window message code.
 */
namespace Telvovio.Support.PDFCreator
{
    internal struct SUPPORTED_TYPE
    {
        /// <summary>
        /// Each entry is lowercase with its leading dot, and the 39 entries match the 39 constants
        /// below one for one, so adding a type means updating both. A plain substring search on
        /// this string would also match fragments such as ".do", so exact matching needs a split on
        /// '|' first.
        /// </summary>
        public const string m_csSUPPORTED_TYPES = ".docx|.doc|.rtf|.xls|.xlsx|.docm|.dotm|.dot|.dotx|.jpg|.jpe|.jpeg|.tif|.tiff|.bmp|.png|.gif|.txt|.html|.htm|.pdf|.eml|.fo|.zfo|.isdoc|.isds|.isdocx|.ods|.odt|.odp|.otp|.ots|.odg|.otg|.xml|.pps|.ppt|.pptx|.msg";
        public const string DOC = ".doc";
        public const string DOCX = ".docx";
        public const string RTF = ".rtf";
        public const string XLS = ".xls";
        public const string XLSX = ".xlsx";
        public const string DOCM = ".docm";
        public const string DOTM = ".dotm";
        public const string DOT = ".dot";
        public const string DOTX = ".dotx";
        public const string JPG = ".jpg";
        public const string JPEG = ".jpeg";
        public const string JPE = ".jpe";
        public const string TIF = ".tif";
        public const string TIFF = ".tiff";
        public const string BMP = ".bmp";
        public const string PNG = ".png";
        public const string GIF = ".gif";
        public const string TXT = ".txt";
        public const string HTML = ".html";
        public const string XML = ".xml";
        public const string HTM = ".htm";
        public const string PDF = ".pdf";
        public const string EML = ".eml";
        public const string FO = ".fo";
        public const string ZFO = ".zfo";
        public const string ISDOC = ".isdoc";
        public const string ISDS = ".isds";
        public const string ISDOCX = ".isdocx";
        public const string ODS = ".ods";
        public const string OTS = ".ots";
        public const string ODT = ".odt";
        public const string ODP = ".odp";
        public const string OTP = ".otp";
        public const string ODG = ".odg";
        public const string OTG = ".otg";
        public const string PPS = ".pps";
        public const string PPT = ".ppt";
        public const string PPTX = ".pptx";
        public const string MSG = ".msg";
    }

    internal struct PDFCreatorConstant
    {
        /// <summary>
        /// Win32 message 0x0010, which asks a window to close when sent or posted to its handle.
        /// </summary>
        public const int WM_CLOSE = 0x0010;
    }
}
