/*
 * Removes every ASCII space (U+0020); tabs, full-width spaces and other whitespace are kept.
 */
using System;

namespace MileRia.Util
{
    public static class StringExtention 
    {
        /// <summary>
        /// 把字符串中的半角空格去掉 
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string Compact(this string text) 
        {
            return text.Replace(" ", "");
        }
    }
}
