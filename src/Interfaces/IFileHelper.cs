/*
 * Maps a file name to a local path and tests whether it exists.
 */
namespace MobileApp.Interfaces
{
  public interface IFileHelper
  {
    string GetLocalFilePath(string filename);
    bool FileExists(string filename);
  }
}
