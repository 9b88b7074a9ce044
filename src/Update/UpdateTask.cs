/*
 * UpdateTask holds the files one update must download and delete; FileItem is the record shared by
 * the local and remote XML lists and by both task lists.
 */
using System.Collections.Generic;

namespace Tiger.Update
{
    /// <summary>
    /// 一次更新的任务：需要下载和需要删除的文件
    /// </summary>
    public class UpdateTask
    {
        /// <summary>
        /// Lists are created here and exposed without setters, so callers fill them in place and
        /// never see null.
        /// </summary>
        private List<FileItem> downloadList = new List<FileItem>();
        private List<FileItem> deleteList = new List<FileItem>();
        public List<FileItem> DownloadList
        {
            get { return downloadList; }
        }
        public List<FileItem> DeleteList
        {
            get { return deleteList; }
        }
    }

    /// <summary>
    /// 配置中的一个文件
    /// </summary>
    public class FileItem
    {
        public string Path { get; set; }
        public string FileFullName { get; set; }
        /// <summary>
        /// 服务器上该文件zip包的MD5
        /// </summary>
        public string Hash { get; set; }
        /// <summary>
        /// 服务器上该文件zip包的字节数
        /// </summary>
        public long Size { get; set; }
        public string Url { get; set; }
    }
}
