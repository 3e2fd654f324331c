// Stand-in for the exchange (not the exchange): spot, margin, user-stream and deposit-address calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BinanceStub
{
    /// <summary>
    /// Keeps separate spot and margin balances per asset, seeded from market.json, and answers the
    /// exchange's spot, margin, user-stream and deposit-address calls from them. Placing an order
    /// moves its cost from Free to Locked and records it in held under the order id. A fill or a
    /// cancel then returns that recorded amount and removes the entry.
    /// </summary>
    public class Balance
    {
        public double Free, Locked, Borrowed;
    }

    public partial class Exchange
    {
        /// <summary>Balances per asset of the spot ("spot") and margin ("margin") accounts, kept apart.</summary>
        readonly Dictionary<string, Dictionary<string, Balance>> wallets = new Dictionary<string, Dictionary<string, Balance>>();
        readonly HashSet<string> listenKeys = new HashSet<string>();
        /// <summary>Funds each resting spot or margin order holds: quote for a buy, base for a sell.</summary>
        readonly Dictionary<long, double> held = new Dictionary<long, double>();
        long nextTranId = 1;

        void InitSpot()
        {
            wallets["spot"] = Assets().ToDictionary(a => a, a => new Balance { Free = Start(Market.File.Spot, a) });
            wallets["margin"] = Assets().ToDictionary(a => a, a => new Balance { Free = Start(Market.File.Margin, a) });
        }

        static double Start(Dictionary<string, double> file, string asset)
        {
            double v;
            return file != null && file.TryGetValue(asset, out v) ? v : 0;
        }

        IEnumerable<string> Assets()
        {
            return Market.Rules.Values.SelectMany(r => new[] { r.Base, r.Quote }).Distinct();
        }

        /// <summary>An asset's price in USDT at the clock.</summary>
        double Price(string asset)
        {
            if (asset == "USDT") return 1;
            var r = Market.Rules.Values.FirstOrDefault(x => x.Base == asset && x.Quote == "USDT");
            return r == null ? 0 : Market.Close(r.Symbol);
        }

        Balance Bal(string book, string asset)
        {
            Balance b;
            if (!wallets[book].TryGetValue(asset, out b)) throw new Refusal(-3027, "Not a valid margin asset.");
            return b;
        }

        object RouteSpot(string call, Dictionary<string, string> p, string query, string key)
        {
            switch (call)
            {
                case "GET /api/v3/exchangeInfo": return ExchangeInfo(false);
                case "GET /api/v3/ticker/bookTicker":
                    return p.ContainsKey("symbol") ? BookTicker(Rules(p)) : (object)Market.Rules.Values.Select(BookTicker).ToList();
                case "GET /api/v3/depth": return Depth(p);
                case "GET /api/v3/klines": return Klines(p, 1000);
                case "POST /api/v3/userDataStream":
                    CheckKey(key);
                    string listenKey;
                    using (var rng = RandomNumberGenerator.Create())
                    {
                        var bytes = new byte[30];
                        rng.GetBytes(bytes);
                        listenKey = BitConverter.ToString(bytes).Replace("-", "");
                    }
                    listenKeys.Add(listenKey);
                    return new { listenKey };
                // Keepalive only checks that the key exists, and keys here never expire, whereas
                // Binance drops a listen key that gets no keepalive for 60 minutes.
                case "PUT /api/v3/userDataStream":
                case "DELETE /api/v3/userDataStream":
                    CheckKey(key);
                    if (!listenKeys.Contains(Need(p, "listenKey"))) throw new Refusal(-1125, "This listenKey does not exist.");
                    if (call.StartsWith("DELETE")) listenKeys.Remove(p["listenKey"]);
                    return new { };
            }
            if (!call.Contains(" /api/v3/") && !call.Contains(" /sapi/v1/margin/") && !call.Contains(" /wapi/v3/")) throw new Refusal(-1, "Unknown path " + call);
            CheckSigned(query, p, key);
            switch (call)
            {
                case "GET /api/v3/account":
                    // Commissions show as zero and FillSpot takes no fee, unlike Binance, which
                    // charges a trading commission on fills.
                    return new { makerCommission = 0, takerCommission = 0, canTrade = true, balances = wallets["spot"].Select(b => new { asset = b.Key, free = N(b.Value.Free), locked = N(b.Value.Locked) }).ToList() };
                case "POST /api/v3/order": return OrderJson(PlaceSpot("spot", p));
                case "DELETE /api/v3/order": return OrderJson(CancelSpot("spot", p));
                case "GET /api/v3/openOrders": return OpenOrders("spot", p);
                case "GET /api/v3/myTrades": return UserTrades("spot", Rules(p).Symbol);
                case "GET /wapi/v3/depositAddress.html": return DepositAddress(Need(p, "asset"));
                case "GET /sapi/v1/margin/account": return MarginAccount();
                case "GET /sapi/v1/margin/maxBorrowable": return new { amount = N(MaxBorrowable(Need(p, "asset"))), borrowLimit = "0" };
                case "POST /sapi/v1/margin/loan": return Loan(Need(p, "asset"), Number(p, "amount"));
                case "POST /sapi/v1/margin/repay": return Repay(Need(p, "asset"), Number(p, "amount"));
                case "POST /sapi/v1/margin/order": return OrderJson(PlaceSpot("margin", p));
                case "DELETE /sapi/v1/margin/order": return OrderJson(CancelSpot("margin", p));
                case "GET /sapi/v1/margin/openOrders": return OpenOrders("margin", p);
                case "GET /sapi/v1/margin/myTrades": return UserTrades("margin", Rules(p).Symbol);
            }
            throw new Refusal(-1, "Unknown path " + call);
        }

        /// <summary>Up to limit levels a side: the current candle's close spread by ticks, with the account's own resting limits added in.</summary>
        object Depth(Dictionary<string, string> p)
        {
            var r = Rules(p);
            int limit = p.ContainsKey("limit") ? (int)Number(p, "limit") : 100;
            double close = Market.Close(r.Symbol), level = Market.Candle(r.Symbol)[5] / 10;
            var bids = new SortedDictionary<double, double>();
            var asks = new SortedDictionary<double, double>();
            for (int k = 0; k < limit; k++)
            {
                bids[Math.Round(close - k * r.TickSize, 10)] = level;
                asks[Math.Round(close + (k + 1) * r.TickSize, 10)] = level;
            }
            foreach (var o in resting.Where(x => x.Book != "fut" && x.Symbol == r.Symbol))
            {
                var side = o.Side == "BUY" ? bids : asks;
                double q;
                side.TryGetValue(o.Price, out q);
                side[o.Price] = q + o.Qty;
            }
            return new
            {
                lastUpdateId = Requests,
                bids = bids.Reverse().Take(limit).Select(x => new[] { N(x.Key), N(x.Value) }).ToList(),
                asks = asks.Take(limit).Select(x => new[] { N(x.Key), N(x.Value) }).ToList()
            };
        }

        /// <summary>A spot or margin order: its funds are held until it fills or is cancelled.</summary>
        Order PlaceSpot(string book, Dictionary<string, string> p)
        {
            var r = Rules(p);
            var o = NewOrder(book, r, p);
            double close = Market.Close(r.Symbol);
            bool buy = o.Side == "BUY";
            double need = buy ? o.Qty * (o.Type == "LIMIT" ? o.Price : close) : o.Qty;
            var b = Bal(book, buy ? r.Quote : r.Base);
            if (b.Free < need - 1e-9) throw new Refusal(-2010, "Account has insufficient balance for requested action.");
            b.Free -= need;
            b.Locked += need;
            held[o.Id] = need;
            if (o.Type == "MARKET" || (buy ? o.Price >= close : o.Price <= close)) Fill(o, close);
            else resting.Add(o);
            return o;
        }

        /// <summary>Releases what the order held and moves the filled funds.</summary>
        void FillSpot(Order o, double price)
        {
            var r = Market.Rules[o.Symbol];
            double h = held[o.Id];
            held.Remove(o.Id);
            if (o.Side == "BUY")
            {
                Bal(o.Book, r.Quote).Locked -= h;
                Bal(o.Book, r.Quote).Free += h - o.Qty * price;
                Bal(o.Book, r.Base).Free += o.Qty;
            }
            else
            {
                Bal(o.Book, r.Base).Locked -= h;
                Bal(o.Book, r.Quote).Free += o.Qty * price;
            }
        }

        Order CancelSpot(string book, Dictionary<string, string> p)
        {
            var o = Cancel(book, p);
            var r = Market.Rules[o.Symbol];
            var b = Bal(book, o.Side == "BUY" ? r.Quote : r.Base);
            b.Locked -= held[o.Id];
            b.Free += held[o.Id];
            held.Remove(o.Id);
            return o;
        }

        /// <summary>An address that belongs to this account (its API key) and the asset.</summary>
        object DepositAddress(string asset)
        {
            if (!Assets().Contains(asset)) throw new Refusal(-1121, "Invalid asset.");
            using (var sha = SHA256.Create())
            {
                // The address is built from a hash of the API key and the asset, so it is not a
                // real chain address, unlike the ones Binance returns.
                string hash = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(apiKey + "/" + asset))).Replace("-", "").ToLower();
                return new { address = "stub" + hash.Substring(0, 30), success = true, addressTag = "", asset };
            }
        }

        double MarginValue(Func<Balance, double> part)
        {
            return wallets["margin"].Sum(x => part(x.Value) * Price(x.Key));
        }

        object MarginAccount()
        {
            double assets = MarginValue(b => b.Free + b.Locked), debt = MarginValue(b => b.Borrowed), btc = Price("BTC");
            // Interest always shows as zero and never builds up on borrowed amounts, unlike
            // Binance margin loans, which accrue interest.
            return new
            {
                borrowEnabled = true,
                marginLevel = N(debt > 0 ? assets / debt : 999),
                totalAssetOfBtc = N(btc > 0 ? assets / btc : 0),
                totalLiabilityOfBtc = N(btc > 0 ? debt / btc : 0),
                totalNetAssetOfBtc = N(btc > 0 ? (assets - debt) / btc : 0),
                userAssets = wallets["margin"].Select(x => new { asset = x.Key, borrowed = N(x.Value.Borrowed), free = N(x.Value.Free), interest = "0", locked = N(x.Value.Locked), netAsset = N(x.Value.Free + x.Value.Locked - x.Value.Borrowed) }).ToList()
            };
        }

        /// <summary>What the net value allows at the margin ratio, less what is already borrowed, in the asset.</summary>
        double MaxBorrowable(string asset)
        {
            Bal("margin", asset);
            double net = MarginValue(b => b.Free + b.Locked - b.Borrowed), debt = MarginValue(b => b.Borrowed);
            double price = Price(asset);
            return price <= 0 ? 0 : Math.Max(0, net * (Market.File.MarginRatio - 1) - debt) / price;
        }

        object Loan(string asset, double amount)
        {
            if (amount <= 0 || amount > MaxBorrowable(asset) + 1e-9) throw new Refusal(-3006, "Your borrow amount has exceed maximum borrow amount.");
            var b = Bal("margin", asset);
            b.Free += amount;
            b.Borrowed += amount;
            return new { tranId = nextTranId++ };
        }

        object Repay(string asset, double amount)
        {
            var b = Bal("margin", asset);
            if (amount <= 0 || amount > b.Borrowed + 1e-9) throw new Refusal(-3015, "Repay amount exceeds borrow amount.");
            if (amount > b.Free + 1e-9) throw new Refusal(-3041, "Balance is not enough");
            b.Free -= amount;
            b.Borrowed -= amount;
            return new { tranId = nextTranId++ };
        }
    }
}
