/*
 * Runs one update from the console. If the updater reports nothing to do, it exits with 0.
 * Otherwise it prints the files to download and delete, attaches progress and completion handlers,
 * starts the update and blocks until completion, exiting with 1 when the completion carries an
 * error.
 */
using System;
using System.Threading;

namespace Tiger.Update
{
    /// <summary>
    /// 更新程序的入口：检测更新，下载并安装，在控制台显示进度
    /// </summary>
    public class Program
    {
        public static int Main()
        {
            AutoUpdater updater = AutoUpdater.Instance;
            if (!updater.NeedUpdate)
            {
                Console.WriteLine("当前已是最新版本。");
                return 0;
            }
            foreach (FileItem item in updater.UpdateTask.DownloadList)
            {
                Console.WriteLine("需要下载：" + item.Path);
            }
            foreach (FileItem item in updater.UpdateTask.DeleteList)
            {
                Console.WriteLine("需要删除：" + item.Path);
            }
            int exitCode = 0;
            // The event stays signaled once set, so WaitOne returns even if completion is raised
            // before the wait begins.
            ManualResetEvent completed = new ManualResetEvent(false);
            updater.UpdateProgressChanged += delegate(object sender, UpdateProgressChangedEventArgs e)
            {
                Console.WriteLine(e.FileName + "：" + e.FileBytesReceived + "/" + e.FileTotalBytesToReceive + " 字节，总计 " + e.BytesReceived + "/" + e.TotalBytesToReceive + " 字节");
            };
            updater.UpdateCompleted += delegate(object sender, UpdateCompletedEventArgs e)
            {
                if (e.Error == null)
                {
                    Console.WriteLine("更新完成。");
                }
                else
                {
                    Console.WriteLine("更新失败：" + e.Error.Message);
                    // Written in the handler and read only after WaitOne returns.
                    exitCode = 1;
                }
                completed.Set();
            };
            updater.StartUpdate();
            // 等待更新完成
            completed.WaitOne();
            return exitCode;
        }
    }
}
