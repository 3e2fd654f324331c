namespace MultiStrategy
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.ColumnPair = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.ColumnExitOnly = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.ColumnBuy = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.ColumnSell = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.ColumnTimeFrame = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.ColumnPeriod = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnEntryType = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.ColumnEntry1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnEntry2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnEntry3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnExitPeriod = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnExitType = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.ColumnExit1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnExit2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnExit3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnStopLoss = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnTakeProfit = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnTrailing = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnAddType = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.ColumnAddCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnAddStep = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnAddMulti = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnMartin = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnVolume = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnLeverage = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.listBox2 = new System.Windows.Forms.ListBox();
            this.listBox3 = new System.Windows.Forms.ListBox();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.button5 = new System.Windows.Forms.Button();
            this.button6 = new System.Windows.Forms.Button();
            this.button7 = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.dataGridView1);
            this.groupBox2.Location = new System.Drawing.Point(12, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(1360, 330);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Настройки стратегий по парам";
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnPair,
            this.ColumnExitOnly,
            this.ColumnBuy,
            this.ColumnSell,
            this.ColumnTimeFrame,
            this.ColumnPeriod,
            this.ColumnEntryType,
            this.ColumnEntry1,
            this.ColumnEntry2,
            this.ColumnEntry3,
            this.ColumnExitPeriod,
            this.ColumnExitType,
            this.ColumnExit1,
            this.ColumnExit2,
            this.ColumnExit3,
            this.ColumnStopLoss,
            this.ColumnTakeProfit,
            this.ColumnTrailing,
            this.ColumnAddType,
            this.ColumnAddCount,
            this.ColumnAddStep,
            this.ColumnAddMulti,
            this.ColumnMartin,
            this.ColumnVolume,
            this.ColumnLeverage});
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.DefaultValuesNeeded += new System.Windows.Forms.DataGridViewRowEventHandler(this.dataGridView1_DefaultValuesNeeded);
            this.dataGridView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridView1_KeyDown);
            // 
            // ColumnPair
            // 
            this.ColumnPair.HeaderText = "Пара";
            this.ColumnPair.Name = "ColumnPair";
            this.ColumnPair.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.ColumnPair.Width = 110;
            // 
            // ColumnExitOnly
            // 
            this.ColumnExitOnly.HeaderText = "Только выход";
            this.ColumnExitOnly.Name = "ColumnExitOnly";
            this.ColumnExitOnly.Items.AddRange(new object[] { "True", "False" });
            this.ColumnExitOnly.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.ColumnExitOnly.Width = 90;
            // 
            // ColumnBuy
            // 
            this.ColumnBuy.HeaderText = "Покупка";
            this.ColumnBuy.Name = "ColumnBuy";
            this.ColumnBuy.Items.AddRange(new object[] { "True", "False" });
            this.ColumnBuy.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.ColumnBuy.Width = 90;
            // 
            // ColumnSell
            // 
            this.ColumnSell.HeaderText = "Продажа";
            this.ColumnSell.Name = "ColumnSell";
            this.ColumnSell.Items.AddRange(new object[] { "True", "False" });
            this.ColumnSell.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.ColumnSell.Width = 90;
            // 
            // ColumnTimeFrame
            // 
            this.ColumnTimeFrame.HeaderText = "Таймфрейм";
            this.ColumnTimeFrame.Name = "ColumnTimeFrame";
            this.ColumnTimeFrame.Items.AddRange(new object[] { "1m", "3m", "5m", "15m", "30m", "1h", "2h", "4h", "6h", "8h", "12h", "1d", "3d", "1w" });
            this.ColumnTimeFrame.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.ColumnTimeFrame.Width = 90;
            // 
            // ColumnPeriod
            // 
            this.ColumnPeriod.HeaderText = "Период";
            this.ColumnPeriod.Name = "ColumnPeriod";
            this.ColumnPeriod.Width = 90;
            // 
            // ColumnEntryType
            // 
            this.ColumnEntryType.HeaderText = "Тип входа";
            this.ColumnEntryType.Name = "ColumnEntryType";
            this.ColumnEntryType.Items.AddRange(new object[] { "PriceChannel_Up", "PriceChannel_Down", "SMA Cross", "RSI", "BollingerBands_Up", "BollingerBands_Down", "MACD" });
            this.ColumnEntryType.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.ColumnEntryType.Width = 90;
            // 
            // ColumnEntry1
            // 
            this.ColumnEntry1.HeaderText = "Параметр входа 1";
            this.ColumnEntry1.Name = "ColumnEntry1";
            this.ColumnEntry1.Width = 90;
            // 
            // ColumnEntry2
            // 
            this.ColumnEntry2.HeaderText = "Параметр входа 2";
            this.ColumnEntry2.Name = "ColumnEntry2";
            this.ColumnEntry2.Width = 90;
            // 
            // ColumnEntry3
            // 
            this.ColumnEntry3.HeaderText = "Параметр входа 3";
            this.ColumnEntry3.Name = "ColumnEntry3";
            this.ColumnEntry3.Width = 90;
            // 
            // ColumnExitPeriod
            // 
            this.ColumnExitPeriod.HeaderText = "Период выхода";
            this.ColumnExitPeriod.Name = "ColumnExitPeriod";
            this.ColumnExitPeriod.Width = 90;
            // 
            // ColumnExitType
            // 
            this.ColumnExitType.HeaderText = "Тип выхода";
            this.ColumnExitType.Name = "ColumnExitType";
            this.ColumnExitType.Items.AddRange(new object[] { "No", "PriceChannel_Up", "PriceChannel_Down", "SMA Cross", "RSI", "BollingerBands_Up", "BollingerBands_Down", "MACD" });
            this.ColumnExitType.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.ColumnExitType.Width = 90;
            // 
            // ColumnExit1
            // 
            this.ColumnExit1.HeaderText = "Параметр выхода 1";
            this.ColumnExit1.Name = "ColumnExit1";
            this.ColumnExit1.Width = 90;
            // 
            // ColumnExit2
            // 
            this.ColumnExit2.HeaderText = "Параметр выхода 2";
            this.ColumnExit2.Name = "ColumnExit2";
            this.ColumnExit2.Width = 90;
            // 
            // ColumnExit3
            // 
            this.ColumnExit3.HeaderText = "Параметр выхода 3";
            this.ColumnExit3.Name = "ColumnExit3";
            this.ColumnExit3.Width = 90;
            // 
            // ColumnStopLoss
            // 
            this.ColumnStopLoss.HeaderText = "Стоп-лосс %";
            this.ColumnStopLoss.Name = "ColumnStopLoss";
            this.ColumnStopLoss.Width = 90;
            // 
            // ColumnTakeProfit
            // 
            this.ColumnTakeProfit.HeaderText = "Тейк-профит %";
            this.ColumnTakeProfit.Name = "ColumnTakeProfit";
            this.ColumnTakeProfit.Width = 90;
            // 
            // ColumnTrailing
            // 
            this.ColumnTrailing.HeaderText = "Трейлинг %";
            this.ColumnTrailing.Name = "ColumnTrailing";
            this.ColumnTrailing.Width = 90;
            // 
            // ColumnAddType
            // 
            this.ColumnAddType.HeaderText = "Тип доп ордеров";
            this.ColumnAddType.Name = "ColumnAddType";
            this.ColumnAddType.Items.AddRange(new object[] { "NoOrders", "Averaging_Price", "Averaging_Indicator", "Pyramiding", "IndicatorValue" });
            this.ColumnAddType.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.ColumnAddType.Width = 90;
            // 
            // ColumnAddCount
            // 
            this.ColumnAddCount.HeaderText = "Кол-во доп ордеров";
            this.ColumnAddCount.Name = "ColumnAddCount";
            this.ColumnAddCount.Width = 90;
            // 
            // ColumnAddStep
            // 
            this.ColumnAddStep.HeaderText = "Шаг доп ордеров";
            this.ColumnAddStep.Name = "ColumnAddStep";
            this.ColumnAddStep.Width = 90;
            // 
            // ColumnAddMulti
            // 
            this.ColumnAddMulti.HeaderText = "Множитель шага";
            this.ColumnAddMulti.Name = "ColumnAddMulti";
            this.ColumnAddMulti.Width = 90;
            // 
            // ColumnMartin
            // 
            this.ColumnMartin.HeaderText = "Коэф. мартингейла";
            this.ColumnMartin.Name = "ColumnMartin";
            this.ColumnMartin.Width = 90;
            // 
            // ColumnVolume
            // 
            this.ColumnVolume.HeaderText = "Объем";
            this.ColumnVolume.Name = "ColumnVolume";
            this.ColumnVolume.Width = 90;
            // 
            // ColumnLeverage
            // 
            this.ColumnLeverage.HeaderText = "Плечо";
            this.ColumnLeverage.Name = "ColumnLeverage";
            this.ColumnLeverage.Width = 90;
            // 
            // listBox1
            // 
            this.listBox1.Location = new System.Drawing.Point(12, 392);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(340, 300);
            this.listBox1.TabIndex = 1;
            // 
            // listBox2
            // 
            this.listBox2.Location = new System.Drawing.Point(358, 392);
            this.listBox2.Name = "listBox2";
            this.listBox2.Size = new System.Drawing.Size(260, 300);
            this.listBox2.TabIndex = 2;
            // 
            // listBox3
            // 
            this.listBox3.Location = new System.Drawing.Point(624, 392);
            this.listBox3.Name = "listBox3";
            this.listBox3.Size = new System.Drawing.Size(240, 300);
            this.listBox3.TabIndex = 3;
            // 
            // richTextBox1
            // 
            this.richTextBox1.Location = new System.Drawing.Point(870, 392);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(502, 300);
            this.richTextBox1.TabIndex = 4;
            this.richTextBox1.Text = "";
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(12, 350);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(120, 32);
            this.button2.TabIndex = 5;
            this.button2.Text = "Старт";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button3
            // 
            this.button3.Enabled = false;
            this.button3.Location = new System.Drawing.Point(138, 350);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(120, 32);
            this.button3.TabIndex = 6;
            this.button3.Text = "Стоп";
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(264, 350);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(160, 32);
            this.button4.TabIndex = 7;
            this.button4.Text = "Снять все ордера";
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // button5
            // 
            this.button5.Location = new System.Drawing.Point(430, 350);
            this.button5.Name = "button5";
            this.button5.Size = new System.Drawing.Size(180, 32);
            this.button5.TabIndex = 8;
            this.button5.Text = "Закрыть все позиции";
            this.button5.Click += new System.EventHandler(this.button5_Click);
            // 
            // button6
            // 
            this.button6.Location = new System.Drawing.Point(616, 350);
            this.button6.Name = "button6";
            this.button6.Size = new System.Drawing.Size(170, 32);
            this.button6.TabIndex = 9;
            this.button6.Text = "Сохранить настройки";
            this.button6.Click += new System.EventHandler(this.button6_Click);
            // 
            // button7
            // 
            this.button7.Location = new System.Drawing.Point(792, 350);
            this.button7.Name = "button7";
            this.button7.Size = new System.Drawing.Size(170, 32);
            this.button7.TabIndex = 10;
            this.button7.Text = "Загрузить настройки";
            this.button7.Click += new System.EventHandler(this.button7_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 30000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "option";
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(1160, 360);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabIndex = 11;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Регистрация на бирже";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1384, 704);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.listBox2);
            this.Controls.Add(this.listBox3);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.button5);
            this.Controls.Add(this.button6);
            this.Controls.Add(this.button7);
            this.Controls.Add(this.linkLabel1);
            this.Name = "Form1";
            this.Text = "MultiStrategy - торговый робот для фьючерсов Binance";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.groupBox2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.DataGridViewComboBoxColumn ColumnPair;
        private System.Windows.Forms.DataGridViewComboBoxColumn ColumnExitOnly;
        private System.Windows.Forms.DataGridViewComboBoxColumn ColumnBuy;
        private System.Windows.Forms.DataGridViewComboBoxColumn ColumnSell;
        private System.Windows.Forms.DataGridViewComboBoxColumn ColumnTimeFrame;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnPeriod;
        private System.Windows.Forms.DataGridViewComboBoxColumn ColumnEntryType;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnEntry1;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnEntry2;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnEntry3;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnExitPeriod;
        private System.Windows.Forms.DataGridViewComboBoxColumn ColumnExitType;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnExit1;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnExit2;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnExit3;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnStopLoss;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnTakeProfit;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnTrailing;
        private System.Windows.Forms.DataGridViewComboBoxColumn ColumnAddType;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnAddCount;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnAddStep;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnAddMulti;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMartin;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnVolume;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnLeverage;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.ListBox listBox2;
        private System.Windows.Forms.ListBox listBox3;
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.Button button5;
        private System.Windows.Forms.Button button6;
        private System.Windows.Forms.Button button7;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.LinkLabel linkLabel1;
    }
}
