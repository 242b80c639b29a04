using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using Microsoft.Extensions.DependencyInjection;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoCAD
{
    /// <summary>
    /// Global caching lets looked-up documents be reused across tracking requests rather than per
    /// window.
    /// </summary>
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.GlobalCached)]
    public class AutoCADRetriever: DocumentRetreiverBase
    {
        const uint UnknownName = 2147549450u;
        readonly Dictionary<string, DocumentInfo> documents = new Dictionary<string, DocumentInfo>();

        protected override bool CheckForProcess(ApplicationInfo application)
        {
            // Matches only the process named "acad", ignoring case; other processes never reach
            // the COM lookup.
            return string.Equals(application.ProcessName, "acad", StringComparison.CurrentCultureIgnoreCase);
        }

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            return GetOpenedDocument();
        }

        /// <summary>
        /// Returns null when the active drawing has no full path, so nothing is recorded for it.
        /// </summary>
        private DocumentInfo GetOpenedDocument()
        {
            DocumentInfo documentInfo = null;

            object application = null;
            try
            {

                application = MarshalEx.GetActiveObject("AutoCAD.Application");
                var document = (object)application.GetPropertyValue("ActiveDocument");
                var fullDocumentName = document.GetPropertyValue("FullName");
                if (!string.IsNullOrEmpty(fullDocumentName))
                {
                    documentInfo = new DocumentInfo();
                    // Folder of the drawing, used to group records by directory.
                    documentInfo.DocumentGroupName = Path.GetDirectoryName(fullDocumentName);
                    documentInfo.DocumentName = fullDocumentName;
                    documentInfo.DocumentType = "File";
                }
            }
            finally
            {
                // Only the application object is released; it stays null if the lookup throws
                // first.
                if (application != null)
                    Marshal.ReleaseComObject(application);
            }
            return documentInfo;
        }
    }
}
