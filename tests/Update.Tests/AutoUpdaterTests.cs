/*
 * Tests the updater end to end against a local HTTP server run on a background thread, which
 * answers each request with the bytes stored under its path in served, or with 404. Serve zips one
 * file, registers it and builds its FileItem from the zip's MD5 and size. Run writes
 * LocalConfig.xml, publishes RemoteConfig.xml, clears both config singletons, creates a fresh
 * AutoUpdater and waits for its completion event. The tests cover how CheckUpdate sorts files, a
 * full install that saves the new list, and two error paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Serialization;
using Xunit;

namespace Tiger.Update.Tests
{
    // 单例是共享的，所有测试放在同一个类中顺序执行
    public class AutoUpdaterTests
    {
        private string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        private Dictionary<string, byte[]> served = new Dictionary<string, byte[]>();
        private string url;
        /// <summary>
        /// Last TotalBytesToReceive seen by a progress handler attached in Run.
        /// </summary>
        private long progressTotal;

        public AutoUpdaterTests()
        {
            // 在127.0.0.1的空闲端口上启动测试用的更新服务器
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Thread server = new Thread(delegate()
            {
                while (true)
                {
                    // GetContext blocks until a request arrives; as a background thread this loop
                    // does not keep the test process alive.
                    HttpListenerContext context = listener.GetContext();
                    byte[] body;
                    if (served.TryGetValue(context.Request.Url.AbsolutePath, out body))
                    {
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        // Unknown paths get an empty 404, which the missing-file test relies on.
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            });
            server.IsBackground = true;
            server.Start();
        }

        private static FileItem Item(string path, string hash)
        {
            FileItem item = new FileItem();
            item.Path = path;
            item.FileFullName = path;
            item.Hash = hash;
            return item;
        }

        // 把一个文件单独压缩为zip放到服务器上
        private FileItem Serve(string name, string content)
        {
            MemoryStream zip = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry(name).Open()))
            {
                writer.Write(content);
            }
            byte[] bytes = zip.ToArray();
            served["/" + name + ".zip"] = bytes;
            // The hash covers the zip bytes, not the extracted content, and is written as
            // uppercase hex.
            FileItem item = Item(name, Convert.ToHexString(MD5.HashData(bytes)));
            item.Size = bytes.Length;
            item.Url = url + name + ".zip";
            return item;
        }

        // 写入LocalConfig.xml，用新的AutoUpdater执行一次更新并等待完成
        private UpdateCompletedEventArgs Run(string localFiles, params FileItem[] remoteFiles)
        {
            // localFiles is inserted as raw FileItem XML; an empty string gives an empty local
            // list.
            File.WriteAllText(Path.Combine(baseDir, "LocalConfig.xml"), "<LocalConfig><RemoteConfigUrl>" + url + "RemoteConfig.xml</RemoteConfigUrl><FileList>" + localFiles + "</FileList></LocalConfig>");
            RemoteConfig remote = new RemoteConfig();
            remote.FileList = new List<FileItem>(remoteFiles);
            MemoryStream xml = new MemoryStream();
            new XmlSerializer(typeof(RemoteConfig)).Serialize(xml, remote);
            served["/RemoteConfig.xml"] = xml.ToArray();
            LocalConfig.Instance = null;
            RemoteConfig.Instance = null;
            // The constructor is not public; a new instance keeps handlers attached in earlier
            // runs off this one.
            AutoUpdater.Instance = (AutoUpdater)Activator.CreateInstance(typeof(AutoUpdater), true);
            UpdateCompletedEventArgs result = null;
            AutoUpdater.Instance.UpdateProgressChanged += delegate(object sender, UpdateProgressChangedEventArgs e)
            {
                progressTotal = e.TotalBytesToReceive;
            };
            AutoUpdater.Instance.UpdateCompleted += delegate(object sender, UpdateCompletedEventArgs e)
            {
                result = e;
            };
            AutoUpdater.Instance.StartUpdate();
            // Polls for up to 10 seconds and fails the test if completion never arrives.
            Assert.True(SpinWait.SpinUntil(delegate() { return result != null; }, 10000));
            return result;
        }

        [Fact]
        public void CheckUpdateSortsEveryCase()
        {
            FileItem changed = Item("changed", "2");
            FileItem added = Item("added", "1");
            LocalConfig.Instance = new LocalConfig();
            LocalConfig.Instance.FileList = new List<FileItem> { Item("same", "1"), Item("changed", "1"), Item("dropped", "1"), Item("UPDATE.exe", "1"), Item("update2.exe", "1") };
            RemoteConfig.Instance = new RemoteConfig();
            // Worked case: same matches and is skipped. Changed goes from hash 1 to 2 and added
            // exists only remotely, so both download. Dropped exists only locally and is deleted.
            // The update.exe and update2.exe pairs match in any letter case and appear in neither
            // list, even with a changed hash.
            RemoteConfig.Instance.FileList = new List<FileItem> { Item("same", "1"), changed, added, Item("update.exe", "2"), Item("Update2.EXE", "1") };

            UpdateTask task = AutoUpdater.Instance.CheckUpdate();

            Assert.Equal(new FileItem[] { changed, added }, task.DownloadList);
            Assert.Equal("dropped", Assert.Single(task.DeleteList).Path);
        }

        [Fact]
        public void UpdateInstallsRemoteFilesAndSavesTheList()
        {
            string dropped = Path.Combine(baseDir, "dropped.txt");
            File.WriteAllText(dropped, "old");
            FileItem a = Serve("a.txt", "A");
            FileItem b = Serve("b.txt", "B");

            // The dropped entry carries an absolute Path and is expected to be deleted.
            UpdateCompletedEventArgs e = Run("<FileItem><Path>" + dropped + "</Path><FileFullName>dropped.txt</FileFullName></FileItem>", a, b);

            Assert.Null(e.Error);
            Assert.Equal("A", File.ReadAllText(Path.Combine(baseDir, "a.txt")));
            Assert.Equal("B", File.ReadAllText(Path.Combine(baseDir, "b.txt")));
            Assert.False(File.Exists(dropped));
            Assert.False(Directory.Exists(Path.Combine(baseDir, "tmp")));
            // Expects the reported total to equal the summed zip sizes.
            Assert.True(SpinWait.SpinUntil(delegate() { return progressTotal == a.Size + b.Size; }, 10000));
            // Clearing the instance rereads LocalConfig.xml from disk, so this checks what the
            // update saved.
            LocalConfig.Instance = null;
            Assert.Equal(new string[] { "a.txt", "b.txt" }, LocalConfig.Instance.FileList.ConvertAll(delegate(FileItem f) { return f.Path; }));
        }

        [Fact]
        public void UpdateReportsBadHashAndFailedDownload()
        {
            FileItem bad = Serve("bad.txt", "X");
            // Any value other than the zip's MD5 hex fails verification, and nothing is installed.
            bad.Hash = "0";
            FileItem missing = Item("missing.txt", "0");
            // No zip is served at this address, so the download meets a 404.
            missing.Url = url + "missing.txt.zip";

            Assert.Equal("文件更新出现校验错误。", Run("", bad).Error.Message);
            Assert.False(File.Exists(Path.Combine(baseDir, "bad.txt")));
            Assert.IsType<WebException>(Run("", missing).Error);
        }
    }
}
