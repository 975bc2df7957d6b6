// Stand-in for the download manager plug-in: one manager that fetches each started file with
// HttpClient to the path that PathNameForDownloadedFile names, else into the system temp folder.
// There is no mobile network here, so that flag is unused.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager
{
    public static class CrossDownloadManager
    {
        public static IDownloadManager Current { get; } = new DownloadManager();
    }

    class DownloadManager : IDownloadManager
    {
        static readonly HttpClient client = new HttpClient();
        readonly ObservableCollection<IDownloadFile> queue = new ObservableCollection<IDownloadFile>();

        public Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { queue.CollectionChanged += value; }
            remove { queue.CollectionChanged -= value; }
        }

        public IDownloadFile CreateDownloadFile(string url)
        {
            return new DownloadFile { Url = url, Status = DownloadFileStatus.INITIALIZED };
        }

        public void Start(IDownloadFile file, bool mobileNetworkAllowed)
        {
            var download = (DownloadFile)file;
            download.Status = DownloadFileStatus.PENDING;
            var path = PathNameForDownloadedFile?.Invoke(file) ?? Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(download.Url).AbsolutePath));
            lock (queue) queue.Add(download);
            Task.Run(() => Download(download, path));
        }

        public void Abort(IDownloadFile file)
        {
            var download = (DownloadFile)file;
            download.Status = DownloadFileStatus.CANCELED;
            download.Cancel.Cancel();
        }

        async Task Download(DownloadFile file, string path)
        {
            try
            {
                var token = file.Cancel.Token;
                token.ThrowIfCancellationRequested();
                file.Status = DownloadFileStatus.RUNNING;
                using (var response = await client.GetAsync(file.Url, HttpCompletionOption.ResponseHeadersRead, token))
                using (var body = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync())
                using (var output = File.Create(path))
                    await body.CopyToAsync(output, 81920, token);
                file.Status = DownloadFileStatus.COMPLETED;
            }
            catch (Exception)
            {
                file.Status = file.Cancel.IsCancellationRequested ? DownloadFileStatus.CANCELED : DownloadFileStatus.FAILED;
            }
            lock (queue) queue.Remove(file);
        }

        /// <summary>
        /// Has no progress counts and raises no property change when Status is set, unlike the
        /// plugin's download files, which report status and bytes written as they change; code here
        /// must read Status again to see it move.
        /// </summary>
        class DownloadFile : IDownloadFile
        {
            public string Url;
            public readonly CancellationTokenSource Cancel = new CancellationTokenSource();
            public DownloadFileStatus Status { get; set; }
        }
    }
}

namespace Plugin.DownloadManager.Abstractions
{
    public enum DownloadFileStatus { INITIALIZED, PENDING, RUNNING, PAUSED, COMPLETED, CANCELED, FAILED }

    public interface IDownloadFile
    {
        DownloadFileStatus Status { get; }
    }

    public interface IDownloadManager
    {
        event NotifyCollectionChangedEventHandler CollectionChanged;
        Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }
        IDownloadFile CreateDownloadFile(string url);
        void Start(IDownloadFile file, bool mobileNetworkAllowed);
        void Abort(IDownloadFile file);
    }
}
