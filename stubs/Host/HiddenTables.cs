// Stand-ins for the tables in which the code hides its own strings and numbers. They decode
// nothing: each gives back its key (GetString(36375) gives "36375", GetInt(2) gives 2).
using System.Globalization;

namespace Finkit.ManicTime.Shared
{
    public static class StringTable
    {
        public static string Get(int key) => key.ToString(CultureInfo.InvariantCulture);
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class StringLookup
    {
        public static string GetString(int key) => key.ToString(CultureInfo.InvariantCulture);
    }

    public static class ConstantTables
    {
        public static int GetInt(int key) => key;
    }
}
