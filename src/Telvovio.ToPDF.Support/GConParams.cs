/*
 * Enums for the key of a SetParam value and the engines a converter can choose.
 */
namespace Telvovio.ToPDF.Support.Schedule
{
    public static class GConParams
    {
        public enum ParametersEnum
        {
            ConvertEngine,
        }
    }

    public static class GConvertor
    {
        public enum ConverEngineTypeEnum
        {
            PdfCreator,
            PdfCreatorByFoxit,
        }
    }
}
