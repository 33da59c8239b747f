namespace SoftwareUpdateUtility
{
    /// <summary>
    /// Languages of the registry's Language value, see CultureResources.ConvertLangFromString.
    /// </summary>
    public enum Language
    {
        Unknown,
        Ja,
        En,
        Zh,
        Ru,
        Es,
        Fr,
        De,
        It,
        Nl,
        Pt,
        Tw
    }
}
