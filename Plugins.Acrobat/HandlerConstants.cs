namespace Plugins.Acrobat
{
    /// <summary>
    /// Names of the process, COM ProgID and members used for late binding; they must match what
    /// Acrobat exposes exactly.
    /// </summary>
    internal static class HandlerConstants
    {
        // Acrobat constants
        public static string AcrobatProcessName { get { return "acrobat"; } }
        public static string AcrobatProgId { get { return "AcroExch.App"; } }
        public static string AcrobatGetAvDocMethod { get { return "GetActiveDoc"; } }
        public static string AcrobatGetPddocMethod { get { return "GetPDDoc"; } }
        public static string AcrobatCoOpenMethod { get { return "Open"; } }
        public static string AcrobatGetTitleMethod { get { return "nameTitle"; } }

        // PDF constants
        public static string Colon { get { return ":"; } }
        /// <summary>
        /// Prefix that marks a path as convertible to a drive path in the retriever.
        /// </summary>
        public static string ProtocolFile { get { return "//"; } }
        public static string PdfDocumentType { get { return "PdfDocument"; } }
    }
}
