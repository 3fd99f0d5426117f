/*
 * Wraps the application settings that the database layer reads and writes: the initialised flag,
 * the database folder, the server port and the server account. It also builds the web-site address
 * for the current environment. Every read goes through GetSetting and every write through
 * ConfigManager.Instance, so a value written here is read back from the same store within the same
 * run. EnvironmentHelper keeps the environment in a mutable static field that defaults to Release.
 * GetWebURLAddress reads that field on every call, so the environment must be set before the
 * address is built.
 */
using System;
using DraneTix.Common;

namespace ZenrarenDatabaseEntityFunction.Common
{
    /// <summary>
    /// 程序设置（appSettings）。程序自己写的设置经 ConfigManager 读回：Mono 保存后不刷新 ConfigurationManager.AppSettings
    /// </summary>
    public static class EfConstantHelper
    {
        private static string GetSetting(string key)
        {
            // All getters in this class go through this one call, so they read the same settings
            // store that the setters below write.
            return ConfigManager.Instance.GetSettingValueByKey(key);
        }

        /// <summary>
        /// 数据库是否已初始化
        /// </summary>
        public static bool GetInitDBStatus()
        {
            // Only the exact text "1" counts as initialised; a missing key, or the "0" written by
            // SetInitDBStatusInvalid, reads as false.
            return GetSetting("InitDBStatus") == "1";
        }

        /// <summary>
        /// FirstInitMySqlDB calls this only after the database has been created and the schema with
        /// base rows applied.
        /// </summary>
        public static void SetInitDBStatus()
        {
            ConfigManager.Instance.SetSettingValue("InitDBStatus", "1");
        }

        /// <summary>
        /// Writes "0" instead of removing the key; GetInitDBStatus then returns false.
        /// </summary>
        public static void SetInitDBStatusInvalid()
        {
            ConfigManager.Instance.SetSettingValue("InitDBStatus", "0");
        }

        /// <summary>
        /// 数据库所在目录，未设置时为程序目录
        /// </summary>
        public static string GetDBPath()
        {
            string path = GetSetting("DBPath");
            // A null or empty setting falls back to the executable's folder, so
            // MySqlDataBaseHelper.DataFolder becomes BaseDirectory\ChronicDB_3.0.1\Data.
            return string.IsNullOrEmpty(path) ? AppDomain.CurrentDomain.BaseDirectory : path;
        }

        /// <summary>
        /// Returns the stored text unparsed, with no default when the key is absent.
        /// </summary>
        public static string GetServerPort()
        {
            return GetSetting("ServerPort");
        }

        public static void SetServerPort(string port)
        {
            ConfigManager.Instance.SetSettingValue("ServerPort", port);
        }

        public static void SetServerAccount(string account)
        {
            ConfigManager.Instance.SetSettingValue("ServerAccount", account);
        }
    }

    public enum EnvironmentType
    {
        Debug,
        Prerelease,
        Release
    }

    /// <summary>
    /// 运行环境与对应的网站地址
    /// </summary>
    public static class EnvironmentHelper
    {
        /// <summary>
        /// Shared by all callers and overwritten by ShopManager.InitWebAPIEnvirment from the
        /// Environment setting.
        /// </summary>
        public static EnvironmentType CurrentEnvironment = EnvironmentType.Release;

        /// <summary>
        /// The host is always localhost; only the path changes with the environment. An environment
        /// not named in the switch gets the bare host with no site path.
        /// </summary>
        public static string GetWebURLAddress()
        {
            string url = "http://localhost";
            switch (EnvironmentHelper.CurrentEnvironment)
            {
                case EnvironmentType.Debug:
                    url += "/XYWebServer";
                    break;
                case EnvironmentType.Prerelease:
                    url += "/XYWebServer_PRE";
                    break;
                case EnvironmentType.Release:
                    url += "/XYWebServer_V3.1";
                    break;
            }
            return url;
        }
    }
}
