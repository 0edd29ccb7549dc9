namespace Telvovio.ToPDF.Support
{
    public static class GExternalInterfaceSupport
    {
        /// <summary>
        /// the ToPDF host's assembly folder, from the value DirGIN of its key SOFTWARE\[Wow6432Node\]Telvovio\2PDFInterface; "" when missing
        /// </summary>
        public static string GetDirGINfromRegistry()
        {
            using (var key = GSystemInformation.OpenSoftwareKey(@"Telvovio\2PDFInterface"))
            {
                return key?.GetValue("DirGIN") as string ?? "";
            }
        }
    }
}
