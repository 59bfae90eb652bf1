/*
 * Checks that 21 March 2026 prints as 1405/01/01, and that a time 7.5 minutes back counts as 7
 * minutes.
 */
using System;
using Xunit;

namespace FenroVia.Tests
{
    public class PersianTimeTests
    {
        [Fact]
        public void FooterShowsPersianDateAndMinutesSinceUpdate()
        {
            Assert.Equal("1405/01/01", PersianTime.ToFa(new DateTime(2026, 3, 21)));
            Assert.Equal(7, PersianTime.MinutesAgo(DateTime.Now.AddMinutes(-7.5)));
        }
    }
}
