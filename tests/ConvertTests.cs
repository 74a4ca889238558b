/*
 * Checks the natural comparer and the Convert helpers: culture-independent parsing and formatting,
 * length units, hex colours, counts with unit letters, and splitting.
 */
using System.Drawing;
using System.Globalization;
using Xunit;
using DRAVEVIO.Robotics.Paint.Compare;
using DRAVEVIO.Robotics.Paint.Convert;

namespace DRAVEVIO.Robotics.Paint.Tests
{
    public class ConvertTests
    {
        [Fact]
        public void ComparerOrdersNaturally()
        {
            Assert.True(Comparer.Compare("item9", "item10") < 0);
            Assert.True(Comparer.Compare("a1", "a1b") < 0);
            // Digit runs longer than Int32 can hold still compare by value.
            Assert.True(Comparer.Compare("log99999999999", "log100000000000") < 0);
            // "b" against "a" decides the order before any digits are reached.
            Assert.True(Comparer.Compare("b", "a2") > 0);
            Assert.Equal(0, Comparer.Compare("x12y", "x12y"));
        }

        [Fact]
        public void NumbersUseAPointWhateverTheCulture()
        {
            CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // German formatting uses a comma as the decimal separator, so passing here shows that
            // parsing and formatting ignore the current culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(1.5, Convert.Convert.ToDouble("1.5"));
                // An empty string parses as zero instead of throwing.
                Assert.Equal(0.0, Convert.Convert.ToDouble(""));
                Assert.Equal("1.5", Convert.Convert.ToString(1.5));
                Assert.Equal("1.50", Convert.Convert.ToString(1.5, "F2"));
                Assert.Equal("2.5", Convert.Convert.ToString(2.50, 2));
                // 2.456 is rounded to two places, giving 2.46, then formatted with F3 as 2.460;
                // without a format, the trailing zero of 2.50 is dropped.
                Assert.Equal("2.460", Convert.Convert.ToString(2.456, 2, "F3"));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LengthsPickTheirUnit()
        {
            // The unit follows the magnitude: 1500 mm is shown in metres, 0.25 m in millimetres
            // and 2000 m in kilometres, with fewer decimals for larger numbers within one unit.
            Assert.Equal("1.500 m", Convert.Convert.ToString(1500.0, Unit.mm));
            Assert.Equal("250.0 mm", Convert.Convert.ToString(0.25, Unit.m));
            Assert.Equal("12.50 m", Convert.Convert.ToString(12.5, Unit.m));
            Assert.Equal("150.0 m", Convert.Convert.ToString(150.0, Unit.m));
            Assert.Equal("2.00 km", Convert.Convert.ToString(2000.0, Unit.m));
            Assert.Equal("100 km", Convert.Convert.ToString(100000.0, Unit.m));
            Assert.Equal("250 km", Convert.Convert.ToString(250000000.0, Unit.mm));
        }

        [Fact]
        public void ColourFromHex()
        {
            Color colour = Convert.Convert.ToColor("#ff8000");
            Assert.Equal(255, colour.R);
            Assert.Equal(128, colour.G);
            Assert.Equal(0, colour.B);
            // Assert.Throws matches the exact type, so the failure must be a plain
            // System.Exception.
            Assert.Throws<System.Exception>(() => Convert.Convert.ToColor("orange"));
        }

        [Fact]
        public void CountsAsUnits()
        {
            Assert.Equal("1000", Convert.Convert.ToUnitString(1000));
            // 1000 stays plain while 1001 gets a unit, and 2999999 shows as 2 M, so the value is
            // truncated, not rounded.
            Assert.Equal("1 k", Convert.Convert.ToUnitString(1001));
            Assert.Equal("2 M", Convert.Convert.ToUnitString(2999999));
            Assert.Equal("3 G", Convert.Convert.ToUnitString(3000000001));
        }

        [Fact]
        public void SplitKeepsEmptyFields()
        {
            Assert.Equal(new[] { "a", "", "b" }, Convert.String.Split("a,,b", ','));
        }
    }
}
