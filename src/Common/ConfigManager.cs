/*
 * Reads and writes appSettings entries of the running executable's configuration file, saving each
 * change to disk. One eagerly created instance is exposed through Instance and holds the
 * Configuration opened once in its constructor, so all reads and writes through it share that
 * object.
 */
using System.Configuration;

namespace DraneTix.Common
{
    public class ConfigManager
    {
        private static ConfigManager instance = new ConfigManager();

        private Configuration config;

        public ConfigManager()
        {
            // ConfigurationUserLevel.None opens the application's own exe configuration rather
            // than a per-user file.
            this.config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        }

        public static ConfigManager Instance
        {
            get
            {
                return instance;
            }
        }

        public string GetSettingValueByKey(string key)
        {
            if (string.IsNullOrEmpty(key)) return "";

            if (config == null || config.AppSettings == null) return "";

            string returnValue = "";

            // Any missing key, whatever its name, gets this same default written to the file and
            // returned, so the next read finds it instead of creating it again.
            if (config.AppSettings.Settings[key] == null)
            {
                CreateSetting(key, "1$127.0.0.1$3322$TCP"); // 添加第一个服务器端口
                returnValue = "1$127.0.0.1$3322$TCP";
            }
            else
            {
                returnValue = config.AppSettings.Settings[key].Value;
            }

            return returnValue;
        }

        public void SetSettingValue(string key, string value)
        {
            if (config == null || config.AppSettings == null) return;

            if (config.AppSettings.Settings[key] == null)
            {
                CreateSetting(key, value);
                return;
            }

            config.AppSettings.Settings[key].Value = value;
            // Saving only modified sections and then refreshing appSettings lets later
            // ConfigurationManager.AppSettings reads see the new value rather than a cached one.
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Both callers check config and AppSettings for null and that the key is absent before
        /// calling.
        /// </summary>
        private void CreateSetting(string key, string value)
        {
            config.AppSettings.Settings.Add(key, value);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }        
    }
}
