// Local stand-in server for the market data services RenlaRa reaches, written from the requests
// 004_RenlaRaInfrastructureMarketData (AlphaVantageProvider, BinanceProvider, CryptoCompareProvider,
// BitcoinWalletProvider) and stubs/CoinGecko.Net send. It is no market: every answer is computed
// from the daily closes in prices.json, for the symbol, dates and currency asked, and a bitcoin
// address balance from the amounts listed for it there. The last close of a series is today's
// (UTC); stock closes fall on weekdays only. Loopback addresses only.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

var url = args.FirstOrDefault(a => a.StartsWith("http", StringComparison.OrdinalIgnoreCase))
          ?? Environment.GetEnvironmentVariable("MARKETDATASERVER_URL") ?? "http://127.0.0.1:5183";
var dataPath = args.FirstOrDefault(a => a.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
               ?? Environment.GetEnvironmentVariable("MARKETDATASERVER_DATA")
               ?? Path.Combine(AppContext.BaseDirectory, "prices.json");
if (!new Uri(url).IsLoopback)
{
    Console.Error.WriteLine($"Refusing {url}: the market data stand-in listens on loopback addresses only.");
    return 1;
}

var fileOptions = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
var data = JsonSerializer.Deserialize<PriceData>(File.ReadAllText(dataPath), fileOptions)
           ?? throw new InvalidDataException($"{dataPath} is empty");
var rates = new Dictionary<string, decimal>(data.Currencies, StringComparer.OrdinalIgnoreCase);

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls(url);
// The services name their members exactly (Response, Message, Information), so no naming policy.
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

// ---------------- Alpha Vantage: GET /query?function=...&symbol=...&apikey=... ----------------

app.MapGet("/query", (HttpRequest request) =>
{
    var q = request.Query;
    string function = q["function"].ToString(), symbol = q["symbol"].ToString();
    if (string.IsNullOrEmpty(q["apikey"]))
        return Results.Json(new { Information = "The **demo** API key is for demo purposes only. Please claim your free API key at (https://www.alphavantage.co/support/#api-key) to explore our full API offerings." });
    if (function is not ("GLOBAL_QUOTE" or "TIME_SERIES_DAILY_ADJUSTED"))
        return Results.Json(new Dictionary<string, string> { ["Error Message"] = $"This API function ({function}) does not exist." });

    var stock = data.Stocks.FirstOrDefault(s => s.Symbol.Equals(symbol, StringComparison.OrdinalIgnoreCase));
    var bars = stock is null ? [] : Bars(stock, weekdaysOnly: true);
    if (function == "GLOBAL_QUOTE")
    {
        // An unknown symbol gets an empty quote object, as the service answers.
        var quote = new JsonObject();
        if (bars.Count > 0)
        {
            var last = bars[^1];
            var previous = bars.Count > 1 ? bars[^2].Close : last.Open;
            quote["01. symbol"] = stock!.Symbol;
            quote["02. open"] = Av(last.Open);
            quote["03. high"] = Av(last.High);
            quote["04. low"] = Av(last.Low);
            quote["05. price"] = Av(last.Close);
            quote["06. volume"] = last.Volume.ToString(CultureInfo.InvariantCulture);
            quote["07. latest trading day"] = last.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            quote["08. previous close"] = Av(previous);
            quote["09. change"] = Av(last.Close - previous);
            quote["10. change percent"] = (previous == 0 ? 0 : Math.Round((last.Close - previous) / previous * 100, 4)).ToString("0.0000", CultureInfo.InvariantCulture) + "%";
        }
        return Results.Json(new JsonObject { ["Global Quote"] = quote });
    }

    if (bars.Count == 0)
        return Results.Json(new Dictionary<string, string> { ["Error Message"] = "Invalid API call. Please retry or visit the documentation (https://www.alphavantage.co/documentation/) for TIME_SERIES_DAILY_ADJUSTED." });

    // compact (the default) is the latest 100 trading days; full is the whole series.
    var compact = !string.Equals(q["outputsize"], "full", StringComparison.OrdinalIgnoreCase);
    var series = new JsonObject();
    foreach (var bar in Enumerable.Reverse(bars).Take(compact ? 100 : int.MaxValue))
    {
        series[bar.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)] = new JsonObject
        {
            ["1. open"] = Av(bar.Open),
            ["2. high"] = Av(bar.High),
            ["3. low"] = Av(bar.Low),
            ["4. close"] = Av(bar.Close),
            ["5. adjusted close"] = Av(bar.Close),
            ["6. volume"] = bar.Volume.ToString(CultureInfo.InvariantCulture),
            ["7. dividend amount"] = "0.0000",
            ["8. split coefficient"] = "1.0"
        };
    }
    return Results.Json(new JsonObject
    {
        ["Meta Data"] = new JsonObject
        {
            ["1. Information"] = "Daily Time Series with Splits and Dividend Events",
            ["2. Symbol"] = stock!.Symbol,
            ["3. Last Refreshed"] = bars[^1].Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            ["4. Output Size"] = compact ? "Compact" : "Full size",
            ["5. Time Zone"] = "US/Eastern"
        },
        ["Time Series (Daily)"] = series
    });
});

// ---------------- Binance: GET /api/v3/klines?symbol=BTCUSDT&interval=1d&startTime=&endTime=&limit= ----------------

app.MapGet("/api/v3/klines", (HttpRequest request) =>
{
    var q = request.Query;
    var pair = q["symbol"].ToString().ToUpperInvariant();
    // USDT and USDC pairs are priced in dollars; other quotes are the currencies of prices.json.
    var quote = new[] { "USDT", "USDC" }.FirstOrDefault(pair.EndsWith)
                ?? rates.Keys.Select(k => k.ToUpperInvariant()).FirstOrDefault(pair.EndsWith);
    var coin = quote is null ? null : data.Crypto.FirstOrDefault(c => c.Symbol.Equals(pair[..^quote.Length], StringComparison.OrdinalIgnoreCase));
    if (coin is null)
        return Results.Json(new { code = -1121, msg = "Invalid symbol." }, statusCode: 400);
    if (q["interval"] != "1d")
        return Results.Json(new { code = -1120, msg = "Invalid interval." }, statusCode: 400);

    var rate = quote is "USDT" or "USDC" ? 1m : rates[quote!];
    var limit = Math.Clamp(int.TryParse(q["limit"], out var l) ? l : 500, 1, 1000);
    long? start = long.TryParse(q["startTime"], out var s) ? s : null;
    long? end = long.TryParse(q["endTime"], out var e) ? e : null;
    var candles = Bars(coin, weekdaysOnly: false)
        .Select(b => (Bar: b, OpenTime: new DateTimeOffset(b.Date.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero).ToUnixTimeMilliseconds()))
        .Where(c => (start is null || c.OpenTime >= start) && (end is null || c.OpenTime <= end))
        .ToList();
    // Without a start time the latest candles are sent.
    candles = start is null ? candles.TakeLast(limit).ToList() : candles.Take(limit).ToList();

    var result = new JsonArray();
    foreach (var (bar, openTime) in candles)
    {
        result.Add(new JsonArray(
            openTime, Bn(bar.Open * rate), Bn(bar.High * rate), Bn(bar.Low * rate), Bn(bar.Close * rate), Bn(bar.Volume),
            openTime + 86_400_000 - 1, Bn(bar.Volume * bar.Close * rate), 1000, Bn(bar.Volume / 2), Bn(bar.Volume * bar.Close * rate / 2), "0"));
    }
    return Results.Json(result);
});

// ---------------- CoinGecko: GET /api/v3/simple/price?ids=...&vs_currencies=... ----------------

app.MapGet("/api/v3/simple/price", (HttpRequest request) =>
{
    var q = request.Query;
    var currencies = Split(q["vs_currencies"]);
    if (currencies.Length == 0)
        return Results.Json(new { error = "Missing parameter vs_currencies" }, statusCode: 400);
    var ids = Split(q["ids"]);
    var symbols = Split(q["symbols"]);
    if (ids.Length == 0 && symbols.Length == 0)
        return Results.Json(new { error = "Missing parameter ids" }, statusCode: 400);
    int? precision = int.TryParse(q["precision"], out var p) ? Math.Clamp(p, 0, 18) : null;

    // Coins are keyed by the id or the symbol they were asked by; unknown ones and unknown
    // currencies are left out, as the service does.
    var result = new JsonObject();
    var asked = ids.Select(id => (Key: id, Coin: data.Crypto.FirstOrDefault(c => c.CoingeckoId == id)))
        .Concat(symbols.Select(sym => (Key: sym, Coin: data.Crypto.FirstOrDefault(c => c.Symbol.Equals(sym, StringComparison.OrdinalIgnoreCase)))));
    foreach (var (key, coin) in asked)
    {
        if (coin is null || result.ContainsKey(key)) continue;
        var bars = Bars(coin, weekdaysOnly: false);
        var last = bars[^1];
        var prices = new JsonObject();
        foreach (var currency in currencies.Where(rates.ContainsKey))
        {
            var rate = rates[currency];
            prices[currency] = Round(last.Close * rate, precision);
            if (q["include_market_cap"] == "true")
                prices[currency + "_market_cap"] = Round(last.Close * rate * coin.CirculatingSupply, precision);
            if (q["include_24hr_vol"] == "true")
                prices[currency + "_24h_vol"] = Round(last.Volume * last.Close * rate, precision);
            if (q["include_24hr_change"] == "true")
                prices[currency + "_24h_change"] = bars.Count > 1 ? Math.Round((last.Close - bars[^2].Close) / bars[^2].Close * 100, 6) : 0m;
        }
        if (q["include_last_updated_at"] == "true")
            prices["last_updated_at"] = new DateTimeOffset(last.Date.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero).ToUnixTimeSeconds();
        result[key] = prices;
    }
    return Results.Json(result);
});

// ---------------- CryptoCompare: GET /data/v2/histoday?fsym=BTC&tsym=USD&limit=&toTs=&api_key= ----------------

app.MapGet("/data/v2/histoday", (HttpRequest request) =>
{
    var q = request.Query;
    string fsym = q["fsym"].ToString().ToUpperInvariant(), tsym = q["tsym"].ToString().ToUpperInvariant();
    var coin = data.Crypto.FirstOrDefault(c => c.Symbol.Equals(fsym, StringComparison.OrdinalIgnoreCase));
    if (coin is null || !rates.TryGetValue(tsym, out var rate))
        return Results.Json(new
        {
            Response = "Error",
            Message = $"cccagg_or_exchange market does not exist for this coin pair ({fsym}-{tsym})",
            HasWarning = false,
            Type = 2,
            RateLimit = new { },
            Data = new { }
        });

    // limit days back from toTs (default now), so limit + 1 rows, the day of toTs included.
    var limit = Math.Clamp(int.TryParse(q["limit"], out var l) ? l : 30, 1, 2000);
    var toTs = long.TryParse(q["toTs"], out var t) ? t : DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    var toDay = DateOnly.FromDateTime(DateTimeOffset.FromUnixTimeSeconds(toTs).UtcDateTime);
    var fromDay = toDay.AddDays(-limit);
    var rows = new JsonArray();
    foreach (var bar in Bars(coin, weekdaysOnly: false).Where(b => b.Date >= fromDay && b.Date <= toDay))
    {
        rows.Add(new JsonObject
        {
            ["time"] = new DateTimeOffset(bar.Date.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero).ToUnixTimeSeconds(),
            ["high"] = bar.High * rate,
            ["low"] = bar.Low * rate,
            ["open"] = bar.Open * rate,
            ["volumefrom"] = bar.Volume,
            ["volumeto"] = Math.Round(bar.Volume * bar.Close * rate, 2),
            ["close"] = bar.Close * rate,
            ["conversionType"] = "direct",
            ["conversionSymbol"] = ""
        });
    }
    return Results.Json(new JsonObject
    {
        ["Response"] = "Success",
        ["Message"] = "",
        ["HasWarning"] = false,
        ["Type"] = 100,
        ["RateLimit"] = new JsonObject(),
        ["Data"] = new JsonObject
        {
            ["Aggregated"] = false,
            ["TimeFrom"] = new DateTimeOffset(fromDay.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero).ToUnixTimeSeconds(),
            ["TimeTo"] = new DateTimeOffset(toDay.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero).ToUnixTimeSeconds(),
            ["Data"] = rows
        }
    });
});

// ---------------- Blockstream: GET /api/address/{address} (Bitcoin address balance) ----------------

app.MapGet("/api/address/{address}", (string address) =>
{
    // Only the addresses listed in the data file are known; any other gets HTTP 404.
    var wallet = data.BitcoinAddresses.FirstOrDefault(w => w.Address == address);
    if (wallet is null) return Results.Text("Address not found", "text/plain", statusCode: StatusCodes.Status404NotFound);

    // Each received or sent amount (BTC) is one transaction output, summed in satoshis.
    long Sats(decimal[] amounts) => amounts.Sum(a => (long)Math.Round(a * 100_000_000m));
    return Results.Json(new JsonObject
    {
        ["address"] = wallet.Address,
        ["chain_stats"] = new JsonObject
        {
            ["funded_txo_count"] = wallet.Received.Length,
            ["funded_txo_sum"] = Sats(wallet.Received),
            ["spent_txo_count"] = wallet.Sent.Length,
            ["spent_txo_sum"] = Sats(wallet.Sent),
            ["tx_count"] = wallet.Received.Length + wallet.Sent.Length
        },
        ["mempool_stats"] = new JsonObject
        {
            ["funded_txo_count"] = 0, ["funded_txo_sum"] = 0, ["spent_txo_count"] = 0, ["spent_txo_sum"] = 0, ["tx_count"] = 0
        }
    });
});

Console.WriteLine($"Market data stand-in on {url}: {string.Join(", ", data.Stocks.Select(s => s.Symbol))} (Alpha Vantage), " +
                  $"{string.Join(", ", data.Crypto.Select(c => $"{c.Symbol}/{c.CoingeckoId}"))} (Binance, CoinGecko, CryptoCompare), " +
                  $"{data.BitcoinAddresses.Count} bitcoin address(es) (Blockstream)");
app.Run();
return 0;

// Daily bars of a series: the last close is today's (UTC), or for stocks the latest weekday's.
// A day opens at the previous close; high and low are the larger and smaller of open and close.
static List<Bar> Bars(Series series, bool weekdaysOnly)
{
    var dates = new List<DateOnly>();
    var day = DateOnly.FromDateTime(DateTime.UtcNow);
    while (dates.Count < series.Closes.Length)
    {
        if (!weekdaysOnly || day.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday))
            dates.Add(day);
        day = day.AddDays(-1);
    }
    dates.Reverse();

    var bars = new List<Bar>(series.Closes.Length);
    for (var i = 0; i < series.Closes.Length; i++)
    {
        var close = series.Closes[i];
        var open = i == 0 ? close : series.Closes[i - 1];
        bars.Add(new Bar(dates[i], open, Math.Max(open, close), Math.Min(open, close), close, series.Volume));
    }
    return bars;
}

static string Av(decimal value) => value.ToString("0.0000", CultureInfo.InvariantCulture);

static string Bn(decimal value) => value.ToString("0.00000000", CultureInfo.InvariantCulture);

static decimal Round(decimal value, int? precision) => precision is { } digits ? Math.Round(value, digits) : value;

static string[] Split(string? list) =>
    (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(s => s.ToLowerInvariant()).ToArray();

record Bar(DateOnly Date, decimal Open, decimal High, decimal Low, decimal Close, decimal Volume);

class Series
{
    public string Symbol { get; set; } = "";
    public decimal Volume { get; set; }
    public decimal[] Closes { get; set; } = [];
}

class Coin : Series
{
    public string CoingeckoId { get; set; } = "";
    public decimal CirculatingSupply { get; set; }
}

class PriceData
{
    public Dictionary<string, decimal> Currencies { get; set; } = new();
    public List<Series> Stocks { get; set; } = [];
    public List<Coin> Crypto { get; set; } = [];
    public List<BitcoinAddress> BitcoinAddresses { get; set; } = [];
}

class BitcoinAddress
{
    public string Address { get; set; } = "";
    public decimal[] Received { get; set; } = [];
    public decimal[] Sent { get; set; } = [];
}
