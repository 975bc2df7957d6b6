/*
 * Tests the app's smaller parts directly: the file downloader against a local HTTP endpoint,
 * bilingual name splitting on books and lessons, video type labels, and the user database keyed by
 * username. Serve answers a single request on a background task and trickles the body out in
 * 1000-byte chunks with a pause after each, so downloads take long enough to observe and abort.
 * The download tests then poll with WaitWhile, which gives up silently after about 15 s, leaving
 * the following asserts to report a timeout.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MobileApp.Core;
using MobileApp.Data;
using MobileApp.KnowledgeBaseEntities;
using MobileApp.ProfileEntities;
using Plugin.DownloadManager.Abstractions;
using Xunit;

namespace MobileApp.Tests
{
    public class PartsTests
    {
        /// <summary>
        /// Serves one file on 127.0.0.1, in chunks with a pause between them.
        /// </summary>
        static HttpListener Serve(byte[] body, int pauseMs, out string url)
        {
            // Binding to port 0 makes the OS pick a free port; the probe is stopped so
            // HttpListener can claim that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // A fresh GUID name keeps each test's downloaded file in the temp folder apart from
            // those of earlier runs.
            var name = "lesson-" + Guid.NewGuid().ToString("N") + ".bin";
            url = $"http://127.0.0.1:{port}/{name}";
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // GetContextAsync is awaited once, so only the first request gets an answer.
            Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                // Setting the length before writing lets the client know the total size up front
                // instead of receiving a chunked response.
                context.Response.ContentLength64 = body.Length;
                // Write errors are swallowed because the client may abort mid-stream and the
                // listener is disposed when the test's using block ends.
                try
                {
                    // A 5000-byte body at 50 ms pauses takes 5 writes and about 250 ms; 100000
                    // bytes at 100 ms takes 100 writes and about 10 s.
                    for (int i = 0; i < body.Length; i += 1000)
                    {
                        await context.Response.OutputStream.WriteAsync(body, i, Math.Min(1000, body.Length - i));
                        await context.Response.OutputStream.FlushAsync();
                        await Task.Delay(pauseMs);
                    }
                    context.Response.Close();
                }
                catch (Exception) { }
            });
            return listener;
        }

        static void WaitWhile(Func<bool> condition)
        {
            // Up to 300 checks 50 ms apart, about 15 s in total.
            for (int i = 0; i < 300 && condition(); i++)
                Thread.Sleep(50);
        }

        [Fact]
        public void FileDownloaderDownloadsFile()
        {
            var downloader = new FileDownloader();
            Assert.False(downloader.IsDownloading());
            // Casting to byte wraps every 256 values, so the body repeats 0 to 255 and a
            // misordered chunk would change the compared bytes.
            var body = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
            using (Serve(body, 50, out var url))
            {
                downloader.InitializeDownload(url, null);
                downloader.StartDownloading(false);
                Assert.True(downloader.IsDownloading());
                WaitWhile(downloader.IsDownloading);
                Assert.Equal(DownloadFileStatus.COMPLETED, downloader.File.Status);
                // The file is expected in the temp folder under the URL's last segment, the GUID
                // name.
                Assert.Equal(body, File.ReadAllBytes(Path.Combine(Path.GetTempPath(), new Uri(url).Segments.Last())));
            }
        }

        [Fact]
        public void FileDownloaderAbortCancels()
        {
            var downloader = new FileDownloader();
            using (Serve(new byte[100000], 100, out var url))
            {
                downloader.InitializeDownload(url, null);
                downloader.StartDownloading(false);
                // After RUNNING, 300 ms lets a few chunks land while most of the roughly 10 s body
                // is still pending, so the abort hits a live transfer.
                WaitWhile(() => downloader.File.Status != DownloadFileStatus.RUNNING);
                Thread.Sleep(300);
                downloader.AbortDownloading();
                // This pause gives the cancellation time to reach the status before it is checked.
                Thread.Sleep(300);
                Assert.Equal(DownloadFileStatus.CANCELED, downloader.File.Status);
                Assert.False(downloader.IsDownloading());
            }
        }

        [Fact]
        public void NamesSplitIntoEnglishAndChinese()
        {
            // Text before "|||" is the English name and text after it the Chinese; without the
            // separator both take the whole value, including an empty one.
            var book = new Mobile_Book { Name = "Violin Book 1|||小提琴第一册" };
            Assert.Equal(("Violin Book 1", "小提琴第一册"), (book.Name_En, book.Name_Cn));
            book.Name = "Scales";
            Assert.Equal(("Scales", "Scales"), (book.Name_En, book.Name_Cn));
            book.Name = "";
            Assert.Equal(("", ""), (book.Name_En, book.Name_Cn));
            var lesson = new Mobile_Lesson { Name = "Open Strings|||空弦练习" };
            Assert.Equal(("Open Strings", "空弦练习"), (lesson.Name_En, lesson.Name_Cn));
            lesson.Name = "空弦练习";
            Assert.Equal(("空弦练习", "空弦练习"), (lesson.Name_En, lesson.Name_Cn));
            lesson.Name = "";
            Assert.Equal(("", ""), (lesson.Name_En, lesson.Name_Cn));
        }

        [Fact]
        public void VideoTypeNames()
        {
            // Type 9 lies outside 1 to 4 and maps to an empty name.
            var names = new[] { 1, 2, 3, 4, 9 }.Select(type => new Mobile_Video { VideoType = type }.VideoTypeName);
            Assert.Equal(new[] { "Introduction", "Segmented", "Slow Speed", "With Piano", "" }, names);
        }

        [Fact]
        public async Task UserDatabaseSavesFindsAndDeletes()
        {
            var database = new UserDatabase(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3"));
            await database.SaveItemAsync(new Mobile_User { Username = "amy", Password = "violin", AccountId = 1 });
            // A second save under the same username replaces the first, so a single row remains
            // and it holds the later values.
            await database.SaveItemAsync(new Mobile_User { Username = "amy", Password = "viola", AccountId = 2 });
            var user = (await database.GetItemsAsync()).Single();
            Assert.Equal(("viola", 2), (user.Password, user.AccountId));
            Assert.Equal(2, (await database.GetItemAsync("amy")).AccountId);
            Assert.Null(await database.GetItemAsync("ben"));
            // Deleting needs only the username.
            await database.DeleteItemAsync(new Mobile_User { Username = "amy" });
            Assert.Empty(await database.GetItemsAsync());
        }
    }
}
