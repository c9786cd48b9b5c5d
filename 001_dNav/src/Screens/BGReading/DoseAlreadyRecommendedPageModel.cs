namespace dNav.Screens.BGReading
{
    /// <summary>
    /// E6 shows its message like E7 does, in its own font size.
    /// </summary>
    public class DoseAlreadyRecommendedPageModel : DosageUpdatedPageModel
    {
        public override double MessageFontSize => ConfigConstants.E6_MessageFontSize;
    }
}
