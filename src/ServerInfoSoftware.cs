namespace SoftwareUpdateUtility
{
    /// <summary>
    /// One software entry of softwareinfo.xml.
    /// </summary>
    public class ServerInfoSoftware : ServerInfoBase
    {
        /// <summary>Tag that identifies the software
        /// </summary>
        public string p_szAppTag { get; set; }

        /// <summary>Name shown in the list
        /// </summary>
        public string p_szDisplayName { get; set; }

        /// <summary>Version of the file on the server
        /// </summary>
        public string p_szVersionNumber { get; set; }

        /// <summary>URL of the file
        /// </summary>
        public string p_szDownloadUrl { get; set; }

        /// <summary>Description shown for the picked item
        /// </summary>
        public string p_szDescription { get; set; }

        /// <summary>Category tab: Application, Driver, Firmware or Manual
        /// </summary>
        public string p_szCategory { get; set; }

        /// <summary>Kind: Binary or Manual
        /// </summary>
        public string p_szKind { get; set; }

        /// <summary>Product names, joined by newlines
        /// </summary>
        public string p_szProduct { get; set; }

        /// <summary>MD5 of the file, lower-case hex
        /// </summary>
        public string p_szMD5 { get; set; }

        /// <summary>Size of the file in bytes
        /// </summary>
        public long FileSize { get; set; }
    }
}
