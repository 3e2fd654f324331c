// Stand-in for the exchange (not the exchange): serves its HTTP API on 127.0.0.1 from the candles in data/.
using System;
using System.IO;
using System.Threading;

namespace BinanceStub
{
    static class Program
    {
        /// <summary>
        /// BinanceStub PORT API_KEY API_SECRET [MS_PER_CANDLE [DATA_DIR]]
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: BinanceStub PORT API_KEY API_SECRET [MS_PER_CANDLE [DATA_DIR]]");
                return 2;
            }
            int pace = args.Length > 3 ? int.Parse(args[3]) : 10000;
            string data = args.Length > 4 ? args[4] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            var exchange = new Exchange(data, int.Parse(args[0]), args[1], args[2], pace);
            exchange.Start();
            Console.WriteLine("Exchange stand-in on " + exchange.Url + ", one candle every " + pace + " ms");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
