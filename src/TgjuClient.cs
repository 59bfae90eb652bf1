/*
 * Builds each rate by downloading an HTML profile page per slug and reading the last trade price
 * and time from spans marked with specific data-col values. The five downloads run one after
 * another, and any failure reaches the caller.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using HtmlAgilityPack;

namespace FenroVia
{
    public static class TgjuClient
    {
        private static readonly HttpClient _http = new HttpClient();

        public static async Task<TgjuRates> GetRatesAsync()
        {
            return new TgjuRates
            {
                USD = await Get("price_dollar_rl"),
                EUR = await Get("price_eur"),
                GBP = await Get("price_gbp"),
                AED = await Get("price_aed"),
                GoldGram = await Get("geram18")
            };
        }

        private static async Task<RateItem> Get(string slug)
        {
            var html =
                await _http.GetStringAsync(
                    (Environment.GetEnvironmentVariable("TGJU_URL") ??
                     "https://www.tgju.org/profile/") + slug);

            var doc = new HtmlDocument();
            doc.LoadHtml(html);

            var price =
                doc.DocumentNode
                    .SelectSingleNode(
                        "//span[@data-col='info.last_trade.PDrCotVal']")
                    ?.InnerText;

            var time =
                doc.DocumentNode
                    .SelectSingleNode(
                        "//span[@data-col='info.last_trade.time']")
                    ?.InnerText;

            // A missing price span throws FormatException. Commas are stripped first, so
            // "1,234,500" parses to 1234500, and any other non-numeric text throws.
            var p =
                decimal.Parse(
                    (price ?? throw new FormatException($"No price on {slug}."))
                        .Replace(",", ""),
                    CultureInfo.InvariantCulture);

            // A failed parse leaves the default value, which is swapped for the current time
            // below. Parsing uses the current culture.
            DateTime.TryParse(time, out var t);

            return new RateItem
            {
                Price = p,
                UpdatedAt =
                    t == default ? DateTime.Now : t
            };
        }
    }
}
