/*
 * Checks the integer results of the AlgorithmExtensions margin and median helpers against fixed
 * inputs, including band edges and zero or negative input. Each test only calls a helper and
 * compares what it returns, so a change in rounding or band limits fails on a specific number
 * here.
 */
using System.Collections.Generic;
using Lanvilor.Math;
using Xunit;

namespace dNav.Tests
{
    public class LanvilorMathTests
    {
        /// <summary>
        /// A lowered dose of 21 means the margin for 24 is -3.
        /// </summary>
        [Fact]
        public void TitrationMarginsForADose()
        {
            // As the titration library uses it: lower a 24-unit dose, widen a 115 carb ratio.
            Assert.Equal(21, 24 + AlgorithmExtensions.MIN_neg1_w_neg10pct(24));
            Assert.Equal(6, AlgorithmExtensions.MAX_1_w_INT_MIN_05_to_10pct(115));
        }

        [Fact]
        public void MedianOfOddEvenAndEmptyLists()
        {
            var readings = new List<int> { 180, 90, 120 };
            Assert.Equal(120, AlgorithmExtensions.Median(readings));
            // The input list keeps its order, so Median must not sort the caller's list in place.
            Assert.Equal(180, readings[0]);
            // With two values, the halfway points 1.5 and -1.5 are expected as 2 and -2.
            Assert.Equal(2, AlgorithmExtensions.Median(new List<int> { 2, 1 }));
            Assert.Equal(-2, AlgorithmExtensions.Median(new List<int> { -1, -2 }));
            Assert.Equal(0, AlgorithmExtensions.Median(new List<int>()));
        }

        [Fact]
        public void BandEdgesAndTheFormulaAbove1000()
        {
            // 20 and 21 sit on either side of the step from a margin of 1 to 2, and 1000 to 1001
            // shows the margin still growing by one.
            Assert.Equal(1, AlgorithmExtensions.MAX_1_w_INT_MIN_05_to_10pct(20));
            Assert.Equal(2, AlgorithmExtensions.MAX_1_w_INT_MIN_05_to_10pct(21));
            Assert.Equal(50, AlgorithmExtensions.MAX_1_w_INT_MIN_05_to_10pct(1000));
            Assert.Equal(51, AlgorithmExtensions.MAX_1_w_INT_MIN_05_to_10pct(1001));
            Assert.Equal(-1, AlgorithmExtensions.MIN_neg1_w_neg10pct(10));
            Assert.Equal(-2, AlgorithmExtensions.MIN_neg1_w_neg10pct(11));
            Assert.Equal(-100, AlgorithmExtensions.MIN_neg1_w_neg10pct(1000));
            Assert.Equal(-101, AlgorithmExtensions.MIN_neg1_w_neg10pct(1001));
            // 15 percent of 30 is 4.5, expected as 4, and 15 percent of 40 is exactly 6.
            Assert.Equal(4, AlgorithmExtensions.MAX_1_w_MIN_15pct_n_6(30));
            Assert.Equal(6, AlgorithmExtensions.MAX_1_w_MIN_15pct_n_6(40));
        }

        [Fact]
        public void ZeroAndNegativeInputGiveTheSmallestMargin()
        {
            Assert.Equal(1, AlgorithmExtensions.MAX_1_w_INT_MIN_05_to_10pct(-500));
            Assert.Equal(-1, AlgorithmExtensions.MIN_neg1_w_neg10pct(0));
            Assert.Equal(-1, AlgorithmExtensions.MIN_neg1_w_neg10pct(-50));
            // 10 to 20 percent of 3 is below 1, so the result is raised to 1.
            Assert.Equal(1, AlgorithmExtensions.CalculateItViaMath(3, .10m, .20m));
            Assert.Equal(1, AlgorithmExtensions.MAX_1_w_MIN_20pct_n_8(-5));
        }
    }
}
