/*
 * Runs the WhatsApp scan page for the connected Android phone, then lets the user browse, pick and
 * export what it found. OnActive starts one long-running task that waits for a device and runs two
 * analyses in parallel. DbAnalysis decrypts the backup to JSON, and JsonAnalysis turns that JSON
 * into session rows and counts. AttachmentFoldersAnalysis lists the phone's media folder over adb
 * and has FindFiles pull each file into the local backup, while a one-second timer moves
 * ProgressValue toward 100. Stop requests, disconnects and the export dialog reach these
 * background loops only through the polled flags _stopAnalysisDB, _stopPullFile and _stopExport.
 * Once ScanComplete is true, the selection commands fill _selectedChatsessions and _selectedFiles,
 * RecoveryCommand passes both to ExportTask for HTML and file copies, and search, filter and back
 * commands rebuild the bound collections from SessionClassification and the _attachmentRoot tree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Collections;
using System.Threading;
using Tenorshare.Util;
using TS.UI;
using TS.UI.Controls;
using TS.UI.Converters;
using TS.UI.Presentations;
using Microsoft.Win32;
using AndroidProc;
using AndroidWhatsApp;
using WhatsApp;
using WhatsApp.Controls;
using WhatsApp.Dialogs;
using WhatsApp.Helper;
using WhatsApp.Manager;
using WhatsApp.Models;
using WhatsApp.Protocols;
using WhatsApp.Views;
using WhatsApp.Views.Content;

namespace WhatsApp.ViewModels
{
    /// <summary>
    /// Define WhatsAppData viewmodel. 
    /// </summary>
    public class WhatsAppDataViewModel : BaseViewModel
    {
        /// <summary>
        /// Root of the local backups. Each phone's data sits in a subfolder named by its serial,
        /// and WhatsAppDataAnalysis returns early when this root or that subfolder does not exist.
        /// </summary>
        private string _bakupPath = BackupManager.BackupDbFolder; 
        #region Fields
        /// <summary>
        /// Listing of the device media folder, filled through the out argument of
        /// AdbGetTargetDirectoryInfo. Each of its child directories that holds subfolders or files
        /// becomes one top-level attachment folder.
        /// </summary>
        private AndroidDirectoryInfo _mediaDirInfo; 
        /// <summary>
        /// Set by StopScanFun and by the disconnect handler, and cleared when a scan starts. The
        /// folder loop and every FindFiles task poll it between items, so a pull already under way
        /// finishes before the stop takes hold.
        /// </summary>
        private bool _stopPullFile = false;
        /// <summary>
        /// Polled by JsonAnalysis before each session and each message. Sessions added before the
        /// stop stay in the lists and are still sorted and shown.
        /// </summary>
        private bool _stopAnalysisDB = false;
        /// <summary>
        /// Handed by reference to the HTML serializer and checked by the file copy loop in
        /// ExportTask. RecoveryCommand clears it before each export, and StopExportCommand sets it.
        /// </summary>
        private bool _stopExport = false;//DataCmdViewModel recovery.

        /// <summary>
        /// Raised when decryption, the media listing, a file pull or a FindFiles step fails, and
        /// cleared at scan start. BackCommand reads it to delete this phone's backup folder when
        /// the user leaves the page.
        /// </summary>
        private bool _needCleanBackupFolder = false;
        /// <summary>
        /// The ModernFrame handed to OnViewLoad. Its Content is reached through dynamic to read and
        /// set the current tab type and to reset the search filter.
        /// </summary>
        private object _view;
        /// <summary>
        /// Bytes of media pulled so far, summed under the _attachmentRoot lock by the concurrent
        /// FindFiles tasks. GetRemainTime subtracts it from _mediaSize.
        /// </summary>
        private long _downloadFileSize;
        /// <summary>
        /// Total media size on the phone. It is asked from ConnectManager only while it is still 0
        /// and then kept for later estimates.
        /// </summary>
        private long _mediaSize;

        /// <summary>
        /// Decryption plus parsing, and the media pull on the next line, run side by side, and
        /// WhatsAppDataAnalysis waits for both. GetRemainTime checks whether the media task has
        /// finished.
        /// </summary>
        private Task<AndroidPackageDataErrorCode> _dbAnalysisTask;
        private Task<int> _attachmentFoldersAnalysisTask;
        /// <summary>
        /// The long-running task that OnActive starts around the whole scan. StopScanFun checks
        /// whether it is still running before telling the decrypter to stop.
        /// </summary>
        private Task _analysisTask;

        /// <summary>
        /// Source of localized strings for GetLanguageString. Until OnViewLoad sets it, every
        /// lookup returns the key itself.
        /// </summary>
        private BaseView _baseView;
        /// <summary>
        /// Search box content taken from the view one second after analysis ends. Its clear event
        /// is routed to ClearUpSearchedDataEventHander and unhooked in OnDeactive.
        /// </summary>
        private WhatsAppSearchContent _whatsAppSearchContent;
        /// <summary>
        /// Holds the reinstall dialog only while it is shown modally.
        /// </summary>
        private ReInstallOriginalWhatsAppDialog _reInstallOriginaWhatsAppDlg = null;

        /// <summary>
        /// Invisible root of the media tree. Every top-level folder has it as Parent, so
        /// BubbleCheck stops here and updates WhatsApp_FileCBState instead of a check box. Its Path
        /// is the device folder that gets listed, and FindFiles uses it as the lock for the shared
        /// counters.
        /// </summary>
        private AttachmentInfo _attachmentRoot = new AttachmentInfo
        {
            Title = "Media",
            Path = "/sdcard/WhatsApp/Media",
            IsFolder = true,
            Children = new AsyncObservableCollection<AttachmentInfo>()
        };

        private string _deviceModel;
        /// <summary>
        /// Messages handled so far in JsonAnalysis, raised once per message, so it counts messages
        /// rather than sessions. The SessionInfos setter snaps it to SessionNumberTotal.
        /// </summary>
        private int _sessionNumber;
        /// <summary>
        /// Mirrors SessionClassification.AllMessageCount. That count grows by each session's raw
        /// message count and shrinks as empty NONE messages are dropped.
        /// </summary>
        private int _sessionNumberTotal;
        /// <summary>
        /// Files pulled so far while scanning. BackCommand and the attachment collection setters
        /// later reset it to AttachmentCountTotal.
        /// </summary>
        private long _attachmentCount;
        private long _attachmentCountTotal;
        /// <summary>
        /// Percent shown by the scan bar, from 0 to 100. The timer moves it toward 100 in shrinking
        /// steps, and only the end of the analysis task sets it to 100.
        /// </summary>
        private double _progressValue;
        /// <summary>
        /// Gates every data command through its CanExecute. The HomeConfirmReq handler and
        /// BackCommand write this field directly, which changes the gate without raising
        /// ScanComplete's change notification.
        /// </summary>
        private bool _scanComplete = false;
        private bool _stopping;

        /// <summary>
        /// Export percent bound to the progress dialog. With both chats and files selected, the
        /// HTML step fills 0 to 50 and the file copies fill 50 to 100.
        /// </summary>
        private double _exportValue;//DataCmdViewModel recovery.

        /// <summary>
        /// Fires every 1000 ms on a thread-pool thread while a scan runs. OnActive attaches and
        /// starts it; the end of analysis, StopScanFun and OnDeactive stop it.
        /// </summary>
        private System.Timers.Timer _scanTimer = new System.Timers.Timer(1000);

        /// <summary>
        /// Chosen attachment files, filled by the attachment selection commands. RecoveryCommand
        /// sums their sizes, and ExportTask copies them in list order.
        /// </summary>
        private List<AttachmentInfo> _selectedFiles = new List<AttachmentInfo>();//DataCmdViewModel recovery.
        /// <summary>
        /// Chosen chat sessions, kept in step with the session check boxes and passed to the HTML
        /// serializer in ExportTask.
        /// </summary>
        private List<Chatsession> _selectedChatsessions = new List<Chatsession>();//DataCmdViewModel recovery.
        private List<SessionInfo> _allSessions = new List<SessionInfo>();

        /// <summary>
        /// Timestamped export folder set by ExportTask. When the export ends, RecoveryCommand's
        /// continuation opens it in the shell, or opens the backup folder when it does not exist.
        /// </summary>
        private string _openPath = String.Empty;

        /// <summary>
        /// Starts at -1 and stays there until ExportTask reaches its copy loop; after that it holds
        /// the number of files actually copied. The finally block compares it with the selection
        /// size to choose the result message.
        /// </summary>
        private int _exportedCount = -1;//DataCmdViewModel.
        /// <summary>
        /// Suffix counter shared by GetFileFromDevice and the export loop for clashing names. With
        /// the counter at 1, a second a.jpg becomes a_1.jpg and the counter moves to 2, whatever
        /// the next file is called. ExportTask resets it to 1.
        /// </summary>
        private int _countStr = 1;
        #endregion

        #region Properties
        /// <summary>
        /// Device model.
        /// </summary>
        public string DeviceModel
        {
            get { return _deviceModel; }
            set
            {
                _deviceModel = value;
                OnPropertyChanged("DeviceModel");
            }
        }

        /// <summary>
        /// Session number.
        /// </summary>
        public int SessionNumber
        {
            get { return _sessionNumber; }
            set
            {
                _sessionNumber = value;
                OnPropertyChanged("SessionNumber");
            }
        }

        /// <summary>
        /// Session total number.
        /// </summary>
        public int SessionNumberTotal
        {
            get { return _sessionNumberTotal; }
            set
            {
                _sessionNumberTotal = value;
                OnPropertyChanged("SessionNumberTotal");
            }
        }

        /// <summary>
        /// Attachment number.
        /// </summary>
        public long AttachmentCount
        {
            get { return _attachmentCount; }
            set
            {
                _attachmentCount = value;
                OnPropertyChanged("AttachmentCount");
            }
        }

        /// <summary>
        /// Attachment total number.
        /// </summary>
        public long AttachmentCountTotal
        {
            get { return _attachmentCountTotal; }
            set
            {
                _attachmentCountTotal = value;
                OnPropertyChanged("AttachmentCountTotal");
            }
        }

        /// <summary>
        /// Starts at five minutes. GetRemainTime returns any value above one minute unchanged, so
        /// the countdown first runs down one second per tick from here before size estimates take
        /// over.
        /// </summary>
        private TimeSpan _remainTime = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Static, so the timer handlers of every instance of this class take turns. Within one
        /// instance it keeps a late tick from overlapping the one before it.
        /// </summary>
        private static readonly Object _timerLocker = new Object();

        /// <summary>
        /// Time progress value.
        /// </summary>
        public double ProgressValue
        {
            // Written from the timer thread and from the analysis task.
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        /// <summary>
        /// The remain time.
        /// </summary>
        public TimeSpan RemainTime
        {
            get { return _remainTime; }
            set
            {
                _remainTime = value;
                OnPropertyChanged("RemainTime");
            }
        }

        /// <summary>
        /// Whatsapp scan data complete.
        /// </summary>
        public bool ScanComplete
        {
            get { return _scanComplete; }
            set
            {
                _scanComplete = value;
                OnPropertyChanged("ScanComplete");
            }
        }

        /// <summary>
        /// Tri-state of the chats header check box: true when every displayed session is checked,
        /// false when none is, null for a mix. This setter and the two header setters below notify
        /// only on a real change.
        /// </summary>
        private bool? _whatsApp_dbCBState = false;
        public bool?WhatsApp_dbCBState
        {
            get
            {
                return _whatsApp_dbCBState;
            }
            set
            {
                if (value!=_whatsApp_dbCBState)
                {
                    _whatsApp_dbCBState = value;
                    OnPropertyChanged("WhatsApp_dbCBState");
                }
            }
        }

        /// <summary>
        /// Is whatsapp scanning stopping.
        /// </summary>
        public bool Stopping
        {
            get { return _stopping; }
            set
            {
                _stopping = value;
                OnPropertyChanged("Stopping");
            }
        }

        /// <summary>
        /// Tri-state of the attachments header check box. It is set from the displayed folders, or
        /// from the root inside BubbleCheck.
        /// </summary>
        private bool? _whatsApp_fileCBState = false;
        /// <summary>
        /// whatsApp_fileCB State.
        /// </summary>
        public bool? WhatsApp_FileCBState
        {
            get
            {
                return _whatsApp_fileCBState;
            }
            set
            {
                if (_whatsApp_fileCBState != value)
                {
                    _whatsApp_fileCBState = value;
                    OnPropertyChanged("WhatsApp_FileCBState");
                }
            }
        }

        /// <summary>
        /// Combined state of both headers, derived by ChangeAllCheck.
        /// </summary>
        private bool? _whatsApp_all = false;
        /// <summary>
        /// whatsApp_CB State.
        /// </summary>
        public bool? WhatsApp_All
        {
            get
            {
                return _whatsApp_all;
            }
            set
            {
                if (_whatsApp_all!=value)
                {
                    _whatsApp_all = value;
                    OnPropertyChanged("WhatsApp_All");
                }
            }
        }

        /// <summary>
        /// Export value
        /// </summary>
        public double ExportValue
        {
            get
            {
                return _exportValue;
            }
            set
            {
                _exportValue = value;
                OnPropertyChanged("ExportValue");
            }
        }

        /// <summary>
        /// Three session lists built in JsonAnalysis, each with its message count; the "all",
        /// "deleted" and other values of ChangeFilterDataCommand choose among them. One session can
        /// sit in both DeletedSessionInfos and ExistSessionInfos.
        /// </summary>
        private SessionClassification _sessionClassification = new SessionClassification { DeletedSessionInfos = new List<SessionInfo>(), ExistSessionInfos = new List<SessionInfo>(), AllSessionInfos = new List<SessionInfo>() };
        /// <summary>
        /// Session classification.
        /// </summary>
        public SessionClassification SessionClassification 
        { 
            get 
            { 
                return _sessionClassification; 
            } 
        }

        private SessionInfo _selectedSessionInfo;
        /// <summary>
        /// Selected session info. 
        /// </summary>
        public SessionInfo SelectedSessionInfo
        {
            get { return _selectedSessionInfo; }
            set
            {
                _selectedSessionInfo = value;
                // The header line and the message list come from the chosen session. A null, empty
                // or zero-placeholder Send_date makes DateTime.Parse throw during the sort, and
                // the catch then shows the messages in stored order. SessionMembers is set before
                // the sort, so it survives that throw.
                if (value != null && value.Data != null)
                {
                    try
                    {
                        this.SessionMembers = GetSessionMembersWithNumber(value.Data);
                        this.ShowMessage = new AsyncObservableCollection<ChatMessage>(value.Data.ChatMessages.OrderBy(p => DateTime.Parse(p.Send_date)));
                    }
                    catch (Exception)
                    {
                        this.ShowMessage = new AsyncObservableCollection<ChatMessage>(value.Data.ChatMessages);
                    }

                    
                }
                else
                {
                    // No session, or a session without data, empties both the header line and the
                    // message list.
                    this.SessionMembers = string.Empty;
                    this.ShowMessage = new AsyncObservableCollection<ChatMessage>();
                }
                OnPropertyChanged("SelectedSessionInfo");
            }
        }

        private AsyncObservableCollection<ChatMessage> showMessage;
        /// <summary>
        /// Show message.
        /// </summary>
        public AsyncObservableCollection<ChatMessage> ShowMessage
        {
            get
            {
                return showMessage;
            }
            set
            {
                showMessage = value;
                OnPropertyChanged("ShowMessage");
            }
        }

        /// <summary>
        /// During the scan JsonAnalysis adds to this backing field without notification, then
        /// publishes the sorted result through the setter.
        /// </summary>
        private AsyncObservableCollection<SessionInfo> sessionInfos = new AsyncObservableCollection<SessionInfo>();
        /// <summary>
        /// Session infos.
        /// </summary>
        public AsyncObservableCollection<SessionInfo> SessionInfos
        {
            get
            {
                return sessionInfos;
            }
            set
            {
                sessionInfos = value;
                // Any non-empty assignment, including a search result, sets SessionNumber to the
                // full message total rather than the size of the new list. An empty one sets it to
                // 0.
                if (value != null && value.Count > 0)
                {
                    this.SessionNumber = this.SessionNumberTotal;
                }
                else
                {
                    this.SessionNumber = 0;
                }
                OnPropertyChanged("SessionInfos");
            }
        }

        private AsyncObservableCollection<AttachmentInfo> attachmentFolder = new AsyncObservableCollection<AttachmentInfo>();
        /// <summary>
        /// Attachment folder.
        /// </summary>
        public AsyncObservableCollection<AttachmentInfo> AttachmentFolder
        {
            get
            {
                return attachmentFolder;
            }
            set
            {
                attachmentFolder = value;
                // Same rule for attachments: a non-empty folder list shows AttachmentCountTotal,
                // and an empty one shows 0.
                if (value != null && value.Count > 0)
                {
                    this.AttachmentCount = this.AttachmentCountTotal;
                }
                else
                {
                    this.AttachmentCount = 0;
                }
                OnPropertyChanged("AttachmentFolder");
            }
        }

        /// <summary>
        /// Attachment.
        /// </summary>
        private AsyncObservableCollection<AttachmentInfo> attachmentFiles = new AsyncObservableCollection<AttachmentInfo>();
        /// <summary>
        /// Attachment files.
        /// </summary>
        public AsyncObservableCollection<AttachmentInfo> AttachmentFiles
        {
            get
            {
                // After the scan, each read returns a new copy sorted by Size, largest first, so
                // items added to the returned collection do not reach the field. During the scan
                // the live collection is returned.
                if (ScanComplete == true)
                {
                    return new AsyncObservableCollection<AttachmentInfo>(attachmentFiles.OrderByDescending(p => p.Size));
                }
                else
                {
                    return attachmentFiles;
                }
            }
            set
            {
                attachmentFiles = value;
                if (value != null && value.Count > 0)
                {
                    this.AttachmentCount = this.AttachmentCountTotal;
                }
                else
                {
                    this.AttachmentCount = 0;
                }
                OnPropertyChanged("AttachmentFiles");
            }
        }

        private AttachmentInfo _selectedAttachmentInfo;
        /// <summary>
        /// Selected folder attachments.
        /// </summary>
        public AttachmentInfo SelectedAttachmentInfo
        {
            get { return _selectedAttachmentInfo; }
            set
            {
                _selectedAttachmentInfo = value;
                // A chosen folder hands its own Children collection to AttachmentFiles, not a
                // copy. Choosing null leaves the file list as it was.
                if (SelectedAttachmentInfo != null)
                {
                    this.AttachmentFiles = this.SelectedAttachmentInfo.Children;
                }
                OnPropertyChanged("SelectedAttachmentInfo");
            }
        }

        private string _sessionMembers;
        /// <summary>
        /// Session members.
        /// </summary>
        public string SessionMembers
        {
            get
            {
                return _sessionMembers;
            }
            set
            {
                _sessionMembers = value;
                OnPropertyChanged("SessionMembers");
            }
        }
        #endregion

        #region Method

        /// <summary>
        /// Scan timer elapsed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScanTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_timerLocker)
            {
                // The countdown holds at one second once it would drop below that. Otherwise the
                // next value is GetRemainTime minus one second: above one minute that is a plain
                // one-second step, below it a fresh size estimate.
                TimeSpan tmpSpan = this.RemainTime - new TimeSpan(0, 0, 1);
                if (tmpSpan.TotalSeconds < 1)
                {
                    this.RemainTime = new TimeSpan(0, 0, 1);
                }
                else
                {
                    this.RemainTime = GetRemainTime() - new TimeSpan(0, 0, 1);
                }
                // Each tick closes a share of the gap to 100, and that share grows as the
                // remaining time shrinks. With 100 s left and progress at 20, the step is
                // 1000/100000 * 0.1 * 80 = 0.08. At the one-second floor each step is 10% of the
                // gap, so the bar nears 100 without reaching it.
                ProgressValue += 1000 / this.RemainTime.TotalMilliseconds * 0.1 * (100 - ProgressValue);
            }
        }

        /// <summary>
        /// On active method.
        /// </summary>
        public override void OnActive()
        {
            try
            {
                // While this page is active, home requests from elsewhere are answered here. The
                // question and the callback run only after the scan has completed; during a scan
                // the action is not called at all. Yes clears the completed flag and passes true,
                // and No passes false.
                Protocols.Messenger.Messenger.Default.Register<Action<bool>>(this, "HomeConfirmReq", (Action<bool> action) =>
                {
                    if (this._scanComplete == true)
                    {
                        if (YesNoMessageDialogCustom.ShowMessage(GetLanguageString("scaning_data_show_return"), softwareName,
                                                            GetLanguageString("btn_yes"), GetLanguageString("btn_no"),
                                                            MessageBoxImage.Question) == TS.UI.Controls.MessageBoxResult.Yes)
                        {
                            this._scanComplete = false;
                            if (action != null)
                            {
                                action(true);
                            }
                        }
                        else
                        {
                            this._scanComplete = true;
                            if (action != null)
                            {
                                action(false);
                            }
                        }
                    }
                });

                // Setup before the scan: reset the byte count, block navigation, watch for
                // disconnects, disable the home button and attach the timer handler. OnDeactive
                // undoes the subscription and the timer handler.
                this._downloadFileSize = 0;
                this.CanNavigate = false;
                ConnectManager.GetInstance().DeviceDisconnectEvent += new AndroidProc.DeviceDisconnectedEventHandler(WhatsAppDataViewModel_DeviceDisconnectEvent);
                Protocols.Protocols.SendChangeHomeButtonEnableMessage(false);
                _scanTimer.Elapsed += ScanTimer_Elapsed;
                LogHelper.WriteLog("OnActive", "Start analysisTask.");

                // The whole scan runs as one long-running task. The token passed with it is never
                // cancelled, so stopping goes only through the stop flags.
                this._analysisTask = Task.Factory.StartNew(() =>
                {
                    LogHelper.WriteLog("OnActive", "Start parsing the Whatsapp data.");
                    // The database size report is sent before analysis, at most once per phone
                    // serial.
                    this.ReportWhatsAppDataBaseSize();
                    this.WhatsAppDataAnalysis();

                    // This runs whether the analysis succeeded, returned early or was stopped. The
                    // bar jumps to 100 and the data commands open.
                    if (_scanTimer.Enabled)
                    {
                        _scanTimer.Enabled = false;
                        _scanTimer.Stop();
                    }
                    this.ProgressValue = 100;
                    this.ScanComplete = true;
                    Protocols.Protocols.SendChangeHomeButtonEnableMessage(true);
                    LogHelper.WriteLog("OnActive", "Finish parsing the Whatsapp data.");

                    //DataAnalysisComplete clearuped searched data.
                    System.Timers.Timer clearupSearchTimer = new System.Timers.Timer(1000) { AutoReset = false };
                    // The timer fires once (AutoReset is false) after one second. On the UI thread
                    // it then fetches the search content from the frame's Content and hooks its
                    // clear event.
                    clearupSearchTimer.Elapsed += new ElapsedEventHandler((s, arg) =>
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            _whatsAppSearchContent = ((dynamic)(this._view as TS.UI.Controls.ModernFrame).Content).GetWhatsAppSearchContent();
                            if (_whatsAppSearchContent != null)
                            { _whatsAppSearchContent.clearUpSearchedDataEventHandler += ClearUpSearchedDataEventHander; }
                        });
                        clearupSearchTimer.Stop();
                    });
                    clearupSearchTimer.Start();

                    // When BackupManager.RestallWhatsAppSucceed is false, a reinstall dialog
                    // follows the scan. The flag is set to true before the dialog is queued on the
                    // UI thread, so later scans skip it.
                    string haveShowDialog = string.Format("RestallWhatsAppSucceed = {0}", BackupManager.RestallWhatsAppSucceed);
                    LogHelper.WriteLog("WhatsAppDataViewModel.OnActive", haveShowDialog);
                    if (!BackupManager.RestallWhatsAppSucceed)
                    {
                        BackupManager.RestallWhatsAppSucceed = true;
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            _reInstallOriginaWhatsAppDlg = new ReInstallOriginalWhatsAppDialog();
                            var mainWindow = System.Windows.Application.Current.MainWindow;
                            _reInstallOriginaWhatsAppDlg.Owner = mainWindow;
                            _reInstallOriginaWhatsAppDlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                            _reInstallOriginaWhatsAppDlg.ShowDialog();
                            _reInstallOriginaWhatsAppDlg = null;
                        });
                    }
                }, new CancellationToken(), TaskCreationOptions.LongRunning, TaskScheduler.Default);

                // The timer starts after the task is queued, so its ticks run alongside the
                // analysis.
                _scanTimer.Enabled = true;
                LogHelper.WriteLog("OnActive", "Start timer.");
                _scanTimer.Start();
            }
            catch (Exception ex)
            {
                // Setup failures are only logged, and base.OnActive still runs.
                LogHelper.WriteLog("OnActive", ex.Message);
            }

            base.OnActive();
        }

        /// <summary>
        /// On deactive method.
        /// </summary>
        public override void OnDeactive()
        {
            // Removing a new delegate for the same handler and target detaches the one added in
            // OnActive, because delegates compare by method and target.
            ConnectManager.GetInstance().DeviceDisconnectEvent -= new AndroidProc.DeviceDisconnectedEventHandler(WhatsAppDataViewModel_DeviceDisconnectEvent);

            if (_scanTimer.Enabled)
            {
                _scanTimer.Enabled = false;
                _scanTimer.Stop();
            }

            _scanTimer.Elapsed -= ScanTimer_Elapsed;

            // Selections and the session classification are emptied, so the next OnActive starts
            // from zero counts.
            this._selectedFiles.Clear();
            this._selectedChatsessions.Clear();
            if (this.SessionClassification.AllSessionInfos != null)
            {
                this.SessionClassification.AllSessionInfos.Clear();
                this.SessionClassification.AllMessageCount = 0;
            }
            if (this.SessionClassification.DeletedSessionInfos != null)
            {
                this.SessionClassification.DeletedMessageCount = 0;
                this.SessionClassification.DeletedSessionInfos.Clear();
            }
            if (this.SessionClassification.ExistSessionInfos != null)
            {
                this.SessionClassification.ExistSessionInfos.Clear();
                this.SessionClassification.ExistMessageCount = 0;
            }

            this._downloadFileSize = 0;

            try
            {
                // The handler is hooked only if the one-second timer in OnActive has fired;
                // otherwise nothing was hooked.
                if (_whatsAppSearchContent != null)
                { _whatsAppSearchContent.clearUpSearchedDataEventHandler -= ClearUpSearchedDataEventHander; }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("WhatsAppDataViewModel.OnDeactive", ex.Message);
            }

            base.OnDeactive();
        }

        /// <summary>
        /// On closing method.
        /// </summary>
        /// <returns></returns>
        public override bool OnClosing()
        {
            string exitInfo = string.Empty;
            // The confirmation text depends on whether the scan has finished.
            if (this._scanComplete)
            {
                exitInfo = GetLanguageString("scaning_data_show_close_to_exit");
            }
            else
            {
                exitInfo = GetLanguageString("scan_app_stop_tip");
            }

            TS.UI.Controls.MessageBoxResult msgResult = TS.UI.Controls.MessageBoxResult.None;
            msgResult = YesNoMessageDialogCustom.ShowMessage(exitInfo, softwareName, GetLanguageString("btn_yes"), GetLanguageString("btn_no"), MessageBoxImage.Question);
            // Yes sends an event, raises the stop flags and returns false. No returns true.
            if (TS.UI.Controls.MessageBoxResult.Yes == msgResult)
            {
                Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "AnalysisError", "ScanCloseSteup");
                StopScanFun();
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// On view load method.
        /// </summary>
        /// <param name="view"></param>
        public override void OnViewLoad(object view)
        {
            Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "ShowDataPage", "");
            // The view must be a ModernFrame whose Content is a BaseView. Any other view leaves
            // modernFrame null, and the next line throws.
            ModernFrame modernFrame = view as ModernFrame;
            this._baseView = modernFrame.Content as BaseView;
            this._view = view;

            base.OnViewLoad(view);
        }

        /// <summary>
        /// Device disconnect event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void WhatsAppDataViewModel_DeviceDisconnectEvent(object sender, DeviceBaseInfoEventArgs args)
        {
            // A disconnect after the scan is ignored. During a scan only the media pulls stop, and
            // JSON parsing keeps going. The warning text is read here and shown on the UI thread.
            if (this.ScanComplete==true)
            {
                return;
            }
            LogHelper.WriteLog("WhatsAppDataViewModel_DeviceDisconnectEvent", "Device disconnected");
            _stopPullFile = true;
            var tips = GetLanguageString("scaning_failed_unconnected_tip");
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "AnalysisError", "ScanDisconnectDevice");
                OkMessageDialogCustom.ShowMessage(tips, softwareName,
                    GetLanguageString("btn_ok"),
                    MessageBoxImage.Warning);
            });
        }

        /// <summary>
        /// Registers each member that has a Jid in ChatUserManager, under its own name or the name
        /// Util.SendId2Name gives the Jid. Previews and exports can then turn Jids into names.
        /// Members with a null Jid are skipped.
        /// </summary>
        private void GenerateUserDic(Chatsession session)
        {
            if (session.ChatMembers != null)
            {
                session.ChatMembers.ForEach(
                 delegate(ChatMember item)
                 {
                     if (item.Jid != null)
                     {
                         if (!string.IsNullOrEmpty(item.MemberName))
                         {
                             ChatUserManager.GetInstance().AddUser(item.Jid, item.MemberName);
                         }
                         else
                         {
                             ChatUserManager.GetInstance().AddUser(item.Jid, Util.SendId2Name(item.Jid));
                         }
                     }
                 }
                );
            }
        }


        /// <summary>
        /// Sorted copy of the last parsed session list, set at the end of JsonAnalysis.
        /// </summary>
        private List<SessionInfo> sessionInfosResult = null;

        /// <summary>
        /// Json analysis.
        /// </summary>
        /// <param name="jsonPath"></param>
        public void JsonAnalysis(string jsonPath)
        {
            try
            {
                // Turns the decrypted JSON into SessionInfo rows: titles, a preview of the last
                // message, normalized dates, media sizes and the deleted/existing split. It then
                // publishes the list sorted by session id. A missing file is only logged, and
                // every exception is caught and logged at the end.
                if (!File.Exists(jsonPath))
                {
                    LogHelper.WriteLog("JsonAnalysis", jsonPath + " not found");
                    return;
                }
                LogHelper.WriteLog("JsonAnalysis", "Start analysis " + jsonPath + "!");

                ChatData chatData = (ChatData)ObjSerializer.JsonToObject(jsonPath, typeof(ChatData));
                // Nothing is published when the data is null or reports zero sessions. A null
                // session list also returns at once without publishing.
                if (chatData != null && chatData.Size > 0)//there are data.
                {
                    LogHelper.WriteLog("JsonAnalysis", string.Format("The session count is {0}", chatData.Size));
                    if (chatData.Chatsessions == null)
                    {
                        return;
                    }

                    foreach (var session in chatData.Chatsessions)
                    {
                        #region Analysis session.
                        //stop or exit.
                        if (_stopAnalysisDB)
                        {
                            LogHelper.WriteLog("DbAnalysis", "Stop analysis sessions!");
                            // Breaking here still sorts and publishes the sessions gathered so
                            // far.
                            break;
                        }

                        // Sessions whose message list is null are left out of every list and
                        // count.
                        if (session.ChatMessages != null)
                        {
                            LogHelper.WriteLog("JsonAnalysis", string.Format("The message count is {0}", session.ChatMessages.Count));
                            
                            this.GenerateUserDic(session);

                            SessionInfo sessionInfo = new SessionInfo() { Title = session.Subject, Data = session };
                            sessionInfo.IsChecked = false;
                            // Groups and broadcast lists without a subject are titled by their
                            // members, such as "A, B". Other chats take the part of the Jid before
                            // "@", so "12345@x" gives "12345". A Jid without "@" makes Substring
                            // throw, which ends the whole parse in the outer catch.
                            if (session.SessionType == WhatsAppSessionType.CHAT_GROUP||session.SessionType == WhatsAppSessionType.CHAT_BROADCAST)//whatsApp message group
                            {
                                if (string.IsNullOrEmpty(sessionInfo.Title))
                                {
                                    sessionInfo.Title = GetSessionMembers(session);
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(session.Subject) && session.Jid != null)
                                {
                                    sessionInfo.Title = session.Jid.Substring(0, (int)session.Jid.IndexOf("@"));
                                }
                            }

                            // The chosen title is written back to Subject, so the HTML export and
                            // later lookups see the same name.
                            session.Subject = sessionInfo.Title;
                            LogHelper.WriteLog("JsonAnalysis", "Create session " + sessionInfo.Title);

                            // The count added here still includes empty NONE messages. The message
                            // loop further down removes them and subtracts one for each.
                            this.SessionClassification.AllSessionInfos.Add(sessionInfo);
                            this.SessionClassification.AllMessageCount += sessionInfo.Data.ChatMessages.Count;
                            this.SessionNumberTotal = this.SessionClassification.AllMessageCount;

                            // Added to the backing field, so nothing is announced until the sorted
                            // list is set at the end.
                            this.sessionInfos.Add(sessionInfo);
                            this._allSessions.Add(sessionInfo);

                            if (session.ChatMessages != null && session.ChatMessages.Count > 0)
                            {
                                // The preview uses the last message in stored order, not the
                                // latest one by date.
                                var lastChatMessage = session.ChatMessages.LastOrDefault();
                                if (lastChatMessage == null)
                                {
                                    continue;
                                }

                                #region Set last message.
                                // Send_date is still raw here, because the message loop below
                                // rewrites it later. The row shows the date as MM-dd-yyyy, and a
                                // failed parse leaves Time unset.
                                var lastTime = DateTime.Now;

                                if (DateTime.TryParse(lastChatMessage.Send_date, CultureInfo.CreateSpecificCulture("en-US"),DateTimeStyles.None, out lastTime))
                                {
                                    sessionInfo.Time = lastTime.ToString("MM-dd-yyyy");
                                }
                                else
                                {
                                    LogHelper.WriteLog("JsonAnalysis", string.Format("Parse {0} failed, and the time string is {1}", lastChatMessage.Type, lastChatMessage.Send_date));
                                }

                                sessionInfo.ProfileImagePath = session.ProfileImagePath;
                                // A NONE message previews its own content. Any other type starts
                                // with the enum name as its text, and the switch replaces that for
                                // the types it handles; TEXT previews its text. Types not listed
                                // keep the enum name.
                                if (lastChatMessage.Type == ChatMsgType.ANDROID_MSG_CONTENT_NONE)
                                {
                                    sessionInfo.Info = lastChatMessage.Content;
                                }
                                else
                                {
                                    sessionInfo.Info = lastChatMessage.Type.ToString();
                                    switch (lastChatMessage.Type)
                                    {
                                        case ChatMsgType.ANDROID_MSG_CONTENT_NONE:
                                            {
                                                break;
                                            }
                                        case ChatMsgType.ANDROID_MSG_CONTENT_TEXT:
                                            {
                                                sessionInfo.Info = lastChatMessage.Content;
                                                break;
                                            }
                                        case ChatMsgType.ANDROID_MSG_CONTENT_PIC:
                                            {
                                                sessionInfo.Info = GetLanguageString("whatapp_notice_one_photo");
                                                break;
                                            }
                                        case ChatMsgType.ANDROID_MSG_CONTENT_AUDIO:
                                            {
                                                sessionInfo.Info = GetLanguageString("whatapp_notice_one_audio");
                                                break;
                                            }
                                        case ChatMsgType.ANDROID_MSG_CONTENT_VIDEO:
                                            {
                                                sessionInfo.Info = GetLanguageString("whatapp_notice_one_video");
                                                break;
                                            }
                                        case ChatMsgType.ANDROID_MSG_CONTENT_FILE_ATTACH:
                                            {
                                                sessionInfo.Info = GetLanguageString("whatapp_notice_one_attachment");
                                                break;
                                            }
                                        // Stickers reuse the photo text; location and contact
                                        // cards reuse the attachment text.
                                        case ChatMsgType.ANDROID_MSG_CONTENT_STICKER:
                                            {
                                                sessionInfo.Info = GetLanguageString("whatapp_notice_one_photo");
                                                break;
                                            }
                                        case ChatMsgType.ANDROID_MSG_CONTENT_LOCATION:
                                            {
                                                sessionInfo.Info = GetLanguageString("whatapp_notice_one_attachment");
                                                break;
                                            }
                                        case ChatMsgType.ANDROID_MSG_CONTENT_CONTACT_CARD:
                                            {
                                                sessionInfo.Info = GetLanguageString("whatapp_notice_one_attachment");
                                                break;
                                            }
                                        // Calls, payments, system messages and the other types
                                        // listed here all reuse the attachment text.
                                        case ChatMsgType.ANDROID_MSG_CONTENT_CALL:
                                        case ChatMsgType.ANDROID_MSG_CONTENT_VOICE_CALL:
                                        case ChatMsgType.ANDROID_MSG_CONTENT_VIDEO_CALL:
                                        case ChatMsgType.ANDROID_MSG_CONTENT_RED_PACKET:
                                        case ChatMsgType.ANDROID_MSG_CONTENT_MONEY_TRANSFER:
                                        case ChatMsgType.ANDROID_MSG_CONTENT_SYSTEM_MESSAGE:
                                        case ChatMsgType.ANDROID_MSG_CONTENT_PIC_AND_TEXT:
                                        case ChatMsgType.ANDROID_MSG_CONTENT_VIDEO_AND_TEXT:
                                        case ChatMsgType.ANDROID_MSG_CONTENT_COUPONS_CARD:
                                        case ChatMsgType.ANDROID_MSG_CONTENT_EMOJI:
                                        case ChatMsgType.ANDROID_MSG_CONTENT_SMALL_APP:
                                        case ChatMsgType.ANDROID_MSG_CONTENT_SUBSCRIBE_NEWS:
                                        case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_ONE_TO_ONE_ADD:
                                        case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_SELF_ADD:
                                        case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_BECOME_ADMIN:
                                            {
                                                sessionInfo.Info = GetLanguageString("whatapp_notice_one_attachment");
                                                break;
                                            }
                                        case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_REMOVEED:
                                            {
                                                // Names of removed members are joined with commas
                                                // and the trailing comma is cut; an empty
                                                // System_Info array gives an empty list.
                                                StringBuilder sbDel = new StringBuilder();
                                                if (lastChatMessage.System_Info != null)
                                                {
                                                    for (int idx = 0; idx < lastChatMessage.System_Info.Length; idx++)
                                                    {
                                                        sbDel.Append(ChatUserManager.GetInstance().GetUser(lastChatMessage.System_Info[idx]));
                                                        sbDel.Append(",");
                                                    }
                                                    if (sbDel.Length > 0)
                                                    {
                                                        sbDel.Remove(sbDel.Length - 1, 1);
                                                    }
                                                }
                                                var name = ChatUserManager.GetInstance().GetUser(lastChatMessage.Send_id);
                                                sessionInfo.Info = string.Format(GetLanguageString("whatapp_notice_removed"), name, sbDel.ToString());
                                                break;
                                            }
                                        case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_ADD_IN:
                                            {
                                                // Same comma join for the members who joined;
                                                // without a list, the sender is the one who joined.
                                                StringBuilder sbItem = new StringBuilder();
                                                if (lastChatMessage.System_Info != null)
                                                {
                                                    for (int idx = 0; idx < lastChatMessage.System_Info.Length; idx++)
                                                    {
                                                        sbItem.Append(ChatUserManager.GetInstance().GetUser(lastChatMessage.System_Info[idx]));
                                                        sbItem.Append(",");
                                                    }
                                                    if (sbItem.Length > 0)
                                                    {
                                                        sbItem.Remove(sbItem.Length - 1, 1);
                                                    }
                                                }
                                                var name = ChatUserManager.GetInstance().GetUser(lastChatMessage.Send_id);
                                                sessionInfo.Info = string.Format(GetLanguageString("whatapp_notice_added_group"), sbItem.Length > 0 ? sbItem.ToString() : name);
                                                break;
                                            }
                                        // Subject changes and group creation put the sender's name
                                        // and the message Content into the localized text.
                                        case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_CHANGE_SUBJECT:
                                            {
                                                sessionInfo.Info = string.Format(GetLanguageString("whatapp_notice_change_subject"), Util.SendId2Name(lastChatMessage.Send_id), lastChatMessage.Content);
                                                break;
                                            }

                                        case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_CREATE:
                                            {
                                                sessionInfo.Info = string.Format(GetLanguageString("whatapp_notice_group_xxx"), Util.SendId2Name(lastChatMessage.Send_id), lastChatMessage.Content);
                                                break;
                                            }
                                        // Leaving a group and creating a broadcast list name only
                                        // the sender.
                                        case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_LEFT:
                                            {
                                                sessionInfo.Info = string.Format(GetLanguageString("whatapp_notice_left"), Util.SendId2Name(lastChatMessage.Send_id));//"group xxx left";
                                                break;
                                            }
                                        case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_BROADCAST:
                                            {
                                                sessionInfo.Info = string.Format(GetLanguageString("whatapp_notice_created_list"), Util.SendId2Name(lastChatMessage.Send_id));//"xxx created broadcast list";
                                                break;
                                            }
                                        case ChatMsgType.ANDROID_MSG_CONTENT_GROUP_JOIN:
                                            {
                                                // The added members' names are joined with commas.
                                                // A null System_Info leaves the enum name as the preview.
                                                if (lastChatMessage.System_Info != null)
                                                {
                                                    StringBuilder sbAdd = new StringBuilder();
                                                    for (int idx = 0; idx < lastChatMessage.System_Info.Length; idx++)
                                                    {
                                                        sbAdd.Append(ChatUserManager.GetInstance().GetUser(lastChatMessage.System_Info[idx]));
                                                        sbAdd.Append(",");
                                                    }
                                                    if (sbAdd.Length > 0)
                                                    {
                                                        sbAdd.Remove(sbAdd.Length - 1, 1);
                                                    }
                                                    sessionInfo.Info = string.Format(GetLanguageString("whatapp_notice_added"), sbAdd.ToString());
                                                }
                                                break;
                                            }
                                        default:
                                            {
                                                break;
                                            }
                                    }
                                }
                                #endregion

                                //remove empty text message and handle other message.
                                List<ChatMessage> tmpChatMessages = new List<ChatMessage>();
                                // Fetched once per session. When no adb service exists, media
                                // sizes stay as they came.
                                AdbService _adbservice = ConnectManager.GetInstance().GetCurrentAdbService();

                                foreach (var item in session.ChatMessages)
                                {
                                    if (_stopAnalysisDB)
                                    {
                                        LogHelper.WriteLog("DbAnalysis", "Stop analysis message!");
                                        // Breaking leaves the rest of this session's messages with
                                        // raw dates. The removal of empty messages below still
                                        // runs for those already found.
                                        break;
                                    }

                                    #region send_date
                                    DateTime sendtime;
                                    // A non-empty Send_date is parsed as en-US and rewritten as
                                    // yyyy-MM-dd HH:mm:ss, the form the selection sort parses
                                    // back. An unparsable one becomes a zero placeholder, and null
                                    // or empty dates stay as they are.
                                    if (!string.IsNullOrEmpty(item.Send_date))
                                    {
                                        sendtime = DateTime.Now;
                                        if (DateTime.TryParse(item.Send_date, CultureInfo.CreateSpecificCulture("en-US"), DateTimeStyles.None, out sendtime))
                                        {
                                            item.Send_date = sendtime.ToString("yyyy-MM-dd HH:mm:ss");
                                        }
                                        else
                                        {
                                            item.Send_date = "0000-00-00 00:00:00";
                                            LogHelper.WriteLog("msgItem.Send_date:", "Now Time is " + item.Send_date);
                                        }

                                    }
                                    #endregion

                                    #region ANDROID_MSG_CONTENT_NONE
                                    // A NONE message without content is collected here and removed
                                    // after the loop, because removing from the list while
                                    // enumerating it would throw.
                                    if ((item.Type == ChatMsgType.ANDROID_MSG_CONTENT_NONE) && (item.Content == null))
                                    {
                                        tmpChatMessages.Add(item);
                                    }
                                    #endregion

                                    #region delete flag
                                    // Messages of a session flagged as deleted take that flag
                                    // unless they carry their own, so the split further down
                                    // counts them as deleted.
                                    if (session.Deleted != null && item.Deleted == null)
                                    {
                                        item.Deleted = session.Deleted;
                                    }
                                    #endregion

                                    #region size format
                                    switch (item.Type)
                                    {
                                        case ChatMsgType.ANDROID_MSG_CONTENT_AUDIO:
                                        case ChatMsgType.ANDROID_MSG_CONTENT_VIDEO:
                                        case ChatMsgType.ANDROID_MSG_CONTENT_PIC:
                                            {
                                                // Without Media_size, the device is asked for the
                                                // size of /sdcard/WhatsApp/ plus Media_name, and a
                                                // failure stores "0 byte". A numeric byte count
                                                // becomes readable text through StorageConverter,
                                                // and other text stays. With no adb service this
                                                // whole step is skipped.
                                                if (_adbservice != null)
                                                {
                                                    if (item.Media_size == null)//dec file is invalid , get org file size 
                                                    {
                                                        string rerurnpath = "";
                                                        string OrgMedia_path = "/sdcard/WhatsApp/" + item.Media_name;
                                                        AdbSdkError nres = _adbservice.AdbGetTargetDirectorySize(OrgMedia_path, out rerurnpath);

                                                        if (nres == AdbSdkError.AdbSdkSucceed)
                                                        {
                                                            item.Media_size = rerurnpath;
                                                            LogHelper.WriteLog("JsonAnalysis", "Set " + OrgMedia_path + " file size " + rerurnpath);
                                                        }
                                                        else
                                                        {
                                                            item.Media_size = "0 byte";
                                                            LogHelper.WriteLog("JsonAnalysis", "Get " + OrgMedia_path + " size failed, the size is " + rerurnpath + ", and result s " + nres);
                                                        }

                                                    }
                                                    else
                                                    {
                                                        long sizelength = 0;
                                                        if (long.TryParse(item.Media_size, out sizelength))
                                                        {
                                                            StorageConverter sc = new StorageConverter();
                                                            item.Media_size = sc.Convert(sizelength, null, null, null).ToString();
                                                        }
                                                    }
                                                }
                                                // An audio duration in seconds becomes minutes and
                                                // seconds, so 125 gives "02:05". Non-numeric values
                                                // stay as they are.
                                                if (item.Type == ChatMsgType.ANDROID_MSG_CONTENT_AUDIO)
                                                {
                                                    int time = 0;
                                                    if (int.TryParse(item.Media_Duration, out time))
                                                    {
                                                        TimeSpan ts = new TimeSpan(0, 0, time);
                                                        item.Media_Duration = ts.ToString(@"mm\:ss");
                                                    }
                                                }
                                                break;
                                            }
                                        case ChatMsgType.ANDROID_MSG_CONTENT_STICKER:
                                            {
                                                string contentpath = string.Empty;
                                                string stickerPath = string.Empty;
                                                // A sticker's local copy lives under the backup
                                                // media path in "WhatsApp Stickers". It is pulled
                                                // only when absent, and the path goes by reference
                                                // because GetFileFromDevice may change the name. If
                                                // the file still does not exist, the bundled default
                                                // sticker is used.
                                                contentpath = Path.Combine(BackupManager.BackupMediaPath, "WhatsApp Stickers", item.Media_path.TSGetFileName());
                                                stickerPath = item.Media_path;

                                                if (!File.Exists(contentpath))
                                                {
                                                    GetFileFromDevice(stickerPath, ref contentpath);
                                                }

                                                if (!File.Exists(contentpath))
                                                {
                                                    contentpath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", "icons", "defaultSticker.webp");
                                                }

                                                item.Thumb_path= contentpath;
                                                break;
                                            }
                                    }
                                    #endregion

                                    // Counts every handled message, including the empty ones
                                    // removed just below.
                                    this.SessionNumber += 1;
                                }//end foreach ChatMessages .

                                // Each removal also lowers the total, so the two counters stay
                                // paired.
                                foreach (var remItem in tmpChatMessages)
                                {
                                    session.ChatMessages.Remove(remItem);
                                    this.SessionClassification.AllMessageCount--;
                                    this.SessionNumberTotal = this.SessionClassification.AllMessageCount;
                                }
                            }//end if

                            #region Deleted.
                            // A session flagged deleted goes to the deleted list with all its
                            // messages counted. Otherwise its messages are split: any flagged
                            // "deleted" mark the session deleted and add it to the deleted list,
                            // and any with no flag add it to the existing list too. A message with
                            // some other flag value counts in neither list.
                            if (session.Deleted == "deleted")
                            {
                                this.SessionClassification.DeletedSessionInfos.Add(sessionInfo);
                                this.SessionClassification.DeletedMessageCount += session.ChatMessages.Count;
                                LogHelper.WriteLog("DbAnalysis", "Find deleted data " + sessionInfo.Title);
                            }
                            else
                            {
                                var deledMsg = session.ChatMessages.FindAll(new Predicate<ChatMessage>(p => p.Deleted != null && p.Deleted == "deleted"));
                                var existMsg = session.ChatMessages.FindAll(new Predicate<ChatMessage>(p => p.Deleted == null));
                                if (deledMsg != null && deledMsg.Count > 0)
                                {
                                    sessionInfo.Data.Deleted = "deleted";
                                    this.SessionClassification.DeletedSessionInfos.Add(sessionInfo);
                                    this.SessionClassification.DeletedMessageCount += deledMsg.Count;
                                    LogHelper.WriteLog("DbAnalysis", "Find deleted data " + sessionInfo.Title);
                                }
                                if (existMsg != null && existMsg.Count > 0)
                                {
                                    this.SessionClassification.ExistSessionInfos.Add(sessionInfo);
                                    this.SessionClassification.ExistMessageCount += existMsg.Count();
                                }
                            }
                            #endregion
                        }//end if session!=null.
                        #endregion
                    }

                    // SessionComparer sorts the sessions by ascending session id, and the setter
                    // then snaps SessionNumber to the total.
                    sessionInfosResult = sessionInfos.ToList();
                    sessionInfosResult.Sort(new SessionComparer());
                    this.SessionInfos = new AsyncObservableCollection<SessionInfo>(sessionInfosResult);
                }

                LogHelper.WriteLog("DbAnalysis", string.Format("DbAnalysis task complete, data size is {0}.", chatData.Size));
            }
            catch (Exception dbexp)
            {
                // The inner exception, when present, is logged in place of the outer one.
                if (dbexp.InnerException != null)
                {
                    LogHelper.WriteLog("JsonAnalysis", "Analysis exception", dbexp.InnerException);
                }
                else
                {
                    LogHelper.WriteLog("JsonAnalysis", "Analysis exception", dbexp);
                }
            }
        }


        /// <summary>
        /// Database analysis.
        /// </summary>
        /// <param name="dbPath"></param>
        /// <returns></returns>
        public Task<AndroidPackageDataErrorCode> DbAnalysis(string dbPath)
        {
            // Returns a started task that turns the device backup into parsed sessions. An
            // existing TMP\android_whatsapp.json under the device folder is parsed directly.
            // Otherwise the decrypter runs first, and its completion event supplies the path of
            // the JSON it wrote. A failed decryption flags the backup for deletion and returns its
            // code without parsing; any exception returns AndroidPackageData_InnerHandleError.
            LogHelper.WriteLog("DbAnalysis", "Start DbAnalysis task.");
            return Task<AndroidPackageDataErrorCode>.Factory.StartNew(() =>
            {
                try
                {
                    string bakupJsonPath = Path.Combine(dbPath, "TMP", "android_whatsapp.json");
                    AndroidPackageDataErrorCode decryptResult = AndroidPackageDataErrorCode.AndroidPackageDataSuccess;
                    if (!File.Exists(bakupJsonPath))
                    {
                        AndroidWhatsApp.AndroidWhatsAppDecrypt dec = new AndroidWhatsApp.AndroidWhatsAppDecrypt();
                        dec.CLIInitAndroidPackageData(AppDomain.CurrentDomain.BaseDirectory + @"Logs", AppDomain.CurrentDomain.BaseDirectory + @"config");
                        // Attached before GetAndroidWhatsAppInfo runs, so the path it reports
                        // replaces the default before JsonAnalysis reads it.
                        dec.DecryptCompleteEvent += delegate(object o, string e)
                        {
                            bakupJsonPath = e.ToString();
                            LogHelper.WriteLog("DbAnalysis", "Set decrypt json file path " + bakupJsonPath);
                        };


                        decryptResult = dec.GetAndroidWhatsAppInfo(dbPath);
                        if (decryptResult == AndroidPackageDataErrorCode.AndroidPackageDataSuccess)
                        {
                            LogHelper.WriteLog("DbAnalysis", "DbAnalysis succeed!");
                        }
                        else
                        {
                            this._needCleanBackupFolder = true;//Clean back up.
                            LogHelper.WriteLog("DbAnalysis", "DbAnalysis failed and code is " + decryptResult);
                            return decryptResult;
                        }
                    }

                    JsonAnalysis(bakupJsonPath); 
                    // The event is sent whenever JsonAnalysis returns, including after it has
                    // logged a parse error, because JsonAnalysis catches its own exceptions.
                    Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "AnalysisDataProgress", "AnalysisDeletedDataSuccess");

                    return decryptResult;
                }
                catch (Exception exp)
                {
                    LogHelper.WriteLog("DbAnalysis", "DbAnalysis task complete with error", exp);
                    return AndroidPackageDataErrorCode.AndroidPackageData_InnerHandleError;
                }
            });
        }

        /// <summary>
        /// Attachment folders analysis.
        /// </summary>
        /// <returns></returns>
        private Task<int> AttachmentFoldersAnalysis(DeviceBaseInfo device)
        {
            // Returns a started task that lists the phone's media folder over adb. FindFiles then
            // pulls each top-level folder's files, with at most five pulls running at once. A
            // failed listing flags the backup for deletion, but any listing returned is still
            // processed. The result is the adb error code cast to int.
            LogHelper.WriteLog("AttachmentFoldersAnalysis", "Start attachment analysis task.");
            return Task<int>.Factory.StartNew(() =>
            {
                AdbService adbService = new AdbService(device);

                AdbSdkError analysisRes = adbService.AdbGetTargetDirectoryInfo(this._attachmentRoot.Path, false, true, out this._mediaDirInfo);
                if (analysisRes != AdbSdkError.AdbSdkSucceed)
                {
                    _needCleanBackupFolder = true;//Clean back up.
                    LogHelper.WriteLog("AttachmentFoldersAnalysis", "Get " + this._attachmentRoot.Path + " directory info failed, and the result is " + analysisRes);
                }
                if (this._mediaDirInfo != null)
                {
                    if (this._mediaDirInfo.ChildDirectories != null)
                    {
                        List<Task> taskList = new List<Task>();
                        foreach (var item in this._mediaDirInfo.ChildDirectories)
                        {
                            if (_stopPullFile)
                            {
                                LogHelper.WriteLog("AttachmentFoldersAnalysis", "Stop analysis attachment folders!");
                                break;
                            }
                            // Folders with neither subfolders nor files get no entry.
                            if (item.ChildDirectories != null || item.ChildFiles != null)
                            {
                                AttachmentInfo folderAttachmentInfo = new AttachmentInfo();
                                folderAttachmentInfo.Parent = this._attachmentRoot;
                                folderAttachmentInfo.Path = item.Name;
                                folderAttachmentInfo.IsFolder = true;
                                folderAttachmentInfo.Title = item.Name.TSGetFileName();
                                // Each folder's files land on the PC in
                                // <BackupDbFolder>\<serial>\Media\<folder title>.
                                folderAttachmentInfo.LocalPath = Path.Combine(GetLocalMediaPath(),folderAttachmentInfo.Title);

                                // Built here, before FindFiles reads it; no view binds to it.
                                folderAttachmentInfo.Children = new AsyncObservableCollection<AttachmentInfo>();

                                _attachmentRoot.Children.Add(folderAttachmentInfo);//root children add.

                                var t =  FindFiles(adbService, folderAttachmentInfo, item, folderAttachmentInfo.LocalPath);
                                taskList.Add(t);

                                // With five tasks in the list, the loop waits for any one to
                                // finish, then drops those that ran to completion. Tasks that
                                // ended in another state stay in the list and still count toward
                                // the limit.
                                if (taskList.Count > 4)
                                {
                                    Task.WaitAny(taskList.ToArray());
                                    taskList.RemoveAll(t1 => t1.Status == TaskStatus.RanToCompletion);
                                    LogHelper.WriteLog("AttachmentFoldersAnalysis", string.Format("Remove completion task, and the query task count is {0}", taskList.Count));
                                }
                            }
                        }

                        // Every folder task must finish before the size report runs and this task
                        // ends. When the listing has no child directories, no report or event is
                        // sent.
                        Task.WaitAll(taskList.ToArray());
                        this.ReportWhatsAppAttachementsSize();
                        Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "AnalysisDataProgress", "getAttachementsSuccess");
                        LogHelper.WriteLog("AttachmentFoldersAnalysis", "Attachment analysis task complete.");
                    }
                }

                return (int)analysisRes;
            });
        }

        /// <summary>
        /// Find files.
        /// </summary>
        /// <param name="adb"></param>
        /// <param name="parentInfo"></param>
        /// <param name="dirInfo"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private Task FindFiles(AdbService adb, AttachmentInfo parentInfo, AndroidDirectoryInfo dirInfo, string path)
        {
            // The local folder is created on the calling thread before the task starts. The task
            // walks the subtree breadth first, so files from nested device folders all join
            // parentInfo's flat list and land in this one local folder. Clashing names there get a
            // counter suffix from GetFileFromDevice.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            LogHelper.WriteLog("FindFiles", "*****Start get " + parentInfo.Title + " child files task.*****");
            return Task.Factory.StartNew(() =>
            {
                Queue<AndroidDirectoryInfo> directoryTree = new Queue<AndroidDirectoryInfo>();
                directoryTree.Enqueue(dirInfo);
                while (directoryTree.Count > 0)
                {
                    AndroidDirectoryInfo tmpdir = directoryTree.Dequeue();
                    if (tmpdir.ChildDirectories != null)
                    {
                        foreach (var item in tmpdir.ChildDirectories)
                        {
                            if (_stopPullFile)
                            {
                                break;
                            }
                            directoryTree.Enqueue(item);
                        }
                    }

                    if (tmpdir.ChildFiles != null && tmpdir.ChildFiles.Count > 0)
                    {
                        // A folder enters the bound folder list when its first file is found. Each
                        // task adds only its own folder, so two tasks never add the same one.
                        if (!AttachmentFolder.Contains(parentInfo))
                        {
                            LogHelper.WriteLog("FindFiles", "Add folder " + parentInfo.Title);
                            AttachmentFolder.Add(parentInfo); //Add current folder.
                        }

                        var files = tmpdir.ChildFiles;

                        foreach (var item in files)
                        {
                            try
                            {
                                if (_stopPullFile)
                                {
                                    LogHelper.WriteLog("FindFiles", "Stop pull file!");
                                    break;
                                }

                                string localMediaPath = Path.Combine(path, item.Name.TSGetFileName());
                                // A file already listed under this folder by device path is
                                // skipped, so a repeated walk does not pull it again.
                                if (parentInfo.Children.Count > 0)
                                {
                                    var inf = parentInfo.Children.FirstOrDefault(p => p.Path == item.Name);
                                    if (inf != null)
                                    {
                                        continue;
                                    }
                                }
                                #region Pull data from device.
                                // localMediaPath goes by reference because a clash renames the
                                // local copy; the name after the call is the one recorded.
                                GetFileFromDevice(item.Name,ref localMediaPath);
                                #endregion

                                AttachmentInfo tempInfo = new AttachmentInfo();
                                tempInfo.Parent = parentInfo;
                                tempInfo.Path = item.Name;
                                tempInfo.Title = item.Name.TSGetFileName();
                                tempInfo.IsFolder = false;
                                tempInfo.CreateTime = item.Time;
                                // When localMediaPath is rooted, Path.Combine returns it
                                // unchanged.
                                tempInfo.LocalPath = Path.Combine(GetLocalMediaPath(), localMediaPath);

                                var fileInfo = new FileInfo(tempInfo.LocalPath);
                                // Size comes from the pulled copy. If the pull left no file,
                                // FileInfo.Length throws, the catch flags the backup for deletion,
                                // and the file is left out.
                                tempInfo.Size = fileInfo.Length;

                                // A stop raised during the pull keeps this file out of the list.
                                if (!_stopPullFile)
                                {
                                    parentInfo.Children.Add(tempInfo);
                                }
                                // _downloadFileSize drives the estimate in GetRemainTime.
                                // AttachmentCountTotal follows the count while scanning, and the
                                // collection setters later reset AttachmentCount to it. Up to five
                                // folder tasks count at once, so they take turns.
                                lock (this._attachmentRoot)
                                {
                                    this._downloadFileSize += tempInfo.Size;
                                    this.AttachmentCount++;
                                    this.AttachmentCountTotal = this.AttachmentCount;
                                }
                            }
                            catch (Exception expm)
                            {
                                _needCleanBackupFolder = true;
                                LogHelper.WriteLog("FindFiles", "error", expm);
                            }
                        }
                    }
                }

                LogHelper.WriteLog("FindFiles", "*****End get " + parentInfo.Title + " child files task.*****");
            });
        }

        /// <summary>
        /// Whatsapp data analysis.
        /// </summary>
        /// <returns></returns>
        private bool WhatsAppDataAnalysis()
        {
            // Resets the stop and cleanup flags, then waits with no time limit, polling every 100
            // ms, until a device is known.
            this.Stopping = false;
            _needCleanBackupFolder = false;
            _stopAnalysisDB = false;
            _stopPullFile = false;

            while (ConnectManager.GetInstance().GetCurrentInfo()==null)
            {
                LogHelper.WriteLog("WhatsAppDataAnalysis","Wait for device reconnected");
                Thread.Sleep(100);
            }

            DeviceBaseInfo device = ConnectManager.GetInstance().GetCurrentInfo();
            LogHelper.WriteLog("WhatsAppDataAnalysis", "Get device state " + device.Status);

            // This display name is what the page shows, and ExportTask writes it into the HTML.
            this.DeviceModel = ConnectManager.GetInstance().DisplayDevice;
            // A missing backup root, or a missing device subfolder below, returns false before any
            // task starts; OnActive still marks the scan complete.
            if (!Directory.Exists(this._bakupPath))
            {
                LogHelper.WriteLog("WhatsAppDataAnalysis", "Not find backup path " + this._bakupPath);
                return false;
            }

            // On a first scan RemainTime is still five minutes, above the one-minute cutoff, so
            // GetRemainTime returns it unchanged.
            this.RemainTime = GetRemainTime();
            LogHelper.WriteLog("WhatsAppDataAnalysis", string.Format("Get remain time {0}s", this.RemainTime.TotalSeconds));

            string deviceBackupPath = Path.Combine(this._bakupPath, device.Serial);
            string[] dic = Directory.GetDirectories(this._bakupPath);
            // GetDirectories returns paths that start with the root it was given, so the combined
            // path matches this serial's entry exactly.
            if (!dic.Contains(deviceBackupPath))
            {
                LogHelper.WriteLog("WhatsAppDataAnalysis", "Not find backup device path " + deviceBackupPath);
                return false;
            }

            // Both analyses start here and run in parallel. The method blocks until both end,
            // whatever they return.
            this._dbAnalysisTask = this.DbAnalysis(deviceBackupPath);
            this._attachmentFoldersAnalysisTask = this.AttachmentFoldersAnalysis(device);

            Task.WaitAll(this._dbAnalysisTask, this._attachmentFoldersAnalysisTask);

            LogHelper.WriteLog("WhatsAppDataAnalysis", "All task complete.");
            this.ScanComplete = true;
            this.Stopping = false;
            Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "ShowDataComplete001", "");
            return true;
        }

        /// <summary>
        /// Get remain time.
        /// </summary>
        /// <returns></returns>
        private TimeSpan GetRemainTime()
        {
            // Any time above one minute is returned unchanged, so the countdown runs down on its
            // own until then.
            if (this.RemainTime > new TimeSpan(0, 1, 0))
            {
                return this.RemainTime;
            }

            // While the media pull has not started or is still running, the estimate is the bytes
            // left at 10 MiB per second, with a floor of 10 s. With 500 MiB on the phone and 200
            // MiB pulled, 300 MiB gives 30 s. If more has been pulled than reported, the rest
            // counts as 0, which gives 10 s.
            if (this._attachmentFoldersAnalysisTask == null || this._attachmentFoldersAnalysisTask.IsCompleted == false)
            {
                if (this._mediaSize == 0)
                {
                    this._mediaSize = ConnectManager.GetInstance().GetCurrentWhatsAppMediaSize();
                }

                long remainSize = this._mediaSize - this._downloadFileSize;
                long speed = 10 * 1024 * 1024; //10M/s
                long remainSecond = ((remainSize > 0 ? remainSize : 0) / speed);
                if (remainSecond < 10)
                {
                    remainSecond = 10;
                }
                return new TimeSpan(0, 0, Convert.ToInt32(remainSecond));
            }


            // Once the media pull has finished, a fixed five minutes is returned.
            return new TimeSpan(0, 5, 0);
        }

        /// <summary>
        /// It could be get local media path.
        /// </summary>
        /// <returns></returns>
        private string GetLocalMediaPath()
        {
            // Needs a connected device. The result is <BackupDbFolder>\<serial>\Media.
            DeviceBaseInfo device = ConnectManager.GetInstance().GetCurrentInfo();
            return Path.Combine(BackupManager.BackupDbFolder, device.Serial, "Media");
        }

        /// <summary>
        /// Stop Scan
        /// </summary>
        private void StopScanFun()
        {
            // Raises all scan stop flags, and each polling loop ends at its next check. While the
            // scan task runs, Stop is called on a new AndroidWhatsAppDecrypt instance, and the
            // timer is halted. The bar keeps its value until the scan task sets it to 100.
            Stopping = true;
            _stopAnalysisDB = true;
            _stopPullFile = true;
            if (_analysisTask != null && !_analysisTask.IsCompleted)
            {
                AndroidWhatsAppDecrypt dec = new AndroidWhatsAppDecrypt();
                dec.Stop();
            }

            if (_scanTimer.Enabled)
            {
                _scanTimer.Enabled = false;
                _scanTimer.Stop();
            }
        }

        /// <summary>
        /// Stop command on scan.
        /// </summary>
        public RelayCommand StopCommand
        {
            get
            {
                // Each read of the property builds a new command. The event is sent before the
                // question, and No clears Stopping.
                return new RelayCommand(p =>
                {
                    //Stop
                    Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "AnalysisError", "ScanStopScan");
                    if (YesNoMessageDialogCustom.ShowMessage(GetLanguageString("scan_app_stop_tip"), softwareName,
                                                            GetLanguageString("btn_yes"), GetLanguageString("btn_no"),
                                                            MessageBoxImage.Question) == TS.UI.Controls.MessageBoxResult.Yes)
                    {
                        LogHelper.WriteLog("StopCommand", "Stop analysis");
                        StopScanFun();
                    }
                    else
                    {
                        Stopping = false;
                    }
                });
            }
        }
        #endregion

        #region DataCmdViewModel.

        /// <summary>
        /// Sure to whether selected all child check boxes.
        /// </summary>
        public RelayCommand SelectedAllCommand
        {
            get
            {
                return new RelayCommand(delegate(object p)
                {
                    // The master check box drives both sections. It sets the chats header state
                    // and runs the sessions command, then does the same for attachments. All data
                    // commands here are enabled only after ScanComplete.
                    WhatsApp_dbCBState = (bool?)p;
                    this.SessionsSelectedAllCommand.Execute((bool?)p);
                    WhatsApp_FileCBState = (bool?)p;
                    this.AttachmentsSelectedAllCommand.Execute((bool?)p);
                }, b=>this.ScanComplete);
            }
        }

        /// <summary>
        /// Sure to whether selected all child check boxes.
        /// </summary>
        public RelayCommand SessionsSelectedAllCommand
        {
            get
            {
                return new RelayCommand(delegate(object p)
                {
                    // Only the sessions currently displayed, after any search or filter, change.
                    // Contains keeps a session that was already chosen from being added twice, and
                    // removing one that is not listed does nothing. The chats header is set by the
                    // caller, not here.
                    foreach (var item in this.SessionInfos)
                    {
                        if (item.IsChecked != (bool?)p)
                        {
                            item.IsChecked = (bool?)p;
                        }

                        if ((bool?)p == true)
                        {
                            if (!_selectedChatsessions.Contains(item.Data))
                            {
                                _selectedChatsessions.Add(item.Data);
                            }
                        }
                        else
                        {
                            _selectedChatsessions.Remove(item.Data);
                        }

                    }
                    ChangeAllCheck();
                }, b=>this.ScanComplete);
            }
        }

        /// <summary>
        /// Select chatsession command.
        /// </summary>
        public RelayCommand SessionsSelectedCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // Runs after a session's check box changed, so IsChecked already holds the new
                    // value. The header becomes true when every displayed session is checked,
                    // false when none is, and null otherwise: two of three checked gives null.
                    SessionInfo selectedItem = p as SessionInfo;
                    if (selectedItem.IsChecked == true)//Add parameters which will be restored.
                    {
                        this._selectedChatsessions.Add(selectedItem.Data);
                    }
                    else if (selectedItem.IsChecked == false || selectedItem.IsChecked == null)
                    {
                        this._selectedChatsessions.Remove(selectedItem.Data);
                    }

                    if (this.SessionInfos.All(item => item.IsChecked == true))
                    {
                        this.WhatsApp_dbCBState = true;
                    }
                    else if (this.SessionInfos.All(item => item.IsChecked == false))
                    {
                        this.WhatsApp_dbCBState = false;
                    }
                    else
                    {
                        this.WhatsApp_dbCBState = null;
                    }

                    ChangeAllCheck();
                }, b=>this.ScanComplete);
            }
        }

        /// <summary>
        /// Sure to whether selected all child check boxes.
        /// </summary>
        public RelayCommand AttachmentsSelectedAllCommand
        {
            get
            {
                return new RelayCommand(delegate(object p)
                {
                    // Each displayed folder takes the new state, then the folder command copies it
                    // to that folder's files and recomputes the headers.
                    foreach (var item in this.AttachmentFolder)
                    {

                        if (item.IsChecked != (bool?)p)
                        {
                            item.IsChecked = (bool?)p;
                        }
                        this.AttachmentFolderSelectedAllCommand.Execute((AttachmentInfo)item);
                    }
                }, b=>this.ScanComplete);
            }
        }

        /// <summary>
        /// Sure to whether selected all child check boxes.
        /// </summary>
        public RelayCommand AttachmentFolderSelectedAllCommand
        {
            get
            {
                return new RelayCommand(delegate(object p)
                {
                    // The folder's state is copied to each child whose state differs, and only
                    // those children are added to or removed from the selection, so a file already
                    // checked is not added twice. The header then becomes true, false or null from
                    // all displayed folders.
                    AttachmentInfo info = p as AttachmentInfo;
                    if (info != null)
                    {
                        foreach (var item in info.Children)
                        {
                            if (item.IsChecked != (bool?)info.IsChecked)
                            {
                                item.IsChecked = info.IsChecked;

                                if (item.IsChecked == true)
                                {
                                    this._selectedFiles.Add(item);
                                }
                                else
                                { 
                                    if (_selectedFiles.Contains(item))
                                    {
                                        this._selectedFiles.Remove(item);
                                    }
                                }
                            }
                        }

                        if (this.AttachmentFolder.All(item => item.IsChecked == true))
                        {
                            this.WhatsApp_FileCBState = true;
                        }
                        else if (AttachmentFolder.All(item => item.IsChecked == false))
                        {
                            this.WhatsApp_FileCBState = false;
                        }
                        else
                        {
                            this.WhatsApp_FileCBState = null;
                        }
                        ChangeAllCheck();
                    }
                }, b=>this.ScanComplete);
            }
        }

        /// <summary>
        /// Select attachment folders command.
        /// </summary>
        public RelayCommand AttachmentFileSelectedCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // Runs after one file's check box changed. The selection list follows it, and
                    // BubbleCheck then updates the folder and header states above it.
                    AttachmentInfo selectedItem = p as AttachmentInfo;
                    if (selectedItem != null)
                    {
                        if (selectedItem.IsChecked == true)
                        {
                            this._selectedFiles.Add(selectedItem);
                        }
                        else
                        {
                            if (this._selectedFiles.Contains(selectedItem))
                            {
                                this._selectedFiles.Remove(selectedItem);
                            }
                        }      
                        BubbleCheck(selectedItem, selectedItem.IsChecked);
                    }
                }, b=>this.ScanComplete);
            }
        }

        /// <summary>
        /// Stop export.
        /// </summary>
        public RelayCommand StopExportCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // Bound to the progress dialog's stop button. At 99.5 percent or more it only
                    // logs. Below that, Yes sets _stopExport for the HTML writer and the copy
                    // loop, and No opens a fresh modal progress dialog bound to ExportValue and
                    // this command.
                    LogHelper.WriteLog("StopExportCommand==>ExportValue:", ExportValue.ToString());
                    if (ExportValue < 99.5)
                    {
                        if (YesNoMessageDialogCustom.ShowMessage(GetLanguageString("recover_data_title_sure_cancel"), softwareName, GetLanguageString("btn_yes"), GetLanguageString("btn_no"), MessageBoxImage.Question) == TS.UI.Controls.MessageBoxResult.Yes)
                        {
                            _stopExport = true;
                        }
                        else
                        {
                            ProgressDialog dialog = new ProgressDialog();
                            dialog.DataContext = this;
                            dialog.SetBinding(ProgressDialog.ProgressValueProperty, "ExportValue");
                            dialog.SetBinding(ProgressDialog.StopCommandProperty, "StopExportCommand");

                            var mainWindow = System.Windows.Application.Current.MainWindow;

                            dialog.Owner = mainWindow;
                            dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                            dialog.ShowDialog();
                        }
                    }
                    else
                    {
                        LogHelper.WriteLog("ExportTask", string.Format("Export file cout {0}", this._exportedCount));
                        return;
                    }

                }, null);
            }
        }

        /// <summary>
        /// Recovery data command.
        /// </summary>
        public RelayCommand RecoveryCommand
        {
            get
            {
                return new RelayCommand(delegate(object p)
                {
                    // Clears any earlier stop, then checks that something is chosen and that a
                    // target drive exists. Each failed check shows a warning and ends the command.
                    _stopExport = false;
                    Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "ClickRecover", "");
                    if (_selectedFiles.Count == 0 && _selectedChatsessions.Count == 0)
                    {
                        OkMessageDialogCustom.ShowMessage(GetLanguageString("recover_data_title_selected_data"), softwareName,
                            GetLanguageString("btn_ok"),
                            MessageBoxImage.Warning);
                        return;
                    }

                    // The target is the drive that DiskHelper reports as having the most free
                    // space; an empty string means none was found.
                    string selectedFolderPath = DiskHelper.GetHardDiskLargestFreeSpace();
                    if (selectedFolderPath == "")
                    {
                        OkMessageDialogCustom.ShowMessage(GetLanguageString("recover_data_title_change_path"), softwareName,
                           GetLanguageString("btn_ok"),
                             MessageBoxImage.Warning);
                        return;
                    }
                    try
                    {
                        // Only selected files that still exist locally are summed, and chat HTML
                        // is not counted. The export is refused only when the sum exceeds free
                        // space plus 10 MiB, so 105 MiB of files against 100 MiB free still goes
                        // ahead. The warning names the drive by the first character of the path.
                        long exportLength = 0;
                        for (int i = 0; i < _selectedFiles.Count; i++)
                        {
                            if (File.Exists(_selectedFiles[i].LocalPath))
                            {
                                FileInfo fi = new FileInfo(_selectedFiles[i].LocalPath);
                                exportLength += fi.Length;
                            }
                        }

                        long DiskGetFreeSpace = DiskHelper.GetHardDiskFreeSpace(selectedFolderPath);

                        if (exportLength > DiskGetFreeSpace + 10 * 1024 * 1024)
                        {
                            LogHelper.WriteLog("ExportTask", "Export failed , Insufficient target disk space.");
                            OkMessageDialogCustom.ShowMessage(string.Format(GetLanguageString("recover_data_title_clean_space"), selectedFolderPath.Substring(0, 1)), softwareName, GetLanguageString("btn_ok"), MessageBoxImage.Warning);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed space check is only logged, and the export goes on.
                        LogHelper.WriteLog("ExportTask", "Exception:" + ex);
                    }

                    ProgressDialog dialog = new ProgressDialog();
                    dialog.DataContext = this;
                    dialog.SetBinding(ProgressDialog.ProgressValueProperty, "ExportValue");
                    dialog.SetBinding(ProgressDialog.StopCommandProperty, "StopExportCommand");

                    var mainWindow = System.Windows.Application.Current.MainWindow;

                    dialog.Owner = mainWindow;
                    dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                    // The continuation runs when the export task ends in any state. On the UI
                    // thread it closes the dialog and opens the export folder, or the backup
                    // folder when the export folder does not exist. ShowDialog then blocks this
                    // command until the dialog closes.
                    ExportTask(selectedFolderPath)
                        .ContinueWith(t =>
                        {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            if (dialog != null)
                            {
                                dialog.Close();
                                if (Directory.Exists(_openPath))
                                {
                                    Process.Start(Path.Combine(_openPath));
                                }
                                else
                                {
                                    //file folder no exist. exception  
                                    Process.Start(Path.Combine(BackupManager.BackupDbFolder));
                                }
                            }

                        });
                    });
                    dialog.ShowDialog();

                }, b=>this.ScanComplete);
            }
        }
        #endregion

        #region Search,Filter,BackCommand
        /// <summary>
        /// Search item command.
        /// </summary>
        public RelayCommand SearchCommand
        {
            get
            {
                return new RelayCommand(delegate(object p)
                {
                    // The view's current tab type decides what is searched. The key is lowercased
                    // to match the lowercased fields.
                    SelectedInfoType selectedInfoType = ((dynamic)(this._view as ModernFrame).Content).CurrentSelectedInfoType;
                    switch (selectedInfoType)
                    {
                        case SelectedInfoType.SessionInfoType:
                            {
                                if (p != null && !string.IsNullOrEmpty(p.ToString()))
                                {
                                    // The search covers the sessions currently shown, so a second
                                    // search narrows the first result. A null result shows an
                                    // empty list.
                                    AsyncObservableCollection<SessionInfo> searchResult = SearchSession(p.ToString().ToLower());
                                    if (searchResult != null)
                                    {
                                        SessionInfos = new AsyncObservableCollection<SessionInfo>(searchResult);
                                    }
                                    else
                                    {
                                        SessionInfos = new AsyncObservableCollection<SessionInfo>();
                                    }
                                }
                                else
                                {
                                    ((dynamic)(this._view as ModernFrame).Content).ResetSearchFilter();
                                }

                                // The first match, or nothing, becomes the selected session, which
                                // rebuilds the message pane.
                                if (this.SessionInfos.Count > 0)
                                {
                                    this.SelectedSessionInfo = this.SessionInfos.FirstOrDefault();
                                }
                                else
                                {
                                    SelectedSessionInfo = null;
                                }
                                break;
                            }
                        case SelectedInfoType.AttachmentFolderInfoType:
                            {
                                if (p != null && !string.IsNullOrEmpty(p.ToString()))
                                {
                                    // Folder search covers every folder under the root, not just
                                    // the ones displayed.
                                    AsyncObservableCollection<AttachmentInfo> searchResult = SearchAttachmentFolders(p.ToString().ToLower());
                                    if (searchResult != null)
                                    {
                                        this.AttachmentFolder = new AsyncObservableCollection<AttachmentInfo>(searchResult);
                                    }
                                    else
                                    {
                                        this.AttachmentFolder = new AsyncObservableCollection<AttachmentInfo>();
                                    }
                                }
                                else
                                {
                                    // An empty key restores every root folder that has files.
                                    List<AttachmentInfo> res = this._attachmentRoot.Children.ToList().FindAll(p1 => p1.Children != null && p1.Children.Count > 0);
                                    if (res != null)
                                    {
                                        this.AttachmentFolder = new AsyncObservableCollection<AttachmentInfo>(res);
                                    }
                                    else
                                    {
                                        this.AttachmentFolder = new AsyncObservableCollection<AttachmentInfo>();
                                    }
                                }
                                break;
                            }
                        case SelectedInfoType.AttachmentChildrenInfo:
                            {
                                if (p != null && !string.IsNullOrEmpty(p.ToString()))
                                {
                                    // File search covers the chosen folder's files; an empty key
                                    // shows a copy of all of them.
                                    AsyncObservableCollection<AttachmentInfo> searchResult = SearchAttachmentFiles(p.ToString().ToLower());
                                    if (searchResult != null)
                                    {
                                        this.AttachmentFiles = new AsyncObservableCollection<AttachmentInfo>(searchResult);
                                    }
                                    else
                                    {
                                        this.AttachmentFiles = new AsyncObservableCollection<AttachmentInfo>();
                                    }
                                }
                                else
                                {
                                    if (SelectedAttachmentInfo != null && SelectedAttachmentInfo.Children!=null)
                                    {
                                        this.AttachmentFiles = new AsyncObservableCollection<AttachmentInfo>(SelectedAttachmentInfo.Children);
                                    }
                                    else
                                    {
                                        this.AttachmentFiles = new AsyncObservableCollection<AttachmentInfo>();
                                    }
                                }
                                break;
                            }
                    }
                }, (object p)=>true);
            }
        }


        /// <summary>
        /// Change filter data command.
        /// </summary>
        public RelayCommand ChangeFilterDataCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // "all" sorts a copy of AllSessionInfos, while "deleted" and any other value
                    // sort DeletedSessionInfos or ExistSessionInfos in place. The view then shows
                    // the sorted list with its first session selected, or none when the list is
                    // empty.
                    string filter = p.ToString();
                    List<SessionInfo> filterResult = null;
                    if (filter == "all")
                    {
                        filterResult = this.SessionClassification.AllSessionInfos.ToList();
                    }
                    else if (filter == "deleted")
                    {
                        filterResult = this.SessionClassification.DeletedSessionInfos;
                    }
                    else
                    {
                        filterResult = this.SessionClassification.ExistSessionInfos;
                    }
                    filterResult.Sort(new SessionComparer());
                    this.SessionInfos = new AsyncObservableCollection<SessionInfo>(filterResult);
                    if (this.SessionInfos.Count > 0)
                    {
                        this.SelectedSessionInfo = this.SessionInfos.FirstOrDefault();
                    }
                    else
                    {
                        SelectedSessionInfo = null;
                    }
                }, null);
            }
        }
        #endregion

        #region Ipone back command

        /// <summary>
        /// Back command.
        /// </summary>
        public RelayCommand BackCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // "1" leaves the page after confirmation: the completed flag is cleared
                    // directly and navigation is allowed. The frame then goes back to the
                    // unconnected view, restarting the device connection, or to the connected view
                    // when the device is authorized.
                    if (p.ToString() == "1")
                    {
                        if (YesNoMessageDialogCustom.ShowMessage(GetLanguageString("scaning_data_show_return"), softwareName, GetLanguageString("btn_yes"), GetLanguageString("btn_no"), MessageBoxImage.Question) == TS.UI.Controls.MessageBoxResult.Yes)
                        {
                            this._scanComplete = false;
                            this.CanNavigate = true;

                            if (ConnectManager.GetInstance().GetCurrentInfo().Status != DeviceStatus.Authorized_Connect)
                            {
                                NavigationCommands.BrowseBack.Execute("/WhatsApp;component/Views/UnConnectedView.xaml", _view as ModernFrame);
                                ConnectManager.GetInstance().StartDeviceConnect(false);                          
                            }
                            else
                            {
                                NavigationCommands.BrowseBack.Execute("/WhatsApp;component/Views/ConnectedView.xaml", _view as ModernFrame);
                            }

                            // After a failed decryption, listing or pull, this phone's backup folder
                            // is deleted recursively; other phones' backups stay. Deletion errors
                            // are logged, and the flag is cleared either way.
                            if (_needCleanBackupFolder)
                            {
                                try
                                {
                                    string deviceBackupFolder = Path.Combine(BackupManager.BackupDbFolder, ConnectManager.GetInstance().GetCurrentInfo().Serial);
                                    if (Directory.Exists(deviceBackupFolder))
                                    {
                                        Directory.Delete(deviceBackupFolder, true);
                                    }
                                }
                                catch (Exception exp)
                                {
                                    LogHelper.WriteLog("BackCommand", "Delete file failed.", exp);
                                }

                                _needCleanBackupFolder = false;
                            }  
                        }
                    }
                    else if(p.ToString()=="2")
                    {
                        // "2" steps back from a folder's files to the folder list and shows the
                        // full attachment count again.
                        SelectedInfoType selectedInfoType = ((dynamic)(this._view as ModernFrame).Content).CurrentSelectedInfoType;
                        if (selectedInfoType == SelectedInfoType.AttachmentChildrenInfo)
                        {
                            ((dynamic)(this._view as ModernFrame).Content).CurrentSelectedInfoType = SelectedInfoType.AttachmentFolderInfoType;
                        }
                        this.AttachmentCount = this._attachmentCountTotal;
                    }
                }, delegate
                {
                    return true;
                });
            }
        }
        #endregion

        #region Helper call back
        /// <summary>
        /// Propagate the check state up to the parent folders.
        /// </summary>
        /// <param name="info">Hierarchical directory.</param>
        /// <param name="isChecked">Selected state.</param>
        void BubbleCheck(AttachmentInfo info, bool? isChecked)
        {
            // Walks up from a changed item to the root. Each parent's state comes from all its
            // children: all true gives true, all false gives false, and any mix gives null, so a
            // folder with files checked, checked and unchecked becomes null. At the root the
            // attachments header takes that state instead, and ChangeAllCheck runs.
            if (info.Parent == null)
            {
                return;
            }

            if (info.Parent.Children.All(item => item.IsChecked == true))
            {
                if (info.Parent == this._attachmentRoot)
                {
                    WhatsApp_FileCBState = true;
                    ChangeAllCheck();
                }
                else
                {
                     info.Parent.IsChecked = true;
                }
            }
            else if (info.Parent.Children.All(item => item.IsChecked == false))
            {
                if (info.Parent == this._attachmentRoot)
                {
                    WhatsApp_FileCBState = false;
                    ChangeAllCheck();
                }
                else
                {
                    info.Parent.IsChecked = false;
                }
            }
            else
            {
                if (info.Parent == this._attachmentRoot)
                {
                    WhatsApp_FileCBState = null;
                    ChangeAllCheck();
                }
                else
                {
                    info.Parent.IsChecked = null;
                }
            }

            // The recursion ends at the root, whose Parent is null.
            BubbleCheck(info.Parent, isChecked);
        }

        /// <summary>
        /// Change all check which in attachment and chatsession.
        /// </summary>
        void ChangeAllCheck()
        {
            // Both headers true gives true, both false gives false, and anything else gives null.
            // With every chat checked and no file checked, the master box shows mixed.
            if (WhatsApp_dbCBState==true && WhatsApp_FileCBState==true)
            {
                WhatsApp_All = true;
            }
            else if (WhatsApp_dbCBState == false && WhatsApp_FileCBState == false)
            {
                WhatsApp_All = false;
            }
            else
            {
                WhatsApp_All = null;
            }
        }

        /// <summary>
        /// Export files task.
        /// </summary>
        /// <param name="path">Destination attachments path.</param>
        private Task ExportTask(string path)
        {
            // Builds <drive>\WhatsApp\<timestamp>\ with Attchements for files and
            // Message\WhatsApp.html for chats. The timestamp writes the time with hyphens, because
            // Windows file names cannot contain colons. Folders are made on the calling thread;
            // the returned task writes the HTML, copies the files and reports the result.
            Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "BeganRecover", "");

            string nowTime = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
            _openPath = Path.Combine(path, "WhatsApp", nowTime);

            string exportMediaPath = Path.Combine(path, "WhatsApp", nowTime, "Attchements");
            if (!Directory.Exists(exportMediaPath))
            {
                Directory.CreateDirectory(exportMediaPath);
            }

            return Task.Factory.StartNew(() =>
            {
                bool htmlFailed = false;
                try
                {
                    try
                    {
                        LogHelper.WriteLog("ExportTask", "Set export mediaPath = "+ exportMediaPath);

                        if (_selectedChatsessions != null && _selectedChatsessions.Count >0)
                        {
                            string targetHtmlpath = string.Empty;
                            targetHtmlpath = Path.Combine(new string[] { path, "WhatsApp", nowTime, "Message", "WhatsApp.html" });
                            LogHelper.WriteLog("ExportTask", "Set export htmlPath = " + targetHtmlpath); 

                            var htmlPath = Path.GetDirectoryName(targetHtmlpath);
                            if (!Directory.Exists(htmlPath))
                            {
                                Directory.CreateDirectory(htmlPath);
                            }

                            // The serializer reports progress through the callback and reads
                            // _stopExport by reference. With no files selected, progress goes
                            // straight to ExportValue, capped at 100. Otherwise it is halved, so
                            // the file copies can fill 50 to 100.
                            WhatsApp.Helper.ChatSessionSerializer.ItemSessionToHtml(htmlPath, _selectedChatsessions, DeviceModel, ref this._stopExport, this.GetLanguageString,
                                (progress) =>
                                {
                                    if (_selectedFiles.Count==0)
                                    {
                                        if (progress<=100)
                                        {
                                            this.ExportValue = progress;
                                        }
                                        else
                                        {
                                            this.ExportValue = 100;
                                        }
                                    }
                                    else
                                    {
                                        this.ExportValue = progress / 2;
                                    }
                                });
                        }
                    }
                    catch (Exception gex)
                    {
                        // An HTML failure is logged, and the file export still runs; the export
                        // then does not count as a success.
                        htmlFailed = true;
                        LogHelper.WriteLog("ExportTask", "Generate html failed.", gex);
                    }

                    // The count starts at 0 here, so -1 in the finally block means this point was
                    // never reached.
                    _exportedCount = 0;
                    _countStr = 1;
                    for (int i = 0; i < _selectedFiles.Count && !_stopExport; i++)
                    {       
                        // Each copy goes into a subfolder named after the file's local parent
                        // folder, so media keeps its folder grouping.
                        string filename = _selectedFiles[i].LocalPath.TSGetFileName();
                        string foldername = _selectedFiles[i].LocalPath.TSGetDirectoryName().TSGetFileName();
                        
                        //根据文件夹创建子路径
                        string targetFile = Path.Combine(exportMediaPath, foldername, filename);//若文件占用，可能产生异常，致导出任务无法继续
                        if (!Directory.Exists(Path.Combine(exportMediaPath, foldername)))
                        {
                            Directory.CreateDirectory(Path.Combine(exportMediaPath, foldername));
                        }

                        if (File.Exists(_selectedFiles[i].LocalPath))
                        {
                            string dirfilename = targetFile.TSGetFileName();
                            var filenameLength = dirfilename.Length;
                            
                          
                            try
                            {
                                // A clashing target gets one counter suffix, so a.jpg becomes
                                // a_1.jpg. The new name is used without a second check, and the
                                // copy overwrites.
                                if (File.Exists(targetFile))
                                {
                                    
                                
                                    string targetFileName = Path.GetFileNameWithoutExtension(targetFile);
                                    string targetExtension = Path.GetExtension(targetFile);
                                    string strCombine = targetFileName + "_" + _countStr.ToString() + targetExtension;
                                     LogHelper.WriteLog("strCombine:", "strCombine name " + strCombine);
                                     targetFile = Path.Combine(exportMediaPath, foldername,strCombine);
                                    LogHelper.WriteLog("Rename targetFile:", "Rename targetFile " + targetFile);
                                     _countStr++;

                                }
                            }
                            
                            catch (Exception Expro)
                            {
                                LogHelper.WriteLog("Rename:", "ExceptionMessage ===" + Expro);
                            }


                            try
                            {
                            
                             // A target with a full path of 260 characters or more, or a folder
                             // path of 248 or more, is logged and skipped without counting, which
                             // keeps the result from counting as a success.
                             if(targetFile.Length < 260 && targetFile.TSGetDirectoryName().Length < 248)
                              { 

                                File.Copy(_selectedFiles[i].LocalPath, targetFile, true);
                                this._exportedCount++;
                              }
                            else
                              {
                                LogHelper.WriteLog("targetFile.Length:", string.Format("{0} length is {1}", targetFile, targetFile.Length));
                              }
                            
                            }
                            catch (Exception exp)
                            {
                                LogHelper.WriteLog("ExportTask", "Export " + targetFile + " failed", exp);
                                // A failed copy skips the progress update for that file.
                                continue;
                            }
                        }
                        else
                        {
                            LogHelper.WriteLog("ExportTask", _selectedFiles[i].LocalPath + " not exist!");
                        }

                        // File progress with no chats is (i+1)/n*100; with chats it is half of
                        // that plus 50. After the second of four files with chats this gives
                        // 2/4*100/2+50 = 75.
                        if (_selectedChatsessions != null && _selectedChatsessions.Count == 0)
                        {
                            ExportValue = Convert.ToDouble(i + 1) / Convert.ToDouble(_selectedFiles.Count) * 100;
                        }
                        else
                        {
                            ExportValue = Convert.ToDouble(i + 1) / Convert.ToDouble(_selectedFiles.Count) * 100 / 2 + 50;
                        }
                    }

                    // The bar ends at 100 even after a stop.
                    this.ExportValue = 100;
                    Protocols.Protocols.SendRequestGA("WhatsAppOperationProcess", "RecoverSuccess001", "");
                }
                catch (Exception exp)
                {
                    LogHelper.WriteLog("ExportTask", "Export failed", exp);
                }
                finally
                {
                    
                    LogHelper.WriteLog("ExportTask", string.Format("Export file cout {0}", this._exportedCount));
                    LogHelper.WriteLog("ExportValue:", this.ExportValue.ToString());
                    LogHelper.WriteLog("ExportTask", string.Format("selectedFiles.Count {0}", _selectedFiles.Count));
                    string tip = string.Empty;
                    // Equal counts mean success when the chats were written. This includes a
                    // chats-only export where both counts are 0, because this test runs before
                    // the 0 test.
                    if (!htmlFailed && this._exportedCount == this._selectedFiles.Count)
                    {
                        tip = GetLanguageString("recover_data_title_succeed");
                    }
                    else if (this._exportedCount == 0 || this._exportedCount == -1)
                    {
                        // Zero copies, or an export that failed before counting, gives the failed
                        // message and fills the bar. Any other mismatch gives the partial message.
                        ExportValue = 100;
                        tip = GetLanguageString("recover_data_title_failed");
                    }
                    else
                    {
                        tip = GetLanguageString("recover_data_title_complete");
                    }

                    // The result shows on the UI thread with a warning icon for every outcome.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        OkMessageDialogCustom.ShowMessage(tip, softwareName,
                            GetLanguageString("btn_ok"),
                            MessageBoxImage.Warning);
                    });
                }
            });
        }

        #endregion

        #region Search and Filter.
        /// <summary>
        /// Search session.
        /// </summary>
        /// <param name="searchKey">Key to search.</param>
        private AsyncObservableCollection<SessionInfo> SearchSession(string searchKey)
        {
            // Searches the sessions currently shown, so the results depend on earlier searches and
            // filters. Returns null when nothing is shown, which the caller turns into an empty
            // list.
            AsyncObservableCollection<SessionInfo> tmpSessionInfos = this.SessionInfos;
            AsyncObservableCollection<SessionInfo> resSessionInfos = null;

            if (tmpSessionInfos != null && tmpSessionInfos.Count > 0)
            {
                resSessionInfos = new AsyncObservableCollection<SessionInfo>();
                HashSet<SessionInfo> tmpSessions = new HashSet<SessionInfo>();
                foreach (var item in tmpSessionInfos)
                {
                    // Fields are lowercased to match the key, which the search command lowercases.
                    // Sessions matched by Title, Info or Time come first in the result; sessions
                    // matched only by message content follow after the first loop.
                    if (!string.IsNullOrEmpty(item.Title) && item.Title.ToLower().Contains(searchKey))
                    {
                        resSessionInfos.Add(item);
                    }
                    else if (!string.IsNullOrEmpty(item.Info) && item.Info.ToLower().Contains(searchKey))
                    {
                        resSessionInfos.Add(item);
                    }
                    else if (!string.IsNullOrEmpty(item.Time) && item.Time.ToLower().Contains(searchKey))
                    {
                        resSessionInfos.Add(item);
                    }
                    else
                    {
                        tmpSessions.Add(item);
                    }
                }

                if (tmpSessions.Count > 0)
                {
                    // Sessions left over are searched by message content and added once each, on
                    // their first match. A HashSet does not promise an order, so these may not
                    // keep list order.
                    foreach (var item in tmpSessions)
                    {
                        foreach (var child in item.Data.ChatMessages)//depth search
                        {
                            if (!string.IsNullOrEmpty(child.Content) && child.Content.ToLower().Contains(searchKey))
                            {
                                resSessionInfos.Add(item);
                                break;
                            }
                        }
                    }
                }
            }
            return resSessionInfos;
        }

        /// <summary>
        /// Search attachment folders
        /// </summary>
        /// <param name="searchKey">Key to search.</param>
        AsyncObservableCollection<AttachmentInfo> SearchAttachmentFolders(string searchKey)
        {
            // Returns null only when the root has no child collection. Folders without files never
            // match.
            AsyncObservableCollection<AttachmentInfo> resAttchment = null;
            var res = _attachmentRoot.Children;
            {
                if (res != null)
                {
                    //Search attachment.
                    resAttchment = new AsyncObservableCollection<AttachmentInfo>();
                    foreach (var item in res)
                    {
                        if (item.Children != null && item.Children.Count > 0 && item.Title.ToLower().Contains(searchKey))
                        {
                            resAttchment.Add(item);
                        }
                    }
                }
            }
            return resAttchment;
        }

        /// <summary>
        /// Search attachment files
        /// </summary>
        /// <param name="searchKey">Key to search.</param>
        AsyncObservableCollection<AttachmentInfo> SearchAttachmentFiles(string searchKey)
        {
            AsyncObservableCollection<AttachmentInfo> resAttchment = null;
            // Needs a chosen folder: with SelectedAttachmentInfo null this line throws. Matching
            // is on the file title only.
            var res = this.SelectedAttachmentInfo.Children;
            if (res != null)
            {
                //Search attachment.
                resAttchment = new AsyncObservableCollection<AttachmentInfo>();
                foreach (var item in res)
                {
                    if (item.Title.ToLower().Contains(searchKey))
                    {
                        resAttchment.Add(item);
                    }
                }
            }
            return resAttchment;
        }
        #endregion


        /// <summary>
        /// Builds a plain title from members. Groups and broadcasts join each member's name, or the
        /// Util.SendId2Name form of the Jid, with ", " and drop the trailing separator, giving "A,
        /// B". Other chats use Subject, or the Jid form when Subject is empty. A null session gives
        /// an empty string.
        /// </summary>
        private string GetSessionMembers(Chatsession info)
        {
            StringBuilder sb = new StringBuilder();

            if (info != null)
            {
                if (info.SessionType == WhatsAppSessionType.CHAT_GROUP || info.SessionType == WhatsAppSessionType.CHAT_BROADCAST)
                {
                    if (info.ChatMembers != null)
                    {
                        info.ChatMembers.ForEach(
                         delegate(ChatMember item)
                         {
                             string memberName = Util.SendId2Name(item.Jid);
                             if (!string.IsNullOrEmpty(item.MemberName))
                             {
                                 memberName = item.MemberName;
                             }
                             sb.Append(memberName);
                             sb.Append(", ");
                         }
                        );
                        if (info.ChatMembers.Count > 0)
                        {
                            // The last two characters are the ", " after the final member.
                            sb.Remove(sb.Length - 2, 2);
                        }
                    }
                }
                else
                {
                    string memberName = info.Subject;
                    if (string.IsNullOrEmpty(info.Subject))
                    {
                        memberName = Util.SendId2Name(info.Jid);
                    }
                    sb.Append(memberName);
                }

            }
            return sb.ToString();
        }

        /// <summary>
        /// Works like GetSessionMembers but adds a "To: " prefix, and named members show their Jid
        /// form in brackets. One member named A and one unnamed member give "To: A(&lt;id&gt;),
        /// &lt;id&gt;".
        /// </summary>
        private string GetSessionMembersWithNumber(Chatsession info)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("To: ");
            if (info != null)
            {
                if (info.SessionType == WhatsAppSessionType.CHAT_GROUP || info.SessionType == WhatsAppSessionType.CHAT_BROADCAST)
                {
                    if (info.ChatMembers != null)
                    {
                        info.ChatMembers.ForEach(
                         delegate(ChatMember item)
                         {
                             string memberName = string.Empty;
                             if (!string.IsNullOrEmpty(item.MemberName))
                             {
                                 memberName = item.MemberName + "(" + Util.SendId2Name(item.Jid) + ")";
                             }
                             else
                             {
                                 memberName = Util.SendId2Name(item.Jid);
                             }
                             sb.Append(memberName);
                             sb.Append(", ");
                         }
                        );
                        if (info.ChatMembers.Count > 0)
                        {
                            sb.Remove(sb.Length - 2, 2);
                        }
                    }
                }
                else
                {
                    string memberName = info.Subject;
                    if (string.IsNullOrEmpty(info.Subject))
                    {
                        memberName = Util.SendId2Name(info.Jid);
                    }
                    sb.Append(memberName);
                }

            }
            return sb.ToString();
        }

        /// <summary>
        /// Raised when the search box is cleared. Each tab gets back its unfiltered list the same
        /// way as an empty key in SearchCommand, and the session tab reselects its first row.
        /// </summary>
        public void ClearUpSearchedDataEventHander(object sender, ClearUpSearchedDataEventArgs args)
        {
            //clear searched data.
            SelectedInfoType selectedInfoType = ((dynamic)(this._view as ModernFrame).Content).CurrentSelectedInfoType;

            if (SelectedInfoType.SessionInfoType == selectedInfoType)
            {
                ((dynamic)(this._view as ModernFrame).Content).ResetSearchFilter();

                if (this.SessionInfos.Count > 0)
                {
                    this.SelectedSessionInfo = this.SessionInfos.FirstOrDefault();
                }
                else
                {
                    SelectedSessionInfo = null;
                }
            }
            else if (SelectedInfoType.AttachmentFolderInfoType == selectedInfoType)
            {
                {
                    List<AttachmentInfo> res = this._attachmentRoot.Children.ToList().FindAll(p1 => p1.Children != null && p1.Children.Count > 0);
                    if (res != null)
                    {
                        this.AttachmentFolder = new AsyncObservableCollection<AttachmentInfo>(res);
                    }
                    else
                    {
                        this.AttachmentFolder = new AsyncObservableCollection<AttachmentInfo>();
                    }
                }
            }
            else if (SelectedInfoType.AttachmentChildrenInfo == selectedInfoType)
            {
                if (SelectedAttachmentInfo != null && SelectedAttachmentInfo.Children!=null)
                {
                    this.AttachmentFiles = new AsyncObservableCollection<AttachmentInfo>(SelectedAttachmentInfo.Children);
                }
                else
                {
                    this.AttachmentFiles = new AsyncObservableCollection<AttachmentInfo>();
                }
            }
        }

        #region DataCmdViewModel

        #region DataViewModel.

        /// <summary>
        /// Get device file to pc.
        /// </summary>
        /// <param name="remote">Device file path.</param>
        /// <param name="local">Pc file path.</param>
        private void GetFileFromDevice(string remote, ref string local)
        {
            // Pulls one device file to the PC path in local and writes the final path back through
            // the reference. With no adb service it returns at once, pulling nothing and raising
            // no flag.
            AdbService adbService = ConnectManager.GetInstance().GetCurrentAdbService();
            if (adbService == null)
            {
                return;
            }
            AdbSdkError adbSdkError = AdbSdkError.AdbSdkSucceed;
            
            local = Path.Combine(local.TSGetDirectoryName(), local.TSGetFileName());

            try
            {
                // An existing local file is kept, and the pull gets a counter suffix instead: with
                // the counter at 3, IMG.jpg becomes IMG_3.jpg. The counter is shared, so suffixes
                // keep growing across all names.
                if (File.Exists(local))
                {
                    string strCombineName = Path.GetFileNameWithoutExtension(local);
                    string strCombineNameExtension = Path.GetExtension(local);
                    string strCombine = strCombineName + "_" + _countStr.ToString() + strCombineNameExtension;
                    LogHelper.WriteLog("strCombine:", "strCombine name " + strCombine); 
                    local = Path.Combine(local.TSGetDirectoryName(), strCombine);
                    LogHelper.WriteLog("Rename targetFile:", "Rename targetFile " + local); 
                    _countStr++;

                }

            }
            catch (Exception Eprot)
            {
                LogHelper.WriteLog("Rename:", "ExceptionMessage ===" + Eprot);
            }


            // Up to three attempts. Only when all of them fail is the backup flagged for deletion.
            for (int i = 0; i < 3; i++)
            {
                // Each attempt has a 60000 ms timeout.
                adbSdkError = adbService.AdbPullFileWithTimeOut(remote, local, 60000);
                if (adbSdkError == AdbSdkError.AdbSdkSucceed)
                {
                    break;
                }
                else
                {
                    LogHelper.WriteLog("GetFileFromDevice", "Pull " + remote + " from device to " + local + " failed, and result is " + adbSdkError);
                }
            }
            // After three failed attempts the backup is flagged, so BackCommand deletes it.
            if (adbSdkError != AdbSdkError.AdbSdkSucceed)
            {
                _needCleanBackupFolder = true;//Clean back up.
            }
        }

        #endregion

        #region BaseViewModel

        /// <summary>
        /// Falls back to the key itself when no view has been loaded.
        /// </summary>
        private string GetLanguageString(string key)
        {
            string res = key;
            if (this._baseView != null)
            {
                res = this._baseView.GetRDString(key);
            }
            return res;
        }
        #endregion

        #region SessionComparer
        /// <summary>
        /// Sorts sessions by ascending Data._id: the sign of the id difference decides the order,
        /// and equal ids compare as 0.
        /// </summary>
        private class SessionComparer : Comparer<SessionInfo>
        {
            public override int Compare(SessionInfo x, SessionInfo y)
            {
                return (int)(x.Data._id - y.Data._id);
            }
        }
        #endregion

        #region Report
        /// <summary>
        /// Sends the size bucket of the phone's msgstore.db as a SendRequestGA event, at most once
        /// per phone serial, and marks that in a record file. Only the first entry of the backup
        /// list supplies the base path, and an empty list reports "0". Any exception is logged and
        /// nothing is saved, so the next scan tries again.
        /// </summary>
        private void ReportWhatsAppDataBaseSize()
        {
            RecordOnceInfo recordInfo = null;
            List<RecordOnceInfo> recordInfos = new List<RecordOnceInfo>();
            RecordOnceSerializer.RecordOnceSerializerServer.GetWhatsAppSerializerToJsonInstance().LoadRecordOnceFileInfos(ref recordInfos);

            DeviceBaseInfo device = ConnectManager.GetInstance().GetCurrentInfo();
            if (device == null)
            {
                return;
            }
            foreach (var item in recordInfos)
            {
                if (item.SerialNumber.Equals(device.Serial))
                {
                    recordInfo = item;
                    break;
                }
            }

            try
            {
                // A record already marked as reported skips the whole report.
                if ((recordInfo != null && recordInfo.WhatsAppDataBaseSizeReported == false) || recordInfo == null)
                {
                    List<BackupFileInfo> backupInfos = null; ;

                    BackupFileInfoSerializer.BackupFileInfoSerializerServer.GetWhatsAppSerializerToJsonInstance().LoadBackupFileInfos(ref backupInfos);

                    string targetDirPath = string.Empty; ;
                    string res = string.Empty;

                    if (backupInfos.Count ==0)
                    { res = "0"; }
                    else
                    {
                        foreach (var info in backupInfos)
                        {
                            targetDirPath = info.Path;
                            break;
                        }

                        // The database sits at <first backup
                        // path>\<serial>\apps\com.whatsapp\db\msgstore.db.
                        targetDirPath = Path.Combine(new string[] { targetDirPath, device.Serial, "apps", "com.whatsapp", "db" });
                        res = GetFileLength(targetDirPath, "msgstore.db");
                    }

                    Protocols.Protocols.SendRequestGA("AndroidDataSituation", "WhatsAppDataBaseSize", string.Format("{0}", res));

                    if (recordInfo == null)
                    {
                        recordInfo = new RecordOnceInfo();
                        recordInfo.SerialNumber = device.Serial;
                    }

                    // The record is saved with the flag set, whether new or updated, so the report
                    // goes out once per serial.
                    recordInfo.WhatsAppDataBaseSizeReported = true;
                    if (recordInfo != null)
                    RecordOnceSerializer.RecordOnceSerializerServer.GetWhatsAppSerializerToJsonInstance().WriteRecordOnceFileInfo(recordInfo);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("WhatsAppDataViewModel.ReportWhatsAppDataBaseSize {0}", ex.Message);
            }
        }

        /// <summary>
        /// Uses the same once-per-serial scheme for the total size of &lt;first backup
        /// path&gt;\&lt;serial&gt;\Media. It runs after all media pulls have finished.
        /// </summary>
        private void ReportWhatsAppAttachementsSize()
        {
            RecordOnceInfo recordInfo = null;
            List<RecordOnceInfo> recordInfos = new List<RecordOnceInfo>();
            RecordOnceSerializer.RecordOnceSerializerServer.GetWhatsAppSerializerToJsonInstance().LoadRecordOnceFileInfos(ref recordInfos);

            DeviceBaseInfo device = ConnectManager.GetInstance().GetCurrentInfo();
            if (device == null)
            {
                return;
            }
            foreach (var item in recordInfos)
            {
                if (item.SerialNumber.Equals(device.Serial))
                {
                    recordInfo = item;
                    break;
                }
            }

            try
            {
                if ((recordInfo != null && recordInfo.WhatsAppAttachementsSizeReported==false) || recordInfo==null)
                {
                    List<BackupFileInfo> backupInfos = null;
                    BackupFileInfoSerializer.BackupFileInfoSerializerServer.GetWhatsAppSerializerToJsonInstance().LoadBackupFileInfos(ref backupInfos);

                    string targetDirPath = string.Empty; ;
                    string res = string.Empty;

                    if (backupInfos.Count== 0)
                    {
                        res = "0";
                    }
                    else
                    {
                        foreach (var info in backupInfos)
                        {
                            targetDirPath = info.Path;
                            break;
                        }

                        targetDirPath = Path.Combine(targetDirPath, device.Serial, "Media");//根据 Media Dir拼接当前 设备的路径
                        res = GetDirectorytSize(targetDirPath);
                    }

                    Protocols.Protocols.SendRequestGA("AndroidDataSituation", "WhatsAppAttachementsSize", string.Format("{0}", res));

                    if (recordInfo == null)
                    {
                        recordInfo = new RecordOnceInfo();
                        recordInfo.SerialNumber = device.Serial;
                    }

                    recordInfo.WhatsAppAttachementsSizeReported = true;
                    if (recordInfo!=null)
                    RecordOnceSerializer.RecordOnceSerializerServer.GetWhatsAppSerializerToJsonInstance().WriteRecordOnceFileInfo(recordInfo);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("WhatsAppDataViewModel.ReportWhatsAppAttachementsSize {0}", ex.Message);
            }
        }

        /// <summary>
        /// Get file length.
        /// </summary>
        /// <param name="dbDirPath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GetFileLength(string dbDirPath, string fileName)
        {
            // Returns the bucket from MeasurementRangeM, a "not Exist" text naming the path when
            // the folder or file is absent, or an empty string when reading the length throws.
            // That text is what gets reported.
            string lengthDBFile = string.Empty;
            string dbFilePath = Path.Combine(dbDirPath, fileName);
            if (Directory.Exists(dbDirPath) && File.Exists(dbFilePath))
            {
                try
                {
                    var fileInfo = new System.IO.FileInfo(dbFilePath);
                    lengthDBFile = MeasurementRangeM(fileInfo.Length);
                }
                catch (Exception)
                {

                }
            }
            else
            {
                lengthDBFile = string.Format("The {0} is not Exist.", dbFilePath);
            }
            return lengthDBFile;
        }

        /// <summary>
        /// Get directority size.
        /// </summary>
        /// <param name="attachmentDirPath"></param>
        /// <returns></returns>
        private string GetDirectorytSize(string attachmentDirPath)
        {
            // Returns the bucket from MeasurementRangeG for DiskHelper's folder size, the same
            // "not Exist" text for an absent folder, or an empty string on an exception.
            string attachmentLength = string.Empty;
            if (Directory.Exists(attachmentDirPath))
            {
                try
                {
                    long lengthFolder = DiskHelper.GetFolderSize(attachmentDirPath);
                    attachmentLength = MeasurementRangeG(lengthFolder);
                }
                catch (Exception)
                {

                }

            }
            else
            {
                attachmentLength = string.Format("The {0} is not Exist.", attachmentDirPath);
            }
            return attachmentLength;
        }

        /// <summary>
        /// Rounds a length up to the next 200 MiB step, up to 1000 MiB, and reports anything larger
        /// as "1G". 250 MiB gives "400M", exactly 200 MiB gives "200M", and 0 or less gives an
        /// empty string.
        /// </summary>
        private string MeasurementRangeM(long FileLength)
        {
            string length = string.Empty;

            if (FileLength > 0 && FileLength <= 200 * 1024 * 1024)
            {
                length = "200M";
            }
            else if (FileLength > 200 * 1024 * 1024 && FileLength <= 400 * 1024 * 1024)
            {
                length = "400M";
            }
            else if (FileLength > 400 * 1024 * 1024 && FileLength <= 600 * 1024 * 1024)
            {
                length = "600M";
            }
            else if (FileLength > 600 * 1024 * 1024 && FileLength <= 800 * 1024 * 1024)
            {
                length = "800M";
            }
            else if (FileLength > 800 * 1024 * 1024 && FileLength <= 1000 * 1024 * 1024)
            {
                length = "1000M";
            }
            else if (FileLength > 1000 * 1024 * 1024)
            {
                length = "1G";
            }
            return length;
        }


        /// <summary>
        /// Up to 1 GiB gives "1G". Above that, integer division gives whole GiB, so 1.5 GiB counts
        /// as 1 and falls in "5G". The buckets are 5, 20, 25, 40, 65, 80 and 95, so 30 GiB gives
        /// "40G". 96 whole GiB or more, like 0 or less, gives an empty string.
        /// </summary>
        private string MeasurementRangeG(long FileLength)
        {
            string length = string.Empty;
            if (FileLength > 0 && FileLength <= 1 * 1024 * 1024 * 1024)
            {
                length = "1G";
            }
            else if (FileLength > 1 * 1024 * 1024 * 1024)
            {
                long lengthG = FileLength / (1 * 1024 * 1024 * 1024);
                if (lengthG <= 5)
                {
                    length = "5G";
                }
                else if (lengthG > 5 && lengthG <= 20)
                {
                    length = "20G";
                }
                else if (lengthG > 20 && lengthG <= 25)
                {
                    length = "25G";
                }
                else if (lengthG > 25 && lengthG <= 40)
                {
                    length = "40G";
                }
                else if (lengthG > 40 && lengthG <= 65)
                {
                    length = "65G";
                }
                else if (lengthG > 65 && lengthG <= 80)
                {
                    length = "80G";
                }
                else if (lengthG > 80 && lengthG <= 95)
                {
                    length = "95G";
                }
            }
            return length;
        }
        #endregion
        #endregion
    }
}
