using System.Runtime.InteropServices;

namespace ZENRARENCommonFunction.Core
{
    public static class Win32API
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// 阻止（true）或恢复（false）系统休眠与关闭显示器
        /// </summary>
        public static void PreventForCurrentThread(bool prevent)
        {
            if (prevent)
            {
                SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
            }
            else
            {
                SetThreadExecutionState(ES_CONTINUOUS);
            }
        }
    }
}
