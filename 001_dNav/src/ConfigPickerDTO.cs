namespace dNav
{
    /// <summary>
    /// A user-selectable constant set, as the About page's config picker shows it.
    /// </summary>
    public class ConfigPickerDTO
    {
        public int ConstantSetID { get; set; }
        public string Name { get; set; }
        public string DisplayText { get; set; }
        public string UDISuffix { get; set; }
    }
}
