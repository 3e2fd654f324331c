/*
 * Runs whole trading passes over canned price series and checks the resulting orders and
 * positions. Market builds the series and Open wraps them with isDemo off. Rows are added with
 * column=value overrides, and Start runs the pass before the book or position is read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace MultiStrategy.Tests
{
    /// <summary>The rules a trading pass rests on, run through Start and the timer on the exchange stand-in.</summary>
    public class TradingTests
    {
        static Dictionary<string, double[]> Market(params double[] btcTail)
        {
            // ETH gets as many bars as BTC, so both series keep the same length.
            return new Dictionary<string, double[]> { { "BTCUSDT", Desk.Flat(100, 30).Concat(btcTail).ToArray() }, { "ETHUSDT", Desk.Flat(50, 30 + btcTail.Length) } };
        }

        static Desk Open(Dictionary<string, double[]> market)
        {
            // The second argument is the last index of the BTC series.
            var d = new Desk(market, market["BTCUSDT"].Length - 1);
            d.Form.Set("isDemo", false);
            return d;
        }

        [Fact]
        public void EntryKindsPlaceTheirOrders()
        {
            using (var d = Open(Market()))
            {
                d.AddRow("BTCUSDT", "PriceChannel_Up");
                d.AddRow("ETHUSDT", "PriceChannel_Down");
                d.Start();
                // On flat prices the edges are 99.5 and 100.5 for BTC and 49.5 and 50.5 for ETH.
                // The Up kind brackets them with stop orders, and the Down kind rests limits at
                // the same edges in the opposite direction.
                Assert.Equal(new[] { "BUY STOP_MARKET 100.5 x 1", "SELL STOP_MARKET 99.5 x 1" }, d.Book("BTCUSDT"));
                Assert.Equal(new[] { "BUY LIMIT 49.5 x 1", "SELL LIMIT 50.5 x 1" }, d.Book("ETHUSDT"));
            }
            using (var d = Open(Market(99, 105, 105)))
            {
                d.AddRow("BTCUSDT", "SMA Cross", "5=2", "7=4");
                d.Start();
                Assert.Equal(1, d.Position("BTCUSDT"));
            }
        }

        [Fact]
        public void OpenPositionGetsItsStopLossAndTakeProfit()
        {
            using (var d = Open(Market()))
            {
                Desk.Send(() => Binance.SendOrderMKTFutures("BTCUSDT", "BUY", 1));
                // From a long of 1 near 100, column 16 = 5 gives the take profit at 105 and column
                // 15 = 2 gives the stop at 98.
                d.AddRow("BTCUSDT", "PriceChannel_Up", "15=2", "16=5");
                d.Start();
                Assert.Equal(new[] { "SELL LIMIT 105 x 1", "SELL STOP_MARKET 98 x 1" }, d.Book("BTCUSDT"));
            }
        }

        [Fact]
        public void PartialFillKeepsItsRemainderOrder()
        {
            using (var d = Open(Market()))
            {
                Desk.Send(() => Binance.SendOrderMKTFutures("BTCUSDT", "BUY", 0.4));
                d.AddRow("BTCUSDT", "PriceChannel_Down");
                d.Start();
                // With 0.4 held, only the remaining 0.6 of the one-lot entry is left to buy.
                Assert.Equal(new[] { "BUY LIMIT 99.5 x 0.6" }, d.Book("BTCUSDT"));
            }
        }

        [Fact]
        public void AveragingLadderSitsBelowTheFirstFill()
        {
            using (var d = Open(Market()))
            {
                Desk.Send(() => Binance.SendOrderMKTFutures("BTCUSDT", "BUY", 1));
                d.AddRow("BTCUSDT", "PriceChannel_Up", "18=Averaging_Price", "19=2", "20=1", "21=2", "22=2");
                d.Start();
                // Levels 1 and then 2 below 100 give 99 and 97, and the sizes double from 2 to 4.
                Assert.Equal(new[] { "BUY LIMIT 97 x 4", "BUY LIMIT 99 x 2" }, d.Book("BTCUSDT"));
            }
            // One add-on of a fractional ladder filled: only the two missing levels rest, no rounding remainder of the filled one.
            using (var d = Open(Market()))
            {
                Desk.Send(() => Binance.SendOrderMKTFutures("BTCUSDT", "BUY", 0.25));
                d.AddRow("BTCUSDT", "PriceChannel_Up", "18=Averaging_Price", "19=3", "20=0.3", "21=1", "22=1.5", "23=0.1");
                d.Start();
                // The book fits levels 0.3 apart below 100 (99.7, 99.4, 99.1) with sizes growing
                // by 1.5 from 0.15. The 0.25 held is 0.1 plus the 0.15 at 99.7, so 0.225 and
                // 0.3375 remain, shown as 0.337.
                Assert.Equal(new[] { "BUY LIMIT 99.1 x 0.337", "BUY LIMIT 99.4 x 0.225" }, d.Book("BTCUSDT"));
            }
        }

        [Fact]
        public void MarketExitClosesThePosition()
        {
            using (var d = Open(Market(101, 95, 95)))
            {
                Desk.Send(() => Binance.SendOrderMKTFutures("BTCUSDT", "BUY", 1));
                d.AddRow("BTCUSDT", "PriceChannel_Up", "10=2", "11=SMA Cross", "12=4");
                // The drop to 95 in the last two bars must trigger the SMA Cross exit from column
                // 11 and close the long of 1.
                d.Start();
                Assert.Equal(0, d.Position("BTCUSDT"));
            }
        }

        [Fact]
        public void ExitOnlyCancelsAFlatPairsOwnOrders()
        {
            using (var d = Open(Market()))
            {
                Desk.Send(() => Binance.SendOrderLIMITFutures("BTCUSDT", "BUY", "LIMIT", 1, 95));
                Desk.Send(() => Binance.SendOrderLIMITFutures("ETHUSDT", "BUY", "LIMIT", 1, 48));
                // Column 1 set to True clears BTC's resting order, while ETH, which has no row,
                // keeps its own.
                d.AddRow("BTCUSDT", "PriceChannel_Up", "1=True");
                d.Start();
                Assert.Empty(d.Orders("BTCUSDT"));
                Assert.Single(d.Orders("ETHUSDT"));
            }
        }
    }
}
