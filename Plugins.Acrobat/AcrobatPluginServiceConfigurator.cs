using ManicTime;
using Microsoft.Extensions.DependencyInjection;


namespace Plugins.Acrobat
{
    public class AcrobatPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            // Registered as the document retriever for the tracker, so one instance holds the
            // title cache for the whole run.
            services.AddSingleton<ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.IDocumentRetreiver, AcrobatRetreiver>();
        }
    }
}
