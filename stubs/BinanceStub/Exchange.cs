// Stand-in for the exchange (not the exchange): its HTTP API on 127.0.0.1, with keys, signatures and the futures account.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace BinanceStub
{
    /// <summary>A refusal, sent back as {"code":…,"msg":…}.</summary>
    public class Refusal : Exception
    {
        public readonly int Code;
        public Refusal(int code, string msg) : base(msg) { Code = code; }
    }

    public class Order
    {
        public long Id;
        public string Book, Symbol, Side, Type, ClientId, Status = "NEW";
        public double Qty, Price, StopPrice, Executed;
        public long Time;
    }

    public class Trade
    {
        public long Id, OrderId, Time;
        public string Book, Symbol;
        public bool Buyer;
        public double Price, Qty, RealizedPnl;
    }

    public class Position
    {
        public double Amount, Entry;
        public int Leverage = 20;
    }

    public partial class Exchange : IDisposable
    {
        readonly object sync = new object();
        readonly HttpListener listener = new HttpListener();
        readonly string apiKey, secret;
        readonly int pace;
        Timer clock;
        public readonly Market Market;
        public readonly string Url;
        long nextOrderId, nextTradeId = 1;
        /// <summary>Every order still resting, of every book.</summary>
        readonly List<Order> resting = new List<Order>();
        readonly List<Trade> trades = new List<Trade>();
        double futuresWallet;
        readonly Dictionary<string, Position> positions = new Dictionary<string, Position>();
        /// <summary>Requests served so far.</summary>
        public int Requests;

        /// <param name="pace">milliseconds per candle; 0 leaves the clock to Step()</param>
        public Exchange(string dataDir, int port, string apiKey, string secret, int pace)
        {
            Market = new Market(dataDir);
            this.apiKey = apiKey;
            this.secret = secret;
            this.pace = pace;
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            nextOrderId = Market.File.FirstOrderId;
            futuresWallet = Market.File.FuturesUsdt;
            foreach (var s in Market.Rules.Keys) positions[s] = new Position();
            InitSpot();
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
            if (pace > 0) clock = new Timer(_ => Step(), null, pace, pace);
        }

        public void Dispose()
        {
            if (clock != null) clock.Dispose();
            listener.Close();
        }

        /// <summary>Moves the clock one candle on and matches the resting orders against the new candle.</summary>
        public void Step()
        {
            lock (sync)
            {
                if (!Market.Step()) return;
                foreach (var o in resting.ToList())
                {
                    var c = Market.Candle(o.Symbol);
                    bool buy = o.Side == "BUY";
                    if (o.Type == "LIMIT" && (buy ? c[3] <= o.Price : c[2] >= o.Price)) Fill(o, o.Price);
                    // Orders are matched against each new candle rather than an order book: a
                    // limit order fills at its own price and a triggered stop market order at
                    // exactly its stop price, whereas on Binance a triggered stop market order
                    // fills at whatever price the market gives.
                    if (o.Type == "STOP_MARKET" && (buy ? c[2] >= o.StopPrice : c[3] <= o.StopPrice)) Fill(o, o.StopPrice);
                }
            }
        }

        public int Leverage(string symbol) { lock (sync) return positions[symbol].Leverage; }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            int status = 200;
            string body;
            try
            {
                string raw = ctx.Request.RawUrl;
                int q = raw.IndexOf('?');
                string path = q < 0 ? raw : raw.Substring(0, q);
                string query = q < 0 ? "" : raw.Substring(q + 1);
                lock (sync)
                {
                    Requests++;
                    body = JsonConvert.SerializeObject(Route(ctx.Request.HttpMethod, path, query, ctx.Request.Headers["X-MBX-APIKEY"]));
                }
            }
            catch (Refusal r)
            {
                status = r.Code == -2015 ? 401 : r.Code == -1 ? 404 : 400;
                body = JsonConvert.SerializeObject(new { code = r.Code, msg = r.Message });
            }
            catch (Exception e)
            {
                status = 500;
                body = JsonConvert.SerializeObject(new { code = -1000, msg = e.Message });
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                ctx.Response.KeepAlive = false;
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch { }
        }

        static Dictionary<string, string> Parse(string query)
        {
            var d = new Dictionary<string, string>();
            foreach (var p in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int e = p.IndexOf('=');
                d[Uri.UnescapeDataString(e < 0 ? p : p.Substring(0, e))] = e < 0 ? "" : Uri.UnescapeDataString(p.Substring(e + 1));
            }
            return d;
        }

        void CheckKey(string key)
        {
            if (key != apiKey) throw new Refusal(-2015, "Invalid API-key, IP, or permissions for action.");
        }

        /// <summary>A signed call: the API key header, then the HMAC-SHA256 of the query text before "&amp;signature=".</summary>
        void CheckSigned(string query, Dictionary<string, string> p, string key)
        {
            CheckKey(key);
            int s = query.LastIndexOf("&signature=", StringComparison.Ordinal);
            if (s < 0) throw new Refusal(-1102, "Mandatory parameter 'signature' was not sent, was empty/null, or malformed.");
            using (var h = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
            {
                string sign = BitConverter.ToString(h.ComputeHash(Encoding.UTF8.GetBytes(query.Substring(0, s)))).Replace("-", "").ToLower();
                if (sign != p["signature"]) throw new Refusal(-1022, "Signature for this request is not valid.");
            }
            // Only the signature and the presence of timestamp are checked; unlike Binance, this
            // stub never refuses a stale timestamp or one outside recvWindow.
            if (!p.ContainsKey("timestamp")) throw new Refusal(-1102, "Mandatory parameter 'timestamp' was not sent, was empty/null, or malformed.");
        }

        static string Need(Dictionary<string, string> p, string name)
        {
            string v;
            if (!p.TryGetValue(name, out v) || v == "") throw new Refusal(-1102, "Mandatory parameter '" + name + "' was not sent, was empty/null, or malformed.");
            return v;
        }

        static double Number(Dictionary<string, string> p, string name)
        {
            double v;
            if (!double.TryParse(Need(p, name), NumberStyles.Float, CultureInfo.InvariantCulture, out v)) throw new Refusal(-1100, "Illegal characters found in parameter '" + name + "'.");
            return v;
        }

        SymbolRules Rules(Dictionary<string, string> p)
        {
            SymbolRules r;
            if (!Market.Rules.TryGetValue(Need(p, "symbol"), out r)) throw new Refusal(-1121, "Invalid symbol.");
            return r;
        }

        static string N(double v) { return v.ToString("0.##########", CultureInfo.InvariantCulture); }

        static bool Whole(double v, double step)
        {
            double k = v / step;
            return Math.Abs(k - Math.Round(k)) < 1e-6;
        }

        object Route(string method, string path, string query, string key)
        {
            var p = Parse(query);
            string call = method + " " + path;
            switch (call)
            {
                case "GET /api/v3/time":
                case "GET /fapi/v1/time":
                    return new { serverTime = Market.Now };
                case "GET /fapi/v1/exchangeInfo":
                    return ExchangeInfo(true);
                case "GET /fapi/v1/klines":
                    return Klines(p, 1500);
                case "GET /fapi/v1/ticker/bookTicker":
                    return p.ContainsKey("symbol") ? BookTicker(Rules(p)) : (object)Market.Rules.Values.Select(BookTicker).ToList();
                case "GET /fapi/v1/premiumIndex":
                    return p.ContainsKey("symbol") ? MarkPrice(Rules(p)) : (object)Market.Rules.Values.Select(MarkPrice).ToList();
            }
            if (path.StartsWith("/fapi/"))
            {
                CheckSigned(query, p, key);
                switch (call)
                {
                    case "GET /fapi/v1/account": return FuturesAccount();
                    case "GET /fapi/v1/positionRisk": return Market.Rules.Values.Select(PositionRisk).ToList();
                    case "GET /fapi/v1/openOrders": return OpenOrders("fut", p);
                    case "GET /fapi/v1/userTrades": return UserTrades("fut", Rules(p).Symbol);
                    case "POST /fapi/v1/leverage": return SetLeverage(p);
                    case "POST /fapi/v1/order": return OrderJson(PlaceFutures(p));
                    case "DELETE /fapi/v1/order": return OrderJson(Cancel("fut", p));
                }
            }
            return RouteSpot(call, p, query, key);
        }

        object ExchangeInfo(bool futures)
        {
            return new
            {
                timezone = "UTC",
                serverTime = Market.Now,
                symbols = Market.Rules.Values.Select(r => new
                {
                    symbol = r.Symbol,
                    status = "TRADING",
                    baseAsset = r.Base,
                    quoteAsset = r.Quote,
                    baseAssetPrecision = 8,
                    contractType = futures ? "PERPETUAL" : null,
                    filters = new object[]
                    {
                        new { filterType = "PRICE_FILTER", minPrice = N(r.TickSize), maxPrice = "1000000", tickSize = N(r.TickSize) },
                        new { filterType = "LOT_SIZE", minQty = N(r.MinQty), maxQty = "100000", stepSize = N(r.StepSize) },
                        new { filterType = "MIN_NOTIONAL", minNotional = N(r.MinNotional) },
                        new { filterType = "PERCENT_PRICE", multiplierUp = N(r.MultiplierUp), multiplierDown = N(r.MultiplierDown), multiplierDecimal = "4" }
                    }
                }).ToList()
            };
        }

        object Klines(Dictionary<string, string> p, int max)
        {
            var r = Rules(p);
            long ms = Market.IntervalMs(Need(p, "interval"));
            if (ms == 0) throw new Refusal(-1120, "Invalid interval.");
            int limit = p.ContainsKey("limit") ? (int)Number(p, "limit") : 500;
            if (limit <= 0 || limit > max) throw new Refusal(-1130, "Invalid data sent for a parameter.");
            long start = p.ContainsKey("startTime") ? (long)Number(p, "startTime") : 0;
            long end = p.ContainsKey("endTime") ? (long)Number(p, "endTime") : long.MaxValue;
            // Each candle reports one trade and zero taker volumes, where Binance gives the real
            // counts.
            return Market.Klines(r.Symbol, ms, start, end, limit)
                .Select(g => new object[] { (long)g[0], N(g[1]), N(g[2]), N(g[3]), N(g[4]), N(g[5]), (long)g[6], N(g[5] * g[4]), 1, "0", "0", "0" }).ToList();
        }

        object BookTicker(SymbolRules r)
        {
            double close = Market.Close(r.Symbol);
            double vol = Market.Candle(r.Symbol)[5];
            // The bid is the last close and the ask is one tick above it, both sized at the candle
            // volume, instead of Binance's live best prices.
            return new { symbol = r.Symbol, bidPrice = N(close), bidQty = N(vol), askPrice = N(close + r.TickSize), askQty = N(vol), time = Market.Now };
        }

        object MarkPrice(SymbolRules r)
        {
            // Mark price and index price both equal the last close and the funding rate is always
            // zero, while Binance derives each of these separately.
            return new { symbol = r.Symbol, markPrice = N(Market.Close(r.Symbol)), indexPrice = N(Market.Close(r.Symbol)), lastFundingRate = "0", time = Market.Now };
        }

        // ---------------- futures account ----------------

        double Unrealized(string symbol)
        {
            var ps = positions[symbol];
            return ps.Amount * (Market.Close(symbol) - ps.Entry);
        }

        /// <summary>The initial margin of an order: only the part that would grow the position needs it.</summary>
        double OrderMargin(string symbol, string side, double qty, double price)
        {
            var ps = positions[symbol];
            double signed = side == "BUY" ? qty : -qty;
            double grows = Math.Sign(signed) == -Math.Sign(ps.Amount) ? Math.Max(0, qty - Math.Abs(ps.Amount)) : qty;
            return grows * price / ps.Leverage;
        }

        double OpenOrderMargin()
        {
            return resting.Where(o => o.Book == "fut").Sum(o => OrderMargin(o.Symbol, o.Side, o.Qty, o.Type == "LIMIT" ? o.Price : o.StopPrice));
        }

        double PositionMargin()
        {
            return positions.Sum(x => Math.Abs(x.Value.Amount) * Market.Close(x.Key) / x.Value.Leverage);
        }

        double Available()
        {
            return futuresWallet + positions.Keys.Sum(Unrealized) - PositionMargin() - OpenOrderMargin();
        }

        object FuturesAccount()
        {
            double unrealized = positions.Keys.Sum(Unrealized);
            double posMargin = PositionMargin(), ordMargin = OpenOrderMargin();
            return new
            {
                totalInitialMargin = N(posMargin + ordMargin),
                totalMaintMargin = "0",
                totalWalletBalance = N(futuresWallet),
                totalUnrealizedProfit = N(unrealized),
                totalMarginBalance = N(futuresWallet + unrealized),
                totalPositionInitialMargin = N(posMargin),
                totalOpenOrderInitialMargin = N(ordMargin),
                availableBalance = N(Available()),
                assets = new[] { new { asset = "USDT", walletBalance = N(futuresWallet), unrealizedProfit = N(unrealized), marginBalance = N(futuresWallet + unrealized), positionInitialMargin = N(posMargin), openOrderInitialMargin = N(ordMargin), availableBalance = N(Available()) } },
                positions = Market.Rules.Values.Select(PositionRisk).ToList()
            };
        }

        object PositionRisk(SymbolRules r)
        {
            var ps = positions[r.Symbol];
            // The liquidation price is always zero and every position is cross margin in one-way
            // mode; Binance computes the liquidation price and also offers isolated margin and
            // hedge mode.
            return new { symbol = r.Symbol, positionAmt = N(ps.Amount), entryPrice = N(ps.Entry), markPrice = N(Market.Close(r.Symbol)), unRealizedProfit = N(Unrealized(r.Symbol)), liquidationPrice = "0", leverage = ps.Leverage.ToString(), marginType = "cross", positionSide = "BOTH", notional = N(ps.Amount * Market.Close(r.Symbol)) };
        }

        object SetLeverage(Dictionary<string, string> p)
        {
            var r = Rules(p);
            int lev = (int)Number(p, "leverage");
            // Any symbol accepts leverage from 1 to 125 here, whereas Binance caps it per symbol
            // by notional bracket.
            if (lev < 1 || lev > 125) throw new Refusal(-4028, "Leverage " + lev + " is not valid");
            positions[r.Symbol].Leverage = lev;
            return new { leverage = lev, maxNotionalValue = "1000000", symbol = r.Symbol };
        }

        /// <summary>Checks the quantity and, where given, the price against the symbol's steps.</summary>
        static void CheckSteps(SymbolRules r, double qty, double price)
        {
            if (qty <= 0 || !Whole(qty, r.StepSize)) throw new Refusal(-1111, "Precision is over the maximum defined for this asset.");
            if (qty < r.MinQty - 1e-12) throw new Refusal(-1013, "Filter failure: LOT_SIZE");
            if (price >= 0 && (price <= 0 || !Whole(price, r.TickSize))) throw new Refusal(-4014, "Price not increased by tick size.");
        }

        Order NewOrder(string book, SymbolRules r, Dictionary<string, string> p)
        {
            string side = Need(p, "side");
            if (side != "BUY" && side != "SELL") throw new Refusal(-1117, "Invalid side.");
            var o = new Order { Id = nextOrderId++, Book = book, Symbol = r.Symbol, Side = side, Type = Need(p, "type"), Qty = Number(p, "quantity"), Time = Market.Now };
            o.ClientId = p.ContainsKey("newClientOrderId") ? p["newClientOrderId"] : "stub" + o.Id;
            // Only LIMIT with GTC, MARKET and, on futures, STOP_MARKET are accepted; Binance also
            // takes other order types and other time-in-force values.
            if (o.Type == "LIMIT")
            {
                if (Need(p, "timeInForce") != "GTC") throw new Refusal(-1115, "Invalid timeInForce.");
                o.Price = Number(p, "price");
            }
            else if (o.Type == "STOP_MARKET" && book == "fut") o.StopPrice = Number(p, "stopPrice");
            else if (o.Type != "MARKET") throw new Refusal(-1116, "Invalid orderType.");
            CheckSteps(r, o.Qty, o.Type == "LIMIT" ? o.Price : o.Type == "STOP_MARKET" ? o.StopPrice : -1);
            return o;
        }

        Order PlaceFutures(Dictionary<string, string> p)
        {
            var r = Rules(p);
            var o = NewOrder("fut", r, p);
            double close = Market.Close(r.Symbol);
            bool buy = o.Side == "BUY";
            if (o.Type == "LIMIT")
            {
                if (o.Price > close * r.MultiplierUp) throw new Refusal(-4016, "Limit price can't be higher than " + N(close * r.MultiplierUp) + ".");
                if (o.Price < close * r.MultiplierDown) throw new Refusal(-4024, "Limit price can't be lower than " + N(close * r.MultiplierDown) + ".");
            }
            if (o.Type == "STOP_MARKET" && (buy ? o.StopPrice <= close : o.StopPrice >= close)) throw new Refusal(-2021, "Order would immediately trigger.");
            double price = o.Type == "LIMIT" ? o.Price : o.Type == "STOP_MARKET" ? o.StopPrice : close;
            if (OrderMargin(r.Symbol, o.Side, o.Qty, price) > Available() + 1e-9) throw new Refusal(-2019, "Margin is insufficient.");
            if (o.Type == "MARKET" || (o.Type == "LIMIT" && (buy ? o.Price >= close : o.Price <= close))) Fill(o, close);
            else resting.Add(o);
            return o;
        }

        /// <summary>Fills an order whole at the price and books it to its account.</summary>
        void Fill(Order o, double price)
        {
            // The whole quantity fills in one trade, so an order is never partly filled here, as
            // it can be on Binance.
            resting.Remove(o);
            o.Status = "FILLED";
            o.Executed = o.Qty;
            if (o.Type == "MARKET") o.Price = price;
            var t = new Trade { Id = nextTradeId++, OrderId = o.Id, Book = o.Book, Symbol = o.Symbol, Buyer = o.Side == "BUY", Price = price, Qty = o.Qty, Time = Market.Now };
            if (o.Book == "fut") t.RealizedPnl = FillFutures(o.Symbol, t.Buyer ? o.Qty : -o.Qty, price);
            else FillSpot(o, price);
            trades.Add(t);
        }

        /// <summary>One-way position: a fill against it realises profit into the wallet, the rest opens or grows it.</summary>
        double FillFutures(string symbol, double signed, double price)
        {
            var ps = positions[symbol];
            double pnl = 0;
            if (ps.Amount != 0 && Math.Sign(signed) != Math.Sign(ps.Amount))
            {
                double closing = Math.Min(Math.Abs(signed), Math.Abs(ps.Amount));
                pnl = closing * (price - ps.Entry) * Math.Sign(ps.Amount);
                futuresWallet += pnl;
                double left = ps.Amount + signed;
                if (Math.Abs(left) < 1e-12) { ps.Amount = 0; ps.Entry = 0; }
                else if (Math.Sign(left) == Math.Sign(ps.Amount)) ps.Amount = left;
                else { ps.Amount = left; ps.Entry = price; }
            }
            else
            {
                double amount = ps.Amount + signed;
                ps.Entry = (Math.Abs(ps.Amount) * ps.Entry + Math.Abs(signed) * price) / Math.Abs(amount);
                ps.Amount = amount;
            }
            return pnl;
        }

        Order Cancel(string book, Dictionary<string, string> p)
        {
            var r = Rules(p);
            long id = (long)Number(p, "orderId");
            var o = resting.FirstOrDefault(x => x.Book == book && x.Symbol == r.Symbol && x.Id == id);
            if (o == null) throw new Refusal(-2011, "Unknown order sent.");
            resting.Remove(o);
            o.Status = "CANCELED";
            return o;
        }

        static object OrderJson(Order o)
        {
            return new { orderId = o.Id, symbol = o.Symbol, status = o.Status, clientOrderId = o.ClientId, price = N(o.Price), avgPrice = N(o.Executed > 0 ? o.Price : 0), origQty = N(o.Qty), executedQty = N(o.Executed), type = o.Type, side = o.Side, stopPrice = N(o.StopPrice), timeInForce = "GTC", time = o.Time, updateTime = o.Time, transactTime = o.Time };
        }

        object OpenOrders(string book, Dictionary<string, string> p)
        {
            string symbol = p.ContainsKey("symbol") ? Rules(p).Symbol : null;
            return resting.Where(o => o.Book == book && (symbol == null || o.Symbol == symbol)).Select(OrderJson).ToList();
        }

        object UserTrades(string book, string symbol)
        {
            // Commission is always zero and no fill counts as maker, unlike Binance, which charges
            // fees and marks maker fills.
            return trades.Where(t => t.Book == book && t.Symbol == symbol).Select(t => new
            {
                symbol = t.Symbol, id = t.Id, orderId = t.OrderId, side = t.Buyer ? "BUY" : "SELL", price = N(t.Price), qty = N(t.Qty),
                quoteQty = N(t.Price * t.Qty), realizedPnl = N(t.RealizedPnl), commission = "0", commissionAsset = "USDT", time = t.Time,
                buyer = t.Buyer, isBuyer = t.Buyer, maker = false, isMaker = false
            }).ToList();
        }
    }
}
