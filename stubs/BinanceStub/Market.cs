// Stand-in for the exchange (not the exchange): the market it serves, 1-minute candles read from data files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace BinanceStub
{
    /// <summary>A symbol's trading rules, as market.json gives them.</summary>
    public class SymbolRules
    {
        public string Symbol, Base, Quote;
        public double StepSize, MinQty, TickSize, MinNotional, MultiplierUp, MultiplierDown;
    }

    /// <summary>market.json: the symbols, the clock's first candle and the accounts' starting balances.</summary>
    public class MarketFile
    {
        public List<SymbolRules> Symbols = new List<SymbolRules>();
        public int Start;
        public long FirstOrderId = 1;
        public double FuturesUsdt;
        public Dictionary<string, double> Spot = new Dictionary<string, double>();
        public Dictionary<string, double> Margin = new Dictionary<string, double>();
        public double MarginRatio = 3;
    }

    /// <summary>
    /// The candles of every symbol on one time grid, and the clock: the index of the current candle.
    /// SYMBOL.csv holds one candle a line, oldest first: open time (ms), open, high, low, close, volume.
    /// </summary>
    public class Market
    {
        public readonly MarketFile File;
        public readonly Dictionary<string, SymbolRules> Rules = new Dictionary<string, SymbolRules>();
        readonly Dictionary<string, List<double[]>> candles = new Dictionary<string, List<double[]>>();
        public int Current;

        public Market(string dir)
        {
            File = JsonConvert.DeserializeObject<MarketFile>(System.IO.File.ReadAllText(Path.Combine(dir, "market.json")));
            foreach (var r in File.Symbols)
            {
                Rules[r.Symbol] = r;
                candles[r.Symbol] = System.IO.File.ReadAllLines(Path.Combine(dir, r.Symbol + ".csv"))
                    .Where(l => l.Trim() != "" && char.IsDigit(l.Trim()[0]))
                    .Select(l => l.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray()).ToList();
            }
            Current = Math.Min(File.Start, Count - 1);
        }

        public int Count { get { return candles.Values.Min(c => c.Count); } }

        /// <summary>The clock: the open time of the current candle.</summary>
        public long Now { get { return (long)candles.Values.First()[Current][0]; } }

        public double[] Candle(string symbol) { return candles[symbol][Current]; }

        public double Close(string symbol) { return candles[symbol][Current][4]; }

        /// <summary>Moves the clock one candle on; false at the end of the data.</summary>
        public bool Step()
        {
            if (Current + 1 >= Count) return false;
            Current++;
            return true;
        }

        /// <summary>Interval text (1m, 4h, 1d, 1w...) in milliseconds, or 0 when it is unknown.</summary>
        public static long IntervalMs(string interval)
        {
            if (string.IsNullOrEmpty(interval) || interval.Length < 2) return 0;
            int n;
            if (!int.TryParse(interval.Substring(0, interval.Length - 1), out n) || n <= 0) return 0;
            switch (interval[interval.Length - 1])
            {
                case 'm': return n * 60000L;
                case 'h': return n * 3600000L;
                case 'd': return n * 86400000L;
                case 'w': return n * 7 * 86400000L;
                default: return 0;
            }
        }

        /// <summary>
        /// The 1-minute candles up to the clock grouped into the interval, oldest first; the newest
        /// group is still open. Weeks start on Monday, as the exchange's do.
        /// </summary>
        public List<double[]> Klines(string symbol, long ms, long start, long end, int limit)
        {
            long shift = ms % (7 * 86400000L) == 0 ? 4 * 86400000L : 0;
            var groups = new List<double[]>();
            var list = candles[symbol];
            for (int i = 0; i <= Current; i++)
            {
                var c = list[i];
                long open = (long)Math.Floor((c[0] - shift) / ms) * ms + shift;
                var g = groups.Count > 0 ? groups[groups.Count - 1] : null;
                if (g == null || (long)g[0] != open)
                    groups.Add(new double[] { open, c[1], c[2], c[3], c[4], c[5], open + ms - 1 });
                else
                {
                    g[2] = Math.Max(g[2], c[2]);
                    g[3] = Math.Min(g[3], c[3]);
                    g[4] = c[4];
                    g[5] += c[5];
                }
            }
            var chosen = groups.Where(g => g[0] >= start && g[0] <= end).ToList();
            return start > 0 ? chosen.Take(limit).ToList() : chosen.Skip(Math.Max(0, chosen.Count - limit)).ToList();
        }
    }
}
