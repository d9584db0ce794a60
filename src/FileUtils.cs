using System;
using System.IO;
using System.Threading;

/// <summary>
/// File system helpers.
/// </summary>
public static class FileUtils
{
    /// <summary>
    /// Deletes the directory if it exists, clearing read-only flags that would block the delete and
    /// retrying a few times when a file is briefly held by someone else. Throws if the directory
    /// still can not be deleted.
    /// </summary>
    public static void DeleteDirForSure(string path, bool recursive)
    {
        const int attempts = 3;
        for (int attempt = 1; ; attempt++)
        {
            if (!Directory.Exists(path))
                return;

            try
            {
                if (recursive)
                {
                    foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                        File.SetAttributes(file, FileAttributes.Normal);
                }
                Directory.Delete(path, recursive);
                return;
            }
            catch (IOException)
            {
                if (attempt >= attempts)
                    throw;
            }
            catch (UnauthorizedAccessException)
            {
                if (attempt >= attempts)
                    throw;
            }
            Thread.Sleep(50);
        }
    }
}
