using System;
using System.IO;

namespace ZENRARENCommonFunction.Log
{
    /// <summary>
    /// 日志：每天一个文件，写在程序目录的 Log 文件夹
    /// </summary>
    public static class LogHelper
    {
        private static readonly object _Lock = new object();

        /// <summary>
        /// 写一行带时间的信息日志
        /// </summary>
        /// <param name="source">来源，类型或名称</param>
        /// <param name="message">内容</param>
        public static void WriteInfoLog(object source, string message)
        {
            try
            {
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + source + "] " + message + Environment.NewLine;
                lock (_Lock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"), line);
                }
            }
            catch
            {
            }
        }
    }
}
