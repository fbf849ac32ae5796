/*
 * Recursively copies a directory tree into a destination folder, creating folders as needed and
 * overwriting files of the same name. Each subfolder is handled by the method calling itself on
 * that child, so the tree is walked depth-first.
 */
using System;
using System.IO;

namespace Belraren.Common
{
    public class FileHelper
    {
        public static void CopyAll(string srcPath, string destPath)
        {
            try
            {
                Directory.CreateDirectory(destPath);
                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();
                foreach (FileSystemInfo fsys in fileinfo)
                {
                    if (fsys is DirectoryInfo)     
                    {
                        if (!Directory.Exists(destPath + Path.DirectorySeparatorChar + fsys.Name))
                        {
                            Directory.CreateDirectory(destPath + Path.DirectorySeparatorChar + fsys.Name);
                        }
                        CopyAll(fsys.FullName, destPath + Path.DirectorySeparatorChar + fsys.Name);
                    }
                    else
                    {
                        // The true argument overwrites an existing destination file instead of
                        // throwing.
                        File.Copy(fsys.FullName, destPath + Path.DirectorySeparatorChar + fsys.Name, true);
                    }
                }
            }
            catch (Exception)
            {

                // Any IO error is rethrown with its original stack trace, and files copied before
                // the failure stay in place.
                throw;
            }
        }
    }
}
