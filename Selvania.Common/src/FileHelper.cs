/*
 * Static file-system helpers that clear a directory's contents, turn a URL into a relative file
 * path, hash a file with MD5 and test whether a directory tree holds any file. The methods share
 * no state and do not depend on each other. The URL parser reports every failure through
 * ResultInfo.Msg instead of throwing, and it logs unexpected exceptions through AppLogger.
 */
using Selvania.Model;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Selvania.Common
{
    public static class FileHelper
    {
        #region Method
        /// <summary>
        /// 删除指定目录中的所有文件和子目录
        /// </summary>
        /// <param name="path"></param>
        public static void DeleteFolderFiles(string path)
        {
            // A missing directory is a silent no-op. The directory itself is kept and only the
            // entries inside it are removed.
            if (!Directory.Exists(path)) return;
            DirectoryInfo info = new DirectoryInfo(path);
            foreach (FileSystemInfo fileSystemInfo in info.GetFileSystemInfos())
            {
                // Each entry is deleted in its own try, so one locked or read-only entry does not
                // stop the others. Failures are swallowed, so the caller cannot tell whether
                // everything was removed.
                try
                {
                    var f = fileSystemInfo as FileInfo;
                    if (f != null) f.Delete();
                    else
                    {
                        var d = fileSystemInfo as DirectoryInfo;
                        // Subdirectories are deleted recursively together with everything in them.
                        if (d != null) d.Delete(true);
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// 从url中解析出相应的文件
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static ResultInfo<string> GetFilePathFromUrl(string url)
        {
            ResultInfo<string> rst = new ResultInfo<string>();
            try {
                if (string.IsNullOrEmpty(url)) {
                    rst.Msg = "url不能为空";
                    return rst;
                }

                // A relative URI parses here, but reading LocalPath on it throws
                // InvalidOperationException. The catch below turns that into an error result, so
                // in practice only absolute URLs succeed.
                Uri r = new Uri(url, UriKind.RelativeOrAbsolute);
                if (string.IsNullOrEmpty(r.LocalPath) || r.LocalPath.Contains(':')) {
                    rst.Msg = "从url中解析文件路径失败：" + url;
                    return rst;
                }

                StringBuilder sb = new StringBuilder(r.LocalPath);
                while (sb.Length > 0 && (sb[0] == '/' || sb[0] == '\\')) sb = sb.Remove(0, 1);

                string filepath = sb.ToString();
                // A path made only of slashes, or one with no file extension such as res/img, is
                // rejected.
                if (string.IsNullOrEmpty(filepath) || string.IsNullOrEmpty(Path.GetExtension(filepath))) {
                    rst.Msg = "文件路径不合法";
                    return rst;
                }

                rst.Data = filepath;
                rst.IsSucc = true;
                return rst;
            }
            catch(Exception e) {
                // Unexpected failures are logged and returned as an error result that names the
                // URL. They are never rethrown.
                AppLogger.Error(e.Message, e, true);
                rst.Msg = "从url中解析文件路径出错：" + url;
                return rst;
            }
        }
        #endregion
        #region Extension
        public static string GetFileMD5(this FileInfo file)
        {
            // The output is hyphen-separated uppercase hex pairs, e.g. "0A-1B-…".
            HashAlgorithm provider = MD5.Create();
            byte[] hashBytes = null;
            // The stream is disposed as soon as hashing ends, which releases the file handle
            // before the hex string is built.
            using (FileStream f = file.OpenRead()) {
                hashBytes = provider.ComputeHash(f);
            }
            return BitConverter.ToString(hashBytes);
        }
        /// <summary>
        /// 检查一个文件夹中是否有文件
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static bool HasFile(this DirectoryInfo dir)
        {
            // Files directly in dir are checked first. Only if there are none does the search go
            // into subdirectories, depth first, and it returns at the first subtree that holds a
            // file. A tree made only of empty folders gives false.
            if (dir.GetFiles().Count() > 0) return true;
            var list = dir.GetDirectories();
            foreach (var i in list) {
                bool r = HasFile(i);
                if (r) return true;
            }
            return false;
        }
        #endregion

    }
}
