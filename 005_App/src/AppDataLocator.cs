/*
 * Joins the per-user local application data folder with a relative path from AppResources, creates
 * that directory if it is missing, and returns the combined path.
 */
using System;
using System.IO;
using BrandingResources;

public sealed class AppDataLocator
{
    public static string GetAppDataPath()
    {
        var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        return GetFileFolderPath(folderPath);
    }

    private static string GetFileFolderPath(string folderPath)
    {
        var path = Path.Combine(folderPath, AppResources.RelativeApplicationDataPath);
        if (path is not null && string.IsNullOrWhiteSpace(path) == false)
        {
            // CreateDirectory also creates any missing parent folders along the way.
            if (Directory.Exists(path) == false)
            {
                Directory.CreateDirectory(path);
            }
        }

        return path;
    }
}
