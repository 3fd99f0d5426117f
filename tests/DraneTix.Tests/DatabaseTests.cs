/*
 * Runs the database server's lifecycle and the maintenance tools' statements against the server
 * started by DatabaseFixture. It checks the start, the reinstall, the reset, the demo data and
 * update, repair, the query analyser, the port check, use days and the licence settings. The tests
 * share one database, so each one removes its own rows or puts changed rows back, for example by
 * calling UpdateDatabase(true) after changing passwords. The static callbacks are cleared
 * afterwards.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DraneTix.Common;
using ZenrarenDatabaseEntityFunction.BLL.BillsManagement;
using ZenrarenDatabaseEntityFunction.Common;
using Xunit;

namespace DraneTix.Tests
{
    [Collection("Database")]
    public class DatabaseTests
    {
        /// <summary>
        /// Injected by xUnit from the collection, and used only for its DBPath.
        /// </summary>
        private readonly DatabaseFixture _Fixture;

        public DatabaseTests(DatabaseFixture fixture)
        {
            _Fixture = fixture;
        }

        [Fact]
        public void StartMySqlServer_InitialisesAnEmptyPath_AndASecondStartKeepsTheData()
        {
            Assert.True(MySqlDataBaseHelper.CheckMySqlRunStatus());
            Assert.True(MySqlDataBaseHelper.CheckDBStatus());
            Assert.True(EfConstantHelper.GetInitDBStatus());
            // The first start is expected to create the data folder under ChronicDB_3.0.1 in the
            // fixture's temporary path.
            Assert.True(Directory.Exists(Path.Combine(_Fixture.DBPath, "ChronicDB_3.0.1", "Data")));

            DatabaseFixture.Execute("INSERT INTO bill_info (v_bill_no, dt_create_time) VALUES ('KEEP1', NOW())");
            // Starting the server again on an initialised path must keep the existing data, which
            // the KEEP1 row checks.
            Assert.True(MySqlManagerMent.StartMySqlServer());
            Assert.Equal(1L, Convert.ToInt64(DatabaseFixture.Scalar("SELECT COUNT(*) FROM bill_info WHERE v_bill_no = 'KEEP1'")));
            DatabaseFixture.Execute("DELETE FROM bill_info");
        }

        [Fact]
        public void ReinstallAsMaintainToolsDoes_GivesAFreshInitialisedDatabaseAndCallsBack()
        {
            DatabaseFixture.Execute("INSERT INTO bill_info (v_bill_no, dt_create_time) VALUES ('OLD1', NOW())");
            bool calledBack = false;
            // InitCallBackHanlde is static, so it is cleared in finally even when a step throws,
            // so that later initialisations do not call this test's lambda.
            MySqlDataBaseHelper.InitCallBackHanlde = () => calledBack = true;
            try
            {
                // MaintainTools.ReinstallMySqlDataBase
                MySqlDataBaseHelper.StopMysqlExe();
                Assert.False(MySqlDataBaseHelper.CheckMySqlRunStatus());
                EfConstantHelper.SetInitDBStatusInvalid();
                MySqlDataBaseHelper.DeleteMySqlData();
                MySqlDataBaseHelper.FirstInitMySqlDB();
            }
            finally
            {
                MySqlDataBaseHelper.InitCallBackHanlde = null;
            }

            Assert.True(calledBack);
            Assert.True(EfConstantHelper.GetInitDBStatus());
            Assert.Equal(0L, Convert.ToInt64(DatabaseFixture.Scalar("SELECT COUNT(*) FROM bill_info")));
            // The reinstall leaves no bills and a connection row back at version 1.0.0.0.
            Assert.Equal("1.0.0.0", DatabaseFixture.Scalar("SELECT v_db_version FROM sys_connection"));
        }

        [Fact]
        public void ResetZenrarenDatabase_LeavesOnlyTheBaseRows()
        {
            DatabaseFixture.Execute("INSERT INTO base_hand_info (v_no) VALUES ('R1')");
            // Both a data row and the version are changed, so that the reset is seen to clear the
            // one and restore the other.
            DatabaseFixture.Execute("UPDATE sys_connection SET v_db_version = '9.9'");

            Assert.True(MySqlDataBaseHelper.ResetZenrarenDatabase());

            Assert.Equal(0L, Convert.ToInt64(DatabaseFixture.Scalar("SELECT COUNT(*) FROM base_hand_info")));
            Assert.Equal("1.0.0.0", DatabaseFixture.Scalar("SELECT v_db_version FROM sys_connection"));
        }

        [Fact]
        public void DemoData_ThenUpdateDatabase_BringsTheBasePasswordBackAndKeepsOtherRows()
        {
            Assert.True(new MySqlHelper().ExecDemoData());
            DatabaseFixture.Execute("UPDATE tCC_Lock SET password = 'changed'");

            // UpdateDatabase(true) sets the base lock password back to 888888 and keeps the demo
            // hand A001. With false, the changed password is left alone.
            Assert.True(MySqlDataBaseHelper.UpdateDatabase(true));

            Assert.Equal("888888", DatabaseFixture.Scalar("SELECT password FROM tCC_Lock WHERE lock_name = '频繁解锁日志管理'"));
            Assert.Equal(0, Convert.ToInt32(DatabaseFixture.Scalar("SELECT i_status FROM base_hand_info WHERE v_no = 'A001'")));
            // Sets every lock row, so the Scalar without WHERE sees kept whichever row it returns.
            DatabaseFixture.Execute("UPDATE tCC_Lock SET password = 'kept'");
            Assert.True(MySqlDataBaseHelper.UpdateDatabase(false));
            Assert.Equal("kept", DatabaseFixture.Scalar("SELECT password FROM tCC_Lock"));
        }

        [Fact]
        public void RepairStatements_AndRepairTable_Succeed()
        {
            MySqlHelper privateSet = new MySqlHelper();
            // With three fresh log rows, the delete keeps the highest id and the lowest id among
            // rows younger than 185 days, which are the rows for c and a, so two rows remain. Each
            // subquery is wrapped in a derived table because MySQL does not let a delete read its
            // own table directly in a subquery.
            DatabaseFixture.Execute("INSERT INTO sys_logger_info (v_title, dt_create_time) VALUES ('a', NOW()), ('b', NOW()), ('c', NOW())");

            // MaintainTools.btnDBRepair_Click
            Assert.True(privateSet.ExecBaseCommand("UPDATE base_menu_permissions SET i_user_permissions_status = 0 WHERE v_user_permissions_value = 1101"));
            Assert.True(privateSet.ExecBaseCommand("delete from sys_logger_info where i_id not in(SELECT * from(select IFNULL(max(i_id),0) from sys_logger_info order by i_id desc LIMIT 10000)a) and i_id not in(select * from(select IFNULL(min(i_id),0) from sys_logger_info WHERE DATEDIFF(NOW(),dt_create_time)<185)b)"));
            Assert.True(privateSet.ExecBaseCommand("UPDATE base_menu_permissions SET v_user_permissions_descript= '新增银行卡号与工号' WHERE v_user_permissions_value = 10137"));
            Assert.Equal(2L, Convert.ToInt64(DatabaseFixture.Scalar("SELECT COUNT(*) FROM sys_logger_info")));
            Assert.Equal(0, Convert.ToInt32(DatabaseFixture.Scalar("SELECT i_user_permissions_status FROM base_menu_permissions WHERE v_user_permissions_value = 1101")));

            // The scan log must list tCC_Lock as OK and contain no line with the repair word,
            // which means no table needed repairing.
            string log = LocalDatabaseHelper.ScanLoaclDatabaseAndTable();
            Assert.Contains("tCC_Lock: OK", log);
            Assert.DoesNotContain("修复", log);
        }

        [Fact]
        public void FailedStatement_GivesFalse_AndTheQueryAnalyserShowsItsText()
        {
            MySqlHelper mysql = new MySqlHelper();

            // Text that is not SQL makes ExecBaseCommand return false. ExecCustomizeCommand
            // returns the server's error text, which contains the word syntax, instead of
            // throwing.
            Assert.False(mysql.ExecBaseCommand("MAINTAIN_SQL_PLACEHOLDER"));
            Assert.Contains("syntax", mysql.ExecCustomizeCommand("MAINTAIN_SQL_PLACEHOLDER"));
        }

        [Fact]
        public void QueryAnalyser_ReportsRowsReadOrChanged_ClearsConnections_AndDecodes()
        {
            MySqlHelper mysql = new MySqlHelper();

            // The analyser reports the rows read for a SELECT and the rows changed for an UPDATE.
            // A fresh database is expected to hold two permission rows, so both counts are 2.
            Assert.Equal("执行成功，读取 2 行", mysql.ExecCustomizeCommand("SELECT * FROM base_menu_permissions"));
            Assert.Equal("执行成功，影响 2 行", mysql.ExecCustomizeCommand("UPDATE base_menu_permissions SET i_user_permissions_status = 1"));
            // After all connections are closed, a new check must still be able to connect.
            mysql.CloseAllConection();
            Assert.True(mysql.HasVipDataBaseExits());
            // CEncoder.Decode must undo AesHelper.AesEncrypt, so encrypting and then decoding
            // gives back the original text.
            Assert.Equal("解码", ZENRARENCommonFunction.Common.CEncoder.Decode(AesHelper.AesEncrypt("解码")));
        }

        [Fact]
        public void ClearLockPassword_AsVerificationPwdDoes()
        {
            Assert.True(new MySqlHelper().ExecUseDataBase("update tCC_Lock set password='', login_type='2'  where lock_name='频繁解锁日志管理'"));
            Assert.Equal("", DatabaseFixture.Scalar("SELECT password FROM tCC_Lock"));
            // Puts the base password back for the other tests that read tCC_Lock.
            MySqlDataBaseHelper.UpdateDatabase(true);
        }

        [Fact]
        public void CheckPort_TellsATakenPortFromAFreeOne_AndTheSavedPortReadsBack()
        {
            // Port 0 lets the system pick a free port. CheckPort returns true while the listener
            // holds the port and false once it is released.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Assert.True(MySqlDataBaseHelper.CheckPort(port.ToString()));
            listener.Stop();
            Assert.False(MySqlDataBaseHelper.CheckPort(port.ToString()));

            EfConstantHelper.SetServerPort("5300");
            Assert.Equal("5300", EfConstantHelper.GetServerPort());
            // Clears the saved port again, so that later starts use their usual port.
            EfConstantHelper.SetServerPort("");
        }

        [Fact]
        public void UseDays_CountFromTheFirstBill_AndTheFullVersionSettingsAreStored()
        {
            DatabaseFixture.Execute("DELETE FROM bill_info");
            Assert.Equal(0, BillsManager.Instance.GetTableUserDays());
            // The oldest bill is 45 days and one minute old, and the newer one is 3 days old. Days
            // are counted from the oldest bill, so the result is 45, and the extra minute keeps it
            // past the 45-day mark.
            DatabaseFixture.Execute("INSERT INTO bill_info (v_bill_no, dt_create_time) VALUES ('D1', @p0), ('D2', @p1)",
                DateTime.Now.AddDays(-45).AddMinutes(-1), DateTime.Now.AddDays(-3));
            Assert.Equal(45, BillsManager.Instance.GetTableUserDays());
            DatabaseFixture.Execute("DELETE FROM bill_info");

            // Values written through EfConstantHelper and through the server library's static
            // ConfigManager must be readable through this project's ConfigManager.Instance.
            // SetSoftLicensStatus takes a key=value text and stores the value under that key.
            EfConstantHelper.SetServerAccount("服务器跳点转正式版时间为：2026-01-01 00:00:00");
            ZenrarenMemProLocalServerLib.Common.ConfigManager.SetSoftLicensStatus("IsServerSoftLicens=true");
            Assert.Equal("服务器跳点转正式版时间为：2026-01-01 00:00:00", ConfigManager.Instance.GetSettingValueByKey("ServerAccount"));
            Assert.Equal("true", ConfigManager.Instance.GetSettingValueByKey("IsServerSoftLicens"));
            // Puts the licence flag back to false for other runs.
            ZenrarenMemProLocalServerLib.Common.ConfigManager.SetSoftLicensStatus("IsServerSoftLicens=false");
        }
    }
}
