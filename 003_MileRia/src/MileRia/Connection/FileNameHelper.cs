using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace MileRia.Connection
{
    public class FileNameHelper
    {
        private static Dictionary<string, string> fileNameHistory = new Dictionary<string, string>();
        /// <summary>
        /// Strips the extension, then truncates to 7 characters if any character is non-ASCII or to
        /// 14 otherwise, and adds ".gcode".
        /// </summary>
        public static string GetFileNameToWifiCam(string srcName)
        {
            if (srcName == null)
                return "";

            bool hasUnicode = srcName.Any(c => c >= 128);

            string fileName = Path.GetFileNameWithoutExtension(srcName);

            if (hasUnicode && fileName.Length > 7)
            {
                fileName = fileName.Substring(0, 7);
            }
            else if (!hasUnicode && fileName.Length > 14)
            {
                fileName = fileName.Substring(0, 14);
            }
            return fileName + ".gcode";
        }

        /// <summary>
        /// Builds an 8.3-style name. Empty input or any non-ASCII character gives the fixed
        /// fallback. Names of 8 characters or fewer keep their stem. Longer names take 6 characters of
        /// the stem, with spaces and dots turned into underscores, plus "~n", where n counts earlier
        /// stems with the same text in any case, capped at 9. Example: "my print.gcode" becomes
        /// "MY_PRI~1.GCO". A long name keeps its short name for the process lifetime.
        /// </summary>
        public static string Get83GcodeName(string longName)
        {
            if (string.IsNullOrEmpty(longName))
                return "MELTAVO.GCO";

            var name = Path.GetFileNameWithoutExtension(longName);
            int count = 0;
            foreach (var c in longName)
            {
                if (c >= 128)
                {
                    return "MELTAVO.GCO";
                }
                count++;
            }

            if (count > 8)
            {
                name = "";
                int shortNameCount = 0;
                foreach (var c in Path.GetFileNameWithoutExtension(longName))
                {
                    var t = name + c;
                    shortNameCount++;
                    if (shortNameCount > 6)
                        break;

                    name = t;
                }

                name = name.Replace(" ", "_").Replace(".", "_");

                if (fileNameHistory.ContainsKey(longName))
                {
                    name = fileNameHistory[longName];
                }
                else
                {
                    // 同名文件处理
                    int samePostfixIndex = fileNameHistory.Count(s => s.Value.Split('~')[0].ToUpper() == name.ToUpper()) + 1;
                    int postfixIndex = samePostfixIndex > 9 ? 9 : samePostfixIndex;
                    name = name + '~' + postfixIndex;

                    fileNameHistory.Add(longName, name);
                }
            }

            return name.ToUpper() + ".GCO";
        }

    }
}
