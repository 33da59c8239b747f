namespace SoftwareUpdateUtility
{
    /// <summary>
    /// One category tab above the update list.
    /// </summary>
    public class CategoryData
    {
        /// <summary>Text of the tab
        /// </summary>
        public string Content { get; set; }

        /// <summary>Category that the tab shows
        /// </summary>
        public string TagItem { get; set; }

        public bool IsChecked { get; set; }

        public bool IslastItem { get; set; }
    }
}
