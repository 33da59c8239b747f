/*
 * Holds one queued download: its list position, a software record, the target path and a temporary
 * file name.
 */
namespace SoftwareUpdateUtility
{
    internal class DownloadingFile
    {
        internal int Index { get; set; } // 何番目のリストか？(配列のIndexではない)
        internal ServerInfoSoftware SoftInfo { get; set; }
        internal string FilePath { get; set; }
        internal string TempFileName { get; set; }

        public DownloadingFile()
        {

        }
        public DownloadingFile(int index,ServerInfoSoftware softinfo, string filepath, string tempfilename)
        {
            Index = index;
            // Stores softinfo.Clone() rather than the caller's instance; a null softinfo throws
            // here.
            SoftInfo = (ServerInfoSoftware)softinfo.Clone();
            FilePath = filepath;
            TempFileName = tempfilename;
        }
    }
}
