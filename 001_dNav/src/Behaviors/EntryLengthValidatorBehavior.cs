/*
 * Filters an Entry's text on every change. A TextChanged handler is hooked on attach and unhooked
 * on detach. Each time it strips non-digits when DigitsOnly is set, undoes an edit that leaves two
 * decimal points, trims to the length limit, and writes the text back only if it changed.
 */
using System.Linq;
using Xamarin.Forms;

namespace dNav.Behaviors
{
    /// <summary>
    /// Keeps an Entry to MaxLength characters and, with DigitsOnly, to digits. A BG entry in
    /// mmol/L may also hold one decimal point, which does not count toward MaxLength.
    /// </summary>
    public class EntryLengthValidatorBehavior : Behavior<Entry>
    {
        public int MaxLength { get; set; }
        public bool DigitsOnly { get; set; }
        public bool IsBGEntry { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            string text = e.NewTextValue ?? "";
            bool decimalAllowed = IsBGEntry && ConfigConstants.All_BGUnitOfMeasure == ConfigConstants.BG_CONCENTRATION_UNIT.MMOL_L;
            string kept = DigitsOnly ? new string(text.Where(c => char.IsDigit(c) || (decimalAllowed && c == '.')).ToArray()) : text;
            if (kept.Count(c => c == '.') > 1)
            {
                // A second point undoes the whole edit, so '5.5' typed on to '5.5.' goes back to
                // '5.5'; with no old text the field is emptied.
                kept = e.OldTextValue ?? "";
            }
            // With MaxLength 3, '12.5' keeps all 4 characters because the point gets one extra
            // slot, while '1234' is cut to '123'.
            int maxLength = kept.Contains('.') ? MaxLength + 1 : MaxLength;
            if (kept.Length > maxLength)
            {
                kept = kept.Substring(0, maxLength);
            }
            // Setting Text raises TextChanged again, so it is written only when something was
            // actually removed.
            if (kept != text)
            {
                ((Entry)sender).Text = kept;
            }
        }
    }
}
