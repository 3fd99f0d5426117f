/*
 * Tests the upload of web_sjscjl records to the web server: settling owed bills, marking every
 * pending record, batch upload over recent days, background sync by sync mode, and deletion after
 * the keep days. The constructor runs before each test, emptying the record and front-office
 * parameter tables, registering store S1 and removing received.txt, so every test starts with no
 * records and nothing received. Records with i_status 0 are pending; the server adds one line to
 * received.txt per received record and reads the owed bills from owed.txt in the store folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZENRARENCommonFunction.Core;
using ZenrarenBusinessFunction.BLL.CentralSyncSetting;
using ZenrarenDatabaseEntityFunction.BLL.FrontSettingManagement;
using ZenrarenDatabaseEntityFunction.BLL.WebUploadRecordManagement;
using ZenrarenDatabaseEntityFunction.Common;
using ZenrarenDatabaseEntityFunction.Models.FrontSettingManagement;
using ZenrarenMemProLocalServerLib.ShopManagement;
using ZenrarenScsyndataLibrary.API.BatchUploadManager;
using Xunit;

namespace DraneTix.Tests
{
    [Collection("Database")]
    public class WebUploadTests : IClassFixture<WebServerFixture>
    {
        private readonly WebServerFixture _Web;

        public WebUploadTests(WebServerFixture web)
        {
            _Web = web;
            DatabaseFixture.Execute("DELETE FROM web_sjscjl");
            DatabaseFixture.Execute("DELETE FROM front_office_parameter");
            UseStore("S1");
            // File.Delete does not throw for a missing file, so the first test starts cleanly.
            File.Delete(_Web.StoreFile("received.txt"));
        }

        private static void UseStore(string storeNo)
        {
            DatabaseFixture.Execute("DELETE FROM sys_shop_reg_info");
            DatabaseFixture.Execute("INSERT INTO sys_shop_reg_info (v_enterprise_id, v_shop_no, v_reg_code) VALUES ('E1', @p0, '')", storeNo);
            // Clearing the cached ShopInfoModel makes the next use read the registration again, so
            // a store switch takes effect.
            ShopManager.ShopInfoModel = null;
        }

        private static void AddRecord(string billNo, int status, DateTime time)
        {
            // The content is a small JSON object with the bill number and a 金额 field of 12.5,
            // which lets a test find uploaded content in received.txt.
            DatabaseFixture.Execute("INSERT INTO web_sjscjl (v_bill_no, v_content, i_status, dt_create_time) VALUES (@p0, @p1, @p2, @p3)",
                billNo, "{\"bill\":\"" + billNo + "\",\"金额\":12.5}", status, time);
        }

        private static long Pending()
        {
            return Convert.ToInt64(DatabaseFixture.Scalar("SELECT COUNT(*) FROM web_sjscjl WHERE i_status = 0"));
        }

        /// <summary>
        /// The bill numbers the server says the store owes, read as QueryEditView.btnOper_Click reads them.
        /// </summary>
        private static List<string> OwedBills()
        {
            List<string> billnos = new List<string>();
            // The answer nests JSON as strings: data is a JSON string whose notify_data is itself
            // a JSON array string, hence three parses.
            string jsondata = HttpHelper.GetDataGetHtml(EnvironmentHelper.GetWebURLAddress() + "/api/notifyserver/getMemProNotify?storeno=S1", null);
            JObject o = (JObject)JsonConvert.DeserializeObject(jsondata);
            Assert.Equal("true", o["success"].ToString());
            JObject m = (JObject)JsonConvert.DeserializeObject(o["data"].ToString());
            foreach (var jobj in (JArray)JsonConvert.DeserializeObject(m["notify_data"].ToString()))
            {
                billnos.Add(jobj.ToString());
            }
            return billnos;
        }

        [Fact]
        public void Settle_UploadsTheOwedBillsRecords_AndListsABillWithoutRecordsAsAFailure()
        {
            // The server owes B1 and B2; B1 has one pending and one sent record, and B3 is pending
            // but not owed.
            File.WriteAllLines(_Web.StoreFile("owed.txt"), new[] { "B1", "B2" });
            AddRecord("B1", 0, DateTime.Now);
            AddRecord("B1", 1, DateTime.Now);
            AddRecord("B3", 0, DateTime.Now);

            List<string> billnos = OwedBills();
            Assert.Equal(new[] { "B1", "B2" }, billnos);
            List<string> errors = new List<string>();
            WebUploadRecordManager.Instance.OperRemoteWebSjscjlNoCheckout(billnos, ref errors);

            // B2 has no records and is the only error.
            Assert.Equal(new[] { "B2 没有上传记录" }, errors);
            // Both B1 records are uploaded whatever their status, giving two lines; B3 is not
            // owed, so it stays the one pending record.
            Assert.Equal(2, File.ReadAllLines(_Web.StoreFile("received.txt")).Length);
            Assert.Contains("金额", File.ReadAllText(_Web.StoreFile("received.txt")));
            Assert.Equal(1L, Pending());
            // After the upload the server no longer lists B1 as owed.
            Assert.Equal(new[] { "B2" }, OwedBills());
        }

        [Fact]
        public void UpdateSettle_MarksEveryPendingRecordAndCountsThem()
        {
            AddRecord("U1", 0, DateTime.Now);
            AddRecord("U2", 0, DateTime.Now);
            AddRecord("U3", 1, DateTime.Now);

            // Only the two status-0 records are counted; U3 at status 1 is already sent.
            Assert.Equal(2, WebUploadRecordManager.Instance.UpdateWebSjscjlSql());
            Assert.Equal(0L, Pending());
        }

        [Fact]
        public void BatchUpload_SendsTheLast31DaysInBatches_AndAnAnswerThatCannotBeParsedGivesFalse()
        {
            // 25 records 30 days old fall inside the 31-day window, while OLD at 40 days falls
            // outside and stays the one pending record.
            for (int i = 0; i < 25; i++)
            {
                AddRecord("N" + i, 0, DateTime.Now.AddDays(-30));
            }
            AddRecord("OLD", 0, DateTime.Now.AddDays(-40));

            Assert.True(APIBatchUploadData.loadBatchUploadData(31));
            Assert.Equal(25, File.ReadAllLines(_Web.StoreFile("received.txt")).Length);
            Assert.Equal(1L, Pending());

            // With the listener closed the request fails, and the call must return false without
            // throwing.
            _Web.Listener.Close();
            try
            {
                Assert.False(APIBatchUploadData.loadBatchUploadData(31));
            }
            finally
            {
                // Restarted in finally because the fixture is shared, so later tests in the class
                // still find a live server.
                _Web.Listener = WebServer.Program.Start(WebServerFixture.Prefix, _Web.DataFolder);
            }
        }

        [Fact]
        public void BackgroundUpload_FollowsTheSyncMode_AndARefusedUploadStaysPending()
        {
            FrontOfficeParameterSettingManager setting = FrontOfficeParameterSettingManager.Instance;
            string group = FrontOfficeParameterSettingModel.Key_Common;
            // A fixed clock at 12:00 makes the window checks independent of the real time.
            DateTime now = new DateTime(2026, 1, 1, 12, 0, 0);
            AddRecord("T1", 0, DateTime.Now);

            setting.SetParameterModelByKey(CentralSyncSettingManager.SyncDataMode, CentralSyncSettingManager.TimingSyncDataMode, group);
            setting.SetParameterModelByKey(CentralSyncSettingManager.TimingSyncStartTime, "13:00", group);
            setting.SetParameterModelByKey(CentralSyncSettingManager.TimingSyncEndTime, "14:00", group);
            // In timing mode with a 13:00 to 14:00 window, 12:00 is outside, so nothing is sent.
            Assert.Equal(0, ShopManager.SyncWebRecords(now));
            Assert.Equal(1L, Pending());

            // A 22:00 to 12:00 window runs past midnight, and the later success at 12:00 shows the
            // end time counts as inside.
            setting.SetParameterModelByKey(CentralSyncSettingManager.TimingSyncStartTime, "22:00", group);
            setting.SetParameterModelByKey(CentralSyncSettingManager.TimingSyncEndTime, "12:00", group);
            UseStore("S404");
            // Store S404 has no folder on the server, so the upload is refused, nothing is counted
            // and the record stays pending.
            Assert.Equal(0, ShopManager.SyncWebRecords(now));
            Assert.Equal(1L, Pending());

            UseStore("S1");
            Assert.Equal(1, ShopManager.SyncWebRecords(now));
            Assert.Equal(0L, Pending());

            AddRecord("T2", 0, DateTime.Now);
            setting.SetParameterModelByKey(CentralSyncSettingManager.SyncDataMode, CentralSyncSettingManager.RightNowSyncDataMode, group);
            // In right-now mode the window is ignored: 18:00 lies outside 22:00 to 12:00, yet the
            // record is sent.
            Assert.Equal(1, ShopManager.SyncWebRecords(new DateTime(2026, 1, 1, 18, 0, 0)));
            Assert.Equal(0L, Pending());
        }

        [Fact]
        public void OldRecords_AreDeletedAfterTheKeepDays_AndKeptWhenNoneAreSet()
        {
            // K1 is 11 days old and already sent; K2 is 1 day old and pending.
            AddRecord("K1", 1, DateTime.Now.AddDays(-11));
            AddRecord("K2", 0, DateTime.Now.AddDays(-1));

            // With no keep days set, nothing is deleted.
            Assert.Equal(0, WebUploadRecordManager.Instance.DeleteExpiredRecords(DateTime.Now));
            FrontOfficeParameterSettingManager.Instance.SetParameterModelByKey(CentralSyncSettingManager.KeepDays, "10",
                FrontOfficeParameterSettingModel.Key_Common);
            // With 10 keep days, K1 at 11 days is past the limit and deleted, while K2 at 1 day
            // stays.
            Assert.Equal(1, WebUploadRecordManager.Instance.DeleteExpiredRecords(DateTime.Now));
            Assert.Equal("K2", DatabaseFixture.Scalar("SELECT v_bill_no FROM web_sjscjl"));
        }
    }
}
