/*
 * Builds C header files: writes text to name plus ".h", wraps text in an include guard, and
 * generates one umbrella header that includes every .h under a root directory.
 * GenerateHeaderIncludeFile collects the include lines through GetHeaderIncludes and then guards
 * them with AddGuard.
 */
namespace VbCommon
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class HeaderFileUtil
    {
        public static void WriteHeaderFile(string data, string name, string outputDirectory)
        {
            Directory.CreateDirectory(outputDirectory);
            var fileName = name + ".h";
            string filePath = Path.Combine(outputDirectory, fileName);
            File.WriteAllText(filePath, data);
        }

        public static string AddGuard(string name, string prefix, string data)
        {
            // Example: name "tiles", prefix "gfx" gives the guard "_GFX_TILES_H".
            var guard = "_" + prefix.ToUpper() + "_" + name.ToUpper() + "_H";
            var result = "#ifndef " + guard + "\n#define " + guard + "\n\n" + data + "\n#endif\n";
            return result;
        }

        public static string GenerateHeaderIncludeFile(string rootDirectory, string prefix, string exclude)
        {
            var includes = GetHeaderIncludes(rootDirectory, exclude);
            if (includes.Any())
            {
                string result = string.Join("\n", includes) + "\n\n";
                // The prefix serves as both name and prefix, so prefix "gfx" gives the guard
                // "_GFX_GFX_H". No headers found returns an empty string, not a guarded empty
                // file.
                result = AddGuard(prefix, prefix, result);
                return result;
            }
            return "";
        }

        private static IList<string> GetHeaderIncludes(string directory, string exclude)
        {
            if (Directory.Exists(directory))
            {
                DirectoryInfo dir = new DirectoryInfo(directory);
                // Searches all subdirectories; any file whose full path ends with the exclude
                // text, typically the umbrella header itself, is skipped.
                var headerFiles = dir.GetFiles("*.h", SearchOption.AllDirectories).Where(x => !x.FullName.EndsWith(exclude));
                var list = headerFiles.Select(x => "#include \"" + x.FullName + "\"").ToList();
                // Removes the root directory text plus a separator so paths become relative, e.g.
                // root/sub/a.h becomes "sub/a.h".
                list = list.Select(x => x.Replace(directory + Path.DirectorySeparatorChar, "")).ToList();
                // Forward slashes keep the include lines valid for C compilers on any host.
                list = list.Select(x => x.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)).ToList();
                return list;
            }

            return new List<string>();
        }
    }
}
