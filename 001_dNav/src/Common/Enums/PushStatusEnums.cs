namespace dNav.Common.Enums
{
    /// <summary>
    /// How far a pushed reading got in the entry screens; stored in PushedBGInfo.PushToPhoneStatus
    /// beside 0 (new), 1 (shown), 193/194 (accepted/rejected) and 196/197 (auto-rejected).
    /// </summary>
    public enum PushToPhoneStatusXTRA
    {
        E1_FirstTime = 5,
        E1_Again = 6,
        E1_Help = 7,
        E2 = 8,
        E2_Help = 9,
        E2_5 = 10,
        E2_5_Help = 11
    }

    /// <summary>
    /// The final status of a pushed reading that the user took through to a dose.
    /// </summary>
    public enum PushStatus
    {
        Accepted = 193
    }
}
