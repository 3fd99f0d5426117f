/*
 * Plain data classes and shared constants for the database layer. MySqlHelper.Query<T> fills these
 * classes by matching each result column name to a property name exactly through reflection. The
 * prefixed property names must therefore match the table columns letter for letter, or the value
 * is silently skipped. Besides the entities, the file holds the database name and port used by
 * every connection string and server command line, the edition enum parsed from the SoftVersion
 * setting, and the key of the common front-office parameter group.
 */
namespace ZenrarenDatabaseEntityFunction
{
    /// <summary>
    /// 商家注册信息
    /// </summary>
    public class sys_shop_reg_info
    {
        public int i_id { get; set; }
        public string v_enterprise_id { get; set; }
        public string v_shop_no { get; set; }
        public string v_reg_code { get; set; }
    }

    /// <summary>
    /// 数据库连接与版本
    /// </summary>
    public class sys_connection
    {
        public int i_id { get; set; }
        public string v_db_version { get; set; }
    }

    /// <summary>
    /// 手牌
    /// </summary>
    public class base_hand_info
    {
        public int i_id { get; set; }
        public string v_no { get; set; }
        public int i_status { get; set; }
        public string v_dd_no { get; set; }
        public decimal f_dd_money { get; set; }
        public decimal f_room_money { get; set; }
        public int i_room_pk { get; set; }
        public int i_guest_room_pk { get; set; }
        public string v_zuhao_no { get; set; }
        public string v_room_no { get; set; }
    }

    /// <summary>
    /// 房间
    /// </summary>
    public class base_room_Info
    {
        public int i_id { get; set; }
        public string v_no { get; set; }
        public string v_name { get; set; }
        public int i_status { get; set; }
        public string v_dd_no { get; set; }
        public decimal f_dd_money { get; set; }
    }

    /// <summary>
    /// 基础参数（键、分组、值）
    /// </summary>
    public class base_jccs
    {
        /// <summary>
        /// BellDeviceManager looks rows up by key and group and compares v_value as text, treating
        /// "1" as enabled.
        /// </summary>
        public string v_key { get; set; }
        public string v_group { get; set; }
        public string v_value { get; set; }
    }

    /// <summary>
    /// 云端备份的版本信息
    /// </summary>
    public class DataBaseBackupModel
    {
        public string CloudVersion { get; set; }
        public string CleintVersion { get; set; }
        public string LocalVersion { get; set; }
    }
}

namespace ZenrarenDatabaseEntityFunction.ConfigManagment
{
    /// <summary>
    /// These values are used in the connection strings, on the server's --port argument and on the
    /// restore client's -P argument, so changing one moves all of them together.
    /// </summary>
    public static class DatabaseConfig
    {
        /// <summary>
        /// Pasted inside backticks into CREATE and DROP DATABASE, put on the restore client command
        /// line, and passed as a parameter in the SCHEMATA lookup.
        /// </summary>
        public const string STR_DB_NAME = "zenraren";
        public const int STR_DB_PORT = 3307;
    }
}

namespace ZenrarenDatabaseEntityFunction.VersionManager
{
    /// <summary>
    /// 软件版本（设置 SoftVersion）
    /// </summary>
    public enum SoftVersionType
    {
        /// <summary>
        /// Being first, this member has value 0, and SoftVersionManage.CurrentSoftVersion returns
        /// it when the SoftVersion setting is missing or names no member.
        /// </summary>
        社区慢病,
        家医签约,
        健康小屋,
        家医签约门诊版,
        健康小屋体检系统,
        TzxMemProLocalGStore,
        TzxMemProLocalGStoreRestaurant,
        TzxMemProLocalHSJL,
        TzxMemProLocalLdlm,
        TzxMemProLocalMyJL,
        TzxMemMqsm,
        BossStandard,
        BossShopEdition,
        BossHeadQuarters,
        BossFlagship,
        BossProjectCode,
        MYF,
        HYLocal,
        HYLocalShop,
        ZHLocal,
        JCLocal,
        FWYLocal
    }
}

namespace ZenrarenDatabaseEntityFunction.Models.FrontSettingManagement
{
    /// <summary>
    /// Only its constant is used here: ShopManager.SyncWebRecords passes Key_Common as the group
    /// for the sync-mode and time-window lookups.
    /// </summary>
    public class FrontOfficeParameterSettingModel
    {
        /// <summary>
        /// 通用参数分组
        /// </summary>
        public const string Key_Common = "Common";
    }
}
