/*
 * Static helpers for file-driven build steps: listing file names, turning names into C-style
 * identifiers, comparing modification times of files and directories, and locating the running
 * assembly. Both time checks rely on GetDateFromNewestFileInDirectory, which falls back to the
 * directory's own time when it holds no files.
 */
namespace VbCommon
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    public class FileUtil
    {
        public static List<string> GetFileNamesWithoutExtension(string directory)
        {
            // Only top-level files are listed, and a missing directory gives an empty list;
            // "x.png" and "x.gif" both yield "x", so duplicates can appear.
            return Directory.Exists(directory) ? Directory.GetFiles(directory).Select(Path.GetFileNameWithoutExtension).ToList() : new List<string>();
        }
        /// <summary>
        /// Example: name "my sprite-1.png", prefix "gfx_", index 2 becomes "my_sprite_1_png", then
        /// "gfx_my_sprite_1_png", then "gfx_my_sprite_1_png_2".
        /// </summary>
        public static string GetExportName(string name, string prefix, int? index = null)
        {
            string result = name;
            result = result.Replace(" ", "_");
            result = result.Replace(".", "_");
            result = result.Replace("-", "_");

            result = prefix != null ? prefix + result : result;
            result += GetNameIndex(index);
            return result;
        }

        private static string GetNameIndex(int? index)
        {
            return index != null ? "_" + index : string.Empty;
        }

        public static bool IsFileNewerThenDirectory(string sourceFile, string targetDirectory)
        {
            var sourceTime = new FileInfo(sourceFile).LastWriteTime;
            var targetTime = GetDateFromNewestFileInDirectory(targetDirectory);
            // Strictly later only, so equal times give false; an empty or missing target falls
            // back to the directory's own time.
            return DateTime.Compare(sourceTime, targetTime) > 0;
        }

        public static bool HasSourceDirectoryChanged(string sourceDirectory, string targetDirectory)
        {
            var sourceTime = GetDateFromNewestFileInDirectory(sourceDirectory);
            var targetTime = GetDateFromNewestFileInDirectory(targetDirectory);
            return DateTime.Compare(sourceTime, targetTime) > 0;
        }

        public static DateTime GetDateFromNewestFileInDirectory(string directoryPath)
        {
            // Only top-level files count; subdirectory contents do not affect the result.
            if (Directory.Exists(directoryPath) && Directory.GetFiles(directoryPath).Any())
            {
                var directory = new DirectoryInfo(directoryPath);
                return directory.GetFiles()
                  .OrderByDescending(f => f.LastWriteTime)
                  .First().LastWriteTime;
            }
            return Directory.GetLastWriteTime(directoryPath);

        }

        public static List<string> GetAllSubDirectories(string path)
        {
            var di = new DirectoryInfo(path);
            // Recursive and returns full paths; the starting directory itself is not included.
            var directories = di.GetDirectories("*", SearchOption.AllDirectories);
            var directoryNames = directories.Select(x => x.FullName).ToList();
            return directoryNames;
        }

        public static string GetAssemblyDirectory()
        {
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            // CodeBase is a file URI whose path is percent-escaped, so "%20" must be turned back
            // into a space before taking the directory.
            string path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path);
        }

    }
}
