/*
 * Runs one trading pass for a futures robot. It reads the account's open orders, positions,
 * balances and mark prices through the Binance class and shows them in the form. Then it walks
 * every selected pair and brings that pair's resting orders in line with its settings. For each
 * pair, candles feed the chosen entry and exit indicators, which yield entry prices, exit prices
 * or market signals. The pair then takes one of several paths: open a fresh entry, repair pending
 * entry orders, close at market, complete a partial position, or keep stop-loss, take-profit and
 * add-on ladders matching a full one. Per-pair settings are parallel arrays indexed like symbols;
 * trailPrice is the only one this pass writes, so it carries the trailing level between passes,
 * and each return and the normal end clear isCalc.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Web;
using System.Net.Http.Headers;
using System.Threading;

namespace MultiStrategy
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Being async void, the pass cannot be awaited by its caller; the end shows only as isCalc
        /// turning false and the closing log line. Every exchange call is awaited before the next
        /// one starts, so pairs are handled strictly one after another and each order request
        /// finishes before the next decision is made.
        /// </summary>
        public async void Trading()
        {
            // In demo mode an expired demo, reported by CheckDemo returning false, ends the pass
            // before any exchange call is made; an active demo only adds a warning banner and the
            // pass goes on.
            if (isDemo) if (!CheckDemo()) {
                    Savelog("Время демо вышло\n", Color.Red);
                    isCalc = false;
                    return;
                }
            // The banner is written again on every pass for as long as demo mode is on.
            if (isDemo) Savelog("!!!  Робот запущен в демо режиме  !!!\n", Color.Red);

            // Failure is read from Binance.ordersCount being negative, not from orders being null.
            orders = await Binance.GetOpenOrdersFutures();
            // On this failure, and on every later failed exchange call, the error text comes from
            // Binance.ErrorString and is appended to the log line.
            if (Binance.ordersCount < 0)
            {
                Savelog("Ошибка получения списка ордеров\n" + Binance.ErrorString + "\n", Color.Red);
                isCalc = false;
                return;
            }
            // The display lists are rebuilt from scratch on each pass, so an order or position
            // that vanished since the previous pass also disappears from the view.
            if (ordersList != null) ordersList.Clear();
            if (orders != null) if (orders.Count > 0)
                {
                    for (int i = 0; i < orders.Count; i++)
                    {
                        double price = orders[i].Price;
                        // Types STOP and STOP_MARKET show their trigger price; every other type shows Price.
                        if (orders[i].Type.ToUpper() == "STOP" || orders[i].Type.ToUpper() == "STOP_MARKET") price = orders[i].StopPrice;
                        // The format "0." followed by a long run of '#' prints only the fractional
                        // digits a value needs, so 0.00012000 shows as 0.00012 and 25 shows as 25,
                        // with no fixed decimal count and no exponent form.
                        ordersList.Add(orders[i].Symbol + " - " + orders[i].Side + " " + orders[i].Type + " по цене " + price.ToString("0." + new string('#', 339)) + " объемом " + (orders[i].Quantity).ToString("0." + new string('#', 339)));
                    }
                }
            // A placeholder line keeps the order view from being blank when nothing is open; the
            // check covers both a null snapshot and an empty one.
            if (orders == null || orders.Count <= 0) ordersList.Add(" - нет отркытых ордеров -");
            ShowOrders();

            // Positions report failure through Binance.posCount being negative, the same
            // convention as the order snapshot above.
            pos = await Binance.GetOpenPosFutures();
            if (Binance.posCount < 0)
            {
                Savelog("Ошибка получения списка позиций\n" + Binance.ErrorString + "\n", Color.Red);
                isCalc = false;
                return;
            }
            if (posList != null) posList.Clear();
            // Only the text list is built here; the pos snapshot itself is kept and scanned again
            // for every pair inside the loop.
            if (pos != null) if (pos.Count > 0)
                {
                    for (int i = 0; i < pos.Count; i++)
                    {
                        // Entries whose Amount is 0 are left out, so the view lists only positions
                        // actually held.
                        if (pos[i].Amount != 0) posList.Add(pos[i].Symbol + " объемом " + pos[i].Amount.ToString() + " по цене " + pos[i].Price.ToString("0." + new string('#', 339)));
                    }
                }
            // The placeholder is added when no non-zero position was found, even if the snapshot
            // held flat entries.
            if (posList == null || posList.Count <= 0) posList.Add(" - нет отркытых позиций -");
            ShowPositions();

            // Balances report failure through the false return value rather than through a count.
            if (!await Binance.GetBalancesAllFutures())
            {
                Savelog("Ошибка получения балансов\n" + Binance.ErrorString + "\n", Color.Red);
                isCalc = false;
                return;
            }
            if (Binance.FuturesDepo == null) Binance.FuturesDepo.Add(" - нет активных балансов - ");
            ShowBalances();

            // Mark prices come back as a map keyed by symbol. A null or empty map ends the whole
            // pass, because each pair needs its mark price for the PriceMin/PriceMax band.
            Dictionary<string, double> mark = await Binance.GetMarkPrices();
            if (mark == null || mark.Count <= 0)
            {
                Savelog("Ошибка получения цен маркировки\n" + Binance.ErrorString + "\n", Color.Red);
                isCalc = false;
                return;
            }

            // A null symbol list ends the pass. An empty list lets the loop run zero times, and
            // the pass then finishes through the normal closing lines.
            if (symbols == null)
            {
                Savelog("Не выбрана ни одна пара \n", Color.Red);
                isCalc = false;
                return;
            }

            // From here on, each pair is handled from the three snapshots taken above (orders,
            // pos, mark); they are not fetched again during the loop. Orders placed for one pair
            // therefore do not change the counts another pair sees.
            Savelog(" -== Начинаем обход ==-\n", Color.DarkBlue);
            
            // Every per-pair array (isBuy, isSell, isExitOnly, tf, period, volume, sl, tp, trail,
            // addBuyType and the rest) is indexed by the same i, so all of them must stay aligned
            // with symbols. A continue anywhere below, including inside a switch case, abandons
            // only the current pair and moves on to the next one.
            for (int i = 0; i < symbols.Count; i++)
            {
                Savelog("\n>>> Обходим пару " + symbols[i] + "\n", Color.DarkBlue);
                // isCalc is read once per pair. Clearing it while an awaited call is in flight
                // takes effect at the start of the next pair, not in the middle of one, so a
                // pair's order changes are never cut short by this check.
                if (!isCalc)
                {
                    Savelog("Принудительная останвка во время обхода\n", Color.DarkRed);
                    isCalc = false;
                    return;
                }
                // These flags are only logged here. isExitOnly is enforced just before entries are
                // placed, and isBuy/isSell are tested in every entry block further down.
                if (isExitOnly[i]) Savelog("Только выход из позиции (вход запрещен)\n", Color.Gray);

                if (!isBuy[i]) Savelog("Покупки запрещены\n", Color.Gray);
                if (!isSell[i]) Savelog("Продажи запрещены\n", Color.Gray);

                // Pos and OpenPrice describe the pair's position. Pos keeps its sign: the code
                // below treats Pos > 0 as a long closed by SELL orders and Pos < 0 as a short
                // closed by BUY orders. OpenPrice is the base for the percent stop-loss and
                // take-profit.
                bool isOpenPos = false;
                double Pos = 0;
                double OpenPrice = 0;
                if (pos != null)
                    if (pos.Count > 0)
                    {
                        for (int j = 0; j < pos.Count; j++)
                        {
                            // Symbols are matched case-insensitively. If several non-zero entries
                            // match, the loop keeps the last one, and each match adds a log line.
                            if (pos[j].Symbol.ToUpper() == symbols[i].ToUpper() && pos[j].Amount != 0)
                            {
                                isOpenPos = true;
                                Pos = pos[j].Amount;
                                OpenPrice = pos[j].Price;
                                Savelog("Есть позиция " + Pos.ToString() + " по " + OpenPrice.ToString() + "\n", Color.DarkRed);
                            }
                        }
                    }

                // Per-pair buckets of this pair's open orders, in four kinds: LIMIT and
                // STOP_MARKET, each either BUY or SELL. Within one kind the count, price, volume
                // and ID lists stay index-aligned and follow the order of the snapshot. Later
                // checks compare them element by element against wanted prices and volumes.
                bool isOpenOrders = false;
                int buyStopCount = 0;
                int sellStopCount = 0;
                int buyLimitCount = 0;
                int sellLimitCount = 0;
                List<double> buyStopPrice = new List<double>();
                List<double> sellStopPrice = new List<double>();
                List<double> buyLimitPrice = new List<double>();
                List<double> sellLimitPrice = new List<double>();
                List<double> buyStopVolume = new List<double>();
                List<double> sellStopVolume = new List<double>();
                List<double> buyLimitVolume = new List<double>();
                List<double> sellLimitVolume = new List<double>();
                List<long> buyStopID = new List<long>();
                List<long> sellStopID = new List<long>();
                List<long> buyLimitID = new List<long>();
                List<long> sellLimitID = new List<long>();

                if (orders != null)
                    if (orders.Count > 0)
                    {
                        for (int j = 0; j < orders.Count; j++)
                            if (orders[j].Symbol.ToUpper() == symbols[i].ToUpper())
                            {
                                // Any order for the pair sets isOpenOrders, even one whose type
                                // fits none of the four buckets. An order of type STOP, for
                                // instance, makes isOpenOrders true while all four counts stay 0.
                                isOpenOrders = true;
                                // The four tests are independent ifs, but an order matches at most
                                // one of them because side and type are each compared with a
                                // single value.
                                if (orders[j].Side.ToUpper() == "BUY" && orders[j].Type.ToUpper() == "LIMIT")
                                {
                                    buyLimitCount++;
                                    buyLimitPrice.Add(orders[j].Price);
                                    buyLimitVolume.Add(orders[j].Quantity);
                                    buyLimitID.Add(orders[j].ID);
                                }
                                if (orders[j].Side.ToUpper() == "SELL" && orders[j].Type.ToUpper() == "LIMIT")
                                {
                                    sellLimitCount++;
                                    sellLimitPrice.Add(orders[j].Price);
                                    sellLimitVolume.Add(orders[j].Quantity);
                                    sellLimitID.Add(orders[j].ID);
                                }
                                if (orders[j].Side.ToUpper() == "BUY" && orders[j].Type.ToUpper() == "STOP_MARKET")
                                {
                                    buyStopCount++;
                                    // Stop orders are recorded by trigger price and limit orders
                                    // by Price, so later price comparisons match each order
                                    // against the level it was placed at.
                                    buyStopPrice.Add(orders[j].StopPrice);
                                    buyStopVolume.Add(orders[j].Quantity);
                                    buyStopID.Add(orders[j].ID);
                                }
                                if (orders[j].Side.ToUpper() == "SELL" && orders[j].Type.ToUpper() == "STOP_MARKET")
                                {
                                    sellStopCount++;
                                    sellStopPrice.Add(orders[j].StopPrice);
                                    sellStopVolume.Add(orders[j].Quantity);
                                    sellStopID.Add(orders[j].ID);
                                }
                            }
                    }


                // Asks for the last 1499 candles of the pair's own timeframe tf[i]. A failed or
                // empty fetch skips only this pair, after the position and order details have been
                // logged.
                var candles = await  Binance.GetOHLCLastFutures(symbols[i],tf[i],1499);
                if(candles==null || candles.Count <= 0)
                {
                    Savelog("Не могу получить данные свечей \n" + Binance.ErrorString + "\n", Color.Red);
                    continue;
                }
                // Row 0 supplies lastPrice from field 4, the price every entry guard below
                // compares with.
                double lastPrice = candles[0][4];
                // The difference of field 0 between rows 0 and 1 gives the candle spacing in the
                // units of that field. The IndicatorValue add-on mode multiplies it by
                // addBuyStep[i] to get a waiting time after the last fill.
                long TimeFramePeriod = (long)(candles[0][0] - candles[1][0]);

                // The entry switch sets exactly one of isStopEntry, isLimitEntry and isMarketEntry
                // for each recognised name. Stop and limit variants fill entryPriceBuy and
                // entryPriceSell; market variants set toBuyMarket or toSellMarket only when a
                // signal appears. hChannel and lChannel are filled only by the two limit variants
                // and stay 0 otherwise.
                bool isLimitEntry = false;
                bool isStopEntry = false;
                bool isMarketEntry = false;
                bool toBuyMarket = false;
                bool toSellMarket = false;
                double entryPriceBuy = 0, entryPriceSell = 0;
                double hChannel = 0, lChannel = 0;
                // An unknown name, a non-positive period or parameter, or a failed indicator ends
                // the pair here with continue, before any order is touched. The continue acts on
                // the for loop even though it sits inside a switch.
                switch (typeEntry[i])
                {
                    // Breakout variant with stop orders: the buy stop sits at the upper channel
                    // and the sell stop at the lower one. A channel of 95..105 gives a buy stop at
                    // 105 and a sell stop at 95.
                    case "PriceChannel_Up":
                        {
                            if (period[i] <= 0) { Savelog("Период должен быть больше нуля: " + period[i] + "\n", Color.Red); continue; }
                            double upChannel = 0, downChannel = 0;
                            bool res = TA.PriceChannel(candles, period[i], out upChannel, out downChannel);
                            if (!res) { Savelog("Ошибка расчета индикатора\n", Color.Red); continue; }
                            entryPriceBuy = upChannel;
                            entryPriceSell = downChannel;
                            isStopEntry = true;
                            break;
                        }
                    // Reversal variant with limit orders: buy at the lower edge and sell at the
                    // upper edge. Both edges are also kept in hChannel/lChannel so that the first
                    // limit order is sent only while lastPrice is still inside the channel.
                    case "PriceChannel_Down":
                        {
                            if (period[i] <= 0) { Savelog("Период должен быть больше нуля: " + period[i] + "\n", Color.Red); continue; }
                            double upChannel = 0, downChannel = 0;
                            bool res = TA.PriceChannel(candles, period[i], out upChannel, out downChannel);
                            if (!res) { Savelog("Ошибка расчета индикатора\n", Color.Red); continue; }
                            hChannel = upChannel;
                            lChannel = downChannel;
                            entryPriceBuy = downChannel;
                            entryPriceSell = upChannel;
                            isLimitEntry = true;
                            break;
                        }
                    // period[i] is the first SMA length, and param1Entry[i], cut to an int, is the
                    // second; both must be positive.
                    case "SMA Cross":
                        {
                            if (period[i] <= 0) { Savelog("Период первой SMA должен быть больше нуля: " + period[i] + "\n", Color.Red); continue; }
                            int period2 = (int)(param1Entry[i]);
                            if (period2 <= 0) { Savelog("Период второй SMA должен быть больше нуля: " + period2 + "\n", Color.Red); continue; }
                            double[] mov1;
                            bool res = TA.SMA(candles, period[i], out mov1);
                            if (!res) { Savelog("Ошибка расчета индикатора (1)\n", Color.Red); continue; }
                            double[] mov2;
                            res = TA.SMA(candles, period2, out mov2);
                            if (!res) { Savelog("Ошибка расчета индикатора (2)\n", Color.Red); continue; }
                            Savelog("Данные краткая SMA: " + mov1[1] + " / " + mov1[2] + " (вход)\n", Color.Green);
                            Savelog("Данные длинная SMA: " + mov2[1] + " / " + mov2[2] + " (вход)\n", Color.Green);
                            // A cross is read from indexes 2 and 1 of both SMA arrays. The short
                            // line below the long one at index 2 and above it at index 1 is a buy;
                            // the reverse is a sell. With short values 99 then 101 against long
                            // values 100 then 100, only the buy test passes.
                            if (mov1[2] < mov2[2] && mov1[1] > mov2[1])
                            {
                                toBuyMarket = true; isMarketEntry = true;
                                Savelog("Есть сигнал на покупку по SMA\n", Color.Green);
                            }
                            if (mov1[2] > mov2[2] && mov1[1] < mov2[1])
                            {
                                toSellMarket = true; isMarketEntry = true;
                                Savelog("Есть сигнал на продажу по SMA\n", Color.Green);
                            }
                            // isMarketEntry ends true whether or not a cross happened. It marks
                            // the mode, while toBuyMarket/toSellMarket carry the actual signal, so
                            // a pair in SMA mode without a cross still takes the market-mode paths
                            // in the pending-order and add-on sections.
                            isMarketEntry = true;
                            break;
                        }
                    case "RSI":
                        {
                            if (period[i] <= 0) { Savelog("Период RSI должен быть больше нуля: " + period[i] + "\n", Color.Red); continue; }
                            // Both RSI levels are cut to an int and must lie between 1 and 99;
                            // param1Entry[i] is the buy level and param2Entry[i] the sell level.
                            int RSIBuy = (int)(param1Entry[i]);
                            if (RSIBuy <= 0) { Savelog("RSI для покупки должен быть больше нуля: " + RSIBuy + "\n", Color.Red); continue; }
                            if (RSIBuy >= 100) { Savelog("RSI для покупки должен быть меньше 100: " + RSIBuy + "\n", Color.Red); continue; }
                            int RSISell = (int)(param2Entry[i]);
                            if (RSISell <= 0) { Savelog("RSI для продажи должен быть больше нуля: " + RSISell + "\n", Color.Red); continue; }
                            if (RSISell >= 100) { Savelog("RSI для продажи должен быть меньше 100: " + RSISell + "\n", Color.Red); continue; }
                            double[] rsi;
                            bool res = TA.RSI(candles, period[i], out rsi);
                            if (!res) { Savelog("Ошибка расчета индикатора (1)\n", Color.Red); continue; }
                            // Values are taken from the end of the RSI array: rsi1 at Length-2 and
                            // rsi2 at Length-3. This indexing differs from the SMA and MACD cases,
                            // which read indexes 1 and 2.
                            double rsi1 = rsi[rsi.Length - 2];
                            double rsi2 = rsi[rsi.Length - 3];
                            Savelog("Данные RSI: " + Math.Round(rsi1, 4) + " / " + Math.Round(rsi2, 4) + " (вход)\n", Color.Green);
                            // A buy needs rsi2 below the buy level and rsi1 above it; a sell needs
                            // rsi2 above the sell level and rsi1 below it. With a buy level of 30,
                            // values 28 then 32 buy; with a sell level of 70, values 72 then 68
                            // sell.
                            if (rsi2 < RSIBuy && rsi1 > RSIBuy)
                            {
                                toBuyMarket = true; isMarketEntry = true;
                                Savelog("Есть сигнал на покупку по RSI\n", Color.Green);
                            }
                            if (rsi2 > RSISell && rsi1 < RSISell)
                            {
                                toSellMarket = true; isMarketEntry = true;
                                Savelog("Есть сигнал на продажу по RSI\n", Color.Green);
                            }
                            isMarketEntry = true;
                            break;
                        }
                    // Bollinger breakout: buy stop at the upper band and sell stop at the lower
                    // band. param1Entry[i] is passed through unchanged as the deviation and must
                    // be positive.
                    case "BollingerBands_Up":
                        {
                            if (period[i] <= 0) { Savelog("Период BollingerBands должен быть больше нуля: " + period[i] + "\n", Color.Red); continue; }
                            if (param1Entry[i] <= 0) { Savelog("Отклонение должно быть больше нуля: " + param1Entry[i] + "\n", Color.Red); continue; }
                            double mid= 0, low = 0, high = 0;
                            bool res = TA.BollingerBands(candles, period[i], param1Entry[i], out mid, out low, out high);
                            if (!res) { Savelog("Ошибка расчета индикатора (1)\n", Color.Red); continue; }
                            entryPriceBuy = high;
                            entryPriceSell = low;
                            isStopEntry = true;
                            break;
                        }
                    // Bollinger reversal: buy limit at the lower band and sell limit at the upper
                    // band. The bands go into lChannel/hChannel, exactly as in the channel
                    // reversal, for the inside-the-range check on the first order.
                    case "BollingerBands_Down":
                        {
                            if (period[i] <= 0) { Savelog("Период BollingerBands должен быть больше нуля: " + period[i] + "\n", Color.Red); continue; }
                            if (param1Entry[i] <= 0) { Savelog("Отклонение должно быть больше нуля: " + param1Entry[i] + "\n", Color.Red); continue; }
                            double mid = 0, low = 0, high = 0;
                            bool res = TA.BollingerBands(candles, period[i], param1Entry[i], out mid, out low, out high);
                            if (!res) { Savelog("Ошибка расчета индикатора (1)\n", Color.Red); continue; }
                            hChannel = high;
                            lChannel = low;
                            entryPriceBuy = low;
                            entryPriceSell = high;
                            isLimitEntry = true;
                            break;
                        }
                    // period[i] is the fast length, and param1Entry[i] and param2Entry[i], each
                    // cut to an int, are the slow and signal lengths. On failure TA.ErrorString is
                    // added to the log.
                    case "MACD":
                        {
                            if (period[i] <= 0) { Savelog("Период быстрой скользящей должен быть больше нуля: " + period[i] + "\n", Color.Red); continue; }
                            int Fast = period[i];
                            int Slow = (int)(param1Entry[i]);
                            if (Slow <= 0) { Savelog("Период медленной скользящей должен быть больше нуля: " + Slow + "\n", Color.Red); continue; }
                            int Signal = (int)(param2Entry[i]);
                            if (Signal <= 0) { Savelog("Период скользящей для сигналу должен быть больше нуля: " + Signal + "\n", Color.Red); continue; }
                            double[] mov;
                            bool res = TA.MACD(candles, Fast,Slow,Signal,out mov);
                            if (!res) { Savelog("Ошибка расчета индикатора (1)\n" + TA.ErrorString + "\n", Color.Red); continue; }
                            double macd1 = mov[1];
                            double macd2 = mov[2];
                            Savelog("Данные MACD: " + Math.Round(macd1, 4) + " / " + Math.Round(macd2, 4) + " (вход)\n", Color.Green);
                            // A buy needs mov[2] below zero and mov[1] above it; a sell needs the
                            // reverse. mov[2] = -0.5 and mov[1] = 0.3 give a buy, while two values
                            // on the same side of zero give no signal.
                            if (macd1 > 0 && macd2 < 0)
                            {
                                toBuyMarket = true; isMarketEntry = true;
                                Savelog("Есть сигнал на покупку по MACD\n", Color.Green);
                            }
                            if (macd1 < 0 && macd2 > 0)
                            {
                                toSellMarket = true; isMarketEntry = true;
                                Savelog("Есть сигнал на продажу по MACD\n", Color.Green);
                            }
                            isMarketEntry = true;
                            break;
                        }

                    // Any other entry name skips the pair, so a typo in the setting leaves that
                    // pair's orders untouched.
                    default:
                        {
                            Savelog("Не известный параметр " + typeEntry[i] + "\n", Color.Red);
                            continue;
                        }
                }

                // These three checks only log the intended entry. Orders are placed further down,
                // and only when the pair is flat with no orders, or flat with pending entries to
                // repair.
                if (isStopEntry && !isOpenPos)
                {
                    if (isBuy[i]) Savelog("Входим стоп-ордером по цене " + entryPriceBuy.ToString("0." + new string('#', 339)) + " (покупка)\n", Color.Brown);
                    if (isSell[i]) Savelog("Входим стоп-ордером по цене " + entryPriceSell.ToString("0." + new string('#', 339)) + " (продажа)\n", Color.Brown);
                }
                if (isLimitEntry && !isOpenPos)
                {
                    if (isBuy[i]) Savelog("Входим лимитным ордером по цене " + entryPriceBuy.ToString("0." + new string('#', 339)) + " (покупка)\n", Color.Brown);
                    if (isSell[i]) Savelog("Входим лимитным ордером по цене " + entryPriceSell.ToString("0." + new string('#', 339)) + " (продажа)\n", Color.Brown);
                }
                // For market mode, the log shows only an actual signal, because isMarketEntry
                // alone is set even without one.
                if (isMarketEntry && !isOpenPos)
                {
                    if (toBuyMarket) Savelog("Входим по рыночной цене - покупка\n", Color.Brown);
                    if (toSellMarket) Savelog("Входим по рыночной цене - продажа\n", Color.Brown);
                }

                // The exit switch mirrors the entry switch, using period2[i], param1Exit[i] and
                // param2Exit[i]. "No" sets only isNoExit. Stop and limit variants fill
                // exitPriceFromBuy (the level that closes a long) and exitPriceFromSell (the level
                // that closes a short). Market variants set toExitFromBuyMarket or
                // toExitFromSellMarket on a signal.
                bool isNoExit = false;
                bool isLimitExit = false;
                bool isStopExit = false;
                bool isMarketExit = false;
                double exitPriceFromBuy = 0, exitPriceFromSell = 0;
                bool toExitFromBuyMarket = false;
                bool toExitFromSellMarket = false;
                // As with the entry, a bad exit setting or a failed indicator skips the whole
                // pair, so its entry side is not handled on this pass either.
                switch (typeExit[i])
                {
                    // With "No", no exit flag is set, and the position is managed only by the
                    // percent stop-loss, take-profit and trailing settings.
                    case "No":
                        {
                            isNoExit = true;
                            break;
                        }
                    // Channel stop exit: a long is stopped at the lower channel and a short at the
                    // upper one. These levels later compete with sl[i] and the trailing level for
                    // the single stop-loss.
                    case "PriceChannel_Up":
                        {
                            if (period2[i] <= 0) { Savelog("Период должен быть больше нуля: " + period2[i] + "\n", Color.Red); continue; }
                            double upChannel = 0, downChannel = 0;
                            bool res = TA.PriceChannel(candles, period2[i], out upChannel, out downChannel);
                            if (!res) { Savelog("Ошибка расчета индикатора\n", Color.Red); continue; }
                            exitPriceFromSell = upChannel;
                            exitPriceFromBuy= downChannel;
                            isStopExit = true;
                            break;
                        }
                    // Channel limit exit: a long takes profit at the upper channel and a short at
                    // the lower one. These levels compete with tp[i] for the single take-profit.
                    case "PriceChannel_Down":
                        {
                            if (period2[i] <= 0) { Savelog("Период должен быть больше нуля: " + period2[i] + "\n", Color.Red); continue; }
                            double upChannel = 0, downChannel = 0;
                            bool res = TA.PriceChannel(candles, period2[i], out upChannel, out downChannel);
                            if (!res) { Savelog("Ошибка расчета индикатора\n", Color.Red); continue; }
                            exitPriceFromBuy = upChannel;
                            exitPriceFromSell = downChannel;
                            isLimitExit = true;
                            break;
                        }
                    // An upward cross of the short SMA over the long one closes shorts, and a
                    // downward cross closes longs, read from indexes 2 then 1 as on entry.
                    case "SMA Cross":
                        {
                            if (period2[i] <= 0) { Savelog("Период первой SMA должен быть больше нуля: " + period2[i] + "\n", Color.Red); continue; }
                            int period2x = (int)(param1Exit[i]);
                            if (period2x <= 0) { Savelog("Период второй SMA должен быть больше нуля: " + period2x + "\n", Color.Red); continue; }
                            double[] s;
                            bool res = TA.SMA(candles, period2[i], out s);
                            if (!res) { Savelog("Ошибка расчета индикатора (1)\n", Color.Red); continue; }
                            double[] m;
                            res = TA.SMA(candles, period2x, out m);
                            if (!res) { Savelog("Ошибка расчета индикатора (2)\n", Color.Red); continue; }
                            Savelog("Данные краткая SMA: " + s[1] + " / " + s[2] + " (выход)\n", Color.Green);
                            Savelog("Данные длинная SMA: " + m[1] + " / " + m[2] + " (выход)\n", Color.Green);
                            if (s[2] < m[2] && s[1] > m[1])
                            {
                                toExitFromSellMarket = true; isMarketExit = true;
                                Savelog("Есть сигнал на выход из продажи по SMA\n", Color.Green);
                            }
                            if (s[2] > m[2] && s[1] < m[1])
                            {
                                toExitFromBuyMarket = true; isMarketExit = true;
                                Savelog("Есть сигнал на выход из покупки по SMA\n", Color.Green);
                            }
                            isMarketExit = true;
                            break;
                        }
                    // The level order is swapped relative to the entry: param2Exit[i] is the level
                    // whose upward cross closes a short, and param1Exit[i] the level whose
                    // downward cross closes a long. Both are cut to an int and must lie between 1
                    // and 99.
                    case "RSI":
                        {
                            if (period2[i] <= 0) { Savelog("Период RSI должен быть больше нуля: " + period2[i] + "\n", Color.Red); continue; }
                            int RSICloseBuy = (int)(param2Exit[i]);
                            if (RSICloseBuy <= 0) { Savelog("RSI для покупки должен быть больше нуля: " + RSICloseBuy + "\n", Color.Red); continue; }
                            if (RSICloseBuy >= 100) { Savelog("RSI для покупки должен быть меньше 100: " + RSICloseBuy + "\n", Color.Red); continue; }
                            int RSICloseSell = (int)(param1Exit[i]);
                            if (RSICloseSell <= 0) { Savelog("RSI для продажи должен быть больше нуля: " + RSICloseSell + "\n", Color.Red); continue; }
                            if (RSICloseSell >= 100) { Savelog("RSI для продажи должен быть меньше 100: " + RSICloseSell + "\n", Color.Red); continue; }
                            double[] rsi;
                            bool res = TA.RSI(candles, period2[i], out rsi);
                            if (!res) { Savelog("Ошибка расчета индикатора (1)\n", Color.Red); continue; }
                            double rsi1 = rsi[rsi.Length - 2];
                            double rsi2 = rsi[rsi.Length - 3];
                            Savelog("Данные RSI: " + Math.Round(rsi1, 4) + " / " + Math.Round(rsi2, 4) + " (выход)\n", Color.Green);
                            if (rsi2 < RSICloseBuy && rsi1 > RSICloseBuy)
                            {
                                toExitFromSellMarket = true; isMarketExit = true;
                                Savelog("Есть сигнал по выходу из продажи RSI\n", Color.Green);
                            }
                            if (rsi2 > RSICloseSell && rsi1 < RSICloseSell)
                            {
                                toExitFromBuyMarket = true; isMarketExit = true;
                                Savelog("Есть сигнал по выходу из покупки RSI\n", Color.Green);
                            }
                            isMarketExit = true;
                            break;
                        }
                    // Bollinger stop exit: a long is stopped at the lower band and a short at the
                    // upper band.
                    case "BollingerBands_Up":
                        {
                            if (period2[i] <= 0) { Savelog("Период BollingerBands должен быть больше нуля: " + period2[i] + "\n", Color.Red); continue; }
                            if (param1Exit[i] <= 0) { Savelog("Отклонение должно быть больше нуля: " + param1Exit[i] + "\n", Color.Red); continue; }
                            double mid = 0, low = 0, high = 0;
                            bool res = TA.BollingerBands(candles, period2[i], param1Exit[i], out mid, out low, out high);
                            if (!res) { Savelog("Ошибка расчета индикатора (1)\n", Color.Red); continue; }
                            exitPriceFromBuy = low;
                            exitPriceFromSell = high;
                            isStopExit = true;
                            break;
                        }
                    // Bollinger limit exit: a long is closed at the upper band and a short at the
                    // lower band.
                    case "BollingerBands_Down":
                        {
                            if (period2[i] <= 0) { Savelog("Период BollingerBands должен быть больше нуля: " + period2[i] + "\n", Color.Red); continue; }
                            if (param1Exit[i] <= 0) { Savelog("Отклонение должно быть больше нуля: " + param1Exit[i] + "\n", Color.Red); continue; }
                            double mid = 0, low = 0, high = 0;
                            bool res = TA.BollingerBands(candles, period2[i], param1Exit[i], out mid, out low, out high);
                            if (!res) { Savelog("Ошибка расчета индикатора (1)\n", Color.Red); continue; }
                            exitPriceFromSell = low;
                            exitPriceFromBuy = high;
                            isLimitExit = true;
                            break;
                        }
                    // Zero-line crossings of mov decide here: rising through zero closes a short,
                    // and falling through zero closes a long.
                    case "MACD":
                        {
                            if (period2[i] <= 0) { Savelog("Период быстрой скользящей должен быть больше нуля: " + period2[i] + "\n", Color.Red); continue; }
                            int Fast = period2[i];
                            int Slow = (int)(param1Exit[i]);
                            if (Slow <= 0) { Savelog("Период медленной скользящей должен быть больше нуля: " + Slow + "\n", Color.Red); continue; }
                            int Signal = (int)(param2Exit[i]);
                            if (Signal <= 0) { Savelog("Период скользящей для сигналу должен быть больше нуля: " + Signal + "\n", Color.Red); continue; }
                            double[] mov;
                            bool res = TA.MACD(candles, Fast, Slow, Signal, out mov);
                            if (!res) { Savelog("Ошибка расчета индикатора (1)\n" + TA.ErrorString + "\n", Color.Red); continue; }
                            double macd1 = mov[1];
                            double macd2 = mov[2];
                            Savelog("Данные MACD: " + Math.Round(macd1, 4) + " / " + Math.Round(macd2, 4) + " (вход)\n", Color.Green);
                            if (macd1 > 0 && macd2 < 0)
                            {
                                toExitFromSellMarket = true; isMarketExit = true;
                                Savelog("Есть сигнал на покупку по MACD\n", Color.Green);
                            }
                            if (macd1 < 0 && macd2 > 0)
                            {
                                toExitFromBuyMarket = true; isMarketExit = true;
                                Savelog("Есть сигнал на продажу по MACD\n", Color.Green);
                            }
                            isMarketExit = true;
                            break;
                        }

                    default:
                        {
                            Savelog("Не известный параметр " + typeExit[i] + "\n", Color.Red);
                            continue;
                        }
                }
                // These lines only log the exit plan for the current position. The orders
                // themselves come from the SL/TP reconciliation or the market-exit block below.
                if (isNoExit) { if (Pos != 0) Savelog("Сигнал на выход из сделки не установлен\n", Color.Brown);  }
                if (isStopExit) { if (Pos > 0) Savelog("Выходим стоп-ордером по цене " + exitPriceFromBuy.ToString("0." + new string('#', 339)) + " из покупки\n", Color.Brown); if (Pos < 0) Savelog("Выходим стоп-ордером по цене " + exitPriceFromSell.ToString("0." + new string('#', 339)) + " из продажи\n", Color.Brown); }
                if (isLimitExit) { if (Pos > 0) Savelog("Выходим лимитным ордером по цене " + exitPriceFromBuy.ToString("0." + new string('#', 339)) + " из покупки\n", Color.Brown); if (Pos < 0) Savelog("Выходим лимитным ордером по цене " + exitPriceFromSell.ToString("0." + new string('#', 339)) + " из продажи\n", Color.Brown); }
                // & between two bools evaluates both operands and gives the same truth value as
                // &&.
                if (isMarketExit) {if(Pos>0 & toExitFromBuyMarket) Savelog("Выходим по рыночной цене из покупки\n", Color.Brown);
                        if(Pos<0 & toExitFromSellMarket) Savelog("Выходим по рыночной цене из продажи\n", Color.Brown); }

                // Without a mark price the PriceMin/PriceMax band cannot be computed, so the pair
                // is skipped after its signals were logged but before any order is sent or
                // cancelled.
                if (!mark.ContainsKey(symbols[i])) {
                    Savelog("Не найдена цена маркировки для символа " + symbols[i] + " \n", Color.Red);
                    continue;
                }
                // The band around the mark price comes from per-symbol multipliers held by the
                // Binance class. With a mark of 100, multiUp 1.05 and multiDown 0.95, the band is
                // 95..105. Stop-loss and take-profit levels outside it are held back further down.
                double PriceMax = Binance.multiUp[symbols[i]] * mark[symbols[i]];
                double PriceMin = Binance.multiDown[symbols[i]] * mark[symbols[i]];

                // Exit-only and flat: any resting orders can only be entry orders, so all of the
                // pair's orders are cancelled and the pair ends.
                if (!isOpenPos && isOpenOrders && isExitOnly[i] == true) {
                    Savelog("Запрет на открытие новых позиций, но есть ордера - снимаем их\n", Color.DarkRed);
                    await CancellAllSymbol(symbols[i]);
                    continue;
                }
                // Exit-only, flat and with no orders: there is nothing to manage.
                if (!isOpenPos && !isOpenOrders && isExitOnly[i] == true) continue;

                // Flat with no orders, so a fresh entry. trailPrice is reset so a new position
                // starts its trailing stop from scratch. A market signal sends one order and ends
                // the pair. Limit and stop modes may place both a buy and a sell in the same pass,
                // because a successful placement does not end the pair. A guard's continue on the
                // buy side also skips the sell side for this pass.
                if (!isOpenPos && !isOpenOrders) {
                    trailPrice[i] = 0;
                    // After the buy attempt the pair ends whatever its outcome, so a sell signal
                    // in the same pass is not acted on.
                    if(isBuy[i] & toBuyMarket) {
                        string ord = await Binance.SendOrderMKTFutures(symbols[i], "BUY", volume[i]);
                        // An empty string from a send call means failure; this test recurs after
                        // every order placement below.
                        if (ord == "") { Savelog("Ошибка открытия покупки\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                        Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        continue;
                    }

                    if (isSell[i] & toSellMarket)
                    {
                        string ord = await Binance.SendOrderMKTFutures(symbols[i], "SELL", volume[i]);
                        if (ord == "") { Savelog("Ошибка открытия продажи\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                        Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        continue;
                    }

                    // Only the limit variants set hChannel/lChannel, so these two checks can only
                    // pass in limit mode.
                    if (isBuy[i] & isLimitEntry)
                    {
                        // Both edges must be positive before the first limit order, otherwise the
                        // pair is skipped with the edges logged.
                        if (hChannel <= 0 || lChannel <= 0) {
                            Savelog("Ошибка границ каналов для первого ордера " + lChannel.ToString() + "/" + hChannel.ToString() + "\n", Color.Red);
                            continue;
                        }
                        // A buy limit is sent only while lastPrice is at or above the lower edge.
                        // With lChannel 95 and lastPrice 94 the price has left the channel, and
                        // the pair waits for a later pass.
                        if (lChannel > lastPrice)
                        {
                            Savelog("Цена вне границ канала " + lastPrice.ToString() + "/" + lChannel.ToString() + " - ждем возврата в канал\n", Color.DarkRed);
                            continue;
                        }

                        string ord = await Binance.SendOrderLIMITFutures(symbols[i], "BUY", "LIMIT", volume[i], entryPriceBuy);
                        if (ord == "") { Savelog("Ошибка открытия покупки\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                        Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                    }

                    // The sell side repeats the edge checks because a continue on the buy side
                    // never reaches here.
                    if (isSell[i] & isLimitEntry)
                    {
                        if (hChannel <= 0 || lChannel <= 0)
                        {
                            Savelog("Ошибка границ каналов для первого ордера " + lChannel.ToString() + "/" + hChannel.ToString() + "\n", Color.Red);
                            continue;
                        }
                        // Mirror test on the upper edge: with hChannel 105 and lastPrice 106 the
                        // price is above the channel, and no sell limit is sent.
                        if (hChannel < lastPrice)
                        {
                            Savelog("Цена вне границ канала " + lastPrice.ToString() + "/" + hChannel.ToString() + " - ждем возврата в канал\n", Color.DarkRed);
                            continue;
                        }
                        string ord = await Binance.SendOrderLIMITFutures(symbols[i], "SELL", "LIMIT", volume[i], entryPriceSell);
                        if (ord == "") { Savelog("Ошибка открытия продажи\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                        Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                    }

                    // Stop mode places the buy stop at entryPriceBuy for volume[i].
                    if (isBuy[i] & isStopEntry)
                    {
                        // A buy stop is sent only at or above the last price. With lastPrice 106
                        // and entryPriceBuy 105 the pair is skipped; equal prices still place the
                        // order.
                        if (lastPrice > entryPriceBuy)
                        {
                            Savelog("Текущие котировки (" + lastPrice.ToString() + ") выше стоп-ордера на покупку (" + entryPriceBuy.ToString() + ") -  не ставим ордер\n", Color.DarkGray);
                            continue;
                        }
                        string ord = await Binance.SendOrderSTOPFutures(symbols[i], "BUY", volume[i], entryPriceBuy);
                        if (ord == "") { Savelog("Ошибка открытия покупки\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                        Savelog("Ордер успешно отправлен " + ord + " (" + lastPrice.ToString() + ")\n", Color.Blue);
                    }

                    // The sell stop is checked the same way against lastPrice.
                    if (isSell[i] & isStopEntry)
                    {
                        // A sell stop is sent only at or below the last price. With lastPrice 94
                        // and entryPriceSell 95 the pair is skipped.
                        if (lastPrice < entryPriceSell)
                        {
                            Savelog("Текущие котировки (" + lastPrice.ToString() + ") ниже стоп-ордера на продажу (" + entryPriceSell.ToString() + ") -  не ставим ордер\n", Color.DarkGray);
                            continue;
                        }
                        string ord = await Binance.SendOrderSTOPFutures(symbols[i], "SELL", volume[i], entryPriceSell);
                        if (ord == "") { Savelog("Ошибка открытия продажи\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                        Savelog("Ордер успешно отправлен " + ord + " (" + lastPrice.ToString() + ")\n", Color.Blue);
                    }

                    
                }
                
                // With a position and a market exit mode, a matching signal first cancels every
                // order in the four lists gathered above. It then closes the whole position with
                // an opposite market order for |Pos|, and the pair ends whether or not the close
                // succeeded.
                if (Math.Abs(Pos) > 0 && isMarketExit)
                {
                    if (Pos > 0 && toExitFromBuyMarket)
                    {
                        // Cancelling first keeps stop-loss, take-profit and add-on orders from
                        // being left behind against a position that is about to be closed.
                        if (buyLimitCount > 0) await CancellList(symbols[i], buyLimitID);
                        if (sellLimitCount > 0) await CancellList(symbols[i], sellLimitID);
                        if (buyStopCount > 0) await CancellList(symbols[i], buyStopID);
                        if (sellStopCount > 0) await CancellList(symbols[i], sellStopID);
                        // The closing quantity is the absolute position size, so a long of 0.5 is
                        // closed by a SELL of 0.5.
                        string ord = await Binance.SendOrderMKTFutures(symbols[i], "SELL", Math.Abs(Pos));
                        if (ord == "") { Savelog("Ошибка закрытия покупки маркет одером\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                        Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        continue;
                    }
                    // Short mirror: a BUY market order for |Pos| closes the short after the pair's
                    // lists are cancelled.
                    if (Pos < 0 && toExitFromSellMarket)
                    {
                        if (buyLimitCount > 0) await CancellList(symbols[i], buyLimitID);
                        if (sellLimitCount > 0) await CancellList(symbols[i], sellLimitID);
                        if (buyStopCount > 0) await CancellList(symbols[i], buyStopID);
                        if (sellStopCount > 0) await CancellList(symbols[i], sellStopID);
                        string ord = await Binance.SendOrderMKTFutures(symbols[i], "BUY", Math.Abs(Pos));
                        if (ord == "") { Savelog("Ошибка закрытия продажи маркет одером\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                        Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        continue;
                    }
                }

                // Derives a single stop-loss level and a single take-profit level for the position
                // from several sources each. isSL and isTP are finally set by the last checks in
                // each side: a level of 0 means none, and a level outside PriceMin..PriceMax is
                // held back with its flag false until price comes back into range.
                bool isSL = false, isTP = false; double slPrice = 0, tpPrice = 0;
                if (Pos > 0)
                {
                    // A long's stop-loss is sl[i] percent below the entry price: OpenPrice 100
                    // with sl 2 gives 98.
                    if (sl[i] > 0) { slPrice = OpenPrice * (1.0 - (sl[i] / 100.0)); Savelog("SL установлен " + sl[i] + "% (" + slPrice + ")\n", Color.Green); isSL = true; }
                    else Savelog("SL не установлен в настройках\n", Color.Green);
                    // The trailing level needs a fresh quote; if the quote fetch fails, the pair
                    // is skipped before any stop-loss or take-profit order is changed.
                    if (trail[i] > 0)
                    {
                        var qt = await Binance.GetQuotesFutures(symbols[i]);
                        if (qt == null) { Savelog("Ошибка получения котировок\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                        // The trailing level follows the ask. It is first set to Ask × (1 −
                        // trail[i]/100) and afterwards only raised. If trail[i]/100 evaluates to
                        // 0.01, an ask of 110 gives 108.9, and a later ask of 105 (candidate
                        // 103.95) leaves 108.9 in place. trailPrice[i] survives between passes and
                        // is reset to 0 only while the pair is flat.
                        if (trailPrice[i] == 0) trailPrice[i] = qt.Ask * (1 - (trail[i] / 100)); else { if (trailPrice[i] < (qt.Ask * (1 - (trail[i] / 100)))) trailPrice[i] = qt.Ask * (1 - (trail[i] / 100)); }
                        // For a long, the highest candidate is the tightest stop, so slPrice
                        // becomes the larger of the percent stop and the trailing level: 98 and 99
                        // give 99.
                        Savelog("Trailing установлен " + trail[i] + "% (" + trailPrice[i] + ")\n", Color.Green); isSL = true; if (slPrice < trailPrice[i]) slPrice = trailPrice[i];
                    }
                    else Savelog("Trailing не установлен в настройках\n", Color.Green);

                    // A stop-type exit level joins the same maximum. With 99 already chosen, an
                    // exit level of 97 leaves 99, and an exit level of 99.5 replaces it.
                    if (isStopExit) { Savelog("Стоп-сигнал на выход установлен " + exitPriceFromBuy.ToString() + "\n", Color.Green); isSL = true; if (slPrice < exitPriceFromBuy) slPrice = exitPriceFromBuy; }
                    // A zero slPrice leaves no stop-loss wanted. A level below PriceMin, for
                    // example 90 with PriceMin 95, is logged and withheld; any stop-loss already
                    // resting is then cancelled by the reconciliation below until the level is
                    // back inside the band.
                    if (slPrice == 0) { isSL = false; Savelog("Ни один стоп-сигнал на выход установлен \n", Color.DarkGreen); }
                    else { isSL = true; Savelog("Cтоп-сигнал на выход установлен " + slPrice.ToString() + " (общий)\n", Color.DarkGreen); if (slPrice < PriceMin) { isSL = false; Savelog("Cтоп-сигнал на выход установлен по цене ниже минимума - " + PriceMin.ToString() + " (ордер будет установлен, когда цена будет в диапазоне)\n", Color.DarkGreen); } }

                    // A long's take-profit is tp[i] percent above entry: OpenPrice 100 with tp 3
                    // gives 103.
                    if (tp[i] > 0) { tpPrice = OpenPrice * (1.0 + (tp[i] / 100.0)); Savelog("TP установлен " + tp[i] + "% (" + tpPrice + ")\n", Color.Green); isTP = true; }
                    else Savelog("TP не установлен в настройках\n", Color.Green);
                    // A limit-type exit level replaces the percent take-profit only when it is
                    // higher: 103 against an exit at 104 gives 104, against an exit at 102 stays
                    // 103.
                    if (isLimitExit) { Savelog("Лимитный сигнал на выход установлен " + exitPriceFromBuy.ToString() + "\n", Color.Green); isTP = true; if (tpPrice < exitPriceFromBuy) tpPrice = exitPriceFromBuy; }
                    // A take-profit above PriceMax is withheld in the same way a stop below
                    // PriceMin is.
                    if (tpPrice == 0) { isTP = false; Savelog("Ни один тейк-профит сигнал на выход установлен \n", Color.DarkGreen); }
                    else { isTP = true; Savelog("Тейк профит на выход установлен " + tpPrice.ToString() + " (общий)\n", Color.DarkGreen); if (tpPrice > PriceMax) { isTP = false; Savelog("Тейк-профит на выход установлен по цене выше максимума - " + PriceMax.ToString() + " (ордер будет установлен, когда цена будет в диапазоне)\n", Color.DarkGreen); } }
                }
                // Short mirror: the stop-loss sits above entry, trailing comes from the bid and is
                // only lowered, and the lowest stop candidate wins.
                if (Pos < 0)
                {
                    // OpenPrice 100 with sl 2 gives a short stop-loss at 102.
                    if (sl[i] > 0) { slPrice = OpenPrice * (1.0 + (sl[i] / 100.0)); Savelog("SL установлен " + sl[i] + "% (" + slPrice + ")\n", Color.Green); isSL = true; }
                    else Savelog("SL не установлен в настройках\n", Color.Green);
                    if (trail[i] > 0)
                    {
                        var qt = await Binance.GetQuotesFutures(symbols[i]);
                        if (qt == null) { Savelog("Ошибка получения котировок\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                        // Bid × (1 + trail[i]/100), lowered only. If trail[i]/100 is 0.01 and the
                        // bid is 90 the level is 90.9, and a later bid of 95 (candidate 95.95)
                        // keeps 90.9.
                        if (trailPrice[i] == 0) trailPrice[i] = qt.Bid * (1 + (trail[i] / 100)); else { if (trailPrice[i] > (qt.Bid * (1 + (trail[i] / 100)))) trailPrice[i] = (qt.Bid * (1 + (trail[i] / 100))); }
                        // For a short the lowest candidate level wins; 0 means no level yet.
                        Savelog("Trailing установлен " + trail[i] + "% (" + trailPrice[i] + ")\n", Color.Green); isSL = true; if (slPrice == 0 || slPrice > trailPrice[i]) slPrice = trailPrice[i];
                    }
                    else Savelog("Trailing не установлен в настройках\n", Color.Green);

                    // A stop-type exit level for a short competes under the same lowest-wins rule:
                    // 102 against an exit level of 101 gives 101.
                    if (isStopExit) { Savelog("Стоп-сигнал на выход установлен " + exitPriceFromSell.ToString() + "\n", Color.Green); isSL = true; if (slPrice == 0 || slPrice > exitPriceFromSell) slPrice = exitPriceFromSell; }
                    // A short's stop above PriceMax is withheld, mirroring the PriceMin test for a
                    // long.
                    if (slPrice == 0) { isSL = false; Savelog("Ни один стоп-сигнал на выход установлен \n", Color.DarkGreen); }
                    else { isSL = true; Savelog("Cтоп-сигнал на выход установлен " + slPrice.ToString() + " (общий)\n", Color.DarkGreen); if (slPrice > PriceMax) { isSL = false; Savelog("Cтоп-сигнал на выход установлен по цене выше максимума - " + PriceMax.ToString() + " (ордер будет установлен, когда цена будет в диапазоне)\n", Color.DarkGreen); } }

                    // A short's take-profit is below entry: OpenPrice 100 with tp 3 gives 97.
                    if (tp[i] > 0) { tpPrice = OpenPrice * (1.0 - (tp[i] / 100.0)); Savelog("TP установлен " + tp[i] + "% (" + tpPrice + ")\n", Color.Green); isTP = true; }
                    else Savelog("TP не установлен в настройках\n", Color.Green);
                    // As on the long side, the limit exit level replaces the percent take-profit
                    // only when it is higher: exit 96 leaves 97, and exit 98 gives 98.
                    if (isLimitExit) { Savelog("Лимитный сигнал на выход установлен " + exitPriceFromSell.ToString() + "\n", Color.Green); isTP = true; if (tpPrice < exitPriceFromSell) tpPrice = exitPriceFromSell; }
                    // A short's take-profit below PriceMin is withheld.
                    if (tpPrice == 0) { isTP = false; Savelog("Ни один тейк-профит сигнал на выход установлен \n", Color.DarkGreen); }
                    else { isTP = true; Savelog("Тейк профит на выход установлен " + tpPrice.ToString() + " (общий)\n", Color.DarkGreen); if (tpPrice < PriceMin) { isTP = false; Savelog("Тейк-профит на выход установлен по цене ниже минимума - " + PriceMin.ToString() + " (ордер будет установлен, когда цена будет в диапазоне)\n", Color.DarkGreen); } }
                }

                // Flat but with orders: these are pending entry orders. They are repaired so the
                // pair holds at most one order per allowed side of the current mode, at the
                // current price and volume. trailPrice is reset since the pair is flat. isContinue
                // records that an order was re-sent and decides, after every side has been
                // checked, whether the pair ends.
                if (!isOpenPos && isOpenOrders)
                {
                    trailPrice[i] = 0;
                    bool isContinue = false;
                    // A market strategy keeps no resting entry orders; the pair's orders are
                    // cancelled, and the pair waits for the next pass.
                    if (isMarketEntry && (sellStopCount > 0 || buyStopCount > 0 || sellLimitCount > 0 || buyLimitCount > 0)) 
                    {
                        // The counts are logged in buy-stop/sell-stop/buy-limit/sell-limit order.
                        Savelog("При рыночной сделке есть отложенные ордера - снимаем (" + buyStopCount.ToString() + "/" + sellStopCount.ToString() + "/" + buyLimitCount.ToString() + "/" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                        await CancellAllSymbol(symbols[i]);
                        continue;
                    }
                    // Limit mode, buy side. Any stop order for the pair clears everything first.
                    // No buy limit leads to one being placed; two or more are all cancelled and
                    // rebuilt on a later pass; exactly one is compared with the wanted volume and
                    // price.
                    if (isBuy[i] & isLimitEntry)
                    {
                        if (sellStopCount > 0 || buyStopCount > 0)
                        {
                            Savelog("При лимитной покупке есть стоп ордера - снимаем (" + buyStopCount.ToString() + "/" + sellStopCount.ToString() + ")\n", Color.DarkRed);
                            await CancellAllSymbol(symbols[i]);
                            continue;
                        }
                        // Placing a missing buy limit does not end the pair, so the sell side is
                        // still checked in the same pass.
                        if (buyLimitCount == 0)
                        {
                            Savelog("Отсутвует ордер на покупку при разрешении на покупку - открываем ордер\n", Color.DarkRed);
                            string ord = await Binance.SendOrderLIMITFutures(symbols[i], "BUY", "LIMIT", volume[i], entryPriceBuy);
                            if (ord == "") { Savelog("Ошибка открытия покупки\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }
                        // Cancelling everything rather than the extras means the single order is
                        // recreated on the next pass, when the count reads 0.
                        if (buyLimitCount > 1)
                        {
                            Savelog("Слишком много лимитных ордеров на покупку (" + buyLimitCount.ToString() + ") - снимаем все ордера\n", Color.DarkRed);
                            await CancellAllSymbol(symbols[i]);
                            continue;
                        }
                        if (buyLimitCount == 1)
                        {
                            // Differences are measured against the symbol's step sizes. With
                            // price_precision 0.01, an order at 100.00 and a target of 100.004
                            // differ by 0.004 and the order stays; a target of 100.02 differs by
                            // 0.02 and triggers a cancel and re-send. Volume is compared against
                            // precision in the same way.
                            double resVol = Math.Abs(buyLimitVolume[0] - volume[i]);
                            double resPrice = Math.Abs(buyLimitPrice[0] - entryPriceBuy);
                            bool isResendOrder = false;
                            // Volume and price drift are tested independently; either one alone is
                            // enough to replace the order.
                            if (resVol >= Binance.precision[symbols[i]])
                            {
                                Savelog("Изменился объем ордера " + buyLimitVolume[0].ToString() + "/" + volume[i].ToString() + " (лимитная покупка)\n", Color.Brown);
                                isResendOrder = true; isContinue = true;
                            }
                            if (resPrice >= Binance.price_precision[symbols[i]])
                            {
                                Savelog("Изменилась цена ордера " + buyLimitPrice[0].ToString() + "/" + entryPriceBuy.ToString() + " (лимитная покупка)\n", Color.Brown);
                                isResendOrder = true; isContinue = true;
                            }
                            // The old order is cancelled before the new one is sent, so the pair
                            // never holds two buy limits at once; the cancel result is only
                            // logged.
                            if (isResendOrder)
                            {
                                Savelog("Снимаем ордер " + buyLimitID[0].ToString() + " для установки нового\n", Color.Brown);
                                string result = await Binance.CancelOrderFutures(symbols[i], buyLimitID[0]);
                                Savelog("Ордер " + buyLimitID[0].ToString() + " успешно отменен (отмена ордеров)\nРезультат - " + result + "\n", Color.Green);
                                string ord = await Binance.SendOrderLIMITFutures(symbols[i], "BUY", "LIMIT", volume[i], entryPriceBuy);
                                if (ord == "") { Savelog("Ошибка открытия покупки\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                                Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                            }
                        }
                    }
                    // An entry side that is no longer allowed but still has an order clears all of
                    // the pair's orders, not only that side.
                    if (!isBuy[i] & isLimitEntry && buyLimitCount > 0)
                    {
                        Savelog("Покупка запрещена, но есть лимитный ордер (" + buyLimitCount.ToString() + ") - снимаем все ордера\n", Color.DarkRed);
                        await CancellAllSymbol(symbols[i]);
                        continue;
                    }
                    // Limit mode, sell side, with the same rules as the buy side.
                    if (isSell[i] & isLimitEntry)
                    {
                        if (sellStopCount > 0 || buyStopCount > 0)
                        {
                            Savelog("При лимитной продаже есть стоп ордера - снимаем (" + buyStopCount.ToString() + "/" + sellStopCount.ToString() + ")\n", Color.DarkRed);
                            await CancellAllSymbol(symbols[i]);
                            continue;
                        }
                        // Unlike the buy side, placing a missing sell limit ends the pair for this
                        // pass, so the stop-mode checks below are not reached after it.
                        if (sellLimitCount == 0)
                        {
                            Savelog("Отсутвует ордер на продажу при разрешении на продажу - открываем ордер\n", Color.DarkRed);
                            string ord = await Binance.SendOrderLIMITFutures(symbols[i], "SELL", "LIMIT", volume[i], entryPriceSell);
                            if (ord == "") { Savelog("Ошибка открытия продажу\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                            continue;
                        }
                        // Several sell limits are all cancelled and the single one is rebuilt on a
                        // later pass.
                        if (sellLimitCount > 1)
                        {
                            Savelog("Слишком много лимитных ордеров на продажу (" + sellLimitCount.ToString() + ") - снимаем все ордера\n", Color.DarkRed);
                            await CancellAllSymbol(symbols[i]);
                            continue;
                        }
                        // A single sell limit is kept only while its volume is within precision of
                        // volume[i] and its price within price_precision of entryPriceSell.
                        if (sellLimitCount == 1)
                        {
                            double resVol = Math.Abs(sellLimitVolume[0] - volume[i]);
                            double resPrice = Math.Abs(sellLimitPrice[0] - entryPriceSell);
                            bool isResendOrder = false;
                            if (resVol >= Binance.precision[symbols[i]])
                            {
                                Savelog("Изменился объем ордера " + sellLimitVolume[0].ToString() + "/" + volume[i].ToString() + " (лимитная продажа)\n", Color.Brown);
                                isResendOrder = true; isContinue = true;
                            }
                            if (resPrice >= Binance.price_precision[symbols[i]])
                            {
                                Savelog("Изменилась цена ордера " + sellLimitPrice[0].ToString() +"/" + entryPriceSell.ToString() + " (лимитная продажа)\n", Color.Brown);
                                isResendOrder = true; isContinue = true;
                            }
                            if (isResendOrder)
                            {
                                Savelog("Снимаем ордер " + sellLimitID[0].ToString() + " для установки нового\n", Color.Brown);
                                string result = await Binance.CancelOrderFutures(symbols[i], sellLimitID[0]);
                                Savelog("Ордер " + sellLimitID[0].ToString() + " успешно отменен (отмена ордеров)\nРезультат - " + result + "\n", Color.Green);
                                string ord = await Binance.SendOrderLIMITFutures(symbols[i], "SELL", "LIMIT", volume[i], entryPriceSell);
                                if (ord == "") { Savelog("Ошибка открытия продажи\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                                Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                            }
                        }
                    }
                    // A forbidden sell side with a resting sell limit clears every order of the
                    // pair.
                    if (!isSell[i] & isLimitEntry && sellLimitCount > 0)
                    {
                        Savelog("Продажа запрещена, но есть лимитный ордер (" + sellLimitCount.ToString() + ") - снимаем все ордера\n", Color.DarkRed);
                        await CancellAllSymbol(symbols[i]);
                        continue;
                    }
                    // Stop mode, buy side. Limit orders are cleared first, then the buy stop count
                    // is brought to one order at entryPriceBuy for volume[i].
                    if (isBuy[i] & isStopEntry)
                    {
                        if (sellLimitCount > 0 || buyLimitCount > 0)
                        {
                            Savelog("При стоп-ордера на покупку есть лимитные ордера ордера - снимаем (" + buyLimitCount.ToString() + "/" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                            await CancellAllSymbol(symbols[i]);
                            continue;
                        }
                        if (buyStopCount == 0)
                        {
                            Savelog("Отсутвует ордер на покупку при разрешении на покупку - открываем ордер\n", Color.DarkRed);
                            // A missing buy stop is placed only at or above the last price;
                            // otherwise the pair waits for a later pass.
                            if (lastPrice > entryPriceBuy)
                            {
                                Savelog("Текущие котировки (" + lastPrice.ToString() + ") выше стоп-ордера на покупку (" + entryPriceBuy.ToString() + ") -  не ставим ордер\n", Color.DarkGray);
                                continue;
                            }
                            string ord = await Binance.SendOrderSTOPFutures(symbols[i], "BUY", volume[i], entryPriceBuy);
                            if (ord == "") { Savelog("Ошибка открытия покупки\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }
                        // Two or more buy stops lead to a full cancel, and the single stop is
                        // placed again on a later pass.
                        if (buyStopCount > 1)
                        {
                            Savelog("Слишком много стоп ордеров на покупку (" + buyStopCount.ToString() + ") - снимаем все ордера\n", Color.DarkRed);
                            await CancellAllSymbol(symbols[i]);
                            continue;
                        }
                        if (buyStopCount == 1)
                        {
                            double resVol = Math.Abs(buyStopVolume[0] - volume[i]);
                            double resPrice = Math.Abs(buyStopPrice[0] - entryPriceBuy);
                            bool isResendOrder = false;
                            if (resVol >= Binance.precision[symbols[i]])
                            {
                                Savelog("Изменился объем ордера " + buyStopVolume[0].ToString()+"/" + volume[i].ToString() + " (стоп покупка)\n", Color.Brown);
                                isResendOrder = true; isContinue = true;
                            }
                            if (resPrice >= Binance.price_precision[symbols[i]])
                            {
                                Savelog("Изменилась цена ордера " + buyStopPrice[0].ToString() + "/" + entryPriceBuy.ToString() + " (стоп покупка)\n", Color.Brown);
                                isResendOrder = true; isContinue = true;
                            }
                            // A drifted buy stop is re-sent only while lastPrice is at or below
                            // the new trigger. Otherwise the old order is left as it is, although
                            // isContinue still ends the pair.
                            if (isResendOrder && lastPrice <= entryPriceBuy)
                            {
                                Savelog("Снимаем ордер " + buyStopID[0].ToString() + " для установки нового\n", Color.Brown);
                                string result = await Binance.CancelOrderFutures(symbols[i], buyStopID[0]);
                                Savelog("Ордер " + buyStopID[0].ToString() + " успешно отменен (отмена ордеров)\nРезультат - " + result + "\n", Color.Green);
                                string ord = await Binance.SendOrderSTOPFutures(symbols[i], "BUY", volume[i], entryPriceBuy);
                                if (ord == "") { Savelog("Ошибка открытия покупки\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                                Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                            }
                        }
                    }
                    if (!isBuy[i] & isStopEntry && buyStopCount > 0)
                    {
                        Savelog("Покупка запрещена, но есть стоп ордер (" + buyStopCount.ToString() + ") - снимаем все ордера\n", Color.DarkRed);
                        await CancellAllSymbol(symbols[i]);
                        continue;
                    }
                    // Stop mode, sell side, mirroring the buy side, with the price guard reversed.
                    if (isSell[i] & isStopEntry)
                    {
                        if (sellLimitCount > 0 || buyLimitCount > 0)
                        {
                            Savelog("При стоп-ордера на продажу есть лимитные ордера ордера - снимаем (" + buyLimitCount.ToString() + "/" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                            await CancellAllSymbol(symbols[i]);
                            continue;
                        }
                        if (sellStopCount == 0)
                        {
                            Savelog("Отсутвует ордер на продажу при разрешении на продажу - открываем ордер\n", Color.DarkRed);
                            // A missing sell stop is placed only at or below the last price.
                            if (lastPrice < entryPriceSell)
                            {
                                Savelog("Текущие котировки (" + lastPrice.ToString() + ") ниже стоп-ордера на продажу (" + entryPriceSell.ToString() + ") -  не ставим ордер\n", Color.DarkGray);
                                continue;
                            }
                            string ord = await Binance.SendOrderSTOPFutures(symbols[i], "SELL", volume[i], entryPriceSell);
                            if (ord == "") { Savelog("Ошибка открытия продажи\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }
                        if (sellStopCount > 1)
                        {
                            Savelog("Слишком много стоп ордеров на продажу (" + sellStopCount.ToString() + ") - снимаем все ордера\n", Color.DarkRed);
                            await CancellAllSymbol(symbols[i]);
                            continue;
                        }
                        if (sellStopCount == 1)
                        {
                            double resVol = Math.Abs(sellStopVolume[0] - volume[i]);
                            double resPrice = Math.Abs(sellStopPrice[0] - entryPriceSell);
                            bool isResendOrder = false;
                            if (resVol >= Binance.precision[symbols[i]])
                            {
                                Savelog("Изменился объем ордера " + sellStopVolume[0].ToString() + "/" + volume[i].ToString() + " (стоп продажа)\n", Color.Brown);
                                isResendOrder = true; isContinue = true;
                            }
                            if (resPrice >= Binance.price_precision[symbols[i]])
                            {
                                Savelog("Изменилась цена ордера " + sellStopPrice[0].ToString() + "/" + entryPriceSell.ToString() + " (стоп продажа)\n", Color.Brown);
                                isResendOrder = true; isContinue = true;
                            }
                            // A drifted sell stop is re-sent only while lastPrice is at or above
                            // the new trigger.
                            if (isResendOrder && lastPrice >= entryPriceSell)
                            {
                                Savelog("Снимаем ордер " + sellStopID[0].ToString() + " для установки нового\n", Color.Brown);
                                string result = await Binance.CancelOrderFutures(symbols[i], sellStopID[0]);
                                Savelog("Ордер " + sellStopID[0].ToString() + " успешно отменен (отмена ордеров)\nРезультат - " + result + "\n", Color.Green);
                                string ord = await Binance.SendOrderSTOPFutures(symbols[i], "SELL", volume[i], entryPriceSell);
                                if (ord == "") { Savelog("Ошибка открытия продажи\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                                Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                            }
                        }
                    }
                    // A forbidden sell side with a resting sell stop clears every order of the
                    // pair.
                    if (!isSell[i] & isStopEntry && sellStopCount > 0)
                    {
                        Savelog("Продажа запрещена, но есть стоп ордер (" + sellStopCount.ToString() + ") - снимаем все ордера\n", Color.DarkRed);
                        await CancellAllSymbol(symbols[i]);
                        continue;
                    }
                    // Ends the pair after a re-send. Without one, control reaches the position
                    // branches below, whose conditions need an open position, so nothing more
                    // happens for a flat pair.
                    if (isContinue) continue;
                }


                // Position smaller than the target volume. Each mode keeps its own entry order for
                // the rest, if it needs one, and makes sure one take-profit and one stop-loss for
                // |Pos| match the levels derived above.
                if (isOpenPos && volume[i] - Math.Abs(Pos) > 0)
                {
                    // res is the volume still to enter: volume 1 with |Pos| 0.4 gives 0.6.
                    double res = volume[i] - Math.Abs(Pos);

                    // Market mode with a long. Entry-side buy stops and buy limits are removed,
                    // because a market strategy keeps no resting entry. Every sell limit counts as
                    // a take-profit and every sell stop as a stop-loss.
                    if (Pos > 0 && isMarketEntry)
                    {
                        if (buyStopCount > 0)
                        {
                            Savelog("При лимитной сделке есть отложенные стоп ордера - снимаем (" + buyStopCount.ToString() + "/" + sellStopCount.ToString() + "/" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                            await CancellList(symbols[i], buyStopID);
                        }
                        if (buyLimitCount > 0)
                        {
                            Savelog("При лимитной сделке есть отложенные лимит ордера - снимаем (" + buyLimitCount.ToString() + "/" + sellLimitCount.ToString() + "/" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                            await CancellList(symbols[i], buyLimitID);
                        }

                        // When no take-profit is wanted (isTP false, which includes a level
                        // withheld outside the band), every sell limit is cancelled.
                        if (!isTP && sellLimitCount > 0)
                        {
                            Savelog("Есть ордер на тейк-профит, при запрещенном тейк-профите (" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                            await CancellList(symbols[i], sellLimitID);
                        }
                        bool isResetTP = false;
                        // No take-profit, or more than one, on the closing side is rebuilt as a
                        // single order.
                        if (isTP && sellLimitCount != 1)
                        {
                            Savelog("Не соответствие количество ордеров на тейк-профит (" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                            isResetTP = true;
                        }
                        // The single take-profit stays only while both its price, within
                        // price_precision of tpPrice, and its volume, within precision of |Pos|,
                        // still match. A position that grows changes |Pos| and forces a re-send.
                        if (isTP && sellLimitCount == 1)
                        {
                            // With price_precision 0.01, an order at 103.00 against a tpPrice of
                            // 103.005 stays, while 103.02 is replaced.
                            if (Math.Abs(sellLimitPrice[0] - tpPrice) >= Binance.price_precision[symbols[i]]){ Savelog("Не соответствие цены ордера на тейк-профит " + sellLimitPrice[0].ToString() + "/" + tpPrice.ToString() + "\n", Color.DarkRed); isResetTP = true; }
                            if (Math.Abs(sellLimitVolume[0] - Math.Abs(Pos)) >= Binance.precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + sellLimitVolume[0].ToString() + "/" + Math.Abs(Pos).ToString() + "\n", Color.DarkRed); isResetTP = true; }
                        }
                        // A reset cancels the whole list, which may hold zero, one or several
                        // orders, then places one limit for |Pos| at tpPrice. A failed placement
                        // skips the stop-loss step for this pass.
                        if (isResetTP)
                        {
                            await CancellList(symbols[i], sellLimitID);
                            Savelog("Переустанавливаем тейк-профит\n", Color.DarkRed);
                            string ord = await Binance.SendOrderLIMITFutures(symbols[i], "SELL", "LIMIT", Math.Abs(Pos), tpPrice);
                            if (ord == "") { Savelog("Ошибка открытия тейк-профита\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }

                        // The stop-loss follows the same pattern as the take-profit: cancel when
                        // none is wanted, rebuild when the count isn't one or price or volume
                        // drifted, then place one stop for |Pos| at slPrice.
                        if (!isSL && sellStopCount > 0) { Savelog("Есть ордер на стоп-лосс, при запрещенном стоп-лоссе (" + sellStopCount.ToString() + ")\n", Color.DarkRed); await CancellList(symbols[i], sellStopID); }
                        bool isResetSL = false;
                        // With no stop-loss resting and isSL true, the count of 0 alone is enough
                        // to trigger placement.
                        if (isSL && sellStopCount != 1) { Savelog("Не соответствие количество ордеров на стоп-лосс (" + sellStopCount.ToString() + ")\n", Color.DarkRed); isResetSL = true; }
                        if (isSL && sellStopCount == 1)
                        {
                            if (Math.Abs(sellStopPrice[0] - slPrice) >= Binance.price_precision[symbols[i]]) { Savelog("Не соответствие цены ордера на стоп-лосс " + sellStopPrice[0].ToString() + "/" + slPrice.ToString() + "\n", Color.DarkRed); isResetSL = true; }
                            if (Math.Abs(sellStopVolume[0] - Math.Abs(Pos)) >= Binance.precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + sellStopVolume[0].ToString() + "/" + Math.Abs(Pos).ToString() + "\n", Color.DarkRed); isResetSL = true; }
                        }
                        if (isResetSL)
                        {
                            await CancellList(symbols[i], sellStopID);
                            Savelog("Переустанавливаем стоп-лосс\n", Color.DarkRed);
                            String ord = await Binance.SendOrderSTOPFutures(symbols[i], "SELL", Math.Abs(Pos), slPrice);
                            if (ord == "") { Savelog("Ошибка открытия стоп-лосса\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }
                    }
                    // Short mirror of the market branch: sell stops and sell limits are entry-side
                    // and removed, buy limits are take-profits, and buy stops are stop-losses.
                    if (Pos < 0 && isMarketEntry)
                    {
                        if (sellStopCount > 0) 
                        { 
                            Savelog("При лимитной сделке есть отложенные ордера - снимаем (" + buyStopCount.ToString() + "/" + sellStopCount.ToString() + "/" + buyLimitCount.ToString() + ")\n", Color.DarkRed); 
                            await CancellList(symbols[i], sellStopID); 
                        }
                        if (sellLimitCount > 0) 
                        {
                            Savelog("При лимитной сделке есть отложенные ордера - снимаем (" + buyLimitCount.ToString() + "/" + sellLimitCount.ToString() + "/" + buyLimitCount.ToString() + ")\n", Color.DarkRed);
                            await CancellList(symbols[i], sellLimitID); 
                        }
                        // Without a wanted take-profit, every buy limit of a short is cancelled.
                        if (!isTP && buyLimitCount > 0)
                        {
                            Savelog("Есть ордер на тейк-профит, при запрещенном тейк-профите (" + buyLimitCount.ToString() + ")\n", Color.DarkRed);
                            await CancellList(symbols[i], buyLimitID);
                        }
                        bool isResetTP = false;
                        if (isTP && buyLimitCount != 1)
                        {
                            Savelog("Не соответствие количество ордеров на тейк-профит (" + buyLimitCount.ToString() + ")\n", Color.DarkRed);
                            isResetTP = true;
                        }
                        // The single buy-limit take-profit is compared with tpPrice and |Pos|
                        // using the pair's step sizes.
                        if (isTP && buyLimitCount == 1)
                        {
                            if (Math.Abs(buyLimitPrice[0] - tpPrice) >= Binance.price_precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + buyLimitPrice[0].ToString() + "/" + tpPrice.ToString() + "\n", Color.DarkRed); isResetTP = true; }
                            if (Math.Abs(buyLimitVolume[0] - Math.Abs(Pos)) >= Binance.precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + buyLimitVolume[0].ToString() + "/" + Math.Abs(Pos).ToString() + "\n", Color.DarkRed); isResetTP = true; }
                        }
                        if (isResetTP)
                        {
                            await CancellList(symbols[i], buyLimitID);
                            Savelog("Переустанавливаем тейк-профит\n", Color.DarkRed);
                            String ord = await Binance.SendOrderLIMITFutures(symbols[i], "BUY", "LIMIT", Math.Abs(Pos), tpPrice);
                            if (ord == "") { Savelog("Ошибка открытия тейк-профита\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }

                        if (!isSL && buyStopCount > 0) { Savelog("Есть ордер на стоп-лосс, при запрещенном стоп-лоссе (" + buyStopCount.ToString() + ")\n", Color.DarkRed); await CancellList(symbols[i], buyStopID); }
                        bool isResetSL = false;
                        if (isSL && buyStopCount != 1) { Savelog("Не соответствие количество ордеров на стоп-лосс (" + buyStopCount.ToString() + ")\n", Color.DarkRed); isResetSL = true; }
                        if (isSL && buyStopCount == 1)
                        {
                            if (Math.Abs(buyStopPrice[0] - slPrice) >= Binance.price_precision[symbols[i]]) { Savelog("Не соответствие цены ордера на стоп-лосс " + buyStopPrice[0].ToString() + "/" + slPrice.ToString() + "\n", Color.DarkRed); isResetSL = true; }
                            if (Math.Abs(buyStopVolume[0] - Math.Abs(Pos)) >= Binance.precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + buyStopVolume[0].ToString() + "/" + Math.Abs(Pos).ToString() + "\n", Color.DarkRed); isResetSL = true; }
                        }
                        if (isResetSL)
                        {
                            await CancellList(symbols[i], buyStopID);
                            Savelog("Переустанавливаем стоп-лосс\n", Color.DarkRed);
                            String ord = await Binance.SendOrderSTOPFutures(symbols[i], "BUY", Math.Abs(Pos), slPrice);
                            if (ord == "") { Savelog("Ошибка открытия стоп-лосса\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }
                    }

                    // Limit mode with a long. Buy stops are removed, the buy limits are the
                    // remaining entry, and one buy limit for res at entryPriceBuy is kept. Sell
                    // limits are take-profits and sell stops are stop-losses.
                    if (Pos > 0 && isLimitEntry)
                    {
                        if (buyStopCount > 0)
                        {
                            Savelog("При лимитной сделке есть отложенные ордера - снимаем (" + buyStopCount.ToString() + "/" + sellStopCount.ToString() + "/" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                            await CancellList(symbols[i], buyStopID);
                        }
                        bool isResetLimit = false;
                        // More than one buy limit always leads to a rebuild of the single
                        // remaining-entry order.
                        if (buyLimitCount > 1) { Savelog("Слишком много лимитных ордеров на покупку - снимаем (" + buyLimitCount.ToString() + ")\n", Color.DarkRed); isResetLimit = true; }
                        // The remaining-entry order is rebuilt when its volume differs from res or
                        // its price differs from entryPriceBuy by a step or more.
                        if (buyLimitCount == 1 && Math.Abs(buyLimitVolume[0] - res) >= Binance.precision[symbols[i]]) { Savelog("Объем остаточного ордера не совпадает - переустанавливаем (" + res.ToString() + "/" + buyLimitVolume[0].ToString() + ")\n", Color.DarkRed); isResetLimit = true; }
                        if (buyLimitCount == 1 && Math.Abs(buyLimitPrice[0] - entryPriceBuy) >= Binance.price_precision[symbols[i]]) { Savelog("Поменялась цена остаточного ордера не совпадает - переустанавливаем (" + entryPriceBuy.ToString() + "/" + buyLimitPrice[0].ToString() + ")\n", Color.DarkRed); isResetLimit = true; }
                        // A missing remaining-entry order is placed only when res is at least one
                        // volume step; a res of 0.0004 with a 0.001 step places nothing.
                        if (buyLimitCount == 0 && res >= Binance.precision[symbols[i]]) { Savelog("Ордер на докупку остатка не установлен\n", Color.DarkRed); isResetLimit = true; }
                        if (isResetLimit)
                        {
                            await CancellList(symbols[i], buyLimitID);
                            string ord = await Binance.SendOrderLIMITFutures(symbols[i], "BUY", "LIMIT", res, entryPriceBuy);
                            if (ord == "") { Savelog("Ошибка открытия покупки\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }

                        // Take-profit handling here is the same as in the market branch.
                        if (!isTP && sellLimitCount > 0)
                        {
                            Savelog("Есть ордер на тейк-профит, при запрещенном тейк-профите (" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                            await CancellList(symbols[i], sellLimitID);
                        }
                        bool isResetTP = false;
                        if (isTP && sellLimitCount != 1)
                        {
                            Savelog("Не соответствие количество ордеров на тейк-профит (" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                            isResetTP = true;
                        }
                        if (isTP && sellLimitCount == 1)
                        {
                            if (Math.Abs(sellLimitPrice[0] - tpPrice) >= Binance.price_precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + sellLimitPrice[0].ToString() + "/" + tpPrice.ToString() + "\n", Color.DarkRed); isResetTP = true; }
                            if (Math.Abs(sellLimitVolume[0] - Math.Abs(Pos)) >= Binance.precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + sellLimitVolume[0].ToString() + "/" + Math.Abs(Pos).ToString() + "\n", Color.DarkRed); isResetTP = true; }
                        }
                        if (isResetTP)
                        {
                            await CancellList(symbols[i], sellLimitID);
                            Savelog("Переустанавливаем тейк-профит\n", Color.DarkRed);
                            string ord = await Binance.SendOrderLIMITFutures(symbols[i], "SELL", "LIMIT", Math.Abs(Pos), tpPrice);
                            if (ord == "") { Savelog("Ошибка открытия тейк-профита\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }

                        if (!isSL && sellStopCount > 0) { Savelog("Есть ордер на стоп-лосс, при запрещенном стоп-лоссе (" + sellStopCount.ToString() + ")\n", Color.DarkRed); await CancellList(symbols[i], sellStopID); }
                        bool isResetSL = false;
                        if (isSL && sellStopCount != 1) { Savelog("Не соответствие количество ордеров на стоп-лосс (" + sellStopCount.ToString() + ")\n", Color.DarkRed); isResetSL = true; }
                        if (isSL && sellStopCount == 1)
                        {
                            if (Math.Abs(sellStopPrice[0] - slPrice) >= Binance.price_precision[symbols[i]]) { Savelog("Не соответствие цены ордера на стоп-лосс " + sellStopPrice[0].ToString() + "/" + slPrice.ToString() + "\n", Color.DarkRed); isResetSL = true; }
                            if (Math.Abs(sellStopVolume[0] - Math.Abs(Pos)) >= Binance.precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + sellStopVolume[0].ToString() + "/" + Math.Abs(Pos).ToString() + "\n", Color.DarkRed); isResetSL = true; }
                        }
                        if (isResetSL)
                        {
                            await CancellList(symbols[i], sellStopID);
                            Savelog("Переустанавливаем стоп-лосс\n", Color.DarkRed);
                            String ord = await Binance.SendOrderSTOPFutures(symbols[i], "SELL", Math.Abs(Pos), slPrice);
                            if (ord == "") { Savelog("Ошибка открытия стоп-лосса\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }
                    }
                    // Short mirror of the limit branch: sell limits carry the remaining entry at
                    // entryPriceSell, buy limits are take-profits, and buy stops are stop-losses.
                    if(Pos < 0 && isLimitEntry)
                    {
                        if (sellStopCount > 0)
                        {
                            Savelog("При лимитной сделке есть отложенные ордера - снимаем (" + buyStopCount.ToString() + "/" + sellStopCount.ToString() + "/" + buyLimitCount.ToString() + ")\n", Color.DarkRed);
                            await CancellList(symbols[i], sellStopID);
                        }
                        // The same four rebuild triggers apply to the sell limits as to the buy
                        // limits of a long.
                        bool isResetLimit = false;
                        if (sellLimitCount > 1) { Savelog("Слишком много лимитных ордеров на покупку - снимаем (" + sellLimitCount.ToString() + ")\n", Color.DarkRed); isResetLimit = true; }
                        if (sellLimitCount == 1 && Math.Abs(sellLimitVolume[0] - res) >= Binance.precision[symbols[i]]) { Savelog("Объем остаточного ордера не совпадает - переустанавливаем (" + res.ToString() + "/" + sellLimitVolume[0].ToString() + ")\n", Color.DarkRed); isResetLimit = true; }
                        if (sellLimitCount == 1 && Math.Abs(sellLimitPrice[0] - entryPriceSell) >= Binance.price_precision[symbols[i]]) { Savelog("Поменялась цена остаточного ордера не совпадает - переустанавливаем (" + entryPriceSell.ToString() + "/" + sellLimitPrice[0].ToString() + ")\n", Color.DarkRed); isResetLimit = true; }
                        if (sellLimitCount == 0 && res >= Binance.precision[symbols[i]]) { Savelog("Ордер на допродажу остатка не установлен\n", Color.DarkRed); isResetLimit = true; }
                        if (isResetLimit)
                        {
                            await CancellList(symbols[i], sellLimitID);
                            string ord = await Binance.SendOrderLIMITFutures(symbols[i], "SELL", "LIMIT", res, entryPriceSell);
                            if (ord == "") { Savelog("Ошибка открытия продажи\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }

                        if (!isTP && buyLimitCount > 0)
                        {
                            Savelog("Есть ордер на тейк-профит, при запрещенном тейк-профите (" + buyLimitCount.ToString() + ")\n", Color.DarkRed);
                            await CancellList(symbols[i], buyLimitID);
                        }
                        bool isResetTP = false;
                        if (isTP && buyLimitCount != 1)
                        {
                            Savelog("Не соответствие количество ордеров на тейк-профит (" + buyLimitCount.ToString() + ")\n", Color.DarkRed);
                            isResetTP = true;
                        }
                        if (isTP && buyLimitCount == 1)
                        {
                            if (Math.Abs(buyLimitPrice[0] - tpPrice) >= Binance.price_precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + buyLimitPrice[0].ToString() + "/" + tpPrice.ToString() + "\n", Color.DarkRed); isResetTP = true; }
                            if (Math.Abs(buyLimitVolume[0] - Math.Abs(Pos)) >= Binance.precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + buyLimitVolume[0].ToString() + "/" + Math.Abs(Pos).ToString() + "\n", Color.DarkRed); isResetTP = true; }
                        }
                        if (isResetTP)
                        {
                            await CancellList(symbols[i], buyLimitID);
                            Savelog("Переустанавливаем тейк-профит\n", Color.DarkRed);
                            string ord = await Binance.SendOrderLIMITFutures(symbols[i], "BUY", "LIMIT", Math.Abs(Pos), tpPrice);
                            if (ord == "") { Savelog("Ошибка открытия тейк-профита\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }

                        if (!isSL && buyStopCount > 0) { Savelog("Есть ордер на стоп-лосс, при запрещенном стоп-лоссе (" + buyStopCount.ToString() + ")\n", Color.DarkRed); await CancellList(symbols[i], buyStopID); }
                        bool isResetSL = false;
                        if (isSL && buyStopCount != 1) { Savelog("Не соответствие количество ордеров на стоп-лосс (" + buyStopCount.ToString() + ")\n", Color.DarkRed); isResetSL = true; }
                        if (isSL && buyStopCount == 1)
                        {
                            if (Math.Abs(buyStopPrice[0] - slPrice) >= Binance.price_precision[symbols[i]]) { Savelog("Не соответствие цены ордера на стоп-лосс " + buyStopPrice[0].ToString() + "/" + slPrice.ToString() + "\n", Color.DarkRed); isResetSL = true; }
                            if (Math.Abs(buyStopVolume[0] - Math.Abs(Pos)) >= Binance.precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + buyStopVolume[0].ToString() + "/" + Math.Abs(Pos).ToString() + "\n", Color.DarkRed); isResetSL = true; }
                        }
                        if (isResetSL)
                        {
                            await CancellList(symbols[i], buyStopID);
                            Savelog("Переустанавливаем стоп-лосс\n", Color.DarkRed);
                            String ord = await Binance.SendOrderSTOPFutures(symbols[i], "BUY", Math.Abs(Pos), slPrice);
                            if (ord == "") { Savelog("Ошибка открытия стоп-лосса\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }
                    }

                    // Stop mode with a long. Buy limits are removed, and a single buy stop for res
                    // at entryPriceBuy carries the remaining entry. Take-profit and stop-loss
                    // follow the same rules as in the other modes.
                    if (Pos > 0 && isStopEntry)
                    {
                        // Here the buy limits are the entry-side orders removed, the reverse of
                        // the limit branch.
                        if (buyLimitCount > 0)
                        {
                            Savelog("При стоп-сделке есть отложенные ордера - снимаем (" + buyLimitCount.ToString() + "/" + sellLimitCount.ToString() + "/" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                            await CancellList(symbols[i], buyLimitID);
                        }
                        bool isResetLimit = false;
                        if (buyStopCount > 1) { Savelog("Слишком много стоп ордеров на покупку - снимаем (" + buyLimitCount.ToString() + ")\n", Color.DarkRed); isResetLimit = true; }
                        // The same four rebuild triggers as in the limit variant, applied to buy
                        // stops and entryPriceBuy.
                        if (buyStopCount == 1 && Math.Abs(buyStopVolume[0] - res) >= Binance.precision[symbols[i]]) { Savelog("Объем остаточного ордера не совпадает - переустанавливаем (" + res.ToString() + "/" + buyStopVolume[0].ToString() + ")\n", Color.DarkRed); isResetLimit = true; }
                        if (buyStopCount == 1 && Math.Abs(buyStopPrice[0] - entryPriceBuy) >= Binance.price_precision[symbols[i]]) { Savelog("Поменялась цена остаточного ордера не совпадает - переустанавливаем (" + entryPriceBuy.ToString() + "/" + buyStopPrice[0].ToString() + ")\n", Color.DarkRed); isResetLimit = true; }
                        if (buyStopCount == 0 && res >= Binance.precision[symbols[i]]) { Savelog("Ордер на докупку остатка не установлен\n", Color.DarkRed); isResetLimit = true; }
                        if (isResetLimit)
                        {
                            await CancellList(symbols[i], buyStopID);
                            string ord = await Binance.SendOrderSTOPFutures(symbols[i], "BUY", res, entryPriceBuy);
                            if (ord == "") { Savelog("Ошибка открытия покупки\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }

                        if (!isTP && sellLimitCount > 0)
                        {
                            Savelog("Есть ордер на тейк-профит, при запрещенном тейк-профите (" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                            await CancellList(symbols[i], sellLimitID);
                        }
                        bool isResetTP = false;
                        if (isTP && sellLimitCount != 1)
                        {
                            Savelog("Не соответствие количество ордеров на тейк-профит (" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                            isResetTP = true;
                        }
                        if (isTP && sellLimitCount == 1)
                        {
                            if (Math.Abs(sellLimitPrice[0] - tpPrice) >= Binance.price_precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + sellLimitPrice[0].ToString() + "/" + tpPrice.ToString() + "\n", Color.DarkRed); isResetTP = true; }
                            if (Math.Abs(sellLimitVolume[0] - Math.Abs(Pos)) >= Binance.precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + sellLimitVolume[0].ToString() + "/" + Math.Abs(Pos).ToString() + "\n", Color.DarkRed); isResetTP = true; }
                        }
                        if (isResetTP)
                        {
                            await CancellList(symbols[i], sellLimitID);
                            Savelog("Переустанавливаем тейк-профит\n", Color.DarkRed);
                            string ord = await Binance.SendOrderLIMITFutures(symbols[i], "SELL", "LIMIT", Math.Abs(Pos), tpPrice);
                            if (ord == "") { Savelog("Ошибка открытия тейк-профита\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }

                        if (!isSL && sellStopCount > 0) { Savelog("Есть ордер на стоп-лосс, при запрещенном стоп-лоссе (" + sellStopCount.ToString() + ")\n", Color.DarkRed); await CancellList(symbols[i], sellStopID); }
                        bool isResetSL = false;
                        if (isSL && sellStopCount != 1) { Savelog("Не соответствие количество ордеров на стоп-лосс (" + sellStopCount.ToString() + ")\n", Color.DarkRed); isResetSL = true; }
                        if (isSL && sellStopCount == 1)
                        {
                            if (Math.Abs(sellStopPrice[0] - slPrice) >= Binance.price_precision[symbols[i]]) { Savelog("Не соответствие цены ордера на стоп-лосс " + sellStopPrice[0].ToString() + "/" + slPrice.ToString() + "\n", Color.DarkRed); isResetSL = true; }
                            if (Math.Abs(sellStopVolume[0] - Math.Abs(Pos)) >= Binance.precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + sellStopVolume[0].ToString() + "/" + Math.Abs(Pos).ToString() + "\n", Color.DarkRed); isResetSL = true; }
                        }
                        if (isResetSL)
                        {
                            await CancellList(symbols[i], sellStopID);
                            Savelog("Переустанавливаем стоп-лосс\n", Color.DarkRed);
                            String ord = await Binance.SendOrderSTOPFutures(symbols[i], "SELL", Math.Abs(Pos), slPrice);
                            if (ord == "") { Savelog("Ошибка открытия стоп-лосса\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }
                    }
                    // Short mirror of the stop branch: sell limits are removed, and a single sell
                    // stop for res at entryPriceSell carries the remaining entry.
                    if (Pos < 0 && isStopEntry)
                    {
                        if (sellLimitCount > 0)
                        {
                            Savelog("При лимитной сделке есть отложенные ордера - снимаем (" + buyLimitCount.ToString() + "/" + sellLimitCount.ToString() + "/" + buyStopCount.ToString() + ")\n", Color.DarkRed);
                            await CancellList(symbols[i], sellLimitID);
                        }
                        bool isResetLimit = false;
                        // More than one sell stop leads to a rebuild of the single remaining-entry
                        // order.
                        if (sellStopCount > 1) { Savelog("Слишком много лимитных ордеров на покупку - снимаем (" + sellStopCount.ToString() + ")\n", Color.DarkRed); isResetLimit = true; }
                        if (sellStopCount == 1 && Math.Abs(sellStopVolume[0] - res) >= Binance.precision[symbols[i]]) { Savelog("Объем остаточного ордера не совпадает - переустанавливаем (" + res.ToString() + "/" + sellStopVolume[0].ToString() + ")\n", Color.DarkRed); isResetLimit = true; }
                        if (sellStopCount == 1 && Math.Abs(sellStopPrice[0] - entryPriceSell) >= Binance.price_precision[symbols[i]]) { Savelog("Поменялась цена остаточного ордера не совпадает - переустанавливаем (" + entryPriceSell.ToString() + "/" + sellStopPrice[0].ToString() + ")\n", Color.DarkRed); isResetLimit = true; }
                        if (sellStopCount == 0 && res >= Binance.precision[symbols[i]]) { Savelog("Ордер на допродажу остатка не установлен\n", Color.DarkRed); isResetLimit = true; }
                        if (isResetLimit)
                        {
                            await CancellList(symbols[i], sellStopID);
                            string ord = await Binance.SendOrderSTOPFutures(symbols[i], "SELL", res, entryPriceSell);
                            if (ord == "") { Savelog("Ошибка открытия продажи\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }

                        if (!isTP && buyLimitCount > 0)
                        {
                            Savelog("Есть ордер на тейк-профит, при запрещенном тейк-профите (" + buyLimitCount.ToString() + ")\n", Color.DarkRed);
                            await CancellList(symbols[i], buyLimitID);
                        }
                        bool isResetTP = false;
                        if (isTP && buyLimitCount != 1)
                        {
                            Savelog("Не соответствие количество ордеров на тейк-профит (" + buyLimitCount.ToString() + ")\n", Color.DarkRed);
                            isResetTP = true;
                        }
                        if (isTP && buyLimitCount == 1)
                        {
                            if (Math.Abs(buyLimitPrice[0] - tpPrice) >= Binance.price_precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + buyLimitPrice[0].ToString() + "/" + tpPrice.ToString() + "\n", Color.DarkRed); isResetTP = true; }
                            if (Math.Abs(buyLimitVolume[0] - Math.Abs(Pos)) >= Binance.precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + buyLimitVolume[0].ToString() + "/" + Math.Abs(Pos).ToString() + "\n", Color.DarkRed); isResetTP = true; }
                        }
                        if (isResetTP)
                        {
                            await CancellList(symbols[i], buyLimitID);
                            Savelog("Переустанавливаем тейк-профит\n", Color.DarkRed);
                            string ord = await Binance.SendOrderLIMITFutures(symbols[i], "BUY", "LIMIT", Math.Abs(Pos), tpPrice);
                            if (ord == "") { Savelog("Ошибка открытия тейк-профита\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }

                        if (!isSL && buyStopCount > 0) { Savelog("Есть ордер на стоп-лосс, при запрещенном стоп-лоссе (" + buyStopCount.ToString() + ")\n", Color.DarkRed); await CancellList(symbols[i], buyStopID); }
                        bool isResetSL = false;
                        if (isSL && buyStopCount != 1) { Savelog("Не соответствие количество ордеров на стоп-лосс (" + buyStopCount.ToString() + ")\n", Color.DarkRed); isResetSL = true; }
                        if (isSL && buyStopCount == 1)
                        {
                            if (Math.Abs(buyStopPrice[0] - slPrice) >= Binance.price_precision[symbols[i]]) { Savelog("Не соответствие цены ордера на стоп-лосс " + buyStopPrice[0].ToString() + "/" + slPrice.ToString() + "\n", Color.DarkRed); isResetSL = true; }
                            if (Math.Abs(buyStopVolume[0] - Math.Abs(Pos)) >= Binance.precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + buyStopVolume[0].ToString() + "/" + Math.Abs(Pos).ToString() + "\n", Color.DarkRed); isResetSL = true; }
                        }
                        if (isResetSL)
                        {
                            await CancellList(symbols[i], buyStopID);
                            Savelog("Переустанавливаем стоп-лосс\n", Color.DarkRed);
                            String ord = await Binance.SendOrderSTOPFutures(symbols[i], "BUY", Math.Abs(Pos), slPrice);
                            if (ord == "") { Savelog("Ошибка открытия стоп-лосса\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }
                    }
                }
                // Position at or above the target volume: no entry order is needed. The pair keeps
                // one take-profit and one stop-loss for |Pos| and then handles add-on orders
                // according to addBuyType[i]. An exact match, such as volume 1 with |Pos| 1, lands
                // here.
                if (isOpenPos && volume[i] - Math.Abs(Pos) <= 0)
                {
                    if (Pos > 0)
                    {
                        // Take-profit and stop-loss reconciliation runs first, before any add-on
                        // handling, and with the same rules as in the partial-position branches.
                        if (!isTP && sellLimitCount > 0)
                        {
                            Savelog("Есть ордер на тейк-профит, при запрещенном тейк-профите (" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                            await CancellList(symbols[i], sellLimitID);
                        }
                        bool isResetTP = false;
                        if (isTP && sellLimitCount != 1)
                        {
                            Savelog("Не соответствие количество ордеров на тейк-профит (" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                            isResetTP = true;
                        }
                        if (isTP && sellLimitCount == 1)
                        {
                            if (Math.Abs(sellLimitPrice[0] - tpPrice) >= Binance.price_precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + sellLimitPrice[0].ToString() + "/" + tpPrice.ToString() + "\n", Color.DarkRed); isResetTP = true; }
                            if (Math.Abs(sellLimitVolume[0] - Math.Abs(Pos)) >= Binance.precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + sellLimitVolume[0].ToString() + "/" + Math.Abs(Pos).ToString()+"\n", Color.DarkRed); isResetTP = true; }
                        }
                        if (isResetTP)
                        {
                            await CancellList(symbols[i], sellLimitID);
                            Savelog("Переустанавливаем тейк-профит\n", Color.DarkRed);
                            string ord = await Binance.SendOrderLIMITFutures(symbols[i], "SELL", "LIMIT", Math.Abs(Pos), tpPrice);
                            if (ord == "") { Savelog("Ошибка открытия тейк-профита\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }

                        // A withheld or missing stop-loss removes every sell stop; this happens
                        // before the add-on section, which treats stops by mode.
                        if ( !isSL && sellStopCount > 0) { Savelog("Есть ордер на стоп-лосс, при запрещенном стоп-лоссе (" + sellStopCount.ToString() + ")\n", Color.DarkRed); await CancellList(symbols[i], sellStopID); }
                        bool isResetSL = false;
                        if (isSL && sellStopCount != 1) { Savelog("Не соответствие количество ордеров на стоп-лосс (" + sellStopCount.ToString() + ")\n", Color.DarkRed); isResetSL = true; }
                        if (isSL && sellStopCount == 1)
                        {
                            if (Math.Abs(sellStopPrice[0] - slPrice) >= Binance.price_precision[symbols[i]]) { Savelog("Не соответствие цены ордера на стоп-лосс " + sellStopPrice[0].ToString() + "/" + slPrice.ToString() + "\n", Color.DarkRed); isResetSL = true; }
                            if (Math.Abs(sellStopVolume[0] - Math.Abs(Pos)) >= Binance.precision[symbols[i]]) { Savelog("Не соответствие объема для стопа " + sellStopVolume[0].ToString() + "/" + Math.Abs(Pos).ToString() + "\n", Color.DarkRed); isResetSL = true; }
                        }
                        if ( isResetSL)
                        {
                            await CancellList(symbols[i], sellStopID);
                            Savelog("Переустанавливаем стоп-лосс\n", Color.DarkRed);
                            String ord = await Binance.SendOrderSTOPFutures(symbols[i], "SELL", Math.Abs(Pos), slPrice);
                            if (ord == "") { Savelog("Ошибка открытия стоп-лосса\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }
                    }
                    // Short mirror: buy limits are take-profits and buy stops are stop-losses.
                    if (Pos < 0)
                    {
                        if (!isTP && buyLimitCount > 0)
                        {
                            Savelog("Есть ордер на тейк-профит, при запрещенном тейк-профите (" + buyLimitCount.ToString() + ")\n", Color.DarkRed);
                            await CancellList(symbols[i], buyLimitID);
                        }
                        bool isResetTP = false;
                        if (isTP && buyLimitCount != 1)
                        {
                            Savelog("Не соответствие количество ордеров на тейк-профит (" + buyLimitCount.ToString() + ")\n", Color.DarkRed);
                            isResetTP = true;
                        }
                        if (isTP && buyLimitCount == 1)
                        {
                            if (Math.Abs(buyLimitPrice[0] - tpPrice) >= Binance.price_precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + buyLimitPrice[0].ToString() + "/" + tpPrice.ToString() + "\n", Color.DarkRed); isResetTP = true; }
                            if (Math.Abs(buyLimitVolume[0] - Math.Abs(Pos)) >= Binance.precision[symbols[i]]) { Savelog("Не соответствие объема на тейк-профит " + buyLimitVolume[0].ToString() + "/" + Math.Abs(Pos).ToString() + "\n", Color.DarkRed); isResetTP = true; }
                        }
                        if (isResetTP)
                        {
                            await CancellList(symbols[i], buyLimitID);
                            Savelog("Переустанавливаем тейк-профит\n", Color.DarkRed);
                            string ord = await Binance.SendOrderLIMITFutures(symbols[i], "BUY", "LIMIT", Math.Abs(Pos), tpPrice);
                            if (ord == "") { Savelog("Ошибка открытия тейк-профита\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }

                        if (!isSL && buyStopCount > 0) { Savelog("Есть ордер на стоп-лосс, при запрещенном стоп-лоссе (" + buyStopCount.ToString() + ")\n", Color.DarkRed); await CancellList(symbols[i], buyStopID); }
                        bool isResetSL = false;
                        if (isSL && buyStopCount != 1) { Savelog("Не соответствие количество ордеров на стоп-лосс (" + buyStopCount.ToString() + ")\n", Color.DarkRed); isResetSL = true; }
                        if (isSL && buyStopCount == 1)
                        {
                            if (Math.Abs(buyStopPrice[0] - slPrice) >= Binance.price_precision[symbols[i]]) { Savelog("Не соответствие цены ордера на стоп-лосс " + buyStopPrice[0].ToString() + "/" + slPrice.ToString() + "\n", Color.DarkRed); isResetSL = true; }
                            if (Math.Abs(buyStopVolume[0] - Math.Abs(Pos)) >= Binance.precision[symbols[i]]) { Savelog("Не соответствие цены ордера на тейк-профит " + buyStopVolume[0].ToString() + "/" + Math.Abs(Pos).ToString() + "\n", Color.DarkRed); isResetSL = true; }
                        }
                        if (isResetSL)
                        {
                            await CancellList(symbols[i], buyStopID);
                            Savelog("Переустанавливаем стоп-лосс\n", Color.DarkRed);
                            String ord = await Binance.SendOrderSTOPFutures(symbols[i], "BUY", Math.Abs(Pos), slPrice);
                            if (ord == "") { Savelog("Ошибка открытия стоп-лосса\n" + Binance.ErrorString + "\n", Color.Red); continue; }
                            Savelog("Ордер успешно отправлен " + ord + "\n", Color.Blue);
                        }
                    }

                    // With no add-on mode, or an add-on count of zero or less, the entry-side
                    // orders left for the position are removed: buy stops and buy limits for a
                    // long, sell stops and sell limits for a short.
                    if(addBuyType[i]=="NoOrders" || addBuyCount[i] <= 0)
                    {
                        if (Pos > 0 && (buyStopCount > 0 || buyLimitCount > 0))
                        {
                            Savelog("При покупке есть отложенные ордера - снимаем (" + buyStopCount.ToString() + "/" + buyLimitCount.ToString() + ")\n", Color.DarkRed);
                            await CancellList(symbols[i], buyStopID);
                            await CancellList(symbols[i], buyLimitID);
                        }
                        if (Pos < 0 && (sellStopCount > 0 || sellLimitCount > 0))
                        {
                            Savelog("При продаже есть отложенные ордера - снимаем (" + sellStopCount.ToString() + "/" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                            await CancellList(symbols[i], sellStopID);
                            await CancellList(symbols[i], sellLimitID);
                        }
                    }

                    // Averaging_Price builds a ladder of limit orders that add to the position as
                    // price moves against it. The ladder is spaced from the price of the fill that
                    // opened the current run of trades.
                    if(addBuyType[i]=="Averaging_Price" && addBuyCount[i] > 0)
                    {
                        if (Pos > 0)
                        {
                            // Averaging uses limits only, so any buy stop of a long is removed
                            // first.
                            if(buyStopCount > 0)
                            {
                                Savelog("При усреднении есть отложенные стоп-ордера - снимаем (" + buyStopCount.ToString() + ")\n", Color.DarkRed);
                                await CancellList(symbols[i], buyStopID);
                            }

                            if(addBuyCount[i] == 0)
                            {
                                if (buyLimitCount > 0)
                                {
                                    Savelog("При усреднении есть отложенные лимитные ордера (" + buyLimitCount.ToString() + ")\n", Color.DarkRed);
                                    await CancellList(symbols[i], buyLimitID);
                                }
                            }

                            // fullVol is the largest position the settings allow: volume[i] plus
                            // addBuyCount[i] martingale steps. Step j has volume[i] ×
                            // martin[i]^(j+1) rounded down to the volume step. Volume 1, martin 2,
                            // three steps and precision 0.001 give 1 + 2 + 4 + 8 = 15.
                            double fullVol = Math.Abs(volume[i]);
                            double fullPos = Math.Abs(Pos);

                            for (int j = 0; j < addBuyCount[i]; j++)
                            {
                                // Rounding down to a multiple of the volume step; when the product
                                // lands a hair below a multiple through floating-point error, the
                                // added 1e-9 keeps Floor from dropping a whole step.
                                double count = Binance.precision[symbols[i]] * Math.Floor((volume[i] * Math.Pow(martin[i], j + 1)) / Binance.precision[symbols[i]] + 1e-9);
                                fullVol += Math.Abs(count);
                            }
                            // Once |Pos| reaches fullVol the ladder is not needed: its buy limits
                            // are cancelled and the pair ends.
                            if (fullPos >= fullVol)
                            {
                                Savelog("Набран максимальный объем позиции " + fullVol.ToString() + "/" + fullPos.ToString() + "\n", Color.DarkRed);
                                await CancellList(symbols[i], buyLimitID);
                                continue;
                            }

                            double openOrderPrice = 0;
                            double totalVol = 0;
                            double minBuyPrice = 0;
                            // historyCount below zero signals an error, and zero means an empty
                            // history.
                            List<Binance.HistOrdersFutures> histOrd = await Binance.GetHistoryFutures(symbols[i]);
                            if (Binance.historyCount < 0)
                            {
                                Savelog("Ошибка получения истории ордеров\n" + Binance.ErrorString + "\n", Color.DarkRed);
                                continue;
                            }
                            if (Binance.historyCount == 0)
                            {
                                Savelog("Нет ордеров на истории\n", Color.Green);
                            }
                            else
                            {
                                bool isOk = false;
                                // Walks the fill history from its last element toward its first.
                                // Buyer fills are added until their quantity covers |Pos|; a
                                // non-buyer fill seen after at least one buy also stops the walk.
                                // minBuyPrice ends as the price of the last buy added. With |Pos|
                                // 3 and, from the end, a buy of 2 at 96 and then a buy of 1 at
                                // 100, the total reaches 3 and the reference price is 100.
                                for (int j = histOrd.Count - 1; j >= 0; j--)
                                {
                                    if (histOrd[j].isBuyer && !isOk)
                                    {
                                        totalVol += histOrd[j].Quantity;
                                        minBuyPrice = histOrd[j].Price;
                                        if (totalVol >= Math.Abs(Pos)) isOk = true;
                                    }
                                    else
                                    {
                                        if (minBuyPrice > 0) isOk = true;
                                    }
                                }
                                // With an empty history openOrderPrice stays 0, and so does every
                                // ladder price computed from it.
                                openOrderPrice = minBuyPrice;
                                Savelog("Цена первой сделки " + openOrderPrice.ToString() + "\n", Color.Green);
                            }

                            List<double> restVolume = new List<double>();
                            List<double> restPrice = new List<double>();
                            // accVol tracks how much of the ladder the position has already
                            // filled. It starts at the position beyond the first volume[i], and
                            // each step's volume is subtracted in turn. A step that drives accVol
                            // negative gets an order: its missing part when partly filled, its
                            // full volume otherwise. Volume 1, martin 2, three steps and Pos 2.5
                            // give accVol 1.5, then −0.5 (order 0.5 of the 2-lot step), −4.5
                            // (order 4) and −12.5 (order 8).
                            double accVol = Pos - volume[i];
                            int numOrders = 0;
                            for (int j = 0; j < addBuyCount[i]; j++)
                            {
                                double buyMartinVol = volume[i] * Math.Pow(martin[i], j + 1);

                                // Rounding to 10 decimals removes floating residue from the sign
                                // test. Volume 0.1, step volume 0.2 and Pos 0.3 give 0.3 − 0.1 −
                                // 0.2, which in double is about −2.8e-17 and would count as an
                                // unfilled step; after rounding it is zero.
                                accVol = Math.Round(accVol - buyMartinVol, 10);

                                // A step whose volume is already covered adds nothing and is not
                                // counted in numOrders.
                                if (accVol < 0)
                                {
                                    numOrders++;
                                    if (Math.Abs(accVol) < buyMartinVol)
                                    {
                                        restVolume.Add(Math.Abs(accVol));
                                        // Step j sits at a cumulative distance below the reference
                                        // price. kf sums addBuyStep[i]/100 × addBuyMulti[i]^k for
                                        // k from 0 to j, and the price is openOrderPrice × (1 −
                                        // kf). If addBuyStep[i]/100 is 0.02 and addBuyMulti[i] is
                                        // 1.5, step 0 lies 2% below and step 1 lies 5% below, so
                                        // from 100 the prices are 98 and 95.
                                        double kf = 0;
                                        for (int k = 0; k <= j; k++)
                                        {
                                            kf = kf + (addBuyStep[i] / 100) * Math.Pow(addBuyMulti[i], k);
                                        }
                                        kf = 1d - kf;
                                        double prc = openOrderPrice * kf;
                                        restPrice.Add(prc);
                                    }
                                    else
                                    {
                                        restVolume.Add(buyMartinVol);
                                        double kf = 0;
                                        for (int k = 0; k <= j; k++)
                                        {
                                            kf = kf + (addBuyStep[i] / 100) * Math.Pow(addBuyMulti[i], k);
                                        }
                                        kf = 1d - kf;
                                        double prc = openOrderPrice * kf;
                                        restPrice.Add(prc);
                                    }
                                    
                                }
                            }
                            // Prices are sorted highest first and volumes smallest first, which
                            // pairs the nearest level with the smallest volume when martin[i] is
                            // above 1. Open buy limits are compared index by index in the order
                            // the order snapshot listed them.
                            if (restPrice != null) restPrice = restPrice.OrderByDescending(u => u).ToList();
                            if (restVolume != null) restVolume.Sort();

                            bool toSetOrders = false;
                            // The ladder is rebuilt when there are no buy limits, when their count
                            // differs from numOrders, or when any price or volume differs by a
                            // step or more. A rebuild cancels all buy limits and places the
                            // numOrders levels anew.
                            if (buyLimitCount == 0) { Savelog("Нет ордеров на докупку (" + numOrders.ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                            if (buyLimitCount != numOrders && toSetOrders == false) { Savelog("Не совпадает количество ордеров на докупку (" + buyLimitCount.ToString() + "/" + numOrders.ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                            if (toSetOrders == false)
                            {
                                for (int j = 0; j < numOrders; j++)
                                {
                                    // A single mismatch at any index is enough to rebuild the
                                    // whole ladder; levels that still match are replaced as well.
                                    if (Math.Abs(restVolume[j] - buyLimitVolume[j]) >= Binance.precision[symbols[i]]) { Savelog("Не совпадает объем ордера на докупку (" + restVolume[j].ToString() + "/" + buyLimitVolume[j].ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                    if (Math.Abs(restPrice[j] - buyLimitPrice[j]) >= Binance.price_precision[symbols[i]]) { Savelog("Не совпадает цена ордера на докупку (" + restPrice[j].ToString() + "/" + buyLimitPrice[j].ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                }
                            }

                            // When the position already covers every step, numOrders is 0 and a
                            // rebuild places nothing after the cancel.
                            if (toSetOrders)
                            {
                                if (buyLimitCount > 0) await CancellList(symbols[i], buyLimitID);
                                Savelog("Устанавлиаем ордера на докупку \n", Color.DarkGreen);
                                for (int j = 0; j < numOrders; j++)
                                {
                                    // A failed level is logged and the loop goes on with the next
                                    // one. On the next pass the count mismatch triggers another
                                    // rebuild.
                                    string ord = await Binance.SendOrderLIMITFutures(symbols[i], "BUY", "LIMIT", restVolume[j], restPrice[j]);
                                    if (ord == "") { Savelog("Ошибка открытия докупки\n" + Binance.ErrorString + "\n", Color.Red); }
                                    else
                                    {
                                        Savelog("Ордер успешно отправлен " + ord + "\nПо цене " + restPrice[j].ToString() + " объемом " + restVolume[j].ToString() + "\n", Color.Blue);
                                        // Thread.Sleep blocks the running thread for half a second
                                        // after each successful level from the fifth on (j > 3),
                                        // spacing out the sends of long ladders.
                                        if (j > 3) Thread.Sleep(500);
                                    }
                                }
                            }
                        }

                        // Short mirror of Averaging_Price: the history walk uses non-buyer fills,
                        // the levels sit above the reference price with 1 + kf, and prices are
                        // sorted lowest first.
                        if (Pos < 0)
                        {
                            if (sellStopCount > 0)
                            {
                                Savelog("При усреднении есть отложенные стоп-ордера - снимаем (" + sellStopCount.ToString() + ")\n", Color.DarkRed);
                                await CancellList(symbols[i], sellStopID);
                            }

                            if (addBuyCount[i] == 0)
                            {
                                if (sellLimitCount > 0)
                                {
                                    Savelog("При усреднении есть отложенные лимитные ордера (" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                                    await CancellList(symbols[i], sellLimitID);
                                }
                            }

                            // fullVol is computed exactly as for a long, and |Pos| is compared
                            // against it.
                            double fullVol = Math.Abs(volume[i]);
                            double fullPos = Math.Abs(Pos);

                            for (int j = 0; j < addBuyCount[i]; j++)
                            {
                                double count = Binance.precision[symbols[i]] * Math.Floor((volume[i] * Math.Pow(martin[i], j + 1)) / Binance.precision[symbols[i]] + 1e-9);
                                fullVol += Math.Abs(count);
                            }
                            if (fullPos >= fullVol)
                            {
                                Savelog("Набран максимальный объем позиции " + fullVol.ToString() + "/" + fullPos.ToString() + "\n", Color.DarkRed);
                                await CancellList(symbols[i], sellLimitID);
                                continue;
                            }

                            double openOrderPrice = 0;
                            double totalVol = 0;
                            double minBuyPrice = 0;
                            // The history convention is the same as for the long side: a negative
                            // count is an error, and zero is an empty history.
                            List<Binance.HistOrdersFutures> histOrd = await Binance.GetHistoryFutures(symbols[i]);
                            if (Binance.historyCount < 0)
                            {
                                Savelog("Ошибка получения истории ордеров\n" + Binance.ErrorString + "\n", Color.DarkRed);
                                continue;
                            }
                            if (Binance.historyCount == 0)
                            {
                                Savelog("Нет ордеров на истории\n", Color.Green);
                            }
                            else
                            {
                                bool isOk = false;
                                for (int j = histOrd.Count - 1; j >= 0; j--)
                                {
                                    // Only non-buyer fills are added for a short, so
                                    // openOrderPrice becomes the price of the sell that opened the
                                    // current run.
                                    if (!histOrd[j].isBuyer && !isOk)
                                    {
                                        totalVol += histOrd[j].Quantity;
                                        minBuyPrice = histOrd[j].Price;
                                        if (totalVol >= Math.Abs(Pos)) isOk = true;
                                    }
                                    else
                                    {
                                        if (minBuyPrice > 0) isOk = true;
                                    }
                                }
                                openOrderPrice = minBuyPrice;
                                Savelog("Цена первой сделки " + openOrderPrice.ToString() + "\n", Color.Green);
                            }

                            List<double> restVolume = new List<double>();
                            List<double> restPrice = new List<double>();
                            // accVol starts from |Pos| because a short's Pos is negative.
                            double accVol = Math.Abs(Pos) - volume[i];
                            int numOrders = 0;
                            for (int j = 0; j < addBuyCount[i]; j++)
                            {
                                double buyMartinVol = volume[i] * Math.Pow(martin[i], j + 1);

                                accVol = Math.Round(accVol - buyMartinVol, 10);

                                if (accVol < 0)
                                {
                                    numOrders++;
                                    if (Math.Abs(accVol) < buyMartinVol)
                                    {
                                        restVolume.Add(Math.Abs(accVol));
                                        double kf = 0;
                                        for (int k = 0; k <= j; k++)
                                        {
                                            kf = kf + (addBuyStep[i] / 100) * Math.Pow(addBuyMulti[i], k);
                                        }
                                        // From 100, with addBuyStep[i]/100 at 0.02 and
                                        // addBuyMulti[i] at 1.5, the sell levels are 102 and 105.
                                        kf = 1d + kf;
                                        double prc = openOrderPrice * kf;
                                        restPrice.Add(prc);
                                    }
                                    else
                                    {
                                        restVolume.Add(buyMartinVol);
                                        double kf = 0;
                                        for (int k = 0; k <= j; k++)
                                        {
                                            kf = kf + (addBuyStep[i] / 100) * Math.Pow(addBuyMulti[i], k);
                                        }
                                        kf = 1d + kf;
                                        double prc = openOrderPrice * kf;
                                        restPrice.Add(prc);
                                    }
                                }
                            }
                            // Ascending prices put the nearest level first, matching the ascending
                            // volumes.
                            if (restPrice != null) restPrice.Sort();
                            if (restVolume != null) restVolume.Sort();

                            bool toSetOrders = false;
                            // The sell-limit ladder is checked and rebuilt by the same count and
                            // per-index tests as the long ladder.
                            if (sellLimitCount == 0) { Savelog("Нет ордеров на допродажу (" + numOrders.ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                            if (sellLimitCount != numOrders && toSetOrders == false) { Savelog("Не совпадает количество ордеров на допродажу (" + sellLimitCount.ToString() + "/" + numOrders.ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                            if (toSetOrders == false)
                            {
                                for (int j = 0; j < numOrders; j++)
                                {
                                    if (Math.Abs(restVolume[j] - sellLimitVolume[j]) >= Binance.precision[symbols[i]]) { Savelog("Не совпадает объем ордера на допродажу (" + restVolume[j].ToString() + "/" + sellLimitVolume[j].ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                    if (Math.Abs(restPrice[j] - sellLimitPrice[j]) >= Binance.price_precision[symbols[i]]) { Savelog("Не совпадает цена ордера на допродажу (" + restPrice[j].ToString() + "/" + sellLimitPrice[j].ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                }
                            }

                            // A rebuild cancels every sell limit of the short before placing the
                            // levels.
                            if (toSetOrders)
                            {
                                if (sellLimitCount > 0) await CancellList(symbols[i], sellLimitID);
                                Savelog("Устанавлиаем ордера на допродажу \n", Color.DarkGreen);
                                for (int j = 0; j < numOrders; j++)
                                {
                                    string ord = await Binance.SendOrderLIMITFutures(symbols[i], "SELL", "LIMIT", restVolume[j], restPrice[j]);
                                    if (ord == "") { Savelog("Ошибка открытия допродажи\n" + Binance.ErrorString + "\n", Color.Red); }
                                    else
                                    {
                                        Savelog("Ордер успешно отправлен " + ord + "\nПо цене " + restPrice[j].ToString() + " объемом " + restVolume[j].ToString() + "\n", Color.Blue);
                                        if (j > 3) Thread.Sleep(500);
                                    }
                                }
                            }
                        }
                    }

                    // Averaging_Indicator uses the same limit ladder as Averaging_Price but
                    // measures it from the indicator's current entry price instead of a past fill.
                    // The ladder therefore follows the indicator and is rebuilt whenever that
                    // level moves by a price step.
                    if (addBuyType[i] == "Averaging_Indicator" && addBuyCount[i] > 0)
                    {
                        // A market strategy has no indicator entry price, so the position's entry-side
                        // orders are removed and the pair ends.
                        if (isMarketEntry)
                        {
                            Savelog("При входе по рыночному ордеру невозможно докупится по сигналу индикатора - выбирете другой тип докупки (Averaging_Indicator)\n", Color.DarkRed);
                            if (Pos > 0 && buyLimitCount > 0) await CancellList(symbols[i], buyLimitID);
                            if (Pos > 0 && buyStopCount > 0) await CancellList(symbols[i], buyStopID);
                            if (Pos < 0 && sellLimitCount > 0) await CancellList(symbols[i], sellLimitID);
                            if (Pos < 0 && sellStopCount > 0) await CancellList(symbols[i], sellStopID);
                            continue;
                        }
                        // For a long the reference is entryPriceBuy: the upper channel or band in
                        // stop modes, the lower one in limit modes.
                        if (Pos > 0)
                        {
                            if (buyStopCount > 0)
                            {
                                Savelog("При усреднении есть отложенные стоп-ордера - снимаем (" + buyStopCount.ToString() + ")\n", Color.DarkRed);
                                await CancellList(symbols[i], buyStopID);
                            }

                            if (addBuyCount[i] == 0)
                            {
                                if (buyLimitCount > 0)
                                {
                                    Savelog("При усреднении есть отложенные лимитные ордера (" + buyLimitCount.ToString() + ")\n", Color.DarkRed);
                                    await CancellList(symbols[i], buyLimitID);
                                }
                            }

                            // The maximum position check matches the other add-on modes and ends
                            // the pair with the buy limits cancelled.
                            double fullVol = Math.Abs(volume[i]);
                            double fullPos = Math.Abs(Pos);

                            for (int j = 0; j < addBuyCount[i]; j++)
                            {
                                double count = Binance.precision[symbols[i]] * Math.Floor((volume[i] * Math.Pow(martin[i], j + 1)) / Binance.precision[symbols[i]] + 1e-9);
                                fullVol += Math.Abs(count);
                            }
                            // A full position stops the indicator ladder as well.
                            if (fullPos >= fullVol)
                            {
                                Savelog("Набран максимальный объем позиции " + fullVol.ToString() + "/" + fullPos.ToString() + "\n", Color.DarkRed);
                                await CancellList(symbols[i], buyLimitID);
                                continue;
                            }

                            // No history call is needed here, because the reference price comes
                            // from this pass's indicator.
                            double openOrderPrice = entryPriceBuy;
                            Savelog("Цена индикатора "+ openOrderPrice.ToString()+ " (относительно которого будет допродажа)\n", Color.Green);
                            
                            List<double> restVolume = new List<double>();
                            List<double> restPrice = new List<double>();
                            // The same filled-step bookkeeping as Averaging_Price decides which
                            // steps still need a limit.
                            double accVol = Pos - volume[i];
                            int numOrders = 0;
                            for (int j = 0; j < addBuyCount[i]; j++)
                            {
                                double buyMartinVol = volume[i] * Math.Pow(martin[i], j + 1);

                                accVol = Math.Round(accVol - buyMartinVol, 10);

                                if (accVol < 0)
                                {
                                    numOrders++;
                                    if (Math.Abs(accVol) < buyMartinVol)
                                    {
                                        restVolume.Add(Math.Abs(accVol));
                                        double kf = 0;
                                        for (int k = 0; k <= j; k++)
                                        {
                                            kf = kf + (addBuyStep[i] / 100) * Math.Pow(addBuyMulti[i], k);
                                        }
                                        kf = 1d - kf;
                                        double prc = openOrderPrice * kf;
                                        restPrice.Add(prc);
                                    }
                                    else
                                    {
                                        restVolume.Add(buyMartinVol);
                                        double kf = 0;
                                        for (int k = 0; k <= j; k++)
                                        {
                                            kf = kf + (addBuyStep[i] / 100) * Math.Pow(addBuyMulti[i], k);
                                        }
                                        kf = 1d - kf;
                                        double prc = openOrderPrice * kf;
                                        restPrice.Add(prc);
                                    }

                                }
                            }
                            // Sorting and comparison follow the Averaging_Price long ladder.
                            if (restPrice != null) restPrice = restPrice.OrderByDescending(u => u).ToList();
                            if (restVolume != null) restVolume.Sort();

                            bool toSetOrders = false;
                            // A moving indicator shifts every level, so on most passes with a
                            // changed indicator the per-index price test triggers a rebuild.
                            if (buyLimitCount == 0) { Savelog("Нет ордеров на докупку (" + numOrders.ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                            if (buyLimitCount != numOrders && toSetOrders == false) { Savelog("Не совпадает количество ордеров на докупку (" + buyLimitCount.ToString() + "/" + numOrders.ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                            if (toSetOrders == false)
                            {
                                for (int j = 0; j < numOrders; j++)
                                {
                                    if (Math.Abs(restVolume[j] - buyLimitVolume[j]) >= Binance.precision[symbols[i]]) { Savelog("Не совпадает объем ордера на докупку (" + restVolume[j].ToString() + "/" + buyLimitVolume[j].ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                    if (Math.Abs(restPrice[j] - buyLimitPrice[j]) >= Binance.price_precision[symbols[i]]) { Savelog("Не совпадает цена ордера на докупку (" + restPrice[j].ToString() + "/" + buyLimitPrice[j].ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                }
                            }
                            if (toSetOrders)
                            {
                                if (buyLimitCount > 0) await CancellList(symbols[i], buyLimitID);
                                Savelog("Устанавлиаем ордера на докупку \n", Color.DarkGreen);
                                for (int j = 0; j < numOrders; j++)
                                {
                                    string ord = await Binance.SendOrderLIMITFutures(symbols[i], "BUY", "LIMIT", restVolume[j], restPrice[j]);
                                    if (ord == "") { Savelog("Ошибка открытия докупки\n" + Binance.ErrorString + "\n", Color.Red); }
                                    else
                                    {
                                        Savelog("Ордер успешно отправлен " + ord + "\nПо цене " + restPrice[j].ToString() + " объемом " + restVolume[j].ToString() + "\n", Color.Blue);
                                        if (j > 3) Thread.Sleep(500);
                                    }
                                }
                            }
                        }
                        // Short mirror: sell stops are removed and a sell-limit ladder is built
                        // above entryPriceSell with 1 + kf.
                        if (Pos < 0)
                        { 
                            if (sellStopCount > 0)
                            {
                                Savelog("При усреднении есть отложенные стоп-ордера - снимаем (" + sellStopCount.ToString() + ")\n", Color.DarkRed);
                                await CancellList(symbols[i], sellStopID);
                            }

                            if (addBuyCount[i] == 0)
                            {
                                if (sellLimitCount > 0)
                                {
                                    Savelog("При усреднении есть отложенные лимитные ордера (" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                                    await CancellList(symbols[i], sellLimitID);
                                }

                            }

                            double fullVol = Math.Abs(volume[i]);
                            double fullPos = Math.Abs(Pos);

                            for (int j = 0; j < addBuyCount[i]; j++)
                            {
                                double count = Binance.precision[symbols[i]] * Math.Floor((volume[i] * Math.Pow(martin[i], j + 1)) / Binance.precision[symbols[i]] + 1e-9);
                                fullVol += Math.Abs(count);
                            }
                            if (fullPos >= fullVol)
                            {
                                Savelog("Набран максимальный объем позиции " + fullVol.ToString() + "/" + fullPos.ToString() + "\n", Color.DarkRed);
                                await CancellList(symbols[i], sellLimitID);
                                continue;
                            }


                            // entryPriceSell is the lower edge in stop modes and the upper edge in
                            // limit modes.
                            double openOrderPrice = entryPriceSell;
                            Savelog("Цена индикатора " + openOrderPrice.ToString() + " (относительно которого будет допродажа)\n", Color.Green);

                            List<double> restVolume = new List<double>();
                            List<double> restPrice = new List<double>();
                            // accVol starts from |Pos|, as in the other short ladders.
                            double accVol = Math.Abs(Pos) - volume[i];
                            int numOrders = 0;
                            for (int j = 0; j < addBuyCount[i]; j++)
                            {
                                double buyMartinVol = volume[i] * Math.Pow(martin[i], j + 1);

                                accVol = Math.Round(accVol - buyMartinVol, 10);

                                if (accVol < 0)
                                {
                                    numOrders++;
                                    if (Math.Abs(accVol) < buyMartinVol)
                                    {
                                        restVolume.Add(Math.Abs(accVol));
                                        double kf = 0;
                                        for (int k = 0; k <= j; k++)
                                        {
                                            kf = kf + (addBuyStep[i] / 100) * Math.Pow(addBuyMulti[i], k);
                                        }
                                        kf = 1d + kf;
                                        double prc = openOrderPrice * kf;
                                        restPrice.Add(prc);
                                    }
                                    else
                                    {
                                        restVolume.Add(buyMartinVol);
                                        double kf = 0;
                                        for (int k = 0; k <= j; k++)
                                        {
                                            kf = kf + (addBuyStep[i] / 100) * Math.Pow(addBuyMulti[i], k);
                                        }
                                        kf = 1d + kf;
                                        double prc = openOrderPrice * kf;
                                        restPrice.Add(prc);
                                    }
                                }
                            }
                            // Ascending prices and volumes pair the nearest sell level with the
                            // smallest volume.
                            if (restPrice != null) restPrice.Sort();
                            if (restVolume != null) restVolume.Sort();

                            bool toSetOrders = false;
                            if (sellLimitCount == 0) { Savelog("Нет ордеров на допродажу (" + numOrders.ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                            if (sellLimitCount != numOrders && toSetOrders == false) { Savelog("Не совпадает количество ордеров на допродажу (" + sellLimitCount.ToString() + "/" + numOrders.ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                            if (toSetOrders == false)
                            {
                                for (int j = 0; j < numOrders; j++)
                                {
                                    if (Math.Abs(restVolume[j] - sellLimitVolume[j]) >= Binance.precision[symbols[i]]) { Savelog("Не совпадает объем ордера на допродажу (" + restVolume[j].ToString() + "/" + sellLimitVolume[j].ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                    if (Math.Abs(restPrice[j] - sellLimitPrice[j]) >= Binance.price_precision[symbols[i]]) { Savelog("Не совпадает цена ордера на допродажу (" + restPrice[j].ToString() + "/" + sellLimitPrice[j].ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                }
                            }

                            if (toSetOrders)
                            {
                                if (sellLimitCount > 0) await CancellList(symbols[i], sellLimitID);
                                Savelog("Устанавлиаем ордера на допродажу \n", Color.DarkGreen);
                                for (int j = 0; j < numOrders; j++)
                                {
                                    string ord = await Binance.SendOrderLIMITFutures(symbols[i], "SELL", "LIMIT", restVolume[j], restPrice[j]);
                                    if (ord == "") { Savelog("Ошибка открытия допродажи\n" + Binance.ErrorString + "\n", Color.Red); }
                                    else
                                    {
                                        Savelog("Ордер успешно отправлен " + ord + "\nПо цене " + restPrice[j].ToString() + " объемом " + restVolume[j].ToString() + "\n", Color.Blue);
                                        if (j > 3) Thread.Sleep(500);
                                    }
                                }
                            }
                        }
                    }

                    // Pyramiding adds with stop orders as price moves in the position's favour.
                    // For a long, buy limits are removed and the ladder of buy stops sits above
                    // the first fill price with 1 + kf.
                    if (addBuyType[i] == "Pyramiding" && addBuyCount[i] > 0)
                    {
                        if (Pos > 0)
                        {
                            // Pyramiding uses stops only, so resting buy limits are cancelled
                            // first.
                            if(buyLimitCount > 0)
                            {
                                Savelog("При усреднении есть отложенные лимитные ордера - снимаем (" + buyLimitCount.ToString() + ")\n", Color.DarkRed);
                                await CancellList(symbols[i], buyLimitID);
                            }

                            double fullVol = Math.Abs(volume[i]);
                            double fullPos = Math.Abs(Pos);

                            // The step volumes and the maximum-volume rule are the same as in the
                            // averaging modes.
                            for (int j = 0; j < addBuyCount[i]; j++)
                            {
                                double count = Binance.precision[symbols[i]] * Math.Floor((volume[i] * Math.Pow(martin[i], j + 1)) / Binance.precision[symbols[i]] + 1e-9);
                                fullVol += Math.Abs(count);
                            }
                            // At full volume the pyramid's buy stops are cancelled and the pair
                            // ends.
                            if (fullPos >= fullVol)
                            {
                                Savelog("Набран максимальный объем позиции " + fullVol.ToString() + "/" + fullPos.ToString() + "\n", Color.DarkRed);
                                await CancellList(symbols[i], buyStopID);
                                continue;
                            }

                            // The reference price comes from the same history walk as
                            // Averaging_Price.
                            double openOrderPrice = 0;
                            double totalVol = 0;
                            double minBuyPrice = 0;
                            List<Binance.HistOrdersFutures> histOrd = await Binance.GetHistoryFutures(symbols[i]);
                            if (Binance.historyCount < 0)
                            {
                                Savelog("Ошибка получения истории ордеров\n" + Binance.ErrorString + "\n", Color.DarkRed);
                                continue;
                            }
                            if (Binance.historyCount == 0)
                            {
                                Savelog("Нет ордеров на истории\n", Color.Green);
                            }
                            else
                            {
                                bool isOk = false;
                                for (int j = histOrd.Count - 1; j >= 0; j--)
                                {
                                    // Buyer fills are summed from the end of the history until
                                    // |Pos| is covered.
                                    if (histOrd[j].isBuyer && !isOk)
                                    {
                                        totalVol += histOrd[j].Quantity;
                                        minBuyPrice = histOrd[j].Price;
                                        if (totalVol >= Math.Abs(Pos)) isOk = true;
                                    }
                                    else
                                    {
                                        if (minBuyPrice > 0) isOk = true;
                                    }
                                }
                                openOrderPrice = minBuyPrice;
                                Savelog("Цена первой сделки " + openOrderPrice.ToString() + "\n", Color.Green);
                            }

                            List<double> restVolume = new List<double>();
                            List<double> restPrice = new List<double>();
                            double accVol = Pos - volume[i];
                            int numOrders = 0;
                            for (int j = 0; j < addBuyCount[i]; j++)
                            {
                                double buyMartinVol = volume[i] * Math.Pow(martin[i], j + 1);

                                accVol = Math.Round(accVol - buyMartinVol, 10);

                                if (accVol < 0)
                                {
                                    numOrders++;
                                    if (Math.Abs(accVol) < buyMartinVol)
                                    {
                                        restVolume.Add(Math.Abs(accVol));
                                        double kf = 0;
                                        for (int k = 0; k <= j; k++)
                                        {
                                            kf = kf + (addBuyStep[i] / 100) * Math.Pow(addBuyMulti[i], k);
                                        }
                                        // From 100, with addBuyStep[i]/100 at 0.02 and
                                        // addBuyMulti[i] at 1.5, the buy stops sit at 102 and 105,
                                        // sorted lowest first.
                                        kf = 1d + kf;
                                        double prc = openOrderPrice * kf;
                                        restPrice.Add(prc);
                                    }
                                    else
                                    {
                                        restVolume.Add(buyMartinVol);
                                        double kf = 0;
                                        for (int k = 0; k <= j; k++)
                                        {
                                            kf = kf + (addBuyStep[i] / 100) * Math.Pow(addBuyMulti[i], k);
                                        }
                                        kf = 1d + kf;
                                        double prc = openOrderPrice * kf;
                                        restPrice.Add(prc);
                                    }

                                }
                            }
                            // Ascending prices and volumes put the nearest stop with the smallest
                            // volume.
                            if (restPrice != null) restPrice.Sort();
                            if (restVolume != null) restVolume.Sort();

                            bool toSetOrders = false;
                            // The buy-stop ladder is rebuilt under the same count and per-index
                            // tests as the limit ladders.
                            if (buyStopCount == 0) { Savelog("Нет ордеров на докупку (" + numOrders.ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                            if (buyStopCount != numOrders && toSetOrders == false) { Savelog("Не совпадает количество ордеров на докупку (" + buyStopCount.ToString() + "/" + numOrders.ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                            if (toSetOrders == false)
                            {
                                for (int j = 0; j < numOrders; j++)
                                {
                                    if (Math.Abs(restVolume[j] - buyStopVolume[j]) >= Binance.precision[symbols[i]]) { Savelog("Не совпадает объем ордера на докупку (" + restVolume[j].ToString() + "/" + buyStopVolume[j].ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                    if (Math.Abs(restPrice[j] - buyStopPrice[j]) >= Binance.price_precision[symbols[i]]) { Savelog("Не совпадает цена ордера на докупку (" + restPrice[j].ToString() + "/" + buyStopPrice[j].ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                }
                            }


                            if (toSetOrders)
                            {
                                // A rebuild cancels every buy stop of the pair before the levels
                                // are placed again.
                                if (buyStopCount > 0) await CancellList(symbols[i], buyStopID);
                                Savelog("Устанавлиаем ордера на докупку \n", Color.DarkGreen);
                                for (int j = 0; j < numOrders; j++)
                                {
                                    // Each level is a buy stop at restPrice[j] for restVolume[j].
                                    string ord = await Binance.SendOrderSTOPFutures(symbols[i], "BUY", restVolume[j], restPrice[j]);
                                    if (ord == "") { Savelog("Ошибка открытия докупки\n" + Binance.ErrorString + "\n", Color.Red); }
                                    else
                                    {
                                        Savelog("Ордер успешно отправлен " + ord + "\nПо цене " + restPrice[j].ToString() + " объемом " + restVolume[j].ToString() + "\n", Color.Blue);
                                        if (j > 3) Thread.Sleep(500);
                                    }
                                }
                            }
                        }

                        // Short pyramid: sell limits are removed, and sell stops sit below the
                        // first sell fill at 1 − kf, sorted highest first.
                        if (Pos < 0)
                        {
                            // A short pyramid keeps no sell limits, so any are cancelled first.
                            if (sellLimitCount > 0)
                            {
                                Savelog("При усреднении есть отложенные лимитные ордера - снимаем (" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                                await CancellList(symbols[i], sellLimitID);
                            }

                            double fullVol = Math.Abs(volume[i]);
                            double fullPos = Math.Abs(Pos);

                            for (int j = 0; j < addBuyCount[i]; j++)
                            {
                                double count = Binance.precision[symbols[i]] * Math.Floor((volume[i] * Math.Pow(martin[i], j + 1)) / Binance.precision[symbols[i]] + 1e-9);
                                fullVol += Math.Abs(count);
                            }
                            if (fullPos >= fullVol)
                            {
                                Savelog("Набран максимальный объем позиции " + fullVol.ToString() + "/" + fullPos.ToString() + "\n", Color.DarkRed);
                                // At full volume the sell stops are cancelled and the pair ends.
                                await CancellList(symbols[i], sellStopID);
                                continue;
                            }


                            double openOrderPrice = 0;
                            double totalVol = 0;
                            double minBuyPrice = 0;
                            List<Binance.HistOrdersFutures> histOrd = await Binance.GetHistoryFutures(symbols[i]);
                            if (Binance.historyCount < 0)
                            {
                                Savelog("Ошибка получения истории ордеров\n" + Binance.ErrorString + "\n", Color.DarkRed);
                                continue;
                            }
                            if (Binance.historyCount == 0)
                            {
                                Savelog("Нет ордеров на истории\n", Color.Green);
                            }
                            else
                            {
                                bool isOk = false;
                                for (int j = histOrd.Count - 1; j >= 0; j--)
                                {
                                    // Non-buyer fills are summed for the short, from the end of
                                    // the history.
                                    if (!histOrd[j].isBuyer && !isOk)
                                    {
                                        totalVol += histOrd[j].Quantity;
                                        minBuyPrice = histOrd[j].Price;
                                        if (totalVol >= Math.Abs(Pos)) isOk = true;
                                    }
                                    else
                                    {
                                        if (minBuyPrice > 0) isOk = true;
                                    }
                                }
                                openOrderPrice = minBuyPrice;
                                Savelog("Цена первой сделки " + openOrderPrice.ToString() + "\n", Color.Green);
                            }

                            List<double> restVolume = new List<double>();
                            List<double> restPrice = new List<double>();
                            double accVol = Math.Abs(Pos) - volume[i];
                            int numOrders = 0;
                            for (int j = 0; j < addBuyCount[i]; j++)
                            {
                                double buyMartinVol = volume[i] * Math.Pow(martin[i], j + 1);

                                accVol = Math.Round(accVol - buyMartinVol, 10);

                                if (accVol < 0)
                                {
                                    numOrders++;
                                    if (Math.Abs(accVol) < buyMartinVol)
                                    {
                                        restVolume.Add(Math.Abs(accVol));
                                        double kf = 0;
                                        for (int k = 0; k <= j; k++)
                                        {
                                            kf = kf + (addBuyStep[i] / 100) * Math.Pow(addBuyMulti[i], k);
                                        }
                                        // From 100, with addBuyStep[i]/100 at 0.02 and
                                        // addBuyMulti[i] at 1.5, the sell stops sit at 98 and 95.
                                        kf = 1d - kf;
                                        double prc = openOrderPrice * kf;
                                        restPrice.Add(prc);
                                    }
                                    else
                                    {
                                        restVolume.Add(buyMartinVol);
                                        double kf = 0;
                                        for (int k = 0; k <= j; k++)
                                        {
                                            kf = kf + (addBuyStep[i] / 100) * Math.Pow(addBuyMulti[i], k);
                                        }
                                        kf = 1d - kf;
                                        double prc = openOrderPrice * kf;
                                        restPrice.Add(prc);
                                    }

                                }
                            }
                            // Highest first puts the nearest sell stop at index 0.
                            if (restPrice != null) restPrice = restPrice.OrderByDescending(u => u).ToList();
                            if (restVolume != null) restVolume.Sort();

                            bool toSetOrders = false;
                            // The sell-stop ladder follows the same rebuild tests.
                            if (sellStopCount == 0) { Savelog("Нет ордеров на допродажу (" + numOrders.ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                            if (sellStopCount != numOrders && toSetOrders == false) { Savelog("Не совпадает количество ордеров на допродажу (" + sellStopCount.ToString() + "/" + numOrders.ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                            if (toSetOrders == false)
                            {
                                for (int j = 0; j < numOrders; j++)
                                {
                                    if (Math.Abs(restVolume[j] - sellStopVolume[j]) >= Binance.precision[symbols[i]]) { Savelog("Не совпадает объем ордера на допродажу (" + restVolume[j].ToString() + "/" + sellStopVolume[j].ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                    if (Math.Abs(restPrice[j] - sellStopPrice[j]) >= Binance.price_precision[symbols[i]]) { Savelog("Не совпадает цена ордера на допродажу (" + restPrice[j].ToString() + "/" + sellStopPrice[j].ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                }
                            }


                            if (toSetOrders)
                            {
                                if (sellStopCount > 0) await CancellList(symbols[i], sellStopID);
                                Savelog("Устанавлиаем ордера на допродажу \n", Color.DarkGreen);
                                for (int j = 0; j < numOrders; j++)
                                {
                                    // Each level is a sell stop at restPrice[j] for restVolume[j].
                                    string ord = await Binance.SendOrderSTOPFutures(symbols[i], "SELL", restVolume[j], restPrice[j]);
                                    if (ord == "") { Savelog("Ошибка открытия допродажи\n" + Binance.ErrorString + "\n", Color.Red); }
                                    else
                                    {
                                        Savelog("Ордер успешно отправлен " + ord + "\nПо цене " + restPrice[j].ToString() + " объемом " + restVolume[j].ToString() + "\n", Color.Blue);
                                        if (j > 3) Thread.Sleep(500);
                                    }
                                }
                            }
                        }
                    }

                    // IndicatorValue keeps one add-on at a time. It is placed only after
                    // addBuyStep[i] candles have passed since the last fill on the position's
                    // side. Limit mode rests a limit at the indicator's entry price; market mode
                    // sends a market order when the entry signal fires.
                    if (addBuyType[i] == "IndicatorValue" && addBuyCount[i] > 0)
                    {

                        // Stop entries are not combined with this mode; the position's entry-side
                        // orders are removed, and the pair goes on to the end of this branch.
                        if (isStopEntry)
                        {
                            // After the message and the cancels, control goes on past the rest of
                            // this branch to the end of the pair.
                            Savelog("При входе по стоп-ордеру невозможно докупится по сигналу индикатора - выбирете другой тип докупки (IndicatorValue)\n", Color.DarkRed);
                            if (Pos > 0 && buyLimitCount > 0) await CancellList(symbols[i], buyLimitID);
                            if (Pos > 0 && buyStopCount > 0) await CancellList(symbols[i], buyStopID);
                            if (Pos < 0 && sellLimitCount > 0) await CancellList(symbols[i], sellLimitID);
                            if (Pos < 0 && sellStopCount > 0) await CancellList(symbols[i], sellStopID);

                        }
                        else
                        {
                            // Limit mode: the add-on is a single limit at the indicator's entry
                            // price.
                            if (isLimitEntry)
                            {
                                // For a long, resting buy stops are removed because this mode only
                                // uses a buy limit.
                                if (Pos > 0)
                                {
                                    if (buyStopCount > 0)
                                    {
                                        Savelog("При усреднении есть отложенные стоп-ордера - снимаем (" + buyStopCount.ToString() + ")\n", Color.DarkRed);
                                        await CancellList(symbols[i], buyStopID);
                                    }

                                    if (addBuyCount[i] == 0)
                                    {
                                        if (buyLimitCount > 0)
                                        {
                                            Savelog("При усреднении есть отложенные лимитные ордера (" + buyLimitCount.ToString() + ")\n", Color.DarkRed);
                                            await CancellList(symbols[i], buyLimitID);
                                        }
                                    }

                                    // LastBuyPrice and time come from the newest buyer fill; with
                                    // an empty history both stay 0.
                                    double LastBuyPrice = 0;
                                    double minBuyPrice = 0;
                                    long time = 0;
                                    List<Binance.HistOrdersFutures> histOrd = await Binance.GetHistoryFutures(symbols[i]);
                                    if (Binance.historyCount < 0)
                                    {
                                        Savelog("Ошибка получения истории ордеров\n" + Binance.ErrorString + "\n", Color.DarkRed);
                                        continue;
                                    }
                                    if (Binance.historyCount <= 0)
                                    {
                                        Savelog("Нет ордеров на истории\n", Color.Green);
                                    }
                                    else
                                    {
                                        // Finds the newest buyer fill by walking from the list's
                                        // end and stopping at the first match, taking its price
                                        // and time. With no buyer fill, time stays 0 and the wait
                                        // below is measured from 0.
                                        for (int j = histOrd.Count - 1; j >= 0; j--)
                                        {
                                            if (histOrd[j].isBuyer)
                                            {
                                                minBuyPrice = histOrd[j].Price;
                                                time = histOrd[j].Time;
                                                break;
                                            }
                                        }
                                        LastBuyPrice = minBuyPrice;
                                        Savelog("Цена последней покупки по стратегии " + LastBuyPrice.ToString() + "\n", Color.Green);
                                    }

                                    // The wait is addBuyStep[i] × TimeFramePeriod after that fill,
                                    // in the exchange's time units. TimeFramePeriod 60000 with
                                    // addBuyStep 3 requires currTime ≥ time + 180000.
                                    long currTime = await Binance.GetTimeFut();
                                    // Before the wait ends, any buy limit is cancelled, so no
                                    // add-on rests early, and the pair ends.
                                    if (currTime < time + (addBuyStep[i] * TimeFramePeriod))
                                    {
                                        Savelog("- время докупки на наступило -\n", Color.LightGreen);
                                        if (buyLimitCount > 0) await CancellList(symbols[i], buyLimitID);
                                        continue;
                                    }

                                    // The maximum-volume check runs after the wait here, so a full
                                    // position is detected only once the wait has passed.
                                    double fullVol = Math.Abs(volume[i]);
                                    double fullPos = Math.Abs(Pos);

                                    for (int j = 0; j < addBuyCount[i]; j++)
                                    {
                                        double count = Binance.precision[symbols[i]] * Math.Floor((volume[i] * Math.Pow(martin[i], j + 1)) / Binance.precision[symbols[i]] + 1e-9);
                                        fullVol += Math.Abs(count);
                                    }
                                    if (fullPos >= fullVol)
                                    {
                                        Savelog("Набран максимальный объем позиции " + fullVol.ToString() + "/" + fullPos.ToString() + "\n", Color.DarkRed);
                                        await CancellList(symbols[i], buyLimitID);
                                        continue;
                                    }

                                    // The add-on price is entryPriceBuy, the lower edge in limit
                                    // mode.
                                    double openOrderPrice = entryPriceBuy;
                                    Savelog("Цена индикатора " + openOrderPrice.ToString() + " (относительно которого будет допродажа)\n", Color.Green);

                                    List<double> restVolume = new List<double>();
                                    // Only volumes are needed, since the price is the indicator
                                    // level; restVolume[0] is the next unfilled step.
                                    double accVol = Pos - volume[i];
                                    int numOrders = 0;
                                    for (int j = 0; j < addBuyCount[i]; j++)
                                    {
                                        double buyMartinVol = volume[i] * Math.Pow(martin[i], j + 1);

                                        accVol = Math.Round(accVol - buyMartinVol, 10);

                                        if (accVol < 0)
                                        {
                                            numOrders++;
                                            if (Math.Abs(accVol) < buyMartinVol)
                                            {
                                                restVolume.Add(Math.Abs(accVol));
                                            }
                                            else
                                            {
                                                restVolume.Add(buyMartinVol);
                                            }
                                        }
                                    }

                                    // An empty list means every step is filled, and the pair ends.
                                    if (restVolume == null || restVolume.Count <= 0)
                                    {
                                        Savelog("Все доп ордера сделаны\n", Color.DarkGreen);
                                        continue;
                                    }

                                    bool toSetOrders = false;
                                    // A missing add-on is placed only when the indicator price
                                    // differs from the last buy price by a price step or more, so
                                    // no new order goes right where the last add-on filled.
                                    if (buyLimitCount == 0 && Math.Abs(openOrderPrice - LastBuyPrice) >= Binance.price_precision[symbols[i]]) { Savelog("Нет ордеров на докупку (" + LastBuyPrice.ToString() + "/" + openOrderPrice.ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                    // More than one buy limit is always rebuilt down to one.
                                    if (buyLimitCount > 1 && toSetOrders == false) { Savelog("Слишком много ордеров на докупку (" + buyLimitCount.ToString() + "/" + 1.ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                    if (toSetOrders == false && buyLimitCount > 0)
                                    {
                                        // Only index 0 is compared and placed, because this mode
                                        // keeps a single resting add-on.
                                        for (int j = 0; j < 1; j++)
                                        {
                                            if (Math.Abs(restVolume[j] - buyLimitVolume[j]) >= Binance.precision[symbols[i]]) { Savelog("Не совпадает объем ордера на докупку (" + restVolume[j].ToString() + "/" + buyLimitVolume[j].ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                            if (Math.Abs(openOrderPrice - buyLimitPrice[j]) >= Binance.price_precision[symbols[i]]) { Savelog("Не совпадает цена ордера на докупку (" + openOrderPrice.ToString() + "/" + buyLimitPrice[j].ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                        }
                                    }
                                    if (toSetOrders)
                                    {
                                        if (buyLimitCount > 0) await CancellList(symbols[i], buyLimitID);
                                        Savelog("Устанавлиаем ордера на докупку \n", Color.DarkGreen);
                                        // One buy limit for restVolume[0] at the indicator price.
                                        for (int j = 0; j < 1; j++)
                                        {
                                            string ord = await Binance.SendOrderLIMITFutures(symbols[i], "BUY", "LIMIT", restVolume[j], openOrderPrice);
                                            if (ord == "") { Savelog("Ошибка открытия докупки\n" + Binance.ErrorString + "\n", Color.Red); }
                                            else
                                            {
                                                Savelog("Ордер успешно отправлен " + ord + "\nПо цене " + openOrderPrice.ToString() + " объемом " + restVolume[j].ToString() + "\n", Color.Blue);
                                            }
                                        }
                                    }
                                }
                                // Short mirror: the wait counts from the newest non-buyer fill,
                                // and the add-on is a sell limit at entryPriceSell. Here the
                                // maximum-volume check comes before the history call.
                                if (Pos < 0)
                                {
                                    if (sellStopCount > 0)
                                    {
                                        Savelog("При усреднении есть отложенные стоп-ордера - снимаем (" + sellStopCount.ToString() + ")\n", Color.DarkRed);
                                        await CancellList(symbols[i], sellStopID);
                                    }

                                    if (addBuyCount[i] == 0)
                                    {
                                        if (sellLimitCount > 0)
                                        {
                                            Savelog("При усреднении есть отложенные лимитные ордера (" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                                            await CancellList(symbols[i], sellLimitID);
                                        }
                                    }

                                    // fullVol is compared with |Pos| before any history or time
                                    // request for the short.
                                    double fullVol = Math.Abs(volume[i]);
                                    double fullPos = Math.Abs(Pos);

                                    for (int j = 0; j < addBuyCount[i]; j++)
                                    {
                                        double count = Binance.precision[symbols[i]] * Math.Floor((volume[i] * Math.Pow(martin[i], j + 1)) / Binance.precision[symbols[i]] + 1e-9);
                                        fullVol += Math.Abs(count);
                                    }
                                    if (fullPos >= fullVol)
                                    {
                                        Savelog("Набран максимальный объем позиции " + fullVol.ToString() + "/" + fullPos.ToString() + "\n", Color.DarkRed);
                                        await CancellList(symbols[i], sellLimitID);
                                        continue;
                                    }

                                    double LastSellPrice = 0;
                                    double minBuyPrice = 0;
                                    long time = 0;
                                    // The newest non-buyer fill gives LastSellPrice and the time
                                    // the wait starts from.
                                    List<Binance.HistOrdersFutures> histOrd = await Binance.GetHistoryFutures(symbols[i]);
                                    if (Binance.historyCount < 0)
                                    {
                                        Savelog("Ошибка получения истории ордеров\n" + Binance.ErrorString + "\n", Color.DarkRed);
                                        continue;
                                    }
                                    if (Binance.historyCount <= 0)
                                    {
                                        Savelog("Нет ордеров на истории\n", Color.Green);
                                    }
                                    else
                                    {
                                        for (int j = histOrd.Count - 1; j >= 0; j--)
                                        {
                                            // The first non-buyer fill from the end of the list is
                                            // taken.
                                            if (!histOrd[j].isBuyer)
                                            {
                                                minBuyPrice = histOrd[j].Price;
                                                time = histOrd[j].Time;
                                                break;
                                            }
                                        }
                                        LastSellPrice = minBuyPrice;
                                        Savelog("Цена последней покупки по стратегии " + LastSellPrice.ToString() + "\n", Color.Green);
                                    }

                                    // The same waiting rule in candles applies, and any sell limit
                                    // is cancelled while waiting.
                                    long currTime = await Binance.GetTimeFut();
                                    if (currTime < time + (addBuyStep[i] * TimeFramePeriod))
                                    {
                                        Savelog("- время докупки на наступило -\n", Color.LightGreen);
                                        if (sellLimitCount > 0) await CancellList(symbols[i], sellLimitID);
                                        continue;
                                    }

                                    // The sell add-on sits at entryPriceSell, the upper edge in
                                    // limit mode.
                                    double openOrderPrice = entryPriceSell;
                                    Savelog("Цена индикатора " + openOrderPrice.ToString() + " (относительно которого будет допродажа)\n", Color.Green);

                                    List<double> restVolume = new List<double>();
                                    double accVol = Math.Abs(Pos) - volume[i];
                                    int numOrders = 0;
                                    for (int j = 0; j < addBuyCount[i]; j++)
                                    {
                                        double buyMartinVol = volume[i] * Math.Pow(martin[i], j + 1);

                                        accVol = Math.Round(accVol - buyMartinVol, 10);

                                        if (accVol < 0)
                                        {
                                            numOrders++;
                                            if (Math.Abs(accVol) < buyMartinVol)
                                            {
                                                restVolume.Add(Math.Abs(accVol));
                                            }
                                            else
                                            {
                                                restVolume.Add(buyMartinVol);
                                            }
                                        }
                                    }

                                    // No remaining step means every add-on is filled.
                                    if (restVolume == null || restVolume.Count <= 0)
                                    {
                                        Savelog("Все доп ордера сделаны\n", Color.DarkGreen);
                                        continue;
                                    }

                                    bool toSetOrders = false;
                                    // A missing sell add-on is placed only when the indicator
                                    // price has moved at least a price step away from the last
                                    // sell price.
                                    if (sellLimitCount == 0 && Math.Abs(openOrderPrice - LastSellPrice) >= Binance.price_precision[symbols[i]]) { Savelog("Нет ордеров на допродажу (" + LastSellPrice.ToString() + "/" + openOrderPrice.ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                    if (sellLimitCount > 1 && toSetOrders == false) { Savelog("Слишком много ордеров на допродажу (" + sellLimitCount.ToString() + "/" + 1.ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                    if (toSetOrders == false && sellLimitCount > 0)
                                    {
                                        for (int j = 0; j < 1; j++)
                                        {
                                            if (Math.Abs(restVolume[j] - sellLimitVolume[j]) >= Binance.precision[symbols[i]]) { Savelog("Не совпадает объем ордера на допродажу (" + restVolume[j].ToString() + "/" + sellLimitVolume[j].ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                            if (Math.Abs(openOrderPrice - sellLimitPrice[j]) >= Binance.price_precision[symbols[i]]) { Savelog("Не совпадает цена ордера на допродажу (" + openOrderPrice.ToString() + "/" + sellLimitPrice[j].ToString() + ")\n", Color.DarkRed); toSetOrders = true; }
                                        }
                                    }

                                    if (toSetOrders)
                                    {
                                        if (sellLimitCount > 0) await CancellList(symbols[i], sellLimitID);
                                        Savelog("Устанавлиаем ордера на допродажу \n", Color.DarkGreen);
                                        for (int j = 0; j < 1; j++)
                                        {
                                            string ord = await Binance.SendOrderLIMITFutures(symbols[i], "SELL", "LIMIT", restVolume[j], openOrderPrice);
                                            if (ord == "") { Savelog("Ошибка открытия допродажи\n" + Binance.ErrorString + "\n", Color.Red); }
                                            else
                                            {
                                                Savelog("Ордер успешно отправлен " + ord + "\nПо цене " + openOrderPrice.ToString() + " объемом " + restVolume[j].ToString() + "\n", Color.Blue);
                                            }
                                        }
                                    }
                                }
                            }

                            // Market mode: all entry-side resting orders are removed. After the
                            // same wait and volume checks, a buy signal sends one market order for
                            // the next step's volume.
                            if (isMarketEntry)
                            {
                                if (Pos > 0)
                                {
                                    // A market-mode long keeps no resting add-on, so both buy
                                    // stops and buy limits are cancelled before the checks.
                                    if (buyStopCount > 0)
                                    {
                                        Savelog("При усреднении есть отложенные стоп-ордера - снимаем (" + buyStopCount.ToString() + ")\n", Color.DarkRed);
                                        await CancellList(symbols[i], buyStopID);
                                    }

                                    if (buyLimitCount > 0)
                                    {
                                        Savelog("При усреднении есть отложенные ордера - снимаем (" + buyLimitCount.ToString() + ")\n", Color.DarkRed);
                                        await CancellList(symbols[i], buyLimitID);
                                    }

                                    // Only the time of the newest buyer fill is needed here, since
                                    // the add-on goes at market.
                                    long time = 0;
                                    List<Binance.HistOrdersFutures> histOrd = await Binance.GetHistoryFutures(symbols[i]);
                                    if (Binance.historyCount < 0)
                                    {
                                        Savelog("Ошибка получения истории ордеров\n" + Binance.ErrorString + "\n", Color.DarkRed);
                                        continue;
                                    }
                                    if (Binance.historyCount <= 0)
                                    {
                                        Savelog("Нет ордеров на истории\n", Color.Green);
                                    }
                                    else
                                    {
                                        // The walk stops at the first buyer fill from the end;
                                        // with none found, time stays 0.
                                        for (int j = histOrd.Count - 1; j >= 0; j--)
                                        {
                                            if (histOrd[j].isBuyer)
                                            {
                                                time = histOrd[j].Time;
                                                break;
                                            }
                                        }
                                    }

                                    // Before the wait ends the pair just ends; the entry-side
                                    // orders were already cancelled above.
                                    long currTime = await Binance.GetTimeFut();
                                    if (currTime < time + (addBuyStep[i] * TimeFramePeriod))
                                    {
                                        Savelog("- время докупки на наступило -\n", Color.LightGreen);
                                        continue;
                                    }

                                    // A full position ends the pair after the usual cancel of buy
                                    // limits.
                                    double fullVol = Math.Abs(volume[i]);
                                    double fullPos = Math.Abs(Pos);

                                    for (int j = 0; j < addBuyCount[i]; j++)
                                    {
                                        double count = Binance.precision[symbols[i]] * Math.Floor((volume[i] * Math.Pow(martin[i], j + 1)) / Binance.precision[symbols[i]] + 1e-9);
                                        fullVol += Math.Abs(count);
                                    }
                                    if (fullPos >= fullVol)
                                    {
                                        Savelog("Набран максимальный объем позиции " + fullVol.ToString() + "/" + fullPos.ToString() + "\n", Color.DarkRed);
                                        await CancellList(symbols[i], buyLimitID);
                                        continue;
                                    }


                                    // restVolume[0] is the next unfilled step, computed as in the
                                    // other modes.
                                    List<double> restVolume = new List<double>();
                                    double accVol = Pos - volume[i];
                                    int numOrders = 0;
                                    for (int j = 0; j < addBuyCount[i]; j++)
                                    {
                                        double buyMartinVol = volume[i] * Math.Pow(martin[i], j + 1);

                                        accVol = Math.Round(accVol - buyMartinVol, 10);

                                        if (accVol < 0)
                                        {
                                            numOrders++;
                                            if (Math.Abs(accVol) < buyMartinVol)
                                            {
                                                restVolume.Add(Math.Abs(accVol));
                                            }
                                            else
                                            {
                                                restVolume.Add(buyMartinVol);
                                            }
                                        }
                                    }

                                    if (restVolume == null || restVolume.Count <= 0)
                                    {
                                        Savelog("Все доп ордера сделаны\n", Color.DarkGreen);
                                        continue;
                                    }

                                    // Without a toBuyMarket signal on this pass nothing is sent,
                                    // so the add-on waits for the next crossing.
                                    if (toBuyMarket)
                                    {
                                        Savelog("Устанавлиаем ордера на докупку \n", Color.DarkGreen);

                                        // One market order for the next step's volume; failure is
                                        // only logged.
                                        for (int j = 0; j < 1; j++)
                                        {
                                            string ord = await Binance.SendOrderMKTFutures(symbols[i], "BUY", restVolume[j]);
                                            if (ord == "") { Savelog("Ошибка открытия докупки\n" + Binance.ErrorString + "\n", Color.Red); }
                                            else
                                            {
                                                Savelog("Ордер успешно отправлен " + ord + ", объемом " + restVolume[j].ToString() + "\n", Color.Blue);
                                            }
                                        }
                                    }
                                }
                                // Short mirror: sell stops and sell limits are cancelled, the wait
                                // starts at the newest non-buyer fill, and a sell signal sends one
                                // market sell for the next step.
                                if (Pos < 0)
                                {
                                    if (sellStopCount > 0)
                                    {
                                        Savelog("При усреднении есть отложенные стоп-ордера - снимаем (" + sellStopCount.ToString() + ")\n", Color.DarkRed);
                                        await CancellList(symbols[i], sellStopID);
                                    }

                                    if (sellLimitCount > 0)
                                    {
                                        Savelog("При усреднении есть отложенные ордера - снимаем (" + sellLimitCount.ToString() + ")\n", Color.DarkRed);
                                        await CancellList(symbols[i], sellLimitID);
                                    }

                                    // The newest non-buyer fill sets the start of the wait for the
                                    // short.
                                    long time = 0;
                                    List<Binance.HistOrdersFutures> histOrd = await Binance.GetHistoryFutures(symbols[i]);
                                    if (Binance.historyCount < 0)
                                    {
                                        Savelog("Ошибка получения истории ордеров\n" + Binance.ErrorString + "\n", Color.DarkRed);
                                        continue;
                                    }
                                    if (Binance.historyCount == 0)
                                    {
                                        Savelog("Нет ордеров на истории\n", Color.Green);
                                    }
                                    else
                                    {
                                        for (int j = histOrd.Count - 1; j >= 0; j--)
                                        {
                                            if (!histOrd[j].isBuyer)
                                            {
                                                time = histOrd[j].Time;
                                                break;
                                            }
                                        }
                                    }

                                    // The same candle-based wait applies before a market add-on to
                                    // the short.
                                    long currTime = await Binance.GetTimeFut();
                                    if (currTime < time + (addBuyStep[i] * TimeFramePeriod))
                                    {
                                        Savelog("- время докупки на наступило -\n", Color.LightGreen);
                                        continue;
                                    }

                                    double fullVol = Math.Abs(volume[i]);
                                    double fullPos = Math.Abs(Pos);

                                    for (int j = 0; j < addBuyCount[i]; j++)
                                    {
                                        double count = Binance.precision[symbols[i]] * Math.Floor((volume[i] * Math.Pow(martin[i], j + 1)) / Binance.precision[symbols[i]] + 1e-9);
                                        fullVol += Math.Abs(count);
                                    }
                                    if (fullPos >= fullVol)
                                    {
                                        Savelog("Набран максимальный объем позиции " + fullVol.ToString() + "/" + fullPos.ToString() + "\n", Color.DarkRed);
                                        await CancellList(symbols[i], sellLimitID);
                                        continue;
                                    }

                                    List<double> restVolume = new List<double>();
                                    // accVol starts from |Pos| for the short.
                                    double accVol = Math.Abs(Pos) - volume[i];
                                    int numOrders = 0;
                                    for (int j = 0; j < addBuyCount[i]; j++)
                                    {
                                        double buyMartinVol = volume[i] * Math.Pow(martin[i], j + 1);

                                        accVol = Math.Round(accVol - buyMartinVol, 10);

                                        if (accVol < 0)
                                        {
                                            numOrders++;
                                            if (Math.Abs(accVol) < buyMartinVol)
                                            {
                                                restVolume.Add(Math.Abs(accVol));
                                            }
                                            else
                                            {
                                                restVolume.Add(buyMartinVol);
                                            }
                                        }
                                    }
                                    if (restVolume == null || restVolume.Count <= 0)
                                    {
                                        Savelog("Все доп ордера сделаны\n", Color.DarkGreen);
                                        continue;
                                    }

                                    // A market sell is sent only on a fresh sell signal in this
                                    // pass.
                                    if (toSellMarket)
                                    {
                                        Savelog("Устанавлиаем ордера на допродажу \n", Color.DarkGreen);
                                        for (int j = 0; j < 1; j++)
                                        {
                                            string ord = await Binance.SendOrderMKTFutures(symbols[i], "SELL", restVolume[j]);
                                            if (ord == "") { Savelog("Ошибка открытия допродажи\n" + Binance.ErrorString + "\n", Color.Red); }
                                            else
                                            {
                                                Savelog("Ордер успешно отправлен " + ord + ", объемом " + restVolume[j].ToString() + "\n", Color.Blue);
                                            }
                                        }
                                    }
                                }

                            }
                                
                        }
                    }
                }

            }
            // Reached after the last pair. The early returns above clear isCalc themselves, so
            // every return and the normal finish leave the flag false.
            isCalc = false;
            // The closing line is stamped with the local time, marking where one pass ends in the
            // log.
            Savelog("\n" + DateTime.Now.ToString() + " -== Обход завершен ==-\n\n", Color.DarkBlue);
        }

    }
}
