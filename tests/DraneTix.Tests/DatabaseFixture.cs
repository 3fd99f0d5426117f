/*
 * Gives the Database collection one running database server for all its tests. The constructor
 * points the DBPath setting at a fresh temporary folder, marks the database as not initialised and
 * starts the server, so that the first start sets up the empty folder. Dispose stops the server
 * and removes the folder. Execute and Scalar pass SQL with positional arguments to the helper.
 */
using System;
using System.IO;
using DraneTix.Common;
using ZenrarenDatabaseEntityFunction.Common;
using Xunit;

namespace DraneTix.Tests
{
    /// <summary>
    /// Starts the program's own database server, as the program start does, on a temporary DBPath.
    /// </summary>
    public class DatabaseFixture : IDisposable
    {
        public string DBPath { get; private set; }

        public DatabaseFixture()
        {
            DBPath = Path.Combine(Path.GetTempPath(), "zr" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(DBPath);
            ConfigManager.Instance.SetSettingValue("DBPath", DBPath);
            EfConstantHelper.SetInitDBStatusInvalid();
            MySqlManagerMent.StartMySqlServer();
        }

        public void Dispose()
        {
            MySqlDataBaseHelper.StopMysqlExe();
            // A folder that cannot be deleted is left behind, and the run does not fail because of
            // it.
            try
            {
                Directory.Delete(DBPath, true);
            }
            catch
            {
            }
        }

        public static int Execute(string sql, params object[] args)
        {
            return MySqlHelper.Execute(sql, args);
        }

        public static object Scalar(string sql, params object[] args)
        {
            return MySqlHelper.Scalar(true, sql, args);
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}
