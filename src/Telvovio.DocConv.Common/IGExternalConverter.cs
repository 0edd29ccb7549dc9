/*
 * Declares what the host calls on a converter, from Initialise through the PDF conversions to
 * Done, and a base class that stores the values the host sends through SetParam.
 */
using System.Collections.Generic;
using Telvovio.ToPDF.Support.Schedule;

namespace Telvovio.DocConv.Common
{
    /// <summary>
    /// a converter that the ToPDF host creates and drives
    /// </summary>
    public interface IGExternalConverter
    {
        bool Initialise(out string ErrText, GDocConvLog debug);
        bool IsSupportedType(string extens);
        void ToPdf(byte[] sourcedata, string sourcefilename, out byte[] destdata);
        void ToPdf(string sourcefile, string destinfile);
        bool ToPdf(string sourcefile, ref string destinfile, out string errortext);
        void Done(bool killProcesses);
        void SetParam(int type, string value);
        int Timeout { get; set; }
    }

    public abstract class GConversionPlugin
    {
        /// <summary>
        /// parameters that the host sets through SetParam
        /// </summary>
        protected Dictionary<GConParams.ParametersEnum, string> m_AdditionalParams = new Dictionary<GConParams.ParametersEnum, string>();

        public void SetParam(int type, string value)
        {
            // The int is cast as it stands, so 0 keys ConvertEngine; a second call with the same
            // type replaces the earlier value.
            m_AdditionalParams[(GConParams.ParametersEnum)type] = value;
        }
    }
}
