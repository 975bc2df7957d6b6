/*
 * Joins a bare file name onto the local application-data folder, which GetFolderPath creates when
 * it is missing. FileExists tests that same joined path, so both methods agree on where a file
 * lives.
 */
using System;
using System.IO;
using MobileApp.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(MobileApp.Data.FileHelper))]
namespace MobileApp.Data
{
    /// <summary>
    /// Places local files in the user's local application-data folder.
    /// </summary>
    public class FileHelper : IFileHelper
    {
        public string GetLocalFilePath(string filename)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), filename);
        }

        public bool FileExists(string filename)
        {
            return File.Exists(GetLocalFilePath(filename));
        }
    }
}
