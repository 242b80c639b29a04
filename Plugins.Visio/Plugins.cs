using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Shared;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.DependencyInjection;
using IServiceCollection = Microsoft.Extensions.DependencyInjection.IServiceCollection;

namespace Plugins.Visio;


public class VisioPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IDocumentRetreiver,VisioRetriever>();
    }


}



/// <summary>
/// Caching is disabled, so each check asks the running editor again.
/// </summary>
[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Disabled)]
public class VisioRetriever : DocumentRetreiverBase
{
    private const uint RpcServerCallRetryLater = 0x8001010A;

    protected override bool CheckForProcess(ApplicationInfo application)
    {
        // Matches the process name case-insensitively.
        return String.Equals(application.ProcessName,"visio",StringComparison.OrdinalIgnoreCase);
    }
    
    private readonly Dictionary<string, DocumentInfo> _cachedDocuments = new ();

    protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
    {
        return GetDocumentInfoFromCom();
    }

   

    private DocumentInfo GetDocumentInfoFromCom()
    {
        DocumentInfo documentInfo = null;
        
        dynamic visioApplication = null;
        
        try
        {
            visioApplication = MarshalEx.GetActiveObject("Visio.Application");
            var activeDocument = ReflectionDynamicWrapperExtension.AsDynamic(visioApplication).ActiveDocument;
            var fullName = ReflectionDynamicWrapperExtension.AsDynamic(activeDocument).FullName;
            // An empty or missing path means no saved file to report, so no DocumentInfo is
            // returned rather than one with blank names.
            if(string.IsNullOrEmpty(fullName)) return null; //early exit
            
            documentInfo = new DocumentInfo();
            
            // The group is the file name alone, e.g. "C:\Plans\Floor.vsdx" gives "Floor", so time
            // groups per file while DocumentName keeps the full path.
            documentInfo.DocumentGroupName = Path.GetFileNameWithoutExtension(fullName);
            documentInfo.DocumentName = fullName;
            documentInfo.DocumentType = "File";
        }
        finally
        {
            if (visioApplication != null)
                Marshal.ReleaseComObject(visioApplication);
        }
        
        return documentInfo;
    }
}
