/*
 * Loads a content catalogue from INI files, shows it as panels with a disc set choice and a
 * checkable tree, and exchanges selection and status data with App.ComEngine as packed integers.
 * After construction, LoadFileData must run: ReadIniPath fills ContentsItems, then ReadContents,
 * ReadDiscSetList and ReadDiscList fill each content and count disc items in contentItemSize, then
 * LoadMainItems builds MainItems from them. Check changes and disc set changes call
 * SetCheckedToCom, which sends every panel's state to the engine. StartCreate disables the
 * controls and starts a 3000 ms timer that posts a window message. Whenever MediaProgressValue
 * changes, and again in ToStopTimer, GetListFormCom reads statuses back into the tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Windows;
using RENVEBEX.Base;
using RENVEBEX.Model;
using System.Windows.Threading;
using System.Threading;

namespace RENVEBEX.ViewModel
{
    /// <summary>
    /// WindowViewModel
    /// </summary>
    public class MainWindowViewModel : ModelBase
    {
        #region Field
        /// <summary>
        /// Relative path to the help program, joined to the executable's directory by HelpCommand.
        /// </summary>
        private const string HLEPPATH = "help\\Help.exe";
        /// <summary>
        /// The INI loops run their index from 1 to 99, so a section numbered 100 or higher is never
        /// read.
        /// </summary>
        private const int MaxCount = 100;
        /// <summary>
        /// Fixed upper bound exposed to the view through ProgressMaxValue; nothing in this class
        /// changes it.
        /// </summary>
        private const double progressMaxValue = 1000d;
        /// <summary>
        /// Milliseconds, used both as the timer interval and as the sleep in GetCurrrentData.
        /// </summary>
        private const int TIMERINTERVAL = 3000;
        /// <summary>
        /// Running count of disc items read by ReadDiscList across all contents and supported disc
        /// sets; GetListFormCom sizes its status buffer from it.
        /// </summary>
        private int contentItemSize;
        /// <summary>
        /// Built in LoadThread and started and stopped only through the ToStart, ToPause and ToStop
        /// timer methods.
        /// </summary>
        private System.Timers.Timer createTimer;
        /// <summary>
        /// Set both by Instance and by the constructor, so it holds the instance constructed last.
        /// </summary>
        private static MainWindowViewModel _instance;
        private double mediaProgressValue;
        private double totalProgressValue;
        private RelayCommand _createCommand;
        private RelayCommand _cancelCommand;
        private RelayCommand _deviceCommand;
        private RelayCommand _helpCommand;
        /// <summary>
        /// Starts true; ToStartTimer clears it, ToPauseTimer and ToStopTimer set it, and
        /// GetCurrrentData returns once it is set.
        /// </summary>
        private bool isSuspendThread = true;
        /// <summary>
        /// Defaults to true and is passed to App.ComEngine.OnCreating when creation starts.
        /// </summary>
        private bool isVerify = true;
        /// <summary>
        /// Central enable flag: its change handler pushes the value to every panel and tree node
        /// and switches the Close or Cancel caption.
        /// </summary>
        private bool controlIsEnabled = true;
        /// <summary>
        /// Cleared at the start of each SetCheckedToCom and set again only if some panel's root
        /// node is checked or partly checked.
        /// </summary>
        private bool createIsEnabled = true;
        /// <summary>
        /// DoCancel reads this to decide whether a cancel request goes to the engine while controls
        /// are disabled.
        /// </summary>
        private bool cancelIsEnabled = true;
        /// <summary>
        /// Caption for the Close or Cancel button, filled from application resources by
        /// SetCloseContent.
        /// </summary>
        private string closeContent = string.Empty;
        private string information = string.Empty;
        #endregion

        #region Property
        /// <summary>
        /// Ini文件集合
        /// </summary>
        public List<ContentsItemModel> ContentsItems { get; set; }

        /// <summary>
        /// 主面板集合
        /// </summary>
        public ObservableCollection<ItemModel> MainItems { get; set; }

        /// <summary>
        /// 进度条最大值
        /// </summary>
        public double ProgressMaxValue
        {
            // Returns the constant, so a bound progress bar always has a maximum of 1000.
            get { return MainWindowViewModel.progressMaxValue; }
        }

        /// <summary>
        /// Verify:true Not Verify:false
        /// </summary>
        public bool IsVerify
        {
            get { return this.isVerify; }
            set
            {
                if (this.isVerify != value)
                {
                    // The log line describes the new state from the old one: going from true to
                    // false logs "Set Not Verify", and the reverse logs "Set Verify".
                    if (this.isVerify)
                    {
                        SafeNativeMethods.TRMCLog("Set Not Verify");
                    }
                    else
                    {
                        SafeNativeMethods.TRMCLog("Set Verify");
                    }
                    this.isVerify = value;
                    this.OnPropertyChanged("IsVerify");
                }
            }
        }

        /// <summary>
        /// 当前进度条值
        /// </summary>
        public double MediaProgressValue
        {
            get { return this.mediaProgressValue; }
            set
            {
                // An equal value raises no PropertyChanged, so setting 0 when the value is already
                // 0 does not trigger the status refresh wired in RegistMainItemsEvent.
                if (this.mediaProgressValue != value)
                {
                    this.mediaProgressValue = value;
                    this.OnPropertyChanged("MediaProgressValue");
                }
            }
        }
        /// <summary>
        /// 总进度条值
        /// </summary>
        public double TotalProgressValue
        {
            get { return this.totalProgressValue; }
            set
            {
                if (this.totalProgressValue != value)
                {
                    this.totalProgressValue = value;
                    this.OnPropertyChanged("TotalProgressValue");
                }
            }
        }

        /// <summary>
        /// 控件是否可用
        /// </summary>
        public bool ControlIsEnabled
        {
            get { return this.controlIsEnabled; }
            set
            {
                // A real change triggers SetItemsControlIsEnabled and SetCloseContent through the
                // handler added in RegistMainItemsEvent.
                if (this.controlIsEnabled != value)
                {
                    this.controlIsEnabled = value;
                    this.OnPropertyChanged("ControlIsEnabled");
                }
            }
        }

        /// <summary>
        /// 创建按钮是否可用
        /// </summary>
        public bool CreateIsEnbled
        {
            get { return this.createIsEnabled; }
            set
            {
                // The name passed to OnPropertyChanged must match the property name exactly as
                // spelled here, or bound views will not update.
                if (this.createIsEnabled != value)
                {
                    this.createIsEnabled = value;
                    this.OnPropertyChanged("CreateIsEnbled");
                }
            }
        }

        /// <summary>
        /// Cancel按钮是否可用
        /// </summary>
        public bool CancelIsEnabled
        {
            get { return this.cancelIsEnabled; }
            set
            {
                // When this is false and ControlIsEnabled is false, DoCancel only writes a log
                // line.
                if (this.cancelIsEnabled != value)
                {
                    this.cancelIsEnabled = value;
                    this.OnPropertyChanged("CancelIsEnabled");
                }
            }
        }

        /// <summary>
        /// Close or Cancel显示内容
        /// </summary>
        public string CloseContent
        {
            get { return this.closeContent; }
            set
            {
                if (this.closeContent != value)
                {
                    this.closeContent = value;
                    this.OnPropertyChanged("CloseContent");
                }
            }
        }

        /// <summary>
        /// Information Bar正在显示的信息
        /// </summary>
        public string Information
        {
            get { return this.information; }
            set
            {
                if (this.information != value)
                {
                    this.information = value;
                    this.OnPropertyChanged("Information");
                }
            }
        }

        /// <summary>
        /// 单例
        /// </summary>
        public static MainWindowViewModel Instance
        {
            // Creates an instance on first use when none exists; because the constructor also
            // stores itself, a view model constructed elsewhere becomes the one returned here.
            get
            {
                if (_instance == null)
                {
                    _instance = new MainWindowViewModel();
                }
                return _instance;
            }
        }
        #endregion

        #region Command
        /// <summary>
        /// 创建按钮Command
        /// </summary>
        public RelayCommand CreateCommand
        {
            get
            {
                // Created once on first read and reused; the command parameter is ignored.
                return this._createCommand ?? (this._createCommand = new RelayCommand((p) => this.StartCreate()));
            }
        }
        /// <summary>
        /// 取消按钮Command
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                // The same button closes the application or cancels creation, depending on
                // ControlIsEnabled in DoCancel.
                return this._cancelCommand ?? (this._cancelCommand = new RelayCommand((p) => this.DoCancel()));
            }
        }
        /// <summary>
        /// Device Command
        /// </summary>
        public RelayCommand DeviceCommand
        {
            // Created lazily like the other commands; the parameter is ignored.
            get { return this._deviceCommand ?? (this._deviceCommand = new RelayCommand((p) => this.OpenDeviceManager())); }
        }

        /// <summary>
        /// HelpCommand
        /// </summary>
        public RelayCommand HelpCommand
        {
            get
            {
                if (_helpCommand == null)
                {
                    _helpCommand = new RelayCommand((e) =>
                   {
                       // Takes the folder of the running executable and appends the help subfolder
                       // path, so the help program must sit beside the executable.
                       string helpPath = System.IO.Directory.GetParent(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName).FullName + Path.DirectorySeparatorChar + HLEPPATH;
                       // When the file is missing the command does nothing and writes no log.
                       if (File.Exists(helpPath))
                       {
                           SafeNativeMethods.TRMCLog("Open Help File");
                           Process.Start(helpPath);
                       }
                   });
                }
                return _helpCommand;
            }
        }
        #endregion

        #region Construct

        /// <summary>
        /// 构造函数
        /// </summary>
        public MainWindowViewModel()
        {
            // Order matters: the collections must exist before RegistMainItemsEvent subscribes to
            // MainItems, and the timer from LoadThread must exist before ToStartTimer can run. An
            // exception is logged and leaves a partly set up instance.
            try
            {
                this.MainItems = new ObservableCollection<ItemModel>();
                this.ContentsItems = new List<ContentsItemModel>();
                // Runs while ControlIsEnabled is still its initial true, so the caption starts as
                // Close and Cancel is enabled.
                this.SetCloseContent();
                this.LoadThread();
                this.RegistMainItemsEvent();
                // Replaces any earlier instance, so Instance returns this object from now on.
                _instance = this;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex, string.Format("{0}:Constructor", this.GetType().Name));
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Load File Data
        /// </summary>
        public void LoadFileData()
        {
            // LoadIniFile must finish first because LoadMainItems builds panels from
            // ContentsItems. Neither clears its list, so a second call appends another copy of
            // every content and keeps raising contentItemSize.
            this.LoadIniFile();
            this.LoadMainItems();
        }

        /// <summary>
        ///  Set Close or Cancel Content
        /// </summary>
        private void SetCloseContent()
        {
            try
            {
                // While controls are enabled the button means Close; while a creation runs it
                // means Cancel.
                if (this.ControlIsEnabled)
                {
                    // TryFindResource returns null for a missing key, so ToString throws here; the
                    // exception is only logged and the caption keeps its old value.
                    this.CloseContent = Application.Current.TryFindResource("Common_Close").ToString();
                    // Re-enables cancel whenever controls return to the enabled state, undoing the
                    // false set by StartCreate.
                    this.CancelIsEnabled = true;
                }
                else
                {
                    // This branch leaves CancelIsEnabled alone; StartCreate sets it to false right
                    // after changing ControlIsEnabled.
                    this.CloseContent = Application.Current.TryFindResource("Common_Cancel").ToString();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// 注册面板事件
        /// Controls
        /// ProgressBars
        /// ItemModel
        /// </summary>
        private void RegistMainItemsEvent()
        {
            // Subscribes to this object's own notifications so that setting ControlIsEnabled or
            // MediaProgressValue anywhere causes the matching side effects.
            this.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "ControlIsEnabled")
                {
                    // Pushes the flag down to the panels and tree nodes first, then swaps the
                    // Close or Cancel caption.
                    this.SetItemsControlIsEnabled();
                    this.SetCloseContent();
                }
                if (e.PropertyName == "MediaProgressValue")
                {
                    // Any change in the media progress value schedules a status refresh from the
                    // engine on the UI dispatcher.
                    this.UpdateProgressValue();
                }
            };

            // Attaches a selection handler to each panel as it is added; it must be registered
            // before LoadMainItems adds panels, which the constructor's order ensures.
            this.MainItems.CollectionChanged += (sender, e) =>
            {
                ///初始数据添加
                if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    return;
                }
                if (e.NewItems == null || e.NewItems.Count == 0)
                {
                    return;
                }

                // Takes only the first new item; ObservableCollection.Add, as used in
                // LoadMainItems, raises one event per item.
                ItemModel item = e.NewItems[0] as ItemModel;
                // From now on, changing this panel's disc set choice rebuilds its tree and resends
                // the selection to the engine.
                item.PropertyChanged += (itemSender, ea) =>
                {
                    if (ea.PropertyName == "SelectComboxValue")
                    {
                        try
                        {
                            if (itemSender is ItemModel)
                            {
                                ItemModel senderObjec = itemSender as ItemModel;
                                // Each panel holds one root node, built in LoadMainItems; without
                                // it there is nothing to rebuild.
                                CheckTreeModel treeModel = senderObjec.TreeViewItems.FirstOrDefault();
                                if (treeModel == null)
                                {
                                    return;
                                }
                                // Matches the chosen value against disc set IDs such as "01" or
                                // "03"; an unknown value leaves the tree as it was.
                                DiscSetItemModel selectModel = senderObjec.DiscSetItems.FirstOrDefault(p => p.ID == senderObjec.SelectComboxValue);
                                if (selectModel == null)
                                {
                                    return;
                                }

                                // Replaces the root's children with the discs of the newly chosen
                                // set, all checked.
                                InitChildren(treeModel, selectModel);

                                // Clears the root's status and zeroes both progress values, so
                                // nothing from the previous disc set remains shown.
                                treeModel.Status = string.Empty;
                                this.TotalProgressValue = 0;
                                this.MediaProgressValue = 0;
                                // Sends the new selection to the engine and recomputes whether
                                // Create is enabled.
                                this.SetCheckedToCom();
                            }

                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteException(ex, string.Format("{0}:Constructor   MainItems.CollectionChanged ", GetType().Name));
                        }
                    }
                };
            };
        }

        /// <summary>
        /// Load MainItems Data
        /// </summary>
        private void LoadMainItems()
        {
            try
            {
                // Builds one panel per content, in INI order; contents with no disc sets get no
                // panel, so MainItems indexes can differ from ContentsItems indexes and lookups
                // elsewhere use IDs.
                for (int j = 0; j < this.ContentsItems.Count; j++)
                {
                    ItemModel itemModel = new ItemModel();

                    CheckTreeModel treemodel = new CheckTreeModel();
                    treemodel.ID = this.ContentsItems[j].ID;
                    treemodel.Name = this.ContentsItems[j].ContentsTitle;
                    treemodel.IsChecked = true;
                    // NO is the one-based panel position with two digits: the first content, j =
                    // 0, gets "01".
                    treemodel.NO = (j + 1).ToString("d2");
                    treemodel.Tag = bool.TrueString;

                    // A content without any supported disc set is logged and skipped, so the [0]
                    // accesses below never see an empty list.
                    if (this.ContentsItems[j].DiscSetItemList.Count == 0)
                    {
                        LogHelper.Write(string.Format("Load MainItems ContentsItems ID:{0}" + "\r\n" +
                                                "DiscSetItemList items count:{1}", this.ContentsItems[j].ID, this.ContentsItems[j].DiscSetItemList.Count));
                        continue;
                    }
                    #region [DiscSetItemList]

                    for (int i = 0; i < this.ContentsItems[j].DiscSetItemList.Count; i++)
                    {
                        DiscSetItemModel item = this.ContentsItems[j].DiscSetItemList[i];
                        // The check uses == on the items, so only the same disc set appearing
                        // twice in the list is skipped.
                        if (!itemModel.DiscSetItems.ToList().Exists(p => p == item))
                        {
                            itemModel.DiscSetItems.Add(item);
                        }
                    }

                    // The panel is not in MainItems yet, so its selection handler is not attached
                    // and this first choice neither rebuilds the tree nor calls SetCheckedToCom.
                    itemModel.SelectComboxValue = itemModel.DiscSetItems[0].ID;
                    ///DiscItemList
                    InitChildren(treemodel, this.ContentsItems[j].DiscSetItemList[0]);
                    itemModel.TreeViewItems.Add(treemodel);

                    itemModel.ID = ContentsItems[j].ID;
                    // Checking or unchecking the root resends the whole selection to the engine.
                    treemodel.CheckCommand = new RelayCommand((e) =>
                    {
                        this.SetCheckedToCom();
                    });

                    #endregion
                    // Adding raises CollectionChanged, which attaches the disc set selection
                    // handler registered in RegistMainItemsEvent.
                    this.MainItems.Add(itemModel);
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Root Contents TreeView SelectRootTreeModel
        /// </summary>
        /// <param name="treeViewITems"></param>
        /// <returns></returns>
        private CheckTreeModel GetSelectRootTreeModel(ObservableCollection<CheckTreeModel> treeViewITems)
        {
            // Looks at each root and its direct children only; a match on a child returns that
            // child's root. No match or an exception gives null.
            try
            {
                foreach (CheckTreeModel item in treeViewITems)
                {
                    if (item.IsInitiallySelected)
                    {
                        return item;
                    }

                    foreach (CheckTreeModel childen in item.Children)
                    {
                        if (childen.IsInitiallySelected)
                        {
                            return item;
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                return null;
            }
        }

        /// <summary>
        /// Init Children Data
        /// </summary>
        /// <param name="treeModel"></param>
        /// <param name="selectModel"></param>
        private void InitChildren(CheckTreeModel treeModel, DiscSetItemModel selectModel)
        {
            try
            {
                {
                    // Children are rebuilt from scratch each call, so checks and statuses on the
                    // old children are lost.
                    treeModel.Children.Clear();
                }

                // Children are built in DiscItemList order, one per disc.
                for (int i = 0; i < selectModel.DiscItemList.Count; i++)
                {
                    CheckTreeModel childItem = new CheckTreeModel();
                    // Children were just cleared, so this only skips a disc whose ID already
                    // appeared earlier in the same list.
                    if (!treeModel.Children.ToList().Exists(p => p.ID == selectModel.DiscItemList[i].ID))
                    {
                        // Adding any child marks the root checked, so the copy below starts every
                        // child checked.
                        treeModel.IsChecked = true;
                        // A child's number is its root's number plus its own two-digit position:
                        // root "01", third disc (i = 2) gives "0103".
                        childItem.NO = treeModel.NO + (i + 1).ToString("d2");
                        childItem.ID = selectModel.DiscItemList[i].ID;
                        childItem.Name = selectModel.DiscItemList[i].DiscTitle;
                        childItem.SelectChilden = true;
                        childItem.IsChecked = treeModel.IsChecked;
                        // Copies the current flag so children built during a creation come out
                        // disabled like the rest of the tree.
                        childItem.ControlIsEnabled = ControlIsEnabled;
                        childItem.Parent = treeModel;
                        childItem.Status = string.Empty;
                        // Each child's check box resends the full selection to the engine.
                        childItem.CheckCommand = new RelayCommand((e) =>
                        {
                            this.SetCheckedToCom();
                        });
                        treeModel.Children.Add(childItem);
                    }
                }
                treeModel.SelectChilden = true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Start Create
        /// </summary>
        private void StartCreate()
        {
            // Logs, disables the UI, clears statuses and progress, starts the polling timer and
            // then asks the engine to create.
            SafeNativeMethods.TRMCLog("Start Create");
            try
            {
                // Setting this false disables every panel and node and switches the button caption
                // to Cancel through the PropertyChanged handler.
                this.ControlIsEnabled = false;
                // Must come after the line above, because the handler's SetCloseContent only sets
                // CancelIsEnabled when controls are enabled.
                this.CancelIsEnabled = false;

                for (int i = 0; i < this.MainItems.Count; i++)
                {
                    for (int j = 0; j < this.MainItems[i].TreeViewItems.Count; j++)
                    {
                        // Clears only root node statuses; child statuses are rewritten by
                        // GetListFormCom.
                        this.MainItems[i].TreeViewItems[j].Status = string.Empty;
                    }
                }
                this.TotalProgressValue = 0;
                // If the value was not already 0, this change also triggers a status refresh
                // through the handler.
                this.MediaProgressValue = 0;

                // The timer starts before OnCreating, so status polling is already running when
                // creation begins.
                this.ToStartTimer();
                LogHelper.Write("start Create...........\rtimer.Start()");
                // Passes the Verify choice to the engine.
                App.ComEngine.OnCreating(this.IsVerify);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        #region [Thread]
        /// <summary>
        /// 实例化线程
        /// </summary>
        private void LoadThread()
        {
            // Only builds the timer; it runs after ToStartTimer is called.
            createTimer = new System.Timers.Timer();
            // AutoReset makes it fire every TIMERINTERVAL until stopped.
            createTimer.AutoReset = true;
            createTimer.Interval = TIMERINTERVAL;
            createTimer.Elapsed += (sender, e) =>
            {
                try
                {
                    // Elapsed runs on a thread pool thread; PostMessage queues a message to the
                    // main window and returns without waiting for it to be handled.
                    SafeNativeMethods.PostMessage(Process.GetCurrentProcess().MainWindowHandle, (int)EnumSystem.WM_POSTCURRRENTDATA
                , IntPtr.Zero, IntPtr.Zero);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteException(ex);
                }
            };
        }

        /// <summary>
        /// 每秒获取实时数据
        /// </summary>
        private void GetCurrrentData()
        {
            // Sleeps first, then checks the flag, so after suspension it returns within one
            // interval; otherwise it calls the engine's OnTimer once per interval. Exceptions from
            // OnTimer are logged and the loop continues.
            while (true)
            {
                ///被挂起
                System.Threading.Thread.Sleep(TIMERINTERVAL);
                if (isSuspendThread)
                {
                    return;
                }
                try
                {
                    App.ComEngine.OnTimer();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// 更新进度
        /// </summary>
        private void UpdateProgressValue()
        {
            // BeginInvoke queues GetListFormCom on the UI dispatcher and returns at once, so the
            // status updates, which touch bound tree nodes, run on the UI thread.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    this.GetListFormCom();
                }));
        }
        /// <summary>
        /// start Timer
        /// </summary>
        public void ToStartTimer()
        {
            LogHelper.Write("start   Create...........\r\ntimer.Start()");
            // Clears the suspend flag before starting, so a GetCurrrentData loop would keep
            // running.
            this.isSuspendThread = false;
            this.createTimer.Start();
        }

        /// <summary>
        /// pause timer
        /// </summary>
        public void ToPauseTimer()
        {
            LogHelper.Write("Pause timer...........\r\ntimer.Pause");
            // Stopping the timer ends the posted messages; the flag makes GetCurrrentData return
            // after its current sleep.
            this.isSuspendThread = true;
            this.createTimer.Stop();
        }

        /// <summary>
        /// stop timer
        /// </summary>
        public void ToStopTimer()
        {
            LogHelper.Write("end   Create...........\r\ntimer.Stop()");
            // Same as pausing, and then the UI is re-enabled.
            this.isSuspendThread = true;
            this.createTimer.Stop();
            // Re-enables panels and nodes, restores the Close caption and re-enables Cancel
            // through the change handler.
            this.ControlIsEnabled = true;
            // Queues one last status read so the tree shows the engine's final state.
            this.UpdateProgressValue();
        }
        #endregion

        /// <summary>
        /// OpenDeviceManager
        /// </summary>
        private void OpenDeviceManager()
        {
            SafeNativeMethods.TRMCLog("Open Device Manager");
            //打开设备管理器
            try
            {
                // Starts a hidden command shell with redirected streams and types the Device
                // Manager command into it.
                using (System.Diagnostics.Process p = new System.Diagnostics.Process())
                {
                    p.StartInfo.FileName = "cmd.exe";
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.RedirectStandardError = true;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardInput = true;
                    p.Start();
                    // The shell launches devmgmt.msc and then receives exit, so only Device
                    // Manager stays open.
                    p.StandardInput.WriteLine("devmgmt.msc");
                    p.StandardInput.WriteLine("exit");
                    // The shell has both lines; closing the pipe releases it, and disposing the
                    // process releases its handle.
                    p.StandardInput.Close();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Can Close is Close Can Cancel is Cancel
        /// </summary>
        private void DoCancel()
        {
            // While idle, the button closes the application.
            if (this.ControlIsEnabled)
            {
                SafeNativeMethods.TRMCLog("User Close");
                LogHelper.Write("User Close");
                Application.Current.Shutdown();
                return;
            }
            // During a creation, the request goes to the engine only if Cancel is enabled.
            if (this.CancelIsEnabled)
            {
                SafeNativeMethods.TRMCLog("User Cancel");
                bool isSuccess = false;

                try
                {
                    // The engine's success result is received here but not used later in this
                    // method.
                    App.ComEngine.OnCancel(out isSuccess);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteException(ex);
                }

                LogHelper.Write("User Cancel");
                return;
            }
            // Reached when a creation runs and Cancel is disabled.
            LogHelper.Write("Cancel is disabled");

        }

        /// <summary>
        /// Sync Checked Status To Com
        /// </summary>
        private void SetCheckedToCom()
        {
            // Builds one packed integer for every disc of every disc set in every panel and hands
            // the array to the engine in unmanaged memory.
            List<int> arrayInt = new List<int>();
            IntPtr pointer = IntPtr.Zero;
            // Create starts disabled and is enabled below only if at least one panel's root is
            // checked or partly checked.
            this.CreateIsEnbled = false;

            try
            {

                ///添加ComboBox选中项
                for (int i = 0; i < this.MainItems.Count; i++)
                {
                    ContensMediaData itemData = new ContensMediaData();
                    // ContentsID is the panel's content number from the main INI, as the engine
                    // knows it, for example "02" gives 2.
                    itemData.ContentsID = (byte)int.Parse(this.MainItems[i].ID);

                    ///根节点
                    if (this.MainItems[i].TreeViewItems.Count > 0)
                    {
                        ///已被选中 才启动创建按钮
                        if (this.MainItems[i].TreeViewItems[0].IsChecked == null || this.MainItems[i].TreeViewItems[0].IsChecked == true)
                        {
                            // A null IsChecked, a partly checked root, counts as selected.
                            this.CreateIsEnbled = true;
                        }
                    }

                    ///Comobox集合
                    for (int j = 0; j < this.MainItems[i].DiscSetItems.Count; j++)
                    {
                        // The ContensMediaData value is reused: ContentsID is set once per panel,
                        // MediaSetID once per disc set, and the media fields are overwritten for
                        // each disc.
                        itemData.MediaSetID = Convert.ToByte(this.MainItems[i].DiscSetItems[j].ID);

                        // The root ID equals the content ID, so this finds the content's full disc
                        // set list.
                        ContentsItemModel contentsItemModel = this.ContentsItems.FirstOrDefault(p => p.ID == this.MainItems[i].TreeViewItems[0].ID);
                        ObservableCollection<CheckTreeModel> checkTreeModels = this.MainItems[i].TreeViewItems[0].Children;
                        ///选中的Combo
                        if (this.MainItems[i].DiscSetItems[j].ID == this.MainItems[i].SelectComboxValue)
                        {
                            // For the chosen disc set, entries come from the tree so they carry
                            // the user's checks.
                            for (int k = 0; k < checkTreeModels.Count; k++)
                            {
                                // MediaID is the last two digits of the disc ID: "0103" gives
                                // "03", so 3.
                                itemData.MediaID = Convert.ToByte(checkTreeModels[k].ID.Substring(checkTreeModels[k].ID.Length - 2, 2));
                                itemData.FlagMediaStatus = 0;
                                // Only a fully checked child counts as selected; false and null
                                // both give 0.
                                itemData.FlagMediaSelection = (byte)(checkTreeModels[k].IsChecked == true ? 1 : 0);

                                LogHelper.Write(string.Format("------------------Content Name:{0},ComBox Name:{1},Item Name:{2},Value:{3}----------------", this.MainItems[i].TreeViewItems[0].Name, this.MainItems[i].DiscSetItems[j].DiscSetTitle, checkTreeModels[k].Name, itemData.GetValue()));
                                // GetValue packs the current fields into one int, which is added
                                // to the array.
                                arrayInt.Add(itemData.GetValue());
                            }
                        }
                        ///未选中的Combo
                        else
                        {
                            // For disc sets not chosen, every disc from the INI data is sent as
                            // not selected, so the engine receives every supported disc set of
                            // each panel.
                            DiscSetItemModel discSetItemModel = contentsItemModel.DiscSetItemList.FirstOrDefault(p => p.ID == this.MainItems[i].DiscSetItems[j].ID);
                            for (int k = 0; k < discSetItemModel.DiscItemList.Count; k++)
                            {
                                itemData.MediaID = Convert.ToByte(discSetItemModel.DiscItemList[k].ID.Substring(discSetItemModel.DiscItemList[k].ID.Length - 2, 2));
                                itemData.FlagMediaStatus = 0;
                                // Discs in a set that is not chosen are never selected.
                                itemData.FlagMediaSelection = 0;
                                LogHelper.Write(string.Format("------------------Content Name:{0},ComBox Name:{1},Item Name:{2},Value:{3}----------------",
                                                    this.MainItems[i].TreeViewItems[0].Name, this.MainItems[i].DiscSetItems[j].DiscSetTitle, discSetItemModel.DiscItemList[k].DiscTitle, itemData.GetValue()));
                                arrayInt.Add(itemData.GetValue());
                            }
                        }
                    }
                }

                // With no entries, datas[0] below throws; the exception is only logged and the
                // engine is not called.
                int[] datas = arrayInt.ToArray();
                // Bytes to allocate: an int is 4 bytes, so 5 entries need 20 bytes.
                int size = Marshal.SizeOf(datas[0]) * datas.Length;
                pointer = Marshal.AllocHGlobal(size);

                Marshal.Copy(datas, 0, pointer, datas.Length);
                // The final argument is false here; GetListFormCom passes true and reads the
                // buffer back afterwards.
                App.ComEngine.SyncMediaStatus(pointer, datas.Length, false);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
            finally
            {
                // Runs on every path; freeing IntPtr.Zero, as when allocation never happened, does
                // nothing.
                Marshal.FreeHGlobal(pointer);
            }
        }

        /// <summary>
        /// Get List From Com
        /// </summary>
        public void GetListFormCom()
        {
            // Reads one packed status per known disc from the engine and writes matching statuses
            // onto the tree nodes of each panel's chosen disc set.
            IntPtr pointer = IntPtr.Zero;
            try
            {
                ContensMediaData consMediaData = new ContensMediaData();
                ///同步数据至Com
                int[] datas = new int[contentItemSize];
                // The buffer holds contentItemSize ints; when that count is 0, datas[0] throws and
                // the exception is only logged.
                int size = Marshal.SizeOf(datas[0]) * datas.Length;
                pointer = Marshal.AllocHGlobal(size);
                // After this call with true, the buffer contents are copied into datas and decoded
                // as status entries.
                App.ComEngine.SyncMediaStatus(pointer, datas.Length, true);
                Marshal.Copy(pointer, datas, 0, datas.Length);
                StringBuilder sb = new StringBuilder();
                foreach (ItemModel itemModel in MainItems)
                {
                    sb.Clear();
                    // The root status is cleared and then set by the last Creating, Verifying or
                    // Error entry found for this panel.
                    itemModel.TreeViewItems[0].Status = string.Empty;

                    foreach (int data in datas)
                    {
                        // SetValue unpacks one int into the ContentsID, MediaSetID, MediaID and
                        // status fields.
                        consMediaData.SetValue(data);

                        // Only entries for this panel's content and its currently chosen disc set
                        // are applied; entries for other disc sets are ignored.
                        if (consMediaData.ContentsID == int.Parse(itemModel.TreeViewItems[0].ID) && int.Parse(itemModel.SelectComboxValue) == consMediaData.MediaSetID)
                        {
                            ObservableCollection<CheckTreeModel> checkTreeModels = itemModel.TreeViewItems[0].Children;
                            // The child ID is rebuilt from two-digit set and media numbers: set 1
                            // and media 3 give "0103".
                            CheckTreeModel checktree = checkTreeModels.FirstOrDefault(p => p.ID == (consMediaData.MediaSetID.ToString("d2") + consMediaData.MediaID.ToString("d2")));

                            if (checktree != null)
                            {
                                // Unchecked or partly checked nodes lose their status first; the
                                // branches below may set it again.
                                if (checktree.IsChecked == null || checktree.IsChecked == false) {
                                    checktree.Status = string.Empty;
                                }                                   
                                // The engine reporting a disc as not selected unchecks it in the
                                // tree.
                                if (consMediaData.FlagMediaStatus == (int)EnumMediaStatus.MediaStatus_Not_Selected)
                                {
                                    checktree.Status = string.Empty;
                                    checktree.IsChecked = false;                                   
                                }
                                else if (consMediaData.FlagMediaStatus == (int)EnumMediaStatus.MediaStatus_Creatting)
                                {
                                    // A missing resource key yields an empty string instead of
                                    // null, so the status text is never null.
                                    itemModel.TreeViewItems[0].Status = Application.Current.TryFindResource(EnumStatus.Page_Status_Creating.ToString()) == null ?
                                    string.Empty : Application.Current.TryFindResource(EnumStatus.Page_Status_Creating.ToString()).ToString();
                                    checktree.Status = itemModel.TreeViewItems[0].Status;
                                }
                                else if (consMediaData.FlagMediaStatus == (int)EnumMediaStatus.MadiaStatus_Verifying)
                                {
                                    // Verifying is shown on both the root and the child.
                                    itemModel.TreeViewItems[0].Status = Application.Current.TryFindResource(EnumStatus.Page_Status_Verifying.ToString()) == null ?
                                    string.Empty : Application.Current.TryFindResource(EnumStatus.Page_Status_Verifying.ToString()).ToString();
                                    checktree.Status = Application.Current.TryFindResource(EnumStatus.Page_Status_Verifying.ToString()) == null ?
                                    string.Empty : Application.Current.TryFindResource(EnumStatus.Page_Status_Verifying.ToString()).ToString();
                                }
                                else if (consMediaData.FlagMediaStatus == (int)EnumMediaStatus.MediaStatus_Error)
                                {
                                    // Errors are shown on both the root and the child.
                                    itemModel.TreeViewItems[0].Status = Application.Current.TryFindResource(EnumStatus.Page_Status_Error.ToString()) == null ?
                                    string.Empty : Application.Current.TryFindResource(EnumStatus.Page_Status_Error.ToString()).ToString();
                                    checktree.Status = Application.Current.TryFindResource(EnumStatus.Page_Status_Error.ToString()) == null ?
                                    string.Empty : Application.Current.TryFindResource(EnumStatus.Page_Status_Error.ToString()).ToString();
                                }
                                else if (consMediaData.FlagMediaStatus == (int)EnumMediaStatus.MediaStatus_None)
                                {
                                    // A none status clears the child only; the root keeps whatever
                                    // an earlier entry set.
                                    checktree.Status = string.Empty;
                                }

                                LogHelper.Write(string.Format("ID:{0},Status:{1}", checktree.ID, checktree.Status));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
            finally
            {
                // Releases the status buffer on success and failure alike.
                Marshal.FreeHGlobal(pointer);
            }
        }

        /// <summary>
        /// Set ControlIsEnabled For CheckTreeModel
        /// </summary>
        private void SetItemsControlIsEnabled()
        {
            // Applies the current flag to every panel and then to each tree below it.
            foreach (ItemModel item in this.MainItems)
            {
                item.ControlIsEnabled = this.ControlIsEnabled;
                this.SetCheckTreeControlIsEnabled(item.TreeViewItems);
            }
        }

        /// <summary>
        /// 递归CheckTreeModel 设置 ControlIsEnabled
        /// </summary>
        /// <param name="list"></param>
        private void SetCheckTreeControlIsEnabled(ObservableCollection<CheckTreeModel> list)
        {
            // Walks the tree depth first, so children at any depth get the same flag.
            foreach (CheckTreeModel item in list)
            {
                item.ControlIsEnabled = this.ControlIsEnabled;
                this.SetCheckTreeControlIsEnabled(item.Children);
            }
        }

        /// <summary>
        /// ReFresh ComBox.
        /// </summary>
        /// <param name="model"></param>
        public void TreeSelectChanged(CheckTreeModel model)
        {
            // Works only on the first panel: it reloads that panel's disc set list from the
            // content whose ID matches the given node. The node ID must match a loaded content and
            // MainItems must not be empty.
            ContentsItemModel old = ContentsItems.FirstOrDefault(p => p.ID == model.ID);
            // The current choice is saved before the list is cleared and restored after it is
            // refilled.
            string selectedComboxValue = MainItems[0].SelectComboxValue;
            MainItems[0].DiscSetItems.Clear();
            foreach (DiscSetItemModel item in old.DiscSetItemList)
            {
                MainItems[0].DiscSetItems.Add(item);
            }
            if (this.MainItems[0].DiscSetItems.Count > 0)
            {
                ///选中
                MainItems[0].SelectComboxValue = selectedComboxValue;
            }
        }

        #region [PRIVATE]
        #region [READ INI]
        /// <summary>
        /// Load INI File Data.
        /// </summary>
        private void LoadIniFile()
        {
            // ReadContents loops over ContentsItems, so ReadIniPath must fill that list first.
            this.ReadIniPath();
            this.ReadContents();
        }

        /// <summary>
        /// ReadDatabase NameSpace INIPath.
        /// </summary>
        private void ReadIniPath()
        {
            try
            {
                // Reads numbered content sections from the main INI until the first one without a
                // path.
                for (int i = 1; i < MaxCount; i++)
                {
                    // The section name is the two-digit number: i = 1 gives "Contents01".
                    string section = string.Format("Contents{0:00}", i);
                    string key = "INIPath";
                    string noText = string.Empty;
                    string iniFilePath = App.ContentPath;
                    string value = this.ReadFile(section, key, noText, iniFilePath);

                    // A missing or blank entry ends the list, so with Contents01 and Contents03
                    // present but Contents02 missing, only content "01" is loaded.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        break;
                    }
                    LogHelper.Write(string.Format("{0}:{1}", section, value));
                    // The content ID is the section's two-digit number, which later becomes the
                    // root node and panel ID.
                    this.ContentsItems.Add(new ContentsItemModel() { ID = i.ToString("d2"), ContentPath = value });
                }

                LogHelper.Write(string.Format("Content Items Count:{0}", this.ContentsItems.Count));
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// ReadDatabase Contents Section.
        /// </summary>
        private void ReadContents()
        {
            try
            {
                // Reads the [Contents] section from each content's own INI file.
                foreach (ContentsItemModel itemModel in this.ContentsItems)
                {
                    string section = "Contents";
                    string key = "ContentsTitle";
                    string noText = string.Empty;
                    string value = this.ReadFile(section, key, noText, itemModel.ContentPath);

                    // A blank title stops the loop, so this content and all later ones get no
                    // title and no disc sets.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        break;
                    }
                    itemModel.ContentsTitle = value;
                    key = "ContentsID";
                    // Stored as read; a missing key gives an empty string.
                    itemModel.ContentsID = this.ReadFile(section, key, noText, itemModel.ContentPath);
                    ///读取列表
                    this.ReadDiscSetList(itemModel);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// ReadDatabase DiscSet Section.
        /// </summary>
        /// <param name="itemModel"></param>
        private void ReadDiscSetList(ContentsItemModel itemModel)
        {
            try
            {
                List<DiscSetItemModel> arrayList = new List<DiscSetItemModel>();
                // Reads DISCSET01 onward until the first disc set with a blank title.
                for (int i = 1; i < MaxCount; i++)
                {
                    // Two-digit numbering: i = 2 gives "DISCSET02".
                    string section = string.Format("DISCSET{0}", i.ToString("d2"));
                    string key = "DiscSetTitle";
                    string noText = string.Empty;
                    DiscSetItemModel itemTModel = new DiscSetItemModel();
                    string value = this.ReadFile(section, key, noText, itemModel.ContentPath);

                    if (string.IsNullOrWhiteSpace(value))
                    {
                        break;
                    }
                    itemTModel.DiscSetTitle = value;
                    key = "Discription";
                    itemTModel.Discription = this.ReadFile(section, key, noText, itemModel.ContentPath);
                    // The ID keeps the section number, so skipping an unsupported set leaves gaps
                    // such as "01" and "03".
                    itemTModel.ID = i.ToString("d2");
                    itemTModel.ParentID = itemModel.ID;
                    // Packs the content and disc set numbers into one int so the engine can say
                    // whether this set is supported.
                    ContensMediaData contensMediaData = new ContensMediaData();
                    contensMediaData.ContentsID = (byte)int.Parse(itemModel.ID);
                    contensMediaData.MediaSetID = (byte)i;
                    bool isMediaSupported = true;
                    App.ComEngine.IsMediaSetSupported((uint)contensMediaData.GetValue(), out isMediaSupported);
                    // Unsupported sets are logged and skipped; their discs are never read and do
                    // not count toward contentItemSize.
                    if (!isMediaSupported)
                    {
                        LogHelper.Write(string.Format("Contents ID:{0}" + "\r\n" + "DiscSet ID:{1} is not support!!!", itemModel.ID, itemTModel.ID));
                        continue;
                    }
                    ///读取列表
                    this.ReadDiscList(itemTModel, itemModel.ContentPath);
                    arrayList.Add(itemTModel);
                }

                // Supported sets are appended only after the loop finishes.
                itemModel.DiscSetItemList.AddRange(arrayList);
                LogHelper.Write(string.Format("Contents ID:{0}" + "\r\n" + "DiscSetItemList Items Count:{1}", itemModel.ID, itemModel.DiscSetItemList.Count));

            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// ReadDatabase Disc Section.
        /// </summary>
        /// <param name="itemModel"></param>
        /// <param name="path"></param>
        private void ReadDiscList(DiscSetItemModel itemModel, string path)
        {
            try
            {
                List<DiscItemModel> arrayList = new List<DiscItemModel>();
                // Reads the discs of one disc set until the first blank DiscTitle.
                for (int i = 1; i < MaxCount; i++)
                {

                    DiscItemModel itemTModel = new DiscItemModel();
                    // The section name joins the set ID and the two-digit disc number: set "01",
                    // disc 2 gives "DISC0102".
                    string section = string.Format("DISC{0}{1}", itemModel.ID, i.ToString("d2"));
                    string noText = string.Empty;
                    string key = "DiscTitle";
                    string value = this.ReadFile(section, key, noText, path);
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        break;
                    }
                    itemTModel.DiscTitle = value;
                    key = "DiscType";
                    itemTModel.DiscType = this.ReadFile(section, key, noText, path);
                    key = "Emulation";
                    itemTModel.Emulation = this.ReadFile(section, key, noText, path);
                    key = "VolumeLabel";
                    itemTModel.VolumeLabel = this.ReadFile(section, key, noText, path);
                    key = "BootImage";
                    itemTModel.BootImage = this.ReadFile(section, key, noText, path);
                    // The disc ID joins the set ID and the disc number, for example "0102"; its
                    // last two digits become MediaID in SetCheckedToCom.
                    itemTModel.ID = string.Format("{0}{1}", itemModel.ID, i.ToString("d2"));
                    itemTModel.ParentID = itemModel.ID;
                    arrayList.Add(itemTModel);
                    // One count per disc read, summed over all contents and supported disc sets,
                    // which sets the size of the status buffer in GetListFormCom.
                    this.contentItemSize++;
                }

                itemModel.DiscItemList.AddRange(arrayList);
                LogHelper.Write(string.Format("DicSet ID:{0}" + "\r\n" + "DiscItemList Items Count:{1}", itemModel.ID, itemModel.DiscItemList.Count));
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// ReadDatabase FileSet Section.
        /// </summary>
        /// <param name="itemModel"></param>
        /// <param name="path"></param>
        private void ReadFileSetList(DiscItemModel itemModel, string path)
        {
            try
            {
                List<FileSetItemModel> arrayList = new List<FileSetItemModel>();
                // Reads numbered file sets for one disc until the first blank SourcePath.
                for (int i = 1; i < MaxCount; i++)
                {
                    FileSetItemModel itemTModel = new FileSetItemModel();
                    // The section name joins the disc ID and a two-digit number: disc "0102", set
                    // 1 gives "FILESET010201".
                    string section = string.Format("FILESET{0}{1}", itemModel.ID, i.ToString("d2"));
                    string noText = string.Empty;
                    string key = "SourcePath";
                    string value = this.ReadFile(section, key, noText, path);
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        break;
                    }
                    itemTModel.SourcePath = value;
                    key = "TargetPath";
                    itemTModel.TargetPath = this.ReadFile(section, key, noText, path);
                    itemTModel.ID = string.Format("{0}{1}", itemModel.ID, i.ToString("d2"));
                    itemTModel.ParentID = itemModel.ID;
                    ///读取列表File
                    for (int j = 1; j < 1000; j++)
                    {
                        // File keys use four digits, File0001 to File0999, and stop at the first
                        // blank entry.
                        key = "File" + j.ToString("d4");
                        string fileSetItemModelValue = this.ReadFile(section, key, noText, path);
                        if (string.IsNullOrWhiteSpace(fileSetItemModelValue))
                        {
                            break;
                        }
                        itemTModel.FileList.Add(fileSetItemModelValue);
                    }
                    arrayList.Add(itemTModel);
                }
                itemModel.FileSetList.AddRange(arrayList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Returns the INI value, or noText when the key is missing; returns an empty string when
        /// the file does not exist or an exception is thrown. Callers treat an empty result as the
        /// end of a numbered list.
        /// </summary>
        private string ReadFile(string section, string key, string noText, string iniFilePath)
        {

            try
            {
                if (File.Exists(iniFilePath))
                {
                    // The buffer holds up to 1024 characters; GetPrivateProfileString truncates
                    // longer values to fit.
                    System.Text.StringBuilder temp = new System.Text.StringBuilder(1024);
                    SafeNativeMethods.GetPrivateProfileString(section, key, noText, temp, 1024, iniFilePath);
                    return temp.ToString();
                }
                else
                {
                    // A missing file is logged on every read, and the empty result ends the
                    // caller's loop at once.
                    LogHelper.Write(string.Format("{0}:INI File Not Found", iniFilePath));
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                return string.Empty;
            }
        }
        #endregion

        #endregion
        #endregion
    }
}
