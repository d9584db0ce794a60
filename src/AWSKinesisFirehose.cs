/*
 * Queues text records in memory, appends them to a per-stream log file under the app's persistent
 * data folder, and uploads that file to a Kinesis Firehose delivery stream from a dedicated worker
 * thread. PutRecord and the iOS lifecycle hooks only add to the buffer or set flags and then
 * signal recordsBufferFilledEvent. The worker then moves the buffer into the file and, at most
 * once per minute unless forced, sends the file in newline-aligned chunks. A chunk is removed from
 * disk only after a successful put, so unsent data survives restarts. Dispose or an expiring iOS
 * background task releases the wait on an in-flight put.
 */
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.CognitoIdentity.Model;
using Amazon.KinesisFirehose;
using Amazon.KinesisFirehose.Model;
using Amazon.Runtime;
using Amazon.SecurityToken.Model;
using System;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

public class AWSKinesisFirehose : IDisposable
{
    /// <summary>
    /// Ordered so that a message is logged when the configured level is at or below the message's
    /// level; None is above every level used, so it silences all output.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warnings,
        None
    }

    /// <summary>
    /// Tracks one upload. SendToServer sets InProgress and the upload callback sets a Finished
    /// state. Anything still InProgress after the wait becomes Interrupted, which leaves the file
    /// untouched.
    /// </summary>
    private enum PutRecordState
    {
        Idle,
        InProgress,
        FinishedWithSuccess,
        FinishedWithFailure,
        Interrupted
    }

    public delegate void OnBackgroundTaskExpiring();

    /// <summary>
    /// Largest chunk read from the file per upload, 1,024,000 bytes; the chunk is then cut back to
    /// its last newline.
    /// </summary>
    private const int PutRecordSizeLimit = 1024 * 1000;
    private const byte NewlineByte = (byte)'\n';
    /// <summary>
    /// When the file plus the pending buffer would exceed this, the buffer is kept in memory
    /// instead of being appended.
    /// </summary>
    private const int MaxFileSize = 64 * 1024 * 1024; // 64 MB

    /// <summary>
    /// Minimum time between uploads; forceNextSend bypasses it by resetting lastSendDate.
    /// </summary>
    private static readonly TimeSpan SendTimeInterval = TimeSpan.FromMinutes(1);

    private string deliveryStreamName;
    private LogLevel logLevel = LogLevel.None;
    private Action<string> logger = null;

    private string filePath;
    private string truncatedFilePath;

    private IAmazonKinesisFirehose kinesisClient;

    private DateTime lastSendDate;
    /// <summary>
    /// Set by PutRecord with force or by entering the background, and consumed by the worker on its
    /// next wake-up.
    /// </summary>
    private volatile bool forceNextSend = false;

    private object recordsBufferLock = new object();
    /// <summary>
    /// Swapped for a fresh stream under recordsBufferLock by WriteBufferToFile, so callers of
    /// PutRecord never wait on file I/O.
    /// </summary>
    private System.IO.MemoryStream recordsBuffer;
    private AutoResetEvent recordsBufferFilledEvent = new AutoResetEvent(false);

    private Thread workerThread;

    private object putRecordStateLock = new object();
    private volatile PutRecordState putRecordState;
    /// <summary>
    /// Reset under putRecordStateLock when an upload starts. The upload callback, Dispose or iOS
    /// expiry set it, and any of them releases the worker's wait.
    /// </summary>
    private ManualResetEvent putFinishedEvent = new ManualResetEvent(false);

    /// <summary>
    /// Non-null exactly while an iOS background task is held; it also makes a second
    /// OnIosApplicationDidEnterBackground call a no-op.
    /// </summary>
    private Action endIosBackgroundTask = null; 
    private object iosBackgroundTaskLock = new object();
    /// <summary>
    /// Set when iOS is about to expire the task. It stops the SendToServer loop and blocks new
    /// uploads until EndIosBackgroundTask clears it.
    /// </summary>
    private volatile  bool isFinalizingExpiringIosBackgroundTask = false;

    private volatile bool isDisposed = false;

    public AWSKinesisFirehose(string accessKeyId, string secretAccessKey, string deliveryStreamName, RegionEndpoint region, LogLevel logLevel = LogLevel.Info, Action<string> logger = null)
    {
        this.deliveryStreamName = deliveryStreamName;
        this.logLevel = logLevel;
        this.logger = logger;

        CreateDir();

        // MinValue makes the first IsTimeToSend check pass, so the worker's first SendToServer
        // uploads any file left from earlier runs.
        lastSendDate = DateTime.MinValue;
        recordsBuffer = new System.IO.MemoryStream();

        {
            Amazon.Runtime.AWSCredentials credentials = new Credentials
            {
                AccessKeyId = accessKeyId,
                SecretAccessKey = secretAccessKey
            };

            kinesisClient = new AmazonKinesisFirehoseClient(credentials, region);
        }

        workerThread = new Thread(WorkerFunc);
        // A foreground thread, so it keeps the process alive until Dispose makes it exit.
        workerThread.IsBackground = false;
        workerThread.Start();
    }

    public void Dispose()
    {
        // Repeated calls return here, so the worker and client are torn down once.
        if (isDisposed)
        {
            return;
        }

        isDisposed = true;

        // Wakes the worker, which flushes the buffer to the file and then sees isDisposed and
        // exits.
        recordsBufferFilledEvent.Set();

        // The Set happens only while an upload is being awaited; the worker then turns that state
        // into Interrupted.
        lock (putRecordStateLock)
        {
            if (putRecordState == PutRecordState.InProgress)
            {
                putFinishedEvent.Set(); // to interrupt waiting
            }
        }

        // The client is disposed only after the worker has stopped using it.
        workerThread.Join();

        kinesisClient.Dispose();
    }

    void CreateDir()
    {
        // The file name comes from the stream name, so each delivery stream has its own pending
        // file and its own .bak copy used during partial uploads.
        var dirPath = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "firehose");
        var fileName = deliveryStreamName + ".log";
        filePath = System.IO.Path.Combine(dirPath, fileName);
        truncatedFilePath = filePath + ".bak";

        // A failure is only logged; later appends then fail to open the file and the data stays in
        // memory.
        try
        {
            System.IO.Directory.CreateDirectory(dirPath);
        }
        catch (Exception e)
        {
            LogWarning("AWSKinesisFirehose failed to create dir. " + e.ToString());
        }
    }

    /// <summary>
    /// Takes the platform's begin and end callbacks and begins a task whose expiry handler is
    /// OnIosApplicationBackgroundTaskExpiring. It then forces an immediate flush and upload by the
    /// worker.
    /// </summary>
    public void OnIosApplicationDidEnterBackground(Action<OnBackgroundTaskExpiring> beginIosBackgroundTask, Action endIosBackgroundTask)
    {
        bool start = false;

        lock (iosBackgroundTaskLock)
        {
            if (this.endIosBackgroundTask == null) // ignore second call
            {
                start = true;

                this.endIosBackgroundTask = endIosBackgroundTask;
                // endIosBackgroundTask is stored before the task begins, so the expiry handler
                // always finds a task to finalize.
                beginIosBackgroundTask(OnIosApplicationBackgroundTaskExpiring);

                forceNextSend = true;
                LogDebug("AWSKinesisFirehose OnIosApplicationDidEnterBackground, recordsBufferFilledEvent.Set");
                recordsBufferFilledEvent.Set();
            }
        }

        if (start)
        {
            LogDebug("AWSKinesisFirehose OnIosApplicationDidEnterBackground, started background task");
        }
        else
        {
            LogDebug("AWSKinesisFirehose OnIosApplicationDidEnterBackground, ignoring");
        }
    }
    
    /// <summary>
    /// Does not end the task itself. It sets the finalizing flag and releases an in-flight upload
    /// wait; the worker then ends the task through EndIosBackgroundTask.
    /// </summary>
    void OnIosApplicationBackgroundTaskExpiring()
    {
        LogWarning("AWSKinesisFirehose.OnIosApplicationBackgroundTaskExpiring start");

        lock (iosBackgroundTaskLock)
        {
            if (endIosBackgroundTask != null)
            {
                isFinalizingExpiringIosBackgroundTask = true;

                lock (putRecordStateLock)
                {
                    if (putRecordState == PutRecordState.InProgress)
                    {
                        putFinishedEvent.Set(); // to interrupt waiting
                    }
                }
            }
        }

        LogWarning("AWSKinesisFirehose.OnIosApplicationBackgroundTaskExpiring end");
    }

    /// <summary>
    /// Calls the stored end callback at most once per task and clears the finalizing flag so later
    /// uploads are allowed again.
    /// </summary>
    private void EndIosBackgroundTask()
    {
        lock (iosBackgroundTaskLock)
        {
            if (endIosBackgroundTask != null)
            {
                if (isFinalizingExpiringIosBackgroundTask)
                {
                    LogWarning("AWSKinesisFirehose setting isFinalizingExpiringIosBackgroundTask false");
                    isFinalizingExpiringIosBackgroundTask = false;
                }

                LogDebug("AWSKinesisFirehose ending background task");
                endIosBackgroundTask();
                LogDebug("AWSKinesisFirehose ended background task");
           
                endIosBackgroundTask = null;
            }
        }
    }

    /// <summary>
    /// Only wakes the worker, which flushes the buffer and uploads if the send interval has passed.
    /// </summary>
    public void OnApplicationResumed()
    {
        LogDebug("AWSKinesisFirehose OnApplicationResumed, recordsBufferFilledEvent.Set");
        recordsBufferFilledEvent.Set();
    }

    /// <summary>
    /// Null or empty records are dropped. With setEvent false the record only sits in memory until
    /// a later signal wakes the worker.
    /// </summary>
    public void PutRecord(string record, bool force = false, bool setEvent = true)
    {
        if (string.IsNullOrEmpty(record))
        {
            return;
        }

        // The trailing newline marks record boundaries in the file; SendToServer cuts every chunk
        // at its last newline so a record is not split across uploads.
        var data = System.Text.Encoding.UTF8.GetBytes(record + '\n');

        lock (recordsBufferLock)
        {
            recordsBuffer.Write(data, 0, data.Length);
        }

        if (force)
        {
            forceNextSend = true;
        }

        if (setEvent)
        {
            LogDebug("AWSKinesisFirehose PutRecord, recordsBufferFilledEvent.Set");
            recordsBufferFilledEvent.Set();
        }
    }

    /// <summary>
    /// Runs on workerThread. Each wake-up flushes the buffer to the file, then uploads if due.
    /// While an iOS background task is held, the loop makes one upload pass, signals itself, and on
    /// the next pass ends the task instead of uploading.
    /// </summary>
    private void WorkerFunc()
    {
        // Uploads data left on disk before waiting for any signal.
        SendToServer();

        bool isIosBackgroundTaskActive = false;
        bool hadIteration = false;

        while (true)
        {
            LogDebug("recordsBufferFilledEvent.WaitOne...");
            recordsBufferFilledEvent.WaitOne();
            LogDebug("recordsBufferFilledEvent.WaitOne passed");

            // Picks up a background task begun since the last pass; hadIteration starts false so
            // that one upload pass runs before the task is ended.
            if (!isIosBackgroundTaskActive)
            {
                lock (iosBackgroundTaskLock)
                {
                    if (endIosBackgroundTask != null)
                    {
                        isIosBackgroundTaskActive = true;
                        hadIteration = false;
                    }
                }
            }

            if (forceNextSend)
            {
                forceNextSend = false;
                // Makes the IsTimeToSend check in SendToServer pass on this iteration.
                lastSendDate = DateTime.MinValue;
            }

            // Done before the isDisposed check so records queued before Dispose reach the file.
            WriteBufferToFile();

            if (isDisposed)
            {
                break;
            }

            if (isIosBackgroundTaskActive && hadIteration)
            {
                EndIosBackgroundTask();
                isIosBackgroundTaskActive = false;
            }
            else
            {
                SendToServer();

                if (isIosBackgroundTaskActive)
                {
                    hadIteration = true;
                    // Wakes this loop again at once, so the next pass ends the background task.
                    recordsBufferFilledEvent.Set();
                }
            }
        }

        EndIosBackgroundTask();

        Log("AWSKinesisFirehose worker thread exited");
    }

    /// <summary>
    /// Moves the whole buffer out under the lock, then appends it to the file without holding the
    /// lock. If opening, the size cap or writing fails, the data is put back ahead of anything
    /// queued meanwhile, keeping record order.
    /// </summary>
    private void WriteBufferToFile()
    {
        MemoryStream memoryStreamForWriting = null;

        lock (recordsBufferLock)
        {
            if (recordsBuffer.Length > 0) 
            {
                memoryStreamForWriting = recordsBuffer;
                recordsBuffer = new MemoryStream();
            }
        }

        if (memoryStreamForWriting == null)
        {
            return;
        }

        bool returnMemoryStreamWithSavedData = false;

        FileStream file = null;

        try
        {
            try
            {
                file = System.IO.File.Open(filePath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
            }
            catch (Exception e)
            {
                LogWarning("AWSKinesisFirehose failed to open file for writing. " + e.ToString());
                returnMemoryStreamWithSavedData = true;
                return;
            }

            long expLength = file.Length;

            // Example: a 60 MB file and a 5 MB buffer total 65 MB, above the 64 MB cap, so nothing
            // is written and the buffer goes back to memory until an upload shrinks the file.
            if (expLength + memoryStreamForWriting.Length > MaxFileSize)
            {
                LogWarningFormat("AWSKinesisFirehose data size is too big. {0} + {1} = {2} > {3}", expLength, memoryStreamForWriting.Length, expLength + memoryStreamForWriting.Length, MaxFileSize);
                returnMemoryStreamWithSavedData = true;
            }
            else
            {
                try
                {
                    memoryStreamForWriting.WriteTo(file);
                }
                catch (Exception e)
                {
                    LogWarning("AWSKinesisFirehose failed to write file. " + e.ToString());
                    returnMemoryStreamWithSavedData = true;

                    // Cuts a partial append back to the previous length so the file does not keep
                    // half of a batch that is also kept in memory.
                    if (file.Length > expLength)
                    {
                        try
                        {
                            file.SetLength(expLength);
                        }
                        catch (Exception e2)
                        {
                            LogWarning("AWSKinesisFirehose failed to restore file size. " + e2.ToString());
                        }
                    }
                }
            }
        }
        finally
        {
            if (file != null)
            {
                file.Dispose();
            }

            if (returnMemoryStreamWithSavedData)
            {
                lock (recordsBufferLock)
                {
                    // Records added while the file was being written are appended after the saved
                    // data, and the saved stream becomes the buffer again.
                    recordsBuffer.WriteTo(memoryStreamForWriting);
                    recordsBuffer = memoryStreamForWriting;
                }
            }
        }
    }

    /// <summary>
    /// Sends the file chunk by chunk while not disposed or finalizing. Each pass reads up to
    /// PutRecordSizeLimit bytes, cuts at the last newline, copies the rest into the .bak file and
    /// uploads. On success the .bak file becomes the new file, and the loop goes on only when such
    /// a remainder was swapped in.
    /// </summary>
    private void SendToServer()
    {
        if (!IsTimeToSend())
        {
            return;
        }

        if (!System.IO.File.Exists(filePath))
        {
            return; // lastSendDate is not updated
        }

        while (!isDisposed && !isFinalizingExpiringIosBackgroundTask)
        {
            bool sendTruncatedFile = false;

            System.IO.FileStream fileStream = null;
            System.IO.BinaryReader reader = null;
            System.IO.FileStream fileStreamTruncated = null;

            Amazon.KinesisFirehose.Model.Record record;

            try
            {
                try
                {
                    fileStream = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read); 
                }
                catch (Exception e)
                {
                    LogWarning("AWSKinesisFirehose failed to open file for reading. " + e.ToString());
                    break;
                }

                if (fileStream.Length == 0)
                {
                    break;
                }

                // The stream was just opened, so this is the whole file length.
                var sizeLeft = (long)(fileStream.Length - fileStream.Position);
                var recordSize = (int)Math.Min(sizeLeft, PutRecordSizeLimit);

                reader = new System.IO.BinaryReader(fileStream, System.Text.Encoding.UTF8);
                var bytes = reader.ReadBytes(recordSize);

                // ReadBytes returns fewer bytes only when the stream ends early.
                if (bytes.Length != recordSize)
                {
                    LogWarningFormat("AWSKinesisFirehose, failed to read the file, got {0} bytes but expected {1}", bytes.Length, recordSize);
                    break;
                }

                int trimmedRecordSize = Int32.MaxValue;

                for (int i = bytes.Length - 1; i >= 0; --i)
                {
                    if (bytes[i] == NewlineByte)
                    {
                        trimmedRecordSize = i + 1;
                        break; // found the last record (going backwards)
                    }
                }

                // No newline means the chunk holds only part of a single record longer than the
                // limit; the upload stops and the file is left as is.
                if (trimmedRecordSize == Int32.MaxValue)
                {
                    LogWarningFormat("AWSKinesisFirehose, newline not found in a buffer of length {0}", bytes.Length);
                    break;
                }

                var ms = new System.IO.MemoryStream(bytes, 0, trimmedRecordSize);
                // We don't need to dispose ms because it is then passed to PutRecord object and used by the main (not worker) thread.
                // The object with the record is not disposed upon PutRecord complete so the ms memory stream
                // has to be garbage collected by a standard C#/Mono/System GC.

                record = new Amazon.KinesisFirehose.Model.Record
                {
                    Data = ms
                };

                // Example: a 2,500,000-byte file gives a 1,024,000-byte chunk; if its last newline
                // is byte 1,023,900, that many bytes are uploaded and the other 1,476,100 bytes
                // are copied to the .bak file.
                if (trimmedRecordSize < fileStream.Length)
                {
                    try
                    {
                        fileStreamTruncated = System.IO.File.Open(truncatedFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write); // overwrite if exists
                        // Sizes the .bak file to the exact length of the remainder before copying.
                        fileStreamTruncated.SetLength(fileStream.Length - trimmedRecordSize);
                    }
                    catch (Exception e)
                    {
                        LogWarning("AWSKinesisFirehose failed to create truncated file. " + e.ToString());
                        break;
                    }

                    if (!CopyFile(fileStream, fileStreamTruncated, trimmedRecordSize, fileStream.Length - trimmedRecordSize))
                    {
                        break;
                    }

                    sendTruncatedFile = true;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }

                if (fileStream != null)
                {
                    fileStream.Dispose();
                }

                if (fileStreamTruncated != null)
                {
                    fileStreamTruncated.Dispose();
                }
            }

            bool isPutRecordInProgress = false;
            
            // Decided under the lock, so Dispose or iOS expiry either sees InProgress and releases
            // the wait, or the upload is skipped.
            lock (putRecordStateLock)
            {
                if (isFinalizingExpiringIosBackgroundTask || isDisposed)
                {
                    putRecordState = PutRecordState.Idle;
                }
                else
                {
                    isPutRecordInProgress = true;
                    putRecordState = PutRecordState.InProgress;
                    putFinishedEvent.Reset();
                }
            }

            if (isPutRecordInProgress)
            {
                // Stamped when the upload starts, not when it succeeds, so after a failure the
                // next attempt also waits a full interval unless forced.
                lastSendDate = DateTime.UtcNow;

                LogFormat("AWSKinesisFirehose.PutRecord, {0} bytes to stream '{1}'.", record.Data.Length, deliveryStreamName);

                PutRecordInternal(record, (successfulRecord) =>
                {
                    lock (putRecordStateLock)
                    {
                        if (putRecordState == PutRecordState.InProgress)
                        {
                            // A result is only recorded while the state is still InProgress, so a
                            // result arriving after an interruption is ignored.
                            putRecordState = successfulRecord != null ? PutRecordState.FinishedWithSuccess : PutRecordState.FinishedWithFailure;
                            putFinishedEvent.Set();
                        }
                    }
                });

                // Blocks the worker until the callback, Dispose or iOS expiry sets the event.
                putFinishedEvent.WaitOne();
            }
            else
            {
                LogDebug("AWSKinesisFirehose skipping PutRecord");
            }

            PutRecordState outputPutRecordState;

            lock (putRecordStateLock)
            {
                // Still InProgress here means the wait was released without a result; the main
                // file is then not replaced or deleted, so the chunk is sent again later.
                if (putRecordState == PutRecordState.InProgress)
                {
                    putRecordState = PutRecordState.Interrupted;
                }

                outputPutRecordState = putRecordState;
            }

            if (outputPutRecordState == PutRecordState.Interrupted)
            {
                LogWarning("AWSKinesisFirehose, put record operation was interrupted.");
            }

            if (outputPutRecordState == PutRecordState.FinishedWithSuccess)
            {
                if (sendTruncatedFile)
                {
                    try
                    {
                        // Moves the remainder over the sent file; clearing the stream reference
                        // stops the .bak cleanup below, as that file name no longer exists.
                        System.IO.File.Replace(truncatedFilePath, filePath, null);
                        fileStreamTruncated = null;
                    }
                    catch (Exception e)
                    {
                        LogWarning("AWSKinesisFirehose failed to replace file. " + e.ToString());
                        sendTruncatedFile = false; // to keep .bak file and not to exit loop
                    }
                }
                else
                {
                    try
                    {
                        // The whole file fit in this chunk and was sent.
                        System.IO.File.Delete(filePath);
                    }
                    catch (Exception e)
                    {
                        LogWarning("AWSKinesisFirehose failed to delete file. " + e.ToString());
                    }
                }
            }

            // A .bak file is left over when the upload failed or was interrupted; it is removed,
            // and a later pass rebuilds it from the unchanged main file.
            if (fileStreamTruncated != null)
            {
                try
                {
                    System.IO.File.Delete(truncatedFilePath);
                }
                catch (Exception e)
                {
                    LogWarning("AWSKinesisFirehose failed to delete truncated file. " + e.ToString());
                }
            }

            if (!sendTruncatedFile)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Returns false only when lastSendDate lies within the last minute; a lastSendDate in the
    /// future, as after the clock moves back, allows sending.
    /// </summary>
    private bool IsTimeToSend()
    {
        var now = DateTime.UtcNow;
        var interval = now - lastSendDate;
        if (now >= lastSendDate && interval < SendTimeInterval)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Copies count bytes starting at sourceOffset into dest in 4 KB blocks. Returns true only if
    /// all count bytes were copied; a short source or an exception gives false.
    /// </summary>
    private bool CopyFile(FileStream source, FileStream dest, long sourceOffset, long count)
    {
        var buffer = new byte[4 * 1024];
        source.Position = sourceOffset;

        try
        {
            while (true)
            {
                var toRead = (int)Math.Min(count, (long)buffer.Length);
                var read = source.Read(buffer, 0, toRead);

                if(read == 0)
                {
                    break;
                }

                dest.Write(buffer, 0, read);
                count -= read;
            }
        }
        catch (Exception e)
        {
            LogWarning("AWSKinesisFirehose CopyFile failed. " + e.ToString());
        }

        return count == 0;
    }

    /// <summary>
    /// Allows one retry, so at most two attempts; onComplete gets the record on success and null
    /// after the last failure.
    /// </summary>
    private void PutRecordInternal(Amazon.KinesisFirehose.Model.Record record, Action<Amazon.KinesisFirehose.Model.Record> onComplete)
    {
        TryPutRecord(record, onComplete, 1);
    }

    private void TryPutRecord(Amazon.KinesisFirehose.Model.Record record, Action<Amazon.KinesisFirehose.Model.Record> onComplete, int retriesLeft)
    {
        var request = new Amazon.KinesisFirehose.Model.PutRecordRequest
        {
            DeliveryStreamName = deliveryStreamName,
            Record = record
        };

        // The callback runs off the main thread and may start the retry from there, while the
        // worker stays blocked on putFinishedEvent.
        kinesisClient.PutRecordAsync(request, (AmazonServiceResult<PutRecordRequest, PutRecordResponse> responseObject) =>
        {
            if (responseObject.Exception == null)
            {
                LogFormat("AWSKinesisFirehose.TryPutRecord, successfully put record, RecordId '{0}'.", responseObject.Response.RecordId);

                onComplete(record);
            }
            else
            {
                LogWarning(responseObject.Exception.ToString());

                if (retriesLeft > 0)
                {
                    Log("AWSKinesisFirehose.TryPutRecord, retrying");
                    TryPutRecord(record, onComplete, retriesLeft - 1);
                }
                else
                {
                    onComplete(null);
                }
            }
        }, new AsyncOptions { ExecuteCallbackOnMainThread = false });
    }

    /// <summary>
    /// Logging needs both a logger and a configured level at or below the message's level.
    /// </summary>
    private void LogDebug(string message)
    {
        if (logLevel <= LogLevel.Debug && logger != null)
        {
            logger(message);
        }
    }

    private void LogDebugFormat(string format, params object[] args)
    {
        LogDebug(string.Format(format, args));
    }

    private void Log(string message)
    {
        if (logLevel <= LogLevel.Info && logger != null)
        {
            logger(message);
        }
    }

    private void LogFormat(string format, params object[] args)
    {
        Log(string.Format(format, args));
    }
    
    private void LogWarning(string message)
    {
        if (logLevel <= LogLevel.Warnings && logger != null)
        {
            logger(message);
        }
    }

    private void LogWarningFormat(string format, params object[] args)
    {
        LogWarning(string.Format(format, args));
    }
}
