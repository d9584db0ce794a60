using System;
using System.Collections.Generic;
using System.Threading;
using Amazon.CognitoSync.SyncManager.Internal;
using Amazon.Runtime;
using Amazon.Runtime.Internal;

namespace Amazon.CognitoSync.SyncManager
{
	public class MySyncSuccessEventArgs : EventArgs
	{
		public MySyncSuccessEventArgs(List<Record> updatedRecords)
		{
			UpdatedRecords = updatedRecords;
		}

		/// <summary>Remote records that were written into the local copy by this sync.</summary>
		public List<Record> UpdatedRecords { get; private set; }
	}

	public class MySyncFailureEventArgs : EventArgs
	{
		public MySyncFailureEventArgs(Exception exception)
		{
			Exception = exception;
		}

		public Exception Exception { get; private set; }
	}

	/// <summary>
	/// The game's dataset: key/values kept in the local cache and synchronised with the remote store.
	/// A sync runs on a worker thread: it pushes a pending local deletion, fetches the remote changes since
	/// the last sync, hands them to OnRemoteRecordsReceived (which may stop the sync), applies those that
	/// do not clash with an unpushed local change, lets the conflict handler resolve the rest, then pushes
	/// the local changes. Every handler and event runs on the main thread; the worker waits for the handlers'
	/// answers (for the delayed conflict callback, until it calls back).
	/// </summary>
	public class MyDataset
	{
		public delegate bool SyncConflictDelegate(MyDataset dataset, List<SyncConflict> conflicts);

		public delegate bool DatasetDeletedDelegate(MyDataset dataset);

		public delegate bool DatasetMergedDelegate(MyDataset dataset, List<string> datasetNames);

		public delegate bool RemoteRecordsReceivedDelegate(List<Record> remoteRecords);

		/// <summary>How many times one sync starts over after the remote copy changed under it.</summary>
		private const int MaxRetry = 3;

		private readonly string datasetName;
		private readonly string identityId;
		private readonly SQLiteLocalStorage local;
		private readonly IRemoteDataStorage remote;
		private Action<MyDataset, List<SyncConflict>, Action<bool>> delayedSyncConflictCallback;
		private int isSyncing;

		public event EventHandler<MySyncSuccessEventArgs> OnSyncSuccess;

		public event EventHandler<MySyncFailureEventArgs> OnSyncFailure;

		/// <summary>Resolves conflicts (by calling Resolve) and answers true to go on, false to stop the sync.</summary>
		public event SyncConflictDelegate OnSyncConflict;

		/// <summary>The remote dataset was deleted since the last sync: true deletes the local one too.</summary>
		public event DatasetDeletedDelegate OnDatasetDeleted;

		/// <summary>Other datasets were merged into this one remotely: true syncs again, false stops this sync.</summary>
		public event DatasetMergedDelegate OnDatasetMerged;

		/// <summary>Sees the remote changes before anything is applied: false stops the sync.</summary>
		public event RemoteRecordsReceivedDelegate OnRemoteRecordsReceived;

		public MyDataset(string datasetName, string identityId, SQLiteLocalStorage local, IRemoteDataStorage remote)
		{
			DatasetUtils.ValidateDatasetName(datasetName);
			this.datasetName = datasetName;
			this.identityId = identityId;
			this.local = local;
			this.remote = remote;
			CompareStringsOnConflict = true;
		}

		/// <summary>When true, an unpushed local change equal to the remote value is not a conflict.</summary>
		public bool CompareStringsOnConflict { get; set; }

		/// <summary>Null once the dataset is deleted.</summary>
		public DatasetMetadata Metadata
		{
			get { return local.GetDatasetMetadata(identityId, datasetName); }
		}

		/// <summary>The values of the keys that are not deleted.</summary>
		public IDictionary<string, string> ActiveRecords
		{
			get { return local.GetValueMap(identityId, datasetName); }
		}

		public string Get(string key)
		{
			DatasetUtils.ValidateRecordKey(key);
			return local.GetValue(identityId, datasetName, key);
		}

		public void Put(string key, string value)
		{
			DatasetUtils.ValidateRecordKey(key);
			local.PutValue(identityId, datasetName, key, value);
		}

		public void Remove(string key)
		{
			DatasetUtils.ValidateRecordKey(key);
			local.PutValue(identityId, datasetName, key, null);
		}

		/// <summary>Deletes the local data now; the next sync deletes the remote dataset.</summary>
		public void Delete()
		{
			local.DeleteDataset(identityId, datasetName);
		}

		/// <summary>Stores the resolved records of a conflict (a record marked modified is pushed by the sync).</summary>
		public void Resolve(List<Record> resolvedRecords)
		{
			local.PutRecords(identityId, datasetName, resolvedRecords);
		}

		/// <summary>
		/// When set, conflicts go to this callback instead of OnSyncConflict; it resolves them and calls the
		/// given action with true to go on or false to stop the sync, at any later time.
		/// </summary>
		public void SetDelayedSyncConflictCallback(Action<MyDataset, List<SyncConflict>, Action<bool>> callback)
		{
			delayedSyncConflictCallback = callback;
		}

		/// <summary>Starts a sync on a worker thread; a call while one is running is ignored.</summary>
		public void SynchronizeAsync(AsyncOptions options)
		{
			if (Interlocked.CompareExchange(ref isSyncing, 1, 0) != 0)
			{
				UnityEngine.Debug.LogWarning("MyDataset.SynchronizeAsync: a sync of " + datasetName + " is already running");
				return;
			}

			ThreadPool.QueueUserWorkItem(delegate
			{
				List<Record> updatedRecords = new List<Record>();
				Exception failure = null;
				bool succeeded = false;
				try
				{
					succeeded = Synchronize(MaxRetry, updatedRecords);
				}
				catch (Exception e)
				{
					failure = e;
				}
				finally
				{
					Interlocked.Exchange(ref isSyncing, 0);
				}

				if (succeeded)
				{
					PostToMainThread(delegate
					{
						EventHandler<MySyncSuccessEventArgs> handler = OnSyncSuccess;
						if (handler != null)
						{
							handler(this, new MySyncSuccessEventArgs(updatedRecords));
						}
					});
				}
				else
				{
					Exception exception = failure ?? new SyncManagerException("Sync of " + datasetName + " was stopped");
					PostToMainThread(delegate
					{
						EventHandler<MySyncFailureEventArgs> handler = OnSyncFailure;
						if (handler != null)
						{
							handler(this, new MySyncFailureEventArgs(exception));
						}
					});
				}
			});
		}

		/// <summary>One sync pass; true on success, false when a handler stopped it. Throws on errors.</summary>
		private bool Synchronize(int retriesLeft, List<Record> updatedRecords)
		{
			if (retriesLeft < 0)
			{
				throw new SyncManagerException("Sync of " + datasetName + " failed: the remote copy kept changing");
			}

			long lastSyncCount = local.GetLastSyncCount(identityId, datasetName);

			// A local deletion is pushed first; the dataset is then gone on both sides.
			if (lastSyncCount == -1)
			{
				try
				{
					remote.DeleteDataset(datasetName);
				}
				catch (DatasetNotFoundException)
				{
					// Already gone remotely.
				}
				local.PurgeDataset(identityId, datasetName);
				return true;
			}

			DatasetUpdates updates = remote.ListUpdates(datasetName, lastSyncCount);

			if (updates.MergedDatasetNameList.Count > 0)
			{
				bool resume = OnMainThread(delegate
				{
					DatasetMergedDelegate handler = OnDatasetMerged;
					return handler == null || handler(this, updates.MergedDatasetNameList);
				});
				if (!resume)
				{
					return false;
				}
				if (OnDatasetMerged != null)
				{
					return Synchronize(retriesLeft - 1, updatedRecords);
				}
			}

			if (updates.Deleted || (lastSyncCount != 0 && !updates.Exists))
			{
				bool deleteLocal = OnMainThread(delegate
				{
					DatasetDeletedDelegate handler = OnDatasetDeleted;
					return handler != null && handler(this);
				});
				if (deleteLocal)
				{
					local.DeleteDataset(identityId, datasetName);
					local.PurgeDataset(identityId, datasetName);
					return true;
				}

				// Keeping the local data: every value is pushed again as new.
				List<Record> again = new List<Record>();
				foreach (Record record in local.GetRecords(identityId, datasetName))
				{
					if (!record.IsDeleted)
					{
						again.Add(new Record(record.Key, record.Value, 0, record.LastModifiedDate, record.LastModifiedBy, record.DeviceLastModifiedDate, true));
					}
				}
				local.PutRecords(identityId, datasetName, again);
				local.UpdateLastSyncCount(identityId, datasetName, 0);
				return Synchronize(retriesLeft - 1, updatedRecords);
			}

			List<Record> remoteRecords = updates.Records;
			if (OnRemoteRecordsReceived != null)
			{
				bool goOn = OnMainThread(delegate
				{
					RemoteRecordsReceivedDelegate handler = OnRemoteRecordsReceived;
					return handler == null || handler(remoteRecords);
				});
				if (!goOn)
				{
					return false;
				}
			}

			List<SyncConflict> conflicts = new List<SyncConflict>();
			List<Record> toApply = new List<Record>();
			foreach (Record remoteRecord in remoteRecords)
			{
				Record localRecord = local.GetRecord(identityId, datasetName, remoteRecord.Key);
				bool clash = localRecord != null && localRecord.IsModified
					&& !(CompareStringsOnConflict && string.Equals(localRecord.Value, remoteRecord.Value, StringComparison.Ordinal));
				if (clash)
				{
					conflicts.Add(new SyncConflict(remoteRecord, localRecord));
				}
				else
				{
					toApply.Add(remoteRecord);
				}
			}

			if (conflicts.Count > 0 && !ResolveConflicts(conflicts))
			{
				return false;
			}

			local.PutRecords(identityId, datasetName, toApply);
			updatedRecords.AddRange(toApply);
			local.UpdateLastSyncCount(identityId, datasetName, updates.SyncCount);

			List<Record> localChanges = local.GetModifiedRecords(identityId, datasetName);
			if (localChanges.Count > 0)
			{
				List<Record> pushed;
				try
				{
					pushed = remote.PutRecords(datasetName, localChanges, updates.SyncSessionToken);
				}
				catch (DataConflictException)
				{
					// The remote copy changed since the listing: fetch again and retry.
					return Synchronize(retriesLeft - 1, updatedRecords);
				}

				local.ConditionallyPutRecords(identityId, datasetName, pushed, localChanges);

				long newSyncCount = updates.SyncCount;
				foreach (Record record in pushed)
				{
					newSyncCount = Math.Max(newSyncCount, record.SyncCount);
				}

				// Only a push directly on top of the listed count may advance it; otherwise changes of
				// another device in between would be skipped, so the next sync lists from the old count.
				if (newSyncCount == updates.SyncCount + 1)
				{
					local.UpdateLastSyncCount(identityId, datasetName, newSyncCount);
				}
			}

			return true;
		}

		/// <summary>Asks the delayed callback, else OnSyncConflict, else lets the later change win.</summary>
		private bool ResolveConflicts(List<SyncConflict> conflicts)
		{
			Action<MyDataset, List<SyncConflict>, Action<bool>> delayed = delayedSyncConflictCallback;
			if (delayed != null)
			{
				bool goOn = false;
				ManualResetEvent answered = new ManualResetEvent(false);
				PostToMainThread(delegate
				{
					delayed(this, conflicts, delegate(bool continueSync)
					{
						goOn = continueSync;
						answered.Set();
					});
				});
				answered.WaitOne();
				return goOn;
			}

			if (OnSyncConflict != null)
			{
				return OnMainThread(delegate
				{
					SyncConflictDelegate handler = OnSyncConflict;
					return handler != null && handler(this, conflicts);
				});
			}

			List<Record> resolved = new List<Record>();
			foreach (SyncConflict conflict in conflicts)
			{
				DateTime localDate = conflict.LocalRecord.LastModifiedDate ?? DateTime.MinValue;
				DateTime remoteDate = conflict.RemoteRecord.LastModifiedDate ?? DateTime.MinValue;
				resolved.Add(localDate > remoteDate ? conflict.ResolveWithLocalRecord() : conflict.ResolveWithRemoteRecord());
			}
			Resolve(resolved);
			return true;
		}

		private static void PostToMainThread(Action action)
		{
			if (UnityInitializer.IsMainThread())
			{
				action();
			}
			else
			{
				UnityRequestQueue.Instance.ExecuteOnMainThread(action);
			}
		}

		/// <summary>Runs the function on the main thread and waits for its answer; its exception is thrown here.</summary>
		private static bool OnMainThread(Func<bool> function)
		{
			if (UnityInitializer.IsMainThread())
			{
				return function();
			}

			bool result = false;
			Exception error = null;
			ManualResetEvent done = new ManualResetEvent(false);
			UnityRequestQueue.Instance.ExecuteOnMainThread(delegate
			{
				try
				{
					result = function();
				}
				catch (Exception e)
				{
					error = e;
				}
				finally
				{
					done.Set();
				}
			});
			done.WaitOne();
			if (error != null)
			{
				throw new SyncManagerException("A sync handler failed: " + error.Message, error);
			}
			return result;
		}
	}
}
