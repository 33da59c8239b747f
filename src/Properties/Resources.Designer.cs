using System.Globalization;
using System.Resources;

namespace SoftwareUpdateUtility.Properties
{
    /// <summary>
    /// Strings of Resources.resx, in the culture that Culture sets.
    /// </summary>
    public class Resources
    {
        private static ResourceManager resourceMan;

        /// <summary>
        /// Public, so that CultureResources can hand an instance to the XAML bindings.
        /// </summary>
        public Resources()
        {
        }

        /// <summary>Resource manager of Resources.resx
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("SoftwareUpdateUtility.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>Culture of the strings; null is the current UI culture
        /// </summary>
        public static CultureInfo Culture { get; set; }


        public static string All
        {
            get { return ResourceManager.GetString("All", Culture); }
        }

        public static string Application
        {
            get { return ResourceManager.GetString("Application", Culture); }
        }

        public static string Driver
        {
            get { return ResourceManager.GetString("Driver", Culture); }
        }

        public static string Firmware
        {
            get { return ResourceManager.GetString("Firmware", Culture); }
        }

        public static string Manual
        {
            get { return ResourceManager.GetString("Manual", Culture); }
        }

        public static string Update
        {
            get { return ResourceManager.GetString("Update", Culture); }
        }

        public static string CUST_MSG_COMPLETED_DOWNLOAD
        {
            get { return ResourceManager.GetString("CUST_MSG_COMPLETED_DOWNLOAD", Culture); }
        }

        public static string CUST_MSG_FAILED_RUN_INSTALLER
        {
            get { return ResourceManager.GetString("CUST_MSG_FAILED_RUN_INSTALLER", Culture); }
        }

        public static string CUST_MSG_RUN_INSTALLER
        {
            get { return ResourceManager.GetString("CUST_MSG_RUN_INSTALLER", Culture); }
        }

        public static string MSG_COMPLETED_DOWNLOAD
        {
            get { return ResourceManager.GetString("MSG_COMPLETED_DOWNLOAD", Culture); }
        }

        public static string MSG_FAILED_DOWNLOAD
        {
            get { return ResourceManager.GetString("MSG_FAILED_DOWNLOAD", Culture); }
        }

        public static string MSG_FAILED_GETINFO
        {
            get { return ResourceManager.GetString("MSG_FAILED_GETINFO", Culture); }
        }

        public static string MSG_FAILED_MAKE_FOLDER
        {
            get { return ResourceManager.GetString("MSG_FAILED_MAKE_FOLDER", Culture); }
        }

        public static string MSG_FAILED_OPEN_FOLDER
        {
            get { return ResourceManager.GetString("MSG_FAILED_OPEN_FOLDER", Culture); }
        }

        public static string MSG_FAILED_SAVE_FILE
        {
            get { return ResourceManager.GetString("MSG_FAILED_SAVE_FILE", Culture); }
        }

        public static string MSG_FILTER_INFO_IS_UPDATED
        {
            get { return ResourceManager.GetString("MSG_FILTER_INFO_IS_UPDATED", Culture); }
        }

        public static string MSG_FOUND_UPDATE
        {
            get { return ResourceManager.GetString("MSG_FOUND_UPDATE", Culture); }
        }

        public static string MSG_GETTINGINFO
        {
            get { return ResourceManager.GetString("MSG_GETTINGINFO", Culture); }
        }

        public static string MSG_NETWORK_ERROR
        {
            get { return ResourceManager.GetString("MSG_NETWORK_ERROR", Culture); }
        }

        public static string MSG_NO_FREE_SPACE
        {
            get { return ResourceManager.GetString("MSG_NO_FREE_SPACE", Culture); }
        }

        public static string MSG_NO_UPDATE
        {
            get { return ResourceManager.GetString("MSG_NO_UPDATE", Culture); }
        }

        public static string MSG_SELECT_PRODUCT_NAME
        {
            get { return ResourceManager.GetString("MSG_SELECT_PRODUCT_NAME", Culture); }
        }

        public static string S_APPNAME
        {
            get { return ResourceManager.GetString("S_APPNAME", Culture); }
        }

        public static string S_CANCEL
        {
            get { return ResourceManager.GetString("S_CANCEL", Culture); }
        }

        public static string S_COMPLETE
        {
            get { return ResourceManager.GetString("S_COMPLETE", Culture); }
        }

        public static string S_CURRENT_VERSION
        {
            get { return ResourceManager.GetString("S_CURRENT_VERSION", Culture); }
        }

        public static string S_DOWNLOADING
        {
            get { return ResourceManager.GetString("S_DOWNLOADING", Culture); }
        }

        public static string S_EXIT
        {
            get { return ResourceManager.GetString("S_EXIT", Culture); }
        }

        public static string S_FAILED
        {
            get { return ResourceManager.GetString("S_FAILED", Culture); }
        }

        public static string S_LOCATION_ASIA
        {
            get { return ResourceManager.GetString("S_LOCATION_ASIA", Culture); }
        }

        public static string S_LOCATION_AUSTRALIA
        {
            get { return ResourceManager.GetString("S_LOCATION_AUSTRALIA", Culture); }
        }

        public static string S_LOCATION_CHINA
        {
            get { return ResourceManager.GetString("S_LOCATION_CHINA", Culture); }
        }

        public static string S_LOCATION_EUROPE
        {
            get { return ResourceManager.GetString("S_LOCATION_EUROPE", Culture); }
        }

        public static string S_LOCATION_HONGKONG
        {
            get { return ResourceManager.GetString("S_LOCATION_HONGKONG", Culture); }
        }

        public static string S_LOCATION_JAPAN
        {
            get { return ResourceManager.GetString("S_LOCATION_JAPAN", Culture); }
        }

        public static string S_LOCATION_MEA
        {
            get { return ResourceManager.GetString("S_LOCATION_MEA", Culture); }
        }

        public static string S_LOCATION_US
        {
            get { return ResourceManager.GetString("S_LOCATION_US", Culture); }
        }

        public static string S_NOTDOWNLOADED
        {
            get { return ResourceManager.GetString("S_NOTDOWNLOADED", Culture); }
        }

        public static string S_OPEN
        {
            get { return ResourceManager.GetString("S_OPEN", Culture); }
        }

        public static string S_PROGRESS
        {
            get { return ResourceManager.GetString("S_PROGRESS", Culture); }
        }

        public static string S_WAITING
        {
            get { return ResourceManager.GetString("S_WAITING", Culture); }
        }
    }
}
