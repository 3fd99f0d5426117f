/*
 * Starts the server's devices and background services once at service start, with a second path
 * that first polls until the local MySQL server and database report ready. InitDataTask checks and
 * sets the shared HasInitDataForDB flag, then runs InitData. InitData sets up the bell, access
 * gate and vending devices, loads or builds the employee work-state dictionary and starts two
 * background tasks. After a pause, InitDataTask runs a series of further module initializers, each
 * in its own try that discards failures. WaitDBInit reads the same flag and calls InitData only if
 * InitDataTask has not claimed it.
 */
using System.Threading.Tasks;
using System;
using System.Windows.Input;
using ZenrarenMemProLocalServerLib.AccessGateDeviceManagerment;
using ZenrarenMemProLocalServerLib.BellDeviceManagement;
using ZenrarenMemProLocalServerLib.Modules.AudioManager;
using ZenrarenMemProLocalServerLib.Modules.EmpMcbManagement;
using ZenrarenMemProLocalServerLib.Modules.ItemRulesManagement;
using ZenrarenMemProLocalServerLib.ServerWorkManagment;
using ZenrarenDatabaseEntityFunction.BLL.BaseDataManagement;
using ZenrarenDatabaseEntityFunction.BLL.BillsManagement;
using ZenrarenDatabaseEntityFunction.BLL.WebUploadRecordManagement;
using ZenrarenDatabaseEntityFunction.Common;
using ZenrarenMemProLocalServerLib.ShopManagement;
using ZenrarenMemProLocalServerLib.StaticVariables;
using ZenrarenMemProLocalServerLib.VendingMachineDevice;

namespace DraneTix.Common
{
    /// <summary>
    /// Holds only static state, so both guard flags and the startup run are shared by the whole
    /// process.
    /// </summary>
    public class DataInitManager
    {

        #region 初始化所有设备数据
        /// <summary>
        /// Set before the work runs, so a second call returns at once; reset when InitData throws,
        /// so a later call runs it again.
        /// </summary>
        public static bool HasInitDataForDB = false;

        /// <summary>
        /// Exceptions from bell setup are logged, but gate, vending and work-state loading sit
        /// outside that try and can throw to the caller.
        /// </summary>
        private static void InitData()
        {
            try
            {
                // Passed by ref so the check can fill it; starting empty is what lets the else
                // branch read an empty value as "not enabled".
                string errMsg = string.Empty;
                //检查报铃设备配置
                if (BellDeviceManager.HasEnableBellDevice(ref errMsg))
                {
                    //初始化报铃设备
                    BellDeviceManager.InitBellDevice();
                    ZENRARENCommonFunction.Log.LogHelper.WriteInfoLog(typeof(DataInitManager),
                        "检查报铃设备配置[检测到启用][初始化成功]");
                }
                else
                {
                    // A false result with an empty message means the bell device is simply not
                    // enabled; a non-empty message is the error of the check.
                    if (string.IsNullOrEmpty(errMsg))
                    {
                        ZENRARENCommonFunction.Log.LogHelper.WriteInfoLog(typeof(DataInitManager),
                            "检查报铃设备配置[没有检测到启用]");
                    }
                    else
                    {
                        ZENRARENCommonFunction.Log.LogHelper.WriteInfoLog(typeof(DataInitManager),
                            "检查报铃设备配置[失败]" + errMsg);
                    }
                }
                // Printed only when bell setup did not throw.
                Console.WriteLine(@"初始化设备配置[结束]");
            }
            catch (Exception ex)
            {
                ZENRARENCommonFunction.Log.LogHelper.WriteInfoLog(typeof(DataInitManager),
                    "初始化报铃设备[异常]" + ex.Message);
            }
            // These run even when bell setup failed, because they sit after the catch; an
            // exception here leaves InitData, and in InitDataTask that resets HasInitDataForDB.
            AccessGateDeviceManager.InitAccessGateDevice();
            VendingAPI.InitDeductionMachine();

            // Called on every run, even when the dictionary below is already filled and the result
            // goes unused.
            bool hasInitDb = ServerWorkManager.HasExitsWorkRolsDB();
            // A dictionary that already holds entries is kept as is, so a repeated InitData does
            // not replace live work state, and the shop info fetch is skipped along with it.
            if (PublicVariables.CurrentServerWorkUserDic == null || PublicVariables.CurrentServerWorkUserDic.Count == 0)
            {
                if (hasInitDb)
                {
                    // The work-rule tables exist, so saved state is restored; otherwise the next
                    // branch builds a fresh dictionary.
                    PublicVariables.CurrentServerWorkUserDic = ServerWorkManager.GetServerRuleWorkDicDB();
                    ZENRARENCommonFunction.Log.LogHelper.WriteInfoLog(typeof(DataInitManager),
                        "从数据库中加载 员工工作状态表[完成]");
                }
                else
                {
                    PublicVariables.CurrentServerWorkUserDic = ServerWorkManager.StartServerRuleWorkUserDic();
                }

                ShopManager.GetShopInfoForWebApi();
            }

            ZENRARENCommonFunction.Log.LogHelper.WriteInfoLog(typeof(DataInitManager),
                                "取打卡信息watcher线程[启动]");
            // InitData returns without waiting for this task, and exceptions thrown inside it are
            // not observed here.
            Task.Factory.StartNew(() =>
            {
                ServerWorkManager.InitServerWord();
            });
            // This try only covers starting the task; a failure inside DeleteWebSjscjlByTime
            // happens on the task, not here.
            try
            {
                ZENRARENCommonFunction.Log.LogHelper.WriteInfoLog(typeof(DataInitManager),
                                    "上播码记录定时删表线程[启动]");
                Task.Factory.StartNew(() =>
                {
                    WebUploadRecordManager.Instance.DeleteWebSjscjlByTime();
                });
            }
            catch { }
        }


        #endregion

        #region 初始化数据库存在的

        /// <summary>
        /// Fire-and-forget wrapper: the caller gets no Task to wait on.
        /// </summary>
        public static async void InitDataThread()
        {
            await InitDataTask();
        }
        /// <summary>
        /// 服务初始化时调用
        /// </summary>
        /// <returns></returns>
        public static async Task InitDataTask()
        {
            if (HasInitDataForDB)
            {
                return;
            }
            HasInitDataForDB = true;
            try
            {
                // The steps below run even when InitData threw, because the catch only resets the
                // flag and logs, then falls through.
                InitData();
                //添加延迟，这样可以防止多台设备在同一时间访问同一个代码，在扣点这些地方照成多次重复扣点
                await Task.Delay(2000);
            }
            catch (Exception ex)
            {
                HasInitDataForDB = false;
                ZENRARENCommonFunction.Log.LogHelper.WriteInfoLog(typeof(DataInitManager),
                    "初始化设备数据[异常]" + ex.Message);
            }

            try
            {
                // This and each later step swallows its exception without logging, so one failing
                // module never stops the ones after it.
                ShopManager.InitWebAPIEnvirment();
            }
            catch
            {
            }
            try
            {
                ClientSiteManager.Instance.ModifyMacTransformationZhanDian();
            }
            catch
            {
            }
            try
            {
                AudioManagermnet.InitAudioDevice();
            }
            catch
            {
            }
            try
            {
                ItemRulesManager.InitTimeThread();
            }
            catch
            {
            }
            try
            {
                // The second pause comes after the clock thread starts, so the bills update and
                // web service start begin about 4 seconds after InitData.
                EmpCommMcbManager.InitEmpAddClockThread();

                //添加延迟，这样可以防止多台设备在同一时间访问同一个代码，在扣点这些地方照成多次重复扣点
                await Task.Delay(2000);
            }
            catch
            {
            }
            try
            {
                BillsManager.Instance.UpdateBillsDepositForDBUpdate();
            }
            catch
            {
            }
            try
            {
                ShopManager.InitWebServiceTask();
            }
            catch
            {
            }
        }
        #endregion

        #region MysqlInit

        /// <summary>
        /// A separate guard for the polling path; it is set before polling and nothing in this
        /// class clears it, so the poll runs at most once per process.
        /// </summary>
        private static bool _isInit = false;

        private static async void WaitDBInitThread()
        {
            await WaitDBInit();
        }

        private static async Task WaitDBInit()
        {
            if (_isInit)
            {
                return;
            }
            _isInit = true;
            // There is no timeout: every 200 ms it pumps pending dispatcher work, then checks that
            // the server is running and, only if it is, the database status; it leaves only when
            // both are true.
            while (true)
            {
                await Task.Delay(200);
                ZenrarenMemProLocalServerLib.Common.DispatcherHelper.DoEvents();
                bool isStarted = MySqlDataBaseHelper.CheckMySqlRunStatus();
                if (isStarted)
                {
                    isStarted = MySqlDataBaseHelper.CheckDBStatus();
                }
                if (isStarted)
                {
                    break;
                }
            }
            // Calls InitData directly rather than InitDataTask, so the flag is not set here and
            // the later module initializers do not run; exceptions from InitData leave WaitDBInit.
            if (!HasInitDataForDB)
            {
                ZENRARENCommonFunction.Log.LogHelper.WriteInfoLog(typeof(DataInitManager), "SetDatabaseInit[启动]");
                InitData();
            }
        }

        #endregion
    }

    /// <summary>
    /// Both delegates are optional: with no ExecuteAction, Execute does nothing, and with no
    /// CanExecuteFunc, CanExecute returns true.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        #region ICommand 成员

        public void Execute(object parameter)
        {
            if (ExecuteAction == null)
                return;
            ExecuteAction(parameter);
        }

        public bool CanExecute(object parameter)
        {
            if (CanExecuteFunc == null)
                return true;
            return CanExecuteFunc(parameter);
        }

        /// <summary>
        /// Nothing in this class raises this event, so bound controls re-query CanExecute only
        /// through their own triggers.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        #endregion

        public Action<object> ExecuteAction { get; set; }

        public Func<object, bool> CanExecuteFunc { get; set; }
    }
}
