using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.AutoCAD
{
    /// <summary>
    /// Registers the AutoCAD document retriever with the tracker's service container.
    /// </summary>
    public class AutoCADPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
           // Singleton, so one retriever instance serves every tracking request.
           services.AddSingleton<IDocumentRetreiver, AutoCADRetriever>();
        }
    }
}
