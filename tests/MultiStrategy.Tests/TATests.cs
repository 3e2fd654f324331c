/*
 * Checks the indicator helpers on candles whose high and low sit one above and below the close.
 * Each check pins which bars an indicator reads, how it averages them, and that too few candles
 * gives false rather than an exception.
 */
using System.Collections.Generic;
using Xunit;

namespace MultiStrategy.Tests
{
    public class TATests
    {
        // Candles newest first, as Trading passes them: {open time, open, high, low, close, volume}.
        static List<double[]> Candles(params double[] closes)
        {
            var list = new List<double[]>();
            for (int i = 0; i < closes.Length; i++)
                list.Add(new double[] { (closes.Length - i) * 60000, closes[i], closes[i] + 1, closes[i] - 1, closes[i], 10 });
            return list;
        }

        [Fact]
        public void PriceChannelTakesHighAndLowOfTheBarsBeforeTheNewest()
        {
            // With period 3 the newest bar (50) and the oldest (30) are left out. Bars 10, 12 and
            // 14 give highs 11, 13, 15 and lows 9, 11, 13, so the channel is 15 and 9. Five
            // candles cannot serve a period of 6.
            var c = Candles(50, 10, 12, 14, 30);
            Assert.True(TA.PriceChannel(c, 3, out double up, out double down));
            Assert.Equal(15, up);
            Assert.Equal(9, down);
            Assert.False(TA.PriceChannel(c, 6, out up, out down));
        }

        [Fact]
        public void SmaAveragesCloses()
        {
            var c = Candles(1, 2, 3, 4, 5, 6, 7, 8, 9, 10);
            // Index 0 averages the two newest closes, (1+2)/2 = 1.5.
            Assert.True(TA.SMA(c, 2, out double[] m));
            Assert.Equal(1.5, m[0], 9);
            Assert.Equal(4.5, m[3], 9);
            Assert.False(TA.SMA(c, 5, out m));
            // SMA refuses period 5 on ten candles, while SMAFull takes eleven and yields seven
            // means, from 3 at index 0 to 9 at index 6.
            Assert.True(TA.SMAFull(Candles(1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11), 5, out m));
            Assert.Equal(3, m[0], 9);
            Assert.Equal(9, m[6], 9);
        }

        [Fact]
        public void BollingerBandsAroundTheMean()
        {
            var c = Candles(100, 2, 4, 2, 4);
            // Closes 2, 4, 2, 4 have mean 3 and a population deviation of 1, so 2 deviations put
            // the bands at 1 and 5; a sample deviation would miss these.
            Assert.True(TA.BollingerBands(c, 4, 2, out double mid, out double low, out double high));
            Assert.Equal(3, mid, 9);
            Assert.Equal(1, low, 9);
            Assert.Equal(5, high, 9);
        }

        [Fact]
        public void RsiOfSteadyRiseIsHundredAndOfSteadyFallIsZero()
        {
            // Newest first, 6..1 rises over time, so every change is a gain.
            Assert.True(TA.RSI(Candles(6, 5, 4, 3, 2, 1), 3, out double[] up));
            Assert.Equal(100, up[up.Length - 1], 9);
            Assert.True(TA.RSI(Candles(1, 2, 3, 4, 5, 6), 3, out double[] down));
            Assert.Equal(0, down[down.Length - 1], 9);
        }

        [Fact]
        public void AtrOfIndexZeroAveragesTheNewestBars()
        {
            var c = Candles(10, 10, 10, 10);
            // Every close is 10, so the true range is high minus low: 4, 2, 2, 2. That gives
            // atr[0] = (4+2)/2 = 3 and atr[2] = 2.
            c[0][2] = 14; c[0][3] = 10; c[1][2] = 12; c[1][3] = 10;
            Assert.True(TA.ATR(c, 2, out double[] atr));
            Assert.Equal(3, atr[0], 9);
            Assert.Equal(2, atr[2], 9);
        }

        [Fact]
        public void ExactlyPeriodCandlesAreRefusedNotThrown()
        {
            var c = Candles(1, 2, 3);
            // Three candles at period 3 must return false, not index past the list.
            Assert.False(TA.RSI(c, 3, out double[] rsi));
            Assert.False(TA.BollingerBands(c, 3, 2, out double mid, out double low, out double high));
            Assert.False(TA.PriceChannel(c, 3, out double up, out double down));
        }

        [Fact]
        public void EmaAndMacdFollowTheTrend()
        {
            var rising = new List<double>();
            for (int i = 40; i > 0; i--) rising.Add(i);
            var c = Candles(rising.ToArray());
            // Closes 40 down to 1, newest first, rise over time, so the newest EMA is the larger
            // one.
            Assert.True(TA.EMA(c, 3, out double[] ema));
            Assert.True(ema[0] > ema[1]);
            Assert.True(TA.MACD(c, 3, 6, 3, out double[] macd));
            Assert.False(TA.MACD(Candles(1, 2, 3), 3, 6, 3, out macd));
        }
    }
}
