/*
 * Reads a text file from streaming assets synchronously, joining the path with exactly one slash.
 */
using System.IO;
using UnityEngine;

public class StreamingAssetsUtils
{
	public static string ReadAllText(string path)
	{
		var fullName = Application.streamingAssetsPath;
		if (!path.StartsWith("/"))
		{
			fullName += "/";
		}
		fullName += path;

		// On Android, streaming assets sit inside the compressed package, so the request is polled
		// in a loop that blocks until it is done.
		if (Application.platform == RuntimePlatform.Android)
		{
			var loadingRequest = new WWW(fullName);
			while ( !loadingRequest.isDone ) {}
			return loadingRequest.text;
		}
		return File.ReadAllText(fullName);
	}
}
