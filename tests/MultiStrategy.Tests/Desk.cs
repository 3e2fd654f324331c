using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using BinanceStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MultiStrategy.Tests
{
    /// <summary>
    /// The form started the way the program starts it, pointed at the exchange stand-in, which
    /// runs in-process on a market of the test's own.
    /// </summary>
    sealed class Desk : IDisposable
    {
        public const string Key = "test-key", Secret = "test-secret";
        public readonly Exchange Stub;
        public readonly Form1 Form;
        readonly string dir;

        /// <param name="closes">per symbol, the closes oldest first; each candle spans close ± 0.5</param>
        /// <param name="start">index of the candle the clock starts on; later ones come with Step()</param>
        public Desk(Dictionary<string, double[]> closes, int start, long firstOrderId = 1, double usdt = 100000)
        {
            dir = Path.Combine(Path.GetTempPath(), "stub" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var symbols = new List<object>();
            foreach (var kv in closes)
            {
                var lines = kv.Value.Select((c, i) => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{1},10", 1699999200000L + i * 60000L, c, c + 0.5, c - 0.5));
                File.WriteAllLines(Path.Combine(dir, kv.Key + ".csv"), lines);
                symbols.Add(new { Symbol = kv.Key, Base = kv.Key.Replace("USDT", ""), Quote = "USDT", StepSize = 0.001, MinQty = 0.001, TickSize = 0.01, MinNotional = 5, MultiplierUp = 1.1, MultiplierDown = 0.9 });
            }
            File.WriteAllText(Path.Combine(dir, "market.json"), Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                Symbols = symbols, Start = start, FirstOrderId = firstOrderId, FuturesUsdt = usdt,
                Spot = new Dictionary<string, double> { { "USDT", 10000 }, { "BTC", 1 } },
                Margin = new Dictionary<string, double> { { "USDT", 1000 } }, MarginRatio = 3
            }));
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Stub = new Exchange(dir, port, Key, Secret, 0);
            Stub.Start();
            FormHelper.SetStatic(typeof(Binance), "ApiUrl", Stub.Url);
            FormHelper.SetStatic(typeof(Binance), "ApiUrlFut", Stub.Url);
            Form = new Form1();
            // The shown program has its window; with one, the trading thread's log and lists go through Invoke as there.
            Form.Handle.ToString();
            Form.Set("tablefile", Path.Combine(dir, "table.option"));
            Form.Call("Form1_Load", null, EventArgs.Empty);
            FormHelper.WaitFor(() => Log.Contains("Лицензия"));
        }

        /// <summary>A flat market at the price, n candles long.</summary>
        public static double[] Flat(double price, int n)
        {
            return Enumerable.Repeat(price, n).ToArray();
        }

        public string Log { get { return Form.Get<RichTextBox>("richTextBox1").Text; } }

        public DataGridView Grid { get { return Form.Get<DataGridView>("dataGridView1"); } }

        /// <summary>A table row: 1m, entry and exit periods 3, no exit, no add-ons, volume 1, leverage 10; then name=value changes by column index.</summary>
        public void AddRow(string symbol, string entry, params string[] changes)
        {
            var row = new[] { symbol, "False", "True", "True", "1m", "3", entry, "0", "0", "0", "3", "No", "0", "0", "0", "0", "0", "0", "NoOrders", "0", "0", "0", "1", "1", "10" };
            foreach (var c in changes)
            {
                var kv = c.Split('=');
                row[int.Parse(kv[0])] = kv[1];
            }
            Grid.Rows.Add(row);
        }

        /// <summary>Presses Start and waits for the first pass.</summary>
        public void Start()
        {
            int before = Ends();
            Form.Call("button2_Click", null, EventArgs.Empty);
            FormHelper.WaitFor(() => Ends() > before && !Form.Get<bool>("isCalc"));
        }

        /// <summary>One timer tick: a trading pass, waited for.</summary>
        public void Pass()
        {
            int before = Ends();
            Form.Call("timer1_Tick", null, EventArgs.Empty);
            FormHelper.WaitFor(() => Ends() > before && !Form.Get<bool>("isCalc"));
        }

        int Ends()
        {
            string log = Log;
            return Count(log, "-== Обход завершен ==-") + Count(log, "Время демо вышло");
        }

        static int Count(string text, string part)
        {
            int n = 0;
            for (int i = text.IndexOf(part); i >= 0; i = text.IndexOf(part, i + 1)) n++;
            return n;
        }

        /// <summary>Clicks a button whose handler is async and waits until the log shows the text.</summary>
        public void Click(string handler, string until)
        {
            int before = Count(Log, until);
            Form.Call(handler, null, EventArgs.Empty);
            FormHelper.WaitFor(() => Count(Log, until) > before);
        }

        public List<Binance.OpenOrders> Orders(string symbol)
        {
            var all = System.Threading.Tasks.Task.Run(() => Binance.GetOpenOrdersFutures()).Result ?? new List<Binance.OpenOrders>();
            return all.Where(o => o.Symbol == symbol).OrderBy(o => o.ID).ToList();
        }

        /// <summary>The symbol's resting orders as "SIDE TYPE price x quantity", sorted.</summary>
        public string[] Book(string symbol)
        {
            return Orders(symbol).Select(o => o.Side + " " + o.Type + " " + (o.Type == "LIMIT" ? o.Price : o.StopPrice) + " x " + o.Quantity).OrderBy(x => x).ToArray();
        }

        /// <summary>Sends an order through the program's client, as a position or a stray order of the test's own.</summary>
        public static void Send(Func<System.Threading.Tasks.Task<string>> order)
        {
            Assert.NotEqual("", System.Threading.Tasks.Task.Run(order).Result);
        }

        public double Position(string symbol)
        {
            return System.Threading.Tasks.Task.Run(() => Binance.GetOpenPosFutures()).Result.First(p => p.Symbol == symbol).Amount;
        }

        public void Dispose()
        {
            Form.Dispose();
            Stub.Dispose();
            try { Directory.Delete(dir, true); } catch { }
        }
    }
}
