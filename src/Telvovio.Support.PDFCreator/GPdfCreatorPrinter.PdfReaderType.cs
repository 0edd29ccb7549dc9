/*
 * Nests inside the converter plugin class an enum of two reader kinds, numbered from 1.
 */
using System.Windows.Forms;
using Telvovio.DocConv.Common;
using Telvovio.General;
using Telvovio.ToPDF.Support;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;

namespace Telvovio.Support.PDFCreator
{
    public partial class GPdfCreatorPrinter : GConversionPlugin, IGExternalConverter
    {
        public enum PdfReaderType
        {
            /// <summary>
            /// Starting at 1 means 0, the default value, matches no member; the next member is 2.
            /// </summary>
            FoxitReader = 1,
            AdobeReader,
        }
    }
}
