/*
 * Checks concrete order prices, volumes, IDs and log messages the robot produces on flat markets
 * at 100 for BTC and 50 for ETH, each through the form's own Start and passes. Open builds the
 * market, starts the clock on the last candle and clears isDemo so passes reach the stub exchange.
 * Tests often open a position or place a stray order through the client first, then read the
 * resting book with Desk.Book.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace MultiStrategy.Tests
{
    /// <summary>Results that were wrong on ordinary input, each through the program's own code.</summary>
    public class SlipTests
    {
        static Desk Open(double[] btc, long firstOrderId = 1)
        {
            var market = new Dictionary<string, double[]> { { "BTCUSDT", btc }, { "ETHUSDT", Desk.Flat(50, btc.Length) } };
            // firstOrderId sets the stub's first order ID, and the clock starts on the last BTC
            // candle.
            var d = new Desk(market, btc.Length - 1, firstOrderId);
            d.Form.Set("isDemo", false);
            return d;
        }

        [Fact]
        public void ShortWithOnlyATrailingStopGetsItsBuyStop()
        {
            using (var d = Open(Desk.Flat(100, 30)))
            {
                Desk.Send(() => Binance.SendOrderMKTFutures("BTCUSDT", "SELL", 1));
                // Column 17 at 3 gives the 1-lot short a buy stop at 100 + 3 = 103, and no other
                // order.
                d.AddRow("BTCUSDT", "PriceChannel_Up", "17=3");
                d.Start();
                Assert.Equal(new[] { "BUY STOP_MARKET 103 x 1" }, d.Book("BTCUSDT"));
            }
        }

        [Fact]
        public void StartKeepsTheStepRoundedVolume()
        {
            using (var d = Open(Desk.Flat(100, 30)))
            {
                // With step 0.001, 1.0005 is cut to 1 and logged with the setting it replaced.
                // 0.043 is already a whole number of steps, so it is kept and not logged. Commas
                // are mapped to dots so the checks hold whichever decimal separator the log uses.
                d.AddRow("BTCUSDT", "PriceChannel_Up", "23=1.0005");
                d.AddRow("ETHUSDT", "PriceChannel_Up", "23=0.043");
                d.Start();
                Assert.Equal(new[] { 1.0, 0.043 }, d.Form.Get<List<double>>("volume"));
                Assert.Contains("установлен  1 (в настройках был 1.0005)", d.Log.Replace(',', '.'));
                Assert.DoesNotContain("в настройках был 0.043", d.Log.Replace(',', '.'));
            }
        }

        [Fact]
        public void AWholeNumberOfStepsIsSentWhole()
        {
            using (var d = Open(Desk.Flat(100, 30)))
            {
                d.AddRow("BTCUSDT", "PriceChannel_Up");
                d.Start();
                // 0.043 is 43 steps of 0.001 and reaches the book as 0.043.
                Desk.Send(() => Binance.SendOrderLIMITFutures("ETHUSDT", "BUY", "LIMIT", 0.043, 49));
                Assert.Equal(new[] { "BUY LIMIT 49 x 0.043" }, d.Book("ETHUSDT"));
            }
        }

        [Fact]
        public void AnOrderIdBeyondIntIsReturned()
        {
            // 3000000000 is above int.MaxValue (2147483647). Both the limit order and the next
            // market order return their full IDs.
            using (var d = Open(Desk.Flat(100, 30), 3000000000))
            {
                Assert.Equal("3000000000", Task.Run(() => Binance.SendOrderLIMITFutures("BTCUSDT", "BUY", "LIMIT", 1, 99)).Result);
                Assert.Equal("3000000001", Task.Run(() => Binance.SendOrderMKTFutures("BTCUSDT", "BUY", 1)).Result);
            }
        }

        [Fact]
        public void SmaCrossExitChecksTheExitPeriod()
        {
            using (var d = Open(Desk.Flat(100, 30)))
            {
                // With the SMA Cross exit, the log names the 0 in column 10 as the first SMA
                // period.
                d.AddRow("BTCUSDT", "PriceChannel_Up", "10=0", "11=SMA Cross", "12=4");
                d.Start();
                Assert.Contains("Период первой SMA должен быть больше нуля: 0", d.Log);
            }
        }

        [Fact]
        public void AStrayOrderCancelsOnlyItsOwnPairsOrders()
        {
            using (var d = Open(Desk.Flat(100, 30)))
            {
                d.AddRow("ETHUSDT", "PriceChannel_Up");
                d.AddRow("BTCUSDT", "SMA Cross", "7=4");
                d.Start();
                Assert.Equal(2, d.Orders("ETHUSDT").Count);
                // This stray 1 @ 95 BTC buy is cancelled on the next pass, while both ETH orders
                // stay.
                Desk.Send(() => Binance.SendOrderLIMITFutures("BTCUSDT", "BUY", "LIMIT", 1, 95));
                d.Pass();
                Assert.Empty(d.Orders("BTCUSDT"));
                Assert.Equal(2, d.Orders("ETHUSDT").Count);
            }
        }

        [Fact]
        public void PyramidPairsEachLevelWithItsVolume()
        {
            using (var d = Open(Desk.Flat(100, 30)))
            {
                Desk.Send(() => Binance.SendOrderMKTFutures("BTCUSDT", "BUY", 1));
                // From a 1-lot long there are three levels, with 1 and 2 in columns 20 and 21.
                // They sit at 100 + 1, + 3 and + 7, steps of 1, 2 and 4. With 2 in column 22 their
                // volumes double: 2, 4, 8.
                d.AddRow("BTCUSDT", "PriceChannel_Up", "18=Pyramiding", "19=3", "20=1", "21=2", "22=2");
                d.Start();
                Assert.Equal(new[] { "BUY STOP_MARKET 101 x 2", "BUY STOP_MARKET 103 x 4", "BUY STOP_MARKET 107 x 8" }, d.Book("BTCUSDT"));
            }
            using (var d = Open(Desk.Flat(100, 30)))
            {
                Desk.Send(() => Binance.SendOrderMKTFutures("BTCUSDT", "SELL", 1));
                // The short mirrors the long below the price: 99, 97 and 93.
                d.AddRow("BTCUSDT", "PriceChannel_Down", "18=Pyramiding", "19=3", "20=1", "21=2", "22=2");
                d.Start();
                Assert.Equal(new[] { "SELL STOP_MARKET 93 x 8", "SELL STOP_MARKET 97 x 4", "SELL STOP_MARKET 99 x 2" }, d.Book("BTCUSDT"));
            }
        }

        [Fact]
        public void IndicatorValueOnAShortKeepsItsOneAddOn()
        {
            using (var d = Open(Desk.Flat(100, 30)))
            {
                Desk.Send(() => Binance.SendOrderMKTFutures("BTCUSDT", "SELL", 1));
                // On a 1-lot short the single add-on is a sell limit at 100.5, the candles' high.
                // The next pass keeps that same order instead of replacing it.
                d.AddRow("BTCUSDT", "PriceChannel_Down", "18=IndicatorValue", "19=2", "22=1");
                d.Start();
                var first = d.Orders("BTCUSDT");
                Assert.Equal("SELL LIMIT 100.5 x 1", d.Book("BTCUSDT").Single());
                d.Pass();
                Assert.Equal(first.Single().ID, d.Orders("BTCUSDT").Single().ID);
            }
        }

        [Fact]
        public void IndicatorValueOnALongFilledAtTheIndicatorPriceWaits()
        {
            using (var d = new Desk(new Dictionary<string, double[]> { { "BTCUSDT", Desk.Flat(100, 31) } }, 29))
            {
                d.Form.Set("isDemo", false);
                // Index 30 has a low of 99.5, so Step fills this 1 @ 99.5 buy. Start then finds
                // the long already there and places no order.
                Desk.Send(() => Binance.SendOrderLIMITFutures("BTCUSDT", "BUY", "LIMIT", 1, 99.5));
                d.Stub.Step();
                d.AddRow("BTCUSDT", "PriceChannel_Down", "18=IndicatorValue", "19=2", "22=1");
                d.Start();
                Assert.Equal(1, d.Position("BTCUSDT"));
                Assert.Empty(d.Book("BTCUSDT"));
            }
        }

        [Fact]
        public void AddOnsThatCannotRunLeaveAShortsStopLossAndTakeProfit()
        {
            using (var d = Open(Desk.Flat(100, 30)))
            {
                Desk.Send(() => Binance.SendOrderMKTFutures("BTCUSDT", "SELL", 1));
                // Columns 15 and 16 at 2 and 5 put each short's stop 2% above and its take-profit
                // 5% below the price. That gives 102 and 95 from 100, and 51 and 47.5 from 50,
                // while the column 18 add-ons place nothing.
                d.AddRow("BTCUSDT", "SMA Cross", "7=4", "15=2", "16=5", "18=Averaging_Indicator", "19=1");
                d.AddRow("ETHUSDT", "PriceChannel_Up", "15=2", "16=5", "18=IndicatorValue", "19=1");
                d.Start();
                // The ETH short is opened after Start, so the two passes have to pick it up.
                Desk.Send(() => Binance.SendOrderMKTFutures("ETHUSDT", "SELL", 1));
                d.Pass();
                d.Pass();
                Assert.Equal(new[] { "BUY LIMIT 95 x 1", "BUY STOP_MARKET 102 x 1" }, d.Book("BTCUSDT"));
                Assert.Equal(new[] { "BUY LIMIT 47.5 x 1", "BUY STOP_MARKET 51 x 1" }, d.Book("ETHUSDT"));
            }
        }

        [Fact]
        public void OrdersListShowsTheStopPriceOfAStopMarket()
        {
            using (var d = Open(Desk.Flat(100, 30)))
            {
                d.AddRow("BTCUSDT", "PriceChannel_Up");
                d.Start();
                d.Pass();
                // For a STOP_MARKET the list line shows 100.5, the stop price.
                var items = d.Form.Get<ListBox>("listBox1").Items.Cast<string>().Select(x => x.Replace(',', '.')).ToList();
                Assert.Contains("BTCUSDT - BUY STOP_MARKET по цене 100.5 объемом 1", items);
            }
        }
    }
}
