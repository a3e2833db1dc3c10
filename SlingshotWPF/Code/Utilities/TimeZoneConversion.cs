/*
 * Maps a Windows time zone ID to a canonical IANA ID using NodaTime's bundled TZDB data. It
 * returns null when no primary mapping exists.
 */
using NodaTime.TimeZones;
using System;

namespace SlingshotWPF.Code.Utilities
{
    class TimeZoneConversion
    {
        public static string WindowsToIana(TimeZoneInfo tzi)
        {
            var defaultTzSource = TzdbDateTimeZoneSource.Default;

            string result = defaultTzSource.WindowsMapping.PrimaryMapping.TryGetValue(tzi.Id, out var ianaId) ? ianaId : null;

            if (result != null)
            {
                // CanonicalIdMap turns an alias ID into its canonical form.
                result = defaultTzSource.CanonicalIdMap[result];
            }

            return result;
        }
    }
}
