/*
 * Runs the data-manager calls that the repair, front-office settings and maintenance windows make
 * against the shared test database, and checks what each write leaves behind. The tests seed rows
 * with raw SQL and change them through the manager singletons. They read back through both the
 * managers and DatabaseFixture.Scalar, then put shared rows back as they found them, because every
 * class in the collection uses one database. The ini test needs no database and so stands outside
 * the collection.
 */
using System;
using System.IO;
using ZENRARENCommonFunction.Common;
using ZenrarenBusinessFunction.BLL.CentralSyncSetting;
using ZenrarenControlComponentLib.Windows.Setting;
using ZenrarenDatabaseEntityFunction;
using ZenrarenDatabaseEntityFunction.BLL.App;
using ZenrarenDatabaseEntityFunction.BLL.BaseDataManagement;
using ZenrarenDatabaseEntityFunction.BLL.FrontSettingManagement;
using ZenrarenDatabaseEntityFunction.BLL.SystemManagement;
using ZenrarenDatabaseEntityFunction.Common;
using ZenrarenDatabaseEntityFunction.Models.FrontSettingManagement;
using Xunit;

namespace DraneTix.Tests
{
    /// <summary>
    /// Shares the one server from DatabaseFixture, and is run one class at a time with the other
    /// classes that use that database.
    /// </summary>
    [Collection("Database")]
    public class DataManagerTests
    {
        [Fact]
        public void ReleaseHandAndRoom_AsRepairViewDoes_ResetsThemAndWritesALog()
        {
            // Seeds hand H9 as in use, with status 2, an order number, amounts and room links, so
            // that each reset field starts from a value other than its cleared one.
            DatabaseFixture.Execute("INSERT INTO base_hand_info (v_no, i_status, v_dd_no, f_dd_money, f_room_money, i_room_pk, i_guest_room_pk, v_zuhao_no, v_room_no) " +
                                    "VALUES ('H9', 2, 'DD1', 10, 20, 3, 4, 'Z1', '301')");
            DatabaseFixture.Execute("INSERT INTO base_room_info (v_no, v_name, i_status, v_dd_no, f_dd_money) VALUES ('R9', '房9', 5, 'DD2', 30)");
            // Empties the log so that the later Scalar can only find the row written by this test.
            DatabaseFixture.Execute("DELETE FROM sys_logger_info");

            base_hand_info hand = HandManager.Instance.GetHandInfoModelByNo("H9");
            Assert.Equal(2, hand.i_status);
            // Clears the same fields, in the same way, as the repair view's release does before
            // saving the hand.
            hand.i_status = 0;
            hand.v_dd_no = "";
            hand.f_dd_money = 0;
            hand.f_room_money = 0;
            hand.i_room_pk = 0;
            hand.i_guest_room_pk = 0;
            hand.v_zuhao_no = "";
            hand.v_room_no = "";
            Assert.True(HandManager.Instance.UpdateHand(hand));
            Assert.True(LoggerAndDataBackupManager.Instance.AddSystemLog(1, 0, "手牌强制解挂", "手牌：H9", 0));

            base_room_Info room = RoomInfoManager.Instance.GetRoomInfoModel("R9");
            Assert.Equal("房9", room.v_name);
            room.i_status = 0;
            room.v_dd_no = "";
            room.f_dd_money = 0;
            Assert.True(RoomInfoManager.Instance.UpdateRoomInfo(room));

            hand = HandManager.Instance.GetHandInfoModelByNo("H9");
            // Assert.Equal on object arrays compares each boxed element with Equals, so the
            // literals must have the property types. The amounts are given as 0m, because a boxed
            // int 0 does not equal a boxed decimal 0.
            Assert.Equal(new object[] { 0, "", 0m, 0m, 0, 0, "", "" },
                new object[] { hand.i_status, hand.v_dd_no, hand.f_dd_money, hand.f_room_money, hand.i_room_pk, hand.i_guest_room_pk, hand.v_zuhao_no, hand.v_room_no });
            room = RoomInfoManager.Instance.GetRoomInfoModel("R9");
            Assert.Equal(new object[] { 0, "", 0m }, new object[] { room.i_status, room.v_dd_no, room.f_dd_money });
            // Matching on a non-null create time requires AddSystemLog to stamp the row it writes.
            Assert.Equal("手牌强制解挂", DatabaseFixture.Scalar("SELECT v_title FROM sys_logger_info WHERE dt_create_time IS NOT NULL"));
            // An unknown hand or room number gives null rather than an exception.
            Assert.Null(HandManager.Instance.GetHandInfoModelByNo("NOPE"));
            Assert.Null(RoomInfoManager.Instance.GetRoomInfoModel("NOPE"));
        }

        [Fact]
        public void SyncSettings_ReadBackAfterSaving_AndASecondSaveUpdates()
        {
            FrontOfficeParameterSettingManager manager = FrontOfficeParameterSettingManager.Instance;
            string group = FrontOfficeParameterSettingModel.Key_Common;
            // With the table emptied, a key that has never been saved reads back as an empty
            // string, not null.
            DatabaseFixture.Execute("DELETE FROM front_office_parameter");
            Assert.Equal("", manager.GetParameterValueByKey(CentralSyncSettingManager.SyncDataMode, group));

            Assert.True(manager.SetParameterModelByKey(CentralSyncSettingManager.SyncDataMode, CentralSyncSettingManager.RightNowSyncDataMode, group));
            // Saving the same key a second time must update the existing row. The count of one
            // further down shows that no second row was inserted.
            Assert.True(manager.SetParameterModelByKey(CentralSyncSettingManager.SyncDataMode, CentralSyncSettingManager.TimingSyncDataMode, group));
            Assert.True(manager.SetParameterModelByKey(CentralSyncSettingManager.TimingSyncStartTime, "08:00", group));
            Assert.True(manager.SetParameterModelByKey(CentralSyncSettingManager.TimingSyncEndTime, "20:30", group));
            Assert.True(manager.SetParameterModelByKey(CentralSyncSettingManager.KeepDays, "30", group));

            Assert.Equal(CentralSyncSettingManager.TimingSyncDataMode, manager.GetParameterValueByKey(CentralSyncSettingManager.SyncDataMode, group));
            Assert.Equal("08:00", manager.GetParameterValueByKey(CentralSyncSettingManager.TimingSyncStartTime, group));
            Assert.Equal("20:30", manager.GetParameterValueByKey(CentralSyncSettingManager.TimingSyncEndTime, group));
            Assert.Equal("30", manager.GetParameterValueByKey(CentralSyncSettingManager.KeepDays, group));
            // Values are kept per group, so the same key in another group still reads as empty.
            Assert.Equal("", manager.GetParameterValueByKey(CentralSyncSettingManager.KeepDays, "OtherGroup"));
            Assert.Equal(1L, Convert.ToInt64(DatabaseFixture.Scalar("SELECT COUNT(*) FROM front_office_parameter WHERE v_key = @p0", CentralSyncSettingManager.SyncDataMode)));
            // Removes the settings again, so that other tests see an empty parameter table.
            DatabaseFixture.Execute("DELETE FROM front_office_parameter");
        }

        [Fact]
        public void MaintainToolsLoad_ReadsTheShopRowTheBellSettingsAndTheDatabase()
        {
            DatabaseFixture.Execute("DELETE FROM sys_shop_reg_info");
            // With no shop row, GetShopInfoModel returns null.
            Assert.Null(SoftShopManagement.Instance.GetShopInfoModel());
            // The bell_setting rows are expected to be seeded with 0 when the database is
            // initialised. The same key under another group gives null.
            Assert.Equal("0", ClockTelegraphManager.Instance.jccsIsExistDataByKeyModel("v_bell_device_enable", "bell_setting").v_value);
            Assert.Null(ClockTelegraphManager.Instance.jccsIsExistDataByKeyModel("v_bell_device_enable", "other"));
            Assert.True(new MySqlHelper().HasVipDataBaseExits());

            // Sets every bell_setting row to 1, then reads a different key, and sets them all back
            // to 0 for the other tests on the shared database.
            DatabaseFixture.Execute("UPDATE base_jccs SET v_value = '1' WHERE v_group = 'bell_setting'");
            Assert.Equal("1", ClockTelegraphManager.Instance.jccsIsExistDataByKeyModel("v_bell_device_config", "bell_setting").v_value);
            DatabaseFixture.Execute("UPDATE base_jccs SET v_value = '0' WHERE v_group = 'bell_setting'");
        }

        [Fact]
        public void ShopRowAndConnectionVersion_ReadAndUpdate()
        {
            DatabaseFixture.Execute("DELETE FROM sys_shop_reg_info");
            // The shop row E1/S1 has the same enterprise and shop numbers that the cloud tests use
            // for their folder.
            DatabaseFixture.Execute("INSERT INTO sys_shop_reg_info (v_enterprise_id, v_shop_no, v_reg_code) VALUES ('E1', 'S1', '')");

            sys_shop_reg_info shop = SoftShopManagement.Instance.GetShopInfoModel();
            Assert.Equal("E1/S1", shop.v_enterprise_id + "/" + shop.v_shop_no);
            sys_connection connection = StartupMangerment.GetConnDate();
            Assert.Equal("1.0.0.0", connection.v_db_version);
            connection.v_db_version = "2.0.0.0";
            Assert.True(StartupMangerment.UpdateConnMySql(connection));
            Assert.Equal("2.0.0.0", StartupMangerment.GetConnDate().v_db_version);

            connection.v_db_version = "1.0.0.0";
            StartupMangerment.UpdateConnMySql(connection);
            DatabaseFixture.Execute("DELETE FROM sys_shop_reg_info");
        }
    }

    /// <summary>
    /// Uses only an ini file in its own temporary folder, so it needs no collection and may run
    /// alongside the database tests.
    /// </summary>
    public class BellDeviceConfigTests
    {
        [Fact]
        public void DeviceConfig_IsWrittenToAndReadBackFromTheIniFile_KeyedBySection()
        {
            // The GUID folder keeps this file apart from the program's own config and from other
            // runs.
            string iniPath = Path.Combine(Path.GetTempPath(), "zr" + Guid.NewGuid().ToString("N"), DAndOConfig.SourceDataConfigPath);
            IniFileManager writer = new IniFileManager(iniPath);
            writer.iniWriteValue(DAndOConfig.NetWorkSection, DAndOConfig.JZSection, "192.168.1.10");
            writer.iniWriteValue(DAndOConfig.NetWorkSection, DAndOConfig.FWQPortSection, "8080");
            writer.iniWriteValue(DAndOConfig.DownloadTypeSection, DAndOConfig.DownloadTypeIndex, DAndOConfig.FPSConnectType);
            // Writing the same section and key again replaces the earlier address, which is why
            // .11 is the value read back.
            writer.iniWriteValue(DAndOConfig.NetWorkSection, DAndOConfig.JZSection, "192.168.1.11");

            // A second instance does the reading, so the values checked come from the file and not
            // from the writer object.
            IniFileManager reader = new IniFileManager(iniPath);
            Assert.Equal("192.168.1.11", reader.iniReadValue(DAndOConfig.NetWorkSection, DAndOConfig.JZSection));
            Assert.Equal("8080", reader.iniReadValue(DAndOConfig.NetWorkSection, DAndOConfig.FWQPortSection));
            Assert.Equal(DAndOConfig.FPSConnectType, reader.iniReadValue(DAndOConfig.DownloadTypeSection, DAndOConfig.DownloadTypeIndex));
            // A key that exists only in another section reads as empty, and so does a key that was
            // never written.
            Assert.Equal("", reader.iniReadValue(DAndOConfig.DownloadTypeSection, DAndOConfig.JZSection));
            Assert.Equal("", reader.iniReadValue(DAndOConfig.NetWorkSection, DAndOConfig.YMSection));
            Directory.Delete(Path.GetDirectoryName(iniPath), true);
        }
    }
}
