using System.Windows;

namespace DraneTix.Modules.StaticVariables
{
    /// <summary>
    /// application的静态变量
    /// </summary>
    public class PublicVariables
    {
        /// <summary>
        /// 记录当前日志界面所在的window
        /// </summary>
        public static Window CurrentLogWindow = null;

        /// <summary>
        /// 是否存在启动时的系统错误，比如服务端口启动冲突等等
        /// </summary>
        public static bool ServerRuningError = false;

        /// <summary>
        /// 是否启用数据库云端实时备份
        /// </summary>
        public static bool IsNeedDataCloudBackup = false;
    }
}
