/*
 * Controls the local MySQL server process that lives under the configured database folder. It
 * starts the server, creating the data directory on first run, and it stops the server, deletes
 * its data, creates and reapplies the schema, restores a dump through the command-line client, and
 * checks or repairs tables. Whether the server is running is always judged by trying to open an
 * unpooled connection. StartMySqlLocalServer and StopMysqlExe each poll that check for up to about
 * 60 seconds. All schema work goes through ApplySchema, which splits Sql/schema.sql into structure
 * and base rows. First initialisation and restore report completion through the two static
 * callback fields, which callers must set beforehand.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MySqlConnector;
using DraneTix.Common;
using ZENRARENCommonFunction.Log;
using ZenrarenDatabaseEntityFunction.ConfigManagment;

namespace ZenrarenDatabaseEntityFunction.Common
{
    /// <summary>
    /// 本地数据库服务：启动、停止、初始化、升级与恢复
    /// </summary>
    public static class MySqlDataBaseHelper
    {
        /// <summary>
        /// Invoked with no arguments from FirstInitMySqlDB, and only after the database, the schema
        /// and the initialised flag have all succeeded.
        /// </summary>
        public delegate void InitDBCallBackDelegate();

        /// <summary>
        /// The argument is true only when the restore client exits with code 0.
        /// </summary>
        public delegate void RevertCallBackDelegate(bool success);

        /// <summary>
        /// 首次初始化完成后回调
        /// </summary>
        public static InitDBCallBackDelegate InitCallBackHanlde;

        /// <summary>
        /// 恢复数据完成后回调
        /// </summary>
        public static RevertCallBackDelegate RevertDBCallBackHandle;

        /// <summary>
        /// Recomputed on every read from the DBPath setting, so a path stored by SetMySqlDBPath
        /// redirects later starts, deletes and the pid file without a restart.
        /// </summary>
        internal static string DataFolder
        {
            get { return Path.Combine(EfConstantHelper.GetDBPath(), "ChronicDB_3.0.1", "Data"); }
        }

        /// <summary>
        /// Lies beside Data, not inside it, so DeleteMySqlData leaves it in place; StopMysqlExe
        /// waits for the server to remove it.
        /// </summary>
        private static string PidFile
        {
            get { return Path.Combine(EfConstantHelper.GetDBPath(), "ChronicDB_3.0.1", "mysql.pid"); }
        }

        /// <summary>
        /// 数据库服务是否在端口上应答
        /// </summary>
        public static bool CheckMySqlRunStatus()
        {
            try
            {
                // Pooling=false forces a real connect on every probe, so an earlier pooled
                // connection cannot make a stopped server look alive. No database is selected, so
                // the probe succeeds even before zenraren exists, and the 5-second connect timeout
                // bounds each attempt.
                using (MySqlConnection conn = new MySqlConnection(MySqlHelper.ConnectionString(false) + "Pooling=false;"))
                {
                    conn.Open();
                    return true;
                }
            }
            catch
            {
                // Any failure, including a server that is still starting, reads as not running.
                return false;
            }
        }

        /// <summary>
        /// 启动本地数据库服务，数据目录不存在时先初始化
        /// </summary>
        public static void StartMySqlLocalServer()
        {
            // Returns at once when something already answers on the port, so a second call does
            // not launch a second server.
            if (CheckMySqlRunStatus())
            {
                return;
            }
            try
            {
                string dataFolder = DataFolder;
                string baseFolder = Path.GetDirectoryName(dataFolder);
                // The presence of the mysql system folder inside Data decides whether this is a
                // fresh install; an existing but empty Data folder is still initialised.
                if (!Directory.Exists(Path.Combine(dataFolder, "mysql")))
                {
                    Directory.CreateDirectory(dataFolder);
                    Process install = StartProcess(ConfigurationManager.AppSettings["MySqlInstallExe"],
                        "--no-defaults --datadir=\"" + dataFolder + "\" --auth-root-authentication-method=normal", false);
                    // Waits at most 120 s, and the installer's exit code is not checked; the
                    // server start below runs either way.
                    install.WaitForExit(120000);
                }
                // The server is launched without waiting for it. The socket, pid file and error
                // log go in the folder above Data, for example ChronicDB_3.0.1\mysql.err.
                StartProcess(ConfigurationManager.AppSettings["MySqlServerExe"],
                    "--no-defaults --datadir=\"" + dataFolder + "\" --port=" + DatabaseConfig.STR_DB_PORT +
                    " --socket=\"" + Path.Combine(baseFolder, "mysql.sock") + "\" --pid-file=\"" + PidFile +
                    "\" --log-error=\"" + Path.Combine(baseFolder, "mysql.err") + "\" --user=" + Environment.UserName, false);
                // Polls up to 120 times at 500 ms, plus up to 5 s for each failed probe. If the
                // server is still down after that, the method returns silently, so callers must
                // call CheckMySqlRunStatus themselves.
                for (int i = 0; i < 120 && !CheckMySqlRunStatus(); i++)
                {
                    Thread.Sleep(500);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(MySqlDataBaseHelper), "启动数据库失败:" + ex.Message);
            }
        }

        /// <summary>
        /// 停止本地数据库服务，等待进程退出
        /// </summary>
        public static void StopMysqlExe()
        {
            if (!CheckMySqlRunStatus())
            {
                return;
            }
            try
            {
                // Sent with no database selected. The server exits after replying, which is why
                // the wait loop below follows.
                MySqlHelper.Execute(false, "SHUTDOWN");
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(MySqlDataBaseHelper), "停止数据库失败:" + ex.Message);
            }
            // Waits until the pid file is gone and the port stops answering, for at most 120 × 500
            // ms, then continues regardless.
            for (int i = 0; i < 120 && (File.Exists(PidFile) || CheckMySqlRunStatus()); i++)
            {
                Thread.Sleep(500);
            }
            // Drops pooled connections so later opens do not reuse sockets to the stopped server.
            MySqlConnection.ClearAllPools();
        }

        /// <summary>
        /// 停止服务并删除数据目录
        /// </summary>
        public static void DeleteMySqlData()
        {
            // Stops the server first because it holds files inside the data folder; a failed
            // delete is only logged.
            StopMysqlExe();
            try
            {
                if (Directory.Exists(DataFolder))
                {
                    Directory.Delete(DataFolder, true);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(MySqlDataBaseHelper), "删除数据目录失败:" + ex.Message);
            }
        }

        /// <summary>
        /// 首次初始化：启动服务，建库与基础数据，标记已初始化
        /// </summary>
        public static void FirstInitMySqlDB()
        {
            // The start result is not checked. If the server is down, the CREATE below throws,
            // which is logged, and neither the flag nor the callback is set.
            StartMySqlLocalServer();
            try
            {
                // IF NOT EXISTS lets a rerun proceed after an earlier attempt that created the
                // database but failed later.
                MySqlHelper.Execute(false, "CREATE DATABASE IF NOT EXISTS `" + DatabaseConfig.STR_DB_NAME + "` DEFAULT CHARACTER SET utf8mb4");
                ApplySchema(true);
                // The flag is set before the callback, so a handler already sees GetInitDBStatus
                // as true.
                EfConstantHelper.SetInitDBStatus();
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(MySqlDataBaseHelper), "初始化数据库失败:" + ex.Message);
                // On failure the method returns without invoking InitCallBackHanlde, so a caller
                // waiting on it gets no signal.
                return;
            }
            InitCallBackHanlde?.Invoke();
        }

        /// <summary>
        /// 会员数据库是否存在
        /// </summary>
        public static bool CheckDBStatus()
        {
            // HasVipDataBaseExits returns false on any error, so an unreachable server looks the
            // same as a missing database.
            return new MySqlHelper().HasVipDataBaseExits();
        }

        /// <summary>
        /// Takes effect on the next DataFolder or PidFile read; existing data is not moved.
        /// </summary>
        public static void SetMySqlDBPath(string path)
        {
            ConfigManager.Instance.SetSettingValue("DBPath", path);
        }

        /// <summary>
        /// 重新执行表结构，resetBaseRows 为 true 时基础数据恢复初始值
        /// </summary>
        public static bool UpdateDatabase(bool resetBaseRows)
        {
            try
            {
                // With resetBaseRows false, only the structure section is run and the existing
                // base rows are left alone.
                ApplySchema(resetBaseRows);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(MySqlDataBaseHelper), "升级数据库失败:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 恢复出厂设置：删库重建，只留基础数据
        /// </summary>
        public static bool ResetZenrarenDatabase()
        {
            try
            {
                // DROP and CREATE run without a default database; pools are cleared afterwards
                // because pooled connections had selected the dropped database.
                MySqlHelper.Execute(false, "DROP DATABASE IF EXISTS `" + DatabaseConfig.STR_DB_NAME + "`");
                MySqlHelper.Execute(false, "CREATE DATABASE `" + DatabaseConfig.STR_DB_NAME + "` DEFAULT CHARACTER SET utf8mb4");
                MySqlConnection.ClearAllPools();
                ApplySchema(true);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(MySqlDataBaseHelper), "恢复出厂设置失败:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 后台用客户端程序把备份导入数据库，结束后回调
        /// </summary>
        public static void ExecRestoreDB(string file)
        {
            // Returns immediately. The result arrives only through RevertDBCallBackHandle, which
            // runs on a pool thread, not on the caller's thread.
            Task.Factory.StartNew(() =>
            {
                bool success = false;
                try
                {
                    // Standard input is redirected so the dump can be piped in. StartProcess also
                    // reads the output and error streams, so full pipes cannot stall the client.
                    Process client = StartProcess(ConfigurationManager.AppSettings["MySqlClientExe"],
                        "--no-defaults -h127.0.0.1 -P" + DatabaseConfig.STR_DB_PORT + " -uroot --default-character-set=utf8mb4 " +
                        DatabaseConfig.STR_DB_NAME, true);
                    using (FileStream input = File.OpenRead(file))
                    {
                        // The file is copied as raw bytes without re-encoding; the character set
                        // is given on the client's command line.
                        input.CopyTo(client.StandardInput.BaseStream);
                    }
                    // Closing standard input marks the end of the dump; without it the client
                    // keeps waiting and WaitForExit never returns.
                    client.StandardInput.Close();
                    client.WaitForExit();
                    success = client.ExitCode == 0;
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog(typeof(MySqlDataBaseHelper), "恢复数据失败:" + ex.Message);
                }
                // Reached on both the success and the failure path, so the handler is invoked once
                // per restore.
                RevertDBCallBackHandle?.Invoke(success);
            });
        }

        /// <summary>
        /// 删除本地总部版本文件
        /// </summary>
        public static void DeleteBossState()
        {
            // Searches the whole Boss tree under DBPath and removes only files named exactly
            // BossVersion.json.
            string folder = Path.Combine(EfConstantHelper.GetDBPath(), "Boss");
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "BossVersion.json", SearchOption.AllDirectories))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// 端口是否已被监听
        /// </summary>
        public static bool CheckPort(string port)
        {
            int value;
            // Text that is not a number returns false instead of throwing.
            if (!int.TryParse(port, out value))
            {
                return false;
            }
            // Only TCP sockets listening on this machine count, on any local address; connected
            // sockets are ignored.
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(p => p.Port == value);
        }

        #region 内部方法

        /// <summary>
        /// 执行 Sql/schema.sql；“-- base rows”之后的基础数据只在 withBaseRows 时执行
        /// </summary>
        private static void ApplySchema(bool withBaseRows)
        {
            // Splits on the marker text. When withBaseRows is true the file must contain the
            // marker, otherwise parts[1] does not exist and the exception reaches the caller's
            // catch.
            string[] parts = File.ReadAllText(MySqlHelper.SqlFile("schema.sql"), Encoding.UTF8).Split(new[] { "-- base rows" }, StringSplitOptions.None);
            // The whole section runs as one command against the zenraren database, because
            // Execute(string) selects it, so that database must already exist.
            MySqlHelper.Execute(parts[0]);
            if (withBaseRows)
            {
                MySqlHelper.Execute(parts[1]);
            }
        }

        private static Process StartProcess(string exe, string arguments, bool redirectInput)
        {
            // UseShellExecute must be false for the streams to be redirected.
            Process process = Process.Start(new ProcessStartInfo(exe, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = redirectInput,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // The empty handler still drains standard output so the child cannot block on a full
            // pipe. Standard error lines are logged with the executable path as the source.
            process.OutputDataReceived += (sender, e) => { };
            process.ErrorDataReceived += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    LogHelper.WriteInfoLog(exe, e.Data);
                }
            };
            // Asynchronous reading starts only after both handlers are attached.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        #endregion
    }

    /// <summary>
    /// 检查并修复数据库中的表
    /// </summary>
    public static class LocalDatabaseHelper
    {
        /// <summary>
        /// 逐表 CHECK TABLE，结果不是 OK 的表 REPAIR TABLE，返回日志
        /// </summary>
        public static string ScanLoaclDatabaseAndTable()
        {
            // An error stops the whole scan and appends its message, so tables after the failing
            // one are not checked.
            StringBuilder log = new StringBuilder();
            try
            {
                foreach (System.Data.DataRow table in MySqlHelper.QueryTable("SHOW TABLES").Rows)
                {
                    string name = table[0].ToString();
                    System.Data.DataTable check = MySqlHelper.QueryTable("CHECK TABLE `" + name + "`");
                    // Reads the last row's Msg_text, because CHECK TABLE can return several rows
                    // per table.
                    string status = check.Rows[check.Rows.Count - 1]["Msg_text"].ToString();
                    log.AppendLine(name + ": " + status);
                    // Any status text other than exactly "OK" triggers a repair, and the repair's
                    // last message is logged.
                    if (status != "OK")
                    {
                        System.Data.DataTable repair = MySqlHelper.QueryTable("REPAIR TABLE `" + name + "`");
                        log.AppendLine(name + " 修复: " + repair.Rows[repair.Rows.Count - 1]["Msg_text"]);
                    }
                }
            }
            catch (Exception ex)
            {
                log.AppendLine(ex.Message);
            }
            return log.ToString();
        }
    }
}
