/*
 * Holds bindable state for a dialog page: fixed styling and button texts read from
 * ConfigConstants, plus up to nine message slots, each with its own text, visibility, font size
 * and horizontal alignment. Callers set either Message for a single line or pipe-delimited strings
 * for messages, alignments and font sizes. Each pipe setter splits its string, fills slots 1 to 9
 * in order and ignores pieces past the ninth. Every setter raises PropertyChanged by property name
 * without checking whether the value changed. The three pipe setters are independent, so a slot's
 * alignment and size persist across message changes until set again.
 */
using System;
using System.ComponentModel;

using Xamarin.Forms;

namespace dNav.Screens
{
    public class DialogPageModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised with literal property-name strings, so renaming a property also requires updating
        /// every matching string in this class.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The styling and button-text getters read ConfigConstants on each access and raise no
        /// PropertyChanged of their own.
        /// </summary>
        public Color BackgroundColor { get { return ConfigConstants.All_BackgroundColor; } }

        public Thickness PagePadding { get { return ConfigConstants.DP_PagePadding; } }

        /// <summary>
        /// Notifies on every assignment, even when the value is unchanged, and starts as false.
        /// </summary>
        public bool IsLogoVisible
        {
            get
            { return _isLogoVisible; }
            set
            {
                _isLogoVisible = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLogoVisible"));
            }
        }
        private bool _isLogoVisible;

        public string ImageName { get { return ConfigConstants.Install_ImageName; } }

        /// <summary>
        /// Starts at ConfigConstants.DP_DefaultStackLayoutRowSpacing and raises PropertyChanged on
        /// each set.
        /// </summary>
        public double MsgSpacing {
            get
            { return _msgSpacing; }
            set
            {
                _msgSpacing = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MsgSpacing"));
            }
        }
        private double _msgSpacing = ConfigConstants.DP_DefaultStackLayoutRowSpacing;

        public string BackText { get { return ConfigConstants.DP_BackText; } }

        /// <summary>
        /// Back and Next visibility both start as false, so neither shows until a caller sets it.
        /// </summary>
        public bool IsBackVisible
        {
            get
            { return _isBackVisible; }
            set
            {
                _isBackVisible = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsBackVisible"));
            }
        }
        private bool _isBackVisible;


        public string NextText { get { return ConfigConstants.DP_NextText; } }

        public bool IsNextVisible
        {
            get
            { return _isNextVisible; }
            set
            {
                _isNextVisible = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsNextVisible"));
            }
        }
        private bool _isNextVisible;

        public double NextNBackFontSize { get { return ConfigConstants.All_ButtonsNotInE1to4FontSize; } }


        /// <summary>
        /// Single-message shortcut: the getter returns Msg1, and the setter makes the value the
        /// only visible slot by showing slot 1, hiding slots 2 to 9 and blanking their text,
        /// notifying each change. A value containing '|' is shown literally, not split. It leaves
        /// _sourceMessages alone, so MessagesDelimByPipe keeps returning the last pipe string
        /// assigned through it. Font sizes and alignments are untouched.
        /// </summary>
        public string Message
        {
            get
            { return Msg1; }
            set
            {
                Msg1 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg1"));
                Msg1IsVisible = true;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg1IsVisible"));

                Msg2IsVisible = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg2IsVisible"));
                Msg3IsVisible = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg3IsVisible"));
                Msg4IsVisible = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg4IsVisible"));
                Msg5IsVisible = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg5IsVisible"));
                Msg6IsVisible = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg6IsVisible"));
                Msg7IsVisible = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg7IsVisible"));
                Msg8IsVisible = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg8IsVisible"));
                Msg9IsVisible = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg9IsVisible"));

                Msg2 = "";
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg2"));
                Msg3 = "";
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg3"));
                Msg4 = "";
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg4"));
                Msg5 = "";
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg5"));
                Msg6 = "";
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg6"));
                Msg7 = "";
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg7"));
                Msg8 = "";
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg8"));
                Msg9 = "";
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg9"));
            }
        }

        /// <summary>
        /// Assigns piece n of the split string to slot n for n from 1 to 9 and makes each filled
        /// slot visible. Null and empty input are swapped for a placeholder message, which then
        /// lands in slot 1. Example: "Hi|There" gives Msg1 "Hi", Msg2 "There", idx 2, and slots 3
        /// to 9 hidden.
        /// </summary>
        public string MessagesDelimByPipe
        {
            get
            { return _sourceMessages; }
            set
            {
                // The getter then returns the placeholder, not the null or empty value passed in.
                if (value == null) _sourceMessages = "<null messages sent!!>";
                else if (value.Length == 0) _sourceMessages = "<no message sent!!>";
                else _sourceMessages = value;

                // Consecutive pipes produce empty pieces that still take a slot: "a||b" sets Msg2
                // to "" and shows it.
                var messages = _sourceMessages.Split('|');

                var idx = 0;
                foreach (var msg in messages)
                {
                    // idx counts every piece, including those past nine, so after the loop it
                    // equals the number of pieces; the visibility and notification checks below
                    // rely on that count.
                    switch (++idx)
                    {
                        case 1:
                            Msg1 = msg; Msg1IsVisible = true;
                            continue;
                        case 2:
                            Msg2 = msg; Msg2IsVisible = true;
                            continue;
                        case 3:
                            Msg3 = msg; Msg3IsVisible = true;
                            continue;
                        case 4:
                            Msg4 = msg; Msg4IsVisible = true;
                            continue;
                        case 5:
                            Msg5 = msg; Msg5IsVisible = true;
                            continue;
                        case 6:
                            Msg6 = msg; Msg6IsVisible = true;
                            continue;
                        case 7:
                            Msg7 = msg; Msg7IsVisible = true;
                            continue;
                        case 8:
                            Msg8 = msg; Msg8IsVisible = true;
                            continue;
                        case 9:
                            Msg9 = msg; Msg9IsVisible = true;
                            continue;
                        default:
                            // once we get > 9, we ignore the rest
                            continue;
                    }
                }

                // Slots past the piece count are hidden but keep their earlier text: with 3
                // pieces, slots 4 to 9 are hidden and their old Msg values stay. Visibility is
                // notified for all nine slots whether or not it changed.
                if (idx < 1) Msg1IsVisible = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg1IsVisible"));
                if (idx < 2) Msg2IsVisible = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg2IsVisible"));
                if (idx < 3) Msg3IsVisible = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg3IsVisible"));
                if (idx < 4) Msg4IsVisible = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg4IsVisible"));
                if (idx < 5) Msg5IsVisible = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg5IsVisible"));
                if (idx < 6) Msg6IsVisible = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg6IsVisible"));
                if (idx < 7) Msg7IsVisible = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg7IsVisible"));
                if (idx < 8) Msg8IsVisible = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg8IsVisible"));
                if (idx < 9) Msg9IsVisible = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg9IsVisible"));

                // Text notifications go only to slots that received a piece, since hidden slots
                // had no text assigned.
                if (1 <= idx) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg1"));
                if (2 <= idx) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg2"));
                if (3 <= idx) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg3"));
                if (4 <= idx) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg4"));
                if (5 <= idx) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg5"));
                if (6 <= idx) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg6"));
                if (7 <= idx) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg7"));
                if (8 <= idx) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg8"));
                if (9 <= idx) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg9"));
            }
        }
        /// <summary>
        /// Last string assigned to MessagesDelimByPipe, after placeholder substitution.
        /// </summary>
        private string _sourceMessages;
        /// <summary>
        /// Visibility of slots 2 to 9 starts false; Msg1IsVisible, declared below, starts true.
        /// </summary>
        public bool Msg2IsVisible { get; private set; }
        public bool Msg3IsVisible { get; private set; }
        public bool Msg4IsVisible { get; private set; }
        public bool Msg5IsVisible { get; private set; }
        public bool Msg6IsVisible { get; private set; }
        public bool Msg7IsVisible { get; private set; }
        public bool Msg8IsVisible { get; private set; }
        public bool Msg9IsVisible { get; private set; }

        /// <summary>
        /// Sets per-slot alignment from a pipe string, matched case-insensitively on the first
        /// letter: 's' gives Start, 'e' gives End, and anything else, including an empty piece,
        /// gives Center. Example: "S|end|x" sets slots 1 to 3 to Start, End and Center. Slots
        /// beyond the piece count keep their current alignment. Null or empty input becomes nine C
        /// entries, which resets every slot to Center.
        /// </summary>
        public string HorTextAlignDelimByPipe
        {
            get
            { return _sourceHorTextAlign; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _sourceHorTextAlign = "C|C|C|C|C|C|C|C|C";
                }
                else
                {
                    _sourceHorTextAlign = value;
                }
                // Only the matching uses the lowered copy; the getter returns the string as it was
                // stored.
                var horTextAligns = _sourceHorTextAlign.ToLower().Split('|');
                TextAlignment hta;
                var idx = 0;
                foreach (var horTextAlign in horTextAligns)
                {
                    if (horTextAlign.StartsWith("s"))
                    {
                        hta = TextAlignment.Start;
                    }
                    else if (horTextAlign.StartsWith("e"))
                    {
                        hta = TextAlignment.End;
                    }
                    else
                    {
                        hta = TextAlignment.Center;
                    }

                    // Unlike the message setter, each slot is notified as soon as it is assigned.
                    switch (++idx)
                    {
                        case 1:
                            Msg1HorTextAlign = hta;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg1HorTextAlign"));
                            continue;
                        case 2:
                            Msg2HorTextAlign = hta;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg2HorTextAlign"));
                            continue;
                        case 3:
                            Msg3HorTextAlign = hta;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg3HorTextAlign"));
                            continue;
                        case 4:
                            Msg4HorTextAlign = hta;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg4HorTextAlign"));
                            continue;
                        case 5:
                            Msg5HorTextAlign = hta;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg5HorTextAlign"));
                            continue;
                        case 6:
                            Msg6HorTextAlign = hta;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg6HorTextAlign"));
                            continue;
                        case 7:
                            Msg7HorTextAlign = hta;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg7HorTextAlign"));
                            continue;
                        case 8:
                            Msg8HorTextAlign = hta;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg8HorTextAlign"));
                            continue;
                        case 9:
                            Msg9HorTextAlign = hta;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg9HorTextAlign"));
                            continue;
                        default:
                            // once we get > 9, we ignore the rest
                            continue;
                    }
                }

            }
        }
        private string _sourceHorTextAlign;

        #region FontSize related
        /// <summary>
        /// Parses each piece as a double, falling back to ConfigConstants.DP_DefaultFontSize for
        /// unparsable or empty pieces. Null or empty input expands to nine copies of the default,
        /// resetting all slots; a shorter string leaves later slots at their previous size.
        /// Example: "18|x|14" gives 18, the default and 14 for slots 1 to 3.
        /// </summary>
        public string FontSizeDelimByPipe
        {
            get
            { return _sourceFontSizes; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    var fs = ConfigConstants.DP_DefaultFontSize;
                    // The default is formatted here and parsed again below; both steps use the
                    // current culture.
                    _sourceFontSizes = $"{fs}|{fs}|{fs}|{fs}|{fs}|{fs}|{fs}|{fs}|{fs}";
                }
                else
                {
                    _sourceFontSizes = value;
                }
                var fontSizes = _sourceFontSizes.Split('|');

                var idx = 0;
                foreach (var fontSize in fontSizes)
                {
                    double fs;
                    // Parsing follows the current culture's number format, so decimal separators
                    // in the string must match it.
                    if (!double.TryParse(fontSize, out fs)) fs = ConfigConstants.DP_DefaultFontSize;
                    switch (++idx)
                    {
                        case 1:
                            Msg1FontSize = fs;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg1FontSize"));
                            continue;
                        case 2:
                            Msg2FontSize = fs;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg2FontSize"));
                            continue;
                        case 3:
                            Msg3FontSize = fs;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg3FontSize"));
                            continue;
                        case 4:
                            Msg4FontSize = fs;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg4FontSize"));
                            continue;
                        case 5:
                            Msg5FontSize = fs;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg5FontSize"));
                            continue;
                        case 6:
                            Msg6FontSize = fs;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg6FontSize"));
                            continue;
                        case 7:
                            Msg7FontSize = fs;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg7FontSize"));
                            continue;
                        case 8:
                            Msg8FontSize = fs;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg8FontSize"));
                            continue;
                        case 9:
                            Msg9FontSize = fs;
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Msg9FontSize"));
                            continue;
                        default:
                            // once we get > 9, we ignore the rest
                            continue;
                    }
                }
            }
        }
        private string _sourceFontSizes;
        #endregion /FontSize related

        /// <summary>
        /// Text slots start as empty strings rather than null.
        /// </summary>
        public string Msg1 { get; private set; }= "";
        public string Msg2 { get; private set; } = "";
        public string Msg3 { get; private set; } = "";
        public string Msg4 { get; private set; } = "";
        public string Msg5 { get; private set; } = "";
        public string Msg6 { get; private set; } = "";
        public string Msg7 { get; private set; } = "";
        public string Msg8 { get; private set; } = "";
        public string Msg9 { get; private set; } = "";
        /// <summary>
        /// Slot 1 is the only one visible by default.
        /// </summary>
        public bool Msg1IsVisible { get; private set; } = true;
        /// <summary>
        /// Font sizes start at ConfigConstants.DP_DefaultFontSize and alignments at Center until
        /// the pipe setters change them.
        /// </summary>
        public double Msg1FontSize { get; private set; } = ConfigConstants.DP_DefaultFontSize;
        public double Msg2FontSize { get; private set; } = ConfigConstants.DP_DefaultFontSize;
        public double Msg3FontSize { get; private set; } = ConfigConstants.DP_DefaultFontSize;
        public double Msg4FontSize { get; private set; } = ConfigConstants.DP_DefaultFontSize;
        public double Msg5FontSize { get; private set; } = ConfigConstants.DP_DefaultFontSize;
        public double Msg6FontSize { get; private set; } = ConfigConstants.DP_DefaultFontSize;
        public double Msg7FontSize { get; private set; } = ConfigConstants.DP_DefaultFontSize;
        public double Msg8FontSize { get; private set; } = ConfigConstants.DP_DefaultFontSize;
        public double Msg9FontSize { get; private set; } = ConfigConstants.DP_DefaultFontSize;
        public TextAlignment Msg1HorTextAlign { get; private set; } = TextAlignment.Center;
        public TextAlignment Msg2HorTextAlign { get; private set; } = TextAlignment.Center;
        public TextAlignment Msg3HorTextAlign { get; private set; } = TextAlignment.Center;
        public TextAlignment Msg4HorTextAlign { get; private set; } = TextAlignment.Center;
        public TextAlignment Msg5HorTextAlign { get; private set; } = TextAlignment.Center;
        public TextAlignment Msg6HorTextAlign { get; private set; } = TextAlignment.Center;
        public TextAlignment Msg7HorTextAlign { get; private set; } = TextAlignment.Center;
        public TextAlignment Msg8HorTextAlign { get; private set; } = TextAlignment.Center;
        public TextAlignment Msg9HorTextAlign { get; private set; } = TextAlignment.Center;
    }
}
