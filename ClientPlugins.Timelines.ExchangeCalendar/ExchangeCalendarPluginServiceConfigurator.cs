/*
 * Registers the calendar plugin's services with the dependency-injection container. The
 * authentication, credential, data-access, calendar-service, day-view and activity-fetching types
 * are each registered as one shared instance, and the add-timeline wizard view model is registered
 * as a new instance per request.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.ExchangeCalendar {
  using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
  using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
  using ManicTime.Office365Calendar;

  using IServiceConfigurator = ManicTime.IServiceConfigurator;


  public class ExchangeCalendarPluginServiceConfigurator : IServiceConfigurator {
    public void ConfigureServices(IServiceCollection services) {
      services.AddSingleton<Office365Authentication>();
      services.AddSingleton<DataAccessApi>();
      services.AddSingleton<Office365Credentials>();
      services.AddSingleton<Office365CalendarService>();
      // Transient, so each resolution of the wizard view model starts with fresh state instead of
      // reusing an earlier one.
      services.AddTransient<AddExchangeCalendarSourceTimelineViewModel>();
      services.AddSingleton<ExchangeCalendarDayViewLoader>();
      services.AddSingleton<ExchangeCalendarActivityFetcher>();
    }
  }
}
