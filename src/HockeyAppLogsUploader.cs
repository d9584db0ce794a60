/*
 * Compresses one file into a single-entry zip archive at a fixed name under the persistent data
 * path and returns that archive's path.
 */
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using IO = System.IO;

public static class HockeyAppLogsUploader
{
    const string Url = "https://logs-upload.example/prod/hockeyappupload";
    const string ZipFileName = "HockeyAppLogsUploaderTemp.zip";

    static int counter;

    static string Zip(string path)
    {
        // The archive path is fixed, so each call overwrites the archive left by the previous one.
        string resultPath = IO.Path.Combine(Application.persistentDataPath, ZipFileName);

        using (var fs = new IO.FileStream(resultPath, IO.FileMode.Create, IO.FileAccess.Write))
        using (var zipStream = new ZipOutputStream(fs))
        {
            // Closing the zip stream also closes the underlying file stream.
            zipStream.IsStreamOwner = true;
            // Level 3 on the 0–9 scale favours speed over compression ratio.
            zipStream.SetLevel(3);

            var fi = new IO.FileInfo(path);
            // Only the file name is kept, so the source's directories do not appear inside the
            // archive.
            var entryName = ZipEntry.CleanName(IO.Path.GetFileName(path));
            var entry = new ZipEntry(entryName);
            entry.DateTime = fi.LastWriteTime;
            entry.Size = fi.Length;
            zipStream.PutNextEntry(entry);
            
            var buffer = new byte[4096];
            using (var fileStream = new IO.FileStream(path, IO.FileMode.Open, IO.FileAccess.Read, IO.FileShare.Read))
            {
                StreamUtils.Copy(fileStream, zipStream, buffer);
            }
            
            zipStream.CloseEntry();
            // Closing finishes the archive before the outer using blocks dispose the streams.
            zipStream.Close();
        }

        return resultPath;
    }
}
