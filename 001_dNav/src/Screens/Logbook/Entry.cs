/*
 * Holds one item of the logbook list, which is either a reading laid out as up to four rows of
 * start and end text, or a "more" button that shows only a label. The padding and font sizes come
 * from ConfigConstants, so they are the same for every instance. Only the row texts and the flags
 * vary per item.
 */
using Xamarin.Forms;

namespace dNav.Screens.Logbook
{
    public class Entry
    {
        public Thickness PaddingOfCell { get{ return ConfigConstants.Logbook_PaddingOnRow; } }

        /// <summary>
        /// A row is visible unless both of its texts equal the empty string. AddRows sets every row
        /// text on every entry, and the more-button entry gets "" in all of them, so its four rows
        /// hide.
        /// </summary>
        public bool Row1IsVisible => Row1StartText != "" || Row1EndText != "";
        public bool Row2IsVisible => Row2StartText != "" || Row2EndText != "";
        public bool Row3IsVisible => Row3StartText != "" || Row3EndText != "";
        public bool Row4IsVisible => Row4StartText != "" || Row4EndText != "";

        public string Row1StartText { get; set; }
        public string Row1EndText { get; set; }
        public string Row2StartText { get; set; }
        public string Row2EndText { get; set; }
        public string Row3StartText { get; set; }
        public string Row3EndText { get; set; }
        public string Row4StartText { get; set; }
        public string Row4EndText { get; set; }

        public double Row1StartTextFontSize { get { return ConfigConstants.Logbook_Row1StartFontSize; } }
        public double Row1EndTextFontSize { get { return ConfigConstants.Logbook_Row1EndFontSize; } }
        public double Row2StartTextFontSize { get { return ConfigConstants.Logbook_Row2StartFontSize; } }
        public double Row2EndTextFontSize { get { return ConfigConstants.Logbook_Row2EndFontSize; } }
        public double Row3StartTextFontSize { get { return ConfigConstants.Logbook_Row3StartFontSize; } }
        public double Row3EndTextFontSize { get { return ConfigConstants.Logbook_Row3EndFontSize; } }
        public double Row4StartTextFontSize { get { return ConfigConstants.Logbook_Row4StartFontSize; } }
        public double Row4EndTextFontSize { get { return ConfigConstants.Logbook_Row4EndFontSize; } }

        /// <summary>
        /// AddRows always sets IsReadingEntry and IsMoreButton to opposite values.
        /// </summary>
        public bool IsReadingEntry { get; set; }
        public bool IsMoreButton { get; set; }
        public string ShowMoreLabel { get; set; }
    }
}
