using System;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.Helpers.DateTimeHelpers
{
    /// <summary>
    /// Picks the helper for a date-time text: the Odin form the date block writes
    /// ("yyyy/MM/dd HHmm:ss +060 2", offset in minutes, weekday 1-7 from Sunday), else ISO 8601.
    /// </summary>
    [Binding(typeof(IDateTimeHelperFactory), Behavior = BindingBehavior.Singleton)]
    internal sealed class DateTimeHelperFactory : IDateTimeHelperFactory
    {
        public IDateTimeHelper GetDateTimeHelper(string dateTime)
        {
            return OdinDateTimeHelper.TryParse(dateTime, out var odin) ? odin : (IDateTimeHelper)new Iso8601DateTimeHelper(dateTime);
        }
    }

    internal sealed class OdinDateTimeHelper : IDateTimeHelper
    {
        private const string OdinDateFormat = "yyyy/MM/dd HHmm:ss";
        private const string OdinUtcOffsetFormat = "+000;-000";

        public DateTimeOffset DateTimeOffset { get; set; }

        public string UtcOffset => ((int)DateTimeOffset.Offset.TotalMinutes).ToString(OdinUtcOffsetFormat, CultureInfo.InvariantCulture);

        public static bool TryParse(string text, out OdinDateTimeHelper helper)
        {
            helper = null;
            var parts = (text ?? string.Empty).Trim().Split(' ');
            if (parts.Length < 3
                || !DateTime.TryParseExact(parts[0] + " " + parts[1], OdinDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime)
                || !int.TryParse(parts[2], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var offsetMinutes))
            {
                return false;
            }
            helper = new OdinDateTimeHelper { DateTimeOffset = new DateTimeOffset(dateTime, TimeSpan.FromMinutes(offsetMinutes)) };
            return true;
        }

        public string ToDateTimeString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
                DateTimeOffset.DateTime.ToString(OdinDateFormat, CultureInfo.InvariantCulture), UtcOffset, 1 + (int)DateTimeOffset.DayOfWeek);
        }
    }

    internal sealed class Iso8601DateTimeHelper : IDateTimeHelper
    {
        public Iso8601DateTimeHelper(string text)
        {
            DateTimeOffset = DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
        }

        public DateTimeOffset DateTimeOffset { get; set; }

        public string UtcOffset => DateTimeOffset.ToString("zzz", CultureInfo.InvariantCulture);

        public string ToDateTimeString() => DateTimeOffset.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
    }
}
