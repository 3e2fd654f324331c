/*
 * Drives the static exchange client's spot, margin, listen-key and deposit-address calls against
 * the in-process Exchange that a Desk starts, on a BTCUSDT/ETHUSDT market whose clock sits on
 * candle 29. Each test opens its own Desk, so it gets a fresh stub exchange. Each test calls the
 * async client through Run, which blocks on the thread pool. Assertions read both returned values
 * and the static fields the calls fill, such as balFree, precision or historyCount. A call must
 * therefore come before the field it fills is checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace MultiStrategy.Tests
{
    /// <summary>The exchange client's spot, margin, user-stream and deposit-address calls on the stand-in.</summary>
    public class ClientTests
    {
        static Desk Open()
        {
            // BTC flat at 100, then a candle down to 97.5 that the clock reaches with Step().
            var market = new Dictionary<string, double[]> { { "BTCUSDT", Desk.Flat(100, 30).Concat(new[] { 98.0 }).ToArray() }, { "ETHUSDT", Desk.Flat(50, 31) } };
            // Start index 29 is the last candle at 100, so quotes read 100 until Step moves the
            // clock to index 30, whose low is 97.5. Candle i opens at 1699999200000 + i·60000 ms.
            var d = new Desk(market, 29);
            // A false from the symbol details call fails the test here, at setup, before any of
            // its own calls run.
            Assert.True(Run(() => Binance.GetSymbolDetailsFull()));
            return d;
        }

        /// <summary>
        /// Task.Run keeps the client's awaits off the test thread. That thread has a Windows Forms
        /// synchronization context once the form exists, and blocking on .Result there could
        /// deadlock. Failures come back wrapped in an AggregateException.
        /// </summary>
        static T Run<T>(Func<Task<T>> call)
        {
            return Task.Run(call).Result;
        }

        [Fact]
        public void SpotMarketData()
        {
            using (var d = Open())
            {
                var details = Run(() => Binance.GetSymbolDetails());
                // Symbols come back in the order Desk wrote them, and Depo holds the quote asset.
                Assert.Equal(new[] { "BTC/USDT", "ETH/USDT" }, details.Select(x => x.Base + "/" + x.Depo));
                // These tables mirror the stub's StepSize 0.001, TickSize 0.01 and MinNotional 5
                // for each symbol.
                Assert.Equal(0.001, Binance.precision["BTCUSDT"]);
                Assert.Equal(0.01, Binance.price_precision["ETHUSDT"]);
                Assert.Equal(5, Binance.minNotional["BTCUSDT"]);

                var quotes = Run(() => Binance.GetQuotes());
                // Bids equal the current close, and the ask sits one 0.01 tick above: 100 + 0.01 =
                // 100.01.
                Assert.Equal(new double?[] { 100, 50 }, quotes.Select(q => q.BidPrice));
                Assert.Equal(100.01, quotes[0].AskPrice.Value, 9);

                // The depth check below finds this resting 0.5 bid at the 99.96 level, where 1.5
                // is this 0.5 plus 1.0 the book held.
                Assert.NotEqual("", Run(() => Binance.SendOrder("BTCUSDT", "BUY", "LIMIT", 0.5, 99.955)));
                var depth = Run(() => Binance.GetLevel2Data("BTCUSDT"));
                Assert.Equal(10, depth.Bids.Count);
                Assert.Equal(10, depth.Asks.Count);
                Assert.Equal(100, depth.Bids[0].Rate);
                Assert.Equal(100.01, depth.Asks[0].Rate, 9);
                Assert.Equal(1.5, depth.Bids.Single(b => Math.Abs(b.Rate - 99.96) < 1e-9).Quantity, 9);
                // An unknown symbol gives null rather than an empty book.
                Assert.Null(Run(() => Binance.GetLevel2Data("XXXUSDT")));

                // t0 is the open of candle 0 and a whole hour in ms. The range t0+5 min to t0+15
                // min yields three 5m candles, each summing five 1m volumes of 10 to 50.
                long t0 = 1699999200000L;
                var five = Run(() => Binance.GetOHLC("BTCUSDT", "5m", t0 + 300000, t0 + 900000));
                Assert.Equal(new double[] { t0 + 300000, t0 + 600000, t0 + 900000 }, five.Select(c => c[0]));
                Assert.Equal(50, five[0][5]);
                // All minutes reached so far fall in the hour starting at t0, so one 1h candle
                // comes back. Its low, at index 3, is 99.5 because the 97.5 candle is not reached
                // yet.
                var last = Run(() => Binance.GetOHLCLast("BTCUSDT", "1h", 5));
                Assert.Single(last);
                Assert.Equal(99.5, last[0][3]);
                // An interval the client does not know gives null.
                Assert.Null(Run(() => Binance.GetOHLCLast("BTCUSDT", "7x", 5)));
            }
        }

        [Fact]
        public void AnErrorReplyIsNoQuoteAndNoServerTime()
        {
            using (var d = Open())
            {
                Assert.Equal(100, Run(() => Binance.GetQuotesFutures("BTCUSDT")).Bid);
                // An unknown symbol's error reply gives null, not a quote.
                Assert.Null(Run(() => Binance.GetQuotesFutures("XXXUSDT")));
                // Only ApiUrl moves to the /down path, after the quotes are checked.
                // TestConnection then reports no server time as an empty string, not an exception.
                FormHelper.SetStatic(typeof(Binance), "ApiUrl", d.Stub.Url + "/down");
                Assert.Equal("", Run(() => Binance.TestConnection()));
            }
        }

        [Fact]
        public void SpotAccountAndOrders()
        {
            using (var d = Open())
            {
                Assert.True(Run(() => Binance.GetBalancesAll()));
                // The spot account starts from market.json with 10000 USDT and 1 BTC.
                Assert.Equal(10000, Binance.balFree["USDT"]);
                Assert.Equal(1, Binance.balFull["BTC"]);

                string id = Run(() => Binance.SendOrder("BTCUSDT", "BUY", "LIMIT", 2, 99));
                Assert.NotEqual("", id);
                // The 2 × 99 limit buy locks 198 USDT: free drops to 9802 while the full balance
                // stays 10000.
                Assert.Equal(10000 - 198, Run(() => Binance.GetBalancesFree())["USDT"], 9);
                Assert.Equal(10000, Run(() => Binance.GetBalancesFull())["USDT"], 9);
                Assert.Equal(long.Parse(id), Run(() => Binance.GetOpenOrders()).Single().ID);
                Assert.Equal("ok", Run(() => Binance.CancelOrder("BTCUSDT", long.Parse(id))));
                // A second cancel of the same ID returns the exchange error text with -2011
                // instead of "ok".
                Assert.Contains("-2011", Run(() => Binance.CancelOrder("BTCUSDT", long.Parse(id))));
                // With no orders the list is null and ordersCount is 0. Likewise no trades gives
                // null history with historyCount 0, unlike the -1 a failed call leaves below.
                Assert.Null(Run(() => Binance.GetOpenOrders()));
                Assert.Equal(0, Binance.ordersCount);
                Assert.Null(Run(() => Binance.GetHistory("BTCUSDT")));
                Assert.Equal(0, Binance.historyCount);

                // 200 × 99 = 19800 USDT exceeds the 10000 held, so the order ID is empty and the
                // reason is left in ErrorString.
                Assert.Equal("", Run(() => Binance.SendOrder("BTCUSDT", "BUY", "LIMIT", 200, 99)));
                Assert.Contains("insufficient balance", Binance.ErrorString);

                // The market sell of 0.5 BTC fills at the 100 bid for +50 USDT. The 1 @ 99 buy
                // rests until Step reaches the candle whose low is 97.5, then fills at its own 99.
                // USDT ends at 10000 + 50 − 99 = 9951 and BTC at 1 − 0.5 + 1 = 1.5.
                Assert.NotEqual("", Run(() => Binance.SendOrderMKT("BTCUSDT", "SELL", 0.5)));
                Assert.NotEqual("", Run(() => Binance.SendOrder("BTCUSDT", "BUY", "LIMIT", 1, 99)));
                d.Stub.Step();
                Assert.True(Run(() => Binance.GetBalancesAll()));
                Assert.Equal(10000 + 50 - 99, Binance.balFree["USDT"], 9);
                Assert.Equal(1.5, Binance.balFull["BTC"], 9);
                var history = Run(() => Binance.GetHistory("BTCUSDT"));
                // History lists the sell before the buy, in the order they filled.
                Assert.Equal(new[] { false, true }, history.Select(h => h.isBuyer));
                Assert.Equal(99, history[1].Price);

                // A wrong secret makes signed calls fail with code -1022. History then reports
                // null with historyCount −1.
                Binance.Init(Desk.Key, "wrong");
                Assert.False(Run(() => Binance.GetBalancesAll()));
                Assert.Contains("-1022", Binance.ErrorString);
                Assert.Null(Run(() => Binance.GetHistory("BTCUSDT")));
                Assert.Equal(-1, Binance.historyCount);
            }
        }

        [Fact]
        public void UserDataStreamKeys()
        {
            using (var d = Open())
            {
                // A listen key is 60 characters. Once DeleteListenKey succeeds, keeping the key
                // alive fails with -1125.
                string key = Run(() => Binance.CreateListenKey());
                Assert.Equal(60, key.Length);
                Assert.Equal("{}", Run(() => Binance.KeepListenKey(key)));
                Assert.Equal("{}", Run(() => Binance.DeleteListenKey(key)));
                Assert.Contains("-1125", Run(() => Binance.KeepListenKey(key)));
                // "other" is not Desk.Key, so creating a listen key under it gives null.
                Binance.Init("other", Desk.Secret);
                Assert.Null(Run(() => Binance.CreateListenKey()));
            }
        }

        [Fact]
        public void DepositAddressBelongsToTheAccountAndAsset()
        {
            using (var d = Open())
            {
                // With no asset given the address is for BTC, and a second call returns the same
                // address.
                var btc = Run(() => Binance.GetAddress());
                Assert.True(btc.Success);
                Assert.Equal("BTC", btc.Asset);
                Assert.Equal(btc.Address, Run(() => Binance.GetAddress()).Address);
                // Under an unknown API key the call gives null instead of a result.
                Binance.Init("other", Desk.Secret);
                Assert.Null(Run(() => Binance.GetAddress()));
            }
        }

        [Fact]
        public void MarginLoansRepaysAndOrders()
        {
            using (var d = Open())
            {
                // Margin starts with 1000 USDT and MarginRatio 3, so the borrow limit is 1000 × (3
                // − 1) = 2000 USDT, or 2000 / 100 = 20 BTC at the price of 100.
                Assert.Equal(1000, Run(() => Binance.GetAccountDetailsMargin()).Assets.Single(a => a.Asset == "USDT").Free);
                Assert.Equal(2000, Run(() => Binance.GetMaxBorrow("USDT")), 9);
                Assert.Equal(20, Run(() => Binance.GetMaxBorrow("BTC")), 9);
                // Borrowing 2500 is over the 2000 limit and gives −1; an accepted loan returns a
                // positive value.
                Assert.Equal(-1, Run(() => Binance.GetLoan("USDT", 2500)));
                Assert.True(Run(() => Binance.GetLoan("USDT", 500)) > 0);
                Run(() => Binance.GetAccountDetailsMargin());
                // After borrowing 500, free is 1500, borrowed 500 and net 1500 − 500 = 1000. The
                // limit falls to 2000 − 500 = 1500.
                Assert.Equal(1500, Binance.balFreeMargin["USDT"], 9);
                Assert.Equal(500, Binance.balBorrowedMargin["USDT"], 9);
                Assert.Equal(1000, Binance.balNetMargin["USDT"], 9);
                Assert.Equal(1500, Run(() => Binance.GetMaxBorrow("USDT")), 9);
                // Repaying 600 is more than the 500 owed and gives −1; repaying 200 leaves 300.
                Assert.Equal(-1, Run(() => Binance.RepayLoan("USDT", 600)));
                Assert.True(Run(() => Binance.RepayLoan("USDT", 200)) > 0);
                Run(() => Binance.GetAccountDetailsMargin());
                Assert.Equal(300, Binance.balBorrowedMargin["USDT"], 9);
                // XRP is an asset this market does not list, so the limit is −1.
                Assert.Equal(-1, Run(() => Binance.GetMaxBorrow("XRP")));

                string id = Run(() => Binance.SendOrderMargin("BTCUSDT", "BUY", "LIMIT", 1, 99));
                Assert.NotEqual("", id);
                Run(() => Binance.GetAccountDetailsMargin());
                // The 1 @ 99 margin buy locks 99 USDT and is listed only among margin orders, not
                // spot ones.
                Assert.Equal(99, Binance.balLockedMargin["USDT"], 9);
                Assert.Single(Run(() => Binance.GetOpenOrdersMargin()));
                Assert.Null(Run(() => Binance.GetOpenOrders()));
                Assert.Equal("ok", Run(() => Binance.CancelOrderMargin("BTCUSDT", long.Parse(id))));
                // 20 × 99 = 1980 is more than the 1300 USDT free after the repay, so no ID comes
                // back. 1 @ 101 is above the 100.01 ask and fills at once, leaving one margin
                // trade and no spot history.
                Assert.Equal("", Run(() => Binance.SendOrderMargin("BTCUSDT", "BUY", "LIMIT", 20, 99)));
                Assert.NotEqual("", Run(() => Binance.SendOrderMargin("BTCUSDT", "BUY", "LIMIT", 1, 101)));
                Assert.Single(Run(() => Binance.GetHistoryMargin("BTCUSDT")));
                Assert.Null(Run(() => Binance.GetHistory("BTCUSDT")));
                Assert.Equal(0, Binance.historyCount);
            }
        }
    }
}
