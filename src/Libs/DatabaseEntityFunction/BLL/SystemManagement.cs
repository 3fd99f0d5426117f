using System;
using System.Linq;
using ZENRARENCommonFunction.Log;
using ZenrarenDatabaseEntityFunction.Common;

namespace ZenrarenDatabaseEntityFunction.BLL.SystemManagement
{
    /// <summary>
    /// 商家注册信息
    /// </summary>
    public class SoftShopManagement
    {
        private static SoftShopManagement instance = new SoftShopManagement();

        public static SoftShopManagement Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 商家信息，没有或读取失败时为 null
        /// </summary>
        public sys_shop_reg_info GetShopInfoModel()
        {
            try
            {
                return MySqlHelper.Query<sys_shop_reg_info>(
                    "SELECT i_id, v_enterprise_id, v_shop_no, v_reg_code FROM sys_shop_reg_info ORDER BY i_id LIMIT 1").FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(SoftShopManagement), "读取商家信息失败:" + ex.Message);
                return null;
            }
        }
    }

    /// <summary>
    /// 系统日志
    /// </summary>
    public class LoggerAndDataBackupManager
    {
        private static LoggerAndDataBackupManager instance = new LoggerAndDataBackupManager();

        public static LoggerAndDataBackupManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 写一条带时间的系统日志
        /// </summary>
        public bool AddSystemLog(int logType, int empPk, string title, string content, int level)
        {
            try
            {
                MySqlHelper.Execute("INSERT INTO sys_logger_info (i_log_type, i_emp_pk, v_title, v_content, i_level, dt_create_time) " +
                                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", logType, empPk, title, content, level, DateTime.Now);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(LoggerAndDataBackupManager), "写系统日志失败:" + ex.Message);
                return false;
            }
        }
    }
}

namespace ZenrarenDatabaseEntityFunction.BLL.App
{
    /// <summary>
    /// 数据库连接与版本记录
    /// </summary>
    public static class StartupMangerment
    {
        public static sys_connection GetConnDate()
        {
            try
            {
                return MySqlHelper.Query<sys_connection>("SELECT i_id, v_db_version FROM sys_connection ORDER BY i_id LIMIT 1").FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(StartupMangerment), "读取连接信息失败:" + ex.Message);
                return null;
            }
        }

        public static bool UpdateConnMySql(sys_connection model)
        {
            try
            {
                return MySqlHelper.Execute("UPDATE sys_connection SET v_db_version = @p0 WHERE i_id = @p1", model.v_db_version, model.i_id) > 0;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(StartupMangerment), "更新连接信息失败:" + ex.Message);
                return false;
            }
        }
    }
}
