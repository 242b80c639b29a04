using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.AutoDeskInventor;

public class AutoDeskInventorPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        // Registered as a singleton, so one InventorRetriever instance is shared for every tracked
        // Inventor window.
        services.AddSingleton<IDocumentRetreiver, InventorRetriever>();
    }
}
