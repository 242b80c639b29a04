/*
 * Registers the plugin's retrievers as singletons with the dependency injection container,
 * building them from the plugin's assembly and content directories.
 */
using ManicTime;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Microsoft.Extensions.DependencyInjection;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
    public class CustomTitlePluginServiceConfigurator : IServiceConfigurator
    {
        private readonly PluginContext _pluginContext;

        public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
        {
            _pluginContext = pluginContext;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            CustomTitleRetreiver customTitleRetreiver = null;

            // One instance is passed to the CustomTitleRetreiver and also registered, so both use
            // the same object.
            JumpListRecentFileRetriever jumpListRecentFileRetriever = new JumpListRecentFileRetriever();
            {
                customTitleRetreiver = new CustomTitleRetreiver(_pluginContext.AssemblyDir, _pluginContext.ContentDir, jumpListRecentFileRetriever);
                services.AddSingleton<IDocumentRetreiver>(customTitleRetreiver);
                services.AddSingleton<JumpListRecentFileRetriever>(jumpListRecentFileRetriever);
            }

            // Also registered under its concrete type, so both registrations resolve to the same
            // object.
            services.AddSingleton(customTitleRetreiver);
        }
    }
}
