using System;
using System.Linq;
using ZENRARENCommonFunction.Log;
using ZenrarenDatabaseEntityFunction.Common;

namespace ZenrarenDatabaseEntityFunction.BLL.BaseDataManagement
{
    /// <summary>
    /// 手牌
    /// </summary>
    public class HandManager
    {
        private static HandManager instance = new HandManager();

        public static HandManager Instance
        {
            get { return instance; }
        }

        public base_hand_info GetHandInfoModelByNo(string handNo)
        {
            try
            {
                return MySqlHelper.Query<base_hand_info>("SELECT * FROM base_hand_info WHERE v_no = @p0 LIMIT 1", handNo).FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(HandManager), "读取手牌失败:" + ex.Message);
                return null;
            }
        }

        public bool UpdateHand(base_hand_info model)
        {
            try
            {
                return MySqlHelper.Execute("UPDATE base_hand_info SET i_status = @p0, v_dd_no = @p1, f_dd_money = @p2, f_room_money = @p3, " +
                                           "i_room_pk = @p4, i_guest_room_pk = @p5, v_zuhao_no = @p6, v_room_no = @p7 WHERE i_id = @p8",
                    model.i_status, model.v_dd_no, model.f_dd_money, model.f_room_money, model.i_room_pk, model.i_guest_room_pk,
                    model.v_zuhao_no, model.v_room_no, model.i_id) > 0;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(HandManager), "更新手牌失败:" + ex.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// 房间
    /// </summary>
    public class RoomInfoManager
    {
        private static RoomInfoManager instance = new RoomInfoManager();

        public static RoomInfoManager Instance
        {
            get { return instance; }
        }

        public base_room_Info GetRoomInfoModel(string roomNo)
        {
            try
            {
                return MySqlHelper.Query<base_room_Info>("SELECT * FROM base_room_info WHERE v_no = @p0 LIMIT 1", roomNo).FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(RoomInfoManager), "读取房间失败:" + ex.Message);
                return null;
            }
        }

        public bool UpdateRoomInfo(base_room_Info model)
        {
            try
            {
                return MySqlHelper.Execute("UPDATE base_room_info SET i_status = @p0, v_dd_no = @p1, f_dd_money = @p2 WHERE i_id = @p3",
                    model.i_status, model.v_dd_no, model.f_dd_money, model.i_id) > 0;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(RoomInfoManager), "更新房间失败:" + ex.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// 基础参数（报铃设置等）
    /// </summary>
    public class ClockTelegraphManager
    {
        private static ClockTelegraphManager instance = new ClockTelegraphManager();

        public static ClockTelegraphManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 按键与分组取参数，没有时为 null；数据库出错时抛出异常
        /// </summary>
        public base_jccs jccsIsExistDataByKeyModel(string key, string group)
        {
            return MySqlHelper.Query<base_jccs>("SELECT v_key, v_group, v_value FROM base_jccs WHERE v_key = @p0 AND v_group = @p1",
                key, group).FirstOrDefault();
        }
    }

    /// <summary>
    /// 客户端站点
    /// </summary>
    public class ClientSiteManager
    {
        private static ClientSiteManager instance = new ClientSiteManager();

        public static ClientSiteManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 站点 MAC 统一为大写、以“-”分隔
        /// </summary>
        public int ModifyMacTransformationZhanDian()
        {
            return MySqlHelper.Execute("UPDATE sys_client_site SET v_mac = UPPER(REPLACE(v_mac, ':', '-')) WHERE v_mac IS NOT NULL");
        }
    }
}

namespace ZenrarenDatabaseEntityFunction.BLL.FrontSettingManagement
{
    /// <summary>
    /// 前台参数（键、分组、值）
    /// </summary>
    public class FrontOfficeParameterSettingManager
    {
        private static FrontOfficeParameterSettingManager instance = new FrontOfficeParameterSettingManager();

        public static FrontOfficeParameterSettingManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 参数值，没有或读取失败时为空串
        /// </summary>
        public string GetParameterValueByKey(string key, string group)
        {
            try
            {
                object value = MySqlHelper.Scalar(true, "SELECT v_value FROM front_office_parameter WHERE v_key = @p0 AND v_group = @p1", key, group);
                return value == null || value == DBNull.Value ? "" : value.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(FrontOfficeParameterSettingManager), "读取参数失败:" + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// 新增或更新参数
        /// </summary>
        public bool SetParameterModelByKey(string key, string value, string group)
        {
            try
            {
                MySqlHelper.Execute("INSERT INTO front_office_parameter (v_key, v_group, v_value) VALUES (@p0, @p1, @p2) " +
                                    "ON DUPLICATE KEY UPDATE v_value = @p2", key, group, value);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(FrontOfficeParameterSettingManager), "保存参数失败:" + ex.Message);
                return false;
            }
        }
    }
}

namespace ZenrarenDatabaseEntityFunction.BLL.BillsManagement
{
    /// <summary>
    /// 账单
    /// </summary>
    public class BillsManager
    {
        private static BillsManager instance = new BillsManager();

        public static BillsManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 第一张账单至今的天数，没有账单时为 0
        /// </summary>
        public int GetTableUserDays()
        {
            object first = MySqlHelper.Scalar(true, "SELECT MIN(dt_create_time) FROM bill_info");
            if (first == null || first == DBNull.Value)
            {
                return 0;
            }
            return (DateTime.Now - Convert.ToDateTime(first)).Days;
        }

        /// <summary>
        /// 没有押金的账单押金置 0
        /// </summary>
        public int UpdateBillsDepositForDBUpdate()
        {
            return MySqlHelper.Execute("UPDATE bill_info SET f_deposit = 0 WHERE f_deposit IS NULL");
        }
    }
}

namespace ZenrarenBusinessFunction.BLL.CentralSyncSetting
{
    /// <summary>
    /// 数据同步设置的参数键与同步方式
    /// </summary>
    public static class CentralSyncSettingManager
    {
        public const string SyncDataMode = "SyncDataMode";
        public const string RightNowSyncDataMode = "RightNow";
        public const string TimingSyncDataMode = "Timing";
        public const string TimingSyncStartTime = "TimingSyncStartTime";
        public const string TimingSyncEndTime = "TimingSyncEndTime";
        public const string KeepDays = "KeepDays";
    }
}
