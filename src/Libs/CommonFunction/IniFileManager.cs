using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZENRARENCommonFunction.Common
{
    /// <summary>
    /// INI 文件读写
    /// </summary>
    public class IniFileManager
    {
        private readonly string _Path;

        public IniFileManager(string path)
        {
            _Path = path;
        }

        /// <summary>
        /// 读取节点下的键值，没有时返回空串
        /// </summary>
        public string iniReadValue(string section, string key)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, section, key);
            if (index < 0)
            {
                return "";
            }
            string line = lines[index];
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// 写入节点下的键值，节点或键不存在时新建
        /// </summary>
        public void iniWriteValue(string section, string key, string value)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, section, key);
            if (index >= 0)
            {
                lines[index] = key + "=" + value;
            }
            else
            {
                int sectionIndex = lines.FindIndex(l => l.Trim() == "[" + section + "]");
                if (sectionIndex < 0)
                {
                    lines.Add("[" + section + "]");
                    lines.Add(key + "=" + value);
                }
                else
                {
                    lines.Insert(sectionIndex + 1, key + "=" + value);
                }
            }
            string folder = Path.GetDirectoryName(_Path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllLines(_Path, lines, Encoding.UTF8);
        }

        private List<string> ReadLines()
        {
            return File.Exists(_Path) ? new List<string>(File.ReadAllLines(_Path, Encoding.UTF8)) : new List<string>();
        }

        private static int FindKey(List<string> lines, string section, string key)
        {
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = line == "[" + section + "]";
                }
                else if (inSection && line.Contains("=") && line.Substring(0, line.IndexOf('=')).Trim() == key)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
