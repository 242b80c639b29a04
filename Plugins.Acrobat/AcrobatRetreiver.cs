using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Plugins.Acrobat;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.PerPath)]
public class AcrobatRetreiver : DocumentRetreiverBase
{
    protected override bool CheckForProcess(ApplicationInfo application)
    {
        return string.Equals(application.ProcessName, HandlerConstants.AcrobatProcessName, StringComparison.InvariantCultureIgnoreCase);
    }

    string _cachedCaption;
    DocumentInfo _cachedDocumentInfo;

    protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
    {
        // The cache is keyed only on the window title, so a different file open under the same
        // title returns the stored result. A null result is cached too, so a failed lookup is not
        // retried until the title changes.
        if (_cachedCaption == application.WindowTitle)
        {
            return _cachedDocumentInfo;
        }
        _cachedDocumentInfo = RetreiveCurrentDocumentInfo();
        _cachedCaption = application.WindowTitle;
        return _cachedDocumentInfo;
    }

    DocumentInfo RetreiveCurrentDocumentInfo()
    {
        object activeAcroAVDoc = null;
        object pdfDoc = null;
        object avDoc = null;
        object objAcroApp = null;
        try
        {
            // Get the exe instance of PDF reader
            var acrobatType = Type.GetTypeFromProgID(HandlerConstants.AcrobatProgId);
            objAcroApp = Activator.CreateInstance(acrobatType);


            // Get the PDF name from AcroAVDoc
            avDoc = ExecuteMethod(objAcroApp, HandlerConstants.AcrobatGetAvDocMethod, BindingFlags.InvokeMethod);

            // A null result means Acrobat has no document open, so the chain of calls below would
            // have no object to start from.
            if (avDoc == null)
            {
                ApplicationLog.WriteInfo("No Active Document", Array.Empty<object>());
                return null;
            }

            pdfDoc = ExecuteMethod(avDoc, HandlerConstants.AcrobatGetPddocMethod, BindingFlags.InvokeMethod);
            activeAcroAVDoc = ExecuteMethod(pdfDoc, HandlerConstants.AcrobatCoOpenMethod, BindingFlags.InvokeMethod);

            // Get the PDF fileName and path
            var filePath = ExecuteMethod(activeAcroAVDoc, HandlerConstants.AcrobatGetTitleMethod, BindingFlags.GetProperty);

            // Paths that are null or do not start with "//" fall through and give null.
            if (filePath != null)
            {
                var pdfFilepath = filePath.ToString();
                if (pdfFilepath.StartsWith(HandlerConstants.ProtocolFile))
                {
                    // Keeps the character after the leading "//" as the drive and everything from
                    // index 3 on, so "//C/Docs/a.pdf" becomes "C:" + "/Docs/a.pdf". Shorter or
                    // differently shaped strings are cut the same way or throw, which the catch
                    // below logs.
                    pdfFilepath = pdfFilepath.Substring(2, 1) + HandlerConstants.Colon + pdfFilepath[3..];

                    pdfFilepath = pdfFilepath.Replace('/', '\\');
                    return new DocumentInfo
                    {
                        DocumentGroupName = System.IO.Path.GetFileName(pdfFilepath),
                        DocumentName = pdfFilepath,
                        DocumentType = HandlerConstants.PdfDocumentType
                    };
                }
            }
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
        }
        finally
        {
            // Every COM object obtained here is released even on early return or exception, so
            // Acrobat is not kept alive by leftover references.
            if (activeAcroAVDoc != null)
            {
                Marshal.ReleaseComObject(activeAcroAVDoc);
            }

            if (pdfDoc != null)
            {
                Marshal.ReleaseComObject(pdfDoc);
            }

            if (avDoc != null)
            {
                Marshal.ReleaseComObject(avDoc);
            }

            if (objAcroApp != null)
            {
                Marshal.ReleaseComObject(objAcroApp);
            }
        }

        return null;
    }


    /// <summary>
    /// Late-bound call by name, so no Acrobat interop assembly is needed; the call throws if
    /// comObject is null.
    /// </summary>
    static object ExecuteMethod(object comObject, string functionReturningObject, BindingFlags bindingFlags, params object[] args)
    {
        return comObject.GetType().InvokeMember(functionReturningObject, bindingFlags, null, comObject, args);
    }
}
