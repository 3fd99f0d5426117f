/*
 * Keeps one instance of the local service per software version by means of a named, system-wide
 * event. IsLocalServiceContinue adds a version-specific suffix to the base name, then opens or
 * creates the event. A later instance finds the event already present, signals it and gets false.
 * The first instance, after that call, can pass a callback to SetLocalServiceCallback, which runs
 * each time a later instance signals.
 */
using System.Threading;
using ZenrarenDatabaseEntityFunction.VersionManager;
using ZenrarenMemProLocalServerLib.StaticVariables;

namespace DraneTix.Common
{
    /// <summary>
    /// 对应用程序进行标记
    /// 保证应用程序只能启动一个实例
    /// </summary>
    public static class SingleInstance
    {
        #region 防止程序重复运行 以及其它事件
        /// <summary>
        /// 对应用程序进行标记,判断其是否已经存在
        /// </summary>
        private static EventWaitHandle programStarted;
        public static EventWaitHandle LocalServiceProgramStarted
        {
            get { return programStarted; }
            set { programStarted = value; }
        }
        /// <summary>
        /// Appended to in place, so each call to IsLocalServiceContinue adds another suffix;
        /// versions with no case keep the base name.
        /// </summary>
        public static string backExeName = "TzxMemProLocalServerService";

        /// <summary>
        /// 判定是否第一次启动
        /// </summary>
        /// <returns></returns>
        public static bool IsLocalServiceContinue()
        {
            switch (PublicVariables.VersionManage.CurrentSoftVersion)
            {
                case SoftVersionType.TzxMemProLocalGStore:
                    backExeName += "ServiceGStore";
                    break;
                case SoftVersionType.TzxMemProLocalGStoreRestaurant:
                    backExeName += "ServiceGStoreRestaurant";
                    break;
                case SoftVersionType.TzxMemProLocalHSJL:
                    backExeName += "ServiceHSJL";
                    break;
                case SoftVersionType.TzxMemProLocalLdlm:
                    backExeName += "ServiceLdlm";
                    break;
                case SoftVersionType.TzxMemProLocalMyJL:
                    backExeName += "ServiceMyJL";
                    break;
                case SoftVersionType.TzxMemMqsm:
                    backExeName += "ServiceMqsm";
                    break;
            }
            bool createdNew;
            // Starts unsignaled; AutoReset means each Set releases one waiter and then resets
            // itself.
            LocalServiceProgramStarted = new EventWaitHandle(false,
                                            EventResetMode.AutoReset, backExeName, out createdNew);
            if (!createdNew)
            {
                // Wakes the first instance's registered wait so it can react to the second launch.
                LocalServiceProgramStarted.Set();//通知线程执行跳出动作
            }
            //判定是否连续运行
            return createdNew;
        }
        /// <summary>
        /// 线程等待事件回调
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        public static void SetLocalServiceCallback(WaitOrTimerCallback callback, object state)
        {
            // A timeout of -1 waits without limit, and executeOnlyOnce false keeps the wait
            // registered after each signal; programStarted must already be set by
            // IsLocalServiceContinue.
            ThreadPool.RegisterWaitForSingleObject(programStarted, callback, state, -1, false);
        }
        #endregion
    }
}
