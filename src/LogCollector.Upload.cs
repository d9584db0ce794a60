using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public partial class LogCollector
{
	/// <summary>
	/// Posts the zipped logs to Url as a multipart file and reports the outcome as text: the
	/// UploadResult name, followed by the error for a failed request.
	/// </summary>
	private IEnumerator CoUpload(Action<string> onComplete)
	{
		if (!File.Exists(ZipFilePath))
		{
			onComplete(UploadResult.NoFiles.ToString());
			yield break;
		}
		string serverFilename = string.Format("{0}_{1:yyyyMMdd_HHmmss}.zip", SystemInfo.deviceUniqueIdentifier, DateTime.UtcNow);
		using (UnityWebRequest request = HttpUtils.PostFile(Url, ZipFilePath, "file", serverFilename, "application/zip"))
		{
			yield return request.SendWebRequest();
			if (request.isNetworkError || request.isHttpError)
			{
				Debug.LogWarningFormat("LogCollector upload failed: {0} ({1})", request.error, request.responseCode);
				onComplete(UploadResult.Error + ": " + request.error);
			}
			else
			{
				Debug.Log("LogCollector upload done");
				onComplete(UploadResult.Success.ToString());
			}
		}
	}
}
