// Stand-in for the host's logging and small shared helpers.
using System.Globalization;
using System.IO;

namespace Finkit.ManicTime.Shared.Logging
{
    /// <summary>Writes the host's log to standard error.</summary>
    public static class ApplicationLog
    {
        public static void WriteInfo(string message, params object[] args) =>
            Console.Error.WriteLine("info: " + message + (args.Length > 0 ? " " + string.Join(", ", args) : ""));

        public static void WriteError(Exception exception) =>
            Console.Error.WriteLine($"error: {exception.GetType().Name}: {exception.Message}");
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action action) => ThreadPool.QueueUserWorkItem(_ => action());
    }

    public static class IOHelper
    {
        /// <summary>Runs the action, trying again a few times while the file is held by another process.</summary>
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < 5)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }

    public static class ColorHelper
    {
        /// <summary>Packs the channels as an opaque ARGB value, 0xFFRRGGBB.</summary>
        public static int RgbValuesToColor(int red, int green, int blue) => unchecked((int)0xFF000000) | (red << 16) | (green << 8) | blue;

        /// <summary>Reads "#RRGGBB" (or "#AARRGGBB") as an opaque (or given) ARGB value.</summary>
        public static int ToArgb(string color)
        {
            var hex = color.TrimStart('#');
            var value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return unchecked((int)(hex.Length <= 6 ? 0xFF000000 | value : value));
        }
    }

    public static class RandomColorGenerator
    {
        /// <summary>An opaque colour (0xAARRGGBB) picked by a stable hash of the text, so the same text always gets the same colour.</summary>
        public static int GetRandomColor(string text)
        {
            var hash = 2166136261u;
            foreach (var c in text)
                hash = (hash ^ c) * 16777619u;
            return (int)(hash | 0xFF000000);
        }
    }

    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(DateTimeOffset time) => time.ToString("o", CultureInfo.InvariantCulture);
    }
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    /// <summary>Reads back a password the host keeps in its stored form.</summary>
    public interface IPE
    {
        string Decrypt(string storedPassword);
    }

    /// <summary>The stored form here is plain Base64 of the UTF-8 text.</summary>
    public class PE : IPE
    {
        public string Decrypt(string storedPassword) => System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(storedPassword));
    }
}
