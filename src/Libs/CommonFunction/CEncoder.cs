using DraneTix.Common;

namespace ZENRARENCommonFunction.Common
{
    public static class CEncoder
    {
        /// <summary>
        /// 解码（程序自己的字符串编码 AesHelper）
        /// </summary>
        public static string Decode(string text)
        {
            return AesHelper.AesDecrypt(text);
        }
    }
}
