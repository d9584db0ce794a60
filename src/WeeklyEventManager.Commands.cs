using System;
using System.Collections;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

public partial class WeeklyEventManager
{
	/// <summary>
	/// Posts a command as JSON to the event server ("reward" to the rewards address, every other
	/// command to the top address) and hands the JSON answer to onSuccess, or the HTTP status to
	/// onBadRequest (0 when the server was not reached or the answer was not a JSON object). The
	/// command counts as active, and the waiting indicator shows, until the answer arrives. A
	/// request aborted by CleanupBeforeOnLoad calls neither handler.
	/// </summary>
	private IEnumerator CoExecuteCommand(CommandTemplate command, Action<JObject> onSuccess, Action<long> onBadRequest)
	{
		string body = JsonConvert.SerializeObject(command, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
		string url = GetURL(command.Cmd == "reward");

		activeCommands.Add(command.Cmd);
		StartWaitingIndicator();

		UnityWebRequest request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);
		request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body));
		request.downloadHandler = new DownloadHandlerBuffer();
		request.SetRequestHeader("Content-Type", "application/json");
		activeRequestsStorage.Add(request);

		Debug.LogFormat("WeeklyEventManager, command {0}", command.Cmd);
		yield return request.SendWebRequest();

		// CleanupBeforeOnLoad empties the storage (and the active commands) when it aborts requests.
		bool wasAborted = !activeRequestsStorage.Remove(request);
		if (!wasAborted)
		{
			activeCommands.Remove(command.Cmd);
		}
		StopWaitingIndicator();

		try
		{
			if (wasAborted)
			{
				yield break;
			}

			long responseCode = request.responseCode;
			if (request.isNetworkError || responseCode != 200L)
			{
				Debug.LogWarningFormat("WeeklyEventManager, command {0} failed: {1} {2}", command.Cmd, responseCode, request.error);
				onBadRequest(request.isNetworkError ? 0L : responseCode);
				yield break;
			}

			JObject answer = null;
			try
			{
				answer = JObject.Parse(request.downloadHandler.text);
			}
			catch (Exception e)
			{
				Debug.LogWarningFormat("WeeklyEventManager, command {0}, invalid answer: {1}", command.Cmd, e.Message);
			}

			if (answer == null)
			{
				onBadRequest(0L);
			}
			else
			{
				onSuccess(answer);
			}
		}
		finally
		{
			request.Dispose();
		}
	}
}
