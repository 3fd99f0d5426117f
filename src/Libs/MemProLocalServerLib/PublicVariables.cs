/*
 * Holds process-wide state for the local server: the version manager, the main window handle, the
 * initialisation status text and the employee work-state dictionary. All of these are mutable
 * static fields with no locking. The status text stays empty unless initialisation is under way,
 * and the dictionary stays null until ApplyClockRecords creates it. Alongside this state are small
 * helpers: one reads the edition and program version, one pumps the dispatcher queue, and one
 * splits a key=value licence string into a settings write.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows.Threading;
using ZenrarenDatabaseEntityFunction.VersionManager;

namespace ZenrarenMemProLocalServerLib.StaticVariables
{
    /// <summary>
    /// 服务端的静态变量
    /// </summary>
    public static class PublicVariables
    {
        /// <summary>
        /// Created once when the class is first used, and shared by every caller.
        /// </summary>
        public static SoftVersionManage VersionManage = new SoftVersionManage();

        /// <summary>
        /// 主窗口句柄
        /// </summary>
        public static IntPtr ContextHandle = IntPtr.Zero;

        /// <summary>
        /// 服务端初始化状态，提供给调用方
        /// </summary>
        public static string ServerInitStausStr = "";

        /// <summary>
        /// 员工工号 → 工作状态
        /// </summary>
        public static Dictionary<string, int> CurrentServerWorkUserDic = null;
    }
}

namespace ZenrarenDatabaseEntityFunction.VersionManager
{
    /// <summary>
    /// 软件版本（设置 SoftVersion）与程序版本
    /// </summary>
    public class SoftVersionManage
    {
        public SoftVersionType CurrentSoftVersion
        {
            get
            {
                SoftVersionType type;
                // The TryParse result is ignored; when parsing fails, type keeps value 0, which is
                // the first SoftVersionType member.
                Enum.TryParse(ConfigurationManager.AppSettings["SoftVersion"], out type);
                return type;
            }
        }

        public string CurrentVersion
        {
            get { return typeof(SoftVersionManage).Assembly.GetName().Version.ToString(); }
        }
    }
}

namespace ZenrarenMemProLocalServerLib.Common
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// 处理一次当前线程的消息队列
        /// </summary>
        public static void DoEvents()
        {
            // The frame's Continue flag ends the nested loop started by PushFrame below.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(f =>
                {
                    ((DispatcherFrame)f).Continue = false;
                    return null;
                }), frame);
            // Runs a nested message loop until the Background callback clears Continue, so queued
            // work of higher priority runs first.
            Dispatcher.PushFrame(frame);
        }
    }

    public static class ConfigManager
    {
        /// <summary>
        /// 保存授权状态，格式 “键=值”
        /// </summary>
        public static void SetSoftLicensStatus(string keyValue)
        {
            // Splits at the first '=', so "a=b=c" stores key "a" with value "b=c"; a string
            // without '=' gives index -1, and Substring(0, -1) throws.
            int index = keyValue.IndexOf('=');
            DraneTix.Common.ConfigManager.Instance.SetSettingValue(keyValue.Substring(0, index), keyValue.Substring(index + 1));
        }
    }
}

namespace ZenrarenMemProLocalServerLib.Model
{
    /// <summary>
    /// 商家注册信息解码后的内容
    /// </summary>
    public class GetShopInfoResModel
    {
        public string webStatus { get; set; }
        public string openBak { get; set; }
    }
}
