using Amazon.CognitoSync.SyncManager;
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Linq;

public class ConflictResolver
{
	JObject lastSyncAccData;
	JObject defaults;
	
	public ConflictResolver(JObject lastSyncAccData, JObject defaults)
	{
		this.lastSyncAccData = lastSyncAccData;
		this.defaults = defaults;
	}
	
	static JObject GetJObjectFromJsonString(string json)
	{
		JObject jo = null;
		// Parse errors are logged and swallowed, so a bad record never stops the merge.
		if (!string.IsNullOrEmpty(json))
		{
			try
			{
				jo = JObject.Parse(json);
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
			}
		}
		if (jo == null)
		{
			jo = new JObject();
		}
		return jo;
	}
	
	public Record ResolveConflict(SyncConflict conflict)
	{
		if (conflict.Key.Equals("json", StringComparison.Ordinal))
		{
			return ResolveJsonConflict(conflict);
		}
		else
		{
			// conflict resolution policy for general string value:
			// the newer one prevails
			return ResolveGeneralConflict(conflict);
		}
	}
	
	static bool CheckTokensType(JTokenType type, params JToken[] tokens)
	{
		foreach (JToken t in tokens)
		{
			// A null token in the list throws here rather than returning false.
			if (t.Type != type) return false;
		}
		return true;
	}
	
	static Record ResolveGeneralConflict(SyncConflict conflict)
	{
		Record local = conflict.LocalRecord;
		Record remote = conflict.RemoteRecord;

		// Remote wins on a tie or when the local record has no modified date. A missing remote
		// record means only the local side exists.
		if (remote == null || (local.LastModifiedDate.HasValue && local.LastModifiedDate.Value.CompareTo(remote.LastModifiedDate) > 0))
		{
			return conflict.ResolveWithLocalRecord();
		}
		else
		{
			return conflict.ResolveWithRemoteRecord();
		}
	}
	
	Record ResolveJsonConflict(SyncConflict conflict)
	{
		Record local = conflict.LocalRecord;
		Record remote = conflict.RemoteRecord;
		
		// Nothing to merge when there is no remote record; the local record is kept as is.
		if (remote == null)
		{
			return conflict.ResolveWithLocalRecord();
		}
		
		// Unparsable or empty JSON becomes an empty object, so that side contributes no keys and
		// the other side's keys are kept as they are.
		JObject localJo = GetJObjectFromJsonString(local.Value);
		JObject remoteJo = GetJObjectFromJsonString(remote.Value);
		
		// It takes account of new user data added to local object or remote object.
		// In the result, the resolved json object has all data which are saved in the local and remote.
		// If anything exists in both local and remote, check the suffix of the key, and process
		// as necessary.
		var localPropertyNames = localJo.Properties().Select(p => p.Name).ToList();
		var remotePropertyNames = remoteJo.Properties().Select(p => p.Name).ToList();
		// Every key from either side ends up in the result exactly once. Only keys present on both
		// sides go through the suffix rules.
		var localOnlyPropertyNames = localPropertyNames.Except(remotePropertyNames).ToList();
		var remoteOnlyPropertyNames = remotePropertyNames.Except(localPropertyNames).ToList();
		var commonPropertyNames = localPropertyNames.Intersect(remotePropertyNames).ToList();
		
		JObject resolved = new JObject();
		
		foreach(var k in commonPropertyNames)
		{
			var localValue = localJo[k]; // JToken
			var remoteValue = remoteJo[k]; // JToken
			
			var resolvedPair = ResolveJTokenConflict(k,
			                                         localValue,
			                                         remoteValue);
			resolved.Add(k, resolvedPair);
		}
		
		foreach(var k in localOnlyPropertyNames)
		{
			resolved.Add(k,localJo[k]);
		}
		
		foreach(var k in remoteOnlyPropertyNames)
		{
			resolved.Add(k,remoteJo[k]);
		}
		
		string resolvedString = resolved.ToString(Newtonsoft.Json.Formatting.None);
		
		Debug.Log("ConflictResolver.ResolveJsonConflict, resolvedString: "+resolvedString);
		return conflict.ResolveWithValue(resolvedString);
	}
	
	// Resolve conflicts according to the meanings indicated by suffix of the key
	JToken ResolveJTokenConflict(string key, JToken localValue, JToken remoteValue)
	{
		// The suffix picks the policy. Any key without a known suffix takes the larger value.
		if (key.EndsWith ("_acc")) { // accumulative numeric data
			
			return ResolveConflictAsAccumulative (key, localValue, remoteValue);
			
		} else if (key.EndsWith ("_sel")) { // mutable data but only one can be selected
			
			// On a clash the local value is kept, whatever the remote holds.
			return localValue; // This can be changed. The conflict should not exist, in general.
			
		} else if (key.EndsWith ("_lst")) { // element can be collected, but never removed
			
			return ResolveConflictWithUnionList (key, localValue, remoteValue);
			
		} else if (key.EndsWith ("_min")) { // value is set to minimum of local and remote
			
			return ResolveConflictWithMinimum (key, localValue, remoteValue);

		} else { // default

			return ResolveConflictWithMaximum (key, localValue, remoteValue);

		}
	}
	
	JToken ResolveConflictAsAccumulative(string key, JToken local, JToken remote)
	{
		JToken lastSync = lastSyncAccData [key];
		// Falls back to the default when this key was never synced. If neither holds the key,
		// lastSync stays null and the type checks below throw.
		if (lastSync == null) {
			lastSync = defaults [key]; // get the default value
		}
		JToken jvalue;
		bool accepted = true;
		// local >= lastSync and remote >= lastSync.
		if (CheckTokensType (JTokenType.Integer, local, remote, lastSync)) {
			// Adds only the local change since the last sync to the remote total: remote 120,
			// local 105, lastSync 100 gives 125. Summing local and remote would count the shared
			// 100 twice.
			long r = (long)remote + ((long)local - (long)lastSync);
			jvalue = new JValue (r);
		} else if (CheckTokensType (JTokenType.Float, local, remote, lastSync)) {
			float r = (float)remote + ((float)local - (float)lastSync);
			jvalue = new JValue (r);
		} else {
			// if type is not numeric, select remote, treat it as unchanged.
			accepted = false;
			// Mixed or non-numeric types are not merged; the remote token is kept as the result.
			jvalue = remote;
		}
		if (accepted) {
			Debug.Log (string.Format(
				"ConflictResolver.ResolveConflictAsAccumulative, key {0}, local {1}, remote {2}, lastSync {3}, resolved {4}",
				key, local, remote, lastSync, jvalue));
		} else {
			Debug.LogWarning (string.Format(
				"ConflictResolver.ResolveConflictAsAccumulative, key {0}, type is not int or float, local {1}, remote {2}, lastSync {3}, resolved {4}",
				key, local, remote, lastSync, jvalue));
		}
		return jvalue;
	}
	
	JToken ResolveConflictWithUnionList(string key, JToken local, JToken remote)
	{
		// A non-string value on either side counts as an empty list. Union also drops duplicates,
		// so "a,b" and "b,c" merge to "a,b,c".
		string localstr = local.Type == JTokenType.String ? (string)local : string.Empty;
		string remotestr = remote.Type == JTokenType.String ? (string)remote : string.Empty;
		// Empty entries from stray commas are dropped, so ",a,,b" yields "a" and "b".
		string[] individualStrings = localstr.Split (new[]{ ',' }, StringSplitOptions.RemoveEmptyEntries);
		string[] individualStringsRemote = remotestr.Split (new[]{ ',' }, StringSplitOptions.RemoveEmptyEntries);
		string[] unionStrings = individualStrings.Union(individualStringsRemote).ToArray();
		string mergedString = string.Join (",", unionStrings);
		JValue jvalue = new JValue (mergedString);
		return jvalue;
	}
	
	// Note: Use with Int or Float. bool is not recommended, no short circuit.
	JToken ResolveConflictWithMaximum(string key, JToken local, JToken remote)
	{
		JToken result;
		bool accepted = true;
		// Both sides must have the same JSON type; an integer against a float falls through to the
		// remote value.
		if (CheckTokensType (JTokenType.Integer, local, remote)) {
			long r = Math.Max((long)local, (long)remote);
			result = new JValue(r);
		} else if (CheckTokensType (JTokenType.Float, local, remote)) {
			float r = Math.Max((float)local, (float)remote);
			result = new JValue(r);
		} else if (CheckTokensType (JTokenType.Boolean, local, remote)) {
			// For booleans the maximum is OR, so true on either side wins.
			bool r = (bool)local || (bool)remote;
			result = new JValue(r);
		} else {
			accepted = false;
			result = remote;
		}
		if (accepted) {
			Debug.Log (string.Format(
				"ConflictResolver.ResolveConflictWithMaximum, key {0}, local {1}, remote {2}, resolved {3}",
				key, local, remote, result));
		} else {
			Debug.LogWarning (string.Format(
				"ConflictResolver.ResolveConflictWithMaximum, key {0}. Type is not int, float or bool. local {1}, remote {2}, resolved {3}",
				key, local, remote, result));
		}
		return result;
	}

	// Note: Use with Int or Float. bool is not recommended, no short circuit.
	JToken ResolveConflictWithMinimum(string key, JToken local, JToken remote)
	{
		JToken result;
		bool accepted = true;
		// Both sides must have the same JSON type; an integer against a float falls through to the
		// remote value.
		if (CheckTokensType (JTokenType.Integer, local, remote)) {
			long r = Math.Min((long)local, (long)remote);
			result = new JValue(r);
		} else if (CheckTokensType (JTokenType.Float, local, remote)) {
			float r = Math.Min((float)local, (float)remote);
			result = new JValue(r);
		} else if (CheckTokensType (JTokenType.Boolean, local, remote)) {
			// For booleans the minimum is AND, so false on either side wins.
			bool r = (bool)local && (bool)remote;
			result = new JValue(r);
		} else {
			accepted = false;
			result = remote;
		}
		if (accepted) {
			Debug.Log (string.Format(
				"ConflictResolver.ResolveConflictWithMinimum, key {0}, local {1}, remote {2}, resolved {3}",
				key, local, remote, result));
		} else {
			Debug.LogWarning (string.Format(
				"ConflictResolver.ResolveConflictWithMinimum, key {0}. Type is not int, float or bool. local {1}, remote {2}, resolved {3}",
				key, local, remote, result));
		}
		return result;
	}
}
