/*
 * Turns scores held as short into small whole-number margins and offsets, and finds the median of
 * an int list. Four methods look a non-negative value up in hard-coded threshold rows up to 1000
 * and send negative or larger values to CalculateItViaMath with the same two percentages; the rows
 * give the results that method computes, so a row and the call must change together.
 * MIN_neg1_w_neg10pct works the same way with its own inline formula for a negative offset of
 * about ten percent. Four more methods use short tables up to 40 that match CalculateItViaMath2,
 * which scales by one percentage and caps the product. Every method is static and keeps no state,
 * so calls may come in any order.
 */
using System; using System.Collections.Generic; using System.Linq;

namespace Lanvilor.Math {
    /// <summary>
    /// Holds no fields; each method works only from its arguments and returns a new value, so equal
    /// inputs always give equal results.
    /// </summary>
    public static class AlgorithmExtensions {
        /// <summary>
        /// Returns the middle value of the list, or the mean of the two middle values rounded to a
        /// whole number. An empty list returns 0, and a null list throws on the Count read. The
        /// list is copied to an array before sorting, so the caller's list keeps its order.
        /// </summary>
        public static int Median(List<int> glucoseValues) {
            // Even counts average the two centre elements: {4, 1, 3, 2} sorts to {1, 2, 3, 4},
            // popDenom is 4, indices 1 and 2 give 2 and 3, and 5 / 2 = 2.5 rounds away from zero
            // to 3 (the default to-even rounding would give 2). Negatives round outward too: {-3,
            // -2} gives -2.5, then -3. The sum is cast to decimal before dividing so integer
            // division does not drop the half. Odd counts take index popDenom / 2, so {9, 1, 5}
            // gives 5.
            decimal result = 0; if (glucoseValues.Count > 0) { var pulledPop = glucoseValues.ToArray(); Array.Sort(pulledPop); var popDenom = pulledPop.Length; if (popDenom % 2 == 0) { var val1 = pulledPop[(popDenom / 2) - 1]; var val2 = pulledPop[popDenom / 2]; result = System.Math.Round((decimal)(val1 + val2) / 2, MidpointRounding.AwayFromZero); } else { result = pulledPop[popDenom / 2]; } }
            // Both branches leave a whole number in result, so this cast drops no fraction.
            return (int)result;
        }

        #region ACR Small Distro
        /// <summary>
        /// Max +1 with Min (negative #) and 5 and Percent .05/.10
        /// e.g. 115 ACR = (68 * .05 to 68 * .10) => (68 * .05 = 3.4 => 3) & (68 * .10 = 6.4 => 7) => 3 to 7 margin
        /// </summary>
        /// <param name="val">ACR</param>
        /// <returns></returns>
        public static short MAX_1_w_INT_MIN_05_to_10pct(short val) {
            // Negative inputs skip the rows. CalculateItViaMath returns 1 for any negative val
            // when both percentages are non-negative, as they are here, so every negative score
            // maps to 1.
            if (val < 0) { return CalculateItViaMath(val, new decimal(.05), new decimal(.10)); }
            // For 0 to 1000 the rows give ceil(val * 0.05) with a floor of 1, one step per 20: 0
            // to 20 give 1 through the first two rows, 21 to 40 give 2, 41 to 60 give 3, and 981
            // to 1000 give 50. These are the values CalculateItViaMath(val, .05, .10) yields for
            // the same inputs, e.g. 30 gives ceil(1.5) = 2 in both.
            if (val < 10) { return 1; }
            if (val < 21) { return 1; }
            if (val < 41) { return 2; }
            if (val < 61) { return 3; }
            if (val < 81) { return 4; }
            if (val < 101) { return 5; }
            if (val < 121) { return 6; }
            if (val < 141) { return 7; }
            if (val < 161) { return 8; }
            if (val < 181) { return 9; }
            if (val < 201) { return 10; }
            if (val < 221) { return 11; }
            if (val < 241) { return 12; }
            if (val < 261) { return 13; }
            if (val < 281) { return 14; }
            if (val < 301) { return 15; }
            if (val < 321) { return 16; }
            if (val < 341) { return 17; }
            if (val < 361) { return 18; }
            if (val < 381) { return 19; }
            if (val < 401) { return 20; }
            if (val < 421) { return 21; }
            if (val < 441) { return 22; }
            if (val < 461) { return 23; }
            if (val < 481) { return 24; }
            if (val < 501) { return 25; }
            if (val < 521) { return 26; }
            if (val < 541) { return 27; }
            if (val < 561) { return 28; }
            if (val < 581) { return 29; }
            if (val < 601) { return 30; }
            if (val < 621) { return 31; }
            if (val < 641) { return 32; }
            if (val < 661) { return 33; }
            if (val < 681) { return 34; }
            if (val < 701) { return 35; }
            if (val < 721) { return 36; }
            if (val < 741) { return 37; }
            if (val < 761) { return 38; }
            if (val < 781) { return 39; }
            if (val < 801) { return 40; }
            if (val < 821) { return 41; }
            if (val < 841) { return 42; }
            if (val < 861) { return 43; }
            if (val < 881) { return 44; }
            if (val < 901) { return 45; }
            if (val < 921) { return 46; }
            if (val < 941) { return 47; }
            if (val < 961) { return 48; }
            if (val < 981) { return 49; }
            if (val < 1001) { return 50; }
            // Values from 1001 upward use the formula, which continues the same sequence: 1001
            // gives ceil(50.05) = 51, and floor(100.1) = 100 is not below it, so 51 is returned,
            // one above the last row's 50.
            return CalculateItViaMath(val, new decimal(.05), new decimal(.10));
        }
        #endregion ACR Small Distro

        #region GAD7 Small Distro
        /// <summary>
        /// Max +1 with Min (negative #) and 10 and Percent .10/.20
        /// e.g. GAD-7 score 5 = (4 * .10 to 4 * .20) => (4 * .10 = .4 => 3) & (4 * .20 = .8 => 1) => 3 to 1 margin
        /// </summary>
        /// <param name="val">GAD7</param>
        /// <returns></returns>
        public static short MAX_1_w_INT_MIN_10_to_20pct(short val) {
            // Negative inputs go to CalculateItViaMath, whose result for any negative val with
            // these non-negative percentages is 1.
            if (val < 0) { return CalculateItViaMath(val, new decimal(.10), new decimal(.20)); }
            // Rows from here to 1000 give ceil(val * 0.10) with a floor of 1, one step per 10: 0
            // to 10 give 1 through the first two rows, 11 to 20 give 2, and 991 to 1000 give 100.
            // For val of 10 or more the span from 10% to 20% is at least 1 wide, so
            // CalculateItViaMath returns that same ceiling; below 10 it returns 1.
            if (val < 5) { return 1; }
            if (val < 11) { return 1; }
            if (val < 21) { return 2; }
            if (val < 31) { return 3; }
            if (val < 41) { return 4; }
            if (val < 51) { return 5; }
            if (val < 61) { return 6; }
            if (val < 71) { return 7; }
            if (val < 81) { return 8; }
            if (val < 91) { return 9; }
            if (val < 101) { return 10; }
            if (val < 111) { return 11; }
            if (val < 121) { return 12; }
            if (val < 131) { return 13; }
            if (val < 141) { return 14; }
            if (val < 151) { return 15; }
            if (val < 161) { return 16; }
            if (val < 171) { return 17; }
            if (val < 181) { return 18; }
            if (val < 191) { return 19; }
            if (val < 201) { return 20; }
            if (val < 211) { return 21; }
            if (val < 221) { return 22; }
            if (val < 231) { return 23; }
            if (val < 241) { return 24; }
            if (val < 251) { return 25; }
            if (val < 261) { return 26; }
            if (val < 271) { return 27; }
            if (val < 281) { return 28; }
            if (val < 291) { return 29; }
            if (val < 301) { return 30; }
            if (val < 311) { return 31; }
            if (val < 321) { return 32; }
            if (val < 331) { return 33; }
            if (val < 341) { return 34; }
            if (val < 351) { return 35; }
            if (val < 361) { return 36; }
            if (val < 371) { return 37; }
            if (val < 381) { return 38; }
            if (val < 391) { return 39; }
            if (val < 401) { return 40; }
            if (val < 411) { return 41; }
            if (val < 421) { return 42; }
            if (val < 431) { return 43; }
            if (val < 441) { return 44; }
            if (val < 451) { return 45; }
            if (val < 461) { return 46; }
            if (val < 471) { return 47; }
            if (val < 481) { return 48; }
            if (val < 491) { return 49; }
            if (val < 501) { return 50; }
            if (val < 511) { return 51; }
            if (val < 521) { return 52; }
            if (val < 531) { return 53; }
            if (val < 541) { return 54; }
            if (val < 551) { return 55; }
            if (val < 561) { return 56; }
            if (val < 571) { return 57; }
            if (val < 581) { return 58; }
            if (val < 591) { return 59; }
            if (val < 601) { return 60; }
            if (val < 611) { return 61; }
            if (val < 621) { return 62; }
            if (val < 631) { return 63; }
            if (val < 641) { return 64; }
            if (val < 651) { return 65; }
            if (val < 661) { return 66; }
            if (val < 671) { return 67; }
            if (val < 681) { return 68; }
            if (val < 691) { return 69; }
            if (val < 701) { return 70; }
            if (val < 711) { return 71; }
            if (val < 721) { return 72; }
            if (val < 731) { return 73; }
            if (val < 741) { return 74; }
            if (val < 751) { return 75; }
            if (val < 761) { return 76; }
            if (val < 771) { return 77; }
            if (val < 781) { return 78; }
            if (val < 791) { return 79; }
            if (val < 801) { return 80; }
            if (val < 811) { return 81; }
            if (val < 821) { return 82; }
            if (val < 831) { return 83; }
            if (val < 841) { return 84; }
            if (val < 851) { return 85; }
            if (val < 861) { return 86; }
            if (val < 871) { return 87; }
            if (val < 881) { return 88; }
            if (val < 891) { return 89; }
            if (val < 901) { return 90; }
            if (val < 911) { return 91; }
            if (val < 921) { return 92; }
            if (val < 931) { return 93; }
            if (val < 941) { return 94; }
            if (val < 951) { return 95; }
            if (val < 961) { return 96; }
            if (val < 971) { return 97; }
            if (val < 981) { return 98; }
            if (val < 991) { return 99; }
            if (val < 1001) { return 100; }
            // Above 1000 the formula continues the sequence: 1001 gives ceil(100.1) = 101, which
            // is within floor(200.2) = 200, so 101.
            return CalculateItViaMath(val, new decimal(.10), new decimal(.20));
        }
        #endregion GAD7 Small Distro

        #region PHQ9 Small Distro
        /// <summary>
        /// Max +1 with Min (negative #) and 25 and Percent .15/.25
        /// e.g. PHQ-9 score 5 = (5 * .15 to 5 * .25) => (5 * .15 = .75 => 3) & (5 * .25 = 1.25 => 1) => 3 to 1 margin
        /// </summary>
        /// <param name="val">PHQ9</param>
        /// <returns></returns>
        public static short MAX_1_w_INT_MIN_15_to_25pct(short val) {
            // Negative inputs return 1 through CalculateItViaMath, since these percentages are
            // non-negative.
            if (val < 0) { return CalculateItViaMath(val, new decimal(.15), new decimal(.25)); }
            // Values 0 to 7 give 1 across these three rows. From 8 upward the rows follow ceil(val
            // * 0.15): the result steps to k + 1 at the first val above 20k/3, so 13 gives 2, 14
            // gives 3, 20 gives 3, 21 gives 4, 27 gives 5, and 994 to 1000 give 150. Step widths
            // are 6 or 7 because 20/3 is not whole.
            if (val < 4) { return 1; }
            if (val < 7) { return 1; }
            // 7 still maps to 1, as CalculateItViaMath gives for 7: ceil(1.05) = 2 exceeds
            // floor(1.75) = 1, so no whole number lies between 15% and 25% and its fallback 1
            // applies. 8 is the first value whose span holds one (1.2 to 2.0, giving 2).
            if (val < 8) { return 1; }
            if (val < 14) { return 2; }
            if (val < 21) { return 3; }
            if (val < 27) { return 4; }
            if (val < 34) { return 5; }
            if (val < 41) { return 6; }
            if (val < 47) { return 7; }
            if (val < 54) { return 8; }
            if (val < 61) { return 9; }
            if (val < 67) { return 10; }
            if (val < 74) { return 11; }
            if (val < 81) { return 12; }
            if (val < 87) { return 13; }
            if (val < 94) { return 14; }
            if (val < 101) { return 15; }
            if (val < 107) { return 16; }
            if (val < 114) { return 17; }
            if (val < 121) { return 18; }
            if (val < 127) { return 19; }
            if (val < 134) { return 20; }
            if (val < 141) { return 21; }
            if (val < 147) { return 22; }
            if (val < 154) { return 23; }
            if (val < 161) { return 24; }
            if (val < 167) { return 25; }
            if (val < 174) { return 26; }
            if (val < 181) { return 27; }
            if (val < 187) { return 28; }
            if (val < 194) { return 29; }
            if (val < 201) { return 30; }
            if (val < 207) { return 31; }
            if (val < 214) { return 32; }
            if (val < 221) { return 33; }
            if (val < 227) { return 34; }
            if (val < 234) { return 35; }
            if (val < 241) { return 36; }
            if (val < 247) { return 37; }
            if (val < 254) { return 38; }
            if (val < 261) { return 39; }
            if (val < 267) { return 40; }
            if (val < 274) { return 41; }
            if (val < 281) { return 42; }
            if (val < 287) { return 43; }
            if (val < 294) { return 44; }
            if (val < 301) { return 45; }
            if (val < 307) { return 46; }
            if (val < 314) { return 47; }
            if (val < 321) { return 48; }
            if (val < 327) { return 49; }
            if (val < 334) { return 50; }
            if (val < 341) { return 51; }
            if (val < 347) { return 52; }
            if (val < 354) { return 53; }
            if (val < 361) { return 54; }
            if (val < 367) { return 55; }
            if (val < 374) { return 56; }
            if (val < 381) { return 57; }
            if (val < 387) { return 58; }
            if (val < 394) { return 59; }
            if (val < 401) { return 60; }
            if (val < 407) { return 61; }
            if (val < 414) { return 62; }
            if (val < 421) { return 63; }
            if (val < 427) { return 64; }
            if (val < 434) { return 65; }
            if (val < 441) { return 66; }
            if (val < 447) { return 67; }
            if (val < 454) { return 68; }
            if (val < 461) { return 69; }
            if (val < 467) { return 70; }
            if (val < 474) { return 71; }
            if (val < 481) { return 72; }
            if (val < 487) { return 73; }
            if (val < 494) { return 74; }
            if (val < 501) { return 75; }
            if (val < 507) { return 76; }
            if (val < 514) { return 77; }
            if (val < 521) { return 78; }
            if (val < 527) { return 79; }
            if (val < 534) { return 80; }
            if (val < 541) { return 81; }
            if (val < 547) { return 82; }
            if (val < 554) { return 83; }
            if (val < 561) { return 84; }
            if (val < 567) { return 85; }
            if (val < 574) { return 86; }
            if (val < 581) { return 87; }
            if (val < 587) { return 88; }
            if (val < 594) { return 89; }
            if (val < 601) { return 90; }
            if (val < 607) { return 91; }
            if (val < 614) { return 92; }
            if (val < 621) { return 93; }
            if (val < 627) { return 94; }
            if (val < 634) { return 95; }
            if (val < 641) { return 96; }
            if (val < 647) { return 97; }
            if (val < 654) { return 98; }
            if (val < 661) { return 99; }
            if (val < 667) { return 100; }
            if (val < 674) { return 101; }
            if (val < 681) { return 102; }
            if (val < 687) { return 103; }
            if (val < 694) { return 104; }
            if (val < 701) { return 105; }
            if (val < 707) { return 106; }
            if (val < 714) { return 107; }
            if (val < 721) { return 108; }
            if (val < 727) { return 109; }
            if (val < 734) { return 110; }
            if (val < 741) { return 111; }
            if (val < 747) { return 112; }
            if (val < 754) { return 113; }
            if (val < 761) { return 114; }
            if (val < 767) { return 115; }
            if (val < 774) { return 116; }
            if (val < 781) { return 117; }
            if (val < 787) { return 118; }
            if (val < 794) { return 119; }
            if (val < 801) { return 120; }
            if (val < 807) { return 121; }
            if (val < 814) { return 122; }
            if (val < 821) { return 123; }
            if (val < 827) { return 124; }
            if (val < 834) { return 125; }
            if (val < 841) { return 126; }
            if (val < 847) { return 127; }
            if (val < 854) { return 128; }
            if (val < 861) { return 129; }
            if (val < 867) { return 130; }
            if (val < 874) { return 131; }
            if (val < 881) { return 132; }
            if (val < 887) { return 133; }
            if (val < 894) { return 134; }
            if (val < 901) { return 135; }
            if (val < 907) { return 136; }
            if (val < 914) { return 137; }
            if (val < 921) { return 138; }
            if (val < 927) { return 139; }
            if (val < 934) { return 140; }
            if (val < 941) { return 141; }
            if (val < 947) { return 142; }
            if (val < 954) { return 143; }
            if (val < 961) { return 144; }
            if (val < 967) { return 145; }
            if (val < 974) { return 146; }
            if (val < 981) { return 147; }
            if (val < 987) { return 148; }
            if (val < 994) { return 149; }
            if (val < 1001) { return 150; }
            // Above 1000 the formula takes over: 1001 gives ceil(150.15) = 151, not above
            // floor(250.25) = 250, so 151 follows the last row's 150.
            return CalculateItViaMath(val, new decimal(.15), new decimal(.25));
        }
        #endregion PHQ9 Small Distro

        #region Speed Reading Scores
        /// <summary>
        /// Max +1 with Min (negative #) and 25 and Percent .20/.30
        /// e.g. KRESS-L score of 2 =  (20 * .20 to 20 * .30) => (20 * .20 = 4 => 4) & (20 * .30 = 6 => 6) => 4 to 6 margin
        /// </summary>
        /// <param name="val">Speed Reading scores</param>
        /// <returns></returns>
        public static short MAX_1_w_INT_MIN_20_to_30pct(short val) {
            // Negative inputs return 1 through CalculateItViaMath, since these percentages are
            // non-negative.
            if (val < 0) { return CalculateItViaMath(val, new decimal(.20), new decimal(.30)); }
            // Values 0 to 6 give 1 across these three rows, and from 7 the rows follow ceil(val *
            // 0.20), one step per 5: 7 to 10 give 2, 11 to 15 give 3, and 996 to 1000 give 200.
            if (val < 4) { return 1; }
            if (val < 6) { return 1; }
            // 6 gives 1, matching CalculateItViaMath: ceil(1.2) = 2 exceeds floor(1.8) = 1, so the
            // span from 20% to 30% holds no whole number. At 7 the span 1.4 to 2.1 holds 2.
            if (val < 7) { return 1; }
            if (val < 11) { return 2; }
            if (val < 16) { return 3; }
            if (val < 21) { return 4; }
            if (val < 26) { return 5; }
            if (val < 31) { return 6; }
            if (val < 36) { return 7; }
            if (val < 41) { return 8; }
            if (val < 46) { return 9; }
            if (val < 51) { return 10; }
            if (val < 56) { return 11; }
            if (val < 61) { return 12; }
            if (val < 66) { return 13; }
            if (val < 71) { return 14; }
            if (val < 76) { return 15; }
            if (val < 81) { return 16; }
            if (val < 86) { return 17; }
            if (val < 91) { return 18; }
            if (val < 96) { return 19; }
            if (val < 101) { return 20; }
            if (val < 106) { return 21; }
            if (val < 111) { return 22; }
            if (val < 116) { return 23; }
            if (val < 121) { return 24; }
            if (val < 126) { return 25; }
            if (val < 131) { return 26; }
            if (val < 136) { return 27; }
            if (val < 141) { return 28; }
            if (val < 146) { return 29; }
            if (val < 151) { return 30; }
            if (val < 156) { return 31; }
            if (val < 161) { return 32; }
            if (val < 166) { return 33; }
            if (val < 171) { return 34; }
            if (val < 176) { return 35; }
            if (val < 181) { return 36; }
            if (val < 186) { return 37; }
            if (val < 191) { return 38; }
            if (val < 196) { return 39; }
            if (val < 201) { return 40; }
            if (val < 206) { return 41; }
            if (val < 211) { return 42; }
            if (val < 216) { return 43; }
            if (val < 221) { return 44; }
            if (val < 226) { return 45; }
            if (val < 231) { return 46; }
            if (val < 236) { return 47; }
            if (val < 241) { return 48; }
            if (val < 246) { return 49; }
            if (val < 251) { return 50; }
            if (val < 256) { return 51; }
            if (val < 261) { return 52; }
            if (val < 266) { return 53; }
            if (val < 271) { return 54; }
            if (val < 276) { return 55; }
            if (val < 281) { return 56; }
            if (val < 286) { return 57; }
            if (val < 291) { return 58; }
            if (val < 296) { return 59; }
            if (val < 301) { return 60; }
            if (val < 306) { return 61; }
            if (val < 311) { return 62; }
            if (val < 316) { return 63; }
            if (val < 321) { return 64; }
            if (val < 326) { return 65; }
            if (val < 331) { return 66; }
            if (val < 336) { return 67; }
            if (val < 341) { return 68; }
            if (val < 346) { return 69; }
            if (val < 351) { return 70; }
            if (val < 356) { return 71; }
            if (val < 361) { return 72; }
            if (val < 366) { return 73; }
            if (val < 371) { return 74; }
            if (val < 376) { return 75; }
            if (val < 381) { return 76; }
            if (val < 386) { return 77; }
            if (val < 391) { return 78; }
            if (val < 396) { return 79; }
            if (val < 401) { return 80; }
            if (val < 406) { return 81; }
            if (val < 411) { return 82; }
            if (val < 416) { return 83; }
            if (val < 421) { return 84; }
            if (val < 426) { return 85; }
            if (val < 431) { return 86; }
            if (val < 436) { return 87; }
            if (val < 441) { return 88; }
            if (val < 446) { return 89; }
            if (val < 451) { return 90; }
            if (val < 456) { return 91; }
            if (val < 461) { return 92; }
            if (val < 466) { return 93; }
            if (val < 471) { return 94; }
            if (val < 476) { return 95; }
            if (val < 481) { return 96; }
            if (val < 486) { return 97; }
            if (val < 491) { return 98; }
            if (val < 496) { return 99; }
            if (val < 501) { return 100; }
            if (val < 506) { return 101; }
            if (val < 511) { return 102; }
            if (val < 516) { return 103; }
            if (val < 521) { return 104; }
            if (val < 526) { return 105; }
            if (val < 531) { return 106; }
            if (val < 536) { return 107; }
            if (val < 541) { return 108; }
            if (val < 546) { return 109; }
            if (val < 551) { return 110; }
            if (val < 556) { return 111; }
            if (val < 561) { return 112; }
            if (val < 566) { return 113; }
            if (val < 571) { return 114; }
            if (val < 576) { return 115; }
            if (val < 581) { return 116; }
            if (val < 586) { return 117; }
            if (val < 591) { return 118; }
            if (val < 596) { return 119; }
            if (val < 601) { return 120; }
            if (val < 606) { return 121; }
            if (val < 611) { return 122; }
            if (val < 616) { return 123; }
            if (val < 621) { return 124; }
            if (val < 626) { return 125; }
            if (val < 631) { return 126; }
            if (val < 636) { return 127; }
            if (val < 641) { return 128; }
            if (val < 646) { return 129; }
            if (val < 651) { return 130; }
            if (val < 656) { return 131; }
            if (val < 661) { return 132; }
            if (val < 666) { return 133; }
            if (val < 671) { return 134; }
            if (val < 676) { return 135; }
            if (val < 681) { return 136; }
            if (val < 686) { return 137; }
            if (val < 691) { return 138; }
            if (val < 696) { return 139; }
            if (val < 701) { return 140; }
            if (val < 706) { return 141; }
            if (val < 711) { return 142; }
            if (val < 716) { return 143; }
            if (val < 721) { return 144; }
            if (val < 726) { return 145; }
            if (val < 731) { return 146; }
            if (val < 736) { return 147; }
            if (val < 741) { return 148; }
            if (val < 746) { return 149; }
            if (val < 751) { return 150; }
            if (val < 756) { return 151; }
            if (val < 761) { return 152; }
            if (val < 766) { return 153; }
            if (val < 771) { return 154; }
            if (val < 776) { return 155; }
            if (val < 781) { return 156; }
            if (val < 786) { return 157; }
            if (val < 791) { return 158; }
            if (val < 796) { return 159; }
            if (val < 801) { return 160; }
            if (val < 806) { return 161; }
            if (val < 811) { return 162; }
            if (val < 816) { return 163; }
            if (val < 821) { return 164; }
            if (val < 826) { return 165; }
            if (val < 831) { return 166; }
            if (val < 836) { return 167; }
            if (val < 841) { return 168; }
            if (val < 846) { return 169; }
            if (val < 851) { return 170; }
            if (val < 856) { return 171; }
            if (val < 861) { return 172; }
            if (val < 866) { return 173; }
            if (val < 871) { return 174; }
            if (val < 876) { return 175; }
            if (val < 881) { return 176; }
            if (val < 886) { return 177; }
            if (val < 891) { return 178; }
            if (val < 896) { return 179; }
            if (val < 901) { return 180; }
            if (val < 906) { return 181; }
            if (val < 911) { return 182; }
            if (val < 916) { return 183; }
            if (val < 921) { return 184; }
            if (val < 926) { return 185; }
            if (val < 931) { return 186; }
            if (val < 936) { return 187; }
            if (val < 941) { return 188; }
            if (val < 946) { return 189; }
            if (val < 951) { return 190; }
            if (val < 956) { return 191; }
            if (val < 961) { return 192; }
            if (val < 966) { return 193; }
            if (val < 971) { return 194; }
            if (val < 976) { return 195; }
            if (val < 981) { return 196; }
            if (val < 986) { return 197; }
            if (val < 991) { return 198; }
            if (val < 996) { return 199; }
            if (val < 1001) { return 200; }
            // From 1001 the formula gives ceil(200.2) = 201, within floor(300.3) = 300, so 201
            // follows the last row's 200.
            return CalculateItViaMath(val, new decimal(.20), new decimal(.30));
        }

        /// <summary>
        /// Returns the smallest whole number inside the span from aPct * val to bPct * val, raised
        /// to 1 when it is below 1, or 1 when the span holds no whole number. With aPct below bPct
        /// and val non-negative this equals max(1, ceil(aPct * val)) whenever the span is at least
        /// 1 wide. The result is never below 1.
        /// </summary>
        public static short CalculateItViaMath(short val, decimal aPct, decimal bPct) {
            int valA; int valB;
            // For non-negative val, aPct * val is the lower end, so valA rounds it up and valB
            // rounds the upper end down; val 30 with .05 and .10 gives valA 2 and valB 3.
            if (val >= 0) {
                valA = (int)System.Math.Ceiling(aPct * val);
                valB = (int)System.Math.Floor(bPct * val);
            } else {
                // Multiplying by a negative val flips the ends, so the roles swap: val -100 with
                // .05 and .10 gives valB = ceil(-5) = -5 and valA = floor(-10) = -10. With
                // non-negative percentages valA is then at most 0, so the checks below return 1
                // for every negative val.
                valB = (int)System.Math.Ceiling(aPct * val);
                valA = (int)System.Math.Floor(bPct * val);
            }
            // valA <= valB means a whole number lies in the span; otherwise the fallback 1 is
            // returned. An empty span: val 7 with .15 and .25 gives valA 2 and valB 1, so 1.
            if (valA <= valB) {
                // Zero and small values land here with valA of 0, e.g. val 0 gives valA 0 and valB
                // 0, which is raised to 1.
                if (valA < 1) {
                    return 1;
                }
                // Example: val 1001 with .05 and .10 returns 51.
                return (short)valA;
            } else { return 1; }
        }
        #endregion Speed Reading Scores

        #region ACR & GAD7 & KRESS SUM Difference Mapping
        /// <summary>
        /// val + (Max -1 with Min (negative #) and 10 and .10 pct)
        /// e.g. GAD-7 score 5 = val(5) + (5 * -.10) = 4.5
        /// e.g. Kress-L score 20 = val(20) + (-(20 * -.10) = -18) = 2
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static short MIN_neg1_w_neg10pct(short val) {
            // Positive values up to 1000 are looked up: each block of 10 lowers the result by one,
            // giving -ceil(val / 10), so 10 gives -1, 11 gives -2, and 1000 gives -100.
            if (val > 0) {
                // 1 to 10 give -1, so a positive val never yields 0.
                if (val < 11) { return -1; }; //NO +1 here
                if (val < 21) { return -2; };
                if (val < 31) { return -3; };
                if (val < 41) { return -4; };
                if (val < 51) { return -5; };
                if (val < 61) { return -6; };
                if (val < 71) { return -7; };
                if (val < 81) { return -8; };
                if (val < 91) { return -9; };
                if (val < 101) { return -10; };
                if (val < 111) { return -11; };
                if (val < 121) { return -12; };
                if (val < 131) { return -13; };
                if (val < 141) { return -14; };
                if (val < 151) { return -15; };
                if (val < 161) { return -16; };
                if (val < 171) { return -17; };
                if (val < 181) { return -18; };
                if (val < 191) { return -19; };
                if (val < 201) { return -20; };
                if (val < 211) { return -21; };
                if (val < 221) { return -22; };
                if (val < 231) { return -23; };
                if (val < 241) { return -24; };
                if (val < 251) { return -25; };
                if (val < 261) { return -26; };
                if (val < 271) { return -27; };
                if (val < 281) { return -28; };
                if (val < 291) { return -29; };
                if (val < 301) { return -30; };
                if (val < 311) { return -31; };
                if (val < 321) { return -32; };
                if (val < 331) { return -33; };
                if (val < 341) { return -34; };
                if (val < 351) { return -35; };
                if (val < 361) { return -36; };
                if (val < 371) { return -37; };
                if (val < 381) { return -38; };
                if (val < 391) { return -39; };
                if (val < 401) { return -40; };
                if (val < 411) { return -41; };
                if (val < 421) { return -42; };
                if (val < 431) { return -43; };
                if (val < 441) { return -44; };
                if (val < 451) { return -45; };
                if (val < 461) { return -46; };
                if (val < 471) { return -47; };
                if (val < 481) { return -48; };
                if (val < 491) { return -49; };
                if (val < 501) { return -50; };
                if (val < 511) { return -51; };
                if (val < 521) { return -52; };
                if (val < 531) { return -53; };
                if (val < 541) { return -54; };
                if (val < 551) { return -55; };
                if (val < 561) { return -56; };
                if (val < 571) { return -57; };
                if (val < 581) { return -58; };
                if (val < 591) { return -59; };
                if (val < 601) { return -60; };
                if (val < 611) { return -61; };
                if (val < 621) { return -62; };
                if (val < 631) { return -63; };
                if (val < 641) { return -64; };
                if (val < 651) { return -65; };
                if (val < 661) { return -66; };
                if (val < 671) { return -67; };
                if (val < 681) { return -68; };
                if (val < 691) { return -69; };
                if (val < 701) { return -70; };
                if (val < 711) { return -71; };
                if (val < 721) { return -72; };
                if (val < 731) { return -73; };
                if (val < 741) { return -74; };
                if (val < 751) { return -75; };
                if (val < 761) { return -76; };
                if (val < 771) { return -77; };
                if (val < 781) { return -78; };
                if (val < 791) { return -79; };
                if (val < 801) { return -80; };
                if (val < 811) { return -81; };
                if (val < 821) { return -82; };
                if (val < 831) { return -83; };
                if (val < 841) { return -84; };
                if (val < 851) { return -85; };
                if (val < 861) { return -86; };
                if (val < 871) { return -87; };
                if (val < 881) { return -88; };
                if (val < 891) { return -89; };
                if (val < 901) { return -90; };
                if (val < 911) { return -91; };
                if (val < 921) { return -92; };
                if (val < 931) { return -93; };
                if (val < 941) { return -94; };
                if (val < 951) { return -95; };
                if (val < 961) { return -96; };
                if (val < 971) { return -97; };
                if (val < 981) { return -98; };
                if (val < 991) { return -99; };
                if (val < 1001) { return -100; };
            }
            // Zero, negatives and values above 1000 fall through to this formula. Values 1 to 1000
            // would get the same result from it, e.g. 15 gives -1.5, floored to -2, as the rows
            // give.
            decimal dResult = -.10m * val;
            // Raises results between -1 and 0 to -1, and also catches 0 and every negative val,
            // whose product is 0 or positive, so those return -1. The result is never above -1.
            if (dResult > -1.0m) { dResult = -1.0m; }
            // Floor moves toward negative infinity, so fractions round away from zero: 1001 gives
            // -100.1, then -101, and 1005 gives -100.5, then -101.
            return (short)System.Math.Floor(dResult);
        }
        #endregion ACR & GAD7 & KRESS SUM Difference Mapping

        #region ACR Small Distro Large Digits
        /// <summary>
        /// Max +1 with Min (negative #) and 2 and Percent .05
        /// e.g. 115 ACR = (115 * .05) => (115 * .05 = 5.75 => 5) => 5 [to (5 or 5 + 1 => 1)] margin
        /// </summary>
        /// <param name="val">ACR</param>
        /// <returns></returns>
        public static short MAX_1_w_MIN__5pct_n_2(short val) {
            // Negative inputs return 1, because .05 * val is below 1 inside CalculateItViaMath2.
            if (val < 0) { return CalculateItViaMath2(val, new decimal(.05), new decimal(2)); }
            // The rows equal floor(val * 0.05) capped at 2 and raised to 1: 39 gives 1.95, so 1,
            // and 40 gives exactly 2.
            if (val < 40) { return 1; }
            // Every value from 40 up returns the cap, e.g. 115 gives 5.75 before capping, so 2.
            return 2;
        }
        #endregion ACR Small Distro Large Digits

        #region GAD7 Small Distro Large Digits
        /// <summary>
        /// Max +1 with Min (negative #) and 4 and Percent .10
        /// e.g. GAD-7 score 5 = (5 * .10) => (5 * .10 = .5 > 4 => 4) => 4 to 1 margin
        /// </summary>
        /// <param name="val">GAD7</param>
        /// <returns></returns>
        public static short MAX_1_w_MIN_10pct_n_4(short val) {
            // Negative inputs return 1, because .10 * val is below 1 inside CalculateItViaMath2.
            if (val < 0) { return CalculateItViaMath2(val, new decimal(.10), new decimal(4)); }
            // Rows follow floor(val * 0.10) raised to 1: 0 to 19 give 1 (19 gives 1.9), 20 to 29
            // give 2, and 30 to 39 give 3.
            if (val < 20) { return 1; }
            if (val < 30) { return 2; }
            if (val < 40) { return 3; }
            // From 40 the product reaches 4 and is capped there, e.g. 100 gives 10 before capping,
            // so 4.
            return 4;
        }
        #endregion GAD7 Small Distro Large Digits

        #region PHQ9 Small Distro Large Digits
        /// <summary>
        /// Max +1 with Min (negative #) and 6 and Percent .15
        /// e.g. PHQ-9 score 5 = (5 * .15) => (5 * .15 = .75 => 3) => 3 to 1 margin
        /// e.g. PHQ-9 score 30 = (30 * .15) => (30 * .15 = 4.5 => 6) => 6 to 5 + 1 margin
        /// </summary>
        /// <param name="val">PHQ9</param>
        /// <returns></returns>
        public static short MAX_1_w_MIN_15pct_n_6(short val) {
            // Negative inputs return 1, because .15 * val is below 1 inside CalculateItViaMath2.
            if (val < 0) { return CalculateItViaMath2(val, new decimal(.15), new decimal(6)); }
            // Rows follow floor(val * 0.15) raised to 1: 13 gives 1.95, so 1; 14 gives 2.1, so 2;
            // 20 gives 3.0, so 3; 27 gives 4.05, so 4; 34 gives 5.1, so 5; 39 gives 5.85, so 5.
            if (val < 14) { return 1; }
            if (val < 20) { return 2; }
            if (val < 27) { return 3; }
            if (val < 34) { return 4; }
            if (val < 40) { return 5; }
            // At 40 the product reaches 6.0, the cap, and larger values stay there; 30 falls in an
            // earlier row and returns 4, which is 4.5 floored.
            return 6;
        }
        #endregion PHQ9 Small Distro

        #region Speed Reading Large Digits
        /// <summary>
        /// Max +1 with Min (negative #) and 8 and Percent .20
        /// e.g. KRESS-L score of 10 = (10 * .20) => (10 * .20 = 2 => 2) => 2 to 1 margin
        /// e.g. KRESS-L score of 50 = (50 * .20) => (50 * .20 = 10 => 10) => 10 to 8 + 1 margin
        /// </summary>
        /// <param name="val">Speed Reading scores</param>
        /// <returns></returns>
        public static short MAX_1_w_MIN_20pct_n_8(short val) {
            // Negative inputs return 1, because .20 * val is below 1 inside CalculateItViaMath2.
            if (val < 0) { return CalculateItViaMath2(val, new decimal(.20), new decimal(8)); }
            // Rows follow floor(val * 0.20) raised to 1, one step per 5 from 10: 9 gives 1.8, so
            // 1; 10 gives 2; 39 gives 7.8, so 7.
            if (val < 10) { return 1; }
            if (val < 15) { return 2; }
            if (val < 20) { return 3; }
            if (val < 25) { return 4; }
            if (val < 30) { return 5; }
            if (val < 35) { return 6; }
            if (val < 40) { return 7; }
            // From 40 the product is 8 or more and the cap holds it at 8, e.g. 50 gives 10 before
            // capping, so 8.
            return 8;
        }

        /// <summary>
        /// Scales val by aPct, caps the product at min, raises anything below 1 to 1, and drops the
        /// fraction. For any min of 1 or more the result lies between 1 and floor(min); val 30 with
        /// .15 and 6 gives 4.5, floored to 4.
        /// </summary>
        public static short CalculateItViaMath2(short val, decimal aPct, decimal min) {
            decimal result = aPct * val;
            // The cap applies before flooring, so any product above min returns floor(min).
            if (result > min) { result = min; }
            // Zero, negative val and products under 1 all return 1 here, so the floor below only
            // sees values of at least 1.
            if (result < 1.0m) { return 1; }
            // Floor drops the fraction: 1.95 becomes 1 and 5.85 becomes 5.
            return (short)System.Math.Floor(result);
        }
        #endregion Speed Reading Large Digits
    }
}
