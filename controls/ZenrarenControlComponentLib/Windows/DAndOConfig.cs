using System.Configuration;

namespace ZenrarenControlComponentLib.Windows.Setting
{
    /// <summary>
    /// 报铃设备配置：INI 文件、节点名称与下载方式
    /// </summary>
    public static class DAndOConfig
    {
        /// <summary>
        /// 相对程序目录的 INI 文件
        /// </summary>
        public static string SourceDataConfigPath = "DAndOConfig.ini";

        public const string NetWorkSection = "NetWork";
        public const string JZSection = "JZ";
        public const string YMSection = "YM";
        public const string WGSection = "WG";
        public const string FWQSection = "FWQ";
        public const string FWQPortSection = "FWQPort";

        public const string DownloadTypeSection = "DownloadType";
        public const string DownloadTypeIndex = "Type";
        public const string SourceDownloadType = "Source";
        public const string FPSConnectType = "FPS";

        /// <summary>
        /// 设备序列号（设置 BellSerailNum）
        /// </summary>
        public static string BellSerailNum
        {
            get { return ConfigurationManager.AppSettings["BellSerailNum"] ?? ""; }
        }
    }
}
