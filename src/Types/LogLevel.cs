/*
 * Defines four log levels and converts each to a short label and a number, with Info and Normal
 * sharing the lowest label and number.
 */
namespace IxteRex.Types
{
    public enum LogLevel
    {
        Info,
        Normal,
        Warning,
        Error
    }

    public static class ErrorLevelExtensions
    {
        public static string ToFriendlyString(this LogLevel me)
        {
            switch (me)
            {
                case LogLevel.Info:
                    return "info";
                case LogLevel.Normal:
                    return "info";
                case LogLevel.Warning:
                    return "warn";
                case LogLevel.Error:
                    return "error";
            }

            // Reached only for a value outside the four named members, such as a cast integer,
            // which falls back to info.
            return "info";
        }

        public static int ToFriendlyInt(this LogLevel me)
        {
            switch (me)
            {
                case LogLevel.Info:
                    return 0;
                case LogLevel.Normal:
                    return 0;
                case LogLevel.Warning:
                    return 1;
                case LogLevel.Error:
                    return 2;
            }

            // Same fallback as the label form, so Info and Normal can't be told apart once
            // converted.
            return 0;
        }
    }
}
