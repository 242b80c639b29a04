// The example host: the host application's part in loading the plug-ins, and no more. It finds the
// plug-in assemblies among its own, runs their configurators, creates their [Plugin] classes and
// keeps what they registered.
using System.Reflection;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Example;

public class PluginHost
{
    public PluginHost(string dataDir, IDictionary<string, string> settings)
    {
        Settings = new GlobalAppSettings(dataDir, settings);
        var services = new ServiceCollection();
        services.AddSingleton(Settings);
        // One registry instance serves all four interfaces, so a type registered through one is
        // seen through the others.
        services.AddSingleton<ITimelineTypeRegistry>(Registry);
        services.AddSingleton<ISourceTypeRegistry>(Registry);
        services.AddSingleton<ITimelineFactory>(Registry);
        services.AddSingleton<ITimelineEntityFactory>(Registry);
        services.AddSingleton<ITranslator>(Translation.Current);
        services.AddSingleton<TimelinesMessageClient>();
        services.AddSingleton<IPE, PE>();

        // Configurators are built from an empty provider, so their constructors can take only the
        // PluginContext, nothing from the services still being built.
        var noServices = new ServiceCollection().BuildServiceProvider();
        var plugins = new List<(Type Type, PluginContext Context)>();
        // Assemblies come in file-name order, so configurators run in that order. For a single
        // GetService, the last registration of a service wins.
        foreach (var assembly in FindPluginAssemblies())
        {
            var name = assembly.GetName().Name;
            var context = new PluginContext(name, Path.GetDirectoryName(assembly.Location), Path.Combine(dataDir, "Plugins", name));
            foreach (var type in LoadableTypes(assembly).Where(t => t.IsClass && !t.IsAbstract))
            {
                // A type can be both a configurator and a plug-in. The configurator instance is
                // separate from the plug-in created later.
                if (typeof(IServiceConfigurator).IsAssignableFrom(type))
                    ((IServiceConfigurator)ActivatorUtilities.CreateInstance(noServices, type, NeededBy(type, [context]))).ConfigureServices(services);
                if (type.IsDefined(typeof(PluginAttribute)))
                    plugins.Add((type, context));
            }
        }

        // Built only after every configurator has run, so a plug-in can receive any service any
        // configurator registered.
        Services = services.BuildServiceProvider();
        foreach (var (type, context) in plugins)
            Plugins.Add(ActivatorUtilities.CreateInstance(Services, type, NeededBy(type, FactoryArguments(type).Append(context))));
        // A retriever without the attribute counts as call order 0. OrderBy is stable, so ties
        // keep registration order.
        DocumentRetrievers = Services.GetServices<IDocumentRetreiver>()
            .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0)
            .ToArray();
    }

    public GlobalAppSettings Settings { get; }
    public PluginRegistry Registry { get; } = new();
    public ServiceProvider Services { get; }
    public List<object> Plugins { get; } = new();
    public IDocumentRetreiver[] DocumentRetrievers { get; }

    private static IEnumerable<Assembly> FindPluginAssemblies()
    {
        var hostApi = typeof(IServiceConfigurator).Assembly.GetName().Name;
        foreach (var path in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").Order())
        {
            Assembly assembly;
            try
            {
                // Loaded by name into the default context. Files that are not loadable .NET
                // assemblies are skipped.
                assembly = Assembly.Load(AssemblyName.GetAssemblyName(path));
            }
            catch (Exception e) when (e is BadImageFormatException or FileLoadException or FileNotFoundException)
            {
                continue;
            }
            // Only assemblies that reference the plug-in API count; the host itself is excluded.
            if (assembly != typeof(PluginHost).Assembly && assembly.GetReferencedAssemblies().Any(r => r.Name == hostApi))
                yield return assembly;
        }
    }

    /// <summary>A plug-in's types, less those whose base types need the desktop UI runtime.</summary>
    private static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            // Types that failed to load come back as null and are dropped.
            return e.Types.Where(t => t != null);
        }
    }

    /// <summary>Those of the given arguments that the type's constructor takes.</summary>
    private static object[] NeededBy(Type type, IEnumerable<object> arguments) =>
        arguments.Where(a => type.GetConstructors().Any(c => c.GetParameters().Any(p => p.ParameterType == a.GetType()))).ToArray();

    /// <summary>For each Func&lt;T&gt; parameter of the plug-in's constructor, a factory that resolves T.</summary>
    private IEnumerable<object> FactoryArguments(Type pluginType) =>
        pluginType.GetConstructors().SelectMany(c => c.GetParameters())
            .Select(p => p.ParameterType)
            .Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Func<>))
            .Distinct()
            .Select(t => typeof(PluginHost).GetMethod(nameof(Factory), BindingFlags.NonPublic | BindingFlags.Instance)!
                .MakeGenericMethod(t.GetGenericArguments()[0]).Invoke(this, null));

    /// <summary>
    /// Resolves when the plug-in calls it, not when the plug-in is constructed.
    /// </summary>
    private Func<T> Factory<T>() => () => Services.GetRequiredService<T>();
}
