/*
 * View model for a dose recommendation screen. Most of its properties pass fixed layout, text and
 * sizing values straight through from ConfigConstants. A few settable properties store a value and
 * raise PropertyChanged so that bound views refresh. Setting RecommendedDose or DoseUserIsTaking
 * also sets the matching units label, whose own change event fires before the dose's event. The
 * user's dose is clamped to the range 0 to 500.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace dNav.Screens.BGReading
{
    // Page for insulin recommender screen 3
    public class RecommendedDosePageModel : INotifyPropertyChanged
    {
        private string _progressBar;
        private string _titleText;
        private short _recommendedDose;
        private string _drug;
        private short _doseUserIsTaking;
        private string _unitsLabelText;
        private string _recDoseUnitsLabelText;

        /// <summary>
        /// These expression-bodied properties read ConfigConstants on every get but never raise
        /// PropertyChanged, so a runtime change to a constant would not refresh a bound view.
        /// </summary>
        public Color BackgroundColor => ConfigConstants.All_BackgroundColor;
        public string HelpIconText => ConfigConstants.All_HelpIconText;
        public double ButtonFontSize => ConfigConstants.E1to4_BackNextDoneFontSize;
        public Thickness PagePadding => ConfigConstants.E1to4_PagePadding;
        public int TopGridRowSpacing => ConfigConstants.E3_TopGridRowSpacing;
        public bool ProgressBarIsVisible => ConfigConstants.E1to4_ProgressBarIsVisible;
        public bool PageTitleIsVisible => ConfigConstants.E1to4_PageTitleIsVisible;
        public double TitleFontSize => ConfigConstants.E1to4_TitleFontSize;

        /// <summary>
        /// Each get builds a star-sized GridLength, so the rows share space in proportion to each
        /// other. For example, heights of 1 and 2 give row 0 one third of the space.
        /// </summary>
        public GridLength GridRow0Height => new GridLength(ConfigConstants.E3_Grid1Row0Height, GridUnitType.Star);
        public GridLength GridRow1Height => new GridLength(ConfigConstants.E3_Grid1Row1Height, GridUnitType.Star);

        public GridLength GridTakingMiddleSize => new GridLength(ConfigConstants.E3_GridTakingMiddleSize, GridUnitType.Star);
        public GridLength GridTakingUpDownSize => new GridLength(ConfigConstants.E3_GridTakingUpDownSize, GridUnitType.Star);

        public string IAmTakingText => ConfigConstants.E3_IAmTaking;
        public double IAmTakingFontSize => ConfigConstants.E3_IAmTakingFontSize;
        public string UpImageName => ConfigConstants.E3_UpImageName;
        public string DownImageName => ConfigConstants.E3_DownImageName;

        public double RecDoseFontSize => ConfigConstants.E3_RecDoseFontSize;
        public double RecDoseUnitsFontSize => ConfigConstants.E3_RecDoseUnitsFontSize;
        public double RecDrugNameFontSize => ConfigConstants.E3_RecDrugNameFontSize;
        public double SpacingBetweenRecDoseAndDrugName => ConfigConstants.E3_SpacingBetweenRecDoseAndDrugName;

        public double IAmTakingGridRowSpacing => ConfigConstants.E3_IAmTakingGridRowSpacing;

        public string BackText => ConfigConstants.E1to4_BackText;
        public string NextText => ConfigConstants.E1to4_NextText;

        public string ProgressBar
        {
            get => _progressBar;
            // Every setter here raises PropertyChanged even when the new value equals the old one.
            set { _progressBar = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressBar))); }
        }

        public string TitleText
        {
            get => _titleText;
            set { _titleText = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TitleText))); }
        }

        public short RecommendedDose
        {
            get => _recommendedDose;
            set
            {
                _recommendedDose = value;
                // Only exactly 1 gets the singular label; 0, any negative value and anything above
                // 1 get the plural label. Unlike DoseUserIsTaking, this value is stored unclamped.
                RecDoseUnitsLabelText = (value == 1) ? ConfigConstants.All_1Unit_Label : ConfigConstants.All_XUnits_Label;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RecommendedDose)));
            }
        }

        public string Drug
        {
            get => _drug;
            set { _drug = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Drug))); }
        }

        public short DoseUserIsTaking
        {
            get => _doseUserIsTaking;
            set { 
                // Casting the literals to short selects the short overloads, so the result fits
                // the field. For example, -3 becomes 0, 650 becomes 500 and 12 stays 12.
                _doseUserIsTaking = Math.Min(Math.Max(value, (short)0), (short)500);
                // The label is chosen from the clamped value. An input of -5 stores 0 and so gets
                // the plural label.
                UnitsLabelText = (_doseUserIsTaking == 1) ? ConfigConstants.All_1Unit_Label : ConfigConstants.All_XUnits_Label;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DoseUserIsTaking))); 
            }
        }

        public string UnitsLabelText
        {
            get => _unitsLabelText;
            set { _unitsLabelText = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UnitsLabelText))); }
        }

        public string RecDoseUnitsLabelText
        {
            get => _recDoseUnitsLabelText;
            set { _recDoseUnitsLabelText = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RecDoseUnitsLabelText))); }
        }

        /// <summary>
        /// The event is null until something subscribes, which is why each setter raises it with
        /// ?.Invoke.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
