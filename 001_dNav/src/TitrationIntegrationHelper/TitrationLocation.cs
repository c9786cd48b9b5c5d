namespace dNav.TitrationIntegrationHelper
{
    /// <summary>
    /// Where titration runs, as the backend's AlgorithmRunLocation (1 = phone, 2 = cloud).
    /// </summary>
    public enum TitrationLocation
    {
        OnPhone = 1,
        InCloud = 2
    }
}
