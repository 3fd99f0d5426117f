// Stand-in: the store's counter devices (access gate, vending deduction machine, audio, staff
// clock board, bell device and its base station). The real devices and their drivers are not
// here; these classes only log, so the program's start-up and configuration code can run.
using System.Collections.Generic;
using System.Linq;
using ZENRARENCommonFunction.Log;

namespace ZenrarenMemProLocalServerLib.AccessGateDeviceManagerment
{
    public static class AccessGateDeviceManager
    {
        public static void InitAccessGateDevice()
        {
            LogHelper.WriteInfoLog(typeof(AccessGateDeviceManager), "门禁设备（替身）[初始化]");
        }
    }
}

namespace ZenrarenMemProLocalServerLib.VendingMachineDevice
{
    public static class VendingAPI
    {
        public static void InitDeductionMachine()
        {
            LogHelper.WriteInfoLog(typeof(VendingAPI), "扣点设备（替身）[初始化]");
        }
    }
}

namespace ZenrarenMemProLocalServerLib.Modules.AudioManager
{
    public static class AudioManagermnet
    {
        public static void InitAudioDevice()
        {
            LogHelper.WriteInfoLog(typeof(AudioManagermnet), "语音设备（替身）[初始化]");
        }
    }
}

namespace ZenrarenMemProLocalServerLib.Modules.EmpMcbManagement
{
    /// <summary>
    /// 员工打卡板：真实设备会把打卡写入 emp_clock_record，替身不写
    /// </summary>
    public static class EmpCommMcbManager
    {
        public static void InitEmpAddClockThread()
        {
            LogHelper.WriteInfoLog(typeof(EmpCommMcbManager), "打卡板（替身）[初始化]");
        }
    }
}

namespace ZenrarenMemProLocalServerLib.BellDeviceManagement
{
    public static partial class BellDeviceManager
    {
        public static void InitBellDevice()
        {
            LogHelper.WriteInfoLog(typeof(BellDeviceManager), "报铃设备（替身）[初始化]");
        }
    }
}

namespace ZenrarenMemProLocalServerLib.DataDownloadHelper
{
    public static class BellDataDownloadManager
    {
        /// <summary>
        /// 基站配置：四个地址（每段后跟 \r）、端口、序列号，各以 \r 结尾。格式正确返回 1，否则返回 0
        /// </summary>
        public static int UpdateJXDBaseStationData(string device)
        {
            List<string> items = (device ?? "").Split('\r').ToList();
            if (items.Count != 19 || items[18] != "")
            {
                return 0;
            }
            int value;
            bool addressesOk = items.Take(16).All(s => int.TryParse(s, out value) && value >= 0 && value <= 255);
            bool portOk = int.TryParse(items[16], out value) && value > 0 && value < 65536;
            int result = addressesOk && portOk && items[17].Length > 0 ? 1 : 0;
            LogHelper.WriteInfoLog(typeof(BellDataDownloadManager), "基站配置（替身）结果:" + result);
            return result;
        }
    }
}
