/*
 * Runs the form's handlers (load, Start, timer passes, Stop, cancel-all and close-all) through
 * Desk on a flat three-pair market whose clock starts on its last candle. Afterwards it checks the
 * log, the list boxes, the table file and the stub exchange's state. The form comes up in demo
 * mode, so a pass ends at the demo check. Tests that need exchange orders therefore clear isDemo
 * before pressing Start.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MultiStrategy.Tests
{
    /// <summary>The form's jobs, each from its handler, on the exchange stand-in.</summary>
    public class JobTests
    {
        /// <summary>
        /// Forty flat candles per pair. The tests start the clock on index 39, so no candle is left
        /// for Step.
        /// </summary>
        static Dictionary<string, double[]> Market(int n = 40)
        {
            return new Dictionary<string, double[]> { { "BTCUSDT", Desk.Flat(100, n) }, { "ETHUSDT", Desk.Flat(50, n) }, { "BNBUSDT", Desk.Flat(20, n) } };
        }

        [Fact]
        public void LoadFillsThePairColumnAndTheLicenceRefuses()
        {
            using (var d = new Desk(Market(), 39))
            {
                // The pair column's choices follow the stub's symbol order.
                var items = ((DataGridViewComboBoxColumn)d.Grid.Columns[0]).Items.Cast<string>().ToList();
                Assert.Equal(new[] { "BTCUSDT", "ETHUSDT", "BNBUSDT" }, items);
                Assert.True(d.Form.Get<bool>("isDemo"));
                Assert.Contains("Лицензия не подтверждена", d.Log);
            }
        }

        [Fact]
        public void StartValidatesRowsSetsLeverageWritesTheTableAndRunsAPassBehindTheDemoCheck()
        {
            using (var d = new Desk(Market(), 39))
            {
                // Only the first row passes. The second has "x" as its column 5 period, the third
                // repeats BTCUSDT, the fourth has 0.5 in column 22, and the fifth gets its column
                // 23 volume cleared below. The accepted row's column 24 value of 7 becomes the
                // stub's BTCUSDT leverage.
                d.AddRow("BTCUSDT", "PriceChannel_Up", "24=7");
                d.AddRow("ETHUSDT", "PriceChannel_Up", "5=x");
                d.AddRow("BTCUSDT", "PriceChannel_Up");
                d.AddRow("BNBUSDT", "PriceChannel_Up", "22=0.5");
                d.AddRow("ETHUSDT", "PriceChannel_Up");
                // The indexer is [column, row], so this clears column 23 of the fifth row.
                d.Grid[23, 4].Value = null;
                d.Start();
                Assert.Contains("Ошибка в получении данных по периоду", d.Log);
                Assert.Contains("Ошибка в получении данных по объему", d.Log);
                Assert.Contains("Символ BTCUSDT уже есть в списке", d.Log);
                Assert.Contains("Коэф. мартингейла не может быть меньше 1", d.Log);
                Assert.Equal(7, d.Stub.Leverage("BTCUSDT"));
                // The table file gets one '#'-joined line, for the accepted row only.
                var table = File.ReadAllLines(d.Form.Get<string>("tablefile"));
                Assert.Single(table);
                Assert.StartsWith("BTCUSDT#False#True#True#1m#3#PriceChannel_Up#", table[0]);
                // With demo still on, the pass stops at the demo message, so Stop is enabled yet
                // no order reaches the exchange.
                Assert.Contains("Время демо вышло", d.Log);
                Assert.True(d.Form.Get<Button>("button3").Enabled);
                Assert.Empty(d.Orders("BTCUSDT"));
            }
        }

        [Fact]
        public void StartWithNoAcceptedRowIsRefused()
        {
            using (var d = new Desk(Market(), 39))
            {
                // Column 22 at 0 rejects the only row. button2_Click is called directly because no
                // pass ends for Start to wait for.
                d.AddRow("BTCUSDT", "PriceChannel_Up", "22=0");
                File.WriteAllText(d.Form.Get<string>("tablefile"), "BTCUSDT#");
                d.Form.Call("button2_Click", null, System.EventArgs.Empty);
                FormHelper.WaitFor(() => d.Log.Contains("Не выбран ни один контракт"));
                Assert.True(d.Form.Get<Button>("button2").Enabled);
                // The refused Start leaves the table file as it was written before.
                Assert.Equal("BTCUSDT#", File.ReadAllText(d.Form.Get<string>("tablefile")));
            }
        }

        [Fact]
        public void ExpiredDemoStopsThePassBeforeAnyExchangeCall()
        {
            using (var d = new Desk(Market(), 39))
            {
                d.AddRow("BTCUSDT", "PriceChannel_Up");
                d.Start();
                // The stub's request counter is unchanged by the pass, so the demo check comes
                // before any exchange call.
                int requests = d.Stub.Requests;
                d.Pass();
                Assert.Equal(requests, d.Stub.Requests);
            }
        }

        [Fact]
        public void PassFillsTheListsAndStopButtonHaltsTheRobot()
        {
            using (var d = new Desk(Market(), 39))
            {
                d.AddRow("BTCUSDT", "PriceChannel_Up");
                // Clearing isDemo lets the pass go on to place the entry order.
                d.Form.Set("isDemo", false);
                d.Start();
                d.Pass();
                Assert.Contains("BTCUSDT - BUY STOP_MARKET", d.Form.Get<ListBox>("listBox1").Items[0].ToString());
                // The balance is Desk's default futures USDT of 100000.
                Assert.Equal("Полный баланс: 100000", d.Form.Get<ListBox>("listBox3").Items[0]);
                Assert.Equal(" - нет отркытых позиций -", d.Form.Get<ListBox>("listBox2").Items[0]);
                // Stop takes effect at once: the timer is off and the Start and Stop buttons swap
                // back.
                d.Form.Call("button3_Click", null, System.EventArgs.Empty);
                Assert.False(d.Form.Get<Timer>("timer1").Enabled);
                Assert.True(d.Form.Get<Button>("button2").Enabled);
                Assert.False(d.Form.Get<Button>("button3").Enabled);
            }
        }

        [Fact]
        public void CancelAllOrdersAndCloseAllPositions()
        {
            using (var d = new Desk(Market(), 39))
            {
                d.AddRow("BTCUSDT", "PriceChannel_Up");
                d.AddRow("ETHUSDT", "PriceChannel_Up");
                d.Form.Set("isDemo", false);
                d.Start();
                // The ETH row leaves two resting orders after Start.
                Assert.Equal(2, d.Orders("ETHUSDT").Count);
                // Click waits only for the log text. WaitFor then polls the stub until neither
                // pair has an open order.
                d.Click("button4_Click", "успешно отменен");
                FormHelper.WaitFor(() => d.Orders("BTCUSDT").Count + d.Orders("ETHUSDT").Count == 0);

                // Positions are opened outside the robot, a 0.5 BTC long and a 2 ETH short, and
                // close-all has to flatten both.
                Desk.Send(() => Binance.SendOrderMKTFutures("BTCUSDT", "BUY", 0.5));
                Desk.Send(() => Binance.SendOrderMKTFutures("ETHUSDT", "SELL", 2));
                d.Click("button5_Click", "Закрываем все позиции");
                FormHelper.WaitFor(() => d.Position("BTCUSDT") == 0 && d.Position("ETHUSDT") == 0);
            }
        }
    }
}
