/*
 * Handles the trading form's button and grid events: stopping the robot, cancelling open futures
 * orders, closing open positions, and saving or loading the rows of the settings grid. Order and
 * position work goes through the static Binance members, whose ordersCount and posCount fields
 * signal a failed list request when negative, so each list call is followed by that check before
 * its result is used. Stopping clears isCalc and halts timer1, while closing positions first
 * cancels every order and then sends opposite market orders. Settings rows are stored one per line
 * as 25 '#'-separated fields, written by SaveTable and read back by LoadTable in the same column
 * order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MultiStrategy
{
    public partial class Form1 : Form
    {

        #region Значения по умолчанию для новой строки
        /// <summary>
        /// Fills a newly started user row with the strings False, True and True in columns 1 to 3;
        /// the other columns stay empty until edited.
        /// </summary>
        private void dataGridView1_DefaultValuesNeeded(object sender, DataGridViewRowEventArgs e)
        {
            e.Row.Cells[1].Value = "False";
            e.Row.Cells[2].Value = "True";
            e.Row.Cells[3].Value = "True";
        }

        #endregion




        #region Удаление строки

        private void dataGridView1_KeyDown(object sender, KeyEventArgs e)
        {
            // Удаление строки в таблице
            try
            {
                // Only the Delete key acts, and the current row is removed by its index. A missing
                // current row, or an attempt to remove the uncommitted new row, throws; the empty
                // catch then leaves the grid as it was.
                if (e.KeyCode == Keys.Delete)
                {
                    int del = dataGridView1.CurrentRow.Index;
                    dataGridView1.Rows.Remove(this.dataGridView1.Rows[del]);

                }
            }
            catch
            {

            }
        }

        #endregion

        #region  Кнопка стоп
        private void button3_Click(object sender, EventArgs e)
        {
            // Clearing isCalc and stopping timer1 end the robot's cycle. The buttons and the
            // settings group that were locked while it ran are enabled again, and the stop button
            // itself is disabled.
            isCalc = false;
            Savelog(" Робот остановлен \n", Color.White);
            button2.Enabled = true;
            button3.Enabled = false;
            button6.Enabled = true;
            button7.Enabled = true;
            groupBox2.Enabled = true;
            timer1.Stop();
        }

        #endregion

        #region  Снять все ордера

        private async void button4_Click(object sender, EventArgs e)
        {
            Savelog("Снимаем все ордера...\n", Color.Green);
            // The locally tracked ordersList is emptied before the exchange-side cancel, so it
            // ends up empty even when the cancel request fails.
            if (ordersList != null) ordersList.Clear();
            await CancellAll();
        }

        /// <summary>
        /// Fetches every open futures order and cancels them one by one. It returns false only when
        /// the list request failed, and true otherwise, including when there was nothing to cancel.
        /// Each cancel is logged together with whatever string the cancel call returned.
        /// </summary>
        private async Task <bool> CancellAll()
        {
            List<Binance.OpenOrders> ordersX = await Binance.GetOpenOrdersFutures();
            // The list call reports failure through ordersCount going negative rather than through
            // its return value, so that flag is checked before the list is used.
            if (Binance.ordersCount < 0)
            {
                Savelog("Ошибка получения списка ордеров\n" + Binance.ErrorString + "\n", Color.Red);
                return false;
            }
            if (ordersX != null && ordersX.Count > 0)
            {
                for (int i = 0; i < ordersX.Count; i++)
                {
                    string result = await Binance.CancelOrderFutures(ordersX[i].Symbol, ordersX[i].ID);
                    Savelog("Ордер " + ordersX[i].ID + " успешно отменен (отмена ордеров)\n" + "Результат - "+ result + "\n", Color.Green);
                    // From the seventh cancel onward each request is followed by a half-second
                    // pause to slow the request rate; the form stays responsive during it.
                    if (i > 5) await Task.Delay(500);
                }
            }
            return true;
        }

        /// <summary>
        /// Cancels the given order IDs on one symbol without fetching the open list first. A null
        /// or empty list returns true and sends no requests.
        /// </summary>
        private async Task<bool> CancellList(string symbol, List<long> ord)
        {
            if (ord != null && ord.Count > 0)
            {
                for (int i = 0; i < ord.Count; i++)
                {
                    await Binance.CancelOrderFutures(symbol, ord[i]);
                    Savelog("Ордер " +ord[i] + " успешно отменен (отмена ордеров)\n" + "Результат - "+ord[i] + "\n", Color.Green);
                    if (i > 5) Thread.Sleep(500);
                }
            }
            return true;
        }

        /// <summary>
        /// Follows the same flow as CancellAll, but cancels only orders whose Symbol exactly equals
        /// the argument; all others stay open.
        /// </summary>
        private async Task<bool> CancellAllSymbol(string symbol)
        {
            List<Binance.OpenOrders> ordersX = await Binance.GetOpenOrdersFutures();
            if (Binance.ordersCount < 0)
            {
                Savelog("Ошибка получения списка ордеров\n" + Binance.ErrorString + "\n", Color.Red);
                return false;
            }
            if (ordersX != null && ordersX.Count > 0)
            {
                for (int i = 0; i < ordersX.Count; i++)
                    if (ordersX[i].Symbol == symbol)
                    {
                        string result = await Binance.CancelOrderFutures(ordersX[i].Symbol, ordersX[i].ID);
                        Savelog("Ордер " + ordersX[i].ID + " успешно отменен, результат - "+result+"\n", Color.Green);
                        if (i > 5) Thread.Sleep(500);
                    }
            }
            return true;
        }

        #endregion


        #region  Действия с настройками в строках (загрузить/сохранить)
        private void button7_Click(object sender, EventArgs e)
        {
            OpenFileDialog op = new OpenFileDialog();
            // The dialog opens in the Options folder next to the executable. RestoreDirectory puts
            // the process's current directory back after the dialog closes.
            op.InitialDirectory = Application.StartupPath + "\\Options\\";
            op.Filter = "Файл настройки (*.option)|*.option";
            op.FilterIndex = 1;
            op.RestoreDirectory = true;
            if (op.ShowDialog() == DialogResult.OK)
            {
                LoadTable(op.FileName);
            }
        }

        /// <summary>
        /// Загружает таблицу настроек из файла, выбранного в button7_Click.
        /// </summary>
        private void LoadTable(string fname)
        {
            try
            {
                // Column 0 must be a combo column. If it is not, cbx is null, and the resulting
                // exception is reported by the catch below.
                DataGridViewComboBoxColumn cbx = dataGridView1.Columns[0] as DataGridViewComboBoxColumn;
                // Pairs missing from the combo column are added; those already there are kept once.
                foreach (string s in symbolsAll)
                {
                    if (!cbx.Items.Contains(s)) cbx.Items.Add(s);
                }
                // Existing rows are discarded, so loading replaces the table rather than appending
                // to it.
                if (dataGridView1.Rows.Count > 0) dataGridView1.Rows.Clear();
                // Blank lines, such as the one after a final newline, are dropped. A line holding
                // only spaces is kept and fails when its fields are read.
                string[] strs = File.ReadAllLines(fname, Encoding.UTF8).Where(l => l != "").ToArray();
                if (strs.Length != 0)
                {
                    for (int i = 0; i < strs.Length; i++)
                        if (strs[i] != "")
                        {
                            // A line saved by SaveTable splits into 26 parts, the last one empty
                            // because of the trailing '#', and only parts 0 to 24 are used. A line
                            // with fewer than 25 parts throws; the catch shows the error, and rows
                            // added before it stay in the grid.
                            string[] str = strs[i].Split('#');
                            // An unknown pair is reported and replaced by an empty string, so the
                            // row still loads with its other settings and the pair can be picked
                            // again.
                            if (!cbx.Items.Contains(str[0]))
                            {
                                MessageBox.Show("В перечне доступных пар нет " + str[0] + "\n" +
                                    "Перенастройте торговую пару");
                                str[0] = "";
                            }
                            dataGridView1.Rows.Add();
                            // Empty lines were dropped on reading, so row i matches line i.
                            dataGridView1[0, i].Value = str[0];
                            dataGridView1[1, i].Value = str[1];
                            dataGridView1[2, i].Value = str[2];
                            dataGridView1[3, i].Value = str[3];
                            dataGridView1[4, i].Value = str[4];
                            dataGridView1[5, i].Value = str[5];
                            dataGridView1[6, i].Value = str[6];
                            dataGridView1[7, i].Value = str[7];
                            dataGridView1[8, i].Value = str[8];
                            dataGridView1[9, i].Value = str[9];
                            dataGridView1[10, i].Value = str[10];
                            dataGridView1[11, i].Value = str[11];
                            dataGridView1[12, i].Value = str[12];
                            dataGridView1[13, i].Value = str[13];
                            dataGridView1[14, i].Value = str[14];
                            dataGridView1[15, i].Value = str[15];
                            dataGridView1[16, i].Value = str[16];
                            dataGridView1[17, i].Value = str[17];
                            dataGridView1[18, i].Value = str[18];
                            dataGridView1[19, i].Value = str[19];
                            dataGridView1[20, i].Value = str[20];
                            dataGridView1[21, i].Value = str[21];
                            dataGridView1[22, i].Value = str[22];
                            dataGridView1[23, i].Value = str[23];
                            dataGridView1[24, i].Value = str[24];
                        }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка загрузки файла настроек\n" + ex.Message + "\n");
            }
        }

        private void button6_Click(object sender, EventArgs e)
        {
            saveFileDialog1.InitialDirectory = Application.StartupPath + "\\Options\\";
            saveFileDialog1.Filter = "Файл настройки (*.option)|*.option";
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                SaveTable(saveFileDialog1.FileName);
            }
        }

        /// <summary>
        /// Сохраняет таблицу настроек в файл, выбранный в button6_Click.
        /// </summary>
        private void SaveTable(string fname)
        {
            // str accumulates the whole file in memory and is written in a single call. If any row
            // throws first, nothing is written.
            string str = "";
            try
            {
                // A cell in columns 1 to 24 that is null is saved as an empty field.
                for (int i = 0; i < dataGridView1.RowCount; i++)
                    if (dataGridView1[0, i].Value != null)
                    {
                        // A row is saved only when its pair is in symbolsAll. Rows with an empty
                        // or unknown pair, such as one emptied by LoadTable, are left out of the
                        // file.
                        if (symbolsAll.Contains(dataGridView1[0, i].Value.ToString()))
                        {
                            // Each row becomes one line: the pair, then columns 1 to 24 each
                            // preceded by '#', then a closing '#' and a newline. For example, a
                            // row with pair X and all other cells null gives X followed by 25 '#'
                            // characters.
                            str = str + dataGridView1[0, i].Value.ToString() + "#" +
                            dataGridView1[1, i].Value?.ToString() + "#" + dataGridView1[2, i].Value?.ToString() + "#" +
                            dataGridView1[3, i].Value?.ToString() + "#" + dataGridView1[4, i].Value?.ToString() + "#" +
                            dataGridView1[5, i].Value?.ToString() + "#" + dataGridView1[6, i].Value?.ToString() + "#" +
                            dataGridView1[7, i].Value?.ToString() + "#" + dataGridView1[8, i].Value?.ToString() + "#" +
                            dataGridView1[9, i].Value?.ToString() + "#" + dataGridView1[10, i].Value?.ToString() + "#" +
                            dataGridView1[11, i].Value?.ToString() + "#" + dataGridView1[12, i].Value?.ToString() + "#" +
                            dataGridView1[13, i].Value?.ToString() + "#" + dataGridView1[14, i].Value?.ToString() + "#" +
                            dataGridView1[15, i].Value?.ToString() + "#" + dataGridView1[16, i].Value?.ToString() + "#" +
                            dataGridView1[17, i].Value?.ToString() + "#" + dataGridView1[18, i].Value?.ToString() + "#" +
                            dataGridView1[19, i].Value?.ToString() + "#" + dataGridView1[20, i].Value?.ToString() + "#" +
                            dataGridView1[21, i].Value?.ToString() + "#" + dataGridView1[22, i].Value?.ToString() + "#" +
                            dataGridView1[23, i].Value?.ToString() + "#" + dataGridView1[24, i].Value?.ToString() +
                            "#\n";
                        }
                    }
                // WriteAllText overwrites any existing file, and a table with no saved rows still
                // writes an empty file.
                File.WriteAllText(fname, str, Encoding.UTF8);
                Savelog("Файл настроек сохранен: " + fname + "\n", Color.Black);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка сохранения файла настроек\n" + ex.Message + "\n");
            }
        }
        #endregion

        #region Закрытие всех позиций


        private async void button5_Click(object sender, EventArgs e)
        {
            Savelog("Снимаем все ордера...\n", Color.Green);
            // Orders are cancelled first. The method goes on to the positions even if CancellAll
            // returned false.
            await CancellAll();
            Savelog("Закрываем все позиции...\n", Color.Green);
            pos = await Binance.GetOpenPosFutures();
            // A negative posCount marks a failed position request. In that case isCalc is also
            // cleared and no position is touched.
            if (Binance.posCount < 0)
            {
                Savelog("Ошибка получения списка позиций\n" + Binance.ErrorString + "\n", Color.Red);
                isCalc = false;
                return;
            }

            // posList is emptied only after the position list was fetched successfully.
            if (posList != null) posList.Clear();
            if (pos != null && pos.Count > 0)
            {
                for (int i = 0; i < pos.Count; i++)
                {
                    // A long position (positive Amount) is closed by selling and a short one by
                    // buying, in both cases for the absolute size; for example, Amount -0.5 sends
                    // BUY 0.5. An empty string from the order call means failure and is logged
                    // with ErrorString. Zero amounts send nothing.
                    if (pos[i].Amount > 0)
                    {
                        string ord = await Binance.SendOrderMKTFutures(pos[i].Symbol, "SELL", Math.Abs(pos[i].Amount));
                        if (ord == "")
                        {
                            Savelog("Ошибка при закрытии всех позиций\n" + Binance.ErrorString + "\n", Color.Red);
                        }
                        else
                        {
                            Savelog("Позиция успешно закрыта "+ord+ "\n", Color.Blue);
                        }
                    }
                    else if (pos[i].Amount  < 0)
                    {
                        string ord = await Binance.SendOrderMKTFutures(pos[i].Symbol, "BUY", Math.Abs(pos[i].Amount));
                        if (ord == "")
                        {
                            Savelog("Ошибка при закрытии всех позиций\n" + Binance.ErrorString + "\n", Color.Red);
                        }
                        else
                        {
                            Savelog("Позиция успешно закрыта "+ord+ "\n", Color.Blue);
                        }
                    }
                    // The half-second pause starts from the fifth position (i = 4) and follows
                    // only positions that actually produced an order. The form stays responsive
                    // during it.
                    if (i > 3 && pos[i].Amount != 0) await Task.Delay(500);
                }
            }

        }

        #endregion

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens a fixed web address through the shell's default handler, normally a browser.
            System.Diagnostics.Process.Start("https://www.binance.com/ru/register?ref=REFERRAL_CODE");
        }

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Standard designer disposal: components is disposed only on explicit disposal, not
            // when called from a finalizer, while the base form's own cleanup runs in every case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
