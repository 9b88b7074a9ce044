/*
 * Extracts a one-file zip package onto a target path.
 */
using System.IO.Compression;

namespace Tiger.Update
{
    public class ZipHelper
    {
        /// <summary>
        /// 将只含一个文件的zip包解压为目标文件，已存在的文件将被覆盖
        /// </summary>
        public static void Decompress(string zipFile, string targetFile)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                // Only the first entry is used; an empty archive throws.
                archive.Entries[0].ExtractToFile(targetFile, true);
            }
        }
    }
}
