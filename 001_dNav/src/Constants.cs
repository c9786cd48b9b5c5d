/*
 * Holds app-wide static settings and helpers: a safe-area inset that, once set, widens layout
 * margins; a cached device platform; fixed pairs of interval timings; a pair of glucose lookup
 * tables between mg/dL and mmol/L; a check of which patient history events trigger a dose update
 * for each regimen; and many numeric and string constants. The safe-area setter must run before
 * AdjustForSafeArea has any effect, because it is the only code that turns iOSSafeAreaInPlay on.
 * The two glucose tables work together with the min/max glucose constants: display text is mg/dL
 * divided by 18, rounded to one decimal, and entered mmol/L tenths come back as tenths times 1.8,
 * rounded to a whole mg/dL. Because the class is static, every value is shared across the app, and
 * the fields that are not const or readonly can be reassigned by any caller.
 */
namespace dNav
{
    #region Includes
    using System;
    using Lanvilor.dNav.Interfaces.General;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    #endregion Includes

    /// <summary>
    /// Constants.
    /// </summary>
    public static class Constants
    {
        #region Properties
        /// <summary>
        /// Gets or sets the i OS safe area.
        /// </summary>
        /// <value>The i OS safe area.</value>
        private static Thickness _iOSSafeArea;
        /// <summary>
        /// Setting this property is the only way iOSSafeAreaInPlay changes, so assign it through
        /// the property rather than through the backing field, or AdjustForSafeArea will keep
        /// returning its input unchanged.
        /// </summary>
        public static Thickness iOSSafeArea
        {
            get
            {
                return _iOSSafeArea;
            }
            set
            {
                _iOSSafeArea = value;
                // VerticalThickness is Top plus Bottom and HorizontalThickness is Left plus Right,
                // so the flag turns on when either sum is positive. For example, a safe area of
                // (0, 44, 0, 34) gives a vertical sum of 78 and turns it on, while all-zero insets
                // turn it back off.
                iOSSafeAreaInPlay = value.VerticalThickness > 0 || value.HorizontalThickness > 0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this  i OS safe area can be applied.
        /// </summary>
        /// <value>A bool representing whether the safe area is in play.</value>
        public static bool iOSSafeAreaInPlay { get; private set; } = false;
        #endregion Properties

        #region Methods
        /// <summary>
        /// Raises each edge of the requested margin to at least the stored safe-area inset and
        /// leaves larger edges alone, so the result is the per-edge maximum of the two. For
        /// example, desired (10, 10, 10, 10) with a safe area of (0, 44, 0, 34) becomes (10, 44,
        /// 10, 34).
        /// </summary>
        public static Thickness AdjustForSafeArea(Thickness desired)
        {
            // Before any safe area has been set, the flag is false (its initial value), so callers
            // get their own margin back untouched.
            if (!iOSSafeAreaInPlay)
                return desired;

            // Thickness is a struct, so these assignments change only the local copy passed in and
            // never the caller's value or the stored safe area.
            if (_iOSSafeArea.Left > desired.Left)
                desired.Left = _iOSSafeArea.Left;
            if (_iOSSafeArea.Top > desired.Top)
                desired.Top = _iOSSafeArea.Top;
            if (_iOSSafeArea.Right > desired.Right)
                desired.Right = _iOSSafeArea.Right;
            if (_iOSSafeArea.Bottom > desired.Bottom)
                desired.Bottom = _iOSSafeArea.Bottom;

            // The adjusted copy must be used from the return value; the argument the caller passed
            // is not modified.
            return desired;
        }

        // Get time interval between frequencies.
        public static TimeSpan Interval1Frequency { get { return TimeSpan.FromMilliseconds(500); } }
        /// <summary>
        /// Paired with the 500 ms frequency above, a 5 second length spans ten periods. Each of
        /// these properties builds a new TimeSpan on every read instead of storing one.
        /// </summary>
        public static TimeSpan Interval1Length { get { return TimeSpan.FromSeconds(5); } }
        public static TimeSpan Interval2Frequency { get { return TimeSpan.FromSeconds(1); } }
        /// <summary>
        /// The second pair uses a 1 second frequency over 5 seconds, so it spans five periods.
        /// </summary>
        public static TimeSpan Interval2Length { get { return TimeSpan.FromSeconds(5); } }
        public static TimeSpan Interval3Frequency { get { return TimeSpan.FromSeconds(10); } }
        /// <summary>
        /// A 10 second frequency over 170 seconds spans seventeen periods. Together with the two
        /// earlier 5 second lengths, the first three lengths add up to 180 seconds.
        /// </summary>
        public static TimeSpan Interval3Length { get { return TimeSpan.FromSeconds(170); } }
        public static TimeSpan Interval4Frequency { get { return TimeSpan.FromSeconds(60); } }
        /// <summary>
        /// The fourth pair has a zero length, unlike the others, with a 60 second frequency.
        /// </summary>
        public static TimeSpan Interval4Length { get { return TimeSpan.Zero; } }

        /// <summary>
        /// Platform-specific property. Platform name, as defined by the runtime. e.g. "Android", "iOS".
        /// </summary>
        private static DevicePlatform _platform = DevicePlatform.Unknown;
        /// <summary>
        /// Reads the platform from Xamarin.Essentials once and keeps it in _platform. While the
        /// runtime still reports Unknown, nothing is cached and each read asks DeviceInfo again.
        /// </summary>
        public static DevicePlatform DeviceInfo_Platform
        {
            get
            {
                // Unknown doubles as the field's initial value and as the "not cached yet" marker,
                // so a platform that really reports Unknown is queried on every access.
                if (_platform == DevicePlatform.Unknown)
                {
                    // After a known platform has been stored, later reads return the cached value
                    // without calling DeviceInfo.
                    _platform = DeviceInfo.Platform;
                }
                return _platform;
            }
        }

        /// <summary>
        /// Goes through the cached DeviceInfo_Platform, so the first call may trigger the platform
        /// lookup.
        /// </summary>
        public static bool IsAndroid
        {
            get
            {
                // True only for an exact match with DevicePlatform.Android; every other platform,
                // including Unknown, gives false.
                if (DeviceInfo_Platform == DevicePlatform.Android)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Turns a whole mg/dL reading into mmol/L display text through a fixed lookup table with
        /// no arithmetic at run time. The entries follow mg/dL divided by 18, rounded to one
        /// decimal, and whole results are written without ".0". For example, 100 gives 5.56, shown
        /// as "5.6", and 180 gives "10". Only 0 and 10 through 600 have entries. Any other input,
        /// including 1 to 9, negatives and values above 600, falls through to the placeholder text
        /// at the end.
        /// </summary>
        public static string BGinMgPerDLIntoMmolPerLString(int mgdL)
        {
            switch (mgdL)
            {
                // Zero has its own entry and returns "0". Inputs from 1 to 9 have no case and get
                // the fallback text.
                case 0: return "0";
                // 10 / 18 is about 0.556, which rounds to "0.6". Each group of 18 consecutive
                // inputs advances the text by exactly 1.0, so the table repeats its rounding
                // pattern every 18 rows.
                case 10: return "0.6";
                case 11: return "0.6";
                case 12: return "0.7";
                case 13: return "0.7";
                case 14: return "0.8";
                case 15: return "0.8";
                case 16: return "0.9";
                case 17: return "0.9";
                // 18 / 18 is exactly 1, so the text is "1", not "1.0". The same holds at every
                // multiple of 18 (36 → "2", 54 → "3").
                case 18: return "1";
                // 19 and 20 return the shared MinValidGlucoseInput_InMmolL_Text constant instead
                // of a literal, so editing that constant changes these two rows as well.
                case 19: return MinValidGlucoseInput_InMmolL_Text;
                case 20: return MinValidGlucoseInput_InMmolL_Text;
                case 21: return "1.2";
                case 22: return "1.2";
                case 23: return "1.3";
                case 24: return "1.3";
                case 25: return "1.4";
                case 26: return "1.4";
                // 27 / 18 is exactly 1.5. The next input, 28, is about 1.556 and rounds up to
                // "1.6", so two consecutive inputs can differ by 0.1 even though 1 mg/dL is only
                // about 0.056 mmol/L.
                case 27: return "1.5";
                case 28: return "1.6";
                case 29: return "1.6";
                case 30: return "1.7";
                case 31: return "1.7";
                case 32: return "1.8";
                case 33: return "1.8";
                case 34: return "1.9";
                case 35: return "1.9";
                case 36: return "2";
                case 37: return "2.1";
                case 38: return "2.1";
                case 39: return "2.2";
                case 40: return "2.2";
                case 41: return "2.3";
                case 42: return "2.3";
                case 43: return "2.4";
                case 44: return "2.4";
                case 45: return "2.5";
                case 46: return "2.6";
                case 47: return "2.6";
                case 48: return "2.7";
                case 49: return "2.7";
                case 50: return "2.8";
                case 51: return "2.8";
                case 52: return "2.9";
                case 53: return "2.9";
                case 54: return "3";
                case 55: return "3.1";
                case 56: return "3.1";
                case 57: return "3.2";
                case 58: return "3.2";
                case 59: return "3.3";
                case 60: return "3.3";
                case 61: return "3.4";
                case 62: return "3.4";
                case 63: return "3.5";
                case 64: return "3.6";
                case 65: return "3.6";
                case 66: return "3.7";
                case 67: return "3.7";
                case 68: return "3.8";
                // 70 / 18 is about 3.89, which rounds to "3.9". The low-glucose threshold of 60
                // mg/dL appears in this table as "3.3".
                case 69: return "3.8";
                case 70: return "3.9";
                case 71: return "3.9";
                case 72: return "4";
                case 73: return "4.1";
                case 74: return "4.1";
                case 75: return "4.2";
                case 76: return "4.2";
                case 77: return "4.3";
                case 78: return "4.3";
                case 79: return "4.4";
                case 80: return "4.4";
                case 81: return "4.5";
                case 82: return "4.6";
                case 83: return "4.6";
                case 84: return "4.7";
                case 85: return "4.7";
                case 86: return "4.8";
                case 87: return "4.8";
                case 88: return "4.9";
                case 89: return "4.9";
                case 90: return "5";
                case 91: return "5.1";
                case 92: return "5.1";
                case 93: return "5.2";
                case 94: return "5.2";
                case 95: return "5.3";
                case 96: return "5.3";
                case 97: return "5.4";
                case 98: return "5.4";
                case 99: return "5.5";
                // 100 / 18 is about 5.56, shown as "5.6". If that text is entered back as 56
                // tenths, the reverse table returns 101, so the round trip can be off by one.
                case 100: return "5.6";
                case 101: return "5.6";
                case 102: return "5.7";
                case 103: return "5.7";
                case 104: return "5.8";
                case 105: return "5.8";
                case 106: return "5.9";
                case 107: return "5.9";
                case 108: return "6";
                case 109: return "6.1";
                case 110: return "6.1";
                case 111: return "6.2";
                case 112: return "6.2";
                case 113: return "6.3";
                case 114: return "6.3";
                case 115: return "6.4";
                case 116: return "6.4";
                case 117: return "6.5";
                case 118: return "6.6";
                case 119: return "6.6";
                case 120: return "6.7";
                case 121: return "6.7";
                case 122: return "6.8";
                case 123: return "6.8";
                case 124: return "6.9";
                case 125: return "6.9";
                case 126: return "7";
                case 127: return "7.1";
                case 128: return "7.1";
                case 129: return "7.2";
                case 130: return "7.2";
                case 131: return "7.3";
                case 132: return "7.3";
                case 133: return "7.4";
                case 134: return "7.4";
                case 135: return "7.5";
                case 136: return "7.6";
                case 137: return "7.6";
                case 138: return "7.7";
                case 139: return "7.7";
                case 140: return "7.8";
                case 141: return "7.8";
                case 142: return "7.9";
                case 143: return "7.9";
                case 144: return "8";
                case 145: return "8.1";
                case 146: return "8.1";
                case 147: return "8.2";
                case 148: return "8.2";
                case 149: return "8.3";
                case 150: return "8.3";
                case 151: return "8.4";
                case 152: return "8.4";
                case 153: return "8.5";
                case 154: return "8.6";
                case 155: return "8.6";
                case 156: return "8.7";
                case 157: return "8.7";
                case 158: return "8.8";
                case 159: return "8.8";
                case 160: return "8.9";
                case 161: return "8.9";
                case 162: return "9";
                case 163: return "9.1";
                case 164: return "9.1";
                case 165: return "9.2";
                case 166: return "9.2";
                case 167: return "9.3";
                case 168: return "9.3";
                case 169: return "9.4";
                case 170: return "9.4";
                case 171: return "9.5";
                case 172: return "9.6";
                case 173: return "9.6";
                case 174: return "9.7";
                case 175: return "9.7";
                case 176: return "9.8";
                case 177: return "9.8";
                case 178: return "9.9";
                case 179: return "9.9";
                // 180 mg/dL is exactly 10 mmol/L and has no decimal part in the text.
                case 180: return "10";
                case 181: return "10.1";
                case 182: return "10.1";
                case 183: return "10.2";
                case 184: return "10.2";
                case 185: return "10.3";
                case 186: return "10.3";
                case 187: return "10.4";
                case 188: return "10.4";
                case 189: return "10.5";
                case 190: return "10.6";
                case 191: return "10.6";
                case 192: return "10.7";
                case 193: return "10.7";
                case 194: return "10.8";
                case 195: return "10.8";
                case 196: return "10.9";
                case 197: return "10.9";
                case 198: return "11";
                case 199: return "11.1";
                case 200: return "11.1";
                case 201: return "11.2";
                case 202: return "11.2";
                case 203: return "11.3";
                case 204: return "11.3";
                case 205: return "11.4";
                case 206: return "11.4";
                case 207: return "11.5";
                case 208: return "11.6";
                case 209: return "11.6";
                case 210: return "11.7";
                case 211: return "11.7";
                case 212: return "11.8";
                case 213: return "11.8";
                case 214: return "11.9";
                case 215: return "11.9";
                case 216: return "12";
                case 217: return "12.1";
                case 218: return "12.1";
                case 219: return "12.2";
                case 220: return "12.2";
                case 221: return "12.3";
                case 222: return "12.3";
                case 223: return "12.4";
                case 224: return "12.4";
                case 225: return "12.5";
                case 226: return "12.6";
                case 227: return "12.6";
                case 228: return "12.7";
                case 229: return "12.7";
                case 230: return "12.8";
                case 231: return "12.8";
                case 232: return "12.9";
                case 233: return "12.9";
                case 234: return "13";
                case 235: return "13.1";
                case 236: return "13.1";
                case 237: return "13.2";
                case 238: return "13.2";
                case 239: return "13.3";
                case 240: return "13.3";
                case 241: return "13.4";
                case 242: return "13.4";
                case 243: return "13.5";
                case 244: return "13.6";
                case 245: return "13.6";
                case 246: return "13.7";
                case 247: return "13.7";
                case 248: return "13.8";
                case 249: return "13.8";
                case 250: return "13.9";
                case 251: return "13.9";
                case 252: return "14";
                case 253: return "14.1";
                case 254: return "14.1";
                case 255: return "14.2";
                case 256: return "14.2";
                case 257: return "14.3";
                case 258: return "14.3";
                case 259: return "14.4";
                case 260: return "14.4";
                case 261: return "14.5";
                case 262: return "14.6";
                case 263: return "14.6";
                case 264: return "14.7";
                case 265: return "14.7";
                case 266: return "14.8";
                case 267: return "14.8";
                case 268: return "14.9";
                case 269: return "14.9";
                case 270: return "15";
                case 271: return "15.1";
                case 272: return "15.1";
                case 273: return "15.2";
                case 274: return "15.2";
                case 275: return "15.3";
                case 276: return "15.3";
                case 277: return "15.4";
                case 278: return "15.4";
                case 279: return "15.5";
                case 280: return "15.6";
                case 281: return "15.6";
                case 282: return "15.7";
                case 283: return "15.7";
                case 284: return "15.8";
                case 285: return "15.8";
                case 286: return "15.9";
                case 287: return "15.9";
                case 288: return "16";
                case 289: return "16.1";
                case 290: return "16.1";
                case 291: return "16.2";
                case 292: return "16.2";
                case 293: return "16.3";
                case 294: return "16.3";
                case 295: return "16.4";
                case 296: return "16.4";
                case 297: return "16.5";
                case 298: return "16.6";
                case 299: return "16.6";
                case 300: return "16.7";
                case 301: return "16.7";
                case 302: return "16.8";
                case 303: return "16.8";
                case 304: return "16.9";
                case 305: return "16.9";
                case 306: return "17";
                case 307: return "17.1";
                case 308: return "17.1";
                case 309: return "17.2";
                case 310: return "17.2";
                case 311: return "17.3";
                case 312: return "17.3";
                case 313: return "17.4";
                case 314: return "17.4";
                case 315: return "17.5";
                case 316: return "17.6";
                case 317: return "17.6";
                case 318: return "17.7";
                case 319: return "17.7";
                case 320: return "17.8";
                case 321: return "17.8";
                case 322: return "17.9";
                case 323: return "17.9";
                case 324: return "18";
                case 325: return "18.1";
                case 326: return "18.1";
                case 327: return "18.2";
                case 328: return "18.2";
                case 329: return "18.3";
                case 330: return "18.3";
                case 331: return "18.4";
                case 332: return "18.4";
                case 333: return "18.5";
                case 334: return "18.6";
                case 335: return "18.6";
                case 336: return "18.7";
                case 337: return "18.7";
                case 338: return "18.8";
                case 339: return "18.8";
                case 340: return "18.9";
                case 341: return "18.9";
                case 342: return "19";
                case 343: return "19.1";
                case 344: return "19.1";
                case 345: return "19.2";
                case 346: return "19.2";
                case 347: return "19.3";
                case 348: return "19.3";
                case 349: return "19.4";
                case 350: return "19.4";
                case 351: return "19.5";
                case 352: return "19.6";
                case 353: return "19.6";
                case 354: return "19.7";
                case 355: return "19.7";
                case 356: return "19.8";
                case 357: return "19.8";
                case 358: return "19.9";
                case 359: return "19.9";
                // 360 / 18 is exactly 20, so the text is "20".
                case 360: return "20";
                case 361: return "20.1";
                case 362: return "20.1";
                case 363: return "20.2";
                case 364: return "20.2";
                case 365: return "20.3";
                case 366: return "20.3";
                case 367: return "20.4";
                case 368: return "20.4";
                case 369: return "20.5";
                case 370: return "20.6";
                case 371: return "20.6";
                case 372: return "20.7";
                case 373: return "20.7";
                case 374: return "20.8";
                case 375: return "20.8";
                case 376: return "20.9";
                case 377: return "20.9";
                case 378: return "21";
                case 379: return "21.1";
                case 380: return "21.1";
                case 381: return "21.2";
                case 382: return "21.2";
                case 383: return "21.3";
                case 384: return "21.3";
                case 385: return "21.4";
                case 386: return "21.4";
                case 387: return "21.5";
                case 388: return "21.6";
                case 389: return "21.6";
                case 390: return "21.7";
                case 391: return "21.7";
                case 392: return "21.8";
                case 393: return "21.8";
                case 394: return "21.9";
                case 395: return "21.9";
                case 396: return "22";
                case 397: return "22.1";
                case 398: return "22.1";
                case 399: return "22.2";
                case 400: return "22.2";
                case 401: return "22.3";
                case 402: return "22.3";
                case 403: return "22.4";
                case 404: return "22.4";
                case 405: return "22.5";
                case 406: return "22.6";
                case 407: return "22.6";
                case 408: return "22.7";
                case 409: return "22.7";
                case 410: return "22.8";
                case 411: return "22.8";
                case 412: return "22.9";
                case 413: return "22.9";
                case 414: return "23";
                case 415: return "23.1";
                case 416: return "23.1";
                case 417: return "23.2";
                case 418: return "23.2";
                case 419: return "23.3";
                case 420: return "23.3";
                case 421: return "23.4";
                case 422: return "23.4";
                case 423: return "23.5";
                case 424: return "23.6";
                case 425: return "23.6";
                case 426: return "23.7";
                case 427: return "23.7";
                case 428: return "23.8";
                case 429: return "23.8";
                case 430: return "23.9";
                case 431: return "23.9";
                case 432: return "24";
                case 433: return "24.1";
                case 434: return "24.1";
                case 435: return "24.2";
                case 436: return "24.2";
                case 437: return "24.3";
                case 438: return "24.3";
                case 439: return "24.4";
                case 440: return "24.4";
                case 441: return "24.5";
                case 442: return "24.6";
                case 443: return "24.6";
                case 444: return "24.7";
                case 445: return "24.7";
                case 446: return "24.8";
                case 447: return "24.8";
                case 448: return "24.9";
                case 449: return "24.9";
                case 450: return "25";
                case 451: return "25.1";
                case 452: return "25.1";
                case 453: return "25.2";
                case 454: return "25.2";
                case 455: return "25.3";
                case 456: return "25.3";
                case 457: return "25.4";
                case 458: return "25.4";
                case 459: return "25.5";
                case 460: return "25.6";
                case 461: return "25.6";
                case 462: return "25.7";
                case 463: return "25.7";
                case 464: return "25.8";
                case 465: return "25.8";
                case 466: return "25.9";
                case 467: return "25.9";
                case 468: return "26";
                case 469: return "26.1";
                case 470: return "26.1";
                case 471: return "26.2";
                case 472: return "26.2";
                case 473: return "26.3";
                case 474: return "26.3";
                case 475: return "26.4";
                case 476: return "26.4";
                case 477: return "26.5";
                case 478: return "26.6";
                case 479: return "26.6";
                case 480: return "26.7";
                case 481: return "26.7";
                case 482: return "26.8";
                case 483: return "26.8";
                case 484: return "26.9";
                case 485: return "26.9";
                case 486: return "27";
                case 487: return "27.1";
                case 488: return "27.1";
                case 489: return "27.2";
                case 490: return "27.2";
                case 491: return "27.3";
                case 492: return "27.3";
                case 493: return "27.4";
                case 494: return "27.4";
                case 495: return "27.5";
                case 496: return "27.6";
                case 497: return "27.6";
                case 498: return "27.7";
                case 499: return "27.7";
                case 500: return "27.8";
                case 501: return "27.8";
                case 502: return "27.9";
                case 503: return "27.9";
                case 504: return "28";
                case 505: return "28.1";
                case 506: return "28.1";
                case 507: return "28.2";
                case 508: return "28.2";
                case 509: return "28.3";
                case 510: return "28.3";
                case 511: return "28.4";
                case 512: return "28.4";
                case 513: return "28.5";
                case 514: return "28.6";
                case 515: return "28.6";
                case 516: return "28.7";
                case 517: return "28.7";
                case 518: return "28.8";
                case 519: return "28.8";
                case 520: return "28.9";
                case 521: return "28.9";
                case 522: return "29";
                case 523: return "29.1";
                case 524: return "29.1";
                case 525: return "29.2";
                case 526: return "29.2";
                case 527: return "29.3";
                case 528: return "29.3";
                case 529: return "29.4";
                case 530: return "29.4";
                case 531: return "29.5";
                case 532: return "29.6";
                case 533: return "29.6";
                case 534: return "29.7";
                case 535: return "29.7";
                case 536: return "29.8";
                case 537: return "29.8";
                case 538: return "29.9";
                case 539: return "29.9";
                // 540 / 18 is exactly 30. Above this point the table runs up to 600, the same
                // value as MaxValidGlucoseInput_InMgDL.
                case 540: return "30";
                case 541: return "30.1";
                case 542: return "30.1";
                case 543: return "30.2";
                case 544: return "30.2";
                case 545: return "30.3";
                case 546: return "30.3";
                case 547: return "30.4";
                case 548: return "30.4";
                case 549: return "30.5";
                case 550: return "30.6";
                case 551: return "30.6";
                case 552: return "30.7";
                case 553: return "30.7";
                case 554: return "30.8";
                case 555: return "30.8";
                case 556: return "30.9";
                case 557: return "30.9";
                case 558: return "31";
                case 559: return "31.1";
                case 560: return "31.1";
                case 561: return "31.2";
                case 562: return "31.2";
                case 563: return "31.3";
                case 564: return "31.3";
                case 565: return "31.4";
                case 566: return "31.4";
                case 567: return "31.5";
                case 568: return "31.6";
                case 569: return "31.6";
                case 570: return "31.7";
                case 571: return "31.7";
                case 572: return "31.8";
                case 573: return "31.8";
                case 574: return "31.9";
                case 575: return "31.9";
                case 576: return "32";
                case 577: return "32.1";
                case 578: return "32.1";
                case 579: return "32.2";
                case 580: return "32.2";
                case 581: return "32.3";
                case 582: return "32.3";
                case 583: return "32.4";
                case 584: return "32.4";
                case 585: return "32.5";
                case 586: return "32.6";
                case 587: return "32.6";
                case 588: return "32.7";
                case 589: return "32.7";
                case 590: return "32.8";
                case 591: return "32.8";
                case 592: return "32.9";
                case 593: return "32.9";
                case 594: return "33";
                case 595: return "33.1";
                case 596: return "33.1";
                case 597: return "33.2";
                case 598: return "33.2";
                // 599 and 600 both return the shared max text constant, so editing
                // MaxValidGlucoseInput_InMmolL_Text changes these rows as well.
                case 599: return MaxValidGlucoseInput_InMmolL_Text;
                case 600: return MaxValidGlucoseInput_InMmolL_Text;
            }
            // This placeholder is returned for every input without a case, so callers displaying
            // the result see it instead of an exception.
            return "??.?";
        }

        /// <summary>
        /// Turns an entered mmol/L value, passed as an integer of tenths (5.6 passed as 56), into
        /// whole mg/dL through a lookup table. Each entry equals tenths times 1.8, rounded to the
        /// nearest integer. Because 18 times tenths is always even, the product never ends in
        /// exactly .5, so no tie-breaking is involved. Inputs from 11 to 333 are in the table;
        /// anything else gets a value just outside the valid mg/dL range.
        /// </summary>
        public static int SaveMgPerDlForEnteredMmolPerLTIMES10(int mmolPerLx10)
        {
            switch (mmolPerLx10)
            {
                // 11 tenths is 1.1 mmol/L, and 1.1 × 18 = 19.8, which rounds to 20, equal to
                // MinValidGlucoseInput_InMgDL. This is the lowest entry.
                case 11: return 20;
                case 12: return 22;
                case 13: return 23;
                case 14: return 25;
                case 15: return 27;
                case 16: return 29;
                case 17: return 31;
                case 18: return 32;
                case 19: return 34;
                case 20: return 36;
                case 21: return 38;
                case 22: return 40;
                case 23: return 41;
                case 24: return 43;
                case 25: return 45;
                case 26: return 47;
                case 27: return 49;
                case 28: return 50;
                case 29: return 52;
                case 30: return 54;
                case 31: return 56;
                case 32: return 58;
                case 33: return 59;
                case 34: return 61;
                case 35: return 63;
                case 36: return 65;
                case 37: return 67;
                case 38: return 68;
                // 3.9 × 18 = 70.2, which rounds to 70. Likewise, 55 gives 99 exactly and 56 gives
                // 100.8, which rounds to 101.
                case 39: return 70;
                case 40: return 72;
                case 41: return 74;
                case 42: return 76;
                case 43: return 77;
                case 44: return 79;
                case 45: return 81;
                case 46: return 83;
                case 47: return 85;
                case 48: return 86;
                case 49: return 88;
                case 50: return 90;
                case 51: return 92;
                case 52: return 94;
                case 53: return 95;
                case 54: return 97;
                case 55: return 99;
                case 56: return 101;
                case 57: return 103;
                case 58: return 104;
                case 59: return 106;
                case 60: return 108;
                case 61: return 110;
                case 62: return 112;
                case 63: return 113;
                case 64: return 115;
                case 65: return 117;
                case 66: return 119;
                case 67: return 121;
                case 68: return 122;
                case 69: return 124;
                case 70: return 126;
                case 71: return 128;
                case 72: return 130;
                case 73: return 131;
                case 74: return 133;
                case 75: return 135;
                case 76: return 137;
                case 77: return 139;
                case 78: return 140;
                case 79: return 142;
                case 80: return 144;
                case 81: return 146;
                case 82: return 148;
                case 83: return 149;
                case 84: return 151;
                case 85: return 153;
                case 86: return 155;
                case 87: return 157;
                case 88: return 158;
                case 89: return 160;
                case 90: return 162;
                case 91: return 164;
                case 92: return 166;
                case 93: return 167;
                case 94: return 169;
                case 95: return 171;
                case 96: return 173;
                case 97: return 175;
                case 98: return 176;
                case 99: return 178;
                // 10.0 mmol/L converts exactly to 180 mg/dL, the counterpart of the 180 → "10" row
                // in the display table.
                case 100: return 180;
                case 101: return 182;
                case 102: return 184;
                case 103: return 185;
                case 104: return 187;
                case 105: return 189;
                case 106: return 191;
                case 107: return 193;
                case 108: return 194;
                case 109: return 196;
                case 110: return 198;
                case 111: return 200;
                case 112: return 202;
                case 113: return 203;
                case 114: return 205;
                case 115: return 207;
                case 116: return 209;
                case 117: return 211;
                case 118: return 212;
                case 119: return 214;
                case 120: return 216;
                case 121: return 218;
                case 122: return 220;
                case 123: return 221;
                case 124: return 223;
                case 125: return 225;
                case 126: return 227;
                case 127: return 229;
                case 128: return 230;
                case 129: return 232;
                case 130: return 234;
                case 131: return 236;
                case 132: return 238;
                case 133: return 239;
                case 134: return 241;
                case 135: return 243;
                case 136: return 245;
                case 137: return 247;
                case 138: return 248;
                case 139: return 250;
                case 140: return 252;
                case 141: return 254;
                case 142: return 256;
                case 143: return 257;
                case 144: return 259;
                case 145: return 261;
                case 146: return 263;
                case 147: return 265;
                case 148: return 266;
                case 149: return 268;
                case 150: return 270;
                case 151: return 272;
                case 152: return 274;
                case 153: return 275;
                case 154: return 277;
                case 155: return 279;
                case 156: return 281;
                case 157: return 283;
                case 158: return 284;
                case 159: return 286;
                case 160: return 288;
                case 161: return 290;
                case 162: return 292;
                case 163: return 293;
                case 164: return 295;
                case 165: return 297;
                case 166: return 299;
                case 167: return 301;
                case 168: return 302;
                case 169: return 304;
                case 170: return 306;
                case 171: return 308;
                case 172: return 310;
                case 173: return 311;
                case 174: return 313;
                case 175: return 315;
                case 176: return 317;
                case 177: return 319;
                case 178: return 320;
                case 179: return 322;
                case 180: return 324;
                case 181: return 326;
                case 182: return 328;
                case 183: return 329;
                case 184: return 331;
                case 185: return 333;
                case 186: return 335;
                case 187: return 337;
                case 188: return 338;
                case 189: return 340;
                case 190: return 342;
                case 191: return 344;
                case 192: return 346;
                case 193: return 347;
                case 194: return 349;
                case 195: return 351;
                case 196: return 353;
                case 197: return 355;
                case 198: return 356;
                case 199: return 358;
                case 200: return 360;
                case 201: return 362;
                case 202: return 364;
                case 203: return 365;
                case 204: return 367;
                case 205: return 369;
                case 206: return 371;
                case 207: return 373;
                case 208: return 374;
                case 209: return 376;
                case 210: return 378;
                case 211: return 380;
                case 212: return 382;
                case 213: return 383;
                case 214: return 385;
                case 215: return 387;
                case 216: return 389;
                case 217: return 391;
                case 218: return 392;
                case 219: return 394;
                case 220: return 396;
                case 221: return 398;
                case 222: return 400;
                case 223: return 401;
                case 224: return 403;
                case 225: return 405;
                case 226: return 407;
                case 227: return 409;
                case 228: return 410;
                case 229: return 412;
                case 230: return 414;
                case 231: return 416;
                case 232: return 418;
                case 233: return 419;
                case 234: return 421;
                case 235: return 423;
                case 236: return 425;
                case 237: return 427;
                case 238: return 428;
                case 239: return 430;
                case 240: return 432;
                case 241: return 434;
                case 242: return 436;
                case 243: return 437;
                case 244: return 439;
                case 245: return 441;
                case 246: return 443;
                case 247: return 445;
                case 248: return 446;
                case 249: return 448;
                case 250: return 450;
                case 251: return 452;
                case 252: return 454;
                case 253: return 455;
                case 254: return 457;
                case 255: return 459;
                case 256: return 461;
                case 257: return 463;
                case 258: return 464;
                case 259: return 466;
                case 260: return 468;
                case 261: return 470;
                case 262: return 472;
                case 263: return 473;
                case 264: return 475;
                case 265: return 477;
                case 266: return 479;
                case 267: return 481;
                case 268: return 482;
                case 269: return 484;
                case 270: return 486;
                case 271: return 488;
                case 272: return 490;
                case 273: return 491;
                case 274: return 493;
                case 275: return 495;
                case 276: return 497;
                case 277: return 499;
                case 278: return 500;
                case 279: return 502;
                case 280: return 504;
                case 281: return 506;
                case 282: return 508;
                case 283: return 509;
                case 284: return 511;
                case 285: return 513;
                case 286: return 515;
                case 287: return 517;
                case 288: return 518;
                case 289: return 520;
                case 290: return 522;
                case 291: return 524;
                case 292: return 526;
                case 293: return 527;
                case 294: return 529;
                case 295: return 531;
                case 296: return 533;
                case 297: return 535;
                case 298: return 536;
                case 299: return 538;
                case 300: return 540;
                case 301: return 542;
                case 302: return 544;
                case 303: return 545;
                case 304: return 547;
                case 305: return 549;
                case 306: return 551;
                case 307: return 553;
                case 308: return 554;
                case 309: return 556;
                case 310: return 558;
                case 311: return 560;
                case 312: return 562;
                case 313: return 563;
                case 314: return 565;
                case 315: return 567;
                case 316: return 569;
                case 317: return 571;
                case 318: return 572;
                case 319: return 574;
                case 320: return 576;
                case 321: return 578;
                case 322: return 580;
                case 323: return 581;
                case 324: return 583;
                case 325: return 585;
                case 326: return 587;
                case 327: return 589;
                case 328: return 590;
                case 329: return 592;
                case 330: return 594;
                case 331: return 596;
                case 332: return 598;
                // 33.3 × 18 = 599.4, which rounds to 599. Entering the maximum display text "33.3"
                // therefore saves 599, not 600, and this is the highest entry.
                case 333: return 599;
                // Reached for any input outside 11 to 333, including zero and negatives.
                default:
                    {
                        // Inputs below the table return 19, one under the 20 mg/dL minimum. Higher
                        // inputs return 601, one over the 600 maximum. Either way the result falls
                        // outside the valid range instead of being clamped to a valid reading.
                        if (mmolPerLx10 < 11) return MinValidGlucoseInput_InMgDL - 1;
                        return MaxValidGlucoseInput_InMgDL + 1;
                    }
            }
        }

        /// <summary>
        /// Determines whether an event is the sort that triggers a dosage update for the given regimen
        /// </summary>
        /// <returns><c>true</c> if this is a dosage updating event; otherwise, <c>false</c>.</returns>
        /// <param name="eventType">Event type.</param>
        /// <param name="regimen">Regimen.</param>
        public static bool IsDosingEventForRegimen(PatientHistoryEventType eventType, Regimen regimen)
        {
            // Regimen 1 doses its long-acting insulin at bedtime, regimen 2 its premix at breakfast
            // and dinner, and regimens 3 and 4 at each meal and at bedtime.
            switch (regimen)
            {
                case Regimen.Regimen1:
                    return eventType == PatientHistoryEventType.Bedtime;

                case Regimen.Regimen2:
                    return eventType == PatientHistoryEventType.Breakfast || eventType == PatientHistoryEventType.Dinner;

                case Regimen.Regimen3:
                case Regimen.Regimen4:
                    // This range test relies on the numeric order of PatientHistoryEventType.
                    // Every member whose value lies between Breakfast and Bedtime inclusive
                    // counts, so adding or reordering members inside that span changes which
                    // events update doses for these two regimens.
                    return eventType >= PatientHistoryEventType.Breakfast && eventType <= PatientHistoryEventType.Bedtime;

                // Any regimen value not listed never triggers a dosage update.
                default:
                    return false;
            }
        }

        #endregion Methods

        #region Constants

        /// <summary>
        /// Unlike const, a static readonly string is read at run time, so other assemblies that use
        /// it see a changed value without being recompiled.
        /// </summary>
        public static readonly string SQLiteDatabaseFilename = "sqlcipher.db";
        public static readonly string SQLCipherLicenseKey = "YOUR_SQLCIPHER_LICENSE_KEY";

        /// <summary>
        /// Required length of a license key entry.
        /// </summary>
        public const int LicenseKeyLength = 6;

        /// <summary>
        /// Required length of a confirmation code entry.
        /// </summary>
        public const int ConfirmationCodeLength = 4;

        /// <summary>
        /// Number of digits in a PIN.
        /// </summary>
        public const int NumPINDigits = 4;

        // Used in HB url string:
        public const string DateFormatOfNowGMTForTheHeartbeatURL = "yyyyMMddHHmmssfff";

        /// <summary>
        /// Valid glucose range in mg/dL is 20 to 600. Both lookup tables above are built for this
        /// range, so changing these bounds without updating the tables and the mmol/L text
        /// constants would put them out of step.
        /// </summary>
        public const short MinValidGlucoseInput_InMgDL = 20;
        public const short MaxValidGlucoseInput_InMgDL = 600;
        /// <summary>
        /// A threshold of 60 mg/dL corresponds to the "3.3" row of the display table, and to 33
        /// tenths, which maps back to 59 mg/dL.
        /// </summary>
        public const short LowGlucoseThreshold_InMgDL = 60;

        //// 1.1 mmol/L == 20 mg/dL
        public const string MinValidGlucoseInput_InMmolL_Text = "1.1";
        //// 33.3 mmol/L == 600 mg/dL
        public const string MaxValidGlucoseInput_InMmolL_Text = "33.3";

        // Used for a rainbow background color on the glucose
        public static int BG_FOR_RAINBOW_BACKGROUND_COLORS = HB_INTERVAL_OR_COUNT_NOT_SET;

        /// <summary>
        /// Bounds for a dose the user records as taken: 0 to 500.
        /// </summary>
        public const short MinUserTakenDoseAllowed = 0;
        public const short MaxUserTakenDoseAllowed = 500;

        /// <summary>
        /// Bounds for carbohydrate entries: 0 to 700.
        /// </summary>
        public const short MinCarbsAllowed = 0;
        public const short MaxCarbsAllowed = 700;

        /// <summary>
        /// Typed as double, not int, so it can be used directly where a double is expected without
        /// conversion.
        /// </summary>
        public const double NumDaysWorthOfPHEsToUseForTitration = 28; // Two four-week cycles.
        /// <summary>
        /// Also a double: 30 minutes.
        /// </summary>
        public const double DoseAlreadyRecommendedThresholdInMinutes = 30;
        public const int DoseAlreadyRecommendedTimeBeforeTransitioningInSeconds = 15; // if this is less than RecommendedDoseTimeoutInSeconds, then the transition to the Login screen may be triggered first by the timeout rather than the call to DosingEventAlreadyInProgress.
        public const int DosageUpdatedTimeBeforeTransitioningInSeconds = 15;  // if this is less than RecommendedDoseTimeoutInSeconds, then the transition to the Login screen may be triggered first by the timeout rather than the call to DosageUpdated.
        /// <summary>
        /// 100 milliseconds, stored as a double.
        /// </summary>
        public const double E1E2E2_MillisecondsToConsiderHERE = 100;
        public const int E1E2E2_5E5TimeoutInSeconds = 180; // three minutes
        public const int RecommendedDoseTimeoutInSeconds = 180; // three minutes
        public const int SummaryTimeoutInSeconds = 180; // three minutes

        /// <summary>
        /// The "never" date of new rows' create, update and sync stamps. The unsynced queries count a
        /// row as unsynced only while its sync stamp is before year 2, so this is DateTime.MinValue.
        /// </summary>
        public static readonly DateTime JAN1_1753_UTC = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);


        // Max Bytes To send in Debug Dump for API 13 test devices
        public const int MaxByteToSendInDebugDump_Phone = 312500 * 3 / 5; // 187500
        // Max Bytes To send in Debug Dump for API 13 Bio Tel device (6MHz cpu)
        public const int MaxByteToSendInDebugDump_BioTel = 56000;

        // HB Constants
        public const int HB_FIRST_INTERVAL_TO_PROACTIVELY_PERSIST_AppUseRecord = 2; // in seconds, for interval-style HBs
        /// <summary>
        /// An out-of-range sentinel meaning "no interval or count chosen".
        /// BG_FOR_RAINBOW_BACKGROUND_COLORS starts with this value. Because that field is a static
        /// non-readonly int, it holds the sentinel until some code assigns a real reading.
        /// </summary>
        public const int HB_INTERVAL_OR_COUNT_NOT_SET = -1234; // in seconds, for interval-style HBs

        // Set to execute on the very next HB because a Debug Report containing a lot of data is a very infrequent occurance.
        public const int HB_FIRST_INTERVAL_DEBUG_DUMP_CAN_COME = 2; // in seconds, for interval-style HBs
        /// <summary>
        /// For count-style heartbeats, a count of 1 lets the debug dump go out with the very first
        /// heartbeat.
        /// </summary>
        public const int HB_FIRST_COUNT_DEBUG_DUMP_CAN_COME = 1; // for count-of-HB style heartbeats

        // Set to execute on the second HB because a prune operation should not be competing for resources with a HB that first obtains patient/clinic/device data
        public const int HB_PRUNE_MESSAGE_LOG_AT_INTERVAL = 2;
        /// <summary>
        /// For count-style heartbeats, the prune waits until the fifth count, later than the
        /// interval-style setting above.
        /// </summary>
        public const int HB_PRUNE_MESSAGE_LOG_AT_COUNT = 5;

        /// <summary>
        /// The values are 15/1000, 1/1000 and 200/1000, so they match the millisecond names only
        /// when read as seconds.
        /// </summary>
        public const double MS_SUPER_SHORT_15MS = 0.015;
        public const double MS_SHORTEST_1MS = 0.001;
        public const double MS_TEST_HARNESS_200MS = 0.2;

        // Constants identifying the return code from E1E2E2 GetCalcDosingUpdateDecision()
        public const short CalcDose_doseError = 255; // corresponds to DOSE_ERROR in 1_5_GetdecisionQuality.java

        /// <summary>
        /// Return codes share one short number space with CalcDose_doseError (255), so each new
        /// code needs a value not already used here.
        /// </summary>
        public const short CalcDose_rc_glucoseTooLow = -101; // corresponds to GLUCOSE_LOW in 1_5_GetdecisionQuality.java

        /// <summary>
        /// Codes -110 to -117 form a consecutive block for dosing-parameter failures. Extending it
        /// means taking the next unused negative number.
        /// </summary>
        public const short CalcDose_rc_NoExternalIdfFound = -110; // Corresponds to rc 'NO_EXTERNAL_IDF_FOUND' in 1_5_GetInsulinDoseFromIDF.java
        public const short CalcDose_rc_BadIdfCorrectionFactorOORange = -111; // correction factor out of range. IDF value of -11 with text 'INVALID_PARAMETER'
        public const short CalcDose_rc_BadIdfInvalidLADrug = -112; // EBM DOSING_IDF LA DRUG format is not supported
        public const short CalcDose_rc_BadIdfInvalidSADrug = -113; // EBM DOSING_IDF SA DRUG format is not supported
        public const short CalcDose_rc_BadIdfInvalidPremixDrug = -114; // EBM DOSING_IDF Invalid premix drug name including premix is not supported
        public const short CalcDose_rc_BadIdfComponentOORange = -115; // EBM DOSE_MODIFIER (insulin component) out of range
        public const short CalcDose_rc_BadIdfRatioOORange = -116; // EBM DOSE_MODIFIER (premix ratio) out of range
        /// <summary>
        /// Presumably the negative result that pairs with IsDosingEventForRegimen returning false
        /// for the patient's regimen.
        /// </summary>
        public const short CalcDose_rc_EventDoesNotApplyToRegimen = -117; // This event should not trigger a dosage update for this patient's regimen

        // Constants identifying the return code from E1E2E2 UpdateDosage()
        public const string UpdateDosage_rc_DOSE_OK = "DOSE_OK",
                            UpdateDosage_rc_NOT_DOSING_EVENT = "NOT_DOSING_EVENT",
                            UpdateDosage_rc_DOSE_ERROR = "DOSE_ERROR",
                            UpdateDosage_rc_NO_CURRENT_PRESCRIPTION = "NO_CURRENT_PRESCRIPTION";

        // Constant used by E1E2E2 and others to format the timestamp
        public const string TimestampStr_FORMAT_STRING = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Fixed key names. As static readonly strings they cannot be reassigned, unlike
        /// PushTokenPropertyKey and OldPushTokenPropertyKey below.
        /// </summary>
        public static readonly string FINGERPRINT = "AppFingerprint";
        public static readonly string SWITCH_RESULT = "SwitchResult";
        /// <summary>
        /// Key name for the time of the last server sync.
        /// </summary>
        public static readonly string LAST_SYNC_W_SERVER = "LastSyncWithServer";
        /// <summary>
        /// Key name for the count of heartbeat attempts since the last sync.
        /// </summary>
        public static readonly string HB_ATTEMPTS_SINCE_SYNC = "HBAttemptsSinceLastSync";

        // Preferences
        public static readonly string PREFERENCES_sharedName = "dNav",
                                      PREFERENCES_WERE_MOVED = "PropertiesMovedToPreference";

        // Main Preferences keys and data
        public static string PreferPINEntry = "P";
        /// <summary>
        /// A mutable static flag, true by default. Any code can turn screen transition animation
        /// off for the rest of the process.
        /// </summary>
        public static bool AnimatedTransitionsBetweenScreens = true;
        #endregion
        /// <summary>
        /// Neither const nor readonly, so any code can reassign these key names at run time, and
        /// every later reader then uses the new name.
        /// </summary>
        public static string PushTokenPropertyKey = "pushToken";
        /// <summary>
        /// Key name for a push token kept alongside the current one.
        /// </summary>
        public static string OldPushTokenPropertyKey = "oldPushToken";
    }
}
