/*
 * Hosts a local WCF service (MemProExpandService over BasicHttpBinding) inside a WPF window whose
 * buttons start, stop or restart it and show a log window. The constructor hooks the
 * single-instance signal, sends Console output to the log window's text box and starts temp-folder
 * cleanup in the background. Window_Loaded starts the service and queues checkDBStats, which polls
 * a local MySQL server, sets the database data folder, hides this window and shows the
 * MySqlSettings window. The service address is rebuilt by SetBingdingPoint on every start or
 * restart, and _ServiceHost is null whenever no host is open. Closing the window only hides it.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using ZENRARENCommonFunction.Log;
using ZenrarenControlComponentLib.Controls.Buttons;
using ZenrarenControlComponentLib.Template;
using ZenrarenControlComponentLib.Windows.Public;
using ZenrarenDatabaseEntityFunction.Common;
using ZenrarenDatabaseEntityFunction.VersionManager;
using ZenrarenMemProLocalServer;
using ZenrarenMemProLocalServerLib.ApplicationHelper;
using ZenrarenMemProLocalServerLib.ServiceContract;
using DraneTix.Common;
using DraneTix.Modules.StaticVariables;

namespace DraneTix.Views
{
    public partial class MainWindow : WindowBase
    {
        /// <summary>
        /// Default data folder under the application directory; checkDBStats replaces it when a
        /// database path or init status is stored.
        /// </summary>
        private static string _DBFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ChronicDB_3.0.1", "Data");
        private MySqlSettings _MySqlSettings;

        public MainWindow()
        {
            // Placeholder address; SetBingdingPoint overwrites it before any endpoint is added, so
            // this port is never the one opened.
            baseAddress = new Uri("http://localhost:5252/MemProLocalServices/Services/MemProExpandService");
            LogWindow = new WindowLog();

            InitializeComponent();
            LogHelper.WriteInfoLog(typeof(MainWindow).FullName,"尝试开启托盘服务");
            try
            {
                // Timeout -1 waits forever, and executeOnlyOnce false re-arms the wait, so every
                // signal of the handle calls OnSecondInstanceStarted on a thread-pool thread.
                ThreadPool.RegisterWaitForSingleObject(SingleInstance.LocalServiceProgramStarted,
                    OnSecondInstanceStarted,
                    null, -1, false);
                // _LogTxb must be assigned before ConsoleRedir, because the redirect writer is
                // built from this field.
                _LogTxb = LogWindow.txbLog;
                ConsoleRedir();
                var _Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                Title = "本机微服务程序---" + _Version;

                LogHelper.WriteInfoLog(typeof(MainWindow).FullName,"清空缓存文件");
                // Delegate BeginInvoke runs ClearTmpFolder on a thread-pool thread so the file
                // scan does not hold up window creation.
                System.Windows.Forms.MethodInvoker _ClearTmpFolder = ClearTmpFolder;
                _ClearTmpFolder.BeginInvoke(null, null);
            }
            catch (Exception)
            {
            }
        }

        private BasicHttpBinding _BasicHttpBinding;
        private Uri baseAddress;
        private RichTextBox _LogTxb;
        private WindowLog LogWindow;
        private bool IsDataBaseRunning;
        private ServiceHost _ServiceHost;

        public void ConsoleRedir()
        {
            // After this call, each Console.WriteLine in this class writes through StringRedir,
            // which is given the log text box.
            Console.SetOut(new StringRedir(ref _LogTxb));
        }

        /// <summary>
        ///     最小化执行操作
        /// </summary>
        private void OnSecondInstanceStarted(object arg1, bool arg2)
        {
            // The wait callback runs off the UI thread, so the window work is queued to the
            // dispatcher at Background priority.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(BringWindowForward));
        }

        private void BringWindowForward()
        {
            Window _ActiveWindow;
            // Once the settings window has been created it is the window brought forward,
            // otherwise this window is.
            if (_MySqlSettings == null)
            {
                _ActiveWindow = this;
            }
            else
            {
                _ActiveWindow = _MySqlSettings;
            }

            if (_ActiveWindow == null)
            {
                return;
            }

            // Only this window's own minimized state is restored, even when the settings window is
            // the one chosen.
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }

            // A collapsed window stays hidden; only a visible or hidden one is raised.
            if (_ActiveWindow.Visibility == Visibility.Collapsed)
            {
                return;
            }

            // Setting Topmost true and then false lifts the window above others without keeping it
            // pinned on top.
            _ActiveWindow.Topmost = true;
            _ActiveWindow.Visibility = Visibility.Visible;
            _ActiveWindow.Activate();
            _ActiveWindow.Topmost = false;
        }

        /// <summary>
        ///     服务启动关闭按钮
        /// </summary>
        public void OpearteServer(EOperateServer eOperate)
        {
            // Every failure in any branch ends in the catch below, which drops the host and
            // reports through the UI.
            LogHelper.WriteInfoLog(typeof(MainWindow).FullName,"操作服务器:"+eOperate);
            Exception _RunException = null;
            try
            {
                switch (eOperate)
                {
                    case EOperateServer.StartServer:
                        //启动服务
                        if (_ServiceHost == null)
                        {
                            LogHelper.WriteInfoLog(typeof(MainWindow).FullName,"_ServiceHost == null,尝试重新开启微服务");
                            // A host is built only when none exists; if one is already open,
                            // StartServer just refreshes the labels and buttons.
                            _ServiceHost = new ServiceHost(typeof(MemProExpandService));
                            LogHelper.WriteInfoLog(typeof(MainWindow).FullName,"成功创建微服务实例"+_ServiceHost?.ToString());
                            CreateBasicHttpBinding();
                            _ServiceHost.AddServiceEndpoint(typeof(IMemProExpandService), _BasicHttpBinding,
                                baseAddress);

                            if (_ServiceHost.State != CommunicationState.Opened)
                            {
                                _ServiceHost.Open();
                            }
                        }

                        lbServerStatus.Foreground = Brushes.Green;
                        lbServerStatus.Content = "弹性医保服务(20R30.28)";

                        btnStart.IsEnabled = false;
                        btnStop.IsEnabled = true;

                        LogHelper.WriteInfoLog(typeof(MainWindow).FullName,"申请检测进程");
                        // Each StartServer call, including one that finds a host already open,
                        // starts a new thread that passes this executable's path to
                        // ApplicationHelper.CheckMonitorServerHost.
                        var _Path = Assembly.GetExecutingAssembly().Location;
                        var _ThreadPara = new ThreadPara { ExePath = _Path };
                        var _ThreadStart = new Thread(_ThreadPara.ThreadFunction);
                        _ThreadStart.Start();
                        break;
                    case EOperateServer.StopServer:
                        if (_ServiceHost == null)
                        {
                            return;
                        }

                        // Close is followed by setting the field to null, so the next StartServer
                        // builds a fresh host instead of reusing a closed one.
                        _ServiceHost.Close();
                        lbServerStatus.Foreground =
                            Brushes.Red;
                        lbServerStatus.Content = "弹性医保服务已经停止(20R30.28)";
                        Console.WriteLine(DateTime.Now+"关闭微服务服务！");

                        //释放Host对象
                        _ServiceHost = null;

                        btnStart.IsEnabled = true;
                        btnStop.IsEnabled = false;
                        Console.WriteLine(DateTime.Now+"启动微服务服务！");
                        break;
                    case EOperateServer.RestartServer:
                        //重新启动服务
                        if (_ServiceHost != null)
                        {
                            // Restart always discards any current host and builds a new one,
                            // unlike StartServer.
                            _ServiceHost.Close();
                            _ServiceHost = null;
                            GC.Collect();
                        }

                        // The binding and address are rebuilt before the new host, so a changed
                        // configured port takes effect on restart.
                        CreateBasicHttpBinding();
                        _ServiceHost = new ServiceHost(typeof(MemProExpandService));
                        _ServiceHost.AddServiceEndpoint(typeof(IMemProExpandService), _BasicHttpBinding, baseAddress);

                        if (_ServiceHost.State != CommunicationState.Opened)
                        {
                            _ServiceHost.Open();
                        }

                        Console.WriteLine(DateTime.Now+"重新启动微服务服务！");
                        lbServerStatus.Foreground = Brushes.Green;
                        lbServerStatus.Content = "弹性医保服务(20R30.28)";

                        btnStart.IsEnabled = false;
                        btnStop.IsEnabled = true;
                        Console.WriteLine(DateTime.Now+"重新启动微服务服务成功！");
                        break;
                }
            }
            catch (Exception exception)
            {
                // The exception is kept in a local so the queued UI callback and the log line
                // below can read its message.
                _RunException = exception;
                // The failed host is dropped, so the next start or restart creates a new one.
                _ServiceHost?.Abort();
                _ServiceHost = null;
                try
                {
                    // BeginInvoke queues the dialogs to the dispatcher instead of showing them
                    // inside this catch block.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        PublicVariables.ServerRuningError = true;

                        lbServerStatus.Foreground = Brushes.Red;
                        lbServerStatus.Content = "弹性医保服务已经停止(20R30.28)";

                        (new MessageAlert(MessageAlert.MessageDetail.Warnning, "医保服务已经停止","您可以点击检测端口按钮对服务端口进行检测，然后点击开启服务按钮重新开启医保服务。")
                        {Owner=this}).ShowDialog();
                        
                        Console.WriteLine(DateTime.Now +
                                          "由于监听程序的启动服务导致无法成功绑定地址，原因:" + _RunException.Message);

                        btnStart.IsEnabled = true;
                        btnStop.IsEnabled = false;

                        // The window is shown and made topmost so the modal ServerPortView appears
                        // in front after the alert is closed.
                        Visibility = Visibility.Visible;
                        Topmost = true;
                        new ServerPortView { Owner = this }.ShowDialog();
                    }));
                }
                catch
                {
                }

                LogHelper.WriteInfoLog(typeof(MainWindow).FullName,"Exception:"+_RunException?.ToString());
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LogHelper.WriteInfoLog(typeof(MainWindow).FullName, "Window_Loaded");
            // The settings window is created here so BringWindowForward can pick it once loading
            // is done.
            if (_MySqlSettings == null)
            {
                _MySqlSettings = new MySqlSettings();
            }

            // The window's native handle is published to the service library's shared variables.
            if (new WindowInteropHelper(this) != null)
                ZenrarenMemProLocalServerLib.StaticVariables.PublicVariables.ContextHandle =
                    new WindowInteropHelper(this).Handle;
            
            LogHelper.WriteInfoLog(typeof(MainWindow).FullName, "shownotify");

            PublicVariables.CurrentLogWindow = LogWindow;
            // The service is started during Loaded, once the window's controls exist, because
            // OpearteServer updates labels and buttons.
            OpearteServer(EOperateServer.StartServer);
            // Queued to the dispatcher so the database check runs after Loaded returns.
            Dispatcher.BeginInvoke(new Action(checkDBStats), null);
            Opacity = 1;

            LogHelper.WriteInfoLog(typeof(MainWindow).FullName, "启动完成");
        }

        /// <summary>
        /// 执行打开
        /// </summary>
        private void TraySettings_Click(object sender, RoutedEventArgs e)
        {
            if (_MySqlSettings == null)
            {
                _MySqlSettings = new MySqlSettings();
            }

            // The settings window is owned by this window, so it stays in front of it.
            _MySqlSettings.Owner = this;
            _MySqlSettings.Show();
        }
        
        /// <summary>
        /// 检测数据库状态
        /// </summary>
        public void checkDBStats()
        {
            //是否是已发布状态
            var _Status = EfConstantHelper.GetInitDBStatus();

            //一直检测，知道得到DB状态
            CheckDbStatus();

            // Read after the polling starts; CheckDbStatus returns at its first await, so the code
            // below runs before the database status is known.
            var _DBPath = EfConstantHelper.GetDBPath();

            // Example: a stored path D:\\Med gives D:\\Med\\ChronicDB_3.0.1\\Data; with no status
            // and an empty path the default under the application directory remains.
            if (_Status || !string.IsNullOrEmpty(_DBPath))
            {
                _DBFolderPath = Path.Combine(_DBPath, "ChronicDB_3.0.1", "Data");
            }

            // A missing data folder marks the stored init status invalid.
            if (!Directory.Exists(_DBFolderPath))
            {
                EfConstantHelper.SetInitDBStatusInvalid();
            }

            // The main window hides and the settings window takes over as the visible window.
            Visibility = Visibility.Collapsed;
            if (_MySqlSettings == null)
            {
                _MySqlSettings = new MySqlSettings();
            }

            _MySqlSettings.Owner = this;
            _MySqlSettings.Show();
        }

        private async void CheckDbStatus()
        {
            // async void wrapper, so the caller cannot wait for or catch the polling loop.
            await CheckDbStatusTask();
        }

        private async Task CheckDbStatusTask()
        {
            var _indx = 0;
            while (true)
            {
                // One attempt per second; the continuation resumes on the UI thread, which the
                // label updates below rely on.
                await Task.Delay(1000);
                // Each round asks the helper to start the local MySQL server before checking
                // whether it runs.
                MySqlDataBaseHelper.StartMySqlLocalServer();
                var _Status = MySqlDataBaseHelper.CheckMySqlRunStatus();
                var _OriStatus = lbServerStatus.Content.ToString();

                if (_OriStatus.Contains("."))
                {
                    _OriStatus = _OriStatus.Replace(".", "");
                }
                else
                {
                    _OriStatus = _OriStatus + ".";
                }

                // The loop ends only when the server reports running, which is also the only place
                // IsDataBaseRunning is set.
                if (_Status)
                {
                    lbDBRunStatus.Content = "数据库状态：正常";
                    lbDBRunStatus.Foreground = Brushes.Green;
                    IsDataBaseRunning = true;
                    return;
                }

                // After 150 failed rounds, roughly two and a half minutes, the label turns red,
                // but polling continues until the server runs.
                _indx++;
                if (_indx > 150)
                {
                    lbDBRunStatus.Content = "数据库状态：异常";
                    lbDBRunStatus.Foreground = Brushes.Red;
                }
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close keeps the service host alive; the window is only hidden and can
            // be brought back by the single-instance signal.
            Visibility = Visibility.Collapsed;
            e.Cancel = true;
        }

        /// <summary>
        ///     启动服务
        /// </summary>
        private void btn_Start_Click(object sender, RoutedEventArgs e)
        {
            OpearteServer(EOperateServer.StartServer);
        }

        /// <summary>
        ///     重启服务
        /// </summary>
        private void btn_ReStart_Click(object sender, RoutedEventArgs e)
        {
            OpearteServer(EOperateServer.RestartServer);
        }

        /// <summary>
        ///     关闭服务
        /// </summary>

        private void btn_Stop_Click(object sender, RoutedEventArgs e)
        {
            OpearteServer(EOperateServer.StopServer);
        }

        private void btn_Log_Click(object sender, RoutedEventArgs e)
        {
            LogWindow.Show();
        }

        #region 检测WCF监听状态

        /// <summary>
        ///     开始检测
        /// </summary>
        private void CreateBasicHttpBinding()
        {
            LogHelper.WriteInfoLog(typeof(MainWindow).FullName, "检测微服务监听状态");
            if (_BasicHttpBinding == null)
            {
                // The binding is built once from the binding configuration named basicHttpBinding
                // and reused by every later host.
                _BasicHttpBinding = new BasicHttpBinding("basicHttpBinding");
            }

            // The address is recomputed on every call, so it always follows the currently stored
            // port.
            SetBingdingPoint();
        }

        /// <summary>
        ///     设置绑定值
        /// </summary>
        private void SetBingdingPoint()
        {
            var _RedirPort = EfConstantHelper.GetServerPort();

            // A stored port of 5252 is treated as unset, so the version's own port is used.
            if (_RedirPort == "5252")
            {
                _RedirPort = "";
            }

            var _ServicePort = _RedirPort;
            // Worked example: stored 5252 with 社区慢病 becomes empty and then 5253; stored 6000 with
            // 家医签约 stays 6000.
            switch (ZenrarenMemProLocalServerLib.StaticVariables.PublicVariables.VersionManage.CurrentSoftVersion)
            {
                case SoftVersionType.社区慢病:
                    if (string.IsNullOrEmpty(_RedirPort))
                    {
                        _ServicePort = "5253";
                    }

                    break;
                case SoftVersionType.家医签约:
                    if (string.IsNullOrEmpty(_RedirPort))
                    {
                        _ServicePort = "5254";
                    }

                    break;
                case SoftVersionType.健康小屋:
                    if (string.IsNullOrEmpty(_RedirPort))
                    {
                        _ServicePort = "5255";
                    }

                    break;
                case SoftVersionType.家医签约门诊版:
                    if (string.IsNullOrEmpty(_RedirPort))
                    {
                        _ServicePort = "5259";
                    }

                    break;
                case SoftVersionType.健康小屋体检系统:
                    if (string.IsNullOrEmpty(_RedirPort))
                    {
                        _ServicePort = "5261";
                    }

                    break;
                // Any version not listed above gets 5254 even when a port is stored, so a stored
                // port applies only to the listed versions.
                default:
                    _ServicePort = "5254";
                    break;
            }

            // With an empty stored port and a listed version that is not matched, _ServicePort
            // stays empty and this URI has no port.
            baseAddress = new Uri($"http://localhost:{_ServicePort}/MemProLocalServices/Services/MemProExpandService");

            LogHelper.WriteInfoLog(typeof(MainWindow).FullName,"绑定WebUrl:"+baseAddress);
        }

        #endregion

        #region 清除无用的数据

        private static void ClearTmpFolder()
        {
            try
            {
                /////缓存文件在这里
                List<string> emptyDirectoryList = new List<string>();     //记录DICOM缓存目录下的空文件夹

                // If this folder does not exist, GetDirectories throws and the outer catch logs
                // it, so nothing is deleted.
                string tempFolder = Path.Combine(Path.GetTempPath(), "MemProLocalService");

                List<string> RemoveFileList = new List<string>();   //记录需要删除的文件名称
                DirectoryInfo tmpDir = new DirectoryInfo(tempFolder);
                // Only one level of subfolders is scanned; files in deeper folders are not
                // collected.
                var tmpEMRFolderArray = tmpDir.GetDirectories();

                //这里无差别的删除如下文件夹下2天内的文件
                if (tmpEMRFolderArray != null && tmpEMRFolderArray.Length > 0)
                {
                    //存储一次开机临时文件
                    foreach (DirectoryInfo _DirectoryInfo in tmpEMRFolderArray)
                    {
                        var OverEmrFolderArray = Directory.GetFiles(_DirectoryInfo.FullName);
                        if (OverEmrFolderArray != null && OverEmrFolderArray.Length > 0)
                        {
                            //存储一次开机的历史缓存文件
                            RemoveFileList
                                .AddRange(OverEmrFolderArray.ToList());
                        }

                        // Every subfolder is queued for deletion, but Directory.Delete without
                        // recursion fails on a non-empty folder and that error is swallowed, so
                        // only folders already empty are removed.
                        emptyDirectoryList.Add(_DirectoryInfo.FullName);
                    }
                }
                // Files directly in the temp folder are added after those from subfolders.
                var _EMRTmpFileArray = Directory.GetFiles(tempFolder);
                if (_EMRTmpFileArray != null && _EMRTmpFileArray.Length > 0)
                {
                    RemoveFileList.AddRange(_EMRTmpFileArray.ToList());
                }

                //清楚无用的图片文件夹
                if (emptyDirectoryList != null)
                {
                    // Folders are tried before their files are deleted, so a folder emptied in
                    // this run is removed only on a later run.
                    foreach (var _OvertDirectory in emptyDirectoryList)
                    {
                        try
                        {
                            //这个必须做[删除空文件夹]
                            Directory.Delete(_OvertDirectory);
                        }
                        catch
                        {
                        }
                    }
                }

                if (RemoveFileList != null && RemoveFileList.Count > 0)
                {
                    foreach (var _RemoveFileName in RemoveFileList)
                    {
                        try
                        {
                            // A file is deleted only when it was last written more than two days
                            // ago; for example, one last written three days ago gives a time one
                            // day in the past, which is before now.
                            FileInfo _Info = new FileInfo(_RemoveFileName);
                            if (_Info == null)
                            {
                                continue;
                            }

                            //超过2天的DICOM图像
                            if (_Info.LastWriteTime.AddDays(2) < DateTime.Now)
                            {
                                try
                                {
                                    //清楚文件
                                    File.Delete(_RemoveFileName);
                                }
                                catch
                                {
                                    continue;
                                }
                            }

                            // Short pause between files, taken for every file whether it was
                            // deleted or kept.
                            Thread.Sleep(10);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception _Exception)
            {
                LogHelper.WriteInfoLog(typeof(MainWindow).FullName, "ClearTmpFolder Exception" + _Exception);
            }
        }

        #endregion

        #region 内部类

        /// <summary>
        /// Carries the executable path into the monitor thread started by StartServer.
        /// </summary>
        private sealed class ThreadPara
        {
            public string ExePath;

            public void ThreadFunction()
            {
                // Runs on its own thread with the path of the executing assembly.
                ApplicationHelper.CheckMonitorServerHost(ExePath);
            }
        }

        #endregion
    }
}
