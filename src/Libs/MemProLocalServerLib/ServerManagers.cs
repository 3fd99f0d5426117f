/*
 * Runs the background duties of the local server, all against the zenraren database through
 * MySqlHelper or the business managers. These duties are reading the bell-device switch, turning
 * unread clock records into employee work states, uploading pending records on a schedule, ending
 * expired item rules, and launching a monitor process. InitServerWord blocks its calling thread
 * forever, while InitWebServiceTask and InitTimeThread start their own loop or timer. Each loop
 * catches and logs its own errors so that one failure never stops it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ZENRARENCommonFunction.Log;
using ZenrarenBusinessFunction.BLL.CentralSyncSetting;
using ZenrarenDatabaseEntityFunction;
using ZenrarenDatabaseEntityFunction.BLL.BaseDataManagement;
using ZenrarenDatabaseEntityFunction.BLL.FrontSettingManagement;
using ZenrarenDatabaseEntityFunction.BLL.SystemManagement;
using ZenrarenDatabaseEntityFunction.BLL.WebUploadRecordManagement;
using ZenrarenDatabaseEntityFunction.Common;
using ZenrarenDatabaseEntityFunction.Models.FrontSettingManagement;
using ZenrarenMemProLocalServerLib.StaticVariables;

namespace ZenrarenMemProLocalServerLib.BellDeviceManagement
{
    /// <summary>
    /// 报铃设备（设备部分见 stubs/Lib/Devices.cs）
    /// </summary>
    public static partial class BellDeviceManager
    {
        /// <summary>
        /// 报铃设备是否启用（v_bell_device_enable 为 "1"）；数据库出错时返回 false 并给出错误信息
        /// </summary>
        public static bool HasEnableBellDevice(ref string errMsg)
        {
            try
            {
                // A missing row gives null and counts as disabled; errMsg is left untouched on
                // success.
                base_jccs setting = ClockTelegraphManager.Instance.jccsIsExistDataByKeyModel("v_bell_device_enable", "bell_setting");
                return setting != null && setting.v_value == "1";
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }
    }
}

namespace ZenrarenMemProLocalServerLib.ServerWorkManagment
{
    /// <summary>
    /// 员工工作状态
    /// </summary>
    public static class ServerWorkManager
    {
        /// <summary>
        /// 数据库中是否存有工作状态
        /// </summary>
        public static bool HasExitsWorkRolsDB()
        {
            try
            {
                // A missing table throws, which is logged and returns false, the same result as an
                // empty table.
                return Convert.ToInt32(MySqlHelper.Scalar(true, "SELECT COUNT(*) FROM sys_server_work_user")) > 0;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(ServerWorkManager), "读取工作状态失败:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 从数据库加载工作状态
        /// </summary>
        public static Dictionary<string, int> GetServerRuleWorkDicDB()
        {
            Dictionary<string, int> dic = new Dictionary<string, int>();
            foreach (DataRow row in MySqlHelper.QueryTable("SELECT v_emp_no, i_work_state FROM sys_server_work_user").Rows)
            {
                // If an employee number appears twice, the later row's state wins.
                dic[row["v_emp_no"].ToString()] = Convert.ToInt32(row["i_work_state"]);
            }
            return dic;
        }

        /// <summary>
        /// Returns a new empty dictionary on each call; ApplyClockRecords assigns it only when the
        /// shared one is still null.
        /// </summary>
        public static Dictionary<string, int> StartServerRuleWorkUserDic()
        {
            return new Dictionary<string, int>();
        }

        /// <summary>
        /// 打卡记录监视：每秒把新的打卡记录写入工作状态（不返回）
        /// </summary>
        public static void InitServerWord()
        {
            // Never returns, so the calling thread is occupied for the life of the process.
            while (true)
            {
                try
                {
                    ApplyClockRecords();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog(typeof(ServerWorkManager), "处理打卡记录失败:" + ex.Message);
                }
                // Pauses one second even after an error, so a failing database produces one log
                // line per second.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// 把未读的打卡记录写入 CurrentServerWorkUserDic 与 sys_server_work_user，并标记已读
        /// </summary>
        internal static int ApplyClockRecords()
        {
            // Ordering by id applies several records for one employee oldest first. For example,
            // records 5 (state 1) and 7 (state 0) leave state 0.
            DataTable records = MySqlHelper.QueryTable("SELECT i_id, v_emp_no, i_work_state FROM emp_clock_record WHERE i_is_read = 0 ORDER BY i_id");
            foreach (DataRow row in records.Rows)
            {
                string empNo = row["v_emp_no"].ToString();
                int state = Convert.ToInt32(row["i_work_state"]);
                if (PublicVariables.CurrentServerWorkUserDic == null)
                {
                    PublicVariables.CurrentServerWorkUserDic = StartServerRuleWorkUserDic();
                }
                // The in-memory state is set before the database writes. If those writes fail, the
                // record stays unread and is applied again on the next pass.
                PublicVariables.CurrentServerWorkUserDic[empNo] = state;
                // The insert-or-update depends on a unique key on v_emp_no; @p1 is used twice with
                // the same value.
                MySqlHelper.Execute("INSERT INTO sys_server_work_user (v_emp_no, i_work_state) VALUES (@p0, @p1) " +
                                    "ON DUPLICATE KEY UPDATE i_work_state = @p1", empNo, state);
                // A record is marked read only after its state is stored, so an interrupted pass
                // repeats records instead of losing them.
                MySqlHelper.Execute("UPDATE emp_clock_record SET i_is_read = 1 WHERE i_id = @p0", row["i_id"]);
            }
            // Counts every fetched row; an exception in the middle of the loop means no count is
            // returned at all.
            return records.Rows.Count;
        }
    }
}

namespace ZenrarenMemProLocalServerLib.ShopManagement
{
    /// <summary>
    /// 商家信息与网站数据上传
    /// </summary>
    public static class ShopManager
    {
        /// <summary>
        /// 网站接口用的商家信息
        /// </summary>
        public static sys_shop_reg_info ShopInfoModel = null;

        public static void GetShopInfoForWebApi()
        {
            // Can leave ShopInfoModel null; SyncWebRecords then retries the lookup on every pass.
            ShopInfoModel = SoftShopManagement.Instance.GetShopInfoModel();
        }

        /// <summary>
        /// 运行环境取自设置 Environment
        /// </summary>
        public static void InitWebAPIEnvirment()
        {
            // Enum.Parse throws when the setting is missing or is not a member name, and the
            // Release default then stays in place.
            EnvironmentHelper.CurrentEnvironment = (EnvironmentType)Enum.Parse(typeof(EnvironmentType), ConfigurationManager.AppSettings["Environment"]);
        }

        /// <summary>
        /// 后台每分钟按同步设置上传待上传的记录
        /// </summary>
        public static void InitWebServiceTask()
        {
            // LongRunning gives the loop its own thread; the first upload runs at once, then every
            // 60 s.
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {
                        SyncWebRecords(DateTime.Now);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteInfoLog(typeof(ShopManager), "上传记录失败:" + ex.Message);
                    }
                    Thread.Sleep(60000);
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// 实时同步时上传；定时同步时只在开始、结束时间之间上传。返回上传成功的单数
        /// </summary>
        internal static int SyncWebRecords(DateTime now)
        {
            if (ShopInfoModel == null)
            {
                GetShopInfoForWebApi();
                if (ShopInfoModel == null)
                {
                    return 0;
                }
            }
            FrontOfficeParameterSettingManager setting = FrontOfficeParameterSettingManager.Instance;
            string group = FrontOfficeParameterSettingModel.Key_Common;
            // Any mode other than timed sync uploads on every pass, with no time window.
            if (setting.GetParameterValueByKey(CentralSyncSettingManager.SyncDataMode, group) == CentralSyncSettingManager.TimingSyncDataMode)
            {
                string start = setting.GetParameterValueByKey(CentralSyncSettingManager.TimingSyncStartTime, group);
                string end = setting.GetParameterValueByKey(CentralSyncSettingManager.TimingSyncEndTime, group);
                // Only the time of day of each setting is used; an empty start means 00:00 and an
                // empty end means 23:59.
                TimeSpan startTime = string.IsNullOrEmpty(start) ? TimeSpan.Zero : Convert.ToDateTime(start).TimeOfDay;
                TimeSpan endTime = string.IsNullOrEmpty(end) ? new TimeSpan(23, 59, 0) : Convert.ToDateTime(end).TimeOfDay;
                // Seconds are dropped, so the end minute is included: with end 18:30 and now
                // 18:30:45, 18:30 ≤ 18:30 and the upload runs.
                TimeSpan time = new TimeSpan(now.Hour, now.Minute, 0);
                // When start is later than end, the window wraps past midnight. With 22:00 to
                // 06:00, 23:15 passes the first test, 05:00 passes the second, and 12:00 fails
                // both.
                bool inWindow = startTime <= endTime
                    ? time >= startTime && time <= endTime
                    : time >= startTime || time <= endTime;
                if (!inWindow)
                {
                    return 0;
                }
            }
            return WebUploadRecordManager.Instance.UploadPendingRecords();
        }
    }
}

namespace ZenrarenMemProLocalServerLib.Modules.ItemRulesManagement
{
    /// <summary>
    /// 项目规则
    /// </summary>
    public static class ItemRulesManager
    {
        private static Timer _Timer;

        /// <summary>
        /// 每分钟结束已过结束时间的项目规则
        /// </summary>
        public static void InitTimeThread()
        {
            // A second call keeps the first timer. The static field also keeps that timer
            // referenced, so it is not collected.
            if (_Timer != null)
            {
                return;
            }
            // Due time 0 makes the first run immediate; later runs come every 60 s on pool threads
            // and can overlap if one takes longer than a minute.
            _Timer = new Timer(state =>
            {
                try
                {
                    // The cutoff is the application's local clock passed as @p0, not the database
                    // server's clock.
                    MySqlHelper.Execute("UPDATE base_item_rule SET i_status = 0 WHERE i_status = 1 AND dt_end_time < @p0", DateTime.Now);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog(typeof(ItemRulesManager), "结束项目规则失败:" + ex.Message);
                }
            }, null, 0, 60000);
        }
    }
}

namespace ZenrarenMemProLocalServerLib.ApplicationHelper
{
    public static class ApplicationHelper
    {
        /// <summary>
        /// 守护程序（设置 MonitorExe）未运行时启动它，参数为要守护的程序
        /// </summary>
        public static void CheckMonitorServerHost(string path)
        {
            string monitorExe = ConfigurationManager.AppSettings["MonitorExe"];
            if (string.IsNullOrEmpty(monitorExe))
            {
                LogHelper.WriteInfoLog(typeof(ApplicationHelper), "未设置守护程序 MonitorExe");
                return;
            }
            // Matches by process name taken from the file name without extension, so any running
            // process with that name counts, whatever its path.
            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(monitorExe)).Length > 0)
            {
                return;
            }
            try
            {
                // The path is quoted so that spaces in it still arrive as a single argument.
                Process.Start(monitorExe, "\"" + path + "\"");
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(ApplicationHelper), "启动守护程序失败:" + ex.Message);
            }
        }
    }
}
