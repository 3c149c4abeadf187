/*
 * Hosts the application's main WPF window. It trims the list view's column grippers and touch
 * handling, and hooks the Win32 window procedure to react to display changes and to a range of
 * application-defined messages. Those messages carry strings and int pointers that drive message
 * dialogs, progress values and timer ticks, with answers returned through App.ComEngine and state
 * pushed into the MainWindowViewModel singleton. UpdateWinPos fits and centres the window on its
 * monitor's work area using the static dDpi scale. Window_Loaded sets dDpi before its first call,
 * and the settinghaschange and LastDisplayX/LastDisplayY fields carry state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;

using System.Windows.Shapes;
using System.Diagnostics;

using System.Windows.Threading;
using RENVEBEX.View;
using RENVEBEX.Model;
using RENVEBEX.ViewModel;
using RENVEBEX.Base;

namespace RENVEBEX
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Win32 menu flag values. MF_BYPOSITION is the flag passed to DeleteMenu in
        /// Window_SourceInitialized, so the position argument is read as a zero-based item index
        /// rather than a command id.
        /// </summary>
        const uint MF_INSERT = 0;
        const uint MF_CHANGE = 128;
        const uint MF_APPEND = 256;
        const uint MF_DELETE = 512;
        const uint MF_REMOVE = 4096;
        const uint MF_BYCOMMAND = 0;       // 根据菜单项名称值删除
        const uint MF_BYPOSITION = 1024;   // 根据菜单项位置删除

        const uint MF_ENABLED = 0;      // 激活状态
        const uint MF_GRAYED = 1;      // 不能用，没有激活，呈灰色，但仍然显示
        const uint MF_DISABLED = 2;        // 不能用，没有激活，仍然显示

        /// <summary>
        /// Smallest width, in device-independent units, that Thumb_DragDelta lets a list view
        /// column shrink to.
        /// </summary>
        const int MINWIDTH = 70;

        //显示设置相关
        const int ENUM_CURRENT_SETTINGS = -1;
        /// <summary>
        /// Makes MonitorFromRect return the nearest monitor even when the rectangle overlaps none,
        /// so UpdateWinPos always gets a monitor handle to query.
        /// </summary>
        const int MONITOR_DEFAULTTONEAREST = 2;
        /// <summary>
        /// GetDeviceCaps index for horizontal pixels per logical inch, read from the screen DC in
        /// GetCurrentSystemDPI.
        /// </summary>
        const int LOGPIXELSX = 88;
        /// <summary>
        /// Work-area width and height last applied by UpdateWinPos. They start at 0, so the first
        /// call with a real work area always resizes the window, and later calls skip resizing
        /// while the work area is unchanged.
        /// </summary>
        private double LastDisplayX, LastDisplayY;

        /// <summary>
        /// Managed mirror of the Win32 display-mode structure filled by EnumDisplaySettings. Field
        /// order and sizes must match the native layout for marshalling to line up. Window_Loaded
        /// reads dmPelsWidth and dmPelsHeight from it.
        /// </summary>
        public struct DEVMODE
        {
            private const int CCHDEVICENAME = 32;
            private const int CCHFORMNAME = 32;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }
        /// <summary>
        /// Rectangle in the Win32 layout of four ints: left, top, right, bottom.
        /// </summary>
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
        /// <summary>
        /// Win32 monitor info. Its size is 4 + 16 + 16 + 4 = 40 bytes, which is the value
        /// UpdateWinPos stores in cbSize before calling GetMonitorInfo.
        /// </summary>
        public struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public Int32 dwFlags;
        }

        [DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, int bRevert);
        [DllImport("user32.dll")]
        static extern int GetMenuItemCount(IntPtr hMenu);
        [DllImport("user32.dll")]
        static extern bool DeleteMenu(IntPtr hMenu, uint uPosition, uint uFlags);
        [DllImport("user32", EntryPoint = "GetDC")]
        internal static extern IntPtr GetDC(IntPtr ptr);
        [DllImport("user32", EntryPoint = "ReleaseDC")]
        internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);


        [DllImport("user32.dll")]
        internal static extern bool SetProcessDPIAware();
        [DllImport("Gdi32.dll")]
        public static extern int GetDeviceCaps(
                                        IntPtr hdc,  // handle to DC
            int nIndex   // index of capability
           );

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromRect([In] ref RECT lprc, int flags);
        [DllImport("user32.dll")]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool EnumDisplaySettings(string lpszDeviceName,int iModeNum, ref DEVMODE lpDevMode);

        /// <summary>
        /// Scale factor from device-independent units to pixels. It stays 1 until Window_Loaded
        /// sets it from CurrentDPI, for example 1.25 at 125%. UpdateWinPos multiplies and divides
        /// by it.
        /// </summary>
        static double dDpi = 1;
        /// <summary>
        /// Cached system DPI as a percentage of 96; 0 means it has not been computed yet.
        /// </summary>
        static int currentDPI = 0;
        /// <summary>
        /// Marks the process DPI aware so GetDeviceCaps reports real pixels per inch, reads
        /// LOGPIXELSX from the whole-screen DC, and converts it to a percentage. If any native call
        /// throws, currentDPI stays 0 and the result is 0, so CurrentDPI will try again on its next
        /// read.
        /// </summary>
        private static int GetCurrentSystemDPI()
        {
            try
            {
                SetProcessDPIAware();
                IntPtr screenDC = MainWindow.GetDC(IntPtr.Zero);
                currentDPI = GetDeviceCaps(screenDC, LOGPIXELSX);//logx 便是代表水平dot per inch 的常数
                MainWindow.ReleaseDC(IntPtr.Zero, screenDC);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
            // Integer percentage of the 96 DPI baseline. For example, 120 DPI gives 120 / 96 * 100
            // = 125, and 144 gives 150.
            currentDPI = (int)(currentDPI / 96.0f * 100);
            LogHelper.Write(
string.Format("Current System DPI:{0}%", currentDPI));
            return currentDPI;
        }

        /// <summary>
        /// Lazily computes the DPI percentage on first read and returns the cached value
        /// afterwards.
        /// </summary>
        public static int CurrentDPI
        {
            get
            {
                if (currentDPI == 0)
                {
                    GetCurrentSystemDPI();
                }
                return currentDPI;
            }
        }

        /// <summary>
        /// Wires the input, layout and display handlers. Everything else in the window, including
        /// the message hook, depends on these being attached at construction.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            //点击空白标题栏拖动窗体
            borderHeader.MouseLeftButtonDown += (sender, e) =>
            {
                DragMove();
                e.Handled = true;
            };
            // Every touch event reaching the window goes through MainWindow_TouchDown, which
            // swallows it unless it comes from a visible list view border. This leaves touch
            // scrolling in the list working while other touches stop at the window.
            this.AddHandler(UIElement.TouchDownEvent,
                new EventHandler<TouchEventArgs>(MainWindow_TouchDown));
            this.AddHandler(UIElement.TouchEnterEvent,
                new EventHandler<TouchEventArgs>(MainWindow_TouchDown));
            this.AddHandler(UIElement.TouchMoveEvent,
                new EventHandler<TouchEventArgs>(MainWindow_TouchDown));

            // Touches on the header are consumed at the header itself, so they go no further.
            borderHeader.TouchDown += (sender, e) =>
            {
                e.Handled = true;
            };
            borderHeader.TouchEnter += (sender, e) =>
            {
                e.Handled = true;
            };
            borderHeader.TouchMove += (sender, e) =>
            {
                e.Handled = true;
            };

            // Registered with handledEventsToo set to true, so the column-width clamp still runs
            // after the column header has already handled the DragDelta.
            listView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), true);

            // Refits the window whenever it is minimised, maximised or restored. The zero
            // arguments are replaced by the monitor's work area inside UpdateWinPos and only stay
            // in effect if that query throws.
            StateChanged += (sender, e) => 
            {
                UpdateWinPos(0, 0);
            };

            // Nudges the window width up by one and back again on display changes. MaxWidth is
            // raised first so that Width + 1 is not clamped when Width already equals MaxWidth,
            // and lowered last so the net size is unchanged.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged
                += (sender, e) => 
                {
                    MaxWidth += 1;
                    Width += 1;
                    Width -= 1;
                    MaxWidth -= 1;
                };

            // The list view's template exists only after Loaded, so this is the earliest point at
            // which EnumVisual can reach its rectangles.
            Loaded += (sender, e) =>
            {
                EnumVisual(listView);
            };

            // Copies each wheel event, keeping its device, timestamp and delta, and raises it
            // again as a MouseWheel event on the list view with the list view as source.
            listView.PreviewMouseWheel += (sender, e) =>
                {
                    MouseWheelEventArgs mwe = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    mwe.RoutedEvent = MouseWheelEvent;
                    mwe.Source = sender;
                    listView.RaiseEvent(mwe);
                };

            // Alt arrives as a system key, so its state is read from SystemKey; releasing either
            // Alt key clears the flag.
            PreviewKeyUp += (sender, e) =>
            {
                if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
                {
                    AtlDown = false;
                }
            };
            PreviewKeyDown += (sender, e) =>
            {
                if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
                {
                    AtlDown = true;
                }
                else if (e.SystemKey == Key.F4 && AtlDown)
                {
                    e.Handled = true;
                    MainWindowViewModel.Instance.CancelCommand.Execute((int)UICommandIndex.Cancel);
                }
            };
        }

        /// <summary>
        /// 设置listview每列的拖动条
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PART_HeaderGripper_Loaded(object sender, RoutedEventArgs e)
        {
            // When a column's gripper thumb loads, its column is widened by 10 beyond its current
            // actual width. This happens on each Loaded event the thumb raises.
            try
            {
                // Only a thumb whose templated parent is a GridViewColumnHeader is acted on; other
                // sources return unchanged.
                if (!(e.OriginalSource is Thumb))
                    return;
                Thumb t = e.OriginalSource as Thumb;
                if (t == null)
                    return;
                GridViewColumnHeader header = t.TemplatedParent as GridViewColumnHeader;
                if (header == null)
                    return;

                header.Column.Width = header.Column.ActualWidth + 10;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// 限制listviewcolumn的拖动距离
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                if (!(e.OriginalSource is Thumb))
                    return;
                Thumb t = e.OriginalSource as Thumb;
                if (t == null)
                    return;
                GridViewColumnHeader header = t.TemplatedParent as GridViewColumnHeader;
                if (header == null)
                    return;

                // Clamps shrinking only: a drag that leaves the column narrower than MINWIDTH
                // snaps it back to 70, while widening is not limited.
                if (header.Column.ActualWidth < MINWIDTH)
                {
                    header.Column.Width = MINWIDTH;
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Depth-first walk of the visual tree that recurses into each child before testing it, so
        /// the whole subtree is covered. Every Rectangle found gets a transparent fill. Only
        /// visuals that exist when it runs are affected, since it is called once from Loaded.
        /// </summary>
        private void EnumVisual(Visual visual)
        {
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
                {
                    Visual child = (Visual)VisualTreeHelper.GetChild(visual, i);
                    EnumVisual(child);     //递归
                    if (child is System.Windows.Shapes.Rectangle)
                    {
                        //专寻那个我想屏蔽的东西
                        System.Windows.Shapes.Rectangle rect = child as System.Windows.Shapes.Rectangle;
                        rect.Fill = Brushes.Transparent;     //把它的背景设为无色
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Touches are handled by default. The one exception is a touch whose original source is a
        /// Border with a non-null background other than the shared Brushes.Transparent instance,
        /// inside a ListView; it is left unhandled so the list can scroll. The comparison is by
        /// reference, so a separately created transparent brush counts as visible.
        /// </summary>
        void MainWindow_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            //listview 滚动触摸事件
            if (e.OriginalSource is Border && e.Source is ListView)
            {
                Border b = e.OriginalSource as Border;
                if (b.Background != null && b.Background != Brushes.Transparent)
                {
                    e.Handled = false;
                }
            }
        }

        #region 屏蔽win7双击行最大化
        /// <summary>
        /// The window procedure hook needs the HWND, which first exists at SourceInitialized. The
        /// HwndSource is kept in a field for the window's lifetime.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (hwndSource != null)
            {
                hwndSource.AddHook(new HwndSourceHook(WndProc));
            }
        }

        /// <summary>
        /// Handles three system messages first, each returning zero. Any other message outside the
        /// None..WM_SENDONTIMER range returns without setting handled, so default processing
        /// continues. In-range messages are decoded and dispatched below and always reported as
        /// handled.
        /// </summary>
        unsafe IntPtr WndProc(IntPtr hwnd, int msgType, IntPtr winParam, IntPtr ptrParam, ref bool handled)
        {
            // Instead of resizing inside the notification, the display change is reposted as
            // WM_UPDATE_WINDOW_POS with the same parameters. It is then processed later from the
            // queue, where lParam's packed resolution is unpacked.
            if (msgType == (int)AppWindowMssageType.WM_DISPLAYCHANGE)
            {
                IntPtr mainWindow = Process.GetCurrentProcess().MainWindowHandle;
                LogHelper.Write(String.Format("Main Window Handle:{0}", mainWindow));

                int back = SafeNativeMethods.PostMessage(mainWindow, (int)AppWindowMssageType.WM_UPDATE_WINDOW_POS, winParam, ptrParam);
                LogHelper.Write(String.Format("PostMessage:{0}, return: {1}", (int)AppWindowMssageType.WM_UPDATE_WINDOW_POS, back));

                handled = true;
                return IntPtr.Zero;
            }
            else if (msgType == (int)AppWindowMssageType.WM_SETTINGCHANGE)
            {
                IntPtr mainWindow = Process.GetCurrentProcess().MainWindowHandle;
                SafeNativeMethods.PostMessage(mainWindow, (int)AppWindowMssageType.WM_UPDATE_WINDOW_POS, IntPtr.Zero, IntPtr.Zero);

                //最小化时修改了显示设置，恢复时需重新定位
                if (this.WindowState == WindowState.Minimized)
                {
                    settinghaschange = true;
                }

                handled = true;
                return IntPtr.Zero;
            }
            else if (msgType == (int)AppWindowMssageType.WM_SYSCOMMAND)
            {
                if (settinghaschange)
                {
                    IntPtr mainWindow = Process.GetCurrentProcess().MainWindowHandle;
                    SafeNativeMethods.PostMessage(mainWindow, (int)AppWindowMssageType.WM_DISPLAYCHANGE, IntPtr.Zero, IntPtr.Zero);
                }
                settinghaschange = false;
                return IntPtr.Zero;
            }
            else if (msgType >= (int)AppWindowMssageType.None
                && msgType <= (int)AppWindowMssageType.WM_SENDONTIMER)
            {
            }
            else
            {
                return IntPtr.Zero;
            }
            StringBuilder message = new StringBuilder();
            LogHelper.Write(String.Format("Get Window Message Type:{0}", msgType.ToString()));
            try
            {
                // A winParam above 0x10000 is treated as a pointer to a null-terminated UTF-16
                // string and copied into message. Smaller values are taken as plain numbers, and
                // message stays empty.
                if ((int)winParam > 0x10000)
                {
                    try
                    {
                        message.Append(new string((char*)winParam.ToPointer()));
                    }
                    catch (AccessViolationException e)
                    {
                        LogHelper.WriteException(e);
                    }
                }
                switch ((AppWindowMssageType)msgType)
                {
                    // Restores the window if minimised and brings it to the front. Setting Topmost
                    // and clearing it right after Activate raises it above other windows without
                    // leaving it always on top.
                    case AppWindowMssageType.None:
                        if (WindowState == WindowState.Minimized)
                        {
                            WindowState = WindowState.Normal;
                        }
                        this.Topmost = true;
                        Activate();
                        this.Topmost = false;
                        break;
                    case AppWindowMssageType.WM_NOTIFY_UPDATE_DISC_INFO:
                        ToUpdateInfomation(message.ToString());
                        break;
                    case AppWindowMssageType.WM_AUTO_MESSAGE:
                        ShowMessageBox(message.ToString(), Application.Current.TryFindResource(EnumButtonType.Common_Ok.ToString()), null, EnumMessageIconType.WarningImageTemplate.ToString());
                        break;
                    // The three exit variants close the window, and through OnClosed the
                    // application, only when the user confirms the OK button.
                    case AppWindowMssageType.WM_ERROR_AND_EXIT_OK_ICONWARNING:
                        if (ShowMessageBox(message.ToString(), Application.Current.TryFindResource(EnumButtonType.Common_Ok.ToString()), null, EnumMessageIconType.WarningImageTemplate.ToString()))
                        {
                            this.Close();
                        }
                        break;
                    case AppWindowMssageType.WM_ERROR_AND_EXIT_OK_ICONINFO:
                        if (ShowMessageBox(message.ToString(), Application.Current.TryFindResource(EnumButtonType.Common_Ok.ToString()), null, EnumMessageIconType.InformationImageTemplate.ToString()))
                        {
                            this.Close();
                        }
                        break;
                    case AppWindowMssageType.WM_ERROR_AND_EXIT_OK_ICONERROR:
                        if (ShowMessageBox(message.ToString(), Application.Current.TryFindResource(EnumButtonType.Common_Ok.ToString()), null, EnumMessageIconType.ErrorImageTemplate.ToString()))
                        {
                            this.Close();
                        }
                        break;
                    case AppWindowMssageType.WM_MSG_OK_ICONWARNING:
                        ShowMessageBox(message.ToString(), Application.Current.TryFindResource(EnumButtonType.Common_Ok.ToString()), null, EnumMessageIconType.WarningImageTemplate.ToString());
                        break;
                    case AppWindowMssageType.WM_MSG_OK_ICONINFO:
                        ShowMessageBox(message.ToString(), Application.Current.TryFindResource(EnumButtonType.Common_Ok.ToString()), null, EnumMessageIconType.InformationImageTemplate.ToString());
                        break;
                    // Query dialogs are queued on the dispatcher so the hook returns before the
                    // modal dialog runs. The answer goes back to the engine as the numeric
                    // WinForms DialogResult value, for example Yes or No here.
                    case AppWindowMssageType.WM_MSG_QUERY_YESNO_ICONQUESTION:
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            if (ShowMessageBox(message.ToString(), Application.Current.TryFindResource(EnumButtonType.Common_Yes.ToString()), Application.Current.TryFindResource(EnumButtonType.Common_No.ToString()), EnumMessageIconType.QuestImageTemplate.ToString()))
                            {
                                App.ComEngine.SetMessageResultButton((int)System.Windows.Forms.DialogResult.Yes);
                            }
                            else
                            {
                                App.ComEngine.SetMessageResultButton((int)System.Windows.Forms.DialogResult.No);
                            }
                        }));
                        break;
                    case AppWindowMssageType.WM_MSG_QUERY_OKCANCEL_ICONWARNING:
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            if (ShowMessageBox(message.ToString(), Application.Current.TryFindResource(EnumButtonType.Common_Ok.ToString()), Application.Current.TryFindResource(EnumButtonType.Common_Cancel.ToString()), EnumMessageIconType.WarningImageTemplate.ToString()))
                            {
                                App.ComEngine.SetMessageResultButton((int)System.Windows.Forms.DialogResult.OK);
                            }
                            else
                            {
                                App.ComEngine.SetMessageResultButton((int)System.Windows.Forms.DialogResult.Cancel);
                            }
                        }));
                        break;
                    case AppWindowMssageType.WM_MSG_OKCANCEL_ICONINFO:
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            if (ShowMessageBox(message.ToString(), Application.Current.TryFindResource(EnumButtonType.Common_Ok.ToString()), Application.Current.TryFindResource(EnumButtonType.Common_Cancel.ToString()), EnumMessageIconType.InformationImageTemplate.ToString()))
                            {
                                App.ComEngine.SetMessageResultButton((int)System.Windows.Forms.DialogResult.OK);
                            }
                            else
                            {
                                App.ComEngine.SetMessageResultButton((int)System.Windows.Forms.DialogResult.Cancel);
                            }
                        }));
                        break;
                    // ptrParam points to a '|'-separated option list, and empty entries are
                    // dropped; for example "A||B|" gives ["A", "B"]. Once the app is initialised,
                    // the view model timer is paused and the dialog is queued, with the timer
                    // restarted after the dialog closes. Otherwise the dialog runs through Invoke,
                    // so the hook waits for it.
                    case AppWindowMssageType.WM_MSG_WITH_COMBOBOX:
                        {
                            string windowstring = new string((char*)ptrParam.ToPointer());
                            if (!string.IsNullOrWhiteSpace(windowstring))
                            {
                                string[] list = windowstring.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                                if (App.IsInitialized)
                                {
                                    MainWindowViewModel.Instance.ToPauseTimer();
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                        {
                                            OnShowComboDlg(message, list);
                                            MainWindowViewModel.Instance.ToStartTimer();
                                        }));
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        OnShowComboDlg(message, list);
                                    }));
                                }
                            }

                        }
                        break;

                    // Both parameters point to ints holding percentages, which are scaled to the
                    // bar range. For example, 50 with ProgressMaxValue 1000 gives 500. Cancel is
                    // enabled by the scaled media value, not the raw percentage: with a maximum of
                    // 100 it needs 10%, and with 1000 it needs 1%.
                    case AppWindowMssageType.WM_SET_PROCESSBAR:
                        MainWindowViewModel.Instance.MediaProgressValue = Marshal.ReadInt32(winParam) / 100f * MainWindowViewModel.Instance.ProgressMaxValue;
                        MainWindowViewModel.Instance.TotalProgressValue = Marshal.ReadInt32(ptrParam) / 100f * MainWindowViewModel.Instance.ProgressMaxValue;

                        LogHelper.Write(
                            String.Format("MediaProgressValue：{0},TotalProgressValue:{1}", MainWindowViewModel.Instance.MediaProgressValue, MainWindowViewModel.Instance.TotalProgressValue)
                            );

                        if (MainWindowViewModel.Instance.MediaProgressValue >= 10)
                        {
                            MainWindowViewModel.Instance.CancelIsEnabled = true;
                        }
                        else
                        {
                            MainWindowViewModel.Instance.CancelIsEnabled = false;
                        }
                        break;

                    // winParam points to an int that selects which bar to fill; any value other
                    // than the two known types fills both bars.
                    case AppWindowMssageType.WM_SET_PROCESSBAR_MAX:
                        if (Marshal.ReadInt32(winParam) == (int)EnumProgressType.EveryProgress)
                        {
                            MainWindowViewModel.Instance.MediaProgressValue = MainWindowViewModel.Instance.ProgressMaxValue;
                        }
                        else if (Marshal.ReadInt32(winParam) == (int)EnumProgressType.TotalProgress)
                        {
                            MainWindowViewModel.Instance.TotalProgressValue = MainWindowViewModel.Instance.ProgressMaxValue;
                        }
                        else
                        {
                            MainWindowViewModel.Instance.MediaProgressValue = MainWindowViewModel.Instance.ProgressMaxValue;
                            MainWindowViewModel.Instance.TotalProgressValue = MainWindowViewModel.Instance.ProgressMaxValue;
                        }

                        LogHelper.Write(
                            String.Format("MediaProgressValue：{0},TotalProgressValue:{1}", MainWindowViewModel.Instance.MediaProgressValue, MainWindowViewModel.Instance.TotalProgressValue)
                            );

                        break;
                    // Forwards the tick to the engine, and a failure is logged and swallowed here
                    // so the message is still reported as handled.
                    case AppWindowMssageType.WM_SENDONTIMER:
                        try
                        {
                            App.ComEngine.OnTimer();
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteException(e);
                        }
                        break;

                    case AppWindowMssageType.WM_CREATION_FINISH:
                        SafeNativeMethods.TRMCLog("Create finished");
                        MainWindowViewModel.Instance.ToStopTimer();
                        break;
                    case AppWindowMssageType.WM_CREATION_STATUS_UPDATED:
                        MainWindowViewModel.Instance.GetListFormCom();
                        break;
                    // Unpacks the resolution from lParam: width in the low word and height in the
                    // high word. For example, 0x04380780 gives 1920 by 1080. Reposts from
                    // WM_SETTINGCHANGE carry 0 by 0, and UpdateWinPos replaces both with the work
                    // area anyway.
                    case AppWindowMssageType.WM_UPDATE_WINDOW_POS:
                        {
                            int resolutionX = ptrParam.ToInt32() & 0xFFFF;
                            int resolutionY = (int)((ptrParam.ToInt32() & 0xFFFF0000L) >> 16);
                            UpdateWinPos(resolutionX, resolutionY);
                        }
                        break;
                    default:
                        break;
                }
                // Reached for every in-range message, including ones with no case, so all of them
                // are marked handled. The catch below does the same when dispatch throws.
                handled = true;
                return IntPtr.Zero;
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
                handled = true;
                return IntPtr.Zero;
            }
        }
        /// <summary>
        /// Shows the combo dialog modally. On OK the selected index is sent first, narrowed to
        /// short, and then the OK button. On Cancel or any other close, only the Cancel button
        /// result is sent.
        /// </summary>
        private void OnShowComboDlg(StringBuilder message, string[] list)
        {

            LogHelper.Write("WM_MSG_WITH_COMBOBOX 1");
            RENVEBEXMessageDialog dlg = ShowMessageBox(message.ToString(), Application.Current.TryFindResource(EnumButtonType.Common_Ok.ToString()), Application.Current.TryFindResource(EnumButtonType.Common_Cancel.ToString()), list.ToList());
            bool? result = dlg.ShowDialog();
            LogHelper.Write("WM_MSG_WITH_COMBOBOX 2");
            if (result.HasValue && result.Value)
            {
                App.ComEngine.SetMessageResultCombo((short)dlg.DialogSelectIndex);
                App.ComEngine.SetMessageResultButton((int)System.Windows.Forms.DialogResult.OK);
            }
            else
            {
                App.ComEngine.SetMessageResultButton((int)System.Windows.Forms.DialogResult.Cancel);
            }
        }
        HwndSource hwndSource;
        /// <summary>
        /// True between an Alt key-down and its key-up, as seen by the Preview key handlers.
        /// </summary>
        bool AtlDown = false;

        /// <summary>
        /// Set when a settings change arrives while the window is minimised; it is consumed and
        /// cleared by the next WM_SYSCOMMAND.
        /// </summary>
        bool settinghaschange = false;

        /// <summary>
        /// Queues the text onto the application dispatcher so the view model's Information is
        /// updated outside the window procedure call.
        /// </summary>
        private void ToUpdateInfomation(string result)
        {
            Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    MainWindowViewModel.Instance.Information = result;
                }));
        }
        /// <summary>
        /// Shows the OK and Cancel buttons only when their content is non-null, then blocks until
        /// the dialog closes. It returns true only when DialogResult is true, so closing the dialog
        /// any other way counts as false.
        /// </summary>
        public bool ShowMessageBox(string msg, object okContent, object cancelContent, string iconString)
        {
            RENVEBEXMessageDialog dlg = new RENVEBEXMessageDialog(msg, okContent != null, cancelContent != null, iconString, new List<string>())
            {
                OK = { Content = okContent },
                Cancel = { Content = cancelContent }
            };
            bool? result = dlg.ShowDialog();
            return result.HasValue && result.Value;
        }
        /// <summary>
        /// Builds a combo-box dialog with the first entry selected but does not show it. The caller
        /// must call ShowDialog and then read DialogSelectIndex.
        /// </summary>
        public RENVEBEXMessageDialog ShowMessageBox(string msg, object okContent, object cancelContent, List<string> comlist)
        {
            RENVEBEXMessageDialog dlg = new RENVEBEXMessageDialog(msg, okContent != null, cancelContent != null, comlist)
            {
                DialogSelectIndex = 0,
                OK = { Content = okContent },
                Cancel = { Content = cancelContent }
            };
            return dlg;
        }
        #endregion

        private void ButtonMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }
        /// <summary>
        /// Closing the main window shuts down the whole application, whatever other windows are
        /// open.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Application.Current.Shutdown();
        }
        private void tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

        }

        private void OnHelp(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindowViewModel.Instance.HelpCommand.Execute(e.Parameter);
        }

        /// <summary>
        /// Removes every item from the window's system menu. The loop goes from the last position
        /// to the first so that earlier positions stay valid as items are removed; for example, a
        /// count of 7 deletes positions 6 down to 0.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            try
            {
                WindowInteropHelper helper = new WindowInteropHelper(this);
                IntPtr hWnd = helper.Handle;
                IntPtr hMenu = GetSystemMenu(hWnd, 0);
                int MenuItemCount = GetMenuItemCount(hMenu);

                LogHelper.Write(String.Format("hWnd:{0},hMenu:{1},MenuItemCount:{2}", hWnd, hMenu, MenuItemCount));
                for (int i = MenuItemCount - 1; i >= 0; i--)
                {
                    DeleteMenu(hMenu, (uint)i, MF_BYPOSITION);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// 更新窗口尺寸和位置信息
        /// </summary>
        /// <param name="ResolutionX"></param>
        /// <param name="ResolutionY"></param>
        public void UpdateWinPos(int ResolutionX, int ResolutionY)
        {
            //当前窗口最小化后，会修改窗口内部元素大小
            if (this.WindowState == System.Windows.WindowState.Minimized)
            {
                return;
            }
            int x = ResolutionX;
            int y = ResolutionY;
            //所在显示器分辨率作为该窗口的逻辑分辨率，无需x,y赋值窗口宽高！！

            RECT winRect = new RECT();
            winRect.left = (int)Left;        // X position of rectangle (pixels)
            winRect.right = (int)(Left + Width);      // The right x-coordinate, in pixels.
            winRect.top = (int)Top;         // Y position of rectangle (pixels)
            winRect.bottom = (int)(Top + Height);      // The bottom y-coordinate, in pixels.

            IntPtr monitor;
            MONITORINFO monitorInfo = new MONITORINFO();
            try
            {
                monitor = MonitorFromRect(ref winRect, MONITOR_DEFAULTTONEAREST);
                monitorInfo.cbSize = 40;
                GetMonitorInfo(monitor, ref monitorInfo);

                // The work area excludes the taskbar, so its size rather than the full monitor
                // resolution limits the window.
                x = monitorInfo.rcWork.right - monitorInfo.rcWork.left;
                y = monitorInfo.rcWork.bottom - monitorInfo.rcWork.top;
                LogHelper.Write("Current Work Area: {0}*{1}", x, y);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
            #region DPI 不同的影响
            if (LastDisplayX != x || LastDisplayY != y)
            {
                LastDisplayX = x;
                LastDisplayY = y;

                bool isOverWidth = Width * dDpi > x;     //宽度被超出
                LogHelper.Write("Current resolution: {0}*{1}; DPI: {2}", x, y, dDpi);
                LogHelper.Write("Current Windows Size: {0}*{1}", Width * dDpi, Height * dDpi);
                // Chained assignment from right to left: viewBox.Width, viewBox.MinWidth, Width
                // and MinWidth all receive the same value. For example, with dDpi 1.5, a
                // 1280-pixel work area and a viewBox.MaxWidth of 1000, 1000 * 1.5 = 1500 exceeds
                // 1280, so the width becomes 1280 / 1.5 - 40 ≈ 813.3; otherwise it is
                // viewBox.MaxWidth. Height follows the same rule.
                MinWidth = Width = viewBox.MinWidth = viewBox.Width = ((isOverWidth || viewBox.MaxWidth * dDpi > x))
                    ? x / dDpi - 40
                    : viewBox.MaxWidth;
                LogHelper.Write("Set Windows Width: {0}", viewBox.Width * dDpi);

                bool isOverHeight = Height * dDpi > y;     //高度被超出
                MinHeight = Height = viewBox.MinHeight = viewBox.Height = ((isOverHeight || viewBox.MaxHeight * dDpi > y))
                    ? y / dDpi - 40
                    : viewBox.MaxHeight;
                LogHelper.Write("Set Windows Height: {0}", viewBox.Height * dDpi);
            }

            //当系统分辨率发生改变时，通知messagebox修复窗口尺寸
            foreach (var item in System.Windows.Application.Current.Windows)
            {
                Window window = item as Window;
                if (window == null) { break; }
                if (!(window is MainWindow))
                {
                    double leftMe = (Width - window.Width) / 2;
                    window.Left = Left + leftMe;

                    double topMe = (Height - window.Height) / 2;
                    window.Top = Top + topMe;

                    //两次修改解决小1像素的问题
                    window.MaxWidth += 1;
                    window.Width += 1;
                    window.Width -= 1;
                    window.MaxWidth -= 1;
                }
            }

            // Same one-unit nudge as the display-change handler: MaxWidth is raised first so that
            // Width + 1 is not clamped.
            MaxWidth += 1;
            Width += 1;
            Width -= 1;
            MaxWidth -= 1;

            // Converts the work-area pixels to device-independent units and centres the window
            // inside it. For example, with a 1920-pixel work area starting at 0, dDpi 1.25 and
            // Width 1000, Left = (1536 - 1000) / 2 = 268.
            Left = (x / dDpi - Width) / 2 + monitorInfo.rcWork.left / dDpi;
            Top = (y / dDpi - Height) / 2 + monitorInfo.rcWork.top / dDpi;

            LogHelper.Write("Set Windows position: {0}*{1}", Left, Top);
            #endregion
        }

        /// <summary>
        /// Reads the current display mode and sets dDpi before calling UpdateWinPos, because
        /// UpdateWinPos divides by dDpi. For example, 125% gives 1.25. The display mode's pixel
        /// size is passed in but is replaced by the work area once the monitor query succeeds.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var devMode = new DEVMODE();
                EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref devMode);

                dDpi = CurrentDPI / 100.0f;
                LogHelper.Write("Current DPI: {0}", dDpi);

                UpdateWinPos(devMode.dmPelsWidth, devMode.dmPelsHeight);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
    }
}
