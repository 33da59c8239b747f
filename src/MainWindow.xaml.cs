/*
 * Shows the software a server offers, compares each item with the local download history, and
 * downloads the items the user checks; it can also run hidden behind a tray icon. A server check
 * runs on a worker thread through the single Downloader, and each Downloader completion event is
 * re-posted to the UI thread before it touches controls. Success with a changed server date
 * fetches the software list. SetSoftInfoList then builds mSoftwareInfoItems, and
 * UpdateCategoryTabInfo publishes the current tab's subset as the SoftwareInfoItems resource that
 * the list, CheckAll and the Download button use. When the window is hidden it is in silent mode:
 * dialogs are suppressed and a failed check is retried after 30 minutes. In auto-downloader mode
 * the row tagged App.TagArg is picked and downloaded, unzipped and installed automatically, and
 * then the application shuts down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using SoftwareUpdateUtility.DownloaderArgs;

namespace SoftwareUpdateUtility
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : INotifyPropertyChanged, ICloneable
    {

        /// <summary>
        /// Measured in DateTime ticks of 100 ns, so 100,000,000 ticks is a 10-second window in
        /// which the seven Shift+clicks must land.
        /// </summary>
        private const long DebugAvailableTime = 100000000;
        /// <summary>
        /// Tick value at which the current click window ends; 0 makes the first click always open a
        /// new window.
        /// </summary>
        private long DebugAvailableTickCount = 0;
        /// <summary>
        /// Number of qualifying clicks counted inside the current window.
        /// </summary>
        private int DebugClickCount = 0;

        /// <summary>
        /// Seven left clicks with left Shift held, all within 10 seconds of the first, open the
        /// logger. Example: a click at time T sets the deadline to T+10 s and the count to 1, and
        /// the seventh click before the deadline calls App.ShowLogger. The deadline is then moved
        /// to that click's time, so the next click, with a later tick, starts a fresh window at
        /// count 1.
        /// </summary>
        private void TextBlockExplanation_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed &&
                            Keyboard.IsKeyDown(Key.LeftShift))
            {
                // Local wall-clock ticks; only differences against the stored deadline matter
                // here.
                var now = DateTime.Now.Ticks;
                if (now > this.DebugAvailableTickCount)
                {
                    this.DebugAvailableTickCount = now + DebugAvailableTime;
                    this.DebugClickCount = 0;
                }
                this.DebugClickCount++;
                // Compared with ==, so clicks 8 and later in the same window do nothing; the
                // window is reset below before that can happen.
                if (this.DebugClickCount == 7)
                {
                    App.ShowLogger();
                    this.DebugAvailableTickCount = now;
                }
            }
        }


        #region チェックボックスの添付プロパティ
        //ヘッダーのチェックを変更すると実行する
        public bool? CheckAll
        {
            get { return isCheckAll; }
            // A definite true or false that differs from the stored value is stored first and then
            // pushed to every visible row by SetCheckBoxValues. That call re-derives CheckAll
            // through checkBoxState, and because the value already matches, the nested set takes
            // the else branch and stops. Null, the mixed state, or an unchanged value is only
            // stored. Example: false to true stores true, checks all rows, the nested call
            // computes true and only stores it, and then both calls raise Notify.
            set
            {

                if (isCheckAll != value && value.HasValue)
                {
                    isCheckAll = value;
                    SetCheckBoxValues(value);

                }
                else
                    isCheckAll = value;

                // Raised on every set, even an unchanged one, so the header binding always
                // re-reads the value.
                Notify("CheckAll");
            }
        }
        #endregion
        #region コンストラクタ

        /// <summary>
        /// Tag written with every log entry from this window.
        /// </summary>
        private const string TAG = "MainUI";

        /// <summary>
        /// The single Downloader used for server info, software list, file download, cancel and
        /// history requests. Its events are attached in Initialize and detached in
        /// MainWindow_Closed after Dispose.
        /// </summary>
        private Downloader mDownloader = new Downloader();
        /// <summary>
        /// Server info from the last successful check. Null means nothing has been fetched yet or
        /// the last check failed, and CheckSoftwareListUpdate then always reports an update.
        /// </summary>
        private ServerInfoSystem mServerInfo;

        /// <summary>
        /// Download history keyed by app tag, rebuilt by SendRequestHistory and used to decide
        /// whether a server version is newer.
        /// </summary>
        private Dictionary<string, HistoryInfo> mHistoryInfoList = new Dictionary<string, HistoryInfo>();
        /// <summary>
        /// Full software list from the last successful list response. It is reused when the server
        /// date is unchanged and by FilterSoftInfoList to rebuild rows without a server request.
        /// </summary>
        private List<ServerInfoSoftware> mSoftList = new List<ServerInfoSoftware>();

        /// <summary>
        /// Number of files in the current download request; it caps mDownloadCnt.
        /// </summary>
        private int mDownloadTotal = 0;
        /// <summary>
        /// Number of files that have started reporting progress, shown as the "n" of "n/total".
        /// </summary>
        private int mDownloadCnt = 0;
        /// <summary>
        /// Row index of the file currently reporting progress. It starts at -1 so the first
        /// progress event, whose index is 0 or more, counts as a new file.
        /// </summary>
        private int mDownloadingIndex = -1;
        /// <summary>
        /// All rows that passed the history, hide-old and product filters. Each row's UiIndex
        /// equals its position here, which the progress handler relies on when it reads
        /// mSoftwareInfoItems[arg.Index].
        /// </summary>
        private ObservableCollection<SoftwareInfoAdapter> mSoftwareInfoItems;
        /// <summary>
        /// App tags downloaded in this session, which GetDownloaedStatus shows as complete. A tag
        /// is removed when it is queued again or when the server offers a newer version.
        /// </summary>
        private List<string> mDownloadedTagList = new List<string>();

        private System.Windows.Forms.NotifyIcon mNotifyIcon;
        private System.Windows.Forms.ContextMenuStrip mContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem mStripMenuOpen;
        private System.Windows.Forms.ToolStripMenuItem mStripMenuExit;
        /// <summary>
        /// True while a server check started at launch in silent mode, from the tray or by the
        /// retry timer is still running. DoMenuOpen starts a new check only while this is false.
        /// </summary>
        private bool mNotifyRequest;
        /// <summary>
        /// Retry timer for silent mode. It is created by RestartSilentTimer and stays null until
        /// the first failed silent check.
        /// </summary>
        private DispatcherTimer mDispatcherTimer;
        /// <summary>
        /// Set once the server's info message has been shown, so it appears at most once for the
        /// lifetime of this window.
        /// </summary>
        private bool mShowInfoMessage;

        /// <summary>
        /// Tag of the selected category tab. SetSoftInfoList resets it to "All", while
        /// FilterSoftInfoList keeps it.
        /// </summary>
        public string selectedTab = "All";
        /// <summary>
        /// The rows of the current tab after the manual filter. It is either a filtered copy or the
        /// mSoftwareInfoItems instance itself, and it is what the list, the Download button and
        /// CheckAll work on.
        /// </summary>
        private ObservableCollection<SoftwareInfoAdapter> softwareInfoCollection;
        private ObservableCollection<SoftwareInfoAdapter> tmpSoftwareInforItems = new ObservableCollection<SoftwareInfoAdapter>();
        /// <summary>
        /// The member names serve as resource keys for tab captions, as category strings compared
        /// with row categories, and, for All, as the default category of items that have none.
        /// </summary>
        private enum CATEGORY
        {
            All,
            Application,
            Driver,
            Firmware,
            Manual
        };
        /// <summary>
        /// Kind strings compared with row kinds; Binary is the default for items with no kind.
        /// </summary>
        private enum KIND
        {
            Binary,
            Manual
        };
        /// <summary>
        /// Backing field for CheckAll; null is the mixed state.
        /// </summary>
        private bool? isCheckAll = false;
        /// <summary>
        /// Category tab data bound to lstCategory; its IsChecked flags follow the selected tab.
        /// </summary>
        List<CategoryData> lstofTabItems = new List<CategoryData>();

        // とっても荒業かも
        public MainWindow()
        {
            App.Log(LogLevel.Info, TAG, "[MainWindow]Start.");
            // The collection is registered as a resource before InitializeComponent so that the
            // SoftwareInfoItems resource already exists when the XAML is loaded.
            mSoftwareInfoItems = new ObservableCollection<SoftwareInfoAdapter>();

            this.Resources["SoftwareInfoItems"] = mSoftwareInfoItems;
            InitializeComponent();

            // Runs after InitializeComponent because it reads and sets the filter checkboxes and
            // may hide the window.
            Initialize();
            App.Log(LogLevel.Info, TAG, "[MainWindow]Initialize complete.");

            // サイレントモード時はすぐに始める
            if (IsSilentMode())
            {
                // Initialize hides the window when App.SilentArg is set. A hidden window is what
                // counts as silent, so the first check starts here, while an interactive launch
                // starts it in MainWindow_ContentRendered.
                SendRequestServerInfo();
            }

            AddCategoryButton();
        }

        /// <summary>
        /// Normal mode gets one tab per CATEGORY value, with the caption looked up by the value's
        /// name in the configured language and the All tab pre-selected. Auto-downloader mode gets
        /// only one Update tab. In both cases the last tab is flagged with IslastItem.
        /// </summary>
        private void AddCategoryButton()
        {
            // Culture from the saved language setting; false means user overrides of that
            // culture's formats are not used.
            CultureInfo targetCulture = new CultureInfo(CultureResources.GetCultureName(SettingUtils.GetLanguageSetting()), false);
            if (!App.AUTODOWNLOADER)
            {
                foreach (CATEGORY item in Enum.GetValues(typeof(CATEGORY)))
                {
                    lstofTabItems.Add(new CategoryData
                    {
                        Content = SoftwareUpdateUtility.Properties.Resources.ResourceManager.GetString(item.ToString(), targetCulture),
                        TagItem = item.ToString()
                    });
                }
                // Select is used for its side effect and ToList forces it to run. The comparison
                // uses Properties.Resources.All, so a tab is pre-checked only when its caption
                // equals that string.
                lstofTabItems.Where(item => item.Content == SoftwareUpdateUtility.Properties.Resources.All).Select((CategoryData Item) =>
                {
                    Item.IsChecked = true;
                    return Item;
                }).ToList();
                // The last entry, Manual in normal mode, gets IslastItem.
                lstofTabItems[lstofTabItems.Count - 1].IslastItem = true;
            }
            else
            {
                lstofTabItems.Add(new CategoryData
                {
                    Content = SoftwareUpdateUtility.Properties.Resources.Update,
                    TagItem = "Update",
                    IslastItem = true
                });
            }
            // Bound only once; RefreshCategoryTab changes the flags and refreshes the items in
            // place.
            lstCategory.ItemsSource = lstofTabItems;
        }

        #endregion
        #region 画面イベントハンドラ

        /// <summary>
        /// 画面表示が完了時の処理
        /// </summary>
        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            // An interactive launch starts the first server check after the first render and
            // returns; the info message is shown later by the server-info handler. A silent launch
            // already sent its request in the constructor, so when the window is rendered after
            // being shown it is restored from minimized and the info message is shown.
            if (!App.SilentArg)
            {
                SendRequestServerInfo();
                return;
            }
            else if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }

            this.ShowInfoMessage();
        }



        /// <summary>
        /// 情報取得ボタンクリック時の処理
        /// </summary>
        private void ButtonUpdate_Click(object sender, RoutedEventArgs e)
        {
            App.Log(LogLevel.Info, TAG, "[ButtonUpdate_Click]UpDate Button Click.");
            // Emptying the list first means stale rows are never shown beside the progress panel
            // while the new check runs.
            ClearSoftInfoList();
            SendRequestServerInfo();
            // Resets the tab radio flags to All to match SetSoftInfoList, which selects the All
            // tab when the new list arrives.
            RefreshCategoryTab();
        }

        /// <summary>
        /// Clears every tab's IsChecked, sets it on the tab whose caption equals
        /// Properties.Resources.All, then refreshes lstCategory because the flags are changed on
        /// the items rather than by replacing the collection.
        /// </summary>
        private void RefreshCategoryTab()
        {
            this.lstofTabItems.Select(delegate (CategoryData Item)
            {
                Item.IsChecked = false;
                return Item;
            }).ToList();
            (from item in lstofTabItems
             where item.Content == Properties.Resources.All
             select item).Select(delegate (CategoryData Item)
             {
                 Item.IsChecked = true;
                 return Item;
             }).ToList();
            lstCategory.Items.Refresh();
        }


        /// <summary>
        /// ダウンロードボタンクリック時の処理
        /// </summary>
        private void ButtonDownLoad_Click(object sender, RoutedEventArgs e)
        {
            App.Log(LogLevel.Info, TAG, "[ButtonDownLoad_Click]Download Button Click.");
            // Reads softwareInfoCollection, the current tab's subset, so checked rows hidden by
            // another tab or by the manual filter are not downloaded. The query is deferred and is
            // evaluated by Count and again by the loop below.
            var targetTmpInfo = from p in softwareInfoCollection
                                where p.Check
                                select p;

            mDownloadTotal = targetTmpInfo.Count();
            // With nothing checked it only logs and returns; the UI state and counters are
            // unchanged.
            if (mDownloadTotal == 0)
            {
                App.Log(LogLevel.Info, TAG, "[ButtonDownLoad_Click]Download file is not selected.");
                return;
            }

            // If the download folder cannot be created, the download is not started and the UI
            // stays in its normal state.
            if (!Common.CreateDownloadFolder())
            {
                App.Log(LogLevel.Error, TAG, "[ButtonDownLoad_Click]Failed to create the save folder.");
                ShowMessage(Properties.Resources.MSG_FAILED_MAKE_FOLDER);
                return;
            }

            ProgressBar.Value = 0;
            mDownloadCnt = 0;
            // -1 makes the first progress event count as file 1 of mDownloadTotal.
            mDownloadingIndex = -1;

            SetEnableUI(UI_STATUS.DOWNLOADING);

            // Keyed by UiIndex, the row position in mSoftwareInfoItems. The progress handler uses
            // the event's Index on that same collection, so the keys must stay row positions. Add
            // would throw on a duplicate key, but SetSoftInfoList and FilterSoftInfoList give each
            // row a distinct index.
            var list = new Dictionary<int, ServerInfoSoftware>();
            foreach (var item in targetTmpInfo)
            {
                App.Log(LogLevel.Info, TAG, "[ButtonDownLoad_Click]UIIndex = " + item.UiIndex + " AppTag = " + item.Info.p_szAppTag + "  Name = " + item.Name);
                // Drops any earlier complete mark so GetDownloaedStatus does not report this item
                // as complete until it finishes again.
                mDownloadedTagList.Remove(item.Info.p_szAppTag);
                // Waiting rows that never start are blanked again by
                // RequestFileDownloadCompletedEvent.
                item.Status = Properties.Resources.S_WAITING;
                list.Add(item.UiIndex, item.Info);
            }

            // Returns straight away; progress and the result arrive through the download events.
            SendRequestDownload(list);
        }

        /// <summary>
        /// 保存先フォルダを開くボタンクリック時の処理
        /// </summary>
        private void ButtonOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            App.Log(LogLevel.Info, TAG, "[ButtonOpenFolder_Click]Open Save Folder Button Click.");
            // Process.Start with a directory path opens that folder in the shell. A missing folder
            // is created first, and the folder is opened only if that succeeds.
            var path = SettingUtils.GetSettings().DownloadFolderPath;
            if (System.IO.Directory.Exists(path))
            {
                System.Diagnostics.Process.Start(path);
            }
            else
            {
                if (Common.CreateDownloadFolder())
                {
                    System.Diagnostics.Process.Start(path);
                }
                else
                {
                    App.Log(LogLevel.Error, TAG, "[ButtonOpenFolder_Click]Failed to open the save folder.");
                    ShowMessage(Properties.Resources.MSG_FAILED_OPEN_FOLDER);
                }
            }
        }

        /// <summary>
        /// 設定ボタンクリック時の処理
        /// </summary>
        private void ButtonSetting_Click(object sender, RoutedEventArgs e)
        {
            App.Log(LogLevel.Info, TAG, "[ButtonSetting_Click]Settings Button Click.");
            var window = new SettingWindow();
            window.Owner = this;
            // Modal; the list is not rebuilt after the settings dialog closes.
            window.ShowDialog();
        }

        /// <summary>
        /// キャンセルボタンクリック時の処理
        /// </summary>
        private void ButtonProgressCancel_Click(object sender, RoutedEventArgs e)
        {
            App.Log(LogLevel.Info, TAG, "[ButtonProgressCancel_Click]Cancel Button Click.");
            // Cancellation is asynchronous; row statuses become Cancel when
            // RequestFileDownloadCompletedEvent reports the Cancel result.
            SendRequestCancel();
            if (App.AUTODOWNLOADER)
            {
                // In auto-downloader mode cancel also closes the window, because this window
                // exists only for that one download.
                this.Close();
            }
        }

        /// <summary>
        /// 画面終了時の処理
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // The Downloader is disposed and detached so that no completion event reaches this
            // closed window.
            mDownloader.Dispose();
            mDownloader.RequestServerInfoCompleted -= RequestServerInfoCompletedEvent;
            mDownloader.RequestSoftwareInfoCompleted -= RequestSoftwareInfoCompletedEvent;
            mDownloader.RequestFileDownloadProgressChanged -= RequestFileDownloadProgressChangedEvent;
            mDownloader.RequestFileDownloadCompleted -= RequestFileDownloadCompletedEvent;

            mNotifyIcon.MouseUp -= notifyIcon_MouseUp;
            mNotifyIcon.BalloonTipClicked -= notifyIcon_BalloonTipClicked;

            mStripMenuOpen.Click -= StripMenuOpen_Click;
            mStripMenuExit.Click -= StripMenuExit_Click;

            // The timer exists only after a silent check has failed at least once.
            if (mDispatcherTimer != null)
            {
                mDispatcherTimer.Stop();
                mDispatcherTimer.Tick -= DispatcherTimer_Tick;
            }

            // 破棄処理
            mStripMenuOpen.Dispose();
            mStripMenuExit.Dispose();
            mContextMenuStrip.Dispose();

            // The tray icon is hidden before Dispose so it is removed from the notification area
            // at once.
            mNotifyIcon.Visible = false;
            mNotifyIcon.Dispose();
            App.Log(LogLevel.Info, TAG, "[MainWindow_Closed]MainWindow Closed.");
        }

        #endregion
        #region イベントハンドラー

        /// <summary>
        /// 情報受信イベント
        /// </summary>
        internal void RequestServerInfoCompletedEvent(RequestServerInfoCompletedEventArgs arg)
        {
            // Raised on the Downloader's thread; the handler re-posts itself to the UI thread with
            // the same argument and returns, and the second call does the work.
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                    this.RequestServerInfoCompletedEvent(arg)));
            }
            else
            {
                App.Log(LogLevel.Info, TAG, "[RequestServerInfoCompletedEvent]Result = " + arg.Result);
                if (arg.Result == Downloader.eResult.Success)
                {
                    // Check controlxml is updated or not
                    if (CheckSoftwareListUpdate(arg.Info.p_szUpdateDate))
                    {
                        App.Log(LogLevel.Info, TAG, "[RequestServerInfoCompletedEvent]Infomation has been updated.");
                        // Stored before the list request because SendRequestSoftwareList reads the
                        // URL and date from mServerInfo and does nothing while it is null.
                        mServerInfo = arg.Info;
                        SendRequestSoftwareList();
                        ShowInfoMessage();
                    }
                    else
                    {
                        App.Log(LogLevel.Info, TAG, "[RequestServerInfoCompletedEvent]Infomation has not been updated.");

                        SetEnableUI(UI_STATUS.NORMAL);

                        // Rebuilds rows from the cached list against the history that
                        // SendRequestServerInfo reloaded, and tells the user when nothing is new.
                        // ShowMessage does nothing while the window is hidden.
                        if (!SetSoftInfoList(mSoftList))
                        {
                            ShowMessage(Properties.Resources.MSG_NO_UPDATE);
                        }

                        // This check is finished, so the tray Open action may start another.
                        mNotifyRequest = false;
                    }
                }
                else
                {
                    SetEnableUI(UI_STATUS.NORMAL);
                    // Clearing the server info makes the next check fetch the list again whatever
                    // date the server reports.
                    mServerInfo = null;

                    // サイレントモード
                    if (IsSilentMode())
                    {
                        // A hidden window shows no error; it schedules another check in 30 minutes
                        // instead.
                        RestartSilentTimer();
                    }
                    else
                    {
                        ShowServerErrorMessage(arg.Result);
                    }

                    mNotifyRequest = false;
                }
            }
        }


        /// <summary>
        /// ソフト情報受信イベント
        /// </summary>
        internal void RequestSoftwareInfoCompletedEvent(RequestSoftwareInfoCompletedEventArgs arg)
        {
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                    this.RequestSoftwareInfoCompletedEvent(arg)));
            }
            else
            {
                App.Log(LogLevel.Info, TAG, "[RequestSoftwareInfoCompletedEvent]Result = " + arg.Result);
                // On success the filter settings are reconciled with the filter info from the
                // server before the rows are rebuilt, because SetSoftInfoList reads those
                // settings.
                if (arg.Result == Downloader.eResult.Success)
                {
                    App.Log(LogLevel.Info, TAG, "[RequestSoftwareInfoCompletedEvent]Release file Count = " + arg.Info.Count);

                    var setting = FilterSettingUtil.GetFilterSetting();
                    // Check filterinfo is updated
                    if (setting.IsNeedResetSetting(arg.FilterInfo))
                    {
                        if (setting.FilterInfo.SeriesInfo.Count != 0)
                        {
                            ShowUpdatedFilterMessage();
                        }
                        this.CheckBoxUseProductFilter.IsChecked = false;
                        SetEnabledProductFilterButton(false);


                        setting.FilterInfo = arg.FilterInfo;
                        setting.UseFilter = false;
                        setting.IsCheckAll = true;

                        FilterSettingUtil.UpdateFilterSetting(setting);

                    }
                    else
                    {
                        // No series from the server means nothing can be filtered, so all products
                        // count as selected. Otherwise, with everything selected, the checked
                        // product names are refilled from the stored filter info before it is
                        // replaced on the next line.
                        if (arg.FilterInfo.SeriesInfo.Count == 0)
                        {
                            setting.IsCheckAll = true;
                        }
                        else if (setting.IsCheckAll)
                        {
                            setting.CheckedProductName = setting.FilterInfo.GetAllProductName();
                        }
                        setting.FilterInfo = arg.FilterInfo;
                        FilterSettingUtil.UpdateFilterSetting(setting);


                    }

                    // True when at least one kept row is new or has a newer version. mSoftList is
                    // set afterwards, but SetSoftInfoList works on the argument, so the order does
                    // not matter here.
                    var isupdate = SetSoftInfoList(arg.Info);
                    mSoftList = arg.Info;

                    // Passing the auto-downloader flag lets the NORMAL branch select the tagged
                    // item and start its download.
                    SetEnableUI(UI_STATUS.NORMAL, App.AUTODOWNLOADER);


                    if (IsSilentMode())
                    {
                        //check if manual alone
                        var lstofSoftItems = from item in mSoftwareInfoItems
                                             where item.Kind.Equals(KIND.Binary.ToString())
                                             select item;

                        // All returns true for an empty sequence. So when every Binary row, or no
                        // Binary row at all, already has a downloaded version and the saved
                        // ShowManual setting (the hide-manuals checkbox) is on, remaining updates
                        // count as none and no balloon is shown.
                        if (lstofSoftItems.All(elem => elem.DownloadedVersion != Properties.Resources.S_NOTDOWNLOADED) && setting.ShowManual == true)
                        {
                            isupdate = false;
                        }

                        // 更新の有無
                        if (isupdate)
                        {
                            // The tray tooltip keeps the found-update text after the balloon
                            // closes; the balloon is requested for 10000 ms.
                            mNotifyIcon.Text = Properties.Resources.S_APPNAME + "-" + Properties.Resources.MSG_FOUND_UPDATE;
                            mNotifyIcon.ShowBalloonTip(10000, Properties.Resources.S_APPNAME, Properties.Resources.MSG_FOUND_UPDATE, System.Windows.Forms.ToolTipIcon.Info);
                        }
                        else
                        {
                            // A hidden window with nothing new simply closes; MainWindow_Closed
                            // then tears down the tray icon and the Downloader.
                            this.Close();
                        }
                    }
                    else
                    {
                        if (!isupdate)
                        {
                            ShowMessage(Properties.Resources.MSG_NO_UPDATE);
                        }
                    }
                }
                else
                {
                    // An empty date cannot be parsed, so the next CheckSoftwareListUpdate returns
                    // true and the list is fetched again.
                    mServerInfo.p_szUpdateDate = "";
                    SetEnableUI(UI_STATUS.NORMAL, App.AUTODOWNLOADER);

                    // サイレントモード
                    if (IsSilentMode())
                    {
                        RestartSilentTimer();
                    }
                    else
                    {
                        ShowServerErrorMessage(arg.Result);
                    }
                }

                // Both success and failure end the pending check here.
                mNotifyRequest = false;
            }
        }

        /// <summary>
        /// ダウンロードイベント
        /// </summary>
        internal void RequestFileDownloadProgressChangedEvent(RequestFileDownloadProgressChangedEventArgs arg)
        {
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                    this.RequestFileDownloadProgressChangedEvent(arg)));
            }
            else
            {
                App.Log(LogLevel.Info, TAG, "[RequestFileDownloadProgressChangedEvent]Index = " + arg.Index + "  Percentage = " + arg.Percentage);
                // A new index means the next file has started. Example with three files at rows 4,
                // 7 and 9: the counter moves 1, 2, 3 as each first reports, and the cap keeps it
                // at most mDownloadTotal.
                if (mDownloadingIndex != arg.Index)
                {
                    mDownloadingIndex = arg.Index;
                    if (mDownloadCnt < mDownloadTotal)
                    {
                        mDownloadCnt++;
                    }
                }

                // 100 % marks the file as finished. The history is reloaded for later rebuilds,
                // the tag is marked complete, the row is unchecked so a second Download click
                // skips it, and the row's downloaded version becomes its latest version.
                if (arg.Percentage >= 100)
                {
                    SendRequestHistory();
                    SoftwareInfoAdapter item = mSoftwareInfoItems[arg.Index];
                    mDownloadedTagList.Add(item.Info.p_szAppTag);
                    item.Check = false;
                    item.Status = Properties.Resources.S_COMPLETE;
                    item.DownloadedVersion = item.LatestVersion;
                }
                else
                {
                    mSoftwareInfoItems[arg.Index].Status = Properties.Resources.S_DOWNLOADING;
                }

                // Placeholders are used out of order: {0} label, {3} percent, {1}/{2} counts,
                // giving for example "label: 40 % - 2/3". The bar shows the current file's
                // percentage, not the overall progress.
                TextBlockProgress.Text = string.Format("{0}: {3} % - {1}/{2}", Properties.Resources.S_PROGRESS, mDownloadCnt, mDownloadTotal, arg.Percentage);
                ProgressBar.Value = arg.Percentage;
            }
        }

        /// <summary>
        /// ダウンロード完了イベント
        /// </summary>
        internal void RequestFileDownloadCompletedEvent(RequestFileDownloadCompletedEventArgs arg)
        {
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                    this.RequestFileDownloadCompletedEvent(arg)));
            }
            else
            {
                App.Log(LogLevel.Info, TAG, "[RequestFileDownloadCompletedEvent]Result = " + arg.Result);
                // The UI is re-enabled for every result, including cancel and failure.
                SetEnableUI(UI_STATUS.NORMAL);
                if (arg.Result == Downloader.eResult.Success)
                {
                    if (!App.AUTODOWNLOADER)
                    {
                        ShowMessage(Properties.Resources.MSG_COMPLETED_DOWNLOAD);
                    }
                    else
                    {
                        // Be carefull using mSoftwareInfoItems Please. Sometimes Destroy
                        SoftwareInfoAdapter targetInfo = mSoftwareInfoItems.ToList().Find(swItem =>
                       swItem.Info.p_szAppTag.Equals(App.TagArg));

                        // The archive name is the file-name part of the download URL; it is
                        // unzipped inside the download folder, and the installer is run from there
                        // only if that succeeds.
                        if (Common.UnZip(System.IO.Path.GetFileName(targetInfo.Info.p_szDownloadUrl), SettingUtils.GetSettings().DownloadFolderPath))
                        {
                            string completemsg = Properties.Resources.MSG_COMPLETED_DOWNLOAD + "\r\n" + Properties.Resources.CUST_MSG_RUN_INSTALLER;
                            // When App.NeedExitArg is set, the completion message also names the
                            // downloaded item.
                            if (App.NeedExitArg)
                                completemsg = completemsg + " " + String.Format(Properties.Resources.CUST_MSG_COMPLETED_DOWNLOAD, targetInfo.Info.p_szDisplayName);

                            ShowMessage(completemsg);

                            if (!Common.RunInstaller(System.IO.Path.GetFileName(targetInfo.Info.p_szDownloadUrl), SettingUtils.GetSettings().DownloadFolderPath))
                                ShowMessage(Properties.Resources.CUST_MSG_FAILED_RUN_INSTALLER);
                        }
                        else
                        {
                            ShowMessage(Properties.Resources.MSG_FAILED_DOWNLOAD);
                        }

                        // Already on the UI thread, so Invoke runs the shutdown immediately, after
                        // the message boxes above have been closed.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            App.Current.Shutdown();
                        }));

                    }
                }
                else
                {
                    // Rows still marked as downloading get Cancel for a cancel result and Failed
                    // for any other error.
                    foreach (var item in
                        from p in mSoftwareInfoItems
                        where p.Status == Properties.Resources.S_DOWNLOADING
                        select p)
                    {
                        if (arg.Result == Downloader.eResult.Cancel)
                        {
                            item.Status = Properties.Resources.S_CANCEL;
                        }
                        else
                        {
                            item.Status = Properties.Resources.S_FAILED;
                        }
                    }
                }

                // Rows that were queued but never started return to a blank status for every
                // result.
                foreach (var item in
                    from p in mSoftwareInfoItems
                    where p.Status == Properties.Resources.S_WAITING
                    select p)
                {
                    item.Status = "";
                }

                // Success and Cancel show no error box; ShowServerErrorMessage shows nothing for
                // result codes it does not list.
                if (arg.Result != Downloader.eResult.Success && arg.Result != Downloader.eResult.Cancel)
                {
                    ShowServerErrorMessage(arg.Result);
                }
            }
        }


        /// <summary>
        /// 部分処理の初期設定を行う
        /// </summary>
        private void Initialize()
        {
            // リスナーを付ける
            mDownloader.RequestServerInfoCompleted += RequestServerInfoCompletedEvent;
            // Completion events can arrive on other threads; each handler re-posts itself to the
            // Dispatcher.
            mDownloader.RequestSoftwareInfoCompleted += RequestSoftwareInfoCompletedEvent;
            mDownloader.RequestFileDownloadProgressChanged += RequestFileDownloadProgressChangedEvent;
            mDownloader.RequestFileDownloadCompleted += RequestFileDownloadCompletedEvent;

            // タスクトレイアイコン設定
            var asm = System.Reflection.Assembly.GetEntryAssembly();
            mNotifyIcon = new System.Windows.Forms.NotifyIcon();
            mNotifyIcon.Icon = new Icon(asm.GetManifestResourceStream("SoftwareUpdateUtility.Images.NotifyIcon.ico"));
            mNotifyIcon.Visible = true;
            mNotifyIcon.MouseUp += notifyIcon_MouseUp;
            mNotifyIcon.BalloonTipClicked += notifyIcon_BalloonTipClicked;

            // コンテキストメニュー
            mContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            mStripMenuOpen = new System.Windows.Forms.ToolStripMenuItem();
            mStripMenuOpen.Text = Properties.Resources.S_OPEN;
            mStripMenuOpen.Click += StripMenuOpen_Click;

            mStripMenuExit = new System.Windows.Forms.ToolStripMenuItem();
            mStripMenuExit.Text = Properties.Resources.S_EXIT;
            mStripMenuExit.Click += StripMenuExit_Click;

            mContextMenuStrip.Items.Add(mStripMenuOpen);
            mContextMenuStrip.Items.Add(mStripMenuExit);

            // サイレントモード時
            if (App.SilentArg)
            {
                // A hidden window is what IsSilentMode tests. The request sent by the constructor
                // counts as pending, so a tray Open does not start a second check.
                this.Visibility = Visibility.Hidden;
                mNotifyRequest = true;
            }

            // The three filter checkboxes start from the saved filter settings.
            var setting = FilterSettingUtil.GetFilterSetting();
            this.CheckBoxUseProductFilter.IsChecked = setting.UseFilter;
            this.CheckBoxHideManuals.IsChecked = setting.ShowManual;
            this.CheckBoxHideOldItems.IsChecked = setting.HideOldItems;
        }

        /// <summary>
        /// サイレントモードか
        /// </summary>
        private bool IsSilentMode()
        {
            // Silent mode is defined only by the window being Hidden, so showing the window from
            // the tray ends silent mode at once.
            if (this.Visibility == Visibility.Hidden)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// ソフトリストの更新チェック
        /// </summary>
        /// <param name="newTime"></param>
        /// <returns></returns>
        private bool CheckSoftwareListUpdate(string newTime)
        {

            // Returns true when there is no earlier info, when either date is not a whole number,
            // or when the two numbers differ. Example: stored "100" and new "100" give false;
            // stored "" gives true because TryParse fails.
            bool update = false;

            if (mServerInfo == null)
            {
                update = true;
            }
            else
            {
                long newUpdateTime = 0;
                bool retParse = long.TryParse(newTime, out newUpdateTime);

                long oldUpdateTime = 0;
                bool retcompare = long.TryParse(mServerInfo.p_szUpdateDate, out oldUpdateTime);


                if (!retParse || !retcompare)
                {
                    update = true;
                }
                else if (oldUpdateTime != newUpdateTime)
                {
                    update = true;
                }
            }
            return update;
        }

        /// <summary>
        /// 情報の取得要求を行う
        /// </summary>
        private void SendRequestServerInfo()
        {
            // The progress panel is shown first; the request then runs on a new thread so the UI
            // stays responsive, and its result arrives through RequestServerInfoCompletedEvent.
            SetEnableUI(UI_STATUS.REQUEST_INFO);
            new Thread(() =>
            {
                App.Log(LogLevel.Info, TAG, "[SendRequestServerInfo] Call RequestServerInfoAsync().");
                mDownloader.RequestServerInfoAsync();
                App.Log(LogLevel.Info, TAG, "[SendRequestServerInfo] Accepted RequestServerInfoAsync().");
            })

            .Start();

            // History is reloaded synchronously on the calling thread while the server request
            // runs, so it is current when the list is rebuilt.
            SendRequestHistory();
        }

        /// <summary>
        /// ダウンロード履歴の取得要求を行う
        /// </summary>
        private void SendRequestHistory()
        {
            // The map is rebuilt from scratch; ToDictionary throws if two history entries share an
            // app tag.
            mHistoryInfoList.Clear();
            App.Log(LogLevel.Info, TAG, "[SendRequestHistory] Call RequestHistory().");
            List<HistoryInfo> list = mDownloader.RequestHistory();
            App.Log(LogLevel.Info, TAG, "[SendRequestHistory] Accepted RequestHistory(). History Size = " + list.Count);
            mHistoryInfoList = list.ToDictionary(data => data.p_szAppTag, data => data);
        }

        /// <summary>
        /// ダウンロードの要求を行う
        ///
        /// </summary>
        /// <param name="list">対象となるソフトリストのIndex,アドレスのリスト</param>
        private void SendRequestDownload(Dictionary<int, ServerInfoSoftware> list)
        {
            App.Log(LogLevel.Info, TAG, "[SendRequestDownload] Call RequestFileDownloadAsync(). Count = " + list.Keys.Count);
            // Returns once the request is accepted; progress and the result come back through the
            // Downloader events.
            mDownloader.RequestFileDownloadAsync(list);
            App.Log(LogLevel.Info, TAG, "[SendRequestDownload] Accepted RequestFileDownloadAsync().");
        }

        /// <summary>
        /// キャンセルの要求を行う
        /// </summary>
        private void SendRequestCancel()
        {
            App.Log(LogLevel.Info, TAG, "[SendRequestCancel] Call RequestFileDownloadCancelAsync().");
            // Returns at once; the cancelled result arrives through
            // RequestFileDownloadCompletedEvent.
            mDownloader.RequestFileDownloadCancelAsync();
            App.Log(LogLevel.Info, TAG, "[SendRequestCancel] Accepted RequestFileDownloadCancelAsync().");
        }

        /// <summary>
        /// ソフトリストの取得を要求する
        /// </summary>
        private void SendRequestSoftwareList()
        {
            // Does nothing while mServerInfo is null. The worker reads the URL and date from
            // mServerInfo when it runs, not when it is created.
            if (mServerInfo != null)
            {
                SetEnableUI(UI_STATUS.REQUEST_INFO);
                new Thread(() =>
                {
                    App.Log(LogLevel.Info, TAG, "[SendRequestSoftwareList] Call RequestSoftwareInfoAsync(). URL = " + mServerInfo.p_szServerUrl);
                    mDownloader.RequestSoftwareInfoAsync(mServerInfo.p_szServerUrl, mServerInfo.p_szUpdateDate);
                    App.Log(LogLevel.Info, TAG, "[SendRequestSoftwareList] Accepted. RequestSoftwareInfoAsync()");
                }).Start();
            }
        }

        /// <summary>
        /// Three UI states: NORMAL (all enabled), REQUEST_INFO (indeterminate progress with cancel
        /// disabled) and DOWNLOADING (determinate progress with only cancel enabled).
        /// </summary>
        private enum UI_STATUS
        {
            NORMAL,
            REQUEST_INFO,
            DOWNLOADING,
        }

        /// <summary>
        /// UIの利用可能・不可能を切り替える
        /// </summary>
        private void SetEnableUI(UI_STATUS mode, bool isAutoDownloader = false)
        {
            switch (mode)
            {
                case UI_STATUS.NORMAL:
                    ListViewPanel.IsEnabled = true;
                    CheckBoxHideOldItems.IsEnabled = true;
                    ButtonUpdate.IsEnabled = true;
                    ButtonDownLoad.IsEnabled = true;
                    ButtonOpenFolder.IsEnabled = true;
                    ButtonSetting.IsEnabled = true;
                    ButtonProgressCancel.IsEnabled = true;
                    ProgressPanel.Visibility = Visibility.Hidden;
                    CheckBoxUseProductFilter.IsEnabled = true;
                    SetEnabledProductFilterButton(true);
                    CheckBoxHideManuals.IsEnabled = true;
                    lstCategory.IsEnabled = true;

                    // In auto-downloader mode with a non-empty list, filters that could hide the
                    // target are locked and the third column is relabeled as the current version.
                    // The target row shows App.VerArg as its downloaded version, and then its
                    // download is started automatically.
                    if (mSoftList.Count != 0 & isAutoDownloader)
                    {
                        CheckBoxHideOldItems.IsEnabled = false;
                        CheckBoxUseProductFilter.IsEnabled = false;

                        gridview.Columns[2].Header = Properties.Resources.S_CURRENT_VERSION;
                        SoftwareInfoAdapter targetInfo = mSoftwareInfoItems.ToList().Find(swItem =>
                        swItem.Info.p_szAppTag.Equals(App.TagArg));

                        if (targetInfo != null)
                            targetInfo.DownloadedVersion = App.VerArg;

                        DownloadSoftware();
                    }

                    break;
                case UI_STATUS.REQUEST_INFO:
                    ListViewPanel.IsEnabled = false;
                    CheckBoxHideOldItems.IsEnabled = false;
                    ButtonUpdate.IsEnabled = false;
                    ButtonDownLoad.IsEnabled = false;
                    ButtonOpenFolder.IsEnabled = false;
                    ButtonSetting.IsEnabled = false;
                    ButtonProgressCancel.IsEnabled = false;
                    // The server checks cannot be cancelled, so the bar only shows activity.
                    ProgressBar.IsIndeterminate = true;
                    TextBlockProgress.TextAlignment = TextAlignment.Left;
                    TextBlockProgress.Text = Properties.Resources.MSG_GETTINGINFO;
                    ProgressPanel.Visibility = Visibility.Visible;
                    CheckBoxUseProductFilter.IsEnabled = false;
                    SetEnabledProductFilterButton(false);
                    CheckBoxHideManuals.IsEnabled = false;
                    lstCategory.IsEnabled = false;


                    break;
                case UI_STATUS.DOWNLOADING:
                    ListViewPanel.IsEnabled = false;
                    CheckBoxHideOldItems.IsEnabled = false;
                    ButtonUpdate.IsEnabled = false;
                    ButtonDownLoad.IsEnabled = false;
                    ButtonOpenFolder.IsEnabled = false;
                    ButtonSetting.IsEnabled = false;
                    ButtonProgressCancel.IsEnabled = true;
                    // A determinate bar, driven by the percentage in the progress events.
                    ProgressBar.IsIndeterminate = false;
                    TextBlockProgress.Text = "";
                    TextBlockProgress.TextAlignment = TextAlignment.Right;
                    ProgressPanel.Visibility = Visibility.Visible;
                    CheckBoxUseProductFilter.IsEnabled = false;
                    SetEnabledProductFilterButton(false);
                    CheckBoxHideManuals.IsEnabled = false;
                    lstCategory.IsEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// サーバー情報取得やファイルダウンロード時のエラーを通知する
        /// </summary>
        /// <param name="result">エラー結果</param>
        private void ShowServerErrorMessage(Downloader.eResult result)
        {
            // Maps download and server error codes to messages; any other code leaves msg empty
            // and nothing is shown.
            string msg = string.Empty;
            switch (result)
            {
                case Downloader.eResult.Err_DownloadFaild:
                    msg = Properties.Resources.MSG_FAILED_DOWNLOAD;
                    break;
                case Downloader.eResult.Err_ConnectServer:
                    msg = Properties.Resources.MSG_NETWORK_ERROR;
                    break;
                case Downloader.eResult.Err_InfoGetFailed:
                    msg = Properties.Resources.MSG_FAILED_GETINFO;
                    break;
                case Downloader.eResult.Err_SaveFailed:
                    msg = Properties.Resources.MSG_FAILED_SAVE_FILE;
                    break;
                case Downloader.eResult.Err_DriveFull:
                    msg = Properties.Resources.MSG_NO_FREE_SPACE;
                    break;
            }

            if (msg != string.Empty)
            {
                this.ShowMessage(msg);
            }
        }

        /// <summary>
        /// メッセージを表示する(ダウンローダーかつサイレントモード時以外)
        /// </summary>
        private void ShowMessage(string msg)
        {
            // Only a Visible window shows dialogs, so hidden silent mode shows no message boxes;
            // the window is the owner.
            if (Visibility == Visibility.Visible)
            {


                MessageBox.Show(this, msg
                               );
            }
        }

        /// <summary>
        /// 取得した情報をリストに設定する
        /// </summary>
        /// <param name="softList">対象とするソフトリスト</param>
        /// <returns>更新対象のものがあるか</returns>
        private bool SetSoftInfoList(List<ServerInfoSoftware> softList)
        {
            // Rebuilds every row from softList against the history and the filters and returns
            // whether any kept row is new or has a newer version.
            ClearSoftInfoList();
            FilterSetting setting = FilterSettingUtil.GetFilterSetting();
            List<string> checkedProductNameList = setting.CheckedProductName;
            bool isupdate = false;
            int index = 0;
            foreach (var p in softList)
            {
                // Empty categories and kinds are written back into the server objects as All and
                // Binary, so FilterSoftInfoList and the tab filters later see the same defaults.
                p.p_szCategory = !string.IsNullOrEmpty(p.p_szCategory) ? p.p_szCategory : CATEGORY.All.ToString();
                p.p_szKind = !string.IsNullOrEmpty(p.p_szKind) ? p.p_szKind : KIND.Binary.ToString();
                if (mHistoryInfoList.ContainsKey(p.p_szAppTag))
                {
                    var history = mHistoryInfoList[p.p_szAppTag];
                    // True only when the server version is newer than the version in the history.
                    var isupdateTarget = CheckUpdateTargetVersion(p.p_szVersionNumber, history.p_szVersionNumber);

                    // With hide-old-items checked, items already downloaded at the same or a newer
                    // version are skipped and do not take a row index.
                    if (this.CheckBoxHideOldItems.IsChecked.Value && !isupdateTarget)
                    {
                        continue;
                    }
                    if (isupdateTarget)
                    {
                        // A newer version drops this session's complete mark so the row no longer
                        // shows complete.
                        mDownloadedTagList.Remove(p.p_szAppTag);
                    }



                    // ProductNameがダウンロード履歴なければ表示対象外
                    if (IsProductFilterUsed() && !setting.IsCheckAll)
                    {
                        bool isContain = false;
                        foreach (var tmpProductName in checkedProductNameList)
                        {
                            var productNames = p.p_szProduct.Split('\n');
                            if (productNames != null && productNames.Contains(tmpProductName))
                            {
                                isContain = true;
                                break;
                            }
                        }

                        if (!isContain)
                            continue;
                    }

                    // Only newer versions set the return value; both branches add the same row.
                    if (isupdateTarget)
                    {
                        isupdate = true;
                        mSoftwareInfoItems.Add(new SoftwareInfoAdapter(index, p.p_szDisplayName, history.p_szVersionNumber, p.p_szVersionNumber, isupdateTarget, GetDownloaedStatus(p.p_szAppTag), p, p.p_szCategory, p.p_szKind));
                    }
                    else
                    {
                        mSoftwareInfoItems.Add(new SoftwareInfoAdapter(index, p.p_szDisplayName, history.p_szVersionNumber, p.p_szVersionNumber, isupdateTarget, GetDownloaedStatus(p.p_szAppTag), p, p.p_szCategory, p.p_szKind));
                    }
                }
                else
                {
                    // Not in the history: any complete mark is dropped, and the item is always an
                    // update target with a not-downloaded version label.
                    mDownloadedTagList.Remove(p.p_szAppTag);

                    // ProductNameがダウンロード履歴なければ表示対象外
                    if (IsProductFilterUsed() && !setting.IsCheckAll)
                    {
                        bool isContain = false;
                        foreach (var tmpProductName in checkedProductNameList)
                        {
                            var productNames = p.p_szProduct.Split('\n');
                            if (productNames != null && productNames.Contains(tmpProductName))
                            {
                                isContain = true;
                                break;
                            }
                        }

                        if (!isContain)
                            continue;
                    }
                    isupdate = true;
                    mSoftwareInfoItems.Add(new SoftwareInfoAdapter(index, p.p_szDisplayName, Properties.Resources.S_NOTDOWNLOADED, p.p_szVersionNumber, true, GetDownloaedStatus(p.p_szAppTag), p, p.p_szCategory, p.p_szKind));
                }
                // Incremented only after a row is added, so every UiIndex equals the row's
                // position in mSoftwareInfoItems.
                index++;
            }

            // Each rebuild shows the All tab contents; RefreshCategoryTab moves the tab radio
            // flags separately.
            selectedTab = "All";
            UpdateCategoryTabInfo(selectedTab);
            return isupdate;
        }

        /// <summary>
        /// リストをクリアする
        /// </summary>
        private void ClearSoftInfoList()
        {
            // The description pane is cleared together with the rows.
            mSoftwareInfoItems.Clear();
            TextBlockExplanation.Text = string.Empty;
        }

        private void ListViewPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shows the selected item's description and scrolls its pane back to the top-left.
            var item = ListViewPanel.SelectedItem as SoftwareInfoAdapter;
            if (item != null)
            {
                App.Log(LogLevel.Info, TAG, "[ListViewPanel_SelectionChanged]Selected item = " + item.Name);
                TextBlockExplanation.Text = item.Info.p_szDescription;
                Scroller.ScrollToTop();
                Scroller.ScrollToLeftEnd();
            }
        }

        private void ListViewPanel_KeyUp(object sender, KeyEventArgs e)
        {
            // Space toggles the check of the selected row.
            if (e.Key == Key.Space)
            {
                var item = ListViewPanel.SelectedItem as SoftwareInfoAdapter;
                if (item != null)
                {
                    item.Check = !item.Check;
                }
            }
        }

        /// <summary>
        /// アップデート対象かのチェック
        /// </summary>
        /// <param name="newVersion">アップデート後のバージョン</param>
        /// <param name="nowVersion">現在のバージョン</param>
        /// <returns>アップデート対象か</returns>
        private bool CheckUpdateTargetVersion(string newVersion, string nowVersion)
        {
            // Only Newer counts; equal, older or any other comparison result returns false. The
            // current version is passed first.
            eVersionCompareResult versionCompare = Common.GetUpdatedVersionCompResult(nowVersion, newVersion);
            switch (versionCompare)
            {
                case eVersionCompareResult.Newer:
                    return true;
            }
            return false;
        }

        private void CheckBoxHideOldItems_Click(object sender, RoutedEventArgs e)
        {
            App.Log(LogLevel.Info, TAG, "[CheckBoxHideOldItems_Click] Check = " + CheckBoxHideOldItems.IsChecked);
            // The list is rebuilt from the cached data before the new state is saved.
            this.FilterSoftInfoList(CheckBoxHideOldItems.IsChecked.Value);
            FilterSetting setting = FilterSettingUtil.GetFilterSetting();
            setting.HideOldItems = this.CheckBoxHideOldItems.IsChecked.Value;
            FilterSettingUtil.UpdateFilterSetting(setting);
        }

        /// <summary>
        /// ダウンロードしたファイルをフィルタリングする
        /// </summary>
        /// <param name="filter">true:ダウンロード履歴にあるものを除外する/false:全てを表示する</param>
        private void FilterSoftInfoList(bool filter)
        {
            // Rebuilds rows from mSoftList without a server request. It relies on the category and
            // kind defaults that SetSoftInfoList wrote into those same objects.
            List<string> downloadedproduct = new List<string>();
            List<string> checkedProductNameList = new List<string>();


            FilterSetting setting = FilterSettingUtil.GetFilterSetting();
            // Product names count only while the filter checkbox is checked; otherwise the list
            // stays empty and nothing is filtered by product.
            if (CheckBoxUseProductFilter.IsChecked.Value)
            {
                checkedProductNameList = setting.CheckedProductName;
            }


            foreach (var tab in checkedProductNameList)
            {
                // Matches by substring on the whole product string, not by the split names.
                // Example: checked "B" matches "AB" too.
                foreach (var t in mSoftList.Where(itm => itm.p_szProduct.Contains(tab)).Select(itm => itm.p_szAppTag))
                {
                    downloadedproduct.Add(t);
                }
            }
            // ダウンロード履歴なければ表示対象外

            List<ServerInfoSoftware> tmpSoftList;
            // With hiding on, items already downloaded at the same or a newer version are dropped;
            // items missing from the history stay.
            if (filter)
            {
                tmpSoftList = new List<ServerInfoSoftware>();
                foreach (var p in mSoftList)
                {
                    if (mHistoryInfoList.ContainsKey(p.p_szAppTag))
                    {
                        var history = mHistoryInfoList[p.p_szAppTag];
                        var isupdateTarget = CheckUpdateTargetVersion(p.p_szVersionNumber, history.p_szVersionNumber);
                        if (isupdateTarget)
                        {
                            tmpSoftList.Add(p);
                        }
                    }
                    else
                    {
                        tmpSoftList.Add(p);
                    }
                }
            }
            else
            {
                // A copy, so filtering never changes mSoftList.
                tmpSoftList = new List<ServerInfoSoftware>(mSoftList);
            }

            ClearSoftInfoList();

            int index = 0;
            foreach (var p in tmpSoftList)
            {
                // ProductNameがダウンロード履歴なければ表示対象外
                if (IsProductFilterUsed() && !setting.IsCheckAll)
                {
                    bool isContain = false;
                    foreach (var tmpProductName in checkedProductNameList)
                    {
                        var productNames = p.p_szProduct.Split('\n');
                        if (productNames != null && productNames.Contains(tmpProductName))
                        {
                            isContain = true;
                            break;
                        }
                    }

                    if (!isContain)
                        continue;
                }

                bool isupdateTarget;
                if (mHistoryInfoList.ContainsKey(p.p_szAppTag))
                {
                    var history = mHistoryInfoList[p.p_szAppTag];
                    isupdateTarget = CheckUpdateTargetVersion(p.p_szVersionNumber, history.p_szVersionNumber);
                    mSoftwareInfoItems.Add(new SoftwareInfoAdapter(index, p.p_szDisplayName, history.p_szVersionNumber, p.p_szVersionNumber, isupdateTarget, GetDownloaedStatus(p.p_szAppTag), p, p.p_szCategory, p.p_szKind));
                }
                else
                {
                    // Items missing from the history are update targets. While any product tags
                    // were collected, only those tags count. Example: tags {x} collected means
                    // item y is shown but not marked as a target.
                    isupdateTarget = downloadedproduct.Count > 0 ? downloadedproduct.Contains(p.p_szAppTag) : true;
                    mSoftwareInfoItems.Add(new SoftwareInfoAdapter(index, p.p_szDisplayName, Properties.Resources.S_NOTDOWNLOADED, p.p_szVersionNumber, isupdateTarget, GetDownloaedStatus(p.p_szAppTag), p, p.p_szCategory, p.p_szKind));
                }

                index++;
            }
            // Keeps the selected tab, unlike SetSoftInfoList, which switches to All.
            UpdateCategoryTabInfo(selectedTab);
        }

        private string GetDownloaedStatus(string appTag)
        {
            // Returns the complete status only for tags downloaded in this session, otherwise an
            // empty string.
            string status = "";
            if (mDownloadedTagList.Contains(appTag))
            {
                status = Properties.Resources.S_COMPLETE;
            }
            return status;
        }


        #endregion

        #region タスクトレイ

        /// <summary>
        /// 開くメニュークリック
        /// </summary>
        private void StripMenuOpen_Click(object sender, EventArgs e)
        {
            App.Log(LogLevel.Info, TAG, "[StripMenuOpen_Click]Notify open menu click.");
            DoMenuOpen();
        }

        private void DoMenuOpen()
        {
            // While hidden, the retry timer is stopped and the window is shown, which ends silent
            // mode, and a server check starts unless one is already pending. While visible, the
            // window is restored and brought to the front.
            if (IsSilentMode())
            {
                App.Log(LogLevel.Info, TAG, "[DoMenuOpen]Show MainWindow.");

                // タイマー止める
                if (mDispatcherTimer != null)
                {
                    mDispatcherTimer.Stop();
                }

                // 表示する
                this.Visibility = Visibility.Visible;

                // サーバーチェックする
                if (!mNotifyRequest)
                {
                    mNotifyRequest = true;
                    ClearSoftInfoList();
                    SendRequestServerInfo();
                }
            }
            else
            {
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }
                // Activate brings the visible window to the foreground.
                this.Activate();
            }
        }

        /// <summary>
        /// 終了メニュークリック
        /// </summary>
        private void StripMenuExit_Click(object sender, EventArgs e)
        {
            App.Log(LogLevel.Info, TAG, "[NotifyOpen]Notify exit menu click.");
            // Closing runs MainWindow_Closed, which removes the tray icon.
            this.Close();
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the timer fires only once per RestartSilentTimer.
            mDispatcherTimer.Stop();

            App.Log(LogLevel.Info, TAG, "[DispatcherTimer_Tick]Silent request. Server request start.");

            mNotifyRequest = true;
            ClearSoftInfoList();
            // The window is still hidden, so this check runs silently; a failure schedules the
            // next retry.
            SendRequestServerInfo();
        }


        private void notifyIcon_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Runs on every mouse-up on the icon, for any button. The menu is attached, shown
            // through NotifyIcon's non-public ShowContextMenu method via reflection, and detached
            // again right away.
            mNotifyIcon.ContextMenuStrip = mContextMenuStrip;

            // 右クリックでコンテキストメニュー表示する
            MethodInfo mi = typeof(System.Windows.Forms.NotifyIcon).GetMethod("ShowContextMenu",
                BindingFlags.Instance | BindingFlags.NonPublic);
            mi.Invoke(mNotifyIcon, null);

            mNotifyIcon.ContextMenuStrip = null;
        }

        /// <summary>
        /// バルーンがクリックされた
        /// </summary>
        private void notifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            App.Log(LogLevel.Info, TAG, "[notifyIcon_BalloonTipClicked]BalloonTip click.");

            // Clicking the found-update balloon behaves like the tray Open item.
            DoMenuOpen();
        }

        /// <summary>
        /// サイレントモード用30分タイマーを再セットする
        /// </summary>
        private void RestartSilentTimer()
        {
            // Any earlier timer is stopped and detached so that only one retry is ever scheduled.
            if (mDispatcherTimer != null)
            {
                mDispatcherTimer.Stop();
                mDispatcherTimer.Tick -= DispatcherTimer_Tick;
                mDispatcherTimer = null;
            }

            mDispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal);
            // 0 hours, 30 minutes and 0 seconds between retries.
            mDispatcherTimer.Interval = new TimeSpan(0, 30, 0);
            mDispatcherTimer.Tick += DispatcherTimer_Tick;
            mDispatcherTimer.Start();
        }

        #endregion
        /// <summary>
        /// DBからのメッセージを表示する
        /// </summary>
        private void ShowInfoMessage()
        {
            // Nothing is shown without server info or without a message.
            if (mServerInfo == null || mServerInfo.p_CMessage == null)
            {
                return;
            }

            try
            {
                string start = mServerInfo.p_CMessage.p_szStartDate;
                string end = mServerInfo.p_CMessage.p_szEndDate;
                // Both dates use this 14-digit invariant format and are compared with the current
                // UTC time, so they are read as UTC.
                string format = "yyyyMMddHHmmss";
                DateTime start_date = DateTime.ParseExact(start, format, System.Globalization.CultureInfo.InvariantCulture);
                DateTime end_date = DateTime.ParseExact(end, format, System.Globalization.CultureInfo.InvariantCulture);
                DateTime now = DateTime.UtcNow;
                // Inclusive window: the message is shown when start <= now <= end.
                if (start_date.CompareTo(now) <= 0 && end_date.CompareTo(now) >= 0)
                {
                    string msg = CultureResources.GetCultureInfoMessage(SettingUtils.GetLanguageSetting(), mServerInfo.p_CMessage);
                    // Shown once per window and never while hidden; a null message text shows
                    // nothing.
                    if (msg != null && !mShowInfoMessage && !IsSilentMode())
                    {
                        mShowInfoMessage = true;
                        ShowMessage(msg);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void ShowUpdatedFilterMessage()
        {
            try
            {
                string filterMsg = Properties.Resources.MSG_FILTER_INFO_IS_UPDATED;
                // The filter-change notice is shown only while the window is visible.
                if (!IsSilentMode())
                {
                    ShowMessage(filterMsg);
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// IPCでメッセージを受ける
        /// </summary>
        public void ReceiveIpcMessage()
        {
            // May be called from a thread other than the UI thread; the call is re-posted to the
            // Dispatcher and then acts like the tray Open item.
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                    this.ReceiveIpcMessage()));
            }
            else
            {
                App.Log(LogLevel.Info, TAG, "[ReceiveIpcMessage]Receive IPC Message.");
                DoMenuOpen();
            }
        }


        private void container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Caps the right panel so the left panel keeps its minimum width. Example: container
            // 800, left minimum 200 and splitter 5 give a maximum of 595.
            rightPanel.MaxWidth = container.ActualWidth - (leftPanel.MinWidth + this.Splitter.Width);

            Console.WriteLine(rightPanel.MaxWidth);

        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Notify(string propertyName)
        {
            // Raised only when something has subscribed.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region HeaderClick

        public void AutoSizeColumns()
        {
            var gridView = this.ListViewPanel.View as GridView;
            if (gridView != null)
            {
                // 現在の列幅を大きい方に変更
                foreach (var column in gridView.Columns)
                {
                    // A GridView column re-measures only when its Width changes to NaN. An
                    // auto-width column is therefore first pinned to its actual width so that
                    // setting NaN next is a real change and triggers the re-measure.
                    if (double.IsNaN(column.Width))
                    {
                        column.Width = column.ActualWidth;
                    }

                    column.Width = Double.NaN;
                    
                }
            }
        }
        /// <summary>
        /// 10,000,000 ticks of 100 ns is a one-second tap window.
        /// </summary>
        private const long m_ListViewHeaderAvailableTime = 10000000;
        private long m_ListViewHeaderAvailableTickCount = 0;
        private int m_ListViewHeaderTapCount = 0;
        /// <summary>
        /// An initial value that no real header tag is expected to have, so the first tap only
        /// records the tapped column.
        /// </summary>
        private string m_lastTapedColumnTag = "---";

        /// <summary>
        /// Two taps on the same header within one second of the first tap of the window auto-size
        /// all columns. Example: tap A at T records A with count 1; tap A at T+0.5 s reaches count
        /// 2 and auto-sizes. A tap on another header only records the new tag.
        /// </summary>
        private void GridViewColumnHeader_TouchDown(object sender, TouchEventArgs e)
        {
            Console.WriteLine("Header Touch down");
            var header = sender as GridViewColumnHeader;
            if (header == null)
            {
                return;
            }
            Console.WriteLine("Touched column : " + header.Tag.ToString());

                var now = DateTime.Now.Ticks;
                // The window starts at the first tap and is not extended by later taps.
                if (now > this.m_ListViewHeaderAvailableTickCount)
                {
                    this.m_ListViewHeaderAvailableTickCount = now + m_ListViewHeaderAvailableTime;
                    this.m_ListViewHeaderTapCount = 0;
                }
                this.m_ListViewHeaderTapCount++;

                if (header.Tag.ToString() != this.m_lastTapedColumnTag)
                {
                    this.m_lastTapedColumnTag = header.Tag.ToString();
                }
                else
                {
                    if (this.m_ListViewHeaderTapCount >= 2)
                    {
                        this.AutoSizeColumns();
                        this.m_ListViewHeaderTapCount = 0;
                    }
                }
         }

        #endregion

        private void ButtonShowFilterSetting_Click(object sender, RoutedEventArgs e)
        {
            FilterSettingWindow window = new FilterSettingWindow();
            window.Owner = this;
            window.ShowDialog();
            // The rows are rebuilt only when the filter dialog returns true.
            if (window.DialogResult.HasValue && window.DialogResult.Value)
            {
                this.FilterSoftInfoList(CheckBoxHideOldItems.IsChecked.Value);
            }

        }

        private void CheckBoxUseFilter_Click(object sender, RoutedEventArgs e)
        {
            // In auto-downloader mode this is false even when the box is checked, and that false
            // value is what gets saved.
            bool isUsed = IsProductFilterUsed();
            SetEnabledProductFilterButton(isUsed);
            this.FilterSoftInfoList(CheckBoxHideOldItems.IsChecked.Value);
            var setting = FilterSettingUtil.GetFilterSetting();
            setting.UseFilter = isUsed;
            FilterSettingUtil.UpdateFilterSetting(setting);

        }

        private void SetEnabledProductFilterButton(bool isEnabled)
        {
            // The filter settings button is enabled only when the product filter is actually in
            // use.
            if (isEnabled)
            {
                ButtonShowProductFilterSetting.IsEnabled = IsProductFilterUsed();
            }
            else
            {
                ButtonShowProductFilterSetting.IsEnabled = false;
            }
        }


        private bool IsProductFilterUsed()
        {
            // True only when the box is checked and the app is not in auto-downloader mode.
            if (CheckBoxUseProductFilter.IsChecked.HasValue)
            {
                if (CheckBoxUseProductFilter.IsChecked.Value)
                {
                    return !App.AUTODOWNLOADER;
                }
            }
            return false;
        }

        private void DownloadSoftware()
        {
            //Change Selected Item before perform Click event 
            var selectedItem = mSoftwareInfoItems.ToList().FindAll(itm => itm.Info.p_szAppTag.Equals(App.TagArg));
            ListViewPanel.ItemsSource = selectedItem; //Single Item

            mSoftwareInfoItems.ToList().ForEach(itm => { if (itm.Info.p_szAppTag.Equals(App.TagArg)) itm.Check = true; else itm.Check = false; });

            ListViewPanel.SelectedIndex = mSoftwareInfoItems.ToList().FindIndex(itm => itm.Info.p_szAppTag.Equals(App.TagArg));
            // The click is raised from a worker thread after a delay, so this method returns to
            // SetEnableUI first.
            new Thread(() =>
            {
                DownloadSelectedSoftware();
            }).Start();
        }

        private void DownloadSelectedSoftware()
        {
            // Waits 1500 ms off the UI thread, then posts a Click to the Download button.
            // ButtonDownLoad_Click then runs on the UI thread and takes the checked rows from
            // softwareInfoCollection.
            Thread.Sleep(1500);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.ButtonDownLoad.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }));
        }

        #region CheckBox関連イベント
        private void SetCheckBoxValues(bool? ischeck)
        {
            // Called only with a definite value, so Value is safe here. ToList forces the
            // side-effecting Select over every visible row, and the header state is re-derived
            // afterwards.
            softwareInfoCollection.Select((SoftwareInfoAdapter Item) => { Item.Check = ischeck.Value; return Item; }).ToList();
            checkBoxState();
        }

        public void checkBoxState()
        {
            ChangeCheckBoxValueBasedonCollectionValue(softwareInfoCollection);
        }


        private void ChangeCheckBoxValueBasedonCollectionValue(ObservableCollection<SoftwareInfoAdapter> tmpSoftwareInfoItems)
        {
            // Every row checked gives true, some gives null and none gives false. Example: 3 rows
            // with 1 checked gives null; an empty collection gives false.
            if (tmpSoftwareInfoItems.Count != 0)
            {
                if (tmpSoftwareInfoItems.All(item => item.Check == true))
                {
                    CheckAll = true;
                }
                else if (tmpSoftwareInfoItems.Any(item => item.Check == true))
                {
                    CheckAll = null;
                }
                else
                {
                    CheckAll = false;
                }
            }
            else
            {
                CheckAll = false;
            }

        }



        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Any row checkbox change re-derives the header state.
            checkBoxState();
        }


        private void SortSoftwareInfoByTitle()
        {
            // Sorts the default view of the list's current ItemsSource by Name, ascending,
            // replacing any earlier sort.
            var view = CollectionViewSource.GetDefaultView(ListViewPanel.ItemsSource);
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }

        private void CheckBoxHideManuals_Click(object sender, RoutedEventArgs e)
        {

            // Re-filters the current tab and then saves the checkbox state as ShowManual.
            UpdateCategoryTabInfo(selectedTab);
            checkBoxState();

            FilterSetting setting = FilterSettingUtil.GetFilterSetting();
            setting.ShowManual = this.CheckBoxHideManuals.IsChecked.Value;
            FilterSettingUtil.UpdateFilterSetting(setting);

        }


        private void UpdateCategoryTabInfo(string selectedTab)
        {
            // Sets softwareInfoCollection for the tab, publishes it as the SoftwareInfoItems
            // resource, then re-derives CheckAll and sorts by name.
            switch (selectedTab)
            {
                case "Manual":
                    {

                        softwareInfoCollection = new ObservableCollection<SoftwareInfoAdapter>(from item in mSoftwareInfoItems
                                                                                               where item.Kind.Equals(KIND.Manual.ToString())
                                                                                               select item);
                        // On the Manual tab the hide-manuals checkbox is disabled, since it would
                        // hide every row; rdbCategory_Click re-enables it.
                        this.CheckBoxHideManuals.IsEnabled = false;
                    }
                    break;
                case "All":
                    {
                        if (CheckBoxHideManuals.IsChecked.Value)
                        {
                            softwareInfoCollection = new ObservableCollection<SoftwareInfoAdapter>(from item in mSoftwareInfoItems
                                                                                                   where item.Kind.Equals(KIND.Binary.ToString())
                                                                                                   select item);
                        }
                        else
                        {
                            // Uses the master collection itself, so rows added to
                            // mSoftwareInfoItems later appear without another call.
                            softwareInfoCollection = mSoftwareInfoItems;
                        }

                    }
                    break;

                default:
                    {
                        if (CheckBoxHideManuals.IsChecked.Value)
                        {
                            // Other tabs match the row category exactly to the tab tag, and also
                            // keep only binaries when manuals are hidden.
                            softwareInfoCollection = new ObservableCollection<SoftwareInfoAdapter>(from item in mSoftwareInfoItems
                                                                                                   where item.Category.Equals(selectedTab) && item.Kind.Equals(KIND.Binary.ToString())
                                                                                                   select item);
                        }
                        else
                        {
                            softwareInfoCollection = new ObservableCollection<SoftwareInfoAdapter>(from item in mSoftwareInfoItems
                                                                                                   where item.Category.Equals(selectedTab)
                                                                                                   select item);
                        }
                    }
                    break;
            }

            // Replacing the resource makes the bound list show the new subset.
            this.Resources["SoftwareInfoItems"] = softwareInfoCollection;
            checkBoxState();
            SortSoftwareInfoByTitle();
        }

        private void rdbCategory_Click(object sender, RoutedEventArgs e)
        {
            // Re-enabled first because the Manual tab branch of UpdateCategoryTabInfo disables it
            // again.
            this.CheckBoxHideManuals.IsEnabled = true;
            // The tab is chosen by the clicked RadioButton's Tag, which must match a category
            // string or "Manual" or "All".
            selectedTab = (sender as RadioButton).Tag.ToString();
            UpdateCategoryTabInfo(selectedTab);
            checkBoxState();
        }

        #region clone
        public object Clone()
        {
            // MemberwiseClone copies the fields only, so the clone shares every control,
            // collection and the Downloader with this window.
            return MemberwiseClone();
        }
        #endregion
        #endregion


    }
}
