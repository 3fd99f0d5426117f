// Stand-in: the cloud object storage of the head office. The real service is not here; this
// class keeps the objects as files under the folder of the setting OSSRoot (relative paths are
// taken from the program folder), keyed by their path below it.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZENRARENCommonFunction.Log;
using ZenrarenDatabaseEntityFunction;

namespace ZENRARENCommonFunction.Common
{
    public class OSSFileInfo
    {
        /// <summary>
        /// 文件名（不含扩展名）
        /// </summary>
        public string FileName { get; set; }

        public string FileKey { get; set; }
    }

    public static class OSSClientHelper
    {
        public delegate void DownloadCallBackDelegate(string key, string localFile, decimal progress);

        private static string GetPath(string key)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["OSSRoot"] ?? "", key);
        }

        /// <summary>
        /// 前缀所在目录中文件名不晚于前缀末尾时间的对象，新的在前，最多 max 个
        /// </summary>
        public static List<OSSFileInfo> GetOSSFiles(int max, string keyPrefix)
        {
            int index = keyPrefix.LastIndexOf('/');
            string folder = keyPrefix.Substring(0, index + 1);
            string bound = keyPrefix.Substring(index + 1);
            string path = GetPath(folder);
            if (!Directory.Exists(path))
            {
                return new List<OSSFileInfo>();
            }
            return Directory.GetFiles(path)
                .Select(f => new OSSFileInfo { FileName = Path.GetFileNameWithoutExtension(f), FileKey = folder + Path.GetFileName(f) })
                .Where(f => string.CompareOrdinal(f.FileName, bound) <= 0)
                .OrderByDescending(f => f.FileName, StringComparer.Ordinal)
                .Take(max)
                .ToList();
        }

        /// <summary>
        /// 读取对象中的版本信息，没有时为空的模型
        /// </summary>
        public static DataBaseBackupModel GetOSSDataBackModel(string key)
        {
            string path = GetPath(key);
            if (!File.Exists(path))
            {
                return new DataBaseBackupModel();
            }
            return JsonConvert.DeserializeObject<DataBaseBackupModel>(File.ReadAllText(path)) ?? new DataBaseBackupModel();
        }

        /// <summary>
        /// 后台下载对象到本地文件，报告进度到 100，失败报告 -1
        /// </summary>
        public static void DownloadOSSFile(string key, string localFile, DownloadCallBackDelegate callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    using (FileStream source = File.OpenRead(GetPath(key)))
                    using (FileStream target = File.Create(localFile))
                    {
                        byte[] buffer = new byte[81920];
                        long done = 0;
                        int read;
                        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            target.Write(buffer, 0, read);
                            done += read;
                            if (done < source.Length)
                            {
                                callback(key, localFile, Math.Round(done * 100m / source.Length, 2));
                            }
                        }
                    }
                    callback(key, localFile, 100m);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog(typeof(OSSClientHelper), "下载失败:" + ex.Message);
                    callback(key, localFile, -1m);
                }
            });
        }

        /// <summary>
        /// 把文件存到目录 folder 下，成功返回 true
        /// </summary>
        public static bool UploadFileToOSS(string localFile, string folder)
        {
            try
            {
                string path = GetPath(Path.Combine(folder, Path.GetFileName(localFile)));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Copy(localFile, path, true);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(typeof(OSSClientHelper), "上传失败:" + ex.Message);
                return false;
            }
        }
    }
}
