/*
 * Each test gets its own empty temporary root, because xUnit builds a new instance per test and
 * the field holds a fresh GUID. Dispose deletes that root with everything in it. Write creates the
 * files the tests use and sets their write times, so the timestamp-based change checks can be
 * driven exactly.
 */
namespace VbCommon.Tests
{
    using System;
    using System.IO;
    using Xunit;

    public class FileTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "vbcommon-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Some tests never create anything under the root, so the folder may not exist.
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }

        private string Write(string relativePath, DateTime time)
        {
            var path = Path.Combine(root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The file content is its relative path, which only matters for giving each file
            // something to hold.
            File.WriteAllText(path, relativePath);
            // This is set after writing, because writing the file updates its write time.
            File.SetLastWriteTime(path, time);
            return path;
        }

        [Fact]
        public void WriteCodeFileCreatesTheFolderAndOverwrites()
        {
            var output = Path.Combine(root, "out");
            CodeFileUtil.WriteCodeFile("int a;", "font", output);
            CodeFileUtil.WriteCodeFile("int b;", "font", output);
            Assert.Equal("int b;", File.ReadAllText(Path.Combine(output, "font.c")));
        }

        [Fact]
        public void WriteHeaderFileWritesTheGuardedHeader()
        {
            HeaderFileUtil.WriteHeaderFile(HeaderFileUtil.AddGuard("font", "vb", "int a;"), "font", root);
            // The guard is the prefix and the name in upper case, like _VB_FONT_H, followed by a
            // blank line, the content and a closing #endif.
            Assert.Equal("#ifndef _VB_FONT_H\n#define _VB_FONT_H\n\nint a;\n#endif\n", File.ReadAllText(Path.Combine(root, "font.h")));
        }

        [Fact]
        public void GenerateHeaderIncludeFileIncludesRelativeHeadersButTheExcludedOne()
        {
            // A folder that does not exist yields an empty string rather than an error.
            Assert.Equal("", HeaderFileUtil.GenerateHeaderIncludeFile(Path.Combine(root, "missing"), "vb", "vb.h"));
            Write("a.h", DateTime.Now);
            Write(Path.Combine("sub", "deep", "b.h"), DateTime.Now);
            Write("vb.h", DateTime.Now);
            Write("c.c", DateTime.Now);

            var result = HeaderFileUtil.GenerateHeaderIncludeFile(root, "vb", "vb.h");

            Assert.StartsWith("#ifndef _VB_VB_H\n#define _VB_VB_H\n\n", result);
            Assert.Contains("#include \"a.h\"\n", result);
            // Headers in subfolders are included by a relative path with forward slashes, whatever
            // the platform's separator is.
            Assert.Contains("#include \"sub/deep/b.h\"\n", result);
            Assert.DoesNotContain("vb.h\"", result);
            Assert.DoesNotContain("c.c", result);
        }

        [Fact]
        public void GetExportNameReplacesSeparatorsAndAddsPrefixAndIndex()
        {
            Assert.Equal("spr_my_sprite_v2_3", FileUtil.GetExportName("my-sprite.v2", "spr_", 3));
            Assert.Equal("my_sprite", FileUtil.GetExportName("my sprite", null));
        }

        [Fact]
        public void GetFileNamesWithoutExtensionListsTopLevelNames()
        {
            Write("a.png", DateTime.Now);
            Write(Path.Combine("sub", "b.png"), DateTime.Now);
            // Only files at the top level are listed, so sub/b.png does not show up.
            Assert.Equal(new[] { "a" }, FileUtil.GetFileNamesWithoutExtension(root));
            Assert.Empty(FileUtil.GetFileNamesWithoutExtension(Path.Combine(root, "missing")));
        }

        [Fact]
        public void ChangeChecksNeedAStrictlyNewerSource()
        {
            // Times are built from one fixed base, so comparisons cannot be upset by the clock
            // moving during the test.
            var time = new DateTime(2020, 1, 1, 12, 0, 0);
            var source = Write(Path.Combine("src", "a.png"), time.AddMinutes(1));
            Write(Path.Combine("src", "old.png"), time.AddMinutes(-5));
            Write(Path.Combine("out", "a.c"), time);
            var sourceDirectory = Path.Combine(root, "src");
            var target = Path.Combine(root, "out");

            // a.png at 12:01 is newer than a.c at 12:00, while old.png at 11:55 does not matter,
            // since one newer file is enough for the directory check.
            Assert.True(FileUtil.IsFileNewerThenDirectory(source, target));
            Assert.True(FileUtil.HasSourceDirectoryChanged(sourceDirectory, target));
            // A target folder that does not exist counts as out of date.
            Assert.True(FileUtil.IsFileNewerThenDirectory(source, Path.Combine(root, "missing")));

            // With equal write times, both checks report no change, so the source must be strictly
            // newer.
            File.SetLastWriteTime(source, time);
            Assert.False(FileUtil.IsFileNewerThenDirectory(source, target));
            Assert.False(FileUtil.HasSourceDirectoryChanged(sourceDirectory, target));
        }

        [Fact]
        public void GetAllSubDirectoriesRecurses()
        {
            Write(Path.Combine("a", "b", "c.txt"), DateTime.Now);
            var directories = FileUtil.GetAllSubDirectories(root);
            // The root itself is not returned, only a and a/b.
            Assert.Equal(2, directories.Count);
            Assert.Contains(Path.Combine(root, "a", "b"), directories);
        }

        [Fact]
        public void GetAssemblyDirectoryIsTheLibrarysFolder()
        {
            var directory = FileUtil.GetAssemblyDirectory();
            // The result carries no trailing separator, and the library's DLL sits next to the
            // test binaries.
            Assert.Equal(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar), directory);
            Assert.True(File.Exists(Path.Combine(directory, "VbCommon.dll")));
        }
    }
}
