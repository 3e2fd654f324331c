/*
 * Holds the form's per-pair trading settings and run state, and does the startup work. On load it
 * initialises the Binance client from the ApiKey and ApiSecret app settings and fills the pair
 * drop-down with the futures contracts the exchange returns. It then checks the licence against
 * the wallet address and sets isDemo from the result. Savelog is the one shown route for writing
 * to the log box, and it can be called from any thread.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace MultiStrategy
{
    public partial class Form1 : Form
    {
        // Настройки по парам: параллельные списки, индекс k во всех списках относится к одной паре.
        List<string> symbols = new List<string>();
        /// <summary>
        /// Every pair that is added or removed must be changed in all these lists at the same
        /// index, or the settings of later pairs would shift onto the wrong symbol.
        /// </summary>
        List<bool> isExitOnly = new List<bool>();
        List<bool> isBuy = new List<bool>();
        List<bool> isSell = new List<bool>();
        List<string> tf = new List<string>();
        List<int> period = new List<int>();
        List<int> period2 = new List<int>();
        List<string> typeEntry = new List<string>();
        List<double> param1Entry = new List<double>();
        List<double> param2Entry = new List<double>();
        List<double> param3Entry = new List<double>();
        List<string> typeExit = new List<string>();
        List<double> param1Exit = new List<double>();
        List<double> param2Exit = new List<double>();
        List<double> param3Exit = new List<double>();
        List<double> tp = new List<double>();
        List<double> sl = new List<double>();
        List<double> trail = new List<double>();
        List<string> addBuyType = new List<string>();
        List<int> addBuyCount = new List<int>();
        List<double> addBuyStep = new List<double>();
        List<double> addBuyMulti = new List<double>();
        List<double> martin = new List<double>();
        List<double> volume = new List<double>();
        List<int> leverage = new List<int>();
        List<double> trailPrice = new List<double>();

        // Все контракты биржи, ордера и позиции последнего обхода и строки для списков на форме.
        List<string> symbolsAll = new List<string>();
        List<Binance.OpenOrders> orders = new List<Binance.OpenOrders>();
        List<Binance.Positions> pos = new List<Binance.Positions>();
        List<string> ordersList = new List<string>();
        List<string> posList = new List<string>();

        // isCalc - идет обход; isDemo - лицензия не подтверждена, работает только демо-период.
        bool isCalc = false;
        /// <summary>
        /// Starts as true, so the form counts as unlicensed until Form1_Load has finished the
        /// licence check.
        /// </summary>
        bool isDemo = true;
        // Конец демо-периода.
        static readonly DateTime demoEnd = new DateTime(2026, 7, 1);

        // Десятичный разделитель текущей культуры, к нему приводятся дробные числа из таблицы.
        char separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
        // Таблица, с которой запущен робот, сохраняется рядом с программой.
        string tablefile = Path.Combine(Application.StartupPath, "table.option");

        /// <summary>
        /// Delegate types for handing UI updates to Control.Invoke from worker threads; Savelog
        /// passes itself through SavelogDelegate in this way.
        /// </summary>
        public delegate void ShowOrdersDelegate();
        public delegate void ShowPositionsDelegate();
        public delegate void ShowBalancesDelegate();
        public delegate void SavelogDelegate(string text, Color color);

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Дописывает текст в журнал заданным цветом; из другого потока вызов передается в поток формы.
        /// </summary>
        public void Savelog(string text, Color color)
        {
            if (InvokeRequired)
            {
                // Invoke is synchronous, so a worker thread waits here until the text has been
                // appended on the form's thread.
                Invoke(new SavelogDelegate(Savelog), text, color);
                return;
            }
            // Moving the caret to the end with an empty selection makes the colour below apply
            // only to the text appended next.
            richTextBox1.SelectionStart = richTextBox1.TextLength;
            richTextBox1.SelectionLength = 0;
            richTextBox1.SelectionColor = color;
            richTextBox1.AppendText(text);
            // Restoring the default colour stops the chosen colour from carrying over to text
            // added later.
            richTextBox1.SelectionColor = richTextBox1.ForeColor;
            richTextBox1.ScrollToCaret();
        }

        /// <summary>
        /// true, пока демо-период не закончился (время берется с сервера лицензий).
        /// </summary>
        bool CheckDemo()
        {
            return Security.GetTrueTime() < demoEnd;
        }

        private async void Form1_Load(object sender, EventArgs e)
        {
            Binance.Init(ConfigurationManager.AppSettings["ApiKey"], ConfigurationManager.AppSettings["ApiSecret"]);
            Savelog("Загружаем список контрактов с биржи...\n", Color.Green);
            if (await Binance.GetSymbolFuturesFull())
            {
                symbolsAll = Binance.Futures;
                // Column 0 is ColumnPair, so the pair drop-down offers only the contracts loaded
                // here; if loading fails, the column keeps whatever items it had.
                DataGridViewComboBoxColumn cbx = dataGridView1.Columns[0] as DataGridViewComboBoxColumn;
                cbx.Items.Clear();
                foreach (string s in symbolsAll) cbx.Items.Add(s);
                Savelog("Загружено контрактов: " + symbolsAll.Count.ToString() + "\n", Color.Green);
            }
            else Savelog("Ошибка получения списка контрактов с биржи\n" + Binance.ErrorString + "\n", Color.Red);

            Binance.Wallet wallet = await Binance.GetAddress();
            string message;
            // A null wallet or a null address is sent as an empty string; a failed check leaves
            // the form in demo mode and logs the reason.
            if (!Security.isAuthorized(ConfigurationManager.AppSettings["LicenceNumber"], "MultiStrategy", wallet?.Address ?? "", out message))
            {
                isDemo = true;
                Savelog("Лицензия не подтверждена: " + message + "\n", Color.Red);
            }
            else isDemo = false;
        }
    }
}
