/*
 * Keeps the user settings (download folder, proxy user and password, log level and log file) in
 * one cached Setting object. That object is loaded from a per-user registry key on the first
 * GetSettings call and replaced by SetSettings, which writes only changed values back.
 * Machine-wide values for language, location, the DisableGA flag and GA_TID are read from a
 * local-machine key; language and location are cached in static fields once they are non-empty.
 * Default download paths are built under the user's Documents folder.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace SoftwareUpdateUtility
{
    /// <summary>
    /// Plain holder for the settings; its properties are all strings or an int, so the shallow
    /// Clone gives a copy whose properties can be changed without affecting the original.
    /// </summary>
    public class Setting : ICloneable
    {
        #region Method for ICloneable interface

        public Object Clone()
        {
            return MemberwiseClone();
        }
        #endregion
        public String DownloadFolderPath { get; set; }
        //Setting Proxy settings.
        public String ProxyUser { get; set; }
        public String ProxyPassword { get; set; }
        public int _LogLevel { get; set; }
        public string _LogFile { get; set; }
    }
    public class SettingUtils
    {
        //User regedit
        private const string HKCU_SUB_KEY = @"Software\ExampleVendor\Touch Display Downloader";
        private const string KEY_DL_FOLDER_PATH = "DownloadFolder";
        private const string DL_FOLDER_NAME = @"ExampleVendor\DalsaVia";
        private const string DL_OLD_FOLDER_NAME = @"ExampleVendor\TouchDisplayDownloader";
        private const string KEY_PROXY_CREDENTIALS = "Proxy";
        private const string KEY_LOGLEVEL = "_LogLevel";
        private const string KEY_LOGFILE = "_LogFile";

        //HKLM and common usage
        private const string HKLM_SUB_KEY = @"Software\ExampleVendor\Touch Display Downloader";
        private const string KEY_LANGUAGE = "Language";
        private const string KEY_LOCATION = "Location";
        private const string KEY_DISABLE_GA = "DisableGA";
        private const string KEY_GA_TID = "GA_TID";

        /// <summary>
        /// Null until the first GetSettings or SetSettings call; GetSettings then returns this same
        /// instance, so changes callers make to it show up in later calls without touching the
        /// registry.
        /// </summary>
        private static Setting currentSetting = null;
        private static string m_Language;
        private static string m_Location;

        //getSettingsの取得処理
        public static Setting GetSettings()
        {
            if (currentSetting != null)
            {
                return currentSetting;
            }
            GetSettingsFromRegistry();
            return currentSetting;
        }

        public static string GetLanguageSetting()
       {
            Console.WriteLine("GetLanguageSetting() called");
            // Only a non-empty cached value is reused, so an empty or missing registry value is
            // looked up again on every call.
            if (m_Language != null && m_Language.Length > 0)
            {
                Console.WriteLine("GetLanguageSetting() lang: " + m_Language);
                return m_Language;
            }

            RegistryKey topRegKey = Registry.LocalMachine.OpenSubKey(HKLM_SUB_KEY, false);
            string retVal = string.Empty;
            if (topRegKey != null)
            {
                    // A missing value yields the default empty string; when the key itself is
                    // missing the method returns an empty string and caches nothing.
                    retVal = (String)topRegKey.GetValue(KEY_LANGUAGE, "");
                m_Language = retVal;
                if (retVal != null)
                {
                    Console.WriteLine("GetLanguageSetting() lang: " + retVal);
                }
                else
                {
                    Console.WriteLine("GetLanguageSetting() lang = null");
                }
                topRegKey.Close();
            }
            return retVal;
        }

        public static string GetLocationSetting()
        {
            if (m_Location != null && m_Location.Length > 0)
            {
                return m_Location;
            }

            RegistryKey topRegKey = Registry.LocalMachine.OpenSubKey(HKLM_SUB_KEY, false);
            string retVal = string.Empty;
            if (topRegKey != null)
            {
                retVal = (String)topRegKey.GetValue(KEY_LOCATION, "");
                m_Location = retVal;
                topRegKey.Close();
            }
            return retVal;
        }

        public static bool IsGADisabled()
        {
            RegistryKey topRegKey = Registry.LocalMachine.OpenSubKey(HKLM_SUB_KEY, false);
            int checkVal = 0;  //default: enable
            if (topRegKey != null)
            {
                // A missing value reads as 0, which keeps the enabled default.
                checkVal = (int)topRegKey.GetValue(KEY_DISABLE_GA, 0);
                topRegKey.Close();
            }

            // Any non-zero value, for example 2, counts as disabled.
            int ret = (checkVal == 0) ? 0 : 1;
            if (ret != 0)
            {
                Console.WriteLine("Google Analytics is disabled.");
            }

            return (ret != 0);
        }

        public static string GetGA_TID(string defaultTID)
        {
            RegistryKey topRegKey = Registry.LocalMachine.OpenSubKey(HKLM_SUB_KEY, false);
            string ret = defaultTID;
            if (topRegKey != null)
            {
                // The registry value wins over defaultTID only when both the key and the value
                // exist; unlike language and location, this is read on every call.
                ret = (string)topRegKey.GetValue(KEY_GA_TID, ret);
                topRegKey.Close();
            }
            Console.WriteLine("GA tid is " + ret);
            return ret;
        }

        //Setting save
        public static bool SetSettings(Setting setting)
        {
            bool retVal = false;
            App.Log(LogLevel.Debug, "Setting", "SetSettings() called");
            // Relies on currentSetting having been loaded by an earlier GetSettings call, since
            // each new value is compared with the previous one.
            Setting prevSetting = currentSetting;
            // CreateSubKey opens the per-user key, or creates it if it does not exist yet.
            RegistryKey topRegKey = Registry.CurrentUser.CreateSubKey(HKCU_SUB_KEY);

                //保存フォルダを変更したときだけ、レジストリに保存
                if (setting.DownloadFolderPath.Equals(prevSetting.DownloadFolderPath) == false)
                {
                    topRegKey.SetValue(KEY_DL_FOLDER_PATH, setting.DownloadFolderPath);
                }
                //Proxy情報か変更された場合
                if (setting.ProxyUser.Equals(prevSetting.ProxyUser) == false ||
                    setting.ProxyPassword.Equals(prevSetting.ProxyPassword) == false)
                {
                    // User and password are joined with a newline into one string before
                    // encryption; GetSettingsFromRegistry splits on that newline when reading
                    // back.
                    string tmp = Crypto.Encrypt(setting.ProxyUser + "\n" + setting.ProxyPassword);
                    topRegKey.SetValue(KEY_PROXY_CREDENTIALS, tmp);
                    // The result is true only when proxy credentials changed and were written, not
                    // when only the folder changed.
                    retVal = true;
                }
            topRegKey.Close();

            // The log level and log file are not written to the registry; they change only in the
            // cached object.
            currentSetting = setting;
            return retVal;
        }

        public static bool IsExistDownloadFolderPathInReg()
        {
            using (RegistryKey topRegKey = Registry.CurrentUser.OpenSubKey(HKCU_SUB_KEY, false))
            {
                if (topRegKey != null)
                {
                    // True only when both the per-user key and the DownloadFolder value exist,
                    // even if the stored value is an empty string.
                    if (topRegKey.GetValue(KEY_DL_FOLDER_PATH) != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static void ForceWriteDefaultDownloadFolderPathToRegistry()
        {
            try
            {
                // Any failure while creating the key or writing the value is silently ignored, so
                // the caller gets no signal that the write did not happen.
                RegistryKey topRegKey = Registry.CurrentUser.CreateSubKey(HKCU_SUB_KEY);
                topRegKey.SetValue(KEY_DL_FOLDER_PATH, GetDefaultDownloadFolderPath());
                topRegKey.Close();
            }
            catch
            {
            }
        }

        //レジストリから保存情報を取得
        private static void GetSettingsFromRegistry()
        {
            App.Log(LogLevel.Debug, "Setting", "GetSettingsFromRegistry");
            currentSetting = new Setting();
            RegistryKey topRegKey = Registry.CurrentUser.OpenSubKey(HKCU_SUB_KEY, false);
            // No per-user key at all means nothing was ever saved, so every field takes its
            // default.
            if (topRegKey == null)
            {
                SetDefaultValues();
            }
            else
            {
                // Get folder path
                currentSetting.DownloadFolderPath = (String)topRegKey.GetValue(KEY_DL_FOLDER_PATH, "");
                // An empty or absent stored path falls back to the default folder under Documents.
                if (currentSetting.DownloadFolderPath.Length == 0)
                {
                    currentSetting.DownloadFolderPath = GetDefaultDownloadFolderPath();
                }

                // Get Proxy credentials
                string proxycredentials = (String)topRegKey.GetValue(KEY_PROXY_CREDENTIALS, "");
                string information = string.Empty;
                if (!string.IsNullOrEmpty(proxycredentials))
                {
                    information = Crypto.Decrypt(proxycredentials);
                }

                // Exactly two parts are needed. Decrypted text of bob, a newline and secret splits
                // into user bob and password secret. No stored credentials split into a single
                // empty part, and a password containing a newline splits into three; both of those
                // cases clear user and password.
                String[] splitstrings = information.Split(new char[] { '\n' });
                if (splitstrings.Count() == 2)
                {
                    currentSetting.ProxyUser = splitstrings[0];
                    currentSetting.ProxyPassword = splitstrings[1];
                }
                else
                {
                    currentSetting.ProxyUser = string.Empty;
                    currentSetting.ProxyPassword = string.Empty;
                }

                // Get LogLevel and LogFile settings
                currentSetting._LogLevel = (int)topRegKey.GetValue(KEY_LOGLEVEL, 1);
                // Absent values give log level 1 and a null log file, matching SetDefaultValues.
                currentSetting._LogFile = (string)topRegKey.GetValue(KEY_LOGFILE, null);

                topRegKey.Close();
            }
        }

        //レジストリの保存情報が存在せず、Defaultの情報取得
        private static void SetDefaultValues()
        {
            // Gives the same values GetSettingsFromRegistry uses when individual entries are
            // missing: default folder, empty proxy credentials, log level 1 and no log file.
            currentSetting.DownloadFolderPath = GetDefaultDownloadFolderPath();
            currentSetting.ProxyUser = string.Empty;
            currentSetting.ProxyPassword = string.Empty;
            currentSetting._LogLevel = 1;
            currentSetting._LogFile = null;

            App.Log(LogLevel.Debug, "Setting", "Set default value");
        }

        /// <summary>
        /// Path.Combine appends the relative folder name to the Documents folder, giving a
        /// subfolder two levels deep.
        /// </summary>
        public static string GetDefaultDownloadFolderPath()
        {
            // Get "My Documents" and append folder name.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DL_FOLDER_NAME);
        }

        public static string GetDefaultOldDownloadFolderPath()
        {
            // Built the same way as the default path, but with the DL_OLD_FOLDER_NAME subfolder.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DL_OLD_FOLDER_NAME);
        }
    }
}
