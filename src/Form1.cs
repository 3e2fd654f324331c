/*
 * Starts the trading robot from a settings grid and mirrors trading state into three list boxes.
 * button2_Click validates each grid row, fills a set of parallel per-symbol lists that share one
 * index, sets leverage on the exchange for each accepted symbol, saves the accepted rows to
 * tablefile and starts timer1. Each timer tick launches Trading on a new thread unless isCalc is
 * already set. ShowOrders, ShowPositions and ShowBalances can be called from any thread; they move
 * themselves onto the UI thread and rebuild their list box from ordersList, posList and
 * Binance.FuturesDepo.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace MultiStrategy
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Reads grid columns 0 to 24 of each row into fixed fields. A bad cell or a duplicate
        /// symbol skips only that row and logs it in red. An unknown symbol or a failed leverage
        /// call ends the whole method.
        /// </summary>
        private async void button2_Click(object sender, EventArgs e)
        {
            string allTable = "";
            // Clearing keeps the same list objects, and the ?. skips any that are null. Each
            // accepted row then adds exactly one entry to every list, so index k in every list
            // describes the same symbol.
            symbols?.Clear();
            isExitOnly?.Clear();
            isBuy?.Clear();
            isSell?.Clear();
            tf?.Clear();
            period?.Clear();
            period2?.Clear();
            typeEntry?.Clear();
            param1Entry?.Clear();
            param2Entry?.Clear();
            param3Entry?.Clear();
            typeExit?.Clear();
            param1Exit?.Clear();
            param2Exit?.Clear();
            param3Exit?.Clear();
            tp?.Clear();
            sl?.Clear();
            trail?.Clear();
            addBuyType?.Clear();
            addBuyCount?.Clear();
            addBuyStep?.Clear();
            addBuyMulti?.Clear();
            martin?.Clear();
            volume?.Clear();
            leverage?.Clear();
            trailPrice?.Clear();
            for (int i = 0; i < dataGridView1.RowCount; i++)
            {
                if (dataGridView1[0, i].Value == null)
                {
                    continue;
                }
                // Rows whose symbol is not in symbolsAll are passed over silently, with no log
                // line, unlike the validation failures below.
                if (symbolsAll.Contains(dataGridView1[0, i].Value.ToString()))
                {
                    string symbolsX = dataGridView1[0, i].Value.ToString();
                    bool isExitOnlyX = false;
                    // Each check below logs and continues with the next row. bool.TryParse accepts
                    // True or False in any letter case, which is how a bool cell value prints. An
                    // empty cell gives null text and fails.
                    if (!bool.TryParse(dataGridView1[1, i].Value?.ToString(), out isExitOnlyX))
                    {
                        Savelog("Ошибка в получении данных по разрешению на вход в сделку\n", Color.Red);
                        continue;
                    }
                    bool isBuyX = false;
                    if (!bool.TryParse(dataGridView1[2, i].Value?.ToString(), out isBuyX))
                    {
                        Savelog("Ошибка в получении данных по разрешению на покупку\n", Color.Red);
                        continue;
                    }
                    bool isSellX = false;
                    if (!bool.TryParse(dataGridView1[3, i].Value?.ToString(), out isSellX))
                    {
                        Savelog("Ошибка в получении данных по разрешению на продажу\n", Color.Red);
                        continue;
                    }
                    if (dataGridView1[4, i].Value == null)
                    {
                        Savelog("Ошибка в получении данных по таймфрейму\n", Color.Red);
                        continue;
                    }
                    string tfX = dataGridView1[4, i].Value.ToString();
                    int periodX = 0;
                    // Integer columns 5, 10, 19 and 24 are parsed as they are, with no separator
                    // replacement, so text such as 14.0 fails and the row is skipped.
                    if (!int.TryParse(dataGridView1[5, i].Value?.ToString(), out periodX))
                    {
                        Savelog("Ошибка в получении данных по периоду\n", Color.Red);
                        continue;
                    }
                    if (dataGridView1[6, i].Value == null)
                    {
                        Savelog("Ошибка в получении данных по методу входа\n", Color.Red);
                        continue;
                    }
                    string typeEntryX = dataGridView1[6, i].Value.ToString();
                    double param1EntryX = 0.0;
                    // The two replacements together turn either '.' or ',' into separator. For
                    // example, 0.5 becomes 0,5 and then 0, separator and 5. double.TryParse then
                    // reads the result with the current culture. The ?. stops the whole chain on a
                    // null cell, which fails the parse.
                    if (!double.TryParse(dataGridView1[7, i].Value?.ToString().Replace('.', ',').Replace(',', separator), out param1EntryX))
                    {
                        Savelog("Ошибка в получении данных по первому параметру входа\n", Color.Red);
                        continue;
                    }
                    double param2EntryX = 0.0;
                    if (!double.TryParse(dataGridView1[8, i].Value?.ToString().Replace('.', ',').Replace(',', separator), out param2EntryX))
                    {
                        Savelog("Ошибка в получении данных по второму параметру входа\n", Color.Red);
                        continue;
                    }
                    double param3EntryX = 0.0;
                    if (!double.TryParse(dataGridView1[9, i].Value?.ToString().Replace('.', ',').Replace(',', separator), out param3EntryX))
                    {
                        Savelog("Ошибка в получении данных по третьему параметру входа\n", Color.Red);
                        continue;
                    }
                    int periodX2 = 0;
                    if (!int.TryParse(dataGridView1[10, i].Value?.ToString(), out periodX2))
                    {
                        Savelog("Ошибка в получении данных по периоду для выхода\n", Color.Red);
                        continue;
                    }
                    if (dataGridView1[11, i].Value == null)
                    {
                        Savelog("Ошибка в получении данных по методу выхода\n", Color.Red);
                        continue;
                    }
                    string typeExitX = dataGridView1[11, i].Value.ToString();
                    double param1ExitX = 0.0;
                    if (!double.TryParse(dataGridView1[12, i].Value?.ToString().Replace('.', ',').Replace(',', separator), out param1ExitX))
                    {
                        Savelog("Ошибка в получении данных по первому параметру выхода\n", Color.Red);
                        continue;
                    }
                    double param2ExitX = 0.0;
                    if (!double.TryParse(dataGridView1[13, i].Value?.ToString().Replace('.', ',').Replace(',', separator), out param2ExitX))
                    {
                        Savelog("Ошибка в получении данных по второму параметру выхода\n", Color.Red);
                        continue;
                    }
                    double param3ExitX = 0.0;
                    if (!double.TryParse(dataGridView1[14, i].Value?.ToString().Replace('.', ',').Replace(',', separator), out param3ExitX))
                    {
                        Savelog("Ошибка в получении данных по третьему параметру выхода\n", Color.Red);
                        continue;
                    }
                    double slX = 0.0;
                    if (!double.TryParse(dataGridView1[15, i].Value?.ToString().Replace('.', ',').Replace(',', separator), out slX))
                    {
                        Savelog("Ошибка в получении данных по стоп-лоссу\n", Color.Red);
                        continue;
                    }
                    double tpX = 0.0;
                    if (!double.TryParse(dataGridView1[16, i].Value?.ToString().Replace('.', ',').Replace(',', separator), out tpX))
                    {
                        Savelog("Ошибка в получении данных по тейк-профиту\n", Color.Red);
                        continue;
                    }
                    double trailX = 0.0;
                    if (!double.TryParse(dataGridView1[17, i].Value?.ToString().Replace('.', ',').Replace(',', separator), out trailX))
                    {
                        Savelog("Ошибка в получении данных по трейлинг-стопу\n", Color.Red);
                        continue;
                    }
                    if (dataGridView1[18, i].Value == null)
                    {
                        Savelog("Ошибка в получении данных по типу доп ордеров\n", Color.Red);
                        continue;
                    }
                    string addBuyTypeX = dataGridView1[18, i].Value.ToString();
                    int addBuyCountX = 0;
                    if (!int.TryParse(dataGridView1[19, i].Value?.ToString(), out addBuyCountX))
                    {
                        Savelog("Ошибка в получении данных по количеству докупок\n", Color.Red);
                        continue;
                    }
                    double addBuyStepX = 0.0;
                    if (!double.TryParse(dataGridView1[20, i].Value?.ToString().Replace('.', ',').Replace(',', separator), out addBuyStepX))
                    {
                        Savelog("Ошибка в получении данных по шагу докупок\n", Color.Red);
                        continue;
                    }
                    double addBuyMultiX = 0.0;
                    if (!double.TryParse(dataGridView1[21, i].Value?.ToString().Replace('.', ',').Replace(',', separator), out addBuyMultiX))
                    {
                        Savelog("Ошибка в получении данных по множителю\n", Color.Red);
                        continue;
                    }
                    double martinX = 0.0;
                    if (!double.TryParse(dataGridView1[22, i].Value?.ToString().Replace('.', ',').Replace(',', separator), out martinX))
                    {
                        Savelog("Ошибка в получении данных по коэф. мартингейла\n", Color.Red);
                        continue;
                    }
                    // The coefficient must be at least 1. Exactly 1.0 passes; 0.9 skips the row.
                    if (martinX < 1.0)
                    {
                        Savelog("Коэф. мартингейла не может быть меньше 1\n", Color.Red);
                        continue;
                    }
                    double volumeX = 0.0;
                    if (!double.TryParse(dataGridView1[23, i].Value?.ToString().Replace('.', ',').Replace(',', separator), out volumeX))
                    {
                        Savelog("Ошибка в получении данных по объему\n", Color.Red);
                        continue;
                    }
                    int leverageX = 0;
                    if (!int.TryParse(dataGridView1[24, i].Value?.ToString(), out leverageX))
                    {
                        Savelog("Ошибка в получении данных по плечу\n", Color.Red);
                        continue;
                    }
                    // This is checked only after every cell has parsed and is compared only
                    // against rows already accepted. The first row with a given symbol wins, and
                    // later copies are skipped.
                    if (symbols.Contains(symbolsX))
                    {
                        Savelog("Символ " + symbolsX + " уже есть в списке (повторения запрещаются)\n", Color.Red);
                        continue;
                    }
                    // Unlike the checks above, this returns instead of continuing. Rows accepted
                    // so far stay in the lists, tablefile is not written and the timer is not
                    // started. Binance.precision supplies the volume step used in the rounding
                    // below.
                    if (!Binance.precision.ContainsKey(symbolsX))
                    {
                        Savelog("Символ " + symbolsX + " не найден на бирже\n", Color.Red);
                        return;
                    }
                    // This rounds the volume down to a multiple of the exchange step. With a step
                    // of 0.001 and a volume of 0.0257, Floor(25.7) is 25, which gives 0.025. The
                    // small addend and the final rounding keep a whole number of steps whole.
                    double count = Math.Round(Binance.precision[symbolsX] * Math.Floor(volumeX / Binance.precision[symbolsX] + 1e-9), 10);
                    // count, not volumeX, is what goes into volume. A changed value only gets a
                    // green notice, and the row continues. If the step is larger than the volume,
                    // count is 0: a step of 0.01 and a volume of 0.005 give Floor(0.5), which is
                    // 0.
                    if (count != volumeX)
                    {
                        Savelog("Объем поправлен согласно требований бирж, установлен  " + count.ToString() + " (в настройках был " + volumeX.ToString() + ")\n", Color.DarkGreen);
                    }
                    // These Add calls must stay together and cover every list, because the lists
                    // are read by a shared index. trailPrice starts at 0.0 for each symbol. They
                    // run before the leverage call, so a leverage failure leaves this row in the
                    // lists.
                    symbols.Add(symbolsX);
                    isExitOnly.Add(isExitOnlyX);
                    isBuy.Add(isBuyX);
                    isSell.Add(isSellX);
                    tf.Add(tfX);
                    period.Add(periodX);
                    typeEntry.Add(typeEntryX);
                    param1Entry.Add(param1EntryX);
                    param2Entry.Add(param2EntryX);
                    param3Entry.Add(param3EntryX);
                    period2.Add(periodX2);
                    typeExit.Add(typeExitX);
                    param1Exit.Add(param1ExitX);
                    param2Exit.Add(param2ExitX);
                    param3Exit.Add(param3ExitX);
                    tp.Add(tpX);
                    sl.Add(slX);
                    trail.Add(trailX);
                    addBuyType.Add(addBuyTypeX);
                    addBuyCount.Add(addBuyCountX);
                    addBuyStep.Add(addBuyStepX);
                    addBuyMulti.Add(addBuyMultiX);
                    martin.Add(martinX);
                    volume.Add(count);
                    leverage.Add(leverageX);
                    trailPrice.Add(0.0);
                    // Leverage is set one symbol at a time, and the next row is not read until
                    // this call completes. A result of zero or below counts as failure: it logs
                    // Binance.ErrorString and ends the method, just as an unknown symbol does.
                    int lev = await Binance.SetLeverageFutures(symbolsX, leverageX);
                    if (lev <= 0)
                    {
                        Savelog("В символе " + symbolsX + " возникла ошибка при установке плеча\n" + Binance.ErrorString + "\n", Color.Red);
                        return;
                    }
                    Savelog("В символе " + symbolsX + " установлено плечо " + leverageX.ToString() + "\n", Color.Green);
                    // Each line holds the raw cell text of all 25 columns, each followed by '#',
                    // and ends with "#\n". The file therefore keeps the volume as typed, not
                    // count. Only rows that got past the leverage call are appended.
                    allTable = allTable + dataGridView1[0, i].Value.ToString() + "#" + dataGridView1[1, i].Value.ToString() + "#" + dataGridView1[2, i].Value.ToString() + "#" + dataGridView1[3, i].Value.ToString() + "#" + dataGridView1[4, i].Value.ToString() + "#" + dataGridView1[5, i].Value.ToString() + "#" + dataGridView1[6, i].Value.ToString() + "#" + dataGridView1[7, i].Value.ToString() + "#" + dataGridView1[8, i].Value.ToString() + "#" + dataGridView1[9, i].Value.ToString() + "#" + dataGridView1[10, i].Value.ToString() + "#" + dataGridView1[11, i].Value.ToString() + "#" + dataGridView1[12, i].Value.ToString() + "#" + dataGridView1[13, i].Value.ToString() + "#" + dataGridView1[14, i].Value.ToString() + "#" + dataGridView1[15, i].Value.ToString() + "#" + dataGridView1[16, i].Value.ToString() + "#" + dataGridView1[17, i].Value.ToString() + "#" + dataGridView1[18, i].Value.ToString() + "#" + dataGridView1[19, i].Value.ToString() + "#" + dataGridView1[20, i].Value.ToString() + "#" + dataGridView1[21, i].Value.ToString() + "#" + dataGridView1[22, i].Value.ToString() + "#" + dataGridView1[23, i].Value.ToString() + "#" + dataGridView1[24, i].Value.ToString() + "#\n";
                }
            }
            // This is reached with an empty list when the grid has no usable rows or every row was
            // skipped. Then nothing is written and the robot does not start.
            if (symbols == null || symbols.Count <= 0)
            {
                Savelog(" Не выбран ни один контракт для торговли, пожалуйста выбирете контракт для торговли... \n", Color.Red);
                return;
            }
            // This is reached only if the loop finishes without an early return and a row was
            // accepted. It overwrites the file with the accepted rows only.
            File.WriteAllText(tablefile, allTable, Encoding.UTF8);
            Savelog(" Робот запущен \n", Color.White);
            // These toggles disable the start button and the settings controls and enable button3
            // for as long as the robot runs.
            button2.Enabled = false;
            button3.Enabled = true;
            button6.Enabled = false;
            button7.Enabled = false;
            groupBox2.Enabled = false;
            timer1.Start();
            // Calling the tick handler directly runs the first pass at once instead of after a
            // full timer interval.
            timer1_Tick(null, EventArgs.Empty);
        }

        /// <summary>
        /// isCalc works as a busy flag. A tick starts a Trading thread only when the flag is false,
        /// and it sets the flag to true first. Ticks that arrive while it is true start nothing
        /// until it is cleared again.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (!isCalc)
            {
                isCalc = true;
                // A new thread is created for each pass, so Trading runs off the UI thread. Any
                // control updates it makes have to go through Invoke, as the Show methods below
                // do.
                Thread thread = new Thread(Trading);
                thread.Start();
            }
        }

        /// <summary>
        /// Off the UI thread, Invoke runs this same method on the UI thread and waits for it. The
        /// return that follows keeps the calling thread from touching listBox1 itself.
        /// </summary>
        public void ShowOrders()
        {
            if (InvokeRequired)
            {
                Invoke(new ShowOrdersDelegate(ShowOrders));
                return;
            }
            // BeginUpdate and EndUpdate hold off repainting while the box is emptied and refilled.
            // The contents are replaced, not merged, and a null ordersList leaves the box empty.
            listBox1.BeginUpdate();
            listBox1.Items.Clear();
            if (ordersList != null)
            {
                for (int j = 0; j < ordersList.Count; j++)
                {
                    listBox1.Items.Add(ordersList[j]);
                }
            }
            listBox1.EndUpdate();
        }

        /// <summary>
        /// Rebuilds listBox2 from posList. Each item is the object posList holds, so the box shows
        /// that object's ToString text.
        /// </summary>
        public void ShowPositions()
        {
            // Same marshaling to the UI thread as ShowOrders, for the positions box.
            if (InvokeRequired)
            {
                Invoke(new ShowPositionsDelegate(ShowPositions));
                return;
            }
            listBox2.BeginUpdate();
            listBox2.Items.Clear();
            if (posList != null)
            {
                for (int j = 0; j < posList.Count; j++)
                {
                    listBox2.Items.Add(posList[j]);
                }
            }
            listBox2.EndUpdate();
        }

        /// <summary>
        /// Rebuilds listBox3 from Binance.FuturesDepo, read directly on the UI thread. The box
        /// shows whatever that list holds when the Invoke runs, and a null list leaves it empty.
        /// </summary>
        public void ShowBalances()
        {
            if (InvokeRequired)
            {
                Invoke(new ShowBalancesDelegate(ShowBalances));
                return;
            }
            listBox3.BeginUpdate();
            listBox3.Items.Clear();
            if (Binance.FuturesDepo != null)
            {
                for (int j = 0; j < Binance.FuturesDepo.Count; j++)
                {
                    listBox3.Items.Add(Binance.FuturesDepo[j]);
                }
            }
            listBox3.EndUpdate();
        }
    }
}
