/*
 * Downloads a server configuration file, a software catalogue and then a queue of installer files
 * over HTTP through one WebClientEx, and reports results to subscribers through four events rather
 * than return values. Each public Request method checks that m_status is Idle, checks the network,
 * logs in for a cookie if the target needs one, sets the status and starts an asynchronous
 * transfer. DownloadClient_DownloadFileCompleted then acts according to the status that was
 * recorded. For the file queue, it hands each finished, failed or cancelled file to a new worker
 * thread running DoFileDownloadAsync, which verifies the file, renames it from its ".dling"
 * temporary name and starts the next entry. A 30-second timer reports a stalled transfer, and
 * every transition of m_status goes through DownloaderStatusLock.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Diagnostics;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Collections;
using System.Windows;

namespace SoftwareUpdateUtility
{
    /// <summary>
    /// データリフレッシャ
    /// </summary>
    internal class Downloader : IDisposable
    {
        /// <summary>
        /// Guards m_status, the progress-watch counters and the start of each transfer.
        /// DoFileDownloadAsync holds it for its whole run, and ChangeDownloaderStatus takes it
        /// again inside that run; this works because Monitor locks are reentrant for the owning
        /// thread.
        /// </summary>
        private readonly object DownloaderStatusLock = new object();
        //----------------
        // Member Variables
        //----------------

        /// <summary>
        /// 更新モジュールから取得したデータ
        /// </summary>
        private WebClientEx m_DownloadClient;

        /// <summary>
        /// Supplies the URIs for the server-info and software-info requests; a null URI from it is
        /// reported to the caller as Err_InfoGetFailed.
        /// </summary>
        private DownloaderURLManager m_UrlMan;

        // ステータス
        private eStatus m_status;

        // このクラス内部の状態保持用
        private DownloadingFile m_DownloadingFile;

        // リクエストからのパラメータ
        private SortedDictionary<int, ServerInfoSoftware> m_DownloadingFileList;

        // 進捗通知変数
        private int m_ProgressPercantageReported;

        /// <summary>
        /// Log tag passed to App.Log by the request methods and the timeout handler.
        /// </summary>
        private const string TAG = "Downloader";

        /// <summary>
        /// Stall timeout in seconds; the constructor turns it into a timer interval of 30 * 1000 =
        /// 30000 ms.
        /// </summary>
        private const int DOWNLOAD_TIMEOUT_SEC = 30;
        private System.Timers.Timer mTimer;
        /// <summary>
        /// Progress percentage recorded by the progress handler. The timeout handler compares it
        /// with m_DownloadProgressLast, and RestartProgressWatchTimer sets both counters back to
        /// zero.
        /// </summary>
        private int m_DownloadProgressCurrent = 0;
        private int m_DownloadProgressLast = 0;

        //-------
        // 非同期
        //-------
        // サーバー情報取得
        internal delegate void RequestServerInfoCompletedEvent(SoftwareUpdateUtility.DownloaderArgs.RequestServerInfoCompletedEventArgs arg);

        /// <summary>
        /// Raised on whichever thread finishes the request: the caller's own thread for early
        /// failures, the WebClient completion callback, or the timer callback when a transfer
        /// stalls. Subscribers cannot assume they run on the UI thread.
        /// </summary>
        internal event RequestServerInfoCompletedEvent RequestServerInfoCompleted;
        // アプリ情報取得
        internal delegate void RequestSoftwareInfoCompletedEvent(SoftwareUpdateUtility.DownloaderArgs.RequestSoftwareInfoCompletedEventArgs arg);

        internal event RequestSoftwareInfoCompletedEvent RequestSoftwareInfoCompleted;
        // ファイルダウンロード
        internal delegate void RequestFileDownloadProgressChangedEvent(SoftwareUpdateUtility.DownloaderArgs.RequestFileDownloadProgressChangedEventArgs arg);

        /// <summary>
        /// Raised by the WebClient progress handler with values up to 99, and with exactly 100 by
        /// DoFileDownloadAsync only after the file has been verified and renamed.
        /// </summary>
        internal event RequestFileDownloadProgressChangedEvent RequestFileDownloadProgressChanged;
        internal delegate void RequestFileDownloadCompletedEvent(SoftwareUpdateUtility.DownloaderArgs.RequestFileDownloadCompletedEventArgs arg);

        internal event RequestFileDownloadCompletedEvent RequestFileDownloadCompleted;

        /// <summary>
        /// Result codes carried in every completion event's Result. Success is 0 and the rest
        /// follow in declaration order, 1 through 6.
        /// </summary>
        public enum eResult
        {
            Success = 0,
            Cancel,
            Err_ConnectServer,
            Err_InfoGetFailed,
            Err_DownloadFaild,
            Err_DriveFull,
            Err_SaveFailed,
        }

        /// <summary>
        /// Appended to a server file name while it downloads into the work directory (for example
        /// "setup.exe" becomes "setup.exe.dling"), and removed again when the file is moved to the
        /// download folder.
        /// </summary>
        private const string m_szDownloadingFileTempSuffix = ".dling";

        /// <summary>
        /// Receives one TrackEvent call per successfully saved file, with the file's download URL,
        /// display name, tag and version.
        /// </summary>
        private GATracker m_GATracker;

        /// <summary>
        /// Idle is the only state in which new requests are accepted. The info states return to
        /// Idle on completion. A file download moves from GetFileStart to GetFileCompletedOneFile,
        /// GetFileError or GetFileCancelled, which the next worker thread consumes, and then either
        /// back to GetFileStart for the next file or to Idle.
        /// </summary>
        private enum eStatus
        {
            Idle,               // 待機中
            GetServerInfo,      // ダウンロード中:サーバー情報
            GetSoftwareInfo,    // ダウンロード中:アプリ詳細情報
            GetFileStart,       // ダウンロード中:ファイル
            GetFileCompletedOneFile,     // ダウンロード中:ファイル
            GetFileError,           // 失敗によるステータス更新でのキューイング
            GetFileCancelled,   // キャンセルによるステータス更新でのキューイング
        }

        /// <summary>
        /// Wires both WebClient events to this instance before any request can start, configures
        /// proxy credentials and creates the stall-watch timer without starting it.
        /// ChangeDownloaderStatus(Idle) runs before mTimer exists, so that first call only logs
        /// that the timer is null.
        /// </summary>
        public Downloader()
        {
            ChangeDownloaderStatus(eStatus.Idle);

            // ダウンロード関連クラスを用意
            m_DownloadClient = new WebClientEx();
            m_DownloadClient.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(DownloadClient_DownloadProgressChanged);
            m_DownloadClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadClient_DownloadFileCompleted);
            // Credentials are set only when the client has a proxy configured; otherwise proxy
            // settings are left alone.
            if (m_DownloadClient.Proxy != null)
            {
                // ダウンロード クレデンシャル使用のためプロキシクレデンシャル使用を入れる
                Setting s = SettingUtils.GetSettings();
                // Default credentials are used only when both the user name and the password are
                // empty. If either one is set, a NetworkCredential is built from both, even when
                // the other is empty.
                if (string.IsNullOrEmpty(s.ProxyUser) && string.IsNullOrEmpty(s.ProxyPassword))
                {
                    // ユーザー情報が指定されていなければDefaultCredentialを与える(for All自動)
                    m_DownloadClient.Proxy.Credentials = CredentialCache.DefaultCredentials;
                }
                else
                {
                    // ユーザー情報が指定されればset credentials
                    m_DownloadClient.Proxy.Credentials = new NetworkCredential(s.ProxyUser, s.ProxyPassword);
                }
            }

            // Timerによるダウンロードタイムアウト用
            mTimer = new System.Timers.Timer();
            mTimer.Interval = DOWNLOAD_TIMEOUT_SEC * 1000;
            // System.Timers.Timer raises Elapsed on a thread-pool thread and repeats by default,
            // so the handler stops the timer first and restarts it only when it sees progress.
            mTimer.Elapsed += OnElapsed_DownloadProgressWatch;

            m_UrlMan = new DownloaderURLManager();
            m_GATracker = new GATracker();
            DownloaderWorkDir.InitDirectories();
        }

        /// <summary>
        /// The single place besides DoFileDownloadAsync and the constructor where m_status changes.
        /// Entering GetFileStart resets the reported percentage so each file's progress starts from
        /// 0. Entering any of the three transfer states restarts the stall timer, and any other
        /// state stops it.
        /// </summary>
        private void ChangeDownloaderStatus(eStatus status)
        {
            lock (DownloaderStatusLock)
            {
                m_status = status;
                if (status == eStatus.GetFileStart)
                {
                    m_ProgressPercantageReported = 0;
                }
                if (status == eStatus.GetFileStart ||
                    status == eStatus.GetServerInfo ||
                    status == eStatus.GetSoftwareInfo)
                {
                    RestartProgressWatchTimer();
                }
                else
                {
                    // mTimer is null after Dispose, so status changes made later only log and do
                    // not touch the timer.
                    if (mTimer != null)
                    {
                        Console.WriteLine("progress watch stopped");
                        mTimer.Stop();
                    }
                    else
                    {
                        Console.WriteLine("progress watch NULL");
                    }
                }
            }
        }

        // サーバ情報取得
        public void RequestServerInfoAsync()
        {
            // Reads the server configuration file asynchronously. The result arrives through
            // RequestServerInfoCompleted, raised here for early failures or later by
            // DownloadClient_DownloadFileCompleted. A call made while another request is running
            // returns without raising any event.
            App.Log(LogLevel.Info, TAG, "[RequestServerInfoAsync] called.");
            SoftwareUpdateUtility.DownloaderArgs.RequestServerInfoCompletedEventArgs arg = new SoftwareUpdateUtility.DownloaderArgs.RequestServerInfoCompletedEventArgs();

            lock (DownloaderStatusLock)
            {
                if (m_status != eStatus.Idle)
                {
                    Console.WriteLine("RequestServerInfoAsync(): not Idle status, exit (" + m_status.ToString() + ")");
                    return;
                }
            }

            // With no network interface available, the caller gets Err_ConnectServer immediately
            // without any URI lookup or login.
            if (IsNetworkError() == true)
            {
                App.Log(LogLevel.Info, TAG, "[RequestServerInfoAsync] Network error.");
                ChangeDownloaderStatus(eStatus.Idle);
                arg.Result = eResult.Err_ConnectServer;
                arg.Info = null;
                RequestServerInfoCompleted(arg);
                return;
            }

            try
            {
                Uri uri = m_UrlMan.GetUriForRequestServerInfo();

                // サーバ指定先取得
                string filePath; // ダウンロードファイル保存先

                if (uri != null)
                {
                    // 認証が必要ならログインしてCookieを取得
                    bool isLoggedIn = true;
                    // Login is attempted only for URLs that need the secure cookie, and only while
                    // no cookie container has been obtained yet. Once m_cc is set, it is reused by
                    // later requests without showing the login dialog again.
                    if (IsAuthInfoNeeded(uri.ToString()) && m_cc == null)
                    {
                        // Shows a modal login dialog and posts the credentials on this thread, so
                        // the call blocks until the user logs in or closes the dialog. A network
                        // exception from the login request is caught by the catch below and
                        // reported as Err_InfoGetFailed.
                        isLoggedIn = GetCookieForSecureSolvoRia();
                    }
                    if (!isLoggedIn)
                    {
                        ChangeDownloaderStatus(eStatus.Idle);
                        arg.Result = eResult.Err_ConnectServer;
                        arg.Info = null;
                        RequestServerInfoCompleted(arg);
                        return;
                    }

                    // サーバ情報ファイルパス取得
                    filePath = GetLocalServerInfoFilePath();

                    // The status must be set before the transfer starts. The completion handler
                    // uses it to decide which event to raise, and it also starts the 30-second
                    // stall timer.
                    ChangeDownloaderStatus(eStatus.GetServerInfo);
                    DoDownloadFileAsync(uri, filePath);
                }
                else
                {
                    App.Log(LogLevel.Info, TAG, "[RequestServerInfoAsync] uri is null.");
                    ChangeDownloaderStatus(eStatus.Idle);
                    arg.Result = eResult.Err_InfoGetFailed;
                    arg.Info = null;
                    RequestServerInfoCompleted(arg);
                }
            }
            catch (Exception e)
            {
                // Any exception while resolving the URI, logging in or starting the transfer
                // returns to Idle and reports Err_InfoGetFailed, so the caller always gets a
                // completion event once the Idle check has passed.
                App.Log(LogLevel.Info, TAG, "[RequestServerInfoAsync] Exception : " + e.ToString());
                ChangeDownloaderStatus(eStatus.Idle);
                arg.Result = eResult.Err_InfoGetFailed;
                arg.Info = null;
                RequestServerInfoCompleted(arg);
            }
        }


        // アプリ情報リスト取得
        public void RequestSoftwareInfoAsync(String url, String date)
        {
            // Fetches the software catalogue for the given url and date through the same flow as
            // RequestServerInfoAsync. Completion is reported through RequestSoftwareInfoCompleted,
            // which on success carries both the software list and the FilterInfo.
            SoftwareUpdateUtility.DownloaderArgs.RequestSoftwareInfoCompletedEventArgs arg = new SoftwareUpdateUtility.DownloaderArgs.RequestSoftwareInfoCompletedEventArgs();
            lock (DownloaderStatusLock)
            {
                if (m_status != eStatus.Idle)
                {
                    Console.WriteLine("RequestSoftwareInfoAsync(): not Idle status, exit (" + m_status.ToString() + ")");
                    return;
                }
            }

            if (IsNetworkError())
            {
                ChangeDownloaderStatus(eStatus.Idle);
                arg.Result = eResult.Err_ConnectServer;
                arg.Info = null;
                RequestSoftwareInfoCompleted(arg);
                return;
            }

            try
            {
                // The url and date are passed to the URL manager unchanged; a null URI from it is
                // reported below as Err_InfoGetFailed.
                Uri uri = m_UrlMan.GetUriForRequestSoftwareInfo(url, date);

                // アプリ情報リスト取得
                string filePath; // ダウンロードファイル保存先
                if (uri != null)
                {
                    // 認証が必要ならログインしてCookieを取得
                    bool isLoggedIn = true;
                    if (IsAuthInfoNeeded(uri.ToString()) && m_cc == null)
                    {
                        isLoggedIn = GetCookieForSecureSolvoRia();
                    }
                    if (!isLoggedIn)
                    {
                        ChangeDownloaderStatus(eStatus.Idle);
                        arg.Result = eResult.Err_ConnectServer;
                        arg.Info = null;
                        RequestSoftwareInfoCompleted(arg);
                        return;
                    }

                    // サーバ情報ファイルパス取得
                    filePath = GetLocalSoftwareInfoFilePath();

                    ChangeDownloaderStatus(eStatus.GetSoftwareInfo);
                    DoDownloadFileAsync(uri, filePath);
                }
                else
                {
                    App.Log(LogLevel.Info, TAG, "[RequestSoftwareInfoAsync] uri is null.");
                    ChangeDownloaderStatus(eStatus.Idle);
                    arg.Result = eResult.Err_InfoGetFailed;
                    arg.Info = null;
                    arg.FilterInfo = null;
                    RequestSoftwareInfoCompleted(arg);
                }
            }
            catch (Exception)
            {
                ChangeDownloaderStatus(eStatus.Idle);
                arg.Result = eResult.Err_InfoGetFailed;
                arg.Info = null;
                arg.FilterInfo = null;
                RequestSoftwareInfoCompleted(arg);
            }
        }

        // ファイルダウンロード
        public void RequestFileDownloadAsync(Dictionary<int, ServerInfoSoftware> softList)
        {
            // Starts a sequential download of the given entries. After the checks below, a worker
            // thread takes over and the caller returns immediately. Failures found before the
            // thread starts are reported synchronously through RequestFileDownloadCompleted on the
            // caller's thread.
            Console.WriteLine("RequestFileDownloadAsync() called");
            SoftwareUpdateUtility.DownloaderArgs.RequestFileDownloadCompletedEventArgs arg = new SoftwareUpdateUtility.DownloaderArgs.RequestFileDownloadCompletedEventArgs();

            lock (DownloaderStatusLock)
            {
                if (m_status != eStatus.Idle)
                {
                    Console.WriteLine("RequestFileDownloadAsync(): not Idle status, exit (" + m_status.ToString() + ")");
                    return;
                }
            }

            if (IsNetworkError())
            {
                ChangeDownloaderStatus(eStatus.Idle);
                arg.Result = eResult.Err_ConnectServer;
                RequestFileDownloadCompleted(arg);
                return;
            }

            // An empty list is reported as Cancel rather than Success, with no thread started.
            if (softList.Count == 0)
            {
                ChangeDownloaderStatus(eStatus.Idle);
                arg.Result = eResult.Cancel;
                RequestFileDownloadCompleted(arg);
                return;
            }

            // Checks disk space before any login or transfer, using the FileSize values declared
            // by the server entries.
            if (!IsDriveFreeSizeValid(softList))
            {
                ChangeDownloaderStatus(eStatus.Idle);
                arg.Result = eResult.Err_DriveFull;
                RequestFileDownloadCompleted(arg);
                return;
            }

            // 認証が必要ならログインしてCookieを取得
            bool isLoggedIn = true;
            // Login is needed if any entry's download URL needs it, and it is done once for the
            // whole batch here on the caller's thread. Unlike the info requests, exceptions from
            // the login request are turned into Err_ConnectServer.
            if (IsAuthInfoNeeded(softList) && m_cc == null)
            {
                try
                {
                    isLoggedIn = GetCookieForSecureSolvoRia();
                }
                catch (Exception)
                {
                    // ログイン通信の失敗は接続エラーとして完了通知する
                    isLoggedIn = false;
                }
            }
            if (!isLoggedIn)
            {
                ChangeDownloaderStatus(eStatus.Idle);
                arg.Result = eResult.Err_ConnectServer;
                RequestFileDownloadCompleted(arg);
                return;
            }

            if (m_DownloadingFileList != null)
            {
                m_DownloadingFileList.Clear();
            }

            // Copies the caller's entries into a SortedDictionary. Entries are later removed from
            // this copy, not from the caller's dictionary, and the copy is ordered by key, so keys
            // 3, 1, 2 are downloaded as 1, 2, 3.
            m_DownloadingFileList = new SortedDictionary<int, ServerInfoSoftware>(softList);
            m_DownloadingFile = new DownloadingFile();
            m_ProgressPercantageReported = 0;
            // Sets GetFileStart before the thread starts, because DoFileDownloadAsync exits at
            // once for any status outside the four file states.
            ChangeDownloaderStatus(eStatus.GetFileStart);

            // スレッド作成＆スタート
            Thread thread = new Thread(new ParameterizedThreadStart(DoFileDownloadAsync));
            // The worker thread is given the caller's UI culture, so any culture-dependent text
            // produced on that thread matches the caller's.
            thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            thread.Start(this);
        }

        // 中断要求
        public void RequestFileDownloadCancelAsync()
        {
            // Cancellation applies only to file downloads; in Idle or in either info state this
            // method does nothing.
            lock (DownloaderStatusLock)
            {
                if ((m_status == eStatus.Idle) || (m_status == eStatus.GetServerInfo) || (m_status == eStatus.GetSoftwareInfo))
                {
                    Console.WriteLine("RequestFileDownloadCancelAsync(): not Idle status, exit (" + m_status.ToString() + ")");
                    return;
                }
            }

            // ダウンロードを中断する (転送を始めるスレッドと競合しないようロック内で判定する)
            lock (DownloaderStatusLock)
            {
                // If a transfer is running, CancelAsync makes the completion handler see
                // e.Cancelled; in GetFileStart it moves to GetFileCancelled and starts a cleanup
                // thread.
                if (m_DownloadClient.IsBusy)
                {
                    Console.WriteLine("Call WebClient.CancelAsync()");
                    m_DownloadClient.CancelAsync();
                }
                else
                {
                    // With no transfer running, between files or before the worker has started
                    // one, only the status is changed. The next DoFileDownloadAsync run or
                    // completion callback sees GetFileCancelled and reports Cancel.
                    if ((m_status == eStatus.GetFileStart) || (m_status == eStatus.GetFileCompletedOneFile))
                    {
                        Console.WriteLine("Change status to cancelled");
                        ChangeDownloaderStatus(eStatus.GetFileCancelled);
                    }
                }
            }
        }


        /// <summary>
        /// Worker body run on a fresh thread for each step of a file download. It first consumes
        /// any pending outcome (one file completed, an error or a cancel), then, if entries remain,
        /// starts the transfer for the lowest remaining key. Everything runs under
        /// DownloaderStatusLock, so a cancel request or another worker cannot interleave. The
        /// thread ends as soon as the asynchronous transfer has been started.
        /// </summary>
        private void DoFileDownloadAsync(object parameter)
        {
            Console.WriteLine("DoFileDownloadAsync() - count: " + m_DownloadingFileList.Count);
            lock (DownloaderStatusLock)
            {
#region Thread action initialize
                // ファイルダウンロード時のステータスが正しいかどうか
                if ((m_status != eStatus.GetFileStart) &&
                    (m_status != eStatus.GetFileError) &&
                    (m_status != eStatus.GetFileCompletedOneFile) &&
                    (m_status != eStatus.GetFileCancelled))
                {
                    // スレッド終了
                    Console.WriteLine("DoFileDownloadAsync(): bad status, exit (" + m_status.ToString() + ")");
                    return;
                }
#endregion

                // A completed file is only counted as a success if it passes the size and MD5
                // check and can be moved to its final name. Otherwise the temporary file is
                // deleted and the whole batch ends with Err_SaveFailed, leaving the remaining
                // entries undone.
                if (m_status == eStatus.GetFileCompletedOneFile)
                {
#region Process Complete
                    // 成功/失敗処理を行う
                    bool isSuccess = false;
                    string out_folder = string.Empty;
                    string out_filename = string.Empty;
                    if (IsDownLoadFileValid() == true)
                    {
                        // 保存最終処理 world like this => fileName.xxx.dling -(async)-> fileName.xxx(1) or fileName.xxx
                        isSuccess = SaveFileByCorrectName(out out_folder, out out_filename);
                    }

                    if (isSuccess == true)
                    {
                        // 正常終了
                        DateTime adddate = DateTime.Now;
                        // The history entry records the local time as a 14-digit string built by
                        // FormatDate, together with the final file name, which may carry a "(n)"
                        // suffix, and the folder.
                        string entryDate = FormatDate(adddate);

                        // 履歴アップデート
                        HistoryInfoUtil.UpdateHistoryInfo(
                            new HistoryInfo(
                                m_DownloadingFile.SoftInfo.p_szAppTag,
                                m_DownloadingFile.SoftInfo.p_szDisplayName,
                                m_DownloadingFile.SoftInfo.p_szVersionNumber,
                                entryDate,
                                out_filename,
                                out_folder
                                )
                        );

                        // 進捗報告
                        DownloaderArgs.RequestFileDownloadProgressChangedEventArgs arg = new SoftwareUpdateUtility.DownloaderArgs.RequestFileDownloadProgressChangedEventArgs();
                        // The 100% report uses the server-declared FileSize for both byte counts;
                        // the verification above has already confirmed that it matches the length
                        // on disk.
                        arg.Index = m_DownloadingFile.Index;
                        arg.Percentage = 100;
                        arg.ReceivedByte = m_DownloadingFile.SoftInfo.FileSize;
                        arg.TotalByte = m_DownloadingFile.SoftInfo.FileSize;
                        RequestFileDownloadProgressChanged(arg);
                        // Removing the finished key moves the queue forward. If entries remain,
                        // execution falls through to the download block below, which starts the
                        // next file on this same thread.
                        m_DownloadingFileList.Remove(m_DownloadingFile.Index);
                        Console.WriteLine("DoFileDownloadAsync() - download complete: #" + m_DownloadingFile.Index + "");
                        // 解析
                        m_GATracker.TrackEvent(
                            m_DownloadingFile.SoftInfo.p_szDownloadUrl,
                            m_DownloadingFile.SoftInfo.p_szDisplayName,
                            m_DownloadingFile.SoftInfo.p_szAppTag,
                            m_DownloadingFile.SoftInfo.p_szVersionNumber);

                        if (m_DownloadingFileList.Count == 0)
                        {
                            // 全ファイルのダウンロード終了
                            Console.WriteLine("DoFileDownloadAsync() - all task finished");
                            // リソース解放
                            m_status = eStatus.Idle;
                            DownloaderArgs.RequestFileDownloadCompletedEventArgs arg2 = new SoftwareUpdateUtility.DownloaderArgs.RequestFileDownloadCompletedEventArgs();
                            arg2.Result = eResult.Success;
                            RequestFileDownloadCompleted(arg2);
                            return;
                        }
                    }
                    else
                    {
                        // ダウンロード保存に失敗
                        Console.WriteLine("DoFileDownloadAsync() - file save failed");
                        // ダウンロード残骸の削除
                        DeleteDownloadedTempFile();
                        // リソース解放
                        m_status = eStatus.Idle;
                        DownloaderArgs.RequestFileDownloadCompletedEventArgs arg = new SoftwareUpdateUtility.DownloaderArgs.RequestFileDownloadCompletedEventArgs();
                        arg.Result = eResult.Err_SaveFailed;
                        RequestFileDownloadCompleted(arg);
                        return;
                    }
#endregion
                }
                else if (m_status == eStatus.GetFileError)
                {
#region Process Error
                    Console.WriteLine("DoFileDownloadAsync() - GetFileError Exit");

                    // ダウンロード残骸の削除
                    DeleteDownloadedTempFile();

                    // リソース解放
                    m_status = eStatus.Idle;
                    DownloaderArgs.RequestFileDownloadCompletedEventArgs arg = new SoftwareUpdateUtility.DownloaderArgs.RequestFileDownloadCompletedEventArgs();
                    arg.Result = eResult.Err_DownloadFaild;
                    // A file transfer error is reported as Err_ConnectServer if the network has
                    // dropped by the time the error is processed, and as Err_DownloadFaild
                    // otherwise.
                    if (IsNetworkError() == true)
                    {
                        arg.Result = eResult.Err_ConnectServer;
                    }
                    RequestFileDownloadCompleted(arg);
                    return;
#endregion
                }
                else if (m_status == eStatus.GetFileCancelled)
                {
#region Process Cancel
                    Console.WriteLine("DoFileDownloadAsync() - GetFile Cancelled");

                    // ダウンロード残骸の削除
                    DeleteDownloadedTempFile();

                    // リソース解放
                    m_status = eStatus.Idle;
                    DownloaderArgs.RequestFileDownloadCompletedEventArgs arg = new SoftwareUpdateUtility.DownloaderArgs.RequestFileDownloadCompletedEventArgs();
                    arg.Result = eResult.Cancel;
                    RequestFileDownloadCompleted(arg);
                    return;
#endregion
                }

#region Process Download

                KeyValuePair<int, ServerInfoSoftware> pair = new KeyValuePair<int, ServerInfoSoftware>();

                // Takes only the first pair in key order, which is the smallest remaining key. The
                // loop breaks straight after the first element.
                foreach (KeyValuePair<int, ServerInfoSoftware> each in m_DownloadingFileList)
                {
                    pair = new KeyValuePair<int, ServerInfoSoftware>(each.Key, each.Value);
                    break;
                }

                // For example, a download URL whose path ends in "/files/setup.exe" saves to
                // "<work dir>/setup.exe.dling". The query string is not part of AbsolutePath, so
                // it does not affect the file name.
                Uri file_uri = new Uri(pair.Value.p_szDownloadUrl);
                string file_name = Path.GetFileName(file_uri.AbsolutePath);
                string temp_file_name = MakeTempFileName(file_name);
                string temp_file_path = Path.Combine(GetDownloadTempFolderPath(), temp_file_name);

                Console.WriteLine(pair.Value.p_szDisplayName + " - uri: " + file_uri.ToString() + " --> " + temp_file_path);

                // 今回ダウンロードするデータ情報を取得
                m_DownloadingFile = new DownloadingFile(pair.Key, pair.Value, temp_file_path, temp_file_name);

                try
                {
                    // Setting GetFileStart again restarts the stall timer and resets the reported
                    // percentage for this file.
                    ChangeDownloaderStatus(eStatus.GetFileStart);
                    DoDownloadFileAsync(file_uri, temp_file_path);
                }
                catch (Exception)
                {
                    // ダウンロード呼び出しに失敗
                    DownloaderArgs.RequestFileDownloadCompletedEventArgs arg = new SoftwareUpdateUtility.DownloaderArgs.RequestFileDownloadCompletedEventArgs();

                    // リソース解放
                    ChangeDownloaderStatus(eStatus.Idle);
                    arg.Result = eResult.Err_DownloadFaild;
                    RequestFileDownloadCompleted(arg);
                }
#endregion
            }
        }

        /// <summary>
        /// A file counts as valid only if three checks pass in order. It must exist at the
        /// temporary path, its length must equal the server's FileSize, and its MD5 hex string must
        /// equal p_szMD5. Any exception, including a null p_szMD5, yields false.
        /// </summary>
        private bool IsDownLoadFileValid()
        {
            Console.WriteLine("IsDownLoadFileValid() called");

            try
            {
                if (File.Exists(m_DownloadingFile.FilePath))
                {
                    System.Console.WriteLine("file exist ");
                    if (new FileInfo(m_DownloadingFile.FilePath).Length == m_DownloadingFile.SoftInfo.FileSize)
                    {
                        System.Console.WriteLine("file size OK " + m_DownloadingFile.SoftInfo.FileSize);
                        // String.Equals is ordinal and case-sensitive, and ComputeMD5Hash produces
                        // lower-case hex. A server value given in upper case therefore fails the
                        // check.
                        if (m_DownloadingFile.SoftInfo.p_szMD5.Equals(ComputeMD5Hash(m_DownloadingFile.FilePath)))
                        {
                            System.Console.WriteLine("MD5 OK " + m_DownloadingFile.SoftInfo.p_szMD5);
                            return true;

                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Moves the verified temporary file into the configured download folder under its server
        /// name without the ".dling" suffix. If that name is taken, a counter is added before the
        /// extension. On success the out parameters give the folder and the file name actually
        /// used; on failure both are empty strings.
        /// </summary>
        private bool SaveFileByCorrectName(out string out_folder, out string out_filename)
        {
            // 保存場所、保存ファイル名決定
            string downloadDirectory = GetDownloadFolderPath();
            string ServerFileName = Path.GetFileName(m_DownloadingFile.FilePath);
            string OrigSaveName = MakeOrigFileName(ServerFileName);
            string SaveFilePath = Path.Combine(downloadDirectory, OrigSaveName);
            // Up to 9999 numbered names are tried. For "setup.exe", the names tried are
            // "setup.exe", then "setup(1).exe", "setup(2).exe" and so on up to "setup(9999).exe".
            // If those all exist, SameCount reaches 10000 and the method returns false without
            // moving anything.
            int SameCount = 1;
            int CountLimit = 9999;
            bool tooManySameFileFound = false;
            out_folder = downloadDirectory;
            out_filename = OrigSaveName;
            while (File.Exists(SaveFilePath))
            {
                // 限度数以上なので跳ね除ける
                if (SameCount > CountLimit)
                {
                    tooManySameFileFound = true;
                    break;
                }

                // 拡張子を取得する
                String Ext = Path.GetExtension(OrigSaveName);

                //拡張子を除くファイル名を取得する
                String FileNoExt = Path.GetFileNameWithoutExtension(OrigSaveName);

                // Each candidate is built from OrigSaveName rather than from the previous
                // candidate, so the counter replaces the earlier one instead of stacking, as in
                // "setup(2).exe", not "setup(1)(2).exe".
                FileNoExt = FileNoExt + "(" + SameCount + ")" + Ext;

                // 新フルパス作成
                SaveFilePath = Path.Combine(downloadDirectory, FileNoExt);
                out_filename = FileNoExt;
                // カウントアップして続行
                SameCount++;
            }

            // 限度数以上と判断されたら
            if (tooManySameFileFound == true)
            {
                out_folder = string.Empty;
                out_filename = string.Empty;
                return false;
            }

            // 一時ファイルをリネーム
            try
            {
                // File.Move fails if a file appears at SaveFilePath after the existence check or
                // the source cannot be moved. That failure is reported as false and leaves the
                // temporary file in place for the caller's cleanup.
                File.Move(m_DownloadingFile.FilePath, SaveFilePath);
            }
            catch (Exception)
            {
                out_folder = string.Empty;
                out_filename = string.Empty;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes the current file's temporary path and swallows any exception. File.Delete does
        /// not throw for a missing file, so an already-moved or never-created file is harmless.
        /// </summary>
        private void DeleteDownloadedTempFile()
        {
            try
            {
                File.Delete(m_DownloadingFile.FilePath);
            }
            catch (Exception)
            {
            }
        }

        // DLが未完了だと消せないので、リトライ保証付きで削除
        private void DeleteDownloadedTempFileWithWait()
        {
            // Waits up to 10 × 300 ms = 3 s for the WebClient to stop using the file. If it is
            // still busy after ten checks, the loop ends without deleting anything.
            int retry_count = 10;
            try
            {
                while (retry_count > 0)
                {
                    if (m_DownloadClient.IsBusy)
                    {
                        // ファイルブロック防止
                        Thread.Sleep(300);
                        retry_count--;
                        System.Console.WriteLine("wait ( " + retry_count + " )");

                    }
                    else
                    {
                        DeleteDownloadedTempFile();
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the file's MD5 digest as lower-case hexadecimal, two characters per byte, so the
        /// 16-byte digest gives a 32-character string compared against the server's p_szMD5.
        /// </summary>
        private string ComputeMD5Hash(string path)
        {
            MD5 md5 = MD5.Create();
            using (FileStream fs = File.OpenRead(path))
            {
                return string.Concat(md5.ComputeHash(fs).Select(x => string.Format(@"{0:x2}", x)));
            }
        }

        // 履歴リスト取得
        public List<HistoryInfo> RequestHistory()
        {
            // Returns the history that DoFileDownloadAsync appends to after each successfully
            // saved file.
            return HistoryInfoUtil.GetHistoryInfo();
        }

        // ダウンロード経過
        // ダウンロード要求スレッドがさらに進捗取得のため起動するダウンロードスレッドにて処理する
        private void DownloadClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Any progress event counts as activity, including events from the info transfers: the
            // percentage is recorded and the stall timer restarted before the status check. Only
            // file downloads go on to raise progress events.
            lock (DownloaderStatusLock)
            {
                m_DownloadProgressCurrent = e.ProgressPercentage;
                RestartProgressWatchTimer();

                if (m_status != eStatus.GetFileStart)
                {
                    // ファイルダウンロードステータスでなければ処理しない
                    return;
                }
            }

            try
            {
                // リクエストから呼び出されたスレッドなのでイベント登録先はリクエスト
                if (0 == (e.ProgressPercentage % 1))
                {
                    // A report is raised only when the percentage rises above the last reported
                    // value, so repeated callbacks at 5, 5, 7 produce reports for 5 and 7 only.
                    if (e.ProgressPercentage > m_ProgressPercantageReported)
                    {
                        m_ProgressPercantageReported = e.ProgressPercentage;
                        System.Console.WriteLine("{0}% ({1}byte 中 {2}byte) ダウンロードが終了しました。", e.ProgressPercentage, e.TotalBytesToReceive, e.BytesReceived);

                        // 進捗報告
                        DownloaderArgs.RequestFileDownloadProgressChangedEventArgs arg = new DownloaderArgs.RequestFileDownloadProgressChangedEventArgs();
                        arg.Index = m_DownloadingFile.Index;
                        arg.Percentage = e.ProgressPercentage;
                        // Progress is capped at 99 here, so subscribers see 100% only from
                        // DoFileDownloadAsync after the file has been verified and saved.
                        if (e.ProgressPercentage == 100)
                        {
                            arg.Percentage = 99;    // DownloadFileCompletedが呼ばれたら100%になる仕様のため
                        }
                        arg.ReceivedByte = e.BytesReceived;
                        arg.TotalByte = e.TotalBytesToReceive;
                        RequestFileDownloadProgressChanged(arg);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        // サーバー情報取得完了
        // ダウンロードスレッド内でリクエストスレッドのイベントへ該当情報を通知する
        private void DownloadClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Routes every transfer outcome by the status recorded when the transfer started. Info
            // requests are finished here directly by parsing the file, returning to Idle and
            // raising their event. File transfers only set the next file state and start a
            // DoFileDownloadAsync thread, which takes the lock and does the work.
            eStatus localStatus;
            lock (DownloaderStatusLock)
            {
                localStatus = m_status;
            }

            // Idle here means the timeout handler or Dispose has already reported or abandoned
            // this transfer, so the cancellation they caused must not raise a second event.
            if(localStatus == eStatus.Idle)
            {
                Console.WriteLine("DownloadClient_DownloadFileCompleted() called. Already in idle, do nothing");
                return;
            }

            if (localStatus == eStatus.GetFileCancelled)
            {
                // 転送の終了と中断要求が重なった場合は、中断の後処理をスレッドで行う
                Thread cancelThread = new Thread(new ParameterizedThreadStart(DoFileDownloadAsync));
                cancelThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                cancelThread.Start(this);
                return;
            }

            // A cancelled info transfer is reported to its own event as Cancel. In this handler, a
            // cancelled file transfer becomes GetFileCancelled, and the worker thread deletes the
            // temp file and reports Cancel.
            if (e.Cancelled)
            {
                System.Console.WriteLine("キャンセルされました。");
                switch (localStatus)
                {
                #region case eStatus.GetServerInfo
                case eStatus.GetServerInfo:
                    ChangeDownloaderStatus(eStatus.Idle);
                    {
                        DownloaderArgs.RequestServerInfoCompletedEventArgs arg = new DownloaderArgs.RequestServerInfoCompletedEventArgs();
                        arg.Result = eResult.Cancel;
                        arg.Info = null;
                        // リクエスト元へイベント発行
                        RequestServerInfoCompleted(arg);
                    }
                    break;
                #endregion


                #region case eStatus.GetSoftwareInfo
                case eStatus.GetSoftwareInfo:
                    ChangeDownloaderStatus(eStatus.Idle);
                    {
                        DownloaderArgs.RequestSoftwareInfoCompletedEventArgs arg = new DownloaderArgs.RequestSoftwareInfoCompletedEventArgs();
                        arg.Result = eResult.Cancel;
                        arg.Info = null;
                        // リクエスト元へイベント発行
                        RequestSoftwareInfoCompleted(arg);
                    }
                    break;
                #endregion


                #region case eStatus.GetFileStart
                case eStatus.GetFileStart:
                    ChangeDownloaderStatus(eStatus.GetFileCancelled);
                    // スレッド作成＆スタート(処理中ファイルの削除、リソース解放のため作る)
                    Thread thread = new Thread(new ParameterizedThreadStart(DoFileDownloadAsync));
                    thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                    thread.Start(this);
                    break;
                #endregion

                default:
                    break;
                }
                return;
            }

            // Transfer errors for info requests return to Idle and report Err_ConnectServer when
            // the network is unavailable and Err_InfoGetFailed otherwise. File transfer errors are
            // handed to a worker as GetFileError.
            if (e.Error != null)
            {
                System.Console.WriteLine("エラー:{0}", e.Error.Message);
                switch(localStatus)
                {
                #region case eStatus.GetServerInfo
                case eStatus.GetServerInfo:
                    ChangeDownloaderStatus(eStatus.Idle);
                    {
                        DownloaderArgs.RequestServerInfoCompletedEventArgs arg = new DownloaderArgs.RequestServerInfoCompletedEventArgs();
                        arg.Result = eResult.Err_InfoGetFailed;
                        if (IsNetworkError() == true)
                        {
                            arg.Result = eResult.Err_ConnectServer;
                        }
                        arg.Info = null;
                        // リクエスト元へイベント発行
                        RequestServerInfoCompleted(arg);
                    }
                    break;
                #endregion


                #region case eStatus.GetSoftwareInfo
                case eStatus.GetSoftwareInfo:
                    ChangeDownloaderStatus(eStatus.Idle);
                    {
                        DownloaderArgs.RequestSoftwareInfoCompletedEventArgs arg = new DownloaderArgs.RequestSoftwareInfoCompletedEventArgs();
                        arg.Result = eResult.Err_InfoGetFailed;
                        if (IsNetworkError() == true)
                        {
                            arg.Result = eResult.Err_ConnectServer;
                        }
                        arg.Info = null;
                        // リクエスト元へイベント発行
                        RequestSoftwareInfoCompleted(arg);
                    }
                    break;
                #endregion


                #region case eStatus.GetFileStart
                case eStatus.GetFileStart:
                    ChangeDownloaderStatus(eStatus.GetFileError);
                    // スレッド作成＆スタート
                    Thread thread = new Thread(new ParameterizedThreadStart(DoFileDownloadAsync));
                    thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                    thread.Start(this);
                    break;
                #endregion

                default:
                    break;
                }
                return;
            }

            // 成功
            System.Console.WriteLine("ダウンロードが完了しました。(" + localStatus.ToString() + ")");
            // A successful transfer still has to be parsed. For info requests a missing file or a
            // parse exception becomes Err_DownloadFaild, and in every case the temporary info file
            // is deleted in the finally block after the event has been raised.
            switch (localStatus)
            {
            #region case eStatus.GetServerInfo
            case eStatus.GetServerInfo:
                {
                    DownloaderArgs.RequestServerInfoCompletedEventArgs arg = new DownloaderArgs.RequestServerInfoCompletedEventArgs();
                    ServerInfoSystem result = new ServerInfoSystem();
                    string filename = GetLocalServerInfoFilePath();
                    if(!File.Exists(filename))
                    {
                        // 失敗してなければこっちにあるはず
                        ChangeDownloaderStatus(eStatus.Idle);
                        arg.Result = eResult.Err_DownloadFaild;
                        arg.Info = null;
                        // リクエスト元へイベント発行
                        RequestServerInfoCompleted(arg);
                        return;
                    }

                    // Idle is set before the event is raised, so a subscriber can issue the next
                    // request, such as RequestSoftwareInfoAsync, from inside its handler without
                    // being rejected by the Idle check.
                    try
                    {
                        // ステータスを戻す
                        ChangeDownloaderStatus(eStatus.Idle);

                        // コンフィグ読み取り
                        ServerInfoBase.LoadFromFile(ref result, filename);

                        // サーバー情報を通知
                        arg.Result = eResult.Success;
                        // Info receives the Clone() of the parsed object. The handler runs before
                        // the finally block deletes the source file.
                        arg.Info = (ServerInfoSystem)result.Clone();

                        // リクエスト元へイベント発行
                        System.Console.WriteLine("reporting");
                        RequestServerInfoCompleted(arg);
                        System.Console.WriteLine("reported");
                    }
                    catch (Exception)
                    {
                        ChangeDownloaderStatus(eStatus.Idle);
                        arg.Result = eResult.Err_DownloadFaild;
                        arg.Info = null;
                        RequestServerInfoCompleted(arg);
                        return;
                    }
                    finally
                    {
                        // 一時ファイルを初めから掃除しておく
                        File.Delete(filename);
                    }
                }

                break;
                #endregion


            #region case eStatus.GetSoftwareInfo
            case eStatus.GetSoftwareInfo:
                {
                    DownloaderArgs.RequestSoftwareInfoCompletedEventArgs arg = new DownloaderArgs.RequestSoftwareInfoCompletedEventArgs();
                    // Info starts as an empty list and is filled only with entries that have a
                    // non-empty p_szAppTag. A catalogue with no tagged entries therefore succeeds
                    // with an empty list, not null.
                    arg.Info = new List<ServerInfoSoftware>();

                    List<ServerInfoSoftware> result = new List<ServerInfoSoftware>();
                    List<SeriesInfo> filterResult = new List<SeriesInfo>();

                    string filename = GetLocalSoftwareInfoFilePath();
                    if (!File.Exists(filename))
                    {
                        // 失敗してなければこっちにあるはず
                        ChangeDownloaderStatus(eStatus.Idle);
                        arg.Result = eResult.Err_DownloadFaild;
                        arg.Info = null;
                        arg.FilterInfo = null;
                        RequestSoftwareInfoCompleted(arg);
                        return;
                    }

                    try
                    {
                        // ステータスを戻す
                        ChangeDownloaderStatus(eStatus.Idle);

                        // コンフィグ読み取り
                        ServerInfoBase.LoadFromFileAsList(ref result, filename);
                        // The filter information is read from the same downloaded file as the
                        // software list, so both come from one response.
                        FilterInfo filter = FilterInfo.LoadFromFile(filename);

                        // アプリ情報を通知
                        arg.Result = eResult.Success;
                        foreach (ServerInfoSoftware s in result)
                        {
                            if (!string.IsNullOrEmpty(s.p_szAppTag))
                            {
                                arg.Info.Add((ServerInfoSoftware)s.Clone());
                            }
                        }
                        arg.FilterInfo = filter;

                        // リクエスト元へイベント発行
                        RequestSoftwareInfoCompleted(arg);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Exception: " + ex.ToString());
                        ChangeDownloaderStatus(eStatus.Idle);
                        arg.Result = eResult.Err_DownloadFaild;
                        arg.Info = null;
                        arg.FilterInfo = null;
                        RequestSoftwareInfoCompleted(arg);
                        return;
                    }
                    finally
                    {
                        // 一時ファイルを初めから掃除しておく
                        File.Delete(filename);
                    }
                }
                break;
            #endregion


            #region case eStatus.GetFileStart
            // A finished file transfer is not verified here. GetFileCompletedOneFile is set, which
            // also stops the stall timer, and a new worker thread checks, saves and records the
            // file, then starts the next one.
            case eStatus.GetFileStart:
                ChangeDownloaderStatus(eStatus.GetFileCompletedOneFile);
                // スレッド作成＆スタート
                Thread thread = new Thread(new ParameterizedThreadStart(DoFileDownloadAsync));
                thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                thread.Start(this);
                break;
            #endregion

            default:
                // エラー
                break;
            }
        }

        /// <summary>
        /// The two info files land at fixed names in the work directory, so each request overwrites
        /// the file left by the previous one of the same kind.
        /// </summary>
        private string GetLocalServerInfoFilePath()
        {
            return Path.Combine(DownloaderWorkDir.WorkDirectory, Common.szSystemInfoXMLFileName);
        }

        private string GetLocalSoftwareInfoFilePath()
        {
            return Path.Combine(DownloaderWorkDir.WorkDirectory, Common.szSoftwareInfoXMLFileName);
        }

        /// <summary>
        /// Read from the settings on every call, so a changed download folder takes effect on the
        /// next save and the next space check.
        /// </summary>
        private string GetDownloadFolderPath()
        {
            return SettingUtils.GetSettings().DownloadFolderPath;
        }

        /// <summary>
        /// Temporary ".dling" files share the work directory with the downloaded info files.
        /// </summary>
        private string GetDownloadTempFolderPath()
        {
            return DownloaderWorkDir.WorkDirectory;
        }

        private string MakeTempFileName(string fileName)
        {
            return ChangeFileName(true, fileName);
        }

        private string MakeOrigFileName(string fileName)
        {
            return ChangeFileName(false, fileName);
        }

        /// <summary>
        /// A null name passes through as null. Adding appends the suffix, and removing uses
        /// Replace, so "setup.exe.dling" becomes "setup.exe".
        /// </summary>
        private string ChangeFileName(bool addTemp, string fileName)
        {
            if (fileName == null)
            {
                return null;
            }

            if (addTemp)
            {
                return fileName + m_szDownloadingFileTempSuffix;
            }

            return fileName.Replace(m_szDownloadingFileTempSuffix, "");
        }
        /// <summary>
        /// Checks two drives separately. The temp drive must have more free space than the largest
        /// single file, since each file leaves the work directory once it is saved. The download
        /// drive must have more free space than all files together. For sizes of 100 and 300 bytes,
        /// the temp drive needs more than 300 free and the download drive more than 400. Any
        /// exception, such as an empty path root, yields false.
        /// </summary>
        private bool IsDriveFreeSizeValid(Dictionary<int, ServerInfoSoftware> softList)
        {
            long total = 0;
            long max = 0;
            try
            {
                foreach (ServerInfoSoftware s in softList.Values)
                {
                    total += s.FileSize;
                    if (max < s.FileSize)
                    {
                        max = s.FileSize;
                    }
                }

                // ダウンロード時のドライブをチェックする (最大ファイル分だけあればOKなはず)
                string sRoot = Path.GetPathRoot(GetDownloadTempFolderPath());
                // The drive is chosen from the first character of the path root, such as "C" from
                // "C:\".
                string sDrive = sRoot.Substring(0, 1);

                DriveInfo drive = new DriveInfo(sDrive);
                if (drive.IsReady == true)
                {
                    long freeSize = drive.TotalFreeSpace;
                    // Equal free space fails. With a largest file of 300 bytes, 300 free is
                    // rejected and 301 is accepted.
                    if (freeSize <= max)
                    {
                        return false;
                    }
                    Console.WriteLine("IsDriveFreeSizeValid() Max: " + max + " / temp Free: " + freeSize + " -> OK");
                }
                else
                {
                    return false;
                }

                // ファイル保存先のドライブサイズが十分かどうか
                sRoot = Path.GetPathRoot(GetDownloadFolderPath());

                Console.WriteLine("sRoot: " + sRoot);
                sDrive = sRoot.Substring(0, 1);
                // When the download folder's root does not start with a letter, as with a UNC root
                // beginning with a backslash, the size check is skipped and the method returns
                // true.
                if (!IsDriveLetterVaild(Convert.ToChar(sDrive)))
                {
                    Console.WriteLine("Drive letter: *" + sDrive + "* should be network path. Skip size check");
                    return true;
                }
                drive = new DriveInfo(sDrive);
                Console.WriteLine("Drive: " + sDrive);
                if (drive.IsReady == true)
                {
                    long freeSize = drive.TotalFreeSpace;
                    // If the drive is not ready or its free space is at or below the total, the
                    // method falls through to false.
                    if (freeSize > total)
                    {
                        Console.WriteLine("IsDriveFreeSizeValid() Total: " + total + " / free: " + freeSize + " -> OK");
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Accepts only ASCII letters a–z and A–Z; any other character is treated as a non-drive
        /// root by IsDriveFreeSizeValid.
        /// </summary>
        private bool IsDriveLetterVaild(char c)
        {
            return ('a' <= c && c <= 'z' || 'A' <= c && c <= 'Z');
        }

        /// <summary>
        /// Produces local time as yyyyMMddHHmmss with zero padding and no separators, always 14
        /// characters for four-digit years, so history entries sort correctly as strings.
        /// </summary>
        private string FormatDate(DateTime dt)
        {
            string year = string.Format("{0:D4}", dt.Year);
            string month = string.Format("{0:D2}", dt.Month);
            string day = string.Format("{0:D2}", dt.Day);
            string hour = string.Format("{0:D2}", dt.Hour);
            string minute = string.Format("{0:D2}", dt.Minute);
            string second = string.Format("{0:D2}", dt.Second);

            string entryDate = year + month + day + hour + minute + second;
            return entryDate;
        }

        /// <summary>
        /// Only asks whether any network interface is reported as available; it does not test
        /// whether the server can be reached.
        /// </summary>
        private bool IsNetworkError()
        {
            bool result = false;
            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                result = true;
            }

            return result;
        }

        #region IDisposable メンバ

        /// <summary>
        /// Stops and detaches the timer first, so a stall cannot be reported during teardown. It
        /// then sets Idle, which makes the completion handler ignore the cancellation that follows,
        /// cancels any running transfer and disposes the client.
        /// </summary>
        public void Dispose()
        {
            if(mTimer != null)
            {
                mTimer.Stop();
                mTimer.Elapsed -= OnElapsed_DownloadProgressWatch;
                mTimer = null;
            }

            ChangeDownloaderStatus(eStatus.Idle);
            if (m_DownloadClient.IsBusy)
            {
                Console.WriteLine("Call WebClient.CancelAsync()");
                m_DownloadClient.CancelAsync();
            }
            m_DownloadClient.Dispose();
            // Called after the client is disposed. It waits while IsBusy is still true and then
            // deletes the current file's temporary path, if any.
            DeleteDownloadedTempFileWithWait();
        }

        #endregion

        /// <summary>
        /// Resets both counters to 0 and restarts the countdown, so a full 30 seconds must pass
        /// from this call before Elapsed fires.
        /// </summary>
        private void RestartProgressWatchTimer()
        {
            m_DownloadProgressCurrent = 0;
            m_DownloadProgressLast = 0;

            if (mTimer != null)
            {
                mTimer.Stop();
                mTimer.Start();
            }
        }

        /// <summary>
        /// Runs on a timer thread after 30 seconds without a restart. If the progress counters
        /// differ it treats the transfer as still moving and waits another interval. Otherwise it
        /// sets Idle, raises the failure event matching the recorded status, cancels the transfer
        /// and deletes its temporary file. Exceptions are only logged.
        /// </summary>
        private void OnElapsed_DownloadProgressWatch(object sender, EventArgs e)
        {
            try
            {
                mTimer.Stop();

                // 指定秒の間にdownload progressChangedが変更されていなければタイムアウト判定
                string logStr = "";
                eStatus localStatus;
                lock (DownloaderStatusLock)
                {
                    localStatus = m_status;
                    logStr = "[OnElapsed_DownloadProgressWatch] activated(timeout). - " + localStatus.ToString();
                    logStr += " - last: " + m_DownloadProgressLast.ToString() + ", current: " + m_DownloadProgressCurrent.ToString();
                }
                App.Log(LogLevel.Info, TAG, logStr);
                Console.WriteLine(logStr);

                lock (DownloaderStatusLock)
                {
                    // On the first tick after a restart, last is 0, so any recorded non-zero
                    // percentage counts as movement. Once last has been updated, an unchanged
                    // value on the next tick is treated as a stall.
                    if (m_DownloadProgressCurrent != m_DownloadProgressLast)
                    {
                        System.Console.WriteLine("Download is ongoing, continue");
                        m_DownloadProgressLast = m_DownloadProgressCurrent;
                        mTimer.Start();
                        return;
                    }
                }

                System.Console.WriteLine("OnElapsed_DownloadProgressWatch, report error - " + localStatus.ToString());
                // File downloads that stall are reported directly as Err_DownloadFaild from here,
                // not through a worker thread, and the rest of the queue is not attempted.
                // Statuses other than the three transfer states raise nothing.
                switch (localStatus)
                {
                    #region case eStatus.GetServerInfo
                    case eStatus.GetServerInfo:
                        {
                            DownloaderArgs.RequestServerInfoCompletedEventArgs arg = new DownloaderArgs.RequestServerInfoCompletedEventArgs();
                            // いったん換えしてから
                            System.Console.WriteLine("before idle");

                            ChangeDownloaderStatus(eStatus.Idle);

                            System.Console.WriteLine("after idle");
                            arg.Result = eResult.Err_InfoGetFailed;
                            arg.Info = null;
                            RequestServerInfoCompleted(arg);
                        }
                        break;
                    #endregion


                    #region case eStatus.GetSoftwareInfo
                    case eStatus.GetSoftwareInfo:
                        {
                            DownloaderArgs.RequestSoftwareInfoCompletedEventArgs arg = new DownloaderArgs.RequestSoftwareInfoCompletedEventArgs();
                            ChangeDownloaderStatus(eStatus.Idle);
                            arg.Result = eResult.Err_InfoGetFailed;
                            arg.Info = null;
                            RequestSoftwareInfoCompleted(arg);
                        }
                        break;
                    #endregion

                    #region case eStatus.GetFileStart
                    case eStatus.GetFileStart:
                        {
                            DownloaderArgs.RequestFileDownloadCompletedEventArgs arg = new DownloaderArgs.RequestFileDownloadCompletedEventArgs();
                            ChangeDownloaderStatus(eStatus.Idle);
                            arg.Result = eResult.Err_DownloadFaild;
                            RequestFileDownloadCompleted(arg);
                        }
                        break;
                        #endregion

                    default:
                        break;
                }
                // ダウンロード用WebClientを閉じるために、ここで通信をキャンセル
                if (m_DownloadClient.IsBusy)
                {
                    // The status is already Idle at this point, so the completion callback caused
                    // by this cancel returns early and no second completion event is raised.
                    System.Console.WriteLine("Call WebClient.CancelAsync()");
                    m_DownloadClient.CancelAsync();
                }

                // ダウンロード残骸の削除
                DeleteDownloadedTempFileWithWait();
            }
            catch (Exception ex)
            {
                Console.WriteLine("[OnElapsed_DownloadProgressWatch] exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Diagnostic only: logs which proxy, if any, the client would use for this URI and whether
        /// the URI bypasses it. Any exception, for example from a null Proxy, is swallowed so that
        /// logging never blocks a download.
        /// </summary>
        private void ConfirmProxyInfo(Uri uri)
        {
            try
            {
                App.Log(LogLevel.Info, TAG, "[RequestServerInfoAsync] URI: " + uri.ToString());
                var proxy = m_DownloadClient.Proxy;
                var proxyUri = proxy.GetProxy(uri);
                bool isByPassed = proxy.IsBypassed(uri);
                var strProxy = proxyUri == null ? "null" : proxyUri.ToString();
                string outStr = "Proxy URI: " + strProxy + " / bypassed: " + isByPassed.ToString();
                App.Log(LogLevel.Info, TAG, outStr);
                Console.WriteLine(outStr);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Decides by a fixed URL prefix using String.StartsWith, which is case-sensitive. Both the
        /// login step and the cookie selection in DoDownloadFileAsync use this test.
        /// </summary>
        private bool IsAuthInfoNeeded(string url)
        {
            if (url.StartsWith("https://secure.example"))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True if any entry's download URL needs authentication. An exception while checking, such
        /// as a null URL, yields false.
        /// </summary>
        private bool IsAuthInfoNeeded(Dictionary<int, ServerInfoSoftware> softList)
        {
            try
            {
                foreach(ServerInfoSoftware s in softList.Values)
                {
                    if (IsAuthInfoNeeded(s.p_szDownloadUrl))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {

            }
            return false;
        }
        /// <summary>
        /// The cookie container is set or cleared before every transfer. The same client therefore
        /// sends login cookies only to URLs that need authentication and never carries them over to
        /// other hosts.
        /// </summary>
        private void DoDownloadFileAsync(Uri uri, string filePath)
        {
            // プロキシ情報確認
            ConfirmProxyInfo(uri);
            // ダウンロード
            if (IsAuthInfoNeeded(uri.ToString()))
            {
                m_DownloadClient.CookieContainer = m_cc;
                Console.WriteLine("[DoDownloadFileAsync] Set CookieContainer");
            }
            else
            {
                m_DownloadClient.CookieContainer = null;
                Console.WriteLine("[DoDownloadFileAsync] Clear CookieContainer");
            }
            m_DownloadClient.DownloadFileAsync(uri, filePath);
        }

        /// <summary>
        /// Cookie container from the last successful login. A null value means the request methods
        /// must log in before fetching an authenticated URL; it is cleared only when a login
        /// attempt is cancelled.
        /// </summary>
        private CookieContainer m_cc = null;

        /// <summary>
        /// Repeats a login dialog and form post until the response page shows the success title
        /// (returns true) or the dialog returns false (returns false and clears the cookies).
        /// Because it shows a modal dialog, it must run on a thread able to host UI. Exceptions
        /// from the HTTP request are not caught here and reach the caller.
        /// </summary>
        private bool GetCookieForSecureSolvoRia()
        {
            // ログインに成功するかキャンセルされるまで繰り返す
            while (true)
            {
                LoginInformationWindow dialog = new LoginInformationWindow();
                bool? dr = dialog.ShowDialog();
                // Only an explicit false ends the loop; any other dialog result continues to the
                // credential check.
                if (dr == false)
                {
                    // 設定画面を閉じた
                    break;
                }

                // An empty user name sends nothing and simply shows the dialog again.
                if (dialog.strUserName != null && dialog.strUserName.Length != 0)
                {
                    string userName = dialog.strUserName;
                    string password = dialog.strPassword;
                    string loginFormType = "pwd";

                    string strAuthUrl = @"https://secure.example/pkmslogin.form";

                    Hashtable paramencode = new Hashtable();
                    paramencode["username"] = userName;
                    paramencode["password"] = password;
                    paramencode["login-form-type"] = loginFormType;

                    // Builds the form body as key=value pairs, each ending in "&", with values
                    // escaped by Uri.EscapeDataString, so a user name "a b" becomes
                    // "username=a%20b&". Hashtable order is unspecified, so the field order may
                    // vary.
                    string loginParams = "";
                    foreach (string each in paramencode.Keys)
                    {
                        loginParams += String.Format("{0}={1}&", each, Uri.EscapeDataString(Convert.ToString(paramencode[each])));
                    }

                    // ASCIIのバイト配列に変換
                    Byte[] loginPostData = Encoding.ASCII.GetBytes(loginParams);

                    // #CookieContainerインスタンスの作成
                    CookieContainer objCookie = new CookieContainer();

                    // #WebRequestインスタンスの作成
                    HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(strAuthUrl);

                    // #GETメソッド・POSTメソッドの設定
                    objRequest.Method = "POST";

                    // #送信するデータの型の設定
                    objRequest.ContentType = "application/x-www-form-urlencoded";

                    // ContentLength must match the bytes written. The ASCII conversion keeps the
                    // length exact because escaping leaves only ASCII characters.
                    objRequest.ContentLength = loginPostData.Length;

                    // #CookieContainerを添付
                    objRequest.CookieContainer = objCookie;

                    // #POSTデータ書き込み用のStreamオブジェクトを取得する
                    Stream requestStream = objRequest.GetRequestStream();
                    try
                    {
                        // #Streamオブジェクトを介してPOSTデータを指定する
                        requestStream.Write(loginPostData, 0, loginPostData.Length);
                    }
                    finally
                    {
                        // #Streamオブジェクトを閉じる (書き込みに失敗しても閉じる)
                        requestStream.Close();
                    }

                    // #WebRequestの実行
                    WebResponse response = null;
                    Stream responseStream = null;
                    StreamReader reader = null;

                    try
                    {
                        // Any HTTP status that makes GetResponse throw ends the whole login
                        // attempt with an exception instead of showing the dialog again.
                        response = objRequest.GetResponse();

                        // #Streamオブジェクトの作成
                        responseStream = response.GetResponseStream();

                        // #文字コードを指定する
                        Encoding encoding = Encoding.GetEncoding("UTF-8");

                        // #Streamオブジェクトを使う
                        reader = new StreamReader(responseStream, encoding);

                        // #Webページの読み込み
                        string strPageHtml = reader.ReadToEnd();

                        // #成功メッセージを見つける
                        if (strPageHtml.Contains(@"<title>login success</title>"))
                        {
                            // Only a page containing the exact success title counts as a login. A
                            // page without it, such as a wrong password, falls through and the
                            // dialog is shown again.
                            m_cc = objCookie;
                            Console.WriteLine("[SetCookieForSecureSolvoRia] Successfully Get CookieContainer");
                            return true;    // ログイン成功->リトライしない
                        }
                    }
                    finally
                    {
                        // #クローズ
                        if (reader != null)
                        {
                            reader.Close();
                        }
                        if (responseStream != null)
                        {
                            responseStream.Close();
                        }

                        if (response != null)
                        {
                            response.Close();
                        }
                    }
                }
            }
            // ログインがキャンセルされた
            m_DownloadClient.CookieContainer = null;
            Console.WriteLine("[SetCookieForSecureSolvoRia] Error in Set CookieContainer");
            // Both the client's container and the stored m_cc are cleared, so the next
            // authenticated request shows the login dialog again.
            m_cc = null;
            return false;
        }
    }
}
