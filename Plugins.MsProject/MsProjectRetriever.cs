/*
 * Recognises the WINPROJ process case-insensitively and, for it, reads the active project's full
 * path from the running MSProject.Application COM object, reporting that path as the document name
 * and its file name as the group; the COM reference is released after every lookup, whether it
 * succeeds or throws.
 */
using Finkit.ManicTime.Common.Win32.COM;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using System;
using System.Collections.Generic;
using System.IO;

namespace Plugins.MsProject;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.ByProcess)]
public class MsProjectRetriever : DocumentRetreiverBase
{
    protected override bool CheckForProcess(ApplicationInfo application)
        => string.Equals(application.ProcessName, "WINPROJ", StringComparison.OrdinalIgnoreCase);

    protected override DocumentInfo? GetDocumentInfo(ApplicationInfo application)
        => GetActiveProject();

    private const uint RpcServerCallRetryLater = 0x8001010A;

    private DocumentInfo? GetActiveProject()
    {
        DocumentInfo? document = null;

        object? application = null;
        try
        {
            // There is no catch here, so any exception from getting the COM object or reading its
            // members reaches the caller, while the finally block still releases the reference.
            application = Finkit.ManicTime.Common.Win32.COM.MarshalEx.GetActiveObject("MSProject.Application");
            dynamic msproject = application.AsDynamic();

            dynamic activeProject = msproject.ActiveProject;

            string path = ReflectionDynamicWrapperExtension.AsDynamic(activeProject).FullName;
            // A null or empty path yields null rather than a document with a blank name.
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            document = new DocumentInfo
            {
                DocumentGroupName = Path.GetFileName(path),
                DocumentName = path
            };

            document.DocumentType = "northwind:production";
        }
        finally
        {
            if (application != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(application);
            }
        }

        return document;
    }

    private readonly Dictionary<string, DocumentInfo> documents = new();
}
