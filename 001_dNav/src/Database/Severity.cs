namespace dNav.Database
{
    /// <summary>
    /// Log severity; 1-3 (Fatal, Critical, Error) are the errors that the MSG_LOG_1Fat2Crit3Err
    /// subset sends.
    /// </summary>
    public enum Severity
    {
        Fatal = 1,
        Critical = 2,
        Error = 3,
        Warn = 4,
        Info = 5,
        Debug = 6
    }
}
