// Stand-in for the host's application settings: named values with snapshots, change subscriptions,
// the data folder and the day-start shift (the hour at which the user's day begins).
using System.ComponentModel;
using System.Globalization;

namespace Finkit.ManicTime.Shared.AppSettings
{
    using Finkit.ManicTime.Shared.DayStartShifting;

    public static class AppSettingsConstants
    {
        public const string CustomTitleEnabled = "CustomTitleEnabled";
        public const string DayStartShift = "DayStartShift";
    }

    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string name);
        string DataDir();
        DayStartShift GetDayStartShift();
    }

    public class GlobalAppSettings
    {
        private readonly string _dataDir;
        private readonly object _lock = new();
        private Dictionary<string, string> _values;
        private Action<IGlobalAppSettingsSnapshot> _changed = delegate { };

        public GlobalAppSettings(string dataDir, IDictionary<string, string> values)
        {
            _dataDir = dataDir;
            _values = new Dictionary<string, string>(values);
        }

        public IGlobalAppSettingsSnapshot GetSnapshot(string profile = null, bool fresh = true)
        {
            lock (_lock)
                return new Snapshot(_dataDir, _values);
        }

        /// <summary>Calls the handler after every change; a handler that throws does not stop the others.</summary>
        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> handler)
        {
            Action<IGlobalAppSettingsSnapshot> safe = snapshot =>
            {
                try { handler(snapshot); }
                catch (Exception e) { Logging.ApplicationLog.WriteError(e); }
            };
            _changed += safe;
            return new Subscription(() => _changed -= safe);
        }

        public void Set(string name, string value)
        {
            lock (_lock)
                _values = new Dictionary<string, string>(_values) { [name] = value };
            _changed(GetSnapshot());
        }

        private class Subscription(Action dispose) : IDisposable
        {
            public void Dispose() => dispose();
        }

        private class Snapshot(string dataDir, Dictionary<string, string> values) : IGlobalAppSettingsSnapshot
        {
            public T Get<T>(string name)
            {
                if (!values.TryGetValue(name, out var text))
                    return default;
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.InvariantCulture, text);
            }

            public string DataDir() => dataDir;

            public DayStartShift GetDayStartShift() => new(Get<TimeSpan?>(AppSettingsConstants.DayStartShift) ?? TimeSpan.Zero);
        }
    }
}

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    /// <summary>How far after midnight the user's day starts.</summary>
    public readonly struct DayStartShift(TimeSpan shift)
    {
        private readonly TimeSpan _shift = shift;

        public static explicit operator TimeSpan(DayStartShift dayStartShift) => dayStartShift._shift;
    }

    public static class DateTimeHelper
    {
        /// <summary>The time as it stands on the unshifted clock: the shifted day's start gives its midnight.</summary>
        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;

        /// <summary>The date of the shifted day the time falls in.</summary>
        public static DateTime AsStartDate(this DateTime time, TimeSpan dayStartShift) => time.GetShiftedTime(dayStartShift).Date;

        /// <summary>The date of a time given without shift, such as an all-day event's bound.</summary>
        public static DateTime FromUnshiftedDateTime(this DateTime time) => time.Date;
    }
}

namespace Finkit.ManicTime.Shared.Time
{
    public static class WindowsDayStartShiftHelper
    {
        /// <summary>The start of the day with that day number (a count of days, one less is the day before), the shift after its midnight.</summary>
        public static DateTime AsStartDateTime(int date, TimeSpan dayStartShift) =>
            DateOnly.FromDayNumber(date).ToDateTime(TimeOnly.MinValue) + dayStartShift;

        public static DateTime AsEndDateTime(int date, TimeSpan dayStartShift) => AsStartDateTime(date, dayStartShift).AddDays(1);
    }
}
