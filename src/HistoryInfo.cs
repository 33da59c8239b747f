/*
 * Keeps download history entries, matched by app tag, in a static in-memory list that is also
 * stored as an XML file. GetHistoryInfo and UpdateHistoryInfo both take HistoryInfoLock and, on
 * first use, fill the list through GetHistoryInfoFromFile; after that, every caller shares the
 * same list. UpdateHistoryInfo either adds an entry for a new tag or, depending on a version
 * comparison, replaces the entry for a known tag. It rewrites the whole file only when the list
 * changed. If building the file path throws, the path becomes null and both loading and writing
 * are skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SoftwareUpdateUtility
{
#region HistoryInfo

    /// <summary>
    /// Class HistoryInfo
    /// </summary>
    public class HistoryInfo : ICloneable
    {
        /// <summary>
        /// Clone a download history item
        /// </summary>
        /// <returns>cloned download history item</returns>
        public object Clone()
        {
            // A shallow copy; every member is a string.
            return MemberwiseClone();
        }
        
        /// <summary>Tag of Download History Info
        /// </summary>
        public string p_szAppTag
        {
            get;
            set;
        }

        /// <summary>Product name of Download History Info
        /// </summary>
        public string p_szDisplayName
        {
            get;
            set;
        }

        /// <summary>Version Number of Download History Info
        /// </summary>
        public string p_szVersionNumber
        {
            get;
            set;
        }

        /// <summary>Updated Date of Download History Info
        /// </summary>
        public string p_szDate
        {
            get;
            set;
        }

        /// <summary>Updated file name of Download History Info
        /// </summary>
        public string p_szFileName
        {
            get;
            set;
        }

        /// <summary>Set the folder where the update files was updated
        /// </summary>
        public string p_szDLFolder
        {
            get;
            set;
        }

        /// <summary>Initialize the variables
        /// </summary>
        public HistoryInfo()
        {
            // XmlSerializer needs this parameterless constructor to create items while reading.
            // p_szFileName and p_szDLFolder stay null here, while the other members start empty.
            p_szAppTag = String.Empty;
            p_szVersionNumber = String.Empty;
            p_szDate = String.Empty;
            p_szDisplayName = String.Empty;
        }

        /// <summary>Initialize the variables with arguments
        /// </summary>
        public HistoryInfo(string tag, string dispName, string version, string date, string fileName, string folder)
        {
            p_szAppTag = tag;
            p_szDisplayName = dispName;
            p_szVersionNumber = version;
            p_szDate = date;
            p_szFileName = fileName;
            p_szDLFolder = folder;
        }
    }

#endregion

#region HistoryInfoUtil
    /// <summary>
    /// Has only static members; the list and the lock are shared across all callers.
    /// </summary>
    public class HistoryInfoUtil
    {
        /// <summary>HistoryInfo lock object
        /// This object locks the access to file
        /// </summary>
        static private readonly object HistoryInfoLock = new object();

        /// <summary>The current list of download history
        /// This list cannot be accessed outside the class
        /// </summary>
        static List<HistoryInfo> CurrentHistroyInfoList = null;

        /// <summary>Get the download history from File
        /// </summary>
        /// <returns>List of download history</returns>
        public static List<HistoryInfo> GetHistoryInfo()
        {
            // Returns the cached list itself, which is the same instance UpdateHistoryInfo later
            // changes.
            lock (HistoryInfoLock)
            {
                // After the first load the field is non-null, even as an empty list when the file
                // is missing or unreadable, so the file is not read again.
                if (CurrentHistroyInfoList == null)
                {
                    GetHistoryInfoFromFile();
                }

                return CurrentHistroyInfoList;
            }
        }

        /// <summary>Update the download history
        /// </summary>
        /// <param name="info">Item of Download History</param>
        public static void UpdateHistoryInfo(HistoryInfo info)
        {
            bool IsHistoryExist = false;
            bool ReplaceInfo = false;

            Console.WriteLine("UpdateHistoryInfo() called for" + info.p_szAppTag);

            lock (HistoryInfoLock)
            {
                if (CurrentHistroyInfoList == null)
                {
                    GetHistoryInfoFromFile();
                }

                Console.WriteLine("UpdateHistoryInfo() current count: " + CurrentHistroyInfoList.Count);

                // The loop runs over a copy because the body removes from and adds to
                // CurrentHistroyInfoList, and changing a List during its own foreach throws
                // InvalidOperationException.
                List<HistoryInfo> currentHistoryList = new List<HistoryInfo>();

                foreach (HistoryInfo historyInfoItem in CurrentHistroyInfoList)
                {
                    currentHistoryList.Add(historyInfoItem);
                }


                foreach (HistoryInfo currentHistoryInfoItem in currentHistoryList)
                {
                    // An ordinal, case-sensitive tag match.
                    if (info.p_szAppTag.Equals(currentHistoryInfoItem.p_szAppTag))
                    {
                        Console.WriteLine("UpdateHistoryInfo() " + info.p_szAppTag + " had already been downloaded");
                        IsHistoryExist = true;

                        eVersionCompareResult result = Common.GetUpdatedVersionCompResult(currentHistoryInfoItem.p_szVersionNumber, info.p_szVersionNumber);
                        // Newer, Same and CompareError replace the stored entry, and the new one
                        // moves to the end of the list. Any other result keeps the stored entry,
                        // but the tag still counts as present, so info is not added.
                        if (result == eVersionCompareResult.Newer || result == eVersionCompareResult.Same || result == eVersionCompareResult.CompareError)
                        {
                            CurrentHistroyInfoList.Remove(currentHistoryInfoItem);
                            CurrentHistroyInfoList.Add(info);
                            ReplaceInfo = true;
                        }
                    }
                }

                if (!IsHistoryExist)
                {
                    Console.WriteLine("UpdateHistoryInfo() " + info.p_szAppTag + "was newly downloaded");
                    CurrentHistroyInfoList.Add(info);
                    ReplaceInfo = true;
                }

                // If the stored entry was kept, nothing changed and the file is left as it is.
                if (ReplaceInfo)
                {
                    Console.WriteLine("UpdateHistoryInfo() info was updated, write as XML file");
                    WriteHistoryInfoToFile();
                }
            }
        }

        /// <summary>Get the Download History Information from an XML file
        /// </summary>
        private static void GetHistoryInfoFromFile()
        {
            Console.WriteLine("GetHistoryInfoFromFile() called");

            // The list is replaced before reading, so a missing file or a failed read leaves it
            // empty.
            CurrentHistroyInfoList = new List<HistoryInfo>();
            String Path = GetHistoryInfoFilePath();

            if (Path != null)
            {
                if ((File.Exists(Path) == true))
                {
                    FileStream fs = null;

                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(List<HistoryInfo>));
                        fs = new FileStream(Path, FileMode.Open);

                        XmlReaderSettings settings = new XmlReaderSettings();
                        // The reader rejects DTDs and has no resolver for external resources.
                        settings.DtdProcessing = DtdProcessing.Prohibit;
                        settings.XmlResolver = null;

                        using (XmlReader reader = XmlReader.Create(fs, settings))
                        {
                            foreach (HistoryInfo item in (List<HistoryInfo>)serializer.Deserialize(reader))
                            {
                                CurrentHistroyInfoList.Add(item);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Read errors are only written to the console; callers see an empty
                        // history.
                        Console.WriteLine("GetHistoryInfoFromFile() exception: " + e.ToString());
                    }
                    finally
                    {
                        // XmlReader.Create leaves the stream open by default, so it is closed
                        // here.
                        if (fs != null)
                        {
                            fs.Close();
                            fs.Dispose();
                        }
                    }
                }
            }
            Console.WriteLine("HistoryInfo Count: " + CurrentHistroyInfoList.Count);
        }

        /// <summary>Write the Download History Information to a file
        /// </summary>
        private static void WriteHistoryInfoToFile()
        {
            String Path = GetHistoryInfoFilePath();

            if (Path != null)
            {
                FileStream fs = null;

                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<HistoryInfo>));
                    // FileMode.Create truncates any existing file. There is no catch, so a write
                    // error reaches UpdateHistoryInfo's caller after the in-memory list has
                    // already changed.
                    fs = new FileStream(Path, FileMode.Create);
                    serializer.Serialize(fs, CurrentHistroyInfoList);
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                        fs.Dispose();
                    }
                }
            }
        }

        /// <summary>Get the download history file path
        /// </summary>
        /// <returns>file path</returns>
        private static string GetHistoryInfoFilePath()
        {
            try
            {
                string path = Path.Combine(DownloaderWorkDir.HistoryInfoDirectory, Common.szHistoryInfoXMLFileName);

                Console.WriteLine("GetHistoryInfoFilePath() path: " + path);
                return path;
            }
            catch
            {
                // Any exception while building the path becomes null, which makes both loading and
                // writing do nothing.
                return null;
            }
        }
    }
    
#endregion

}
