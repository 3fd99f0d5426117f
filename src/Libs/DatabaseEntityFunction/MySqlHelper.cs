using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using MySqlConnector;
using ZENRARENCommonFunction.Log;
using ZenrarenDatabaseEntityFunction.ConfigManagment;

namespace ZenrarenDatabaseEntityFunction.Common
{
    /// <summary>
    /// 本地数据库的命令执行
    /// </summary>
    public class MySqlHelper
    {
        /// <summary>
        /// 以 root 连接本机数据库，useDataBase 为 false 时不选数据库
        /// </summary>
        internal static string ConnectionString(bool useDataBase)
        {
            // For example, true yields "…Port=3307;…Database=zenraren;" and false omits Database.
            // The false form is what CREATE or DROP DATABASE, SHUTDOWN and the existence check
            // need, since the database may be missing. Default Command Timeout=300 gives long
            // scripts five minutes.
            return "Server=127.0.0.1;Port=" + DatabaseConfig.STR_DB_PORT + ";User ID=root;Password=;SslMode=None;" +
                   "Connection Timeout=5;Default Command Timeout=300;CharSet=utf8mb4;" +
                   (useDataBase ? "Database=" + DatabaseConfig.STR_DB_NAME + ";" : "");
        }

        /// <summary>
        /// 执行一条语句，成功返回 true
        /// </summary>
        public bool ExecBaseCommand(string sql)
        {
            // Behaves exactly like ExecUseDataBase.
            return ExecUseDataBase(sql);
        }

        /// <summary>
        /// 在会员数据库上执行一条语句，成功返回 true
        /// </summary>
        public bool ExecUseDataBase(string sql)
        {
            // Failures are logged and reported as false; the caller never sees the exception.
            try
            {
                Execute(sql);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(MySqlHelper), "执行语句失败:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 会员数据库是否存在
        /// </summary>
        public bool HasVipDataBaseExits()
        {
            try
            {
                // The name is bound as @p0, and the connection selects no database, so the check
                // works when zenraren is absent; any error reads as false.
                return Convert.ToInt32(Scalar(false, "SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @p0",
                    DatabaseConfig.STR_DB_NAME)) > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 写入演示数据（Sql/demo.sql）
        /// </summary>
        public bool ExecDemoData()
        {
            try
            {
                // Reads demo.sql from the Sql folder beside the executable and runs it as one
                // command against zenraren.
                Execute(File.ReadAllText(SqlFile("demo.sql")));
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(MySqlHelper), "演示数据写入失败:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 执行用户输入的脚本，返回错误信息或读取、影响的行数
        /// </summary>
        public string ExecCustomizeCommand(string script)
        {
            try
            {
                // The script runs as given, without parameters, against the zenraren database.
                using (MySqlConnection conn = new MySqlConnection(ConnectionString(true)))
                using (MySqlCommand cmd = new MySqlCommand(script, conn))
                {
                    conn.Open();
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        int rows = 0;
                        // The first result set alone decides which message is returned. "UPDATE …;
                        // SELECT …" starts with FieldCount 0, so it reports affected rows even
                        // though a SELECT follows.
                        bool hasResult = reader.FieldCount > 0;
                        do
                        {
                            // Counts rows across all result sets; two SELECTs returning 3 and 4
                            // rows report 7.
                            while (reader.Read())
                            {
                                rows++;
                            }
                        } while (reader.NextResult());
                        return hasResult ? "执行成功，读取 " + rows + " 行" : "执行成功，影响 " + reader.RecordsAffected + " 行";
                    }
                }
            }
            catch (Exception ex)
            {
                // The error text is returned like a success message, so callers can tell the two
                // apart only by the content.
                return ex.Message;
            }
        }

        /// <summary>
        /// 清理连接池
        /// </summary>
        public void CloseAllConection()
        {
            MySqlConnection.ClearAllPools();
        }

        #region 内部方法

        internal static string SqlFile(string name)
        {
            // Resolved against the executable's folder, not the working directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sql", name);
        }

        private static MySqlCommand CreateCommand(MySqlConnection conn, string sql, object[] args)
        {
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            for (int i = 0; i < args.Length; i++)
            {
                // A null argument becomes DBNull so it binds as SQL NULL. Position i gives the
                // name @p{i}, so one argument can be referenced twice in the SQL, as
                // ApplyClockRecords does with @p1.
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>
        /// 执行语句（参数名 @p0、@p1…），返回影响的行数
        /// </summary>
        internal static int Execute(string sql, params object[] args)
        {
            // Defaults to a connection that has the zenraren database selected.
            return Execute(true, sql, args);
        }

        internal static int Execute(bool useDataBase, string sql, params object[] args)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString(useDataBase)))
            using (MySqlCommand cmd = CreateCommand(conn, sql, args))
            {
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        internal static object Scalar(bool useDataBase, string sql, params object[] args)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString(useDataBase)))
            using (MySqlCommand cmd = CreateCommand(conn, sql, args))
            {
                conn.Open();
                // Returns the first column of the first row. Callers convert it themselves, for
                // example COUNT(*) through Convert.ToInt32.
                return cmd.ExecuteScalar();
            }
        }

        internal static DataTable QueryTable(string sql, params object[] args)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString(true)))
            using (MySqlCommand cmd = CreateCommand(conn, sql, args))
            {
                conn.Open();
                DataTable table = new DataTable();
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    // The reader is fully loaded before the connection is disposed, so the
                    // returned table stays usable afterwards.
                    table.Load(reader);
                }
                return table;
            }
        }

        /// <summary>
        /// 查询并按列名填充实体的同名属性
        /// </summary>
        internal static List<T> Query<T>(string sql, params object[] args) where T : new()
        {
            List<T> list = new List<T>();
            foreach (DataRow row in QueryTable(sql, args).Rows)
            {
                T model = new T();
                foreach (DataColumn column in row.Table.Columns)
                {
                    // The lookup is case-sensitive; columns with no matching property are ignored,
                    // and NULL cells leave the property at its default.
                    PropertyInfo property = typeof(T).GetProperty(column.ColumnName);
                    if (property != null && row[column] != DBNull.Value)
                    {
                        // ChangeType converts the cell to the property's type, for example a long
                        // column into an int property.
                        property.SetValue(model, Convert.ChangeType(row[column], property.PropertyType));
                    }
                }
                list.Add(model);
            }
            return list;
        }

        #endregion
    }
}
