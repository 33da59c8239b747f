using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace SoftwareUpdateUtility
{
    #region FilterSetting

    /// <summary>
    /// The user's filter of the update list, kept in filtersetting.xml.
    /// </summary>
    public class FilterSetting
    {
        /// <summary>Series and products of the last software list
        /// </summary>
        public FilterInfo FilterInfo { get; set; }

        /// <summary>"Filter by product" is on
        /// </summary>
        public bool UseFilter { get; set; }

        /// <summary>Every product is picked, so CheckedProductName is not used
        /// </summary>
        public bool IsCheckAll { get; set; }

        /// <summary>Picked products
        /// </summary>
        public List<string> CheckedProductName { get; set; }

        /// <summary>"Hide manuals" is on
        /// </summary>
        public bool ShowManual { get; set; }

        /// <summary>"Hide downloaded items" is on
        /// </summary>
        public bool HideOldItems { get; set; }

        public FilterSetting()
        {
            FilterInfo = new FilterInfo();
            IsCheckAll = true;
            CheckedProductName = new List<string>();
        }

        /// <summary>True when the server's series differ from the stored ones
        /// </summary>
        public bool IsNeedResetSetting(FilterInfo filterInfo)
        {
            return !FilterInfo.Equals(filterInfo);
        }
    }

    #endregion

    #region FilterSettingUtil

    public class FilterSettingUtil
    {
        /// <summary>Read the filter setting, or a new one when there is none
        /// </summary>
        public static FilterSetting GetFilterSetting()
        {
            FilterSetting setting = new FilterSetting();
            ServerInfoBase.LoadFromFile(ref setting, GetFilterSettingFilePath());
            return setting;
        }

        /// <summary>Write the filter setting
        /// </summary>
        public static void UpdateFilterSetting(FilterSetting setting)
        {
            using (FileStream fs = new FileStream(GetFilterSettingFilePath(), FileMode.Create))
            {
                new XmlSerializer(typeof(FilterSetting)).Serialize(fs, setting);
            }
        }

        private static string GetFilterSettingFilePath()
        {
            return Path.Combine(DownloaderWorkDir.HistoryInfoDirectory, Common.szFilterSettingXMLFileName);
        }
    }

    #endregion
}
