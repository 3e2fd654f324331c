/*
 * Computes technical indicators over a list of candles, each a double array. As the code uses
 * them, index 2 is the high, index 3 the low and index 4 the close. Every method returns false and
 * sets the shared static ErrorString when there are too few candles, so ErrorString is meaningful
 * only after a false result. The exponential averages run from the end of the list toward index 0,
 * treating index 0 as the newest candle, and MACD chains EMA and EMASingle. Results come back as
 * out values or as arrays sized to the candle count, with unfilled entries left at 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MultiStrategy
{
    public class TA
    {
        /// <summary>
        /// Holds the message from the most recent failure. Only PriceChannel clears it at the
        /// start, so after a true result from another method it may still hold an older message.
        /// </summary>
        public static string ErrorString = "";
        
        /// <summary>
        /// ценновой канал
        /// </summary>
        public static bool PriceChannel(List<double[]> candles, int period, out double ChannelUp, out double ChannelDown)
        {
            ErrorString = "";
            ChannelUp = 0;
            ChannelDown = 0;


            // Needs at least period+1 candles, because the channel reads indices 1 through period
            // and skips index 0. With period 3 it looks at candles 1, 2 and 3.
            if (candles.Count <= period)
            {
                ErrorString = "Количество свечей меньше чем период - нет возмжности построить скользящую среднюю\n";
                return false;

            }

            double minimum;
            double maximum;
            

            // Seeding from candle 1 keeps both extremes inside the data, and the loop then
            // re-reading index 1 changes nothing.
            minimum = candles[1][3];
            maximum = candles[1][2];


                for (int i = 1; i <= period; i++)
                {
                    if (candles[i][3] < minimum) minimum = candles[i][3];
                    if (candles[i][2] > maximum) maximum = candles[i][2];

                }

            ChannelUp = maximum;
            ChannelDown = minimum;
            return true;
            
        }

        /// <summary>
        /// Computes a Wilder-style RSI over the closes. The result is ordered oldest first, the
        /// reverse of candles: RSI[i] belongs to candles[Count-1-i], so the newest value is
        /// RSI[Count-1]. Entries before index period stay 0.
        /// </summary>
        public static bool RSI(List<double[]> candles, int period, out double[] RSI)
        {
            double[] Last = new double[candles.Count];
            RSI = new double[candles.Count];

            for (int i = 0; i < candles.Count; i++)
            {
                // Reverses the closes into oldest-first order, because the smoothing below walks
                // forward in time.
                Last[candles.Count - i - 1] = candles[i][4];
            }


            double[] _averageGain;
            double[] _averageLoss;

            // The length check comes after the arrays are allocated, so on failure RSI is a
            // zero-filled array with one entry per candle rather than null.
            if (candles.Count <= period)
            {
                ErrorString = "Количество свечей меньше чем период - нет возмжности построить скользящую среднюю\n";
                return false;
            }


            
            _averageGain = new double[Last.Length];
            _averageLoss = new double[Last.Length];

            RSI[0] = 0;
            _averageGain[0] = 0;
            _averageLoss[0] = 0;

            double posSumm = 0;        // Сумма приростов за период
            double negSumm = 0;        // Сумма падений за период
            double difference = 0;     // Разность цен и переменная для хранения разницы цен

           

            // Seed window: sums the first period price differences. Index 0 has no predecessor, so
            // the differences start at index 1.
            for (int i = 1; i <= period; ++i)
            {
                RSI[i] = 0;
                _averageGain[i] = 0;
                _averageLoss[i] = 0;
                difference = Last[i] - Last[i - 1];        // Разность текущей цены и цены, которая была до нее
                posSumm += (difference > 0 ? difference : 0);  // Определяем положительную часть
                negSumm += (difference < 0 ? -difference : 0);  // Определяем отрицательную часть
            }

            _averageGain[period] = posSumm / period;
            _averageLoss[period] = negSumm / period;

            // RS is the average gain divided by the average loss. For example, a gain of 2 and a
            // loss of 1 give RS 2 and RSI 100 - 100/3 ≈ 66.67. No losses gives 100, and a flat
            // window gives 50 instead of dividing by zero.
            if (_averageLoss[period] != 0) RSI[period] = 100 - (100.0 / (1 + _averageGain[period] / _averageLoss[period]));
            else {
                if (_averageGain[period] != 0) RSI[period] = 100.0;
                else RSI[period] = 50;
            }


            for (int i = period + 1; i < Last.Length; ++i)
            {
                difference = Last[i] - Last[i - 1];
                // Wilder smoothing keeps the previous average at weight (period-1)/period. With
                // period 14, a prior gain of 1.4 and a new gain of 2.8 give (1.4*13 + 2.8)/14 =
                // 1.5.
                _averageGain[i] = (_averageGain[i - 1] * (period - 1) + (difference > 0 ? difference : 0)) / period;
                _averageLoss[i] = (_averageLoss[i - 1] * (period - 1) + (difference < 0 ? -difference : 0)) / period;

                if (_averageLoss[i] != 0) RSI[i] = 100 - (100.0 / (1 + _averageGain[i] / _averageLoss[i]));
                else {
                    if (_averageGain[i] != 0) RSI[i] = 100.0;
                    else RSI[i] = 50;
                }

            }

            return true;
        }

        /// <summary>
        /// Расчитывает простую скользящую среднню
        /// </summary>
        public static bool SMA(List<double[]> candles, int period, out double[] moving)
        {
            moving = new double[candles.Count];

            // Needs more than period+5 candles so that all five windows stay in range; the last
            // window ends at index 4+period-1.
            if (candles.Count <= period + 5)
            {
                ErrorString = "Количество свечей меньше чем период - нет возмжности построить скользящую среднюю\n";
                return false;
            }

            // упрощено
            int length = 5;
            // Fills only moving[0] through moving[4], and every later entry stays 0. Each entry is
            // the mean of the closes from candles[i] to candles[i+period-1], so period 3 gives
            // moving[0] = (c0+c1+c2)/3.
            for (int i = 0; i < length; i++)
            {
                for (int j = i; j < i + period; j++)
                {
                    moving[i] = moving[i] + candles[j][4] / period;
                }
            }

            return true;
        }


        /// <summary>
        /// Builds bands from candles 1 through period, excluding index 0, using the population
        /// standard deviation (dividing by period). With closes 1, 2, 3 and StdDev 2: mid is 2, the
        /// variance is 2/3, the deviation is about 0.816, low is about 0.367 and high is about
        /// 3.633.
        /// </summary>
        public static bool BollingerBands(List<double[]> candles, int period, double StdDev, out double mid, out double low, out double high)
        {
            mid = 0;
            low = 0;
            high = 0;


            if (candles.Count <= period)
            {
                ErrorString = "Количество свечей меньше чем период \n";
                return false;
            }

            mid = 0;
            for (int i = 1; i <= period; i++)
                mid = mid + candles[i][4];
            mid = mid / period;

            double sum = 0;
            for (int i = 1; i <= period; i++)
                sum += Math.Pow(mid - candles[i][4], 2);

            sum = Math.Sqrt(sum / period);

            low = mid - StdDev*sum;
            high = mid + StdDev*sum;



            return true;
        }

        /// <summary>
        /// Averages the high-minus-low range over period consecutive candles starting at each index
        /// i, so atr[i] covers candles[i] to candles[i+period-1]. Gaps between neighbouring closes
        /// are not included.
        /// </summary>
        public static bool ATR(List<double[]> candles, int period, out double[] atr)
        {
            atr = new double[candles.Count];

            // Unlike the other checks, this one allows Count to equal period, which fills only
            // atr[0].
            if (candles.Count < period)
            {
                ErrorString = "Количество свечей меньше чем период \n";
                return false;
            }

            // Starts at Count-period, the last index whose window fits, and higher entries stay 0.
            // With 10 candles and period 4, atr[0] through atr[6] are filled.
            for (int i = candles.Count - period; i >= 0; i--)
            {
                double sum = 0;

                for (int j = i; j < i + period; j++)
                {
                    sum = sum + (candles[j][2] - candles[j][3]);
                }

                atr[i] = sum / period;
            }

            return true;
        }

        /// <summary>
        /// Exponential average of the closes, computed from the end of the list toward index 0. The
        /// factor is 2/(period+1); period 9 gives 0.2, so moving[i] = 0.2*close[i] +
        /// 0.8*moving[i+1].
        /// </summary>
        public static bool EMA(List<double[]> candles, int period, out double[] moving)
        {
            moving = new double[candles.Count];
            // Requires more than 2*period candles, which leaves at least 2*period smoothing steps
            // after the zero seed.
            if (candles.Count <= period*2)
            {
                ErrorString = "Количество свечей меньше чем период - нет возмжности построить скользящую среднюю\n";
                return false;
            }
            double a;

            a = 2/(double)(period + 1);

            // The recursion is seeded with 0 rather than the last close, so the earliest values
            // are pulled toward 0 and moving[Count-1] itself stays 0.
            moving[candles.Count - 1] = 0;
            for (int i = candles.Count-2; i >= 0; i--)
                moving[i] = candles[i][4]*a + moving[i + 1]*(1 - a);

            return true;
        }

        /// <summary>
        /// Same recursion as EMA, but over a plain array, for series that are not candles, such as
        /// the MACD line.
        /// </summary>
        public static bool EMASingle(double[] candles, int period, out double[] moving)
        {
            moving = new double[candles.Length];
            if (candles.Length <= period * 2)
            {
                ErrorString = "Количество свечей меньше чем период - нет возмжности построить скользящую среднюю\n";
                return false;
            }
            double a;

            a = 2 / (double)(period + 1);

            moving[candles.Length - 1] = 0;
            for (int i = candles.Length - 2; i >= 0; i--)
                moving[i] = candles[i] * a + moving[i + 1] * (1 - a);

            return true;
        }

        /// <summary>
        /// Returns the MACD histogram: the MACD line (fast EMA minus slow EMA) minus its signal
        /// EMA, per index, in the same order as candles.
        /// </summary>
        public static bool MACD(List<double[]> candles, int periodFast, int periodSlow, int periodSignal, out double[] moving)
        {
            moving = new double[candles.Count];
            // Each of the three periods has to pass the same 2*period length rule that EMA and
            // EMASingle enforce.
            if (candles.Count <= periodFast * 2)
            {
                ErrorString = "Количество свечей меньше чем период - нет возмжности построить скользящую среднюю (Fast)\n";
                return false;
            }

            if (candles.Count <= periodSlow * 2)
            {
                ErrorString = "Количество свечей меньше чем период - нет возмжности построить скользящую среднюю (Slow)\n";
                return false;
            }

            if (candles.Count <= periodSignal * 2)
            {
                ErrorString = "Количество свечей меньше чем период - нет возмжности построить скользящую среднюю (Signal)\n";
                return false;
            }


            double[] movingSlow;
            double[] movingFast;

            bool retFast = EMA(candles, periodFast, out movingFast);

            if (!retFast)
            {
                ErrorString = "Ошибка МАСД (fast):\n" + ErrorString;
                return false;
            }

            bool retSlow = EMA(candles, periodSlow, out movingSlow);

            if (!retSlow)
            {
                ErrorString = "Ошибка МАСД (slow):\n" + ErrorString;
                return false;
            }

            double[] _ValueMACD = new double[candles.Count];

            for (int i = 0; i < candles.Count; i++)
                _ValueMACD[i] = movingFast[i] - movingSlow[i];

            // Computes the signal line over the MACD line. This replaces the out array, which the
            // loop below then turns into the histogram in place.
            bool retMacd = EMASingle(_ValueMACD, periodSignal, out moving);

            if (!retMacd)
            {
                ErrorString = "Ошибка МАСД (macd):\n" + ErrorString;
                return false;
            }

            for (int i = 0; i < candles.Count; i++) 
                moving[i] = _ValueMACD[i] - moving[i];

            return true;
        }

        /// <summary>
        /// Like SMA, but fills up to ten entries, each the mean of period closes starting at index
        /// i.
        /// </summary>
        public static bool SMAFull(List<double[]> candles, int period, out double[] moving)
        {
            moving = new double[candles.Count];

            if (candles.Count <= period*2)
            {
                ErrorString = "Количество свечей меньше чем период - нет возмжности построить скользящую среднюю\n";
                return false;
            }

            // Caps the number of entries at ten and at Count-period+1, the number of full windows.
            // For example, 7 candles with period 3 give min(10, 5) = 5 entries, and the 2*period
            // check keeps every window in range.
            int length = Math.Min(10, candles.Count - period + 1);
            for (int i = 0; i < length; i++)
            {
                for (int j = i; j < i + period; j++)
                {
                    moving[i] = moving[i] + candles[j][4] / period;
                }
            }
            return true;
        }
    }

}
