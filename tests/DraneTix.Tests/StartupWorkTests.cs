/*
 * Drives DataInitManager.InitDataTask, the background startup work, against a real database and
 * checks each effect: bell-device log lines, the in-memory work-state dictionary, the environment
 * switch, bill and client-site cleanup, expiry of ended item rules and a clock-record watcher.
 * Tests seed tables through DatabaseFixture, clear the static HasInitDataForDB flag so the task
 * runs again, and read only the log text written during that run. The Database collection keeps
 * these tests from running alongside others that share the same tables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DraneTix.Common;
using ZenrarenDatabaseEntityFunction.Common;
using ZenrarenMemProLocalServerLib.BellDeviceManagement;
using ZenrarenMemProLocalServerLib.StaticVariables;
using Xunit;

namespace DraneTix.Tests
{
    [Collection("Database")]
    public class StartupWorkTests
    {
        private static void RunInitDataTask()
        {
            // Clearing the flag lets the task run its steps again; while it is set the task
            // returns at once, as the timing check in the first test shows.
            DataInitManager.HasInitDataForDB = false;
            DataInitManager.InitDataTask().Wait();
        }

        /// <summary>
        /// Runs InitDataTask afresh and returns what it wrote to today's log.
        /// </summary>
        private static string RunInitDataTaskAndReadItsLog()
        {
            // The log is one file per day under Log in the base folder, named by the current day
            // in yyyyMMdd form.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyyMMdd") + ".log");
            // The length before the run is the offset where this run's text starts; a missing file
            // counts as zero, so the whole file is returned.
            int before = File.Exists(file) ? File.ReadAllText(file).Length : 0;
            RunInitDataTask();
            return File.ReadAllText(file).Substring(before);
        }

        /// <summary>
        /// Polls up to 100 times with 100 ms sleeps, about ten seconds, then checks once more and
        /// returns that last result, for work finishing on a background thread.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        [Fact]
        public void InitDataTask_RunsEveryStartupStep_AndASecondCallReturnsAtOnce()
        {
            DatabaseFixture.Execute("DELETE FROM sys_server_work_user");
            DatabaseFixture.Execute("DELETE FROM bill_info");
            // Seeds one case per startup step: a bill with no deposit, a MAC with colons and
            // lower-case letters, and an active item rule whose end time was yesterday.
            DatabaseFixture.Execute("INSERT INTO bill_info (v_bill_no, dt_create_time) VALUES ('NODEPOSIT', NOW())");
            DatabaseFixture.Execute("INSERT INTO sys_client_site (v_mac) VALUES ('aa:bb:cc:dd:ee:ff')");
            DatabaseFixture.Execute("INSERT INTO base_item_rule (v_name, i_status, dt_end_time) VALUES ('ended', 1, @p0)", DateTime.Now.AddDays(-1));
            // Debug is set first so finding Release afterwards shows the task set the environment.
            EnvironmentHelper.CurrentEnvironment = EnvironmentType.Debug;
            // A null dictionary lets the task load stored work states; the table was emptied
            // above, so the loaded dictionary is expected empty.
            PublicVariables.CurrentServerWorkUserDic = null;

            string log = RunInitDataTaskAndReadItsLog();

            Assert.Contains("检查报铃设备配置[没有检测到启用]", log);
            Assert.Empty(PublicVariables.CurrentServerWorkUserDic);
            Assert.Equal(EnvironmentType.Release, EnvironmentHelper.CurrentEnvironment);
            // The bill inserted without a deposit is expected to read back 0.
            Assert.Equal(0m, Convert.ToDecimal(DatabaseFixture.Scalar("SELECT f_deposit FROM bill_info WHERE v_bill_no = 'NODEPOSIT'")));
            // The MAC is normalized to upper case with hyphens, e.g. aa:bb:cc:dd:ee:ff becomes
            // AA-BB-CC-DD-EE-FF.
            Assert.Equal("AA-BB-CC-DD-EE-FF", DatabaseFixture.Scalar("SELECT v_mac FROM sys_client_site"));
            // Rule expiry finishes in the background, so the test polls until the ended rule's
            // status drops from 1 to 0.
            Assert.True(WaitFor(() => Convert.ToInt32(DatabaseFixture.Scalar("SELECT i_status FROM base_item_rule WHERE v_name = 'ended'")) == 0));

            // the clock watcher applies a record added afterwards
            DatabaseFixture.Execute("INSERT INTO emp_clock_record (v_emp_no, i_work_state, dt_clock_time) VALUES ('E007', 2, NOW())");
            // The new record's work state 2 must reach both the dictionary and
            // sys_server_work_user, each polled because the watcher runs on its own.
            Assert.True(WaitFor(() => PublicVariables.CurrentServerWorkUserDic.ContainsKey("E007")));
            Assert.Equal(2, PublicVariables.CurrentServerWorkUserDic["E007"]);
            Assert.True(WaitFor(() => Convert.ToInt32(DatabaseFixture.Scalar("SELECT i_work_state FROM sys_server_work_user WHERE v_emp_no = 'E007'")) == 2));

            // The flag was left set by the first run, so this call is expected to return in under
            // a second without redoing the steps.
            Stopwatch watch = Stopwatch.StartNew();
            DataInitManager.InitDataTask().Wait();
            Assert.True(watch.ElapsedMilliseconds < 1000);
            DatabaseFixture.Execute("DELETE FROM bill_info");
        }

        [Fact]
        public void InitDataTask_WithTheBellEnabled_InitsTheBell_AndLoadsStoredWorkStatesOnlyWhenNoneAreLoaded()
        {
            DatabaseFixture.Execute("DELETE FROM sys_server_work_user");
            DatabaseFixture.Execute("INSERT INTO sys_server_work_user (v_emp_no, i_work_state) VALUES ('E1', 1), ('E2', 3)");
            // The enable setting is switched back to 0 straight after the run, before the asserts,
            // so a failing assert cannot leave the bell enabled for other tests.
            DatabaseFixture.Execute("UPDATE base_jccs SET v_value = '1' WHERE v_key = 'v_bell_device_enable'");
            PublicVariables.CurrentServerWorkUserDic = null;
            string log = RunInitDataTaskAndReadItsLog();
            DatabaseFixture.Execute("UPDATE base_jccs SET v_value = '0' WHERE v_key = 'v_bell_device_enable'");
            Assert.Contains("检查报铃设备配置[检测到启用][初始化成功]", log);
            // With the dictionary null, the stored rows E1 to 1 and E2 to 3 are loaded as they
            // are.
            Assert.Equal(new Dictionary<string, int> { { "E1", 1 }, { "E2", 3 } }, PublicVariables.CurrentServerWorkUserDic);

            Dictionary<string, int> loaded = new Dictionary<string, int> { { "KEPT", 5 } };
            // A non-null dictionary must be left alone: the same instance stays, and no stored row
            // is merged into it.
            PublicVariables.CurrentServerWorkUserDic = loaded;
            RunInitDataTask();
            Assert.Same(loaded, PublicVariables.CurrentServerWorkUserDic);
            Assert.False(loaded.ContainsKey("E1"));
            DatabaseFixture.Execute("DELETE FROM sys_server_work_user");
        }

        [Fact]
        public void BellCheck_FollowsTheEnableSetting_AndADatabaseErrorGivesFalseWithItsMessage()
        {
            string error = "";
            DatabaseFixture.Execute("UPDATE base_jccs SET v_value = '1' WHERE v_key = 'v_bell_device_enable'");
            // The setting value 1 gives true and 0 gives false, and a successful read leaves error
            // empty.
            Assert.True(BellDeviceManager.HasEnableBellDevice(ref error));
            DatabaseFixture.Execute("UPDATE base_jccs SET v_value = '0' WHERE v_key = 'v_bell_device_enable'");
            Assert.False(BellDeviceManager.HasEnableBellDevice(ref error));
            Assert.Equal("", error);

            // Dropping the table forces a database error; the method returns false and puts a
            // message naming the table into error.
            DatabaseFixture.Execute("DROP TABLE base_jccs");
            Assert.False(BellDeviceManager.HasEnableBellDevice(ref error));
            Assert.Contains("base_jccs", error);
            // Called to rebuild the schema after the drop so later tests find base_jccs again.
            MySqlDataBaseHelper.UpdateDatabase(true);
        }
    }
}
