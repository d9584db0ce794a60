/*
 * Once Init runs, copies Unity log messages into rotating files under persistentDataPath/daqlogs
 * and can zip and upload them. The log callback only formats and enqueues under messagesLock and
 * sets waitHandle; one foreground worker thread drains the queue into the open file, runs
 * requested uploads, and on Dispose closes the file and exits. Upload requests reach the worker
 * through needUpload, and the worker hands results back to the main thread via MainThreadQueue,
 * blocking until the main-thread side signals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

public partial class LogCollector : IDisposable
{
	public enum UploadResult
	{
		Success = 0,
		Error = 1,
		NoFiles = 2
	}

	private const string Url = "https://logs-upload.example/prod/upload";

	private const string LogDirName = "daqlogs";

	private const string LogFileFormat = "log{0}.log";

	private const string ZipFilename = "logs.zip";

	private const int MaxCounter = 3;

	private static LogCollector instance = new LogCollector();

	private Thread workerThread;

	private string logDir;

	private string zipFilePath;

	private bool isLogging;

	/// <summary>
	/// Set by Upload on the caller's thread and read by the worker; volatile so the worker sees the
	/// change.
	/// </summary>
	private volatile bool needUpload;

	private Action<string> onUploadComplete;

	private string persistentDataPath;

	private StreamWriter fileWriter;

	private volatile bool disposed;

	private object messagesLock = new object();

	private Queue<string> messagesQueue = new Queue<string>();

	/// <summary>
	/// Wakes the worker for new messages, upload requests and disposal.
	/// </summary>
	private AutoResetEvent waitHandle = new AutoResetEvent(false);

	/// <summary>
	/// Set when the main-thread upload completes, releasing the worker blocked in DoUpload; Dispose
	/// also sets it.
	/// </summary>
	private AutoResetEvent waitHandleWWW = new AutoResetEvent(false);

	public static LogCollector Instance => instance;

	private string LogDirPath => logDir ?? (logDir = Path.Combine(persistentDataPath, "daqlogs"));

	private string ZipFilePath => zipFilePath ?? (zipFilePath = Path.Combine(LogDirPath, "logs.zip"));

	private LogCollector()
	{
	}

	public void Init()
	{
		// Skipped on app-store builds and on repeat calls; persistentDataPath is cached here so
		// the worker thread can build paths from it.
		if (!Game.IsAppStore && !isLogging)
		{
			isLogging = true;
			persistentDataPath = Application.persistentDataPath;
			if (!Directory.Exists(LogDirPath))
			{
				Directory.CreateDirectory(LogDirPath);
			}
			workerThread = new Thread(WorkerFunc);
			// A foreground thread keeps the process alive, so Dispose must run to let it exit.
			workerThread.IsBackground = false;
			workerThread.Start();
			Application.logMessageReceivedThreaded += OnLogMessageReceived;
			Debug.Log("LogCollector.Init");
		}
	}

	public void Dispose()
	{
		if (!disposed && isLogging)
		{
			Debug.Log("LogCollector.Dispose...");
			disposed = true;
			waitHandle.Set();
			waitHandleWWW.Set();
			// Both handles are set first so the worker wakes from either wait, sees disposed and
			// leaves, closing the file before Join returns.
			workerThread.Join();
			Debug.Log("LogCollector.Dispose done");
		}
	}

	public void Upload(Action<string> onComplete)
	{
		if (!isLogging)
		{
			onComplete("Error: not logging");
			return;
		}
		onUploadComplete = onComplete;
		needUpload = true;
		waitHandle.Set();
	}

	private string GetLogPath(int counter)
	{
		return Path.Combine(LogDirPath, string.Format("log{0}.log", counter));
	}

	/// <summary>
	/// Uses log0 to log3 as a ring: takes the first missing slot and deletes the one after it, so a
	/// gap follows the new file. Example: with log0 and log1 present it returns log2 and deletes
	/// log3; the next launch takes log3 and deletes log0. If all four exist, log0 is deleted and
	/// reused.
	/// </summary>
	private string GetNextLogFilePath()
	{
		int num = 0;
		string text;
		while (true)
		{
			text = GetLogPath(num);
			if (!File.Exists(text))
			{
				break;
			}
			num++;
			if (num == 4)
			{
				num = 0;
				File.Delete(GetLogPath(0));
				break;
			}
		}
		string text2 = GetLogPath((num + 1) % 4);
		if (File.Exists(text2))
		{
			File.Delete(text2);
		}
		return text;
	}

	/// <summary>
	/// Can be called on any thread; it only formats and enqueues under the lock, prefixing the log
	/// type for anything but LogType.Log.
	/// </summary>
	private void OnLogMessageReceived(string logString, string stackTrace, LogType type)
	{
		DateTime now = DateTime.Now;
		string text = now.ToString("yyyy.MM.dd HH:mm:ss.fff");
		string text2 = string.Format("{0} {1}{2}{3}{4}{5}", text, (type != LogType.Log) ? (type.ToString() + ' ') : string.Empty, logString, Environment.NewLine, stackTrace, Environment.NewLine);
		lock (messagesLock)
		{
			messagesQueue.Enqueue(text2);
		}
		waitHandle.Set();
	}

	private void OnIOSLoggerLog(string message)
	{
		System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
		OnLogMessageReceived(message, stackTrace.ToString() + Environment.NewLine, LogType.Log);
	}

	private void OpenFile()
	{
		if (fileWriter == null)
		{
			FileStream stream = File.Open(GetNextLogFilePath(), FileMode.Append, FileAccess.Write, FileShare.Read);
			fileWriter = new StreamWriter(stream);
		}
	}

	private void CloseFile()
	{
		if (fileWriter != null)
		{
			fileWriter.Dispose();
			fileWriter = null;
		}
	}

	/// <summary>
	/// Each wake drains the whole queue into the file, then runs a pending upload unless disposing;
	/// the file is opened on the first message.
	/// </summary>
	private void WorkerFunc()
	{
		while (true)
		{
			waitHandle.WaitOne();
			if (messagesQueue.Count > 0)
			{
				OpenFile();
				lock (messagesLock)
				{
					while (messagesQueue.Count > 0)
					{
						fileWriter.Write(messagesQueue.Dequeue());
					}
				}
			}
			if (needUpload && !disposed)
			{
				needUpload = false;
				try
				{
					DoUpload();
				}
				catch (Exception ex)
				{
					Debug.LogError("DoUpload exception: " + ex);
				}
			}
			if (disposed)
			{
				break;
			}
		}
		CloseFile();
	}

	/// <summary>
	/// Runs on the worker thread. With no log files it reports through the main thread and waits
	/// for that delivery. Otherwise it flushes the writer so buffered lines reach the file, zips
	/// all log files, then starts CoUpload on the main thread and blocks until waitHandleWWW is
	/// set.
	/// </summary>
	private void DoUpload()
	{
		string[] files = Directory.GetFiles(LogDirPath, string.Format("log{0}.log", "*"));
		if (files.Length == 0)
		{
			AutoResetEvent evt = new AutoResetEvent(false);
			MainThreadQueue.Instance.BeginInvokeOnMainThread(delegate
			{
				if (onUploadComplete != null)
				{
					onUploadComplete("Nothing to upload");
					onUploadComplete = null;
				}
				evt.Set();
			});
			evt.WaitOne();
			return;
		}
		fileWriter.Flush();
		using (FileStream stream = new FileStream(ZipFilePath, FileMode.Create, FileAccess.Write))
		{
			using (ZipOutputStream zipOutputStream = new ZipOutputStream(stream))
			{
				zipOutputStream.IsStreamOwner = true;
				zipOutputStream.SetLevel(3);
				for (int i = 0; i < files.Length; i++)
				{
					System.IO.FileInfo fileInfo = new System.IO.FileInfo(files[i]);
					string entryName = ZipEntry.CleanName(Path.GetFileName(files[i]));
					ZipEntry entry = new ZipEntry(entryName);
					entry.DateTime = fileInfo.LastWriteTime;
					entry.Size = fileInfo.Length;
					zipOutputStream.PutNextEntry(entry);
					byte[] buffer = new byte[4096];
					// ReadWrite sharing is needed because the current log file is still open for
					// writing by fileWriter.
					using (FileStream source = new FileStream(files[i], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					{
						StreamUtils.Copy(source, zipOutputStream, buffer);
					}
					zipOutputStream.CloseEntry();
				}
				zipOutputStream.Close();
			}
		}
		MainThreadQueue.Instance.BeginInvokeOnMainThread(delegate
		{
			if (!disposed)
			{
				Game.Instance.StartCoroutine(CoUpload(delegate(string message)
				{
					if (onUploadComplete != null)
					{
						onUploadComplete(message);
						onUploadComplete = null;
					}
					waitHandleWWW.Set();
				}));
			}
		});
		waitHandleWWW.WaitOne();
	}
}
