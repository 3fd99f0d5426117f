/*
 * Ensures the local MySQL server is started and, when the stored init status says the database was
 * never set up, wipes the MySQL data and runs first-time setup.
 */
using System;
using ZenrarenDatabaseEntityFunction.Common;
using ZenrarenDatabaseEntityFunction.ConfigManagment;

namespace DraneTix.Common
{
    public class MySqlManagerMent
    {
        #region 内部变量

        private static MySqlHelper MysqlDB = new MySqlHelper();

        #endregion

        /// <summary>
        /// 启动MySQL本地数据库实例(MySQL要以软件安装的形式安装才能使用此方法)
        /// </summary>
        /// <returns>返回MySQL本地数据库实例是否已启动</returns>
        public static bool StartMySqlServer()
        {
            bool isStarted = MySqlDataBaseHelper.CheckMySqlRunStatus();
            if (!isStarted)
            {

                Console.WriteLine("启动MySQL本地数据库实例 通信端口:" + DatabaseConfig.STR_DB_NAME + "[" +
                                DatabaseConfig.STR_DB_PORT.ToString());
                MySqlDataBaseHelper.StartMySqlLocalServer();
                // Re-checked after the start request, so the result reflects the actual state.
                isStarted = MySqlDataBaseHelper.CheckMySqlRunStatus();
            }                  
                       
            // Runs whether or not the server came up, and its outcome does not change the returned
            // value.
            if (!EfConstantHelper.GetInitDBStatus())
            {
                MySqlDataBaseHelper.DeleteMySqlData();
                MySqlDataBaseHelper.FirstInitMySqlDB();
            }
            return isStarted;
        }


    }
}
