using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoDeskInventor;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.LastActive)]
public class InventorRetriever : DocumentRetreiverBase
{
    private const uint ServerCallRetryLater = 0x8001010A;
    private readonly Dictionary<string, DocumentInfo> _dict = new();

    /// <inheritdoc />
    protected override bool CheckForProcess(ApplicationInfo application)
    {
        // Matches the process name exactly, ignoring case; any other process is not queried.
        return string.Equals(application.ProcessName, "Inventor", StringComparison.OrdinalIgnoreCase);
    }

    /// <inheritdoc />
    protected override DocumentInfo? GetDocumentInfo(ApplicationInfo application)
    {
        return GetOpenedDocument();
    }

    private DocumentInfo? GetOpenedDocument()
    {
        DocumentInfo? info = null;
        dynamic? inventor = null;
        try
        {
            inventor = MarshalEx.GetActiveObject("Inventor.Application");

            var activeDocument = ReflectionDynamicWrapperExtension.GetReflectProperty(inventor).ActiveDocument;
            var fullDocumentName = ReflectionDynamicWrapperExtension.GetReflectProperty(activeDocument).FullDocumentName;

            // A null or empty path yields no document, so nothing is recorded rather than an entry
            // with a blank name.
            if (string.IsNullOrEmpty(fullDocumentName))
                return null;

            // For a path like C:\Parts\Bracket.ipt, the group is "Bracket" and the name is the
            // full path.
            info = new DocumentInfo
            {
                DocumentGroupName = Path.GetFileNameWithoutExtension(fullDocumentName),
                DocumentName = fullDocumentName,
                DocumentType = "draft"
            };
        }
        finally
        {
            // Releases the COM reference even when a property read throws, so the Inventor
            // reference is not kept alive by this process.
            if (inventor != null)
                Marshal.ReleaseComObject(inventor);
        }

        return info;
    }
}
