/*
 * Shared static helpers for the update tool: a segment-by-segment version comparison with the
 * character tests it relies on, paths of the running assembly, and the folder steps for a
 * downloaded archive. UnZip, OpenFolder and RunInstaller each derive the same target folder from
 * the archive name and its parent folder, so extraction has to run before that folder is opened or
 * an installer is launched. CreateDownloadFolder serves both the download path from the settings
 * and that extraction folder. The constants at the end hold XML data file names and logger names,
 * and LocationListSource supplies localized location labels.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace SoftwareUpdateUtility
{
    public class Common
    {
        /// <summary>
        /// Counts occurrences by comparing the length before and after removing every c, e.g.
        /// "1.2.3" with '.' gives 5 − 3 = 2.
        /// </summary>
        public static int CountChar(string s, char c)
        {
            return s.Length - s.Replace(c.ToString(), "").Length;
        }
        /// <summary>
        /// Accepts both ASCII and full-width Latin capitals; the version comparison below uses this
        /// with IsLowerLatin to rank a capital letter below a lowercase one.
        /// </summary>
        public static bool IsUpperLatin(char c)
        {
            return ('A' <= c && c <= 'Z') || ('Ａ' <= c && c <= 'Ｚ');
        }
        public static bool IsLowerLatin(char c)
        {
            return ('a' <= c && c <= 'z') || ('ａ' <= c && c <= 'ｚ');
        }
        /// <summary>
        /// Filler for missing trailing segments; the side that runs out of segments first ranks as
        /// the older version.
        /// </summary>
        private const string NO_MINOR_VERSION = "NO_MINOR";
        /// <summary>
        /// Compares dot-separated versions segment by segment and reports how updatedVer stands
        /// against currentVer; the first differing segment decides. Split runs before the try, so a
        /// null argument throws to the caller instead of giving CompareError.
        /// </summary>
        public static eVersionCompareResult GetUpdatedVersionCompResult(string currentVer, string updatedVer)
        {
            var sp = '.';
            var verCur = currentVer.Split(sp);
            var verNew = updatedVer.Split(sp);
            try
            {
                // Pads the shorter array with the filler so both have equal length, e.g. "1.2"
                // against "1.2.1" becomes "1","2",NO_MINOR, and the third segment returns Newer.
                if (verCur.Length != verNew.Length)
                {
                    int size;
                    if (verCur.Length < verNew.Length)
                    {
                        int i = verCur.Length;
                        size = verNew.Length;
                        Array.Resize(ref verCur, size);
                        for (; i < size; i++)
                            verCur[i] = NO_MINOR_VERSION;
                    }
                    else
                    {
                        int i = verNew.Length;
                        size = verCur.Length;
                        Array.Resize(ref verNew, size);
                        for (; i < size; i++)
                            verNew[i] = NO_MINOR_VERSION;
                    }
                }
                for (int i = 0; i < verCur.Length; i++)
                {
                    if (verCur[i].Equals(NO_MINOR_VERSION))
                        return eVersionCompareResult.Newer;
                    if (verNew[i].Equals(NO_MINOR_VERSION))
                        return eVersionCompareResult.Older;
                    int curInt;
                    int newInt;
                    // Segments that both parse as integers compare by value, so "10" against "9"
                    // is Older rather than being decided by characters; equal numbers move on to
                    // the next segment.
                    if (int.TryParse(verCur[i], out curInt) && int.TryParse(verNew[i], out newInt))
                    {
                        if (newInt > curInt)
                            return eVersionCompareResult.Newer;
                        if (newInt < curInt)
                            return eVersionCompareResult.Older;
                    }
                    else
                    {
                        // 先頭の数字の桁数が違えば、桁の多い方が新しい (例: 10a と 9a)
                        int curDigits = verCur[i].TakeWhile(c => '0' <= c && c <= '9').Count();
                        int newDigits = verNew[i].TakeWhile(c => '0' <= c && c <= '9').Count();
                        if (curDigits > 0 && newDigits > 0 && curDigits != newDigits)
                            return (newDigits > curDigits) ? eVersionCompareResult.Newer : eVersionCompareResult.Older;
                        // Pads the shorter segment with '*'; each Insert at j lands at the current
                        // end because the string grows by one per step, so "1" against "1b"
                        // becomes "1*" and returns Newer at the second character.
                        if (verCur[i].Length != verNew[i].Length)
                        {
                            int j;
                            if (verCur[i].Length < verNew[i].Length)
                            {
                                int start = verCur[i].Length;
                                int last = verNew[i].Length;
                                for (j = start; j < last; j++)
                                    verCur[i] = verCur[i].Insert(j, "*");
                            }
                            else
                            {
                                int start = verNew[i].Length;
                                int last = verCur[i].Length;
                                for (j = start; j < last; j++)
                                    verNew[i] = verNew[i].Insert(j, "*");
                            }
                        }
                        // A padded position means that side is shorter and older. A capital in the
                        // current segment against a lowercase letter in the new one counts as
                        // Older even though ordinal order would put the capital first, and the
                        // reverse counts as Newer. Otherwise ordinal char order decides, e.g. "1a"
                        // to "1b" is Newer.
                        for (int k = 0; k < verCur[i].Length; k++)
                        {
                            char cur = verCur[i][k];
                            char n = verNew[i][k];
                            if (verCur[i][k].Equals('*'))
                                return eVersionCompareResult.Newer;
                            if (verNew[i][k].Equals('*'))
                                return eVersionCompareResult.Older;

                            if (IsUpperLatin(cur) && IsLowerLatin(n))
                                return eVersionCompareResult.Older;

                            if (IsLowerLatin(cur) && IsUpperLatin(n))
                                return eVersionCompareResult.Newer;

                            //初見用ロジック
                            var cresult = cur.CompareTo(n);
                            if (cresult < 0)
                            {
                                return eVersionCompareResult.Newer;
                            }
                            else if (cresult > 0)
                            {
                                return eVersionCompareResult.Older;
                            }
                        }
                    }
                }
                // Reached when every segment matched, including equal numbers written differently,
                // such as "01" and "1".
                return eVersionCompareResult.Same;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.InnerException.ToString());
                return eVersionCompareResult.CompareError;
            }
        }
        /// <summary>
        /// File location of the executing assembly; GetSelfDirectory takes its folder.
        /// </summary>
        public static string GetSelfPath()
        {
            return Assembly.GetExecutingAssembly().Location;
        }
        public static string GetSelfDirectory()
        {
            return System.IO.Path.GetDirectoryName(GetSelfPath());
        }
        /// <summary>
        /// Uses the download folder path from the current settings.
        /// </summary>
        public static bool CreateDownloadFolder()
        {
            return CreateDownloadFolder(SettingUtils.GetSettings().DownloadFolderPath);
        }
        /// <summary>
        /// Returns true when the folder already exists or was created, and false if creation threw;
        /// an existing folder is left untouched.
        /// </summary>
        public static bool CreateDownloadFolder(string path)
        {
            var bRet = true;
            try
            {
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
            }
            catch (Exception)
            {
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// zipFile is a name relative to folderPath; the contents go into a sibling folder named
        /// after the archive without its extension, e.g. "tool.zip" in C:\dl extracts to
        /// C:\dl\tool.
        /// </summary>
        public static bool UnZip(string zipFile, string folderPath)
        {
            try
            {
                zipFile = System.IO.Path.Combine(folderPath, zipFile);
                var outPath = System.IO.Path.Combine(folderPath, System.IO.Path.GetFileNameWithoutExtension(zipFile));
                CreateDownloadFolder(outPath);

                // Late-binds to the Windows shell COM object and copies between its NameSpace
                // folders, so no zip library is needed; the flags value is passed to CopyHere
                // unchanged.
                var objShell = Type.GetTypeFromProgID("Shell.Application");
                var objShellObj = Activator.CreateInstance(objShell);

                //ファイルをターゲットに展開
                var inZip1 = (Shell32.Folder)objShell.InvokeMember("NameSpace", System.Reflection.BindingFlags.InvokeMethod, null, objShellObj, new object[] { zipFile });
                //OutputPathは展開先のフォルダ
                var inZip2 = (Shell32.Folder)objShell.InvokeMember("NameSpace", System.Reflection.BindingFlags.InvokeMethod, null, objShellObj, new object[] { outPath });

                inZip2.CopyHere(inZip1.Items(), 0x10 | 0x4);

            }
            catch
            {
                // Any exception in these steps reports false.
                return false;
            }
            return true;
        }
        /// <summary>
        /// Opens Explorer on the folder UnZip extracts into; it does not check that the folder
        /// exists.
        /// </summary>
        public static void OpenFolder(string zipFile, string folderPath)
        {
            zipFile = System.IO.Path.Combine(folderPath, zipFile);
            var outPath = System.IO.Path.Combine(folderPath, System.IO.Path.GetFileNameWithoutExtension(zipFile));
            System.Diagnostics.Process.Start("explorer.exe", outPath);
        }
        /// <summary>
        /// Searches only the top level of the extracted folder, sorts the .exe paths ordinally
        /// ignoring case and starts the first, e.g. Setup.exe before update.exe. True means the
        /// process was started, not that the installation finished.
        /// </summary>
        public static bool RunInstaller(string zipFile, string folderPath)
        {
            try
            {
                zipFile = System.IO.Path.Combine(folderPath, zipFile);
                var foundFiles = System.IO.Directory.GetFiles(System.IO.Path.Combine(folderPath, System.IO.Path.GetFileNameWithoutExtension(zipFile)), "*.exe");
                if (foundFiles.Count() < 1)
                    return false;
                Array.Sort(foundFiles, StringComparer.OrdinalIgnoreCase);
                Process.Start(foundFiles[0]);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fixed file names of the tool's XML data files.
        /// </summary>
        public const string szSystemInfoXMLFileName = "systeminfo.xml";
        public const string szSoftwareInfoXMLFileName = "softwareinfo.xml";
        public const string szHistoryInfoXMLFileName = "downloadhistory.xml";
        public const string szFilterSettingXMLFileName = "filtersetting.xml";
        public const string szPrivateUrlXMLFileName = "privateurlinfo.xml";

        public const string szTargetProduct = "Michigan2-80";
        public const string szLoggerFileWildCard = "local";
        public const string szLoggerFileName = "SoftwareUpdateUtil.log";
    }
    /// <summary>
    /// The labels are read from the resources once, at construction, in the resource culture
    /// current at that time. A later culture change does not alter an existing instance, and the
    /// array order fixes the index of each region.
    /// </summary>
    public class LocationListSource
    {
        public string[] ItemsSource { get; private set; }
        public LocationListSource()
        {
            ItemsSource = new string[]
           {
                SoftwareUpdateUtility.Properties.Resources.S_LOCATION_JAPAN,
                SoftwareUpdateUtility.Properties.Resources.S_LOCATION_US,
                SoftwareUpdateUtility.Properties.Resources.S_LOCATION_CHINA,
                SoftwareUpdateUtility.Properties.Resources.S_LOCATION_EUROPE,
                SoftwareUpdateUtility.Properties.Resources.S_LOCATION_AUSTRALIA,
                SoftwareUpdateUtility.Properties.Resources.S_LOCATION_ASIA,
                SoftwareUpdateUtility.Properties.Resources.S_LOCATION_MEA,
                SoftwareUpdateUtility.Properties.Resources.S_LOCATION_HONGKONG

           };
        }
    }
}
