namespace SoftwareUpdateUtility
{
    /// <summary>
    /// Result of Common.GetUpdatedVersionCompResult: how the updated version stands against the
    /// current one.
    /// </summary>
    public enum eVersionCompareResult
    {
        Newer,
        Older,
        Same,
        CompareError
    }
}
