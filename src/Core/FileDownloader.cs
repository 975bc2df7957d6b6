/*
 * Downloads one file per instance through the shared CrossDownloadManager singleton.
 * InitializeDownload must run first: it creates the download into File and sets the save path,
 * which StartDownloading and AbortDownloading then act on. IsDownloading reads the status of that
 * same File.
 */
using System;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;

namespace MobileApp.Core
{
  public class FileDownloader
  {
    public IDownloadFile File;


    public FileDownloader()
    {

      CrossDownloadManager.Current.CollectionChanged += (sender, e) => 
      {
        
      };

    }

    public void InitializeDownload(string url, string filePath)
    {
      File = CrossDownloadManager.Current.CreateDownloadFile(url);
      // The path lambda is set on the shared manager and ignores its argument, so the most recent
      // InitializeDownload call chooses the path for every download.
      CrossDownloadManager.Current.PathNameForDownloadedFile = file => filePath;
    }
    public void StartDownloading(bool mobileNetworkAllowed)
    {
      CrossDownloadManager.Current.Start(File, mobileNetworkAllowed);
    }

    public void AbortDownloading()
    {
      CrossDownloadManager.Current.Abort(File);
    }

    public bool IsDownloading()
    {
      // Before InitializeDownload, File is null, so this reports false.
      if (File == null) return false;
      switch (File.Status)
      {
        case DownloadFileStatus.INITIALIZED:
        case DownloadFileStatus.PAUSED:
        case DownloadFileStatus.PENDING:
        case DownloadFileStatus.RUNNING:
          return true;
        case DownloadFileStatus.COMPLETED:
        case DownloadFileStatus.CANCELED:
        case DownloadFileStatus.FAILED:
          return false;
        default:
          // A status not listed here throws.
          throw new ArgumentOutOfRangeException();
      }
    }
  }
}
