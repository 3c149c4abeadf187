/*
 * Starts the WPF application only when it is launched with the path of an existing file; otherwise
 * the command line decides whether to signal an already running instance and quit. OnStartup
 * passes the joined arguments to IsCanStartApp, which may take a named mutex and stores the path
 * in the static content path. It then sets the working directory, merges the style and language
 * dictionaries, shows the main window, and hands the content path and the window handle to the COM
 * engine before the view model loads its data. This order matters because the engine needs both
 * the stored path and the handle of a visible window. The language tag, content path and lazily
 * created engine are static state exposed through properties; OnExit logs the end, shuts the
 * logger down and ends the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using RENVEBEX.Base;
using RENVEBEX.ViewModel;

namespace RENVEBEX
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application, IDisposable
    {

        /// <summary>
        /// 获取当前的语言
        /// </summary>
        public static string CurrentLanguage
        {
            // Stays "en-US" unless LoadLanguage reads a tag from the language DLL.
            get
            {
                return currentLanguage;
            }
        }

        /// <summary>
        /// 光盘Content的路径
        /// </summary>
        public static string ContentPath
        {
            get
            {
                // Empty until IsCanStartApp accepts an argument that names an existing file.
                return contentPath;
            }
        }
        /// <summary>
        /// 程序是否已初始化完毕
        /// </summary>
        public static bool IsInitialized
        {
            // Set to false at the start of OnStartup and to true only after the window, engine and
            // file data are all set up; an exception during startup leaves it false.
            get;
            private set;
        }

        /// <summary>
        /// 创建光盘类的COM组件
        /// </summary>
        public static TRMCCommonEngineLib.TRMCCommonEngine ComEngine
        {
            get
            {
                // The engine is created on first access. If the created object does not implement
                // the interface, the as-cast leaves the field null and the next access tries
                // again.
                if (comEngine == null)
                {
                    // If the ProgID is not registered, this returns null and CreateInstance
                    // throws; InitCom catches and logs that exception.
                    Type objType = Type.GetTypeFromProgID("TRMCCommonEngine.1");
                    object commonEngine = Activator.CreateInstance(objType);
                    comEngine = commonEngine as TRMCCommonEngineLib.TRMCCommonEngine;
                }
                return comEngine;
            }
        }



        /// <summary>
        /// 取得已经存在的Process.
        /// </summary>
        /// <returns>Process实例</returns>
        public static Process GetExistCurrentProcess()
        {
            // Finds a process with the same name that already has a main window. OnStartup calls
            // this before its own window is shown, so the handle test is what separates an earlier
            // instance from this one.
            try
            {

                Process current = Process.GetCurrentProcess(); //获得当前运行执行的Process
                Process[] existProcesses = Process.GetProcessesByName(current.ProcessName);  //根据已知的当前这个进程的名称来取得进程实例，这个实例是个数组

                if (existProcesses == null || existProcesses.Length == 0)  //没有相关的进程
                {
                    return null;
                }

                foreach (Process process in existProcesses)  //对获得的进程数组作循环
                {
                    try
                    {
                        // Compares upper-cased names, so the match ignores case.
                        if (!process.ProcessName.ToUpper().Contains(current.ProcessName.ToUpper()))
                        {
                            continue;
                        }

                        IntPtr ptr = process.MainWindowHandle;
                        // A matching process without a main window, for example one that is still
                        // starting, is skipped, and the first process that has a window is
                        // returned.
                        if (ptr != IntPtr.Zero)   //如果进程窗口句柄不为空
                        {
                            return process;
                        }
                    }
                    catch (AccessViolationException access)
                    {
                        LogHelper.WriteException(access);
                    }
                }
            }
            catch (NullReferenceException ex)
            {
                LogHelper.WriteException(ex);
            }

            // Reached when no process qualifies or when a NullReferenceException was caught above.
            return null;
        }

        /// <summary>
        /// Closes the mutex handle, which exists only if CheckMultiInstance ran during startup.
        /// </summary>
        public void Dispose()
        {
            if (mutex != null)
            {
                mutex.Close();
            }
        }

        private bool CheckMultiInstance()
        {
            bool acquired = false;
            // The out value is true only when this call created the named mutex, so false means
            // another process made it first. The mutex is kept in a field so the name stays held
            // for as long as this instance runs.
            mutex = new System.Threading.Mutex(true, "RENVEBEX_Mutex_", out acquired);
            if (!acquired)
            {
                LogHelper.Write("Program is already running.");
            }
            return acquired;
        }

        /// <summary>
        /// Decides whether startup continues. The debug switch in upper or lower case signals a
        /// running instance and rejects startup. An existing file path starts the app if no other
        /// instance holds the mutex. Anything else is rejected.
        /// </summary>
        private bool IsCanStartApp(string startArgs)
        {
            LogHelper.Write(string.Format("Start Args:{0}", string.IsNullOrWhiteSpace(startArgs) ? "null" : startArgs));
            if (string.IsNullOrWhiteSpace(startArgs))
            {
                return false;
            }
            // Only the exact all-upper or all-lower spelling matches. Because the arguments are
            // joined, the switch must also be the only argument.
            if (startArgs == VerifyStartParameter.ToUpper() || startArgs == VerifyStartParameter.ToLower())
            {
                Process process = GetExistCurrentProcess();
                LogHelper.Write(string.Format("exe exist:{0}", (process != null).ToString()));
                if (process != null)
                {
                    // PostMessage does not wait, so this instance can shut down right after
                    // signalling the other window.
                    SafeNativeMethods.PostMessage(process.MainWindowHandle, (int)AppWindowMssageType.None, IntPtr.Zero, IntPtr.Zero);
                }
                return false;
            }
            if (File.Exists(startArgs))
            {
                // The single-instance mutex is checked only on this path, once a real file has
                // been given.
                if (!this.CheckMultiInstance())
                {
                    LogHelper.Write("exe exist:True");
                    Process process = GetExistCurrentProcess();
                    if (process != null)
                    {
                        SafeNativeMethods.PostMessage(process.MainWindowHandle, (int)AppWindowMssageType.None, IntPtr.Zero, IntPtr.Zero);
                    }

                    return false;
                }

                // Must be stored before InitCom, which passes ContentPath to the engine.
                contentPath = startArgs;

                return true;
            }

            return false;
        }





        /// <summary>
        /// 程序启动
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                IsInitialized = false;
                SafeNativeMethods.TRMCLog("TRMC UI Start");
                LogHelper.Write("-----------------------------------------------Program Start--------------------------------------------");
                if (e.Args != null && e.Args.Length > 0)
                {
                    // Arguments are rejoined with spaces so that an unquoted path split by the
                    // shell is rebuilt; for example, the pieces "C:\My" and "Disc.img" become
                    // "C:\My Disc.img".
                    string startArgs = string.Join(" ", e.Args).Trim();
                    if (!this.IsCanStartApp(startArgs))
                    {
                        // Returning right after Shutdown keeps the window and engine from being
                        // created.
                        Current.Shutdown();
                        return;
                    }
                }
                else
                {
                    // Without arguments the program never starts its own UI; it only signals an
                    // existing window, if any, and exits.
                    Process process = GetExistCurrentProcess();
                    if (process != null)
                    {
                        LogHelper.Write("exe exist:True,Line 210");
                        SafeNativeMethods.PostMessage(process.MainWindowHandle, (int)AppWindowMssageType.None, IntPtr.Zero, IntPtr.Zero);
                        LogHelper.Write(string.Format("exe exist MainWindowHandle:{0},Line 212", process.MainWindowHandle));
                    }
                    LogHelper.Write("Start Args:NULL");
                    Current.Shutdown();
                    return;
                }

                // Makes relative file paths resolve against the program folder rather than the
                // folder the program was launched from.
                Directory.SetCurrentDirectory(Directory.GetParent(Process.GetCurrentProcess().MainModule.FileName).FullName);

                // Runs before MainWindow is constructed so that its resource lookups find the
                // merged style and language dictionaries.
                LoadLanguage();

                MainWindow mWindow = new MainWindow();
                mWindow.DataContext = RENVEBEX.ViewModel.MainWindowViewModel.Instance;
                mWindow.Show();

                // Comes after Show because InitCom passes this process's main window handle, which
                // is zero until a window is visible.
                InitCom();

                // InitCom swallows its own errors, so the file data is loaded even when the engine
                // failed to start.
                RENVEBEX.ViewModel.MainWindowViewModel.Instance.LoadFileData();

                IsInitialized = true;
                base.OnStartup(e);
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteException(ex, "Start Exception!");
                // Any startup failure is logged and the process ends at once with exit code 0.
                Environment.Exit(0);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            SafeNativeMethods.TRMCLog("TRMC UI End");
            LogHelper.Write("-----------------------------------------------Program End--------------------------------------------");
            LogHelper.UnInit();
            base.OnExit(e);
            // Forces the process to end with code 0 after the base handler runs, whatever exit
            // code was requested.
            Environment.Exit(0);
        }

        #region Private Mthod

        /// <summary>
        /// 初始化CQ的COM组件
        /// </summary>
        private void InitCom()
        {
            try
            {
                LogHelper.Write(string.Format("MainWindow Handle:{0}", Process.GetCurrentProcess().MainWindowHandle));
                //初始化CQ的COM组件
                ComEngine.InitTRMCEngine(ContentPath, Process.GetCurrentProcess().MainWindowHandle);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// 加载语言资源
        /// </summary>
        private void LoadLanguage()
        {
            // If the language DLL or its string cannot be loaded, nothing is merged, so the app
            // runs without both the style and the language dictionary.
            ResourceDictionary languageResource = null;

            // The DLL is found by name through the normal library search.
            IntPtr GardavanMuiModule = SafeNativeMethods.LoadLibrary("GardavanMUILang.dll");
            if (IntPtr.Zero != GardavanMuiModule)
            {
                StringBuilder strLangTag = new StringBuilder(10);
                // LoadString returns the number of characters copied, or 0 when the string is
                // missing; the 10-character buffer holds at most 9 characters plus the terminator.
                if (0 != SafeNativeMethods.LoadString(GardavanMuiModule, 101, strLangTag, 10))
                {
                    currentLanguage = strLangTag.ToString();
                    // Builds <program folder>\Lang\<tag>.xaml; for the tag "de-DE" that is
                    // ...\Lang\de-DE.xaml.
                    string languageFilePath = Directory.GetParent(Process.GetCurrentProcess().MainModule.FileName).FullName + Path.DirectorySeparatorChar + LangDirectory + Path.DirectorySeparatorChar + currentLanguage + ".xaml";
                    if (File.Exists(languageFilePath))
                    {
                        using (FileStream languageStream = new FileStream(languageFilePath, FileMode.Open, FileAccess.Read))
                        {
                            // The as-cast gives null if the file's root is not a
                            // ResourceDictionary, which leads to the fallback below.
                            languageResource = XamlReader.Load(languageStream) as ResourceDictionary;
                        }
                        LogHelper.Write(string.Format("Current Language:{0}", currentLanguage));
                    }
                    if (languageResource == null)  //如果没有设定语言文件，则使用英文作为默认的语言
                    {
                        // The fallback is loaded from the compiled application resources, not from
                        // the Lang folder on disk.
                        languageResource = Application.LoadComponent(new Uri(DefaultLangPath, UriKind.Relative)) as ResourceDictionary;
                    }

                    //Set Style Resource                    
                    if (Application.Current.Resources.MergedDictionaries.Count > 0)
                    {
                        // Clearing first keeps a repeated call from stacking duplicate
                        // dictionaries.
                        Application.Current.Resources.MergedDictionaries.Clear();
                    }

                    Application.Current.Resources.MergedDictionaries.Add(Application.LoadComponent(new Uri(@"Resource\ResouceDictionary.xaml", UriKind.Relative)) as ResourceDictionary);
                    // Added after the style dictionary, so a key defined in both is resolved from
                    // the language dictionary.
                    Application.Current.Resources.MergedDictionaries.Add(languageResource);
                }
                else
                {
                    LogHelper.Write("LoadString failed");
                }
                // The module is freed only after the tag has been copied into the managed string.
                SafeNativeMethods.FreeLibrary(GardavanMuiModule);
            }
            else
            {
                LogHelper.Write("LoadLibrary GardavanMUILang.dll failed");
            }
        }

        #endregion

        #region Private Variables

        private const string VerifyStartParameter = "/d";
        private const string LangDirectory = "Lang";
        private const string DefaultLangPath = "Lang\\DefaultLanuage.xaml";

        /// <summary>
        /// Created only by CheckMultiInstance and released by Dispose.
        /// </summary>
        private System.Threading.Mutex mutex;

        private static string contentPath = string.Empty;
        private static string currentLanguage = "en-US";
        //与Engine交互，创建、查看、检索镜像
        private static TRMCCommonEngineLib.TRMCCommonEngine comEngine = null;

        #endregion
    }
}
