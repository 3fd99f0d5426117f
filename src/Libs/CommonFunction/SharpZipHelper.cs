using ICSharpCode.SharpZipLib.Zip;

namespace ZENRARENCommonFunction.Common
{
    public static class SharpZipHelper
    {
        /// <summary>
        /// 解压 zip 文件到目录
        /// </summary>
        /// <param name="overWrite">是否覆盖已存在的文件</param>
        public static void UnZip(string zipFile, string targetDirectory, bool overWrite)
        {
            new FastZip().ExtractZip(zipFile, targetDirectory,
                overWrite ? FastZip.Overwrite.Always : FastZip.Overwrite.Never, null, null, null, true);
        }
    }
}
