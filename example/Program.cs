/*
 * Turns the image named by the first argument into a header with width, height and colour-count
 * macros and a C file that defines an info array from them, both in the output folder given by the
 * second argument. It then rebuilds the include-all header vb.h from every header in that folder.
 * The include-all step comes last, so the header just written is already on disk and gets listed.
 */
namespace VbCommon.Example
{
    using System;
    using System.IO;

    /// <summary>
    /// Turns one image into a header and a C file that hold its width, height and colour count,
    /// then writes the include-all header. Usage: Example.exe IMAGE OUTPUT_DIRECTORY
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            string outputDirectory = Path.GetFullPath(args[1]).TrimEnd(Path.DirectorySeparatorChar);
            // For an image named "my sprite.png" the export name is "my_sprite" and the macros
            // start with MY_SPRITE.
            string name = FileUtil.GetExportName(Path.GetFileNameWithoutExtension(args[0]), null);
            string macro = name.ToUpper();
            // The bitmap is only needed for the header, so it is disposed before the C file is
            // written.
            using (var bitmap = ImageUtil.GetBitmapWithoutLock(args[0]))
            {
                string header = "#define " + macro + "_WIDTH " + bitmap.Width + "\n"
                    + "#define " + macro + "_HEIGHT " + bitmap.Height + "\n"
                    + "#define " + macro + "_COLORS " + ImageUtil.GetColors(bitmap).Count + "\n\n"
                    + "extern const int " + name + "_info[3];\n";
                HeaderFileUtil.WriteHeaderFile(HeaderFileUtil.AddGuard(name, "vb", header), name, outputDirectory);
            }
            CodeFileUtil.WriteCodeFile("#include \"" + name + ".h\"\n\nconst int " + name + "_info[3] = { "
                + macro + "_WIDTH, " + macro + "_HEIGHT, " + macro + "_COLORS };\n", name, outputDirectory);
            Console.WriteLine(Path.Combine(outputDirectory, name + ".h"));
            Console.WriteLine(Path.Combine(outputDirectory, name + ".c"));

            // Passing "vb.h" as the excluded file keeps the include-all header from including
            // itself.
            string includeAll = HeaderFileUtil.GenerateHeaderIncludeFile(outputDirectory, "vb", "vb.h");
            HeaderFileUtil.WriteHeaderFile(includeAll, "vb", outputDirectory);
            Console.WriteLine(Path.Combine(outputDirectory, "vb.h"));
        }
    }
}
