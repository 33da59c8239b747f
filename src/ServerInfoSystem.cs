namespace SoftwareUpdateUtility
{
    #region ServerInfoSystem

    /// <summary>
    /// Server information, read from systeminfo.xml.
    /// </summary>
    public class ServerInfoSystem : ServerInfoBase
    {
        /// <summary>Date of the last update of the software list
        /// </summary>
        public string p_szUpdateDate
        {
            get;
            set;
        }

        /// <summary>URL of the folder that holds softwareinfo.xml
        /// </summary>
        public string p_szServerUrl
        {
            get;
            set;
        }

        /// <summary>Message to show to the user, or null
        /// </summary>
        public ServerMessage p_CMessage
        {
            get;
            set;
        }
    }

    #endregion

    #region ServerMessage

    /// <summary>
    /// Message of systeminfo.xml, shown between its start and end date (yyyyMMddHHmmss, UTC).
    /// </summary>
    public class ServerMessage
    {
        /// <summary>First date to show the message
        /// </summary>
        public string p_szStartDate { get; set; }

        /// <summary>Last date to show the message
        /// </summary>
        public string p_szEndDate { get; set; }

        /// <summary>Message text in each language
        /// </summary>
        public string p_szJa_JP { get; set; }
        public string p_szEn_US { get; set; }
        public string p_szZh_CN { get; set; }
        public string p_szRu_RU { get; set; }
        public string p_szEs_ES { get; set; }
        public string p_szFr_FR { get; set; }
        public string p_szDe_DE { get; set; }
        public string p_szIt_IT { get; set; }
        public string p_szNl_NL { get; set; }
        public string p_szPt_BR { get; set; }
        public string p_szZh_TW { get; set; }
    }

    #endregion
}
