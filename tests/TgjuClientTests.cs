/*
 * A shared fixture runs tgju_stub.py on loopback with a temp rates file and sets TGJU_URL to point
 * at it. Each test writes that file first and then calls TgjuClient.GetRatesAsync. The tests
 * expect five parsed prices with their time, an HttpRequestException when a rate is missing, and
 * the current time when the time text can't be read.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace FenroVia.Tests
{
    public sealed class RatesSite : IDisposable
    {
        public string RatesFile { get; } = Path.GetTempFileName();

        private readonly PythonServer server;

        public RatesSite()
        {
            server = new PythonServer(port => new[]
            {
                Path.Combine(AppContext.BaseDirectory, "tgju_stub.py"),
                RatesFile,
                port.ToString()
            });

            // TGJU_URL is set for the whole process, using the stub's /profile/ path on the chosen
            // port.
            Environment.SetEnvironmentVariable(
                "TGJU_URL", $"http://127.0.0.1:{server.Port}/profile/");
        }

        public void Dispose()
        {
            server.Dispose();
            File.Delete(RatesFile);
        }
    }

    public class TgjuClientTests : IClassFixture<RatesSite>
    {
        private readonly RatesSite site;

        /// <summary>
        /// xUnit creates one RatesSite for all tests in this class and disposes it after the last
        /// one, so each test overwrites the shared file before it calls the client.
        /// </summary>
        public TgjuClientTests(RatesSite site) => this.site = site;

        [Fact]
        public async Task ReadsTheFiveRatesAndTheirTime()
        {
            File.WriteAllText(site.RatesFile,
                "price_dollar_rl 1,050,000 2026-12-13 14:30:00\n" +
                "price_eur 1,200,500 2026-12-13 14:30:00\n" +
                "price_gbp 1,390,250 2026-12-13 14:30:00\n" +
                "price_aed 285,700 2026-12-13 14:30:00\n" +
                "geram18 98,765,400 2026-12-13 14:30:00\n");

            var r = await TgjuClient.GetRatesAsync();

            // The commas are thousands separators: "1,050,000" is expected back as 1050000m.
            Assert.Equal(1050000m, r.USD.Price);
            Assert.Equal(1200500m, r.EUR.Price);
            Assert.Equal(1390250m, r.GBP.Price);
            Assert.Equal(285700m, r.AED.Price);
            Assert.Equal(98765400m, r.GoldGram.Price);
            Assert.Equal(new DateTime(2026, 12, 13, 14, 30, 0), r.USD.UpdatedAt);
        }

        [Fact]
        public async Task MissingRateThrows()
        {
            // Only four keys are written and geram18 is absent, so the call is expected to throw
            // HttpRequestException.
            File.WriteAllText(site.RatesFile,
                "price_dollar_rl 1,050,000 14:30:00\n" +
                "price_eur 1,200,500 14:30:00\n" +
                "price_gbp 1,390,250 14:30:00\n" +
                "price_aed 285,700 14:30:00\n");

            await Assert.ThrowsAsync<HttpRequestException>(
                TgjuClient.GetRatesAsync);
        }

        [Fact]
        public async Task UnreadableTimeIsNow()
        {
            File.WriteAllText(site.RatesFile,
                "price_dollar_rl 1 soon\nprice_eur 2 soon\nprice_gbp 3 soon\n" +
                "price_aed 4 soon\ngeram18 5 soon\n");

            var r = await TgjuClient.GetRatesAsync();

            // "soon" is not a readable time, so UpdatedAt is expected to fall within the minute
            // before this check.
            Assert.InRange(r.USD.UpdatedAt,
                DateTime.Now.AddMinutes(-1), DateTime.Now);
        }
    }
}
