/*
 * Writes generated C source text to name plus ".c" in the output directory, creating the directory
 * first and overwriting any existing file.
 */
namespace VbCommon
{
    using System.IO;

    public class CodeFileUtil
    {
        #region Methods
        public static void WriteCodeFile(string data, string name, string outputDirectory)
        {
            Directory.CreateDirectory(outputDirectory);
            string fileName = name + ".c";
            string filePath = Path.Combine(outputDirectory, fileName);
            File.WriteAllText(filePath, data);
        }
        #endregion
    }
}
