/*
 * Holds the five rates a fetch returns, each a price with the time it last traded. PersianTime
 * formats those times for the footer using the Persian calendar.
 */
using System;
using System.Globalization;

namespace FenroVia
{
    public sealed class TgjuRates
    {
        public required RateItem USD { get; init; }
        public required RateItem EUR { get; init; }
        public required RateItem GBP { get; init; }
        public required RateItem AED { get; init; }
        public required RateItem GoldGram { get; init; }
    }

    public sealed class RateItem
    {
        public required decimal Price { get; init; }
        public required DateTime UpdatedAt { get; init; }
    }

    public static class PersianTime
    {
        private static readonly PersianCalendar pc =
            new();

        public static string ToFa(DateTime dt)
        {
            // The year is left unpadded and the month and day are padded to two digits, so
            // 2024-03-20 becomes 1403/01/01.
            return
                $"{pc.GetYear(dt)}/" +
                $"{pc.GetMonth(dt):00}/" +
                $"{pc.GetDayOfMonth(dt):00}";
        }

        public static int MinutesAgo(DateTime t)
        {
            // The cast truncates toward zero, so a timestamp in the future gives a negative count.
            return (int)(DateTime.Now - t)
                .TotalMinutes;
        }
    }
}
