namespace SoftwareUpdateUtility
{
    /// <summary>
    /// Level of a log entry, from the most detailed to the most severe.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Verbose,
        Info,
        Warning,
        Error
    }
}
